/*
 * Supplies the address of the data-protection terms and a back action for a terms screen.
 * Constructing it starts LoadData on a worker task, which fetches a language-specific string for
 * the current UI language and falls back to the built-in resource when that is empty. Url raises a
 * change notification when set. BackCommand runs OnBackClick, which pops the flyout's detail stack
 * or the main page's stack when it holds more than one page.
 */
using DormeLia.BLL_Track;
using DormeLia.Common.Model;
using DormeLia.Resx;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace DormeLia.ViewModels
{
    /// <summary>
    /// TermsViewModel
    /// </summary>
    public class TermsViewModel : BaseViewModel
    {
        private string _url;
        /// <summary>
        /// Url
        /// </summary>
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value; OnPropertyChanged("Url");
            }
        }

        public ICommand BackCommand { get; protected set; }

        /// <summary>
        /// Chains to the parameterless constructor first, so the data load also starts from here.
        /// </summary>
        public TermsViewModel(bool showButton) : this()
        {
            BackCommand = new Command(OnBackClick);
            ShowButton = showButton;
        }

        /// <summary>
        /// Defaults to true, and setting it raises no change notification, so it must be set before
        /// a view binds to it.
        /// </summary>
        public bool ShowButton { get; set; } = true;

        public TermsViewModel()
        {
            BackCommand = new Command(OnBackClick);

            // The constructor returns before the load finishes; Url stays null until LoadData
            // assigns it.
            Helper.LogExceptions(Task.Run(async () =>
            {
                await LoadData().ConfigureAwait(true);
            }));
        }

        /// <summary>
        /// LoadData
        /// </summary>
        public async Task LoadData()
        {
            // The lookup key is fixed and the language is the two-letter code of the UI culture,
            // for example "de" for German.
            var sOrigUrl = await AppStringHelper.GetTextStringAsync("DataProtectionTerms", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).ConfigureAwait(true);
            // A null or empty result from the lookup falls back to the string in AppResources.
            if (string.IsNullOrEmpty(sOrigUrl))
            {
                sOrigUrl = AppResources.DataProtectionTerms;
            }
            Url = sOrigUrl;
        }
        
        /// <summary>
        /// OnBackClick
        /// </summary>
        public async void OnBackClick()
        {
            // Does nothing when the stack (a flyout's detail stack) holds one page or fewer.
            if ((Application.Current.MainPage is FlyoutPage detailOwner ? detailOwner.Detail : Application.Current.MainPage).Navigation.NavigationStack.Count > 1)
            {
                // The FlyoutPage check is repeated here because the pattern variable from the
                // condition above is not used.
                if (Application.Current.MainPage is FlyoutPage flyoutPage)
                {
                    await flyoutPage.Detail.Navigation.PopAsync().ConfigureAwait(true);
                    // After the awaited pop, a second pop of the detail stack is queued on the
                    // main thread, so the flyout branch removes up to two pages.
                    Device.BeginInvokeOnMainThread(async () => {
                        await flyoutPage.Detail.Navigation.PopAsync();
                    });
                }
                else
                { 
                    // Outside a flyout the pop is only queued, so OnBackClick returns before the
                    // page is removed.
                    Device.BeginInvokeOnMainThread(async () => {
                        await Application.Current.MainPage.Navigation.PopAsync(); 
                    }); 
                }
            }
        }
    }
}
