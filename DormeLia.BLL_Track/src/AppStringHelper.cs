/*
 * Keeps a local table of localized app strings in step with a supplied list, and reads text from
 * it with a German fallback. RefreshDbAppString reads one snapshot of the table, then runs a
 * delete pass, an insert pass and an update pass against that snapshot, matching rows on the Id
 * and Language pair. A one-slot semaphore keeps two refreshes from interleaving. Failures are sent
 * to Sentry and the error log instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DormeLia.Common.Model;

namespace DormeLia.BLL_Track
{
    public static class AppStringHelper
    {
        /// <summary>
        /// A count of 1 admits one refresh at a time; it is released in the finally block, so a
        /// failed pass does not block later refreshes.
        /// </summary>
        private static readonly SemaphoreSlim DbSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Returns the text for the requested language if that row has non-empty text, else the
        /// text of the "de" row, else null; e.g. id "x" whose "en" row has an empty Text yields the
        /// "de" text.
        /// </summary>
        public static async Task<string> GetTextStringAsync(string id, string language)
        {
            var appString = await DbHandler.GetAppStringAsync(id, language);
            if (appString != null && !string.IsNullOrEmpty(appString.Text))
            {
                return appString.Text;
            }
            language = "de";
            appString = await DbHandler.GetAppStringAsync(id, language);
            if (appString != null && !string.IsNullOrEmpty(appString.Text))
            {
                return appString.Text;
            }
            return null;
        }

        public static async Task RefreshDbAppString(List<AppString> inpAppStrings)
        {
            try
            {
                await DbSemaphore.WaitAsync();
                // A null or empty input returns without touching the table, so an empty list never
                // deletes every row.
                if (inpAppStrings != null && inpAppStrings.Count > 0)
                {
                    var dblist = await DbHandler.GetAppStringAsync();
                    if (dblist == null || dblist.Count == 0)
                    {
                        dblist = new List<AppString>();
                    }
                    // All three passes compare against the snapshot read before any change, so a
                    // pair inserted here is not also picked up by the update pass.
                    await RemoveAppStringsFromDbAsync(inpAppStrings, dblist);
                    await InsertAppStringsToDbAsync(inpAppStrings, dblist);
                    await UpdateAppStringsToDbAsync(inpAppStrings, dblist);
                }
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "AppStringHelper", "RefreshDbAppString");
            }
            finally
            {
                DbSemaphore.Release();
            }
        }

        private static async Task RemoveAppStringsFromDbAsync(List<AppString> iAppStrings, List<AppString> dblist)
        {
            // A row is deleted when no input entry matches both its Id and Language.
            var deletelist = dblist.Where(appstring => iAppStrings.All(f => f.Id != appstring.Id || (f.Id == appstring.Id && f.Language != appstring.Language))).ToList();
            foreach (var s in deletelist)
            {
                await DbHandler.DeleteAppString(s.Id, s.Language);
            }
        }

        private static async Task InsertAppStringsToDbAsync(List<AppString> iAppStrings, List<AppString> dblist)
        {
            // Picks input entries whose Id and Language pair has no stored row; e.g. input
            // ("a","en") with only ("a","de") stored is inserted.
            var insertList = iAppStrings.Where(astrings => dblist.All(f => f.Id != astrings.Id || (f.Id == astrings.Id && f.Language != astrings.Language))).ToList();
            foreach (var t in insertList)
            {
                if (t != null)
                {
                    await DbHandler.InsertAsync(t, true);
                }
            }
        }

        private static async Task UpdateAppStringsToDbAsync(List<AppString> iAppStrings, List<AppString> dblist)
        {
            // Every pair present in both lists is rewritten, even when its text is unchanged; the
            // row is read again so the stored object is the one passed to UpdateAsync.
            var upDateList = iAppStrings.Where(nb => dblist.Any(f => f.Id == nb.Id && f.Language == nb.Language)).ToList();
            foreach (var appstring in upDateList)
            {
                var inDb = await DbHandler.GetAppStringAsync(appstring.Id, appstring.Language);
                if (inDb != null)
                {
                    inDb.Id = appstring.Id;
                    inDb.Language = appstring.Language;
                    inDb.Text = appstring.Text;
                    await DbHandler.UpdateAsync(inDb, true);
                }
            }
        }
    }
}
