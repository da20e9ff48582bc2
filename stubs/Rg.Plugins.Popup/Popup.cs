// Replacement for Rg.Plugins.Popup (not served for this framework): only the members the
// app calls. A popup page is shown through Xamarin.Forms' own modal navigation, so it sits
// on the modal stack of the current main page until it is popped.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    /// <summary>
    /// Platform start-up hook called by the Android activity.
    /// </summary>
    public static class Popup
    {
        /// <summary>
        /// Modal navigation needs nothing of the context.
        /// </summary>
        public static void Init(Android.Content.Context context)
        {
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown above the current page, with a see-through background.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public PopupPage()
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.4);
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }

    /// <summary>
    /// The popup stack, kept on the modal stack of the application's main page.
    /// </summary>
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new ModalPopupNavigation();

        class ModalPopupNavigation : IPopupNavigation
        {
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                return Application.Current.MainPage.Navigation.PushModalAsync(page, animate);
            }

            /// <summary>
            /// Pops the top page only when it is a popup, so a modal page under it stays.
            /// </summary>
            public Task PopAsync(bool animate = true)
            {
                var modals = Application.Current.MainPage.Navigation.ModalStack;
                if (modals.Count == 0 || !(modals[modals.Count - 1] is PopupPage))
                    return Task.CompletedTask;
                return Application.Current.MainPage.Navigation.PopModalAsync(animate);
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // The app imports this namespace without using a member of it.
    internal static class NamespaceHolder
    {
    }
}
