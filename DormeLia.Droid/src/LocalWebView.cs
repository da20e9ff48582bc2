/*
 * Reads a file bundled in the Android app's assets and returns its whole contents as one string,
 * for the shared web-view interface.
 */
using DormeLia.DependancyInterfaces;
using DormeLia.Droid;
using Plugin.CurrentActivity;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(LocalWebView))]
namespace DormeLia.Droid
{
    public class LocalWebView : ILocalWebView
    {
        public string GetHtml(string file)
        {
            var assetManager = CrossCurrentActivity.Current.AppContext.Assets;

            using (StreamReader sr = new StreamReader(assetManager.Open(file)))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
