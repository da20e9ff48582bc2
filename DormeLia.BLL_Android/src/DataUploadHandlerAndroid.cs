using System;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using DormeLia.Common.Model;
using Sentry;

namespace DormeLia.BLL_Android
{
    /// <summary>
    /// Uploads the stored data, then applies what the server sent back: the location parameters,
    /// the monitored beacon regions and the geofences.
    /// </summary>
    public static class DataUploadHandlerAndroid
    {
        /// <summary>
        /// force skips the upload intervals (periodic job, power, push); fixes pass false.
        /// </summary>
        public static async Task DataUploadAndroid(bool force)
        {
            try
            {
                TrackingStarter.CheckDb();
                if (Login.AppUser == null || Login.AppUser.Id == 0)
                    TrackingStarter.GetUser();
                if (Login.AppUser == null)
                    return;

                var user = await ApiDataHandler.DataUploadAsync(Login.AppUser, force);
                if (user == null)
                    return;

                // The upload stored the server's parameters, so the database holds the newest ones
                // also when this run was skipped.
                var locationParameters = await DbHandler.GetLocationParametersAsync();
                if (locationParameters != null && locationParameters.Count > 0)
                    TrackingService.RefreshLocationParameters(locationParameters);

                var context = TrackingStarter.ApplicationContex;
                await TrackingService.CheckIfRegionsChanged(TrackingStarter.LastLatitude, TrackingStarter.LastLongitude, context);
                if (TrackingStarter.LastLatitude != 0 && TrackingStarter.LastLongitude != 0 && TrackingService.GeofencingHandling != null)
                {
                    await TrackingService.GeofencingHandling.HandleGeofencingZonesAsync(TrackingStarter.LastLatitude, TrackingStarter.LastLongitude, context);
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "DataUploadHandlerAndroid", "DataUploadAndroid");
            }
        }
    }
}
