/*
 * Backs the yes/no question of whether to end participation. No starts selected, submitting with
 * Yes pushes the reason page, and submitting with No or cancelling pops back.
 */
using System;
using Xamarin.Forms;
using DormeLia.Views;

namespace DormeLia.ViewModels
{
    public class FinishParticipationViewModel : BaseViewModel
    {
        private bool _yes;
        private bool _no;


        public FinishParticipationViewModel()
        {
            SubmitCommand = new Command(OnNextClicked);
            CancelCommand = new Command(OnCancelClicked);
            // Yes keeps its default of false, so submitting without a change pops the page. This
            // class does not keep the two flags in sync.
            No = true;
        }

        public bool Yes
        {
            set
            {
                _yes = value;
                OnPropertyChanged(nameof(Yes));
            }

            get => _yes;
        }

        public bool No
        {
            set
            {
                _no = value;
                OnPropertyChanged(nameof(No));
            }

            get => _no;
        }

        public Xamarin.Forms.Command SubmitCommand { get; protected set; }
        public Xamarin.Forms.Command CancelCommand { get; protected set; }

        public async void OnNextClicked(object obj)
        {
            // Only Yes is checked; the value of No does not affect the outcome.
            if(Yes)
                await Application.Current.MainPage.Navigation.PushAsync(new FinishParticipationReasonPage());
            else
                await Application.Current.MainPage.Navigation.PopAsync();
        }

        public async void OnCancelClicked(object obj)
        {
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
