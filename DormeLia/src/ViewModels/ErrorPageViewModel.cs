/*
 * Backs the error page. SubmitCommand replaces the whole main page with a new navigation page
 * rooted at MainPage, and TappedCommand opens the support page for the tap id "11" only.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using DormeLia.Views;

namespace DormeLia.ViewModels
{
    public class ErrorPageViewModel : BaseViewModel
    {
        public ErrorPageViewModel()
        {
            SubmitCommand = new Command(OnNextClicked);
        }

        public Command TappedCommand
        {
            get
            {
                // The command parameter is the tap id as a string; any id other than "11" does
                // nothing.
                return new Command<string>((x) =>
                {
                    OnTapped(x);
                });
            }
        }

        public Xamarin.Forms.Command SubmitCommand { get; protected set; }


        public async void OnNextClicked(object obj)
        {
            // Assigning MainPage replaces the root, so the new stack holds only MainPage and no
            // back step leads to the error page.
            Application.Current.MainPage = new NavigationPage(new MainPage())
                                               {
                                                   BarBackground = Brush.White
                                               };
        }


        protected async void OnTapped(string tapId)
        {
            var internetAccess = Xamarin.Essentials.Connectivity.NetworkAccess;

            if (tapId == "11")
            {
                await Application.Current.MainPage.Navigation.PushAsync(new SupportPage());
            }
        }
    }
}
