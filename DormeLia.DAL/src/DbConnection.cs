/*
 * Keeps one cached user and one device in a local SQLite database and trims rows from record
 * tables. AddUpdateUser updates the first stored user row or inserts one, deletes rows whose
 * Username differs when two or more exist, then saves the user's device the same way. Most delete
 * methods remove every row up to and including an Id or date cutoff. The region and app string
 * deletes, and DeleteDailyValue, match exactly.
 */
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DormeLia.DAL
{
    public class DbConnection : SQLiteAsyncConnection
    {
        /// <summary>
        /// The file path is the folder joined with the name, and the name has no extension added.
        /// The true flag stores DateTime values as ticks, so the date deletes below compare
        /// numbers.
        /// </summary>
        public DbConnection(string databasePath, string databaseName = "GeoTracker") : base(System.IO.Path.Combine(databasePath, databaseName), true)
        {
        }

        public async Task AddUpdateUser(IUser user)
        {
            try
            {
                // Only the first row is read, so the fields are copied onto it and it keeps its
                // primary key instead of a new row being added.
                User cachedUser = await Table<User>().FirstOrDefaultAsync();
                if (cachedUser != null)
                {
                    cachedUser.UpdateFields(user);
                    await UpdateAsync(cachedUser);
                }
                else
                {
                    cachedUser = new User();
                    cachedUser.AddBasicUser(user);
                    await InsertAsync(cachedUser);
                }
                // The cleanup runs after the upsert and before the device save.
                await Removeformultiusers(user.Username);
                await AddUpdateDevice(user.UserDevice);
            }
            catch (SQLiteException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task AddUpdateDevice(IDevice inputDevice)
        {
            // Only a concrete Device is stored. A null device or any other IDevice implementation
            // is skipped without error.
            var device = inputDevice as Device;
            if (device == null) 
                return;

            var existingDevice = await Table<Device>().FirstOrDefaultAsync();
            if(existingDevice != null)
            {
                // The input object takes the stored row's Id, so UpdateAsync overwrites that row
                // rather than adding a second one.
                device.Id = existingDevice.Id;
                await UpdateAsync(device);
            }
            else
            {
                await InsertAsync(device);
            }
        }

        private async Task Removeformultiusers(string username)
        {
            var count = await Table<User>().CountAsync();
            // With one row or none, nothing is deleted.
            if (count >= 2)
            {
                await ExecuteAsync("Delete from DbUser where Username != ?", username);
            }
        }

        /// <summary>
        /// Inclusive cutoff. For example, id 50 removes rows 1 to 50 and keeps 51 onward.
        /// </summary>
        public async Task DeleteAppMessageInfos(int id)
        {
            await ExecuteAsync("Delete from AppMessageInfo where Id <= ?", id);
        }

        public async Task DeleteMotionActivities(int id)
        {
            await ExecuteAsync("Delete from MotionActivity where Id <= ?", id);
        }

        public async Task DeleteGeofencePings(int id)
        {
            await ExecuteAsync("Delete from GeofencePing where Id <= ?", id);
        }

        public async Task DeleteBeaconPings(int id)
        {
            await ExecuteAsync("Delete from BeaconPing where Id <= ?", id);
        }

        public async Task DeleteGeoPoints(int id)
        {
            await ExecuteAsync("Delete from GeoPoint where Id <= ?", id);
        }

        public async Task DeleteAccelerometer(int id)
        {
            await ExecuteAsync("Delete from Accelerometer where Id <= ?", id);
        }

        /// <summary>
        /// Exact match, so at most the row with that Id is removed.
        /// </summary>
        public async Task DeleteGeoRegion(int id)
        {
            await ExecuteAsync("Delete from GeoRegion where Id = ?", id);
        }

        public async Task DeleteBeaconRegion(int id)
        {
            await ExecuteAsync("Delete from BeaconRegion where Id = ?", id);
        }

        public async Task DeleteQuestionnaire(int id)
        {
            await ExecuteAsync("Delete from Questionnaire where Id <= ?", id);
        }

        public async Task DeleteAppString(string id)
        {
            await ExecuteAsync("Delete from AppString where Id = ?", id);
        }

        public async Task DeleteAppStringOfLanguage(string id, string language)
        {
            await ExecuteAsync("Delete from AppString where Id = ? and Language = ?", id, language);
        }

        /// <summary>
        /// Removes every row dated at or before the given value.
        /// </summary>
        public async Task DeleteDailyPoints(DateTime date)
        {
            await ExecuteAsync("Delete from DailyPoint where Date <= ?", date);
        }

        public async Task DeleteDailyValues(DateTime date)
        {
            await ExecuteAsync("Delete from DailyValue where Date <= ?", date);
        }
        
        public async Task DeleteDailyValue(DateTime date)
        {
            // Only rows whose stored ticks equal the value are removed, so the time of day must
            // match too.
            await ExecuteAsync("Delete from DailyValue where Date = ?", date);
        }
    }
}
