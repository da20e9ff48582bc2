/*
 * Collects a support request from bound Name, Mail and Reason fields and sends it when
 * SubmitCommand runs OnNextClicked. The name is prefilled from the logged-in user. Empty fields
 * and malformed addresses each produce an alert and send nothing. A valid form is sent through
 * ApiDataHandler.SupportRequestAsync, and its boolean result chooses between the error page and
 * the sent page, either of which replaces MainPage.
 */
using DormeLia.Common;
using DormeLia.Common.Model;
using DormeLia.BLL_Track;
using Xamarin.Forms;
using DormeLia.Resx;
using DormeLia.Views;
using System.Net.Mail;
using System;

namespace DormeLia.ViewModels
{
    /// <summary>
    /// SupportViewModel
    /// </summary>
    public class SupportViewModel : BaseViewModel
    {
        private string _reason;
        private string _name;
        private string _mail;
        /// <summary>
        /// Backs IsNotValid, which raises its own change notification; OnNextClicked neither reads
        /// nor sets it.
        /// </summary>
        private bool _isnotvalid;

        public SupportViewModel()
        {
            this.SubmitCommand = new Command(OnNextClicked);
            // Only the name is prefilled, so the mail and reason fields start empty and the first
            // submit shows the empty-field alert unless the user fills them.
            this.Name = Login.AppUser.Name;
        }

        /// <summary>
        /// SubmitCommand
        /// </summary>
        public Command SubmitCommand { get; protected set; }

        /// <summary>
        /// Reason
        /// </summary>
        public string Reason
        {
            get { return _reason; }
            set
            {
                _reason = value; OnPropertyChanged("Reason");
            }
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value; OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Mail
        /// </summary>
        public string Mail
        {
            get { return _mail; }
            set
            {
                _mail = value; OnPropertyChanged("Mail");
            }
        }

        /// <summary>
        /// IsNotValid
        /// </summary>
        public bool IsNotValid
        {
            get { return _isnotvalid; }
            set
            {
                _isnotvalid = value; OnPropertyChanged("IsNotValid");
            }
        }

        /// <summary>
        /// OnNextClicked
        /// </summary>
        public async void OnNextClicked(object obj)
        {
            // Emptiness is checked before the address format, so IsValid is only ever reached with
            // non-empty mail text.
            if (string.IsNullOrEmpty(this.Name) || string.IsNullOrEmpty(this.Mail) || string.IsNullOrEmpty(this.Reason))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.StringMsgEmptyFieldTitle, AppResources.StringSupportMsgEmptyFieldText, "Ok").ConfigureAwait(true);
            }
            else if (!this.IsValid(this.Mail))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.StringMsgEmptyFieldTitle, AppResources.InvalidEmail, AppResources.StringOk).ConfigureAwait(true);
            }
            else
            {
                // The request carries the user's Id and Username alongside the form fields, and a
                // local timestamp from DateTime.Now.
                var res = await ApiDataHandler.SupportRequestAsync(new SupportFormular()
                {
                    Id = Login.AppUser.Id,
                    Username = Login.AppUser.Username,
                    Name = this.Name,
                    Mail = this.Mail,
                    Text = this.Reason,
                    SupportDate = DateTime.Now
                });
                // A false result opens ErrorPage; no alert is shown and the typed text is lost
                // with the replaced page.
                if (!res)
                {
                    Application.Current.MainPage = new NavigationPage(new ErrorPage());
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new SupportSentPage());
                }
            }
        }

        public bool IsValid(string emailaddress)
        {
            try
            {
                // Only FormatException is caught, and MailAddress rejects null or empty text with
                // other argument exceptions, so callers must pass non-empty text.
                MailAddress m = new MailAddress(emailaddress);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
