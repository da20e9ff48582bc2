/*
 * Uploads locally stored tracking data (beacon pings, geofence pings, geo points, app messages,
 * motion activities and accelerometer readings) to the remote API, then deletes or marks the rows
 * the server confirmed. UploadValidation chooses an upload type from the connectivity profile and
 * the static timestamps LastUpload, LastFullUpload and LastLogin. HandleRequest then builds a
 * UserLogin payload through CreateApiInterface, may drop an empty payload through
 * UploadValidationData, and sends it as a login or a plain data upload before cleaning up each
 * confirmed category. The timestamps are process-wide state: they are loaded from the stored
 * AppJobInfo the first time LastUpload is null and written back after a successful upload.
 * LoginAsync and DataUploadAsync are the entry points, and the support and reference-day requests
 * reuse the same API initialisation with the logged-in user's credentials.
 */
using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using DormeLia.Common.Resources;
using DormeLia.BLL_APIServices;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Sentry;

namespace DormeLia.BLL_Track
{
    public static class ApiDataHandler

    {
       /// <summary>
       /// Per-category row limits read from the database for each upload type: dailyUpload takes up
       /// to 100 rows of each kind, simpleThreeDaysUpload up to 1000 and fullUpload up to 10000.
       /// </summary>
       public  static int  TakeDailyUpload { get; set; } = 100;
       public  static int TakeThreeDaysUpload { get; set; } = 1000;

        public static int TakeFullUpload { get; set; } = 10000;

        /// <summary>
        /// LastUpload is set when HandleRequest starts, not when the server answers. A null value
        /// means the timestamps have not been loaded yet, and UploadValidation then reads them from
        /// AppJobInfo.
        /// </summary>
        public static DateTime? LastUpload { get; set; }
        public static DateTime? LastFullUpload { get; set; }
        /// <summary>
        /// When LastLogin is older than six hours, HandleRequest performs a full login instead of a
        /// plain data upload.
        /// </summary>
        public static DateTime? LastLogin { get; set; }

        /// <summary>
        /// UploadValidation runs with login=true, so no interval skip can come back; the result is
        /// noNetwork, fullUpload, dailyUpload or simpleThreeDaysUpload. Unlike DataUploadAsync,
        /// exceptions are rethrown after being reported to Sentry.
        /// </summary>
        public static async Task<IUser> LoginAsync(IUser user)
        {
            try
            {
                var uploadType = await UploadValidation(true);

                if (uploadType == UploadType.noNetwork)
                {
                    // Without network access, every upload flag except the accelerometer flag is
                    // cleared, so callers see nothing as uploaded.
                    user.Login = Common.LoginState.NONETWORK;
                    user.BeaconPingUploadSuccess = false;
                    user.GeoFencePingUploadSuccess = false;
                    user.GeoPointUploadSuccess = false;
                    user.AppMessagesUploadSuccess = false;
                    user.MotionActivityUploadSuccess = false;
                    return user;
                }
                else
                {
                    return await HandleRequest(user, uploadType, true);
                }
            }
            catch(Exception ex)
            {
                SentrySdk.CaptureException(ex);
                throw;
            }
        }

