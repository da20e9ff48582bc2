/*
 * Holds the one app-wide user and drives sign-in and sign-out for it. CheckLoginAsync sends
 * AppUser with the given credentials to the backend and, on an accepted reply, hands the returned
 * user to UpdateData. UpdateData merges local settings into that user, makes it the new AppUser
 * and refreshes the stored tables. AppUser must already be set, which MainTracker's start-up does.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DormeLia.BLL_APIServices;
using DormeLia.Common.Interface;

namespace DormeLia.BLL_Track
{
    public class Login
    {
        /// <summary>
        /// Set at start-up and replaced by UpdateData after an accepted sign-in; other classes read
        /// and change it in place.
        /// </summary>
        public static IUser AppUser { get; set; }
        /// <summary>
        /// While set, a further CheckLoginAsync call skips all work and returns the current
        /// AppUser; every exit path clears it, the catch included.
        /// </summary>
        private static bool _loginIsRunning;
        public static async Task<IUser> CheckLoginAsync(string username, string password, bool resetState)
        {
            try
            {
                if (!_loginIsRunning)
                {
                    _loginIsRunning = true;                    
                    // With resetState the user is first marked signed out, so a rejected attempt
                    // below leaves AppUser in that state.
                    if (resetState)
                    {
                        AppUser.Login = Common.LoginState.NotLoggedIn;
                        // A typed sign-in asks for a new token, so a cached one can't vouch for it.
                        ApiConnection.BearerToken = string.Empty;
                    }
                    // Empty credentials end the call before any request, and AppUser keeps its
                    // earlier username and password.
                    if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                    {
                        _loginIsRunning = false;
                        return AppUser;
                    }
                   
                    // Written onto AppUser before the request, so they stay in memory even when
                    // the backend rejects them.
                    AppUser.Username = username;
                    AppUser.Password = password;

                    // A null result or a NotLoggedIn state from the backend, or a typed sign-in
                    // without network, keeps the local AppUser and does not store the supplied
                    // credentials to the database.
                    var user = await ApiDataHandler.LoginAsync(AppUser);
                    if (user == null || user.Login == Common.LoginState.NotLoggedIn || (resetState && user.Login == Common.LoginState.NONETWORK))
                    {
                        _loginIsRunning = false;
                        return AppUser;
                    }
                    await UpdateData(user);
                   _loginIsRunning = false;                    
                }

                return AppUser;
            }
            catch (Exception e)
            {
                _loginIsRunning = false;
                Sentry.SentrySdk.CaptureException(e);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(e), Common.Model.AppMessagetype.Error, nameof(Login), nameof(CheckLoginAsync));
                return AppUser;
            }
        }

        /// <summary>
        /// Password, consent and device fields come from the local AppUser and override the
        /// backend's copy, because appUser replaces AppUser below.
        /// </summary>
        public static async Task UpdateData(IUser appUser)
        {
            appUser.Password = AppUser.Password;
            appUser.InstructionFinished = AppUser.InstructionFinished;
            appUser.DataProtectAgrreement = AppUser.DataProtectAgrreement;            
            appUser.Verification = AppUser.Verification;            
            appUser.UserDevice = AppUser.UserDevice;
            appUser.ReferenceDayChangeShow = AppUser.ReferenceDayChangeShow;

            // A reference day is chosen once and then kept. Example: with days three and ten days
            // ahead, the one three days ahead is taken; with only past days or none, today plus
            // five days is used. AppUser gets this value even if the method returns early.
            if (AppUser.CurrentReferenceDay == null)
            {
                if (appUser != null && appUser.ReferenceDays.Count > 0)
                {
                    var nextDate = appUser?.ReferenceDays.Where(x => x.Date > DateTime.Now).OrderBy(x => x.Date).FirstOrDefault();
                    if (nextDate != null)
                    {
                        AppUser.CurrentReferenceDay = nextDate.Date;
                    }
                    else
                    {
                        AppUser.CurrentReferenceDay = DateTime.Now.Date.AddDays(5);
                    }
                }
                else
                {
                    AppUser.CurrentReferenceDay = DateTime.Now.Date.AddDays(5);
                }
            }
            appUser.CurrentReferenceDay = AppUser.CurrentReferenceDay;

            // GameOver restarts at NotStarted; otherwise the higher of the local and backend steps
            // wins, by enum order.
            if (appUser.ProjectState == Common.ProjectStep.GameOver)
            {                
                appUser.ProjectState = Common.ProjectStep.NotStarted;
            }
            else
            {
                if (AppUser.ProjectState > appUser.ProjectState)
                {
                    appUser.ProjectState = AppUser.ProjectState;
                }
            }

            // For these states the merged user is dropped and nothing is stored, so AppUser stays
            // the previous object.
            if (appUser.Login == Common.LoginState.NotLoggedIn || appUser.Login == Common.LoginState.PasswordMust)
            {
                return;
            }
            AppUser = appUser;

            await DbHandler.AddUpdateUser(AppUser);
            await LocationHelper.RefreshDbGeofencingZones(AppUser.GeoRegions);
            await BeaconHelper.RefreshDbBeaconZonesAsyncTask(AppUser.BeaconRegions);
            await AppStringHelper.RefreshDbAppString(AppUser.AppStrings);
            await ReferenceDayHelper.RefreshReferenceDaysAsyncTask(AppUser.ReferenceDays);
            await LocationHelper.RefreshLocationParameterAsync(AppUser.LocationParameters);
        }


        /// <summary>
        /// Only the sign-in state changes; credentials and other fields stay on AppUser and in the
        /// database.
        /// </summary>
        public static async Task<IUser> Logout()
        {
            try
            {
                AppUser.Login = Common.LoginState.NotLoggedIn;
                await DbHandler.AddUpdateUser(AppUser);
                return AppUser;
            }
            catch (Exception e)
            {
                Sentry.SentrySdk.CaptureException(e);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(e), Common.Model.AppMessagetype.Error, nameof(Login), nameof(Logout));
                return AppUser;
            }
        }
        
        public static bool FbRestart { get; set; }

    }
}
