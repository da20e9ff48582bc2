/*
 * Copies reference days received with a sign-in into the local database, inserting days not yet
 * stored and updating those whose date changed. Calls run one at a time, and failures are logged
 * rather than thrown.
 */
using DormeLia.BLL_APIServices;
using DormeLia.Common.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DormeLia.BLL_Track
{
    public class ReferenceDayHelper
    {
        /// <summary>
        /// One refresh runs at a time, so two refreshes cannot both find a new day missing and
        /// both insert it.
        /// </summary>
        private static readonly SemaphoreSlim _mSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Days are matched by ReferenceId. Example: stored id 1 with a new date and unseen id 2
        /// give one update and one insert; an unchanged date is left alone. Stored days absent from
        /// the list are kept, and an exception on one day skips the rest.
        /// </summary>
        public static async Task RefreshReferenceDaysAsyncTask(List<ReferenceDate> days)
        {
            try
            {
                await _mSemaphore.WaitAsync();
                if (days != null && days.Count > 0)
                {
                    foreach (var day in days)
                    {
                        var oldReferenceDate = await DbHandler.GetReferenceDayAsync(day.ReferenceId);
                        if (oldReferenceDate == null)
                        {
                            await DbHandler.InsertAsync(day, true);
                        }
                        else
                        {
                            if (day.Date != oldReferenceDate.Date)
                            {
                                //update
                                await DbHandler.UpdateAsync(day, true);
                            }

                        }
                    }
                }

            }
            catch (Exception e)
            {
                Sentry.SentrySdk.CaptureException(e);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(e), AppMessagetype.Error, nameof(ReferenceDayHelper), nameof(RefreshReferenceDaysAsyncTask));

            }
            finally
            {
                // Released in finally, so a failed refresh does not block later ones.
                _mSemaphore.Release();
            }
        }
    }
}