        /// <summary>
        /// Passing force=true bypasses the 10- and 60-minute interval checks in UploadValidation.
        /// The empty-payload check in HandleRequest still applies because login is false. On
        /// INTERVAL_SKIP the user comes back unchanged, and on an exception the method returns
        /// null.
        /// </summary>
        public static async Task<IUser> DataUploadAsync(IUser user, bool force = false)
        {
            try
            {
                var uploadType = await UploadValidation(force);

                if (uploadType == UploadType.INTERVAL_SKIP)
                    return user;

                if (uploadType == UploadType.noNetwork)
                {
                    user.Login = Common.LoginState.NONETWORK;
                    user.BeaconPingUploadSuccess = false;
                    user.GeoFencePingUploadSuccess = false;
                    user.GeoPointUploadSuccess = false;
                    user.AppMessagesUploadSuccess = false;
                    user.MotionActivityUploadSuccess = false;
                    return user;
                }
                else
                {
                    var response = await HandleRequest(user, uploadType, false);

                    // Login.UpdateData receives the server response unless the server reports the
                    // account as INACTIVE.
                    if (response.Login != Common.LoginState.INACTIVE)
                    {
                        await DormeLia.BLL_Track.Login.UpdateData(response);
                    }

                    return response;
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return null;
            }
        }

        private static async Task<IUser> HandleRequest(IUser user, UploadType state, bool login)
        {
            try
            {
                // The request is logged only while a user is actively logged in.
                if (Login.AppUser != null && Login.AppUser.Login == Common.LoginState.ACTIVE)
                {
                    ErrorHandler.WriteErrorMessage($"Handle Request: {state}", AppMessagetype.SUCCESS, nameof(ApiDataHandler), nameof(HandleRequest));
                }

                // Both timestamps are stamped before the request is sent. A failed or empty
                // attempt therefore still counts toward the skip windows in UploadValidation.
                if (state == UploadType.fullUpload)
                    LastFullUpload = DateTime.Now;

                LastUpload = DateTime.Now;

                UserLogin userlogin = await CreateApiInterface(user, state);

                // Login requests skip the empty-payload check, so a login is sent even when no
                // data is queued.
                if (!login)
                {
                    state = UploadValidationData(userlogin, state);

                    if (state == UploadType.INTERVAL_SKIP)
                        return user;
                }

                bool isApiInitialized = await ApiConnection.Init(AppResourcesLib.JsonFile);

                if (!isApiInitialized)
                    return null;

                IUser response;

                // The login path is taken for explicit logins or when LastLogin is more than six
                // hours old; a null LastLogin leads to a plain upload. UploadValidation defaults
                // LastLogin to exactly six hours before load time, so the next upload after that
                // load re-logs in once the clock has moved on. Example: LastLogin seven hours ago
                // gives a login; LastLogin two hours ago gives DataUploadAsync.
                if (login || (LastLogin.HasValue && LastLogin.Value < DateTime.Now.AddHours(-6)))
                {
                    response = await ApiConnection.LoginAsync(userlogin);

                    if (response == null)
                    {
                        // A null login response marks the user as NOUSER and returns before any
                        // local rows are removed.
                        user.Login = Common.LoginState.NOUSER;
                        user.BeaconPingUploadSuccess = false;
                        user.GeoPointUploadSuccess = false;
                        user.GeoFencePingUploadSuccess = false;
                        user.AppMessagesUploadSuccess = false;
                        return user;
                    }
                    LastLogin = DateTime.Now;
                }
                else
                {
                    response = await ApiConnection.DataUploadAsync(userlogin);
                }

                // Cleanup is keyed to the server's per-category success flags and uses exactly the
                // lists that were sent. Lists nulled by UploadValidationData, or left empty, are
                // skipped by the Remove helpers.
                if (response.GeoPointUploadSuccess)
                {
                    await RemoveGeoPoints(userlogin.GeoPoints);
                }

                if (response.BeaconPingUploadSuccess)
                {
                    await RemoveBeaconPings(userlogin.BeaconPings);
                }

                if (response.GeoFencePingUploadSuccess)
                {
                    await RemoveGeofencePings(userlogin.GeofencePings);
                }

                if (response.AppMessagesUploadSuccess)
                {
                    await RemoveAppMessagInfos(userlogin.AppMessages);
                }

                if (response.MotionActivityUploadSuccess)
                {
                    await RemoveMotionActivites(userlogin.MotionActivities);
                }

                if (response.AccelerometerUploadSuccess)
                {
                    await RemoveAcceleroemeter(userlogin.Accelerometers);
                }

                // The stored job dates are updated only when one of these four categories
                // succeeded. A success for motion activities or accelerometers alone does not
                // persist the timestamps.
                if (response.GeoPointUploadSuccess ||
                    response.BeaconPingUploadSuccess ||
                    response.GeoFencePingUploadSuccess ||
                    response.AppMessagesUploadSuccess)
                {
                    await UpdateAppJobInfoDates();
                }

                return response;
            }
            catch (Exception ex)
            {
                // Errors are converted into a NONETWORK user instead of being thrown, so callers
                // receive a user object rather than an exception from this stage.
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.ISSUE, "ApiHandler", nameof(HandleRequest));
                user.Login = LoginState.NONETWORK;
                user.BeaconPingUploadSuccess = false;
                user.GeoPointUploadSuccess = false;
                user.GeoFencePingUploadSuccess = false;
                user.AppMessagesUploadSuccess = false;
                return user;
            }
        }

