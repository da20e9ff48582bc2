/*
 * Shared helpers: a device identifier from the device-info plugin, and a fire-and-forget way to
 * send a task's failures to Sentry.
 */
using Plugin.DeviceInfo;
using Sentry;
using System;
using System.Threading.Tasks;

namespace DormeLia.BLL_Track
{
    /// <summary>
    /// Contains static shared methods
    /// </summary>
    public static class Helper
    {
        public static string GetDeviceId()
        {
            CrossDeviceInfo.Current.GenerateAppId(true);
            return CrossDeviceInfo.Current.Id;
        }

        //Task Extension method
        public static void LogExceptions(this Task task)
        {
            // The continuation runs only on fault, so t.Exception is set; the caller is not made
            // to wait.
            task.ContinueWith(
                t =>
                {
                    foreach (var error in t.Exception.Flatten().InnerExceptions)
                        SentrySdk.CaptureException(error);
                },
               TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
