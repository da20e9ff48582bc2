/*
 * Collects linear-acceleration readings from the Android sensor service, holds them in memory and,
 * about every ten seconds, hands the batch to a background task that reduces it to one record.
 * That record holds the mean, maximum, minimum and population standard deviation for each axis,
 * and is stored when the user's SaveSensorData setting is on. Its largest and smallest axis means
 * are compared with those of the previous batch. A jump past ±2.5 requests a fresh location and,
 * while driving, switches location settings to the walking profile. Registration starts in
 * StartAccelerometerService or OnResume and ends in StopAccelerometerService or OnPause.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Hardware;
using Android.Runtime;
using AndroidX.Fragment.App;
using DormeLia.Common;
using DormeLia.Common.Model;
using System.Linq;
using DormeLia.BLL_Track;

namespace DormeLia.BLL_Android
{
    public class AccelerometerHandler: FragmentActivity, ISensorEventListener
    {
        private SensorManager _mSensorManager;
        private Sensor _mSensor;
        /// <summary>
        /// These hold the extreme axis means of the previous batch, used by SaveSensorData. Both
        /// start at 0, so the first batch can never fire either branch.
        /// </summary>
        double lastmin = 0;
        double lastmax = 0;
        private Accelerometer _currentaccelerometer;
        public List<Accelerometer> AccelerometerLst = new List<Accelerometer>();
        /// <summary>
        /// Raw readings gathered since the last flush; each entry keeps one event's x, y and z in
        /// the Average fields.
        /// </summary>
        private List<Accelerometer> _workingaccelerometerList = new List<Accelerometer>();
        /// <summary>
        /// Set ten minutes in the past, so the very first event passes the ten-second check and
        /// flushes a one-sample batch at once.
        /// </summary>
        private DateTime _lastFlush = DateTime.Now.AddMinutes(-10);

        public AccelerometerHandler(Android.Content.Context context)
        {
            _mSensorManager = context.GetSystemService(Context.SensorService) as SensorManager;
            // Linear acceleration has gravity removed, so a device at rest reads near zero on
            // every axis.
            _mSensor = _mSensorManager.GetDefaultSensor(SensorType.LinearAcceleration);
        }
        
        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {

        }

        public async void OnSensorChanged(SensorEvent e)
        {
            if (e.Sensor.Type != SensorType.LinearAcceleration)
            {
                return;
            }
            _workingaccelerometerList.Add(new Accelerometer()
            {
                StartWindow = DateTime.Now,
                AverageX = e.Values[0],
                AverageY = e.Values[1],
                AverageZ = e.Values[2]
            });

            // Example: with the last flush at t=0 s, events at 4 s and 9 s only append. The first
            // event at or after 10 s flushes all three.
            if (_lastFlush <= DateTime.Now.AddSeconds(-10))
            {
                _lastFlush = DateTime.Now;
                // The list is copied and replaced before the task starts, so later events go into
                // a fresh list while the task works on its own snapshot.
                var lst = _workingaccelerometerList.ToList();
                _workingaccelerometerList = new List<Accelerometer>();
                Task.Run(()=> SaveSensorData(lst)).LogExceptions();
            }
        }

        /// <summary>
        /// StartWindow is taken from the first sample's time. A null or empty batch returns early
        /// and leaves lastmin and lastmax unchanged.
        /// </summary>
        private async Task SaveSensorData(List<Accelerometer> samples)
        {
            if (samples == null || samples.Count==0)
            { return; }
            var acc = new Accelerometer()
            {
                StartWindow = samples[0].StartWindow,
                AverageX = samples.Average(x => x.AverageX),
                AverageY = samples.Average(y => y.AverageY),
                AverageZ = samples.Average(z => z.AverageZ),
                MaxX = samples.Max(x => x.AverageX),
                MaxY = samples.Max(y => y.AverageY),
                MaxZ = samples.Max(z => z.AverageZ),
                MinX = samples.Min(x => x.AverageX),
                MinY = samples.Min(y => y.AverageY),
                MinZ = samples.Min(z => z.AverageZ),
                StdDevX = StdDev(samples.Select(x => x.AverageX)),
                StdDevY = StdDev(samples.Select(y => y.AverageY)),
                StdDevZ = StdDev(samples.Select(z => z.AverageZ))
            };
            if (Login.AppUser?.SaveSensorData ?? false)
            { await DbHandler.InsertAsync(acc, true); }

            // These are the largest and smallest of the three axis means, not vector magnitudes.
            // For example, means (0.4, 3.1, -0.2) give 3.1 and -0.2.
            var NormUpper = Math.Max(acc.AverageX, Math.Max(acc.AverageY, acc.AverageZ));
            var NormLower = Math.Min(acc.AverageX, Math.Min(acc.AverageY, acc.AverageZ));
            // This fires only on a rise across 2.5 from a positive previous maximum. A previous
            // 1.2 followed by 3.1 fires; a previous 3.0 or 0 does not.
            if (NormUpper > 2.5 && lastmax < 2.5 && lastmax > 0)
            {
                TrackingService.GetCurrentLocation(false, false, false);
                if(Login.AppUser?.Login==LoginState.LoggedIn)
                {
                   ErrorHandler.WriteErrorMessage("Sensor Change Low to High", AppMessagetype.Debug, "AccelerometerHandler", "OnSensorChanged");
                }
                if (TrackingService.Currentparameters?.Activity == ActivityType.Driving)
                {
                   TrackingService.ChangeLocationParameterRequest(TrackingService.LocParameters.Where(x => x.Activity == ActivityType.Walking).FirstOrDefault(), null);
                }
            }
            // Mirror test for a fall below -2.5 from a negative previous minimum, e.g. -1.0
            // followed by -2.8.
            if (NormLower < -2.5 && lastmin > -2.5 && lastmin < 0)
            {
                TrackingService.GetCurrentLocation(false, false, false);
                if (Login.AppUser?.Login == LoginState.LoggedIn)
                {
                    ErrorHandler.WriteErrorMessage("Sensor Change Low to High", AppMessagetype.Debug, "AccelerometerHandler", "OnSensorChanged");
                }
                if (TrackingService.Currentparameters?.Activity == ActivityType.Driving)
                {
                    TrackingService.ChangeLocationParameterRequest(TrackingService.LocParameters.Where(x => x.Activity == ActivityType.Walking).FirstOrDefault(), null);
                }
            }
            // Stored after both tests, so the next batch compares against this one whether or not
            // a branch fired.
            lastmin = NormLower;
            lastmax = NormUpper;
        }

        /// <summary>
        /// The squared deviations are divided by the count, not the count minus one, and fewer than
        /// two values give 0. Example: 1 and 3 have mean 2, sum 2, and sqrt(2/2) = 1.
        /// </summary>
        private double StdDev(IEnumerable<double> values)
        {
            double ret = 0;
            int count = values.Count();
            if (count > 1)
            {
                //Compute the Average      
                double avg = values.Average();

                //Perform the Sum of (value-avg)_2_2      
                double sum = values.Sum(d => (d - avg) * (d - avg));

                //Put it all together      
                ret = System.Math.Sqrt(sum / count);
            }
            return ret;
        }

        protected override void OnPause()
        {
            base.OnPause();
            _mSensorManager.UnregisterListener(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The last argument is the maximum report latency in microseconds, here 10 s, which
            // lets the system deliver events in batches. StartAccelerometerService asks for 5 s
            // instead.
            _mSensorManager.RegisterListener(this, _mSensor, SensorDelay.Normal, 10000000);
        }

        public void StartAccelerometerService()
        {
            _mSensorManager.RegisterListener(this, _mSensor, SensorDelay.Normal, 5000000);
            _currentaccelerometer = new Accelerometer();
            _currentaccelerometer.StartWindow = DateTime.Now;
        }

        public void StopAccelerometerService()
        {
            _mSensorManager.UnregisterListener(this);
        }
    }
}