        /// <summary>
        /// The user may be null, in which case the flags fall back to false and the project state
        /// falls back to OnBoarding. The device language comes from the current UI culture's
        /// two-letter code.
        /// </summary>
        private static async Task<UserLogin> CreateApiInterface(IUser user, UploadType state)
        {
            try
            {
                var userLogin = new UserLogin
                {
                    Username = user?.Username,
                    Password = user?.Password,
                    UserDevice = user?.UserDevice,
                    ProjectState = user?.ProjectState ?? ProjectStep.OnBoarding,
                    DataProtectAgrreement = user?.DataProtectAgrreement ?? false,
                    InstructionFinished = user?.InstructionFinished ?? false,
                    Verification = user?.Verification ?? false,
                    FinishParticipation = user?.FinishParticipation ?? false,
                    FinishParticipationText = user?.FinishParticipationText,
                    DeviceLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                    CurrentReferenceDay = user?.CurrentReferenceDay
                };

                if (userLogin.UserDevice != null)
                {
                    // The current app version is stamped on the device info before it is sent.
                    userLogin.UserDevice.AppVersion = CrossDeviceInfo.Current.AppVersion;
                }


                // Each upload type reads the stored rows with its own limit. Daily uploads set
                // AppMessages to null, so app messages travel only with three-day and full
                // uploads. Any other type, such as noNetwork or INTERVAL_SKIP, leaves every list
                // null.
                switch (state)
                {
                    case UploadType.dailyUpload:
                        userLogin.BeaconPings = await DbHandler.GetBeaconPingsAsync(TakeDailyUpload);
                        userLogin.GeofencePings = await DbHandler.GetGeofencePingsAsync(TakeDailyUpload);
                        userLogin.GeoPoints = await DbHandler.GetGeoPointsAsync(TakeDailyUpload);
                        userLogin.MotionActivities = await DbHandler.GetMotionActivityAsync(TakeDailyUpload);
                        userLogin.Accelerometers = await DbHandler.GetAccelerometerAsync(TakeDailyUpload);
                        userLogin.AppMessages = null;
                        break;
                    case UploadType.simpleThreeDaysUpload:
                        userLogin.BeaconPings = await DbHandler.GetBeaconPingsAsync(TakeThreeDaysUpload);
                        userLogin.GeofencePings = await DbHandler.GetGeofencePingsAsync(TakeThreeDaysUpload);
                        userLogin.GeoPoints = await DbHandler.GetGeoPointsAsync(TakeThreeDaysUpload);
                        userLogin.AppMessages = await DbHandler.GetAppMessagesAsync(TakeThreeDaysUpload);
                        userLogin.MotionActivities = await DbHandler.GetMotionActivityAsync(TakeThreeDaysUpload);
                        userLogin.Accelerometers = await DbHandler.GetAccelerometerAsync(TakeThreeDaysUpload);
                        break;
                    case UploadType.fullUpload:
                        userLogin.BeaconPings = await DbHandler.GetBeaconPingsAsync(TakeFullUpload); 
                        userLogin.GeofencePings = await DbHandler.GetGeofencePingsAsync(TakeFullUpload);
                        userLogin.GeoPoints = await DbHandler.GetGeoPointsAsync(TakeFullUpload);
                        userLogin.AppMessages = await DbHandler.GetAppMessagesAsync(TakeFullUpload);
                        userLogin.MotionActivities = await DbHandler.GetMotionActivityAsync(TakeFullUpload);
                        userLogin.Accelerometers = await DbHandler.GetAccelerometerAsync(TakeFullUpload);
                        break;
                    default:
                        break;
                }

                // Motion activities already marked Uploaded are filtered out, because
                // RemoveMotionActivites keeps recent ones and marks them instead of deleting them.
                // The take limit is applied before this filter, so fewer rows than the limit may
                // remain.
                if (userLogin.MotionActivities != null && userLogin.MotionActivities.Count > 0)
                {
                    userLogin.MotionActivities =
                        userLogin.MotionActivities.Where(x => x.Uploaded == false).ToList();
                }

                if (userLogin.GeoPoints != null && userLogin.GeoPoints.Count > 0)
                {
                    // Geo points flagged Remove == true are excluded; rows whose flag is false or
                    // null are sent.
                    userLogin.GeoPoints = userLogin.GeoPoints.Where(x => x.Remove == false || x.Remove == null).ToList();
                }

                return userLogin;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.ISSUE, "ApiHandler", nameof(CreateApiInterface));
                throw;
            }
        }

