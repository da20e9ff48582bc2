/*
 * Drives a carousel of walkthrough pages from a view model's permission steps. The view model gets
 * this page's advance, skip and finish methods as callbacks. Each page change maps the page's Id
 * to a step, asks the view model how to move, and then may advance again or jump to a page by
 * index. Skip is set by the skip callback and cleared after the next permission check reads it.
 */
using System;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using DormeLia.Common.Model;
using DormeLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughiOSPage : CarouselPage
    {
        WalkthroughiOSViewModel vm;
        public bool Skip = false;
        public WalkthroughiOSPage()
        {
            InitializeComponent();

            // vm must be set before any page change, because OnCurrentPageChanged does nothing
            // while it is null.
            vm = new WalkthroughiOSViewModel(Close, GoToStep, SkipStep);
            BindingContext = vm;
        }

        private async Task GoToStep()
        {
            var currentIndex = Children.IndexOf(CurrentPage);
            var nextIndex = 0;
            // On the last child there is no next page, so the walkthrough finishes through the
            // view model instead.
            if (currentIndex < Children.Count - 1)
            {
                nextIndex = currentIndex + 1;
                CurrentPage = Children[nextIndex];
            }
            else
            {
                await Close();
            }
        }

        private async Task SkipStep()
        {
            // Read by the permission handling that the resulting page change triggers, and reset
            // there.
            Skip = true;

            await GoToStep();
        }

        private async Task Close()
        {
            await vm.Finish();
        }

        protected override async void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            // Every child is expected to implement the template interface, and this cast sits
            // outside the try below.
            var page = (Templates.IWalkthroughTemplate)CurrentPage;

            try
            {
                if (vm != null)
                {
                    // Keeps the previous step before it is overwritten.
                    vm.LastStep = vm.Step;

                    // Ids "1" to "6" map to steps, and any other Id falls back to Welcome.
                    switch (page.Id)
                    {
                        case "1":
                            vm.Step = WalkthroughiOSViewModel.CurrentStep.LocationApp;
                            break;
                        case "2":
                            vm.Step = WalkthroughiOSViewModel.CurrentStep.LocationAppSettings;
                            break;
                        case "3":
                            vm.Step = WalkthroughiOSViewModel.CurrentStep.Notification;
                            break;
                        case "4":
                            vm.Step = WalkthroughiOSViewModel.CurrentStep.ActivityRecognition;
                            break;
                        case "5":
                            vm.Step = WalkthroughiOSViewModel.CurrentStep.Bluetooth;
                            break;
                        case "6":
                            vm.Step = WalkthroughiOSViewModel.CurrentStep.End;
                            break;
                        default:
                            vm.Step = WalkthroughiOSViewModel.CurrentStep.Welcome;
                            break;
                    }

                    var retVal = await vm.PermissionHandling(Skip);
                    Skip = false;
                    // moveNext changes CurrentPage, which raises this handler again, so steps can
                    // chain one after another.
                    if (retVal == WalkthroughMove.moveNext)
                    {
                        await GoToStep();
                    }
                    else if (retVal == WalkthroughMove.moveSpecific)
                    {
                        // The step's numeric value is used as the child index, so step 2 selects
                        // the third child and enum order must match page order.
                        GoToSpecific((short)vm.Step);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and logged rather than rethrown, because an exception
                // escaping an async void handler would not be caught by any caller.
                Sentry.SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.appcrash, "WalthroughVariantPage", "GoToStep");
                Console.WriteLine(ex);
            }
        }

        private void GoToSpecific(short index)
        {
            CurrentPage = Children[index];
        }
    }
}
