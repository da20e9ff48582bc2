/*
 * Runs an Android permission walkthrough as a carousel of template pages whose Id strings "1" to
 * "9" map to view model steps, with any other Id mapping to Welcome. Each page change saves the
 * previous step, sets the new one, and asks the view model's PermissionHandling whether to
 * advance, jump to the child at the step's numeric value, or stay. The view model gets Close and
 * GoToStep as callbacks, so it can move or end the walkthrough itself. Moving past the last child
 * finishes it.
 */
using System;
using System.Threading.Tasks;
using ErrorHandler = DormeLia.BLL_Track.ErrorHandler;
using Sentry;
using DormeLia.Common.Model;
using DormeLia.ViewModels;
using DormeLia.Views.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughAndroidPage : CarouselPage
    {
        /// <summary>
        /// Assigned only after InitializeComponent, so the null checks skip any page change raised
        /// before the view model exists.
        /// </summary>
        WalkthroughAndroidViewModel vm;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (vm != null)
            {
                // Every child must implement IWalkthroughTemplate; a failed cast here is not
                // caught.
                IWalkthroughTemplate ct = (IWalkthroughTemplate)CurrentPage;
                Int16 index = -1;
                // A non-numeric Id makes TryParse return false and set index to 0, so neither
                // branch runs.
                var ret = Int16.TryParse(ct.Id, out index);
                if (ret && index > 0)
                {
                    // Switching to child 0 and back forces a real page change and reruns the
                    // permission check. An Id of "3" selects Children[3], so the Id must be a
                    // valid child index.
                    CurrentPage = Children[0];
                    CurrentPage = Children[index];
                }
                else if (ret && index == 0)
                {
                    CurrentPage = Children[0];
                    CurrentPage = Children[index];
                }
            }
        }

        public WalkthroughAndroidPage(bool callFromPermission)
        {
            InitializeComponent();
            // Passes navigation methods as callbacks so the view model can advance or finish the
            // walkthrough.
            vm = new WalkthroughAndroidViewModel(Close, GoToStep);
            vm.CallFromPermission = callFromPermission;
            NavigationPage.SetHasNavigationBar(this, true);
            this.BindingContext = vm;
        }

        private async Task GoToStep()
        {
            var currentIndex = Children.IndexOf(CurrentPage);
            var nextIndex = 0;
            // With 10 children, index 8 advances to 9, while index 9 calls Close instead.
            if (currentIndex < Children.Count - 1)
            {
                nextIndex = (currentIndex + 1);
                CurrentPage = Children[nextIndex];
            }
            else
            {
                await Close();
            }
        }
        private void GoToSpecific(Int16 index)
        {
            // Receives the step enum cast to Int16, so each step's numeric value must match its
            // child position.
            CurrentPage = Children[index];
        }

        async Task Close()
        {
            // Contains no await, so it runs synchronously and finishes through the view model.
            vm.Finish();
        }

        /// <summary>
        /// Because this is async void, the try block is the only place where failures after an
        /// await are handled.
        /// </summary>
        protected override async void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // Cast happens outside the try, so a child that is not a template throws unhandled.
            IWalkthroughTemplate ct = (IWalkthroughTemplate)CurrentPage;
            try
            {
                if (vm != null)
                {
                    // Saves the outgoing step before the switch replaces it.
                    vm.LastStep = vm.Step;
                    switch (ct.Id)
                    {
                        case "1":
                            {
                                vm.Step = WalkthroughAndroidViewModel.CurrentStep.LocationApp;
                                break;
                            }
                        case "2":
                            {
                                vm.Step = WalkthroughAndroidViewModel.CurrentStep.LocationGeneral;
                                break;
                            }
                        case "3":
                            {
                                vm.Step = WalkthroughAndroidViewModel.CurrentStep.Push;
                                break;
                            }
                        case "4":
                            {
                                vm.Step = WalkthroughAndroidViewModel.CurrentStep.ActivityRecognition;
                                break;
                            }
                        case "5":
                            {
                                vm.Step = WalkthroughAndroidViewModel.CurrentStep.Specific;
                                break;
                            }
                        case "6":
                            {
                                vm.Step = WalkthroughAndroidViewModel.CurrentStep.Specific2;
                                break;
                            }
                        case "7":
                            {
                                vm.Step = WalkthroughAndroidViewModel.CurrentStep.Bluetooth;
                                break;
                            }
                        case "8":
                            {
                                vm.Step = WalkthroughAndroidViewModel.CurrentStep.ServiceNotification;
                                break;
                            }
                        case "9":
                            {
                                vm.Step = WalkthroughAndroidViewModel.CurrentStep.End;
                                break;
                            }
                        default:
                            {
                                vm.Step = WalkthroughAndroidViewModel.CurrentStep.Welcome;
                                break;
                            }
                    }
                    // Advancing sets CurrentPage, which re-enters this handler. Steps keep
                    // chaining until PermissionHandling returns a value that does not move.
                    var move = await vm.PermissionHandling();
                    if (move == WalkthroughMove.moveNext)
                        await GoToStep();
                    else if (move == WalkthroughMove.moveSpecific)
                        GoToSpecific((Int16)vm.Step);
                }
            }
            catch (Exception ex)
            {
                     SentrySdk.CaptureException(ex);
                     // Logs under fixed page and method labels.
                     ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "WalthroughVariantPage", "GoToStep");
                System.Console.WriteLine(ex);
            }
        }

    }

}
