/*
 * Starts the tracking part: opens the local database, loads the stored user or creates a new one,
 * refreshes its device details and stores it back as Login.AppUser. InitAsync hands out one shared
 * start-up task, InitOnceAsync does the work and reports success as true or false instead of
 * throwing, and AddUpdateDeviceInfo fills the device fields from the device-info plugin.
 */
using System;
using System.Threading.Tasks;
using DormeLia.BLL_APIServices;
using DormeLia.Common.Interface;
using Plugin.DeviceInfo;
using Sentry;

namespace DormeLia.BLL_Track
{
    public static class MainTracker
    {
        /// <summary>
        /// Guards initRunning, so two callers cannot both see no running task and start two.
        /// </summary>
        private static readonly object initLock = new object();
        private static Task<bool> initRunning;

        /// <summary>
        /// Callers that arrive while a start-up is still running (the activity's background task,
        /// the first page, the tracking part) share it, so the database is opened and the user
        /// stored once.
        /// </summary>
        public static Task<bool> InitAsync(string dbPath)
        {
            lock (initLock)
            {
                // A finished task, even one that returned false, is not reused, so a later call
                // retries the whole start-up.
                if (initRunning == null || initRunning.IsCompleted)
                {
                    initRunning = InitOnceAsync(dbPath);
                }
                return initRunning;
            }
        }

        private static async Task<bool> InitOnceAsync(string dbPath)
        {
            try
            {
                await DbHandler.InitDbConnection(dbPath, "GeoTracker");
                var user = await DbHandler.GetUserAsync();
                // A stored user is reused as it is; with none in the database a new empty user is
                // made.
                if (user != null)
                {
                    Login.AppUser = user;
                }                
                else
                {
                    Login.AppUser = new Common.Model.User();
                }
                Login.AppUser = AddUpdateDeviceInfo(Login.AppUser);
                // Stored at once, so the device fields written above are saved before any sign-in.
                await DbHandler.AddUpdateUser(Login.AppUser);
                
                
                return true;
            }
            catch (Exception e)
            {
                // Any failure, opening the database included, is logged and turned into false,
                // which every caller sharing the task then receives.
                SentrySdk.CaptureException(e);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(e), Common.Model.AppMessagetype.Error, nameof(MainTracker), nameof(InitAsync));
                return false;
            }
        }

        /// <summary>
        /// Writes the current device's details onto user.UserDevice and returns the same user.
        /// Example: stored id X and current id Y give PrevDeviceId X and DeviceId Y; an empty or
        /// unchanged stored id leaves PrevDeviceId as it was.
        /// </summary>
        private static IUser AddUpdateDeviceInfo(IUser user)
        {
            CrossDeviceInfo.Current.GenerateAppId();
            var deviceId = CrossDeviceInfo.Current.Id;
            if (!string.IsNullOrEmpty(user.UserDevice.DeviceId)
                && deviceId != user.UserDevice.DeviceId
                )
            {
                user.UserDevice.PrevDeviceId = user.UserDevice.DeviceId;
            }
            user.UserDevice.DeviceId = deviceId;            
            
            user.UserDevice.DeviceModel = CrossDeviceInfo.Current.Model;
            // Maps the plugin's idiom to the app's own enum; any value not listed becomes Unknown.
            switch (CrossDeviceInfo.Current.Idiom)
            {
                case Plugin.DeviceInfo.Abstractions.Idiom.Desktop:
                    user.UserDevice.DeviceIdiom = Common.Idiom.Desktop;
                    break;
                case Plugin.DeviceInfo.Abstractions.Idiom.Phone:
                    user.UserDevice.DeviceIdiom = Common.Idiom.Phone;
                    break;
                case Plugin.DeviceInfo.Abstractions.Idiom.Tablet:
                    user.UserDevice.DeviceIdiom = Common.Idiom.Tablet;
                    break;
                case Plugin.DeviceInfo.Abstractions.Idiom.TV:
                    user.UserDevice.DeviceIdiom = Common.Idiom.TV;
                    break;
                case Plugin.DeviceInfo.Abstractions.Idiom.Watch:
                    user.UserDevice.DeviceIdiom = Common.Idiom.Watch;
                    break;
                case Plugin.DeviceInfo.Abstractions.Idiom.Car:
                    user.UserDevice.DeviceIdiom = Common.Idiom.Car;
                    break;
                default:
                    user.UserDevice.DeviceIdiom = Common.Idiom.Unknown;
                    break;

            }            
            user.UserDevice.Platform = Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString();
            user.UserDevice.AppVersion = Plugin.DeviceInfo.CrossDeviceInfo.Current.AppVersion;
            user.UserDevice.OsVersion = Plugin.DeviceInfo.CrossDeviceInfo.Current.Version;
            user.UserDevice.Manufacturer = Plugin.DeviceInfo.CrossDeviceInfo.Current.Manufacturer;
            return user;
        }        
    }
}