        /// <summary>
        /// Checks run in this order: interval skip, network access, loading the timestamps, then
        /// selection by connection profile.
        /// </summary>
        public static async Task<UploadType> UploadValidation(bool login)
        {
            var connectionTypes = Connectivity.ConnectionProfiles;

            // Interval skips apply only to non-login calls. On WiFi, Ethernet or Unknown the call
            // is skipped if a full upload ran within the last 10 minutes; on any other profile it
            // is skipped if any upload ran within 60 minutes. Example: on cellular with LastUpload
            // 30 minutes ago, the result is INTERVAL_SKIP.
            if (!login)
            {
                if (connectionTypes.Contains(ConnectionProfile.WiFi) ||
                    connectionTypes.Contains(ConnectionProfile.Ethernet) ||
                    connectionTypes.Contains(ConnectionProfile.Unknown))
                {
                    if (LastFullUpload != null && LastFullUpload > DateTime.Now.AddMinutes(-10))
                    {
                        return UploadType.INTERVAL_SKIP;
                    }
                }
                else
                {
                    if (LastUpload != null && LastUpload > DateTime.Now.AddMinutes(-60))
                    {
                        return UploadType.INTERVAL_SKIP;
                    }
                }
            }

            // Any access level other than Internet or ConstrainedInternet yields noNetwork.
            // Because this check comes after the interval check, an interval skip takes precedence
            // over a missing network.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet &&
                Connectivity.NetworkAccess != NetworkAccess.ConstrainedInternet)
            {
                return UploadType.noNetwork;
            }

            // The first call loads the timestamps from AppJobInfo. Missing dates default to 25
            // hours ago, so no window matches and a cellular connection then gets
            // simpleThreeDaysUpload.
            if (LastUpload == null)
            {
                var appJobInfo = await DbHandler.GetAppJobInfoAsync();
                LastFullUpload = appJobInfo?.LastFullUploadDate ?? DateTime.Now.AddHours(-25);
                LastUpload = appJobInfo?.LastUploadDate ?? DateTime.Now.AddHours(-25);
                LastLogin = appJobInfo?.LastLogin ?? DateTime.Now.AddHours(-6);
            }

