/*
 * Builds the FAQ web address once, in the constructor. The text is looked up by a
 * platform-specific key in the current UI language, falls back to the bundled resource when it is
 * null or empty, and then has the user's id formatted into it.
 */
using System;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using static DormeLia.BLL_Track.Login;
using DormeLia.Resx;
using Xamarin.Forms;

namespace DormeLia.ViewModels
{
    public class FAQViewModel : BaseViewModel
    {
        private string _url;



        public FAQViewModel()
        {
            // iOS uses the FaqUrliOS key and resource; every other platform uses the Android ones.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var returnStr = Task.Run(async () => await AppStringHelper.GetTextStringAsync("FaqUrliOS", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));
                if (returnStr.Result == null || string.IsNullOrEmpty(returnStr.Result))
                {
                    Url = AppResources.FaqUrliOS;
                }
                else
                {
                    Url = returnStr.Result;
                }
            }
            else
            {
                var returnStr = Task.Run(async () => await AppStringHelper.GetTextStringAsync("FaqUrlAndroid", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));
                if (returnStr.Result == null || string.IsNullOrEmpty(returnStr.Result))
                {
                    Url = AppResources.FaqUrlAndroid;
                }
                else
                {
                    Url = returnStr.Result;
                }
            }


            // string.Format fills "{0}" with the user's id, or 0 when there is no user, so
            // "…/faq?id={0}" with id 42 gives "…/faq?id=42". A text without "{0}" is left
            // unchanged.
            Url = string.Format(Url,AppUser?.Id ?? 0);
        }

        public string Url
        {
            set
            {
                _url = value;
                OnPropertyChanged(nameof(Url));
            }

            get => _url;
        }
    }
}
