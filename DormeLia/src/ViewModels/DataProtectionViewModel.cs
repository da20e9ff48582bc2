/*
 * Backs the data-protection consent screen. The parameterless constructor creates the submit,
 * terms and data-protection commands and fills the title, six text parts and two link texts from
 * the app resources. Submitting records the user's agreement, saves the user through DbHandler and
 * hands control to NavigationHelper.AppNavigation. The two link commands push the terms page or
 * the detail page and pass ShowButton on to it.
 */
using System;
using System.Windows.Input;
using DormeLia.BLL_Track;
using static DormeLia.BLL_Track.Login;
using DormeLia.Views;
using Xamarin.Forms;

namespace DormeLia.ViewModels
{
    public class DataProtectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the six text sections and the two link texts; each setter raises
        /// PropertyChanged on every assignment.
        /// </summary>
        private string _part1a;
        private string _part1b;
        private string _part2a;
        private string _part2b;
        private string _part3a;
        private string _part3b;
        private string _dataProtectionText;
        private string _termsText;

        public ICommand SubmitCommand { protected set; get; }
        public ICommand DataProtectionCommand { protected set; get; }
        public ICommand TermsCommand { protected set; get; }

        public string Part1a
        {
            set
            {
                _part1a = value;
                OnPropertyChanged(nameof(Part1a));
            }

            get => _part1a;
        }

        public string Part1b
        {
            set
            {
                _part1b = value;
                OnPropertyChanged(nameof(Part1b));
            }

            get => _part1b;
        }

        public string Part2a
        {
            set
            {
                _part2a = value;
                OnPropertyChanged(nameof(Part2a));
            }


            get => _part2a;
        }

        public string Part2b
        {
            set
            {
                _part2b = value;
                OnPropertyChanged(nameof(Part2b));
            }

            get => _part2b;
        }

        public string Part3a
        {
            set
            {
                _part3a = value;
                OnPropertyChanged(nameof(Part3a));
            }

            get => _part3a;
        }

        public string Part3b
        {
            set
            {
                _part3b = value;
                OnPropertyChanged(nameof(Part3b));
            }

            get => _part3b;
        }

        public string DataProtectionText
        {
            set
            {
                _dataProtectionText = value;
                OnPropertyChanged(nameof(DataProtectionText));
            }

            get => _dataProtectionText;
        }

        public string TermsText
        {
            set
            {
                _termsText = value;
                OnPropertyChanged(nameof(TermsText));
            }

            get => _termsText;
        }

        /// <summary>
        /// A plain auto-property that raises no change event; it keeps its default of true when the
        /// parameterless constructor is used.
        /// </summary>
        public bool ShowButton { get; set; } = true;

        /// <summary>
        /// Chains to the parameterless constructor first, so all commands and texts exist before
        /// SubmitCommand is rebuilt with the same handler and ShowButton is overwritten.
        /// </summary>
        public DataProtectionViewModel(bool showButton) : this()
        {
            SubmitCommand = new Command(OnSubmit);
            ShowButton = showButton;
        }


        public DataProtectionViewModel()
        {
            SubmitCommand = new Command(OnSubmit);
            TermsCommand = new Command(OnTermsClick);
            DataProtectionCommand = new Command(OnDataProtectionClick);

            // LoadData is public and may also be called later; each call reassigns every text and
            // raises its change event.
            LoadData();
        }

        public void LoadData()
        {
            // Each text comes from the generated resource class, which resolves it for the current
            // UI culture.
            Title = Resx.AppResources.StringDataProtectionTitle;

            Part1a = Resx.AppResources.StringDataProtectionPart1a;
            Part1b = Resx.AppResources.StringDataProtectionPart1b;
            Part2a = Resx.AppResources.StringDataProtectionPart2a;
            Part2b = Resx.AppResources.StringDataProtectionPart2b;
            Part3a = Resx.AppResources.StringDataProtectionPart3a;
            Part3b = Resx.AppResources.StringDataProtectionPart3b;

            DataProtectionText = Resx.AppResources.StringDataProtectionBodyDataLink;

            TermsText = Resx.AppResources.StringDataProtectionBodyTermsLink;
        }


        protected async void OnSubmit()
        {
            // The agreement is set on the in-memory user before it is saved, so the stored record
            // carries it.
            AppUser.DataProtectAgrreement = true;
            await DbHandler.AddUpdateUser(AppUser);
            // Navigation starts only after the save has completed.
            NavigationHelper.AppNavigation();
        }

        protected async void OnTermsClick()
        {
            // Pushes onto the main page's stack, handing ShowButton to the terms page.
            await Application.Current.MainPage.Navigation.PushAsync(new TermsPage(ShowButton));
        }

        protected async void OnDataProtectionClick()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new DataProtectionDetailPage(ShowButton));
        }
    }
}
