/*
 * A view model for a screen about precise location on iOS sets a title, body text and a
 * language-specific image at construction, raising a change notification for each. Its open
 * command requests precise location through the permission checker, then either marks the
 * instructions unfinished and saves the user when location or push permission is missing, or
 * replaces the main page. Its settings command opens system settings through the same dependency
 * service.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.DependancyInterfaces;
using DormeLia.Resx;
using DormeLia.Views;
using Xamarin.Forms;

namespace Footprints.ViewModels
{
    public class NoPreciseLocationiOSViewModel : INotifyPropertyChanged
    {
        public ICommand OpenCommand { get; protected set; }

        public ICommand SettingsCommand { get; protected set; }

        /// <summary>
        /// Starts with an empty delegate so the setters can raise the event without a null check,
        /// even when nothing is subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public NoPreciseLocationiOSViewModel()
        {
            OpenCommand = new Command(OnSubmit);
            SettingsCommand = new Command(OnSettings);

            Title = AppResources.PreciseLocation;

            Body = AppResources.PreciseLocationBody;

            // Any language other than de, fr or it falls back to the English image.
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "de":
                    Image = "PreciseLocationDe.png";
                    break;
                case "fr":
                    Image = "PreciseLocationFr.png";
                    break;
                case "it":
                    Image = "PreciseLocationIt.png";
                    break;
                default:
                    Image = "PreciseLocationEn.png";
                    break;
            }
        }
        private string _title { set; get; }
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        private string _body { set; get; }
        public string Body
        {
            get
            {
                return _body;
            }
            set
            {
                _body = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Body)));
            }
        }

        private string _image { set; get; }
        public string Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Image)));
            }
        }

        public async void OnSubmit()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Location counts as missing for every state except Always.
                var notLocationPermission = DependencyService.Get<IPermissionChecker>().IsLocationPermissionGrantediOS != LocationStateiOS.Always;
                var notPushPermission = DependencyService.Get<IPermissionChecker>().PushState == PushStateApp.NotGranted;

                // The request is made before the permission check, so it runs in both branches.
                DependencyService.Get<IPermissionChecker>().PreciseLocation();

                if (notLocationPermission || notPushPermission)
                {
                    // Persists the user with instructions unfinished and returns without changing
                    // the main page.
                    Login.AppUser.InstructionFinished = false;
                    await DbHandler.AddUpdateUser(Login.AppUser);
                    return;
                }
            }
            // Reached on platforms other than iOS, or on iOS when both permissions are in place.
            Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackground = Brush.White };
        }

        public void OnSettings()
        {
            DependencyService.Get<IPermissionChecker>().OpenSettings();
        }
    }
}