            if (connectionTypes.Contains(ConnectionProfile.WiFi) ||
                connectionTypes.Contains(ConnectionProfile.Ethernet) ||
                connectionTypes.Contains(ConnectionProfile.Unknown))
            {
                return UploadType.fullUpload;
            }
            else
            {
                // Comparisons with a null LastFullUpload are false, which leads to
                // simpleThreeDaysUpload. Example on cellular: a full upload 2 hours ago gives
                // INTERVAL_SKIP, or dailyUpload when logging in; 5 hours ago gives dailyUpload; 8
                // hours ago gives simpleThreeDaysUpload. LastFullUpload is set only by fullUpload,
                // which only WiFi-like profiles produce.
                if (LastFullUpload >= DateTime.Now.AddHours(-4) && !login)
                {
                    return UploadType.INTERVAL_SKIP;
                }
                else if (LastFullUpload >= DateTime.Now.AddHours(-6))
                {
                    return UploadType.dailyUpload;
                }
                else
                {
                    return UploadType.simpleThreeDaysUpload;
                }
            }

        }

        /// <summary>
        /// Nulls out empty lists and returns INTERVAL_SKIP only when every list, the accelerometers
        /// included, is empty or null.
        /// </summary>
        public static UploadType UploadValidationData(IUserLogin userLogin, UploadType uploadType)
        {
            // The result starts as INTERVAL_SKIP and switches to the caller's type as soon as any
            // list has rows. Empty lists are set to null so they are not sent.
            var localType = UploadType.INTERVAL_SKIP;

            if (userLogin.BeaconPings == null || userLogin.BeaconPings.Count == 0)
            {
                userLogin.BeaconPings = null;
            }
            else
            {
                localType = uploadType;
            }

            if (userLogin.GeofencePings == null || userLogin.GeofencePings.Count == 0)
            {
                userLogin.GeofencePings = null;
            }
            else
            {
                localType = uploadType;
            }

            if (userLogin.GeoPoints == null || userLogin.GeoPoints.Count == 0)
            {
                userLogin.GeoPoints = null;
            }
            else
            {
                localType = uploadType;
            }

            if (userLogin.AppMessages == null || userLogin.AppMessages.Count == 0)
            {
                userLogin.AppMessages = null;
            }
            else
            {
                localType = uploadType;
            }

            if (userLogin.MotionActivities == null || userLogin.MotionActivities.Count == 0)
            {
                userLogin.MotionActivities = null;
            }
            else
            {
                localType = uploadType;
            }

            // Accelerometers are checked only on a concrete UserLogin and are never nulled when
            // empty. For other IUserLogin implementations the cast yields null and the list is
            // ignored.
            if ((userLogin as UserLogin)?.Accelerometers?.Count > 0)
            {
                localType = uploadType;
            }

            return localType;
        }

        /// <summary>
        /// Only the highest Id among the uploaded pings is passed to DbHandler.DeleteBeaconPings.
        /// Example: uploaded Ids 5, 9 and 7 pass 9.
        /// </summary>
        private static async Task RemoveBeaconPings(IEnumerable<BeaconPing> beaconPings)
        {
            if (beaconPings == null || !beaconPings.Any())
            {
                return;
            }

            var maxid = beaconPings.Max(x => x.Id);

            await DbHandler.DeleteBeaconPings(maxid);
        }

        /// <summary>
        /// Same approach: the largest uploaded geofence ping Id is handed to
        /// DbHandler.DeleteGeofencePings.
        /// </summary>
        private static async Task RemoveGeofencePings(IEnumerable<GeofencePing> geofencePings)
        {
            if (geofencePings == null || !geofencePings.Any())
            {
                return;
            }

            var maxid = geofencePings.Max(x => x.Id);
            await DbHandler.DeleteGeofencePings(maxid);
        }

        /// <summary>
        /// Same approach for geo points, using the largest uploaded Id.
        /// </summary>
        private static async Task RemoveGeoPoints(IEnumerable<GeoPoint> geoPoints)
        {
            if (geoPoints == null || !geoPoints.Any())
            {
                return;
            }

            var maxid = geoPoints.Max(x => x.Id);

            await DbHandler.DeleteGeoPoints(maxid);
        }

        /// <summary>
        /// Same approach for app messages, using the largest uploaded Id.
        /// </summary>
        private static async Task RemoveAppMessagInfos(IEnumerable<AppMessageInfo> appMessageInfos)
        {
            if (appMessageInfos == null || !appMessageInfos.Any())
            {
                return;
            }

            var maxid = appMessageInfos.Max(x => x.Id);

            await DbHandler.DeleteAppMessageInfos(maxid);
        }

        /// <summary>
        /// All stored motion activities are reloaded. Those with an Id up to the highest uploaded
        /// Id and dated more than a day ago are deleted through their own highest Id. Uploaded rows
        /// above that Id stay in the database but are marked Uploaded, so CreateApiInterface
        /// filters them out next time. Example: uploaded Ids 10 to 20, where 10 to 14 are older
        /// than a day, deletes up to 14 and marks 15 to 20.
        /// </summary>
        private static async Task RemoveMotionActivites(IEnumerable<MotionActivity> motionActivities)
        {
            if (motionActivities == null || !motionActivities.Any())
            {
                return;
            }

            List<MotionActivity> deleteActivites =
                (await DbHandler.GetMotionActivityAsync()).Where(x => x.Id <= motionActivities
                                .Max(y => y.Id))
                                .Where(x => x.ActivityDate <= DateTime.Now.AddDays(-1))
                                .ToList();

            if (deleteActivites.Count > 0)
            {
                int maxid = deleteActivites.Max(x => x.Id);
                await DbHandler.DeleteMotionActivities(maxid);
                motionActivities = motionActivities.Where(x => x.Id > maxid).ToList();
            }

            if (motionActivities.Count() > 0)
            {
                foreach (var activity in motionActivities)
                {
                    activity.Uploaded = true;
                    await DbHandler.UpdateAsync(activity);
                }
            }
        }

        /// <summary>
        /// If no job info row exists yet, one is created with Id 1. The in-memory upload
        /// timestamps, which were set at request start, are then saved; LastLogin is not written
        /// here.
        /// </summary>
        private static async Task UpdateAppJobInfoDates()
        {
            var info = await DbHandler.GetAppJobInfoAsync();

            if (info == null)
            {
                info = new AppJobInfo();
                info.Id = 1;
            }

            info.LastFullUploadDate = LastFullUpload;
            info.LastUploadDate = LastUpload;

            await DbHandler.InsertOrReplaceAsync(info);
        }

        /// <summary>
        /// Login.AppUser must be set. If it is not, the resulting exception is caught here and the
        /// method returns false, as it also does when API initialisation fails.
        /// </summary>
        public static async Task<bool> SupportRequestAsync(ISupportFormular support)
        {
            try
            {
                bool isApiInitialized = await ApiConnection.Init(AppResourcesLib.JsonFile);

                if (!isApiInitialized)
                    return false;

                return await ApiConnection.SupportRequestAsync(support, Login.AppUser.Username, Login.AppUser.Password);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ex.Message, AppMessagetype.ISSUE, "ApiDataHanlder", nameof(SupportRequestAsync));
                return false;
            }
        }

        /// <summary>
        /// Uses the same pattern as SupportRequestAsync, sending the logged-in user's credentials
        /// with the reference-day reset.
        /// </summary>
        public static async Task<bool> ResetReferenceDayRequestAsync(IResetReferenceDay referenceDay)
        {
            try
            {
                bool isApiInitialized = await ApiConnection.Init(AppResourcesLib.JsonFile);

                if (!isApiInitialized)
                    return false;

                return await ApiConnection.ResetReferenceDayAsync(referenceDay, Login.AppUser.Username, Login.AppUser.Password);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ex.Message, AppMessagetype.ISSUE, "ApiDataHanlder", "ResetRequestAsync");
                return false;
            }
        }

        /// <summary>
        /// The largest uploaded accelerometer Id is passed to DbHandler.DeleteAccelerometer.
        /// </summary>
        private static async Task RemoveAcceleroemeter(IEnumerable<Accelerometer> accelerometers)
        {
            if (accelerometers == null || !accelerometers.Any())
            {
                return;
            }

            var maxid = accelerometers.Max(x => x.Id);

            await DbHandler.DeleteAccelerometer(maxid);
        }
    }
}
