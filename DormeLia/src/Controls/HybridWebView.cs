using System;
using Xamarin.Forms;

namespace DormeLia.Controls
{
    /// <summary>
    /// A WebView whose page can send messages to the app. The platform renderer passes each
    /// script message to InvokeAction, which hands it to the action the page registered.
    /// </summary>
    public class HybridWebView : WebView
    {
        Action<string> _action;

        /// <summary>
        /// The address the renderer loads, set beside Source.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            nameof(Uri), typeof(string), typeof(HybridWebView), default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Sets the receiver of the page's script messages; a later call replaces it.
        /// </summary>
        public void RegisterAction(Action<string> callback)
        {
            _action = callback;
        }

        /// <summary>
        /// Called with a message the page's script sent; ignored while no action is registered.
        /// </summary>
        public void InvokeAction(string data)
        {
            _action?.Invoke(data);
        }
    }
}
