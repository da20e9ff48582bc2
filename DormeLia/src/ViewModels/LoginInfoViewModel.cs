/*
 * Backs the login help page, whose only command pops it off the main page's navigation stack.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using DormeLia.Views;

namespace DormeLia.ViewModels
{
    public class LoginInfoViewModel : BaseViewModel
    {
        public Xamarin.Forms.Command SubmitCommand { get; protected set; }

        public LoginInfoViewModel()
        {
            SubmitCommand = new Command(OnBackClicked);
        }
        public async void OnBackClicked(object obj)
        {
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
