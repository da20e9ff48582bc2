using System;
using System.Linq;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using DormeLia.ViewModels;
using DormeLia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DormeLia.Tests
{
    /// <summary>
    /// The pages no phone run reaches (those of iOS), in the Forms app (DormeLia) on the headless
    /// Forms platform with DormeLia.Droid's own platform services, started as MainActivity starts
    /// it: Forms.Init, then LoadApplication(new App()).
    /// </summary>
    public class FormsTests
    {
        /// <summary>The part of MainActivity that hosts Forms.</summary>
        private class HostActivity : FormsAppCompatActivity
        {
            public void Load(Xamarin.Forms.Application app) => LoadApplication(app);
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        private static void OnMain(Action action)
        {
            var done = false;
            MainLooper.Post(() => { action(); done = true; });
            Assert.True(MainLooper.RunUntil(() => done, TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public async Task IosPages_OpenWithTheirXamlAndResources()
        {
            // DormeLia.Droid registers its platform services with Forms.
            Assert.NotNull(typeof(DormeLia.Droid.MainActivity).Assembly);
            await MainTracker.InitAsync(TestApp.DataFolder);
            var activity = new HostActivity();
            Forms.Init(activity, null);
            OnMain(() => activity.Load(new App()));

            var pages = new Func<Page>[] { () => new WalkthroughiOSPage(), () => new NoPreciseLocationiOSPage() };
            foreach (var create in pages)
            {
                Page page = null;
                OnMain(() => Xamarin.Forms.Application.Current.MainPage = new NavigationPage(page = create()));

                // The dividers take DividerColor from the app's resources.
                Assert.NotEmpty(page.Descendants().OfType<BoxView>());
                Assert.All(page.Descendants().OfType<BoxView>(), b => Assert.NotEqual(Color.Default, b.Color));
                Assert.All(page.Descendants().OfType<Button>(), b => Assert.False(string.IsNullOrEmpty(b.Text), page.GetType().Name));
            }
        }
    }
}
