/*
 * Listener for the task that removes location updates. A failure only writes a debug message. A
 * success logs only for a registered user, then calls TrackingService to request location updates
 * again with the context held by TrackingStarter, so each successful removal is followed by a
 * fresh registration.
 */
using Android.Gms.Tasks;
using Java.Lang;
using DormeLia.Common;
using Object = Java.Lang.Object;

namespace DormeLia.BLL_Android
{
    public class LocationUpdateSuccessListener : Object, IOnSuccessListener, IOnFailureListener
    {
        public void OnFailure(Exception e)
        {
            BLL_Track.ErrorHandler.WriteErrorMessage("Removing location updates - Not Successfull", Common.Model.AppMessagetype.DEBUG, "LocationUpdateSuccessListener", "LocationUpdateSuccessListener");
        }

        void IOnSuccessListener.OnSuccess(Object result)
        {
            if (BLL_Track.Login.AppUser?.Login == LoginState.ISREGISTRATED)
                BLL_Track.ErrorHandler.WriteErrorMessage("Removing location updates - Successfull", Common.Model.AppMessagetype.DEBUG, "LocationUpdateSuccessListener", "LocationUpdateSuccessListener");
            TrackingService.RequestLocationUpdates(TrackingStarter.ApplicationContex);
        }
    }
}
