/*
 * Sets up the Xamarin.Forms application and its lifecycle hooks. The constructor makes the Android
 * window resize for the soft keyboard and applies the device culture on iOS and Android. It then
 * starts an unawaited background load-and-save of the job-info record and navigates straight away.
 * OnStart and OnResume clear the badge and re-evaluate project state and reference day. OnResume
 * also rebuilds navigation if that evaluation changed the user's project state, then raises
 * Resumed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using DormeLia.DependancyInterfaces;
using DormeLia.Resx;
using Rg.Plugins.Popup.Services;
using Sentry;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Device = Xamarin.Forms.Device;

namespace DormeLia
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this,Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                AppResources.Culture = ci; // set the RESX for resource localization
                DependencyService.Get<ILocalize>().SetLocale(ci); // set the Thread for locale-aware methods
            }

            try
            {
                // The continuation runs whether the load succeeds or faults, so a stored record is
                // written on every launch.
                Task.Run(async () => await DbHandler.GetAppJobInfoAsync()).ContinueWith((t) =>
                {
                    if (t.IsFaulted)
                    {
                        // Flatten unwraps nested AggregateExceptions so each underlying error is
                        // reported to Sentry separately.
                        foreach (var x in t.Exception.Flatten().InnerExceptions)
                        {
                            SentrySdk.CaptureException(x);
                        }
                    }

                    // IsCompleted is also true for a faulted task, so a failed load still reaches
                    // the write below with a fresh record.
                    if (t.IsCompleted)
                    {
                        // Reading Result on a faulted task would rethrow, so a fault is treated
                        // like a missing record.
                        IAppJobInfo jobinf = t.IsFaulted ? null : t.Result;
                        if (jobinf == null)
                        {
                            jobinf = new AppJobInfo
                            {
                                Id = 1
                            };
                        }

                        jobinf.LastTrackingJobRunDate = System.DateTime.Now;
                        jobinf.LastRestartDate = System.DateTime.Now;
                        Helper.LogExceptions(Task.Run(async () =>
                        {
                            await DbHandler.InsertOrReplaceAsync(jobinf, true);
                        }));
                    }
                });
            }
            catch (Exception x)
            {
                // This catches only errors raised while scheduling the task, not those from the
                // asynchronous load.
                SentrySdk.CaptureException(x);
            }

            NavigationHelper.AppNavigation();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            DependencyService.Get<IBadgeCount>().ClearBadge();

            // With no logged-in user the stage counts as NoProject, so evaluation is skipped.
            var usrStage = Login.AppUser?.ProjectState ?? ProjectStep.NoProject;

            if (usrStage > ProjectStep.NoProject)
            {
                HandleReferenceDay.EvaluateStateAndReferenceDay();

                //On restart after update, nothing will have changed but navigations bars
                if(Login.AppUser?.ProjectState != usrStage)
                {
                    // The stage captured before evaluation is compared with the state afterwards
                    // to decide whether navigation must be rebuilt.
                    NavigationHelper.AppNavigation();
                }
            }

            Resumed?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnStart()
        {
            DependencyService.Get<IBadgeCount>().ClearBadge();
            HandleReferenceDay.EvaluateStateAndReferenceDay();
        }

        /// <summary>
        /// The event is static, so listeners subscribe without an App instance; it is raised at the
        /// end of each OnResume.
        /// </summary>
        public static event EventHandler Resumed;
    }
}
