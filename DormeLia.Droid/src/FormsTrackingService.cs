using System.Collections.Generic;
using System.Threading.Tasks;
using DormeLia.BLL_Android;
using DormeLia.Common.Model;
using DormeLia.DependancyInterfaces;
using DormeLia.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(FormsTrackingService))]

namespace DormeLia.Droid
{
    /// <summary>
    /// Android implementation of ITrackingService: Forms calls are handed to the tracking part. The
    /// iOS and beacon members do nothing on this platform.
    /// </summary>
    public class FormsTrackingService : ITrackingService
    {
        public Task Start(bool forceStart)
        {
            return TrackingStarter.StartServices(forceStart, Android.App.Application.Context);
        }

        public bool StartiOS()
        {
            return false;
        }

        public Task StartBeaconServiceFromForms(bool Monitoring, bool Ranging)
        {
            return Task.CompletedTask;
        }

        public void RefreshLocationValues(List<LocationParameter> locationParameters)
        {
            TrackingService.RefreshLocationParameters(locationParameters);
        }

        public void MoveToBack()
        {

        }
    }
}
