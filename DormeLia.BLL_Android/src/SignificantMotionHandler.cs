/*
 * Listens for the Android significant-motion trigger sensor and, when it fires, saves the current
 * position and restarts activity recognition if its updates are stale. Start looks up the sensor
 * manager and sensor once, caches them, and requests a one-shot trigger; Stop cancels that
 * request. OnTrigger works through static state shared with TrackingService and
 * ActivityUpdateReceiver.
 */
using System;
using Android.Content;
using Android.Hardware;
using DormeLia.BLL_Android.Receiver;
using DormeLia.BLL_Track;
using static DormeLia.BLL_Track.Login;
using DormeLia.Common;
using DormeLia.Common.Model;

namespace DormeLia.BLL_Android
{
    public class SignificantMotionHandler : TriggerEventListener
    {
        public static bool SignificantMotionStarted { get; set; } = false;

        private SensorManager _mSensorManager;
        private Sensor _mSensor;
        private TriggerEventListener _triggerEventListener;

        public SignificantMotionHandler()
        {

        }

        public void StartSignificantMotionHandler(Context context)
        {
            // While either field is null, the lookup runs again on each call until both are found.
            if (_mSensor == null || _mSensorManager == null)
            {
                _mSensorManager = context.GetSystemService(Context.SensorService) as SensorManager;
                _mSensor = _mSensorManager.GetDefaultSensor(SensorType.SignificantMotion);
            }

            if ((_mSensor != null) && (_mSensorManager != null))
            {
                // A trigger sensor fires once and is then disabled, so this request must be made
                // again for each further event.
                _mSensorManager.RequestTriggerSensor(this, _mSensor);
            }
        }

        public void StopSignificantMotionHandler()
        {
            if (_mSensor != null)
            {
                _mSensorManager.CancelTriggerSensor(_triggerEventListener ?? this, _mSensor);
            }
        }

        public override void OnTrigger(TriggerEvent e)
        {
            if (e.Values != null && e.Values.Count > 0 && e.Values[0] == 1)
            {
                // So lange der Benutzer unterwegs ist: Position speichern und Bewegungserkennung veranlassen
                TrackingService.GetCurrentLocation(false, false, false);

                // ActivityRecognitionHandler neu starten, wenn die neuen Bewegungsdaten noch nicht vorliegen
                if (ActivityUpdateReceiver.LastActivityUpdate < DateTime.Now.AddMinutes(-2))
                {
                    // The time is stamped before restarting, so further triggers within two
                    // minutes skip the restart; e.g. with the last update at 10:00, a trigger at
                    // 10:03 restarts recognition and one at 10:01 does not.
                    ActivityUpdateReceiver.LastActivityUpdate = DateTime.Now;
                    if (TrackingService.Acr == null)
                    {
                        TrackingService.Acr = new ActivityRecognitionHandler(TrackingStarter.ApplicationContex);
                    }
                    TrackingService.Acr.StartActivityRecognition(TrackingStarter.ApplicationContex);
                }

                // Erkennung ausgelöst
                if (AppUser.Login == LoginState.InTracking) ErrorHandler.WriteErrorMessage("Significant Motion", AppMessagetype.Info, "SignificantMotionHandler", "OnTrigger");
            }
            // The flag is cleared after every trigger, including those whose first value is not 1.
            SignificantMotionStarted = false;
        }
    }
}
