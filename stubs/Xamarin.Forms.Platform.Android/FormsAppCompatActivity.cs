// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts
// a Forms application. With no screen to draw on, it keeps the pages' platform state: the page
// shown is platform-enabled (so its alerts go out as "Xamarin.SendAlert" messages) and gets
// Appearing/Disappearing as the main page, navigation and popups change.
using System;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::AndroidX.Fragment.App.FragmentActivity
    {
        Application _application;
        Page _shown;
        bool _paused;

        /// <summary>
        /// Makes the application current, shows its main page and sends start.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += (s, e) => Show(e.Modal);
            application.ModalPopped += (s, e) => e.Modal.SendDisappearing();
            ShowMainPage();
            application.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
            {
                _paused = false;
                _application?.SendResume();
            }
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                ShowMainPage();
        }

        void ShowMainPage()
        {
            _shown?.SendDisappearing();
            if (_shown is NavigationPage oldNavigation)
            {
                oldNavigation.Pushed -= OnPushed;
                oldNavigation.Popped -= OnPopped;
                oldNavigation.PoppedToRoot -= OnPopped;
            }

            _shown = _application.MainPage;
            if (_shown is NavigationPage navigation)
            {
                navigation.Pushed += OnPushed;
                navigation.Popped += OnPopped;
                navigation.PoppedToRoot += OnPopped;
                foreach (var page in navigation.Navigation.NavigationStack)
                    page.IsPlatformEnabled = true;
            }

            if (_shown != null)
                Show(_shown);
        }

        void OnPushed(object sender, NavigationEventArgs e)
        {
            var stack = ((NavigationPage)sender).Navigation.NavigationStack;
            if (stack.Count > 1)
                stack[stack.Count - 2].SendDisappearing();
            Show(e.Page);
        }

        void OnPopped(object sender, NavigationEventArgs e)
        {
            e.Page.SendDisappearing();
            ((NavigationPage)sender).CurrentPage?.SendAppearing();
        }

        static void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }
    }
}
