/*
 * Backs a page that shows the data-protection web page and an optional button. The constructor
 * looks up the URL text by key in the current UI language and falls back to the bundled resource.
 * It also wires BackCommand to OnBackClick, which pops pages either from a flyout's detail stack
 * or from the main page's stack.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DormeLia.ViewModels
{
    using System.Threading.Tasks;

    using DormeLia.BLL_Track;
    using DormeLia.Resx;

    public class DataProtectionDetailPageViewModel : BaseViewModel
    {
        private bool _showButton = false;
        private string _url;


        public ICommand SubmitCommand { protected set; get; }

        public ICommand BackCommand { protected set; get; }

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool ShowButton
        {
            get => _showButton;
            set
            {
                _showButton = value;
                OnPropertyChanged(nameof(ShowButton));
            }
        }

        public DataProtectionDetailPageViewModel(bool showButton)
        {
            BackCommand = new Command(OnBackClick);

            // Result waits for the background lookup to finish. An empty result falls back to the
            // bundled data-protection URL.
            var returnStr = Task.Run(async () => await AppStringHelper.GetTextStringAsync("DataProtectionUrl", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));
            if (returnStr == null || string.IsNullOrEmpty(returnStr.Result))
            {
                Url = AppResources.DataProtectionUrl;
            }
            else
            {
                Url = returnStr.Result;
            }

            ShowButton = showButton;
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



        /// <summary>
        /// Does nothing when only one page is on the stack (a flyout's detail stack).
        /// </summary>
        public async void OnBackClick()
        {
            // When the main page is a FlyoutPage, the stack counted is its Detail's; otherwise it
            // is the main page's own. With one page on that stack nothing happens.
            if ((Application.Current.MainPage is FlyoutPage detailOwner ? detailOwner.Detail : Application.Current.MainPage).Navigation.NavigationStack.Count > 1)
            {
                if (Application.Current.MainPage is FlyoutPage flyoutPage)
                {
                    // On a flyout, one pop of the detail stack is awaited, and then a second pop
                    // of the same stack is queued on the main thread.
                    await flyoutPage.Detail.Navigation.PopAsync().ConfigureAwait(true);
                    Device.BeginInvokeOnMainThread(async () =>
                                                       {
                                                           await flyoutPage.Detail.Navigation.PopAsync();
                                                       });
                }
                else
                {
                    // Outside a flyout, a single pop of the main page's stack is queued on the
                    // main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                                                       {
                                                           await Application.Current.MainPage.Navigation.PopAsync();
                                                       });
                }
            }
        }
    }
}
