/*
 * Records log and error messages for the current app user. Each message is stamped with the user
 * id, device id and app version, then written to the database in the background. If building or
 * writing it throws, it is queued in SyncList instead. Both public write methods first load the
 * user through GetUser when Login.AppUser is incomplete. After a write they flush any queued
 * messages through InsertSyncList, which batches them under a semaphore. Failures are reported to
 * Sentry, and failures of the handler itself are queued as Error messages attributed to
 * ErrorHandler.
 */
using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using Plugin.DeviceInfo;
using Sentry;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DormeLia.BLL_Track
{
    /// <summary>
    /// Static class to save error messages, information  to the database
    /// </summary>
    public static class ErrorHandler
    {
        /// <summary>
        /// Messages waiting for a batch insert; AddToSyncList appends to it and InsertSyncList
        /// removes the front part it has stored.
        /// </summary>
        public static List<AppMessageInfo> SyncList = new List<AppMessageInfo>();
        /// <summary>
        /// A count of 1 keeps InsertSyncList flushes from overlapping.
        /// </summary>
        private static readonly SemaphoreSlim syncListLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Insert messages to Db
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messagetype"></param>
        /// <param name="class"></param>
        /// <param name="method"></param>
        public static void WriteErrorMessage(string message, AppMessagetype messagetype, string @class, string method)
        {
            IAppMessageInfo msg = new AppMessageInfo();
            // msg is created before the try so the catch can still queue it when user loading or
            // AddMessageInfo throws.
            try
            {
                //Get User and Device info
                if (Login.AppUser == null || Login.AppUser.UserDevice == null || Login.AppUser.Id == 0)
                {
                    //Get User and Device info
                    GetUser();
                }

                // A user id of 0 means no user could be loaded; the device id falls back to the
                // plugin's generated id and the version to an empty string.
                msg.AddMessageInfo(message, messagetype, @class, method
                    , Login.AppUser?.Id ?? 0
                    , Login.AppUser?.UserDevice?.DeviceId ?? Helper.GetDeviceId()
                    , Login.AppUser?.UserDevice?.AppVersion ?? "");

                //Execute
                WriteMessageToDb(msg);

                //Insert Synchronization list
                if (SyncList != null && SyncList.Count > 0)
                    InsertSyncList();

            }
            catch (Exception ex)
            {
                //Log error
                SentrySdk.CaptureException(ex);

                //Add message to syncronisation list
                AddToSyncList(msg);

                //Sync error message
                AddErrorHandlerException(ex, "WriteErrorMessage");
            }
        }

        /// <summary>
        /// Write Information Log to db
        /// </summary>
        /// <param name="message"></param>
        /// <param name="class"></param>
        /// <param name="method"></param>
        public static void WriteInformationLog(string message, string @class, string method)
        {
            // Same flow as WriteErrorMessage, with the type fixed to Information.
            AppMessagetype messagetype = AppMessagetype.Information;
            IAppMessageInfo msg = new AppMessageInfo();
            try
            {
                //Get User and Device info
                if (Login.AppUser == null || Login.AppUser.UserDevice == null || Login.AppUser.Id == 0)
                {
                    //Get User and Device info
                    GetUser();
                }

                msg.AddMessageInfo(message, messagetype, @class, method
                    , Login.AppUser?.Id ?? 0
                    , Login.AppUser?.UserDevice?.DeviceId ?? Helper.GetDeviceId()
                    , Login.AppUser?.UserDevice?.AppVersion ?? "");

                //Execute
                WriteMessageToDb(msg);

                //Insert Synchronization list
                if (SyncList != null && SyncList.Count > 0)
                    InsertSyncList();

            }
            catch (Exception ex)
            {
                //Log error
                SentrySdk.CaptureException(ex);

                //Add to Sync messagelist
                AddToSyncList(msg);

                //Sync error message
                AddErrorHandlerException(ex, "WriteInformationLog");
            }
        }

        /// <summary>
        /// async void: the caller continues without waiting, and an insert failure is reported to
        /// Sentry here rather than reaching the caller's catch, so the message is not queued in
        /// that case.
        /// </summary>
        private static async void WriteMessageToDb(IAppMessageInfo msg)
        {
            try
            {
                await DbHandler.InsertAsync(msg as AppMessageInfo, false);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        private static void AddToSyncList(IAppMessageInfo msg)
        {
            try
            {
                SyncList.Add(msg as AppMessageInfo);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        private static void AddErrorHandlerException(Exception ex, string method)
        {
            try
            {
                var msg = new AppMessageInfo();
                // The message is only queued, not written, so a failing database call is not
                // repeated from inside the handler; device id and version have no fallback here
                // and may be null.
                msg.AddMessageInfo(CreateErrorString(ex), AppMessagetype.Error, "ErrorHandler", method
                    , Login.AppUser?.Id ?? 0
                    , Login.AppUser?.UserDevice?.DeviceId
                    , Login.AppUser?.UserDevice?.AppVersion);
                AddToSyncList(msg);
            }
            catch (Exception ex1)
            {
                SentrySdk.CaptureException(ex1);
            }
        }

        public static string CreateErrorString(Exception ex)
        {
            // Example: message "Timeout" with no inner exception gives "Timeout-"; an inner
            // exception adds its full text, so the result is cut to its first 500 characters.
            var errorMessage = $"{ex.Message}-{ex.InnerException}";
            return errorMessage.Length > 500 ? errorMessage.Substring(0, 500) : errorMessage;
        }

        /// <summary>
        /// async void like WriteMessageToDb; one flush runs at a time, and after the batch insert
        /// has completed only the messages it took are removed from the list.
        /// </summary>
        private static async void InsertSyncList()
        {
            await syncListLock.WaitAsync();
            try
            {
                if (SyncList != null && SyncList.Count > 0)
                {
                    var batch = new List<AppMessageInfo>(SyncList);
                    await DbHandler.InsertListAsync(batch, true);
                    // Removing by count from the front keeps messages appended while the insert
                    // was awaited; if the insert throws, nothing is removed and the batch stays
                    // queued.
                    SyncList.RemoveRange(0, batch.Count);
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                // The failure is queued as a new message, so it is stored by the next successful
                // flush.
                AddErrorHandlerException(ex, "InsertSyncList");
            }
            finally
            {
                syncListLock.Release();
            }
        }

        /// <summary>
        /// Get logged in user
        /// </summary>
        public static void GetUser()
        {
            try
            {
                // Wait blocks the caller until both the user lookup and the continuation have run;
                // Login.AppUser is replaced only by a non-null result.
                Task.Run(async () => await DbHandler.GetUserAsync()).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        foreach (Exception error in t.Exception.Flatten().InnerExceptions)
                            SentrySdk.CaptureException(error);
                    }
                    if (t.IsCompleted)
                    {
                        if (t.Result != null)
                            Login.AppUser = t.Result;
                    }
                }).Wait();
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                Console.WriteLine(ex);
            }
        }
    }
}
