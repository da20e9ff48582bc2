/*
 * Resolves the info page URL once, on construction: the text for key "InfoUrl" in the current
 * two-letter UI language, or the bundled resource when that is null or empty.
 */
using System;
using DormeLia.BLL_Track;
using DormeLia.Resx;

namespace DormeLia.ViewModels
{
    public class InfoViewModel : BaseViewModel
    {
        private string _url;
     
        public InfoViewModel()
        {
            // Result waits for the background lookup to finish before the constructor continues.
            var returnStr = System.Threading.Tasks.Task.Run(async () => await AppStringHelper.GetTextStringAsync("InfoUrl", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));
            if (returnStr.Result == null || string.IsNullOrEmpty(returnStr.Result))
            {
                Url = AppResources.InfoUrl;
            }
            else
            {
                Url = returnStr.Result;
            }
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
