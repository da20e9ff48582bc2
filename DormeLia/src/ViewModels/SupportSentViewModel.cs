/*
 * Binds one command that returns to the main screen: SubmitCommand runs OnNextClicked, which
 * replaces Application.Current.MainPage with a new MainPage in a white-bar NavigationPage,
 * dropping the old stack.
 */
using Xamarin.Forms;
using DormeLia.Views;

namespace DormeLia.ViewModels
{
    /// <summary>
    /// SupportSentViewModel
    /// </summary>
    public class SupportSentViewModel
    {
        public SupportSentViewModel()
        {
            this.SubmitCommand = new Command(OnNextClicked);
        }

        /// <summary>
        /// SubmitCommand
        /// </summary>
        public Command SubmitCommand { get; protected set; }

        /// <summary>
        /// OnNextClicked
        /// </summary>
        public void OnNextClicked(object obj)
        {
            Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackground = Brush.White };
        }
    }
}
