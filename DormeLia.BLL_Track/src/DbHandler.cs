/*
 * Wraps one shared SQLite connection in static helpers through which the tracking code creates its
 * tables, stores records and reads them back in batches. InitDbConnection must run first: it
 * records the path and name, opens the DbConnection and creates or updates every table. Most other
 * methods then use _dbCon with no null check; only GetUserAsync initialises on demand. Each method
 * catches its own exceptions, logs them through ErrorHandler and usually Sentry, and returns null
 * or nothing. The exceptions are InitDbConnection itself and the insert and update methods called
 * with writeExceptionToDb false. SQLite errors trigger a call to InitDbConnection, batch reads
 * ordered by Id pair with the Delete methods that take a maxId, and the user's password is kept
 * apart from the User row.
 */
using System;
using System.Collections.Generic;
using DormeLia.Common;
using DormeLia.Common.Interface;
using SQLite;
using System.Threading;
using System.Threading.Tasks;
using DormeLia.Common.Model;
using Sentry;
using DormeLia.DAL;
using Xamarin.Essentials;

namespace DormeLia.BLL_Track
{
    /// <summary>
    /// All state is static, so every caller in the process shares one connection, one recorded path
    /// and name, and one user lock.
    /// </summary>
    public static class DbHandler
    {
        /// <summary>
        /// This is the single connection for the whole process. It is set once and never replaced
        /// or closed here, even after errors; only a failed initialisation clears it again.
        /// </summary>
        private static DbConnection _dbCon;
        /// <summary>
        /// Semaphore with a single slot, taken only by AddUpdateUser; other writes, including
        /// UpdateAsync or InsertOrReplaceAsync on a User, do not take it and can run alongside a
        /// user save.
        /// </summary>
        private static readonly SemaphoreSlim userSaveLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The user's password is kept under this key in the device's secure storage (encrypted
        /// by the Android keystore), not in the User table.
        /// </summary>
        private const string PasswordKey = "Password";

        /// <summary>
        /// Set by InitDbConnection before the connection is opened and kept even when opening
        /// fails, so the SQLite catch blocks below can retry initialisation with the same values;
        /// both this and DatabaseName must be non-empty for that retry.
        /// </summary>
        public static string DatabasePath { get; set; }
        public static string DatabaseName { get; set; }

        /// <summary>
        /// Reports only whether a connection object has been created; it does not touch the
        /// database, so true says nothing about whether the file can still be read or written.
        /// </summary>
        public static bool CheckConnection()
        {
            if (_dbCon == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Does nothing once a connection exists, so repeated calls, including those from the error
        /// handlers below, never replace a working connection. On the first call, or after a failed
        /// one, it stores databasePath and databaseName (default "GeoTracker"), opens the
        /// connection and creates the tables; any failure in that sequence is reported, the
        /// connection is cleared and the exception is rethrown.
        /// </summary>
        public static async Task InitDbConnection(string databasePath, string databaseName = "GeoTracker")
        {
            try
            {
                if (_dbCon == null)
                {
                    DatabasePath = databasePath;
                    DatabaseName = databaseName;
                    // _dbCon is assigned before the tables exist because CreateDbTablesAsync works
                    // through this field; while the awaits below run, other callers reading _dbCon
                    // already see a connection whose tables may not all be created yet.
                    _dbCon = new DbConnection(databasePath, databaseName);
                    await CreateDbTablesAsync();
                }
            }
            catch (Exception ex)
            {
                // A failed table creation leaves no connection, so a later call initialises again
                // and creates the missing tables.
                _dbCon = null;
                // The exception goes to Sentry before the ErrorHandler call, so it is reported
                // even if writing the error message fails.
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "InitDBConnection");
                // Rethrowing means callers see the failure; when this runs inside another method's
                // catch block, the exception leaves that block before its own log message is
                // written.
                throw;
            }
        }

        /// <summary>
        /// Creates each table in turn with sqlite-net's CreateTableAsync, which also adds new
        /// mapped columns to a table that already exists. Any failure other than the Device one
        /// propagates to InitDbConnection, which then clears the connection; tables created before
        /// the failure stay in the file and are simply checked again on the next attempt.
        /// </summary>
        private static async Task CreateDbTablesAsync()
        {
            await _dbCon.CreateTableAsync<BeaconPing>();
            await _dbCon.CreateTableAsync<BeaconRegion>();
            await _dbCon.CreateTableAsync<GeofencePing>();
            await _dbCon.CreateTableAsync<GeoPoint>();
            await _dbCon.CreateTableAsync<GeoRegion>();
            await _dbCon.CreateTableAsync<User>();
            // Device is the only table whose creation failure is tolerated here: the table is
            // dropped and rebuilt instead, so its existing rows are lost, but the tables after it
            // are still created and initialisation can finish.
            try
            {
                await _dbCon.CreateTableAsync<Device>();
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                await RecreateTable();
            }
            await _dbCon.CreateTableAsync<AppMessageInfo>();
            await _dbCon.CreateTableAsync<AppJobInfo>();
            await _dbCon.CreateTableAsync<AppString>();
            await _dbCon.CreateTableAsync<MotionActivity>();
            await _dbCon.CreateTableAsync<DailyPoint>();
            await _dbCon.CreateTableAsync<DailyValue>();
            await _dbCon.CreateTableAsync<LocationParameter>();
            await _dbCon.CreateTableAsync<ReferenceDate>();
            await _dbCon.CreateTableAsync<Accelerometer>();
        }

        /// <summary>
        /// Drops and recreates the Device table with its current mapping. Errors are only sent to
        /// Sentry and not rethrown, so if even this fails, initialisation goes on without a usable
        /// Device table and later reads such as the one in GetUserAsync fail and return null.
        /// </summary>
        private static async Task RecreateTable()
        {
            try
            {
                await _dbCon.DropTableAsync<Device>();
                await _dbCon.CreateTableAsync<Device>();
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Inserts one entity; a null entity is skipped without an error. With writeExceptionToDb
        /// true every error is logged and swallowed; with false it is rethrown, so only that mode
        /// lets a caller know whether the row was written. If no connection exists yet, the
        /// resulting NullReferenceException lands in the general catch.
        /// </summary>
        public static async Task InsertAsync<TAnyType>(TAnyType entity, bool writeExceptionToDb = true) where TAnyType : new()
        {
            try
            {
                if (entity != null)
                {
                    await _dbCon.InsertAsync(entity);
                }
            }
            catch (SQLiteException sqlEx)
            {
                // This condition repeats in every SQLite catch below: re-initialisation is
                // attempted only when both names were recorded, and InitDbConnection then acts
                // only if the connection is null, so with a live connection the call returns at
                // once and the same connection is kept.
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                // SQLite errors in this branch are not sent to Sentry; only the general branch
                // below captures them.
                if (writeExceptionToDb)
                {
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "InsertAsync");
                }
                else
                {
                    // A bare throw keeps the original stack trace; nothing is logged on this path,
                    // so the caller is responsible for reporting the error.
                    throw;
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                if (writeExceptionToDb)
                {
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "InsertAsync");
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Inserts the whole list through InsertAllAsync; a null or empty list is skipped without
        /// touching the connection. Errors are handled exactly as in InsertAsync, including the
        /// rethrow when writeExceptionToDb is false.
        /// </summary>
        public static async Task InsertListAsync<TAnyType>(List<TAnyType> entities, bool writeExceptionToDb = true) where TAnyType : new()
        {
            try
            {
                if (entities != null && entities.Count > 0)
                {
                   await _dbCon.InsertAllAsync(entities);
                }
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                if (writeExceptionToDb)
                {
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "InsertListAsync");
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                if (writeExceptionToDb)
                {
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "InsertListAsync");
                }
                else
                {
                    throw;
                }
            }

        }
        /// <summary>
        /// Updates the row whose primary key matches entity, and skips a null entity. The affected
        /// row count is discarded, so an entity with no matching row changes nothing and reports no
        /// error. Error handling follows InsertAsync.
        /// </summary>
        public static async Task UpdateAsync<TAnyType>(TAnyType entity, bool writeExceptionToDb = true) where TAnyType : new()
        {
            try
            {
                if (entity != null)
                {
                    await _dbCon.UpdateAsync(entity);
                }
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                if (writeExceptionToDb)
                {
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "UpdateAsync");
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                if (writeExceptionToDb)
                {
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "UpdateAsync");
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Writes entity as a new row or replaces the row with the same primary key. Unlike the
        /// three methods above it puts no new() constraint on TAnyType. Error handling follows
        /// InsertAsync.
        /// </summary>
        public static async Task InsertOrReplaceAsync<TAnyType>(TAnyType entity, bool writeExceptionToDb = true)
        {
            try
            {
                if (entity != null)
                {
                    await _dbCon.InsertOrReplaceAsync(entity);
                }
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                if (writeExceptionToDb)
                {
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "InsertOrReplaceAsync");
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                if (writeExceptionToDb)
                {
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "InsertOrReplaceAsync");
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves the user through the connection's own AddUpdateUser and then, only when
        /// user.Password is non-empty, writes the password to secure storage; a null or empty
        /// password leaves the previously stored one in place. Because the storage write follows
        /// the database write, a failed database step leaves the stored password unchanged. Every
        /// error is logged and swallowed, so callers cannot tell whether the save succeeded.
        /// </summary>
        public static async Task AddUpdateUser(IUser user)
        {
            // A second call that arrives while a first is still awaiting waits for it, so the later
            // user data is written last.
            await userSaveLock.WaitAsync();
            {
                try
                {
                    await _dbCon.AddUpdateUser(user);
                    if (!String.IsNullOrEmpty(user.Password))
                    {
                        // If this write throws, the user row has already been saved; the error
                        // then reaches the general catch and is logged, and the row and stored
                        // password may disagree.
                        await SecureStorage.SetAsync(PasswordKey, user.Password);
                    }
                }
                catch (SQLiteException sqlEx)
                {
                    if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                    {
                        // Re-initialisation runs while the lock is held; if it throws, the
                        // exception skips the log call below, but the finally block still releases
                        // the lock.
                        await InitDbConnection(DatabasePath, DatabaseName);
                    }
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "AddUpdateUser");
                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "AddUpdateUser");
                }
                finally
                {
                    // The lock is released in finally, so an exception cannot leave later
                    // AddUpdateUser calls waiting for ever.
                    userSaveLock.Release();
                }
            }
        }
        /// <summary>
        /// If no connection exists but a path and name were recorded, this method first calls
        /// InitDbConnection, and it returns null when there is still no connection. It then reads
        /// the first User row and fills in the password, the first Device row and all reference
        /// days. Null means either no user row or a failure, since every exception is logged and
        /// turned into null.
        /// </summary>
        public static async Task<User> GetUserAsync()
        {
            try
            {
                if (_dbCon == null && !String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }

                if (_dbCon != null)
                {
                    // Only the first row is read, so the table is treated as holding a single
                    // user.
                    var user = await _dbCon.Table<User>().FirstOrDefaultAsync();
                    if (user != null)
                    {
                        // A password that an earlier version stored in the table moves to the
                        // secure storage, and the table's copy is cleared.
                        user.Password = await SecureStorage.GetAsync(PasswordKey);
                        // Only a null from secure storage starts the migration, so once a password
                        // is stored there the column is never read again. The column check uses
                        // sqlite-net's table info, so a User table that never had a Password
                        // column skips raw SQL that would fail on an unknown column.
                        if (user.Password == null && (await _dbCon.GetTableInfoAsync("User")).Exists(c => c.Name == "Password"))
                        {
                            // The value is read for the loaded user's UId, while the update below
                            // clears the column in every row of the table.
                            user.Password = await _dbCon.ExecuteScalarAsync<string>("select Password from User where UId = ?", user.UId);
                            if (!String.IsNullOrEmpty(user.Password))
                            {
                                await SecureStorage.SetAsync(PasswordKey, user.Password);
                            }
                            // Runs even when the column held null or an empty string, so each
                            // migration attempt leaves the column cleared.
                            await _dbCon.ExecuteAsync("update User set Password = null");
                        }
                        // Only the first Device row is attached; when there is none, the user gets
                        // no device.
                        var device = await _dbCon.Table<Device>().FirstOrDefaultAsync();
                        if (device != null)
                        {
                            user.AddDevice(device);
                        }
                        // GetReferenceDaysAsync returns null on failure, in which case
                        // ReferenceDays keeps whatever the loaded User already had; an empty table
                        // gives an empty list, which does replace it.
                        var referenceDays = await GetReferenceDaysAsync();
                        if (referenceDays != null)
                        {
                            user.ReferenceDays = referenceDays;
                        }
                    }
                    // Null here when the User table is empty, which the caller cannot tell apart
                    // from the failure paths below.
                    return user;
                }
                else
                {
                    return null;
                }
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                // The same null is returned as for an empty table, so callers cannot distinguish a
                // failed read from a missing user.
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetUser SQL");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetUser");
                return null;
            }
        }

        /// <summary>
        /// Returns every GeoRegion row in storage order, an empty list when there are none and null
        /// after any error, so callers must treat null as a failed read rather than as no regions.
        /// </summary>
        public static async Task<List<GeoRegion>> GetGeoRegionsAsync()
        {
            try
            {
                var regions = await _dbCon.Table<GeoRegion>().ToListAsync();
                return regions;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetGeoRegionsAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetGeoRegionsAsync");
                return null;
            }
        }
        /// <summary>
        /// Looks up one region by Id; the result is null both when no row matches and, through the
        /// catch blocks, when the read fails.
        /// </summary>
        public static async Task<GeoRegion> GetGeoRegionAsync(int id)
        {
            try
            {
                var region = await _dbCon.Table<GeoRegion>().Where(x => x.Id == id).FirstOrDefaultAsync();
                return region;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetGeoRegionAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetGeoRegionAsync");
                return null;
            }
        }
        /// <summary>
        /// Identifier is compared with SQLite's default = operator, so this match is
        /// case-sensitive, unlike the UUID lookup for beacon regions further down.
        /// </summary>
        public static async Task<GeoRegion> GetGeoRegionAsync(string identifier)
        {
            try
            {
                var region = await _dbCon.Table<GeoRegion>().Where(x => x.Identifier == identifier).FirstOrDefaultAsync();
                return region;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetGeoRegionAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetGeoRegionAsync");
                return null;
            }
        }
        /// <summary>
        /// Removal is delegated to the connection's DeleteGeoRegion; errors are logged and
        /// swallowed, so to the caller a failed delete looks the same as a successful one.
        /// </summary>
        public static async Task DeleteGeoRegion(int id)
        {
            try
            {
                await _dbCon.DeleteGeoRegion(id);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteGeoRegion");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteGeoRegion");
            }
        }
        /// <summary>
        /// Same shape as DeleteGeoRegion: the connection decides which rows go, and failures are
        /// only logged.
        /// </summary>
        public static async Task DeleteBeaconRegion(int id)
        {
            try
            {
                await _dbCon.DeleteBeaconRegion(id);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteBeaconRegion");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteBeaconRegion");
            }
        }

        /// <summary>
        /// Unlike the region reads above, this method and the next four have only a general catch:
        /// SQLite errors are sent to Sentry as well, and no re-initialisation is attempted.
        /// </summary>
        public static async Task<List<BeaconRegion>> GetBeaconRegionsAsync()
        {
            try
            {
                var regions = await _dbCon.Table<BeaconRegion>().ToListAsync();
                return regions;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetBeaconRegionsAsync");
                return null;
            }
        }
        /// <summary>
        /// GetUserAsync calls this; there a null result leaves the user's reference days as they
        /// were.
        /// </summary>
        public static async Task<List<ReferenceDate>> GetReferenceDaysAsync()
        {
            try
            {
                var referenceDays = await _dbCon.Table<ReferenceDate>().ToListAsync();
                return referenceDays;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetBeaconRegionsAsync");
                return null;
            }
        }
        /// <summary>
        /// Matches on ReferenceId rather than on a column called Id; null when nothing matches or
        /// the read fails.
        /// </summary>
        public static async Task<ReferenceDate> GetReferenceDayAsync(int id)
        {
            try
            {
                var refDate = await _dbCon.Table<ReferenceDate>().Where(x => x.ReferenceId == id).FirstOrDefaultAsync();
                return refDate;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetBeaconRegionsAsync");
                return null;
            }
        }
        /// <summary>
        /// Returns the first LocationParameter whose Activity equals the given ActivityType, or
        /// null when none exists or the read fails; no ordering is applied, so if several rows
        /// share an activity, the one returned is not fixed.
        /// </summary>
        public static async Task<LocationParameter> GetLocationParameterAsync(ActivityType id)
        {
            try
            {
                var parameter = await _dbCon.Table<LocationParameter>().Where(x => x.Activity == id).FirstOrDefaultAsync();
                return parameter;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetLocationParameterAsync");
                return null;
            }
        }
        public static async Task<List<LocationParameter>> GetLocationParametersAsync()
        {
            try
            {
                var parameters = await _dbCon.Table<LocationParameter>().ToListAsync();
                return parameters;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetLocationParametersAsync");
                return null;
            }
        }


        /// <summary>
        /// Unlike the other lookups, this overload sends SQLite errors to Sentry before the
        /// re-initialisation attempt as well.
        /// </summary>
        public static async Task<BeaconRegion> GetBeaconRegionAsync(int id)
        {
            try
            {
                var region = await _dbCon.Table<BeaconRegion>().Where(x => x.Id == id).FirstOrDefaultAsync();
                return region;
            }
            catch (SQLiteException sqlEx)
            {
                SentrySdk.CaptureException(sqlEx);
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetBeaconRegionAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetBeaconRegionAsync");
                return null;
            }
        }
        public static async Task<BeaconRegion> GetBeaconRegionAsync(string uuid, int? major, int? minor)
        {
            try
            {
                // Both sides are lowercased, so a stored UUID matches regardless of letter case,
                // while Major and Minor must equal the given values.
                var region = await _dbCon.Table<BeaconRegion>().Where(x => x.Uuid.ToLower() == uuid.ToLower() && x.Major == major && x.Minor == minor).FirstOrDefaultAsync();
                return region;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetBeaconRegionAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetBeaconRegionAsync-2");
                return null;
            }
        }

        /// <summary>
        /// Returns every stored point at once, in contrast to the batch overload below, which
        /// orders by Id instead of GeoDate.
        /// </summary>
        public static async Task<List<GeoPoint>> GetGeoPointsAsync()
        {
            try
            {
                // Points come back oldest first by GeoDate.
                var geoPoints = await _dbCon.Table<GeoPoint>().OrderBy(x => x.GeoDate).ToListAsync();
                return geoPoints;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetGeoPointsAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetGeoPointsAsync");
                return null;
            }
        }
        /// <summary>
        /// Null on failure and an empty list when nothing is left, so a caller looping over batches
        /// has to stop on either.
        /// </summary>
        public static async Task<List<GeoPoint>> GetGeoPointsAsync(int take)
        {
            try
            {
                // Take(take) returns the first take points by Id, the order the upload's Id <= max
                // deletion relies on. A value of zero gives an empty list.
                var geoPoints = await _dbCon.Table<GeoPoint>().OrderBy(x => x.Id).Take(take).ToListAsync();
                return geoPoints;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetGeoPointsAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetGeoPointsAsync");
                return null;
            }
        }


        /// <summary>
        /// For example, with message Ids 3, 4, 7 and 9 stored and take 3, the batch holds 3, 4 and
        /// 7, so 7 is the highest Id of that batch and 9 is what the next read returns once those
        /// are deleted.
        /// </summary>
        public static async Task<List<AppMessageInfo>> GetAppMessagesAsync(int take)
        {
            try
            {
                // Messages are read by Id, so a batch followed by DeleteAppMessageInfos(maxId)
                // removes what was read.
                var appMessages = await _dbCon.Table<AppMessageInfo>().OrderBy(x => x.Id).Take(take).ToListAsync();
                return appMessages;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetAppMessagesAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetAppMessagesAsync");
                return null;
            }
        }        
        /// <summary>
        /// Follows the same Id-ordered batch pattern as the other take overloads; null on failure.
        /// </summary>
        public static async Task<List<GeofencePing>> GetGeofencePingsAsync(int take)
        {
            try
            {
                // The first pings by Id, capped at take rows.
                var geofencePings = await _dbCon.Table<GeofencePing>().OrderBy(x => x.Id).Take(take).ToListAsync();
                return geofencePings;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetGeoFencePingAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetGeoFencePingAsync");
                return null;
            }
        }  
        /// <summary>
        /// Follows the same Id-ordered batch pattern; the highest Id of a batch is what
        /// DeleteBeaconPings takes.
        /// </summary>
        public static async Task<List<BeaconPing>> GetBeaconPingsAsync(int take)
        {
            try
            {
                // The first pings by Id, capped at take rows.
                var beaconPings = await _dbCon.Table<BeaconPing>().OrderBy(x => x.Id).Take(take).ToListAsync();
                return beaconPings;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetBeaconPingAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetBeaconPingAsync");
                return null;
            }
        }        
        /// <summary>
        /// Batch overload ordered by Id; the overload below returns every activity ordered by
        /// ActivityDate instead.
        /// </summary>
        public static async Task<List<MotionActivity>> GetMotionActivityAsync(int take)
        {
            try
            {
                // The first activities by Id, capped at take rows.
                var motionActivities = await _dbCon.Table<MotionActivity>().OrderBy(x => x.Id).Take(take).ToListAsync();
                return motionActivities;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetMotionActivityAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetMotionActivityAsync");
                return null;
            }
        }
        /// <summary>
        /// Returns all activities at once, oldest ActivityDate first, or null after an error.
        /// </summary>
        public static async Task<List<MotionActivity>> GetMotionActivityAsync()
        {
            try
            {
                var motionActivities = await _dbCon.Table<MotionActivity>().OrderBy(x => x.ActivityDate).ToListAsync();
                return motionActivities;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetMotionActivityAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetMotionActivityAsync");
                return null;
            }
        }

        /// <summary>
        /// Returns an object whenever the read succeeds: with no stored row, a fresh AppJobInfo is
        /// returned but not saved, so changes to it last only if the caller writes it back. Null
        /// therefore means only that the read failed.
        /// </summary>
        public static async Task<IAppJobInfo> GetAppJobInfoAsync()
        {
            try
            {
                var jobInfo = await _dbCon.Table<AppJobInfo>().FirstOrDefaultAsync();
                if (jobInfo == null)
                {
                    return new AppJobInfo();
                }
                else
                {
                    return jobInfo;
                }
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetAppJobInfo");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetAppJobInfoAsync");
                return null;
            }
        }
        /// <summary>
        /// Passes maxId to the connection's DeleteBeaconPings, which decides which rows go; it
        /// pairs with the Id-ordered batches of GetBeaconPingsAsync. Errors are logged and
        /// swallowed.
        /// </summary>
        public static async Task DeleteBeaconPings(int maxId)
        {
            try
            {
                await _dbCon.DeleteBeaconPings(maxId);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteBeaconPings");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteBeaconPings");
            }
        }
        /// <summary>
        /// Counterpart of GetGeofencePingsAsync; the connection decides which rows go, and failures
        /// are only logged.
        /// </summary>
        public static async Task DeleteGeofencePings(int maxId)
        {
            try
            {
                await _dbCon.DeleteGeofencePings(maxId);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteGeofencePings");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteGeofencePings");
            }
        }
        /// <summary>
        /// Counterpart of GetGeoPointsAsync(take); the connection decides which rows go, and
        /// failures are only logged.
        /// </summary>
        public static async Task DeleteGeoPoints(int maxId)
        {
            try
            {
                await _dbCon.DeleteGeoPoints(maxId);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteGeoPoints");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteGeoPoints");
            }
        }

        /// <summary>
        /// Counterpart of GetAppMessagesAsync; failures are only logged, so rows that stay behind
        /// are read again in the next batch.
        /// </summary>
        public static async Task DeleteAppMessageInfos(int maxId)
        {
            try
            {
                await _dbCon.DeleteAppMessageInfos(maxId);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteAppMessageInfos");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteAppMessageInfos");
            }
        }
        /// <summary>
        /// Counterpart of GetMotionActivityAsync(take); the connection decides which rows go, and
        /// failures are only logged.
        /// </summary>
        public static async Task DeleteMotionActivities(int maxId)
        {
            try
            {
                await _dbCon.DeleteMotionActivities(maxId);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteAppMessageInfos");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteAppMessageInfos");
            }
        }

        /// <summary>
        /// Requires both Id and Language to match exactly; with no ordering applied, if several
        /// rows match, the first one SQLite returns is used.
        /// </summary>
        public static async Task<AppString> GetAppStringAsync(string id, string language)
        {
            try
            {
                var appString = await _dbCon.Table<AppString>().Where(x=>x.Id == id && x.Language == language).FirstOrDefaultAsync();
                return appString;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetAppStringAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetAppStringAsync");
                return null;
            }
        }
        /// <summary>
        /// Returns the strings of every language together, in storage order; null on failure.
        /// </summary>
        public static async Task<List<AppString>> GetAppStringAsync()
        {
            try
            {
                var appStrings = await _dbCon.Table<AppString>().ToListAsync();
                return appStrings;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetAppStringAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetAppStringAsync");
                return null;
            }
        }
        /// <summary>
        /// Passes both keys to the connection's DeleteAppStringOfLanguage; errors are logged and
        /// swallowed.
        /// </summary>
        public static async Task DeleteAppString(string id, string language)
        {
            try
            {
                await _dbCon.DeleteAppStringOfLanguage(id, language);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteAppString");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteAppString");
            }
        }

        /// <summary>
        /// Date is matched by equality, so the stored value and date must agree down to the time
        /// component; a date with a different time of day finds nothing.
        /// </summary>
        public static async Task<DailyPoint> GetDailyPointAsync(DateTime date)
        {
            try
            {
                var dBpoint = await _dbCon.Table<DailyPoint>().Where(x => x.Date == date).FirstOrDefaultAsync();
                return dBpoint;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetDailyPointAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetDailyPointAsync");
                return null;
            }
        }
        /// <summary>
        /// Every daily point in storage order, or null after an error.
        /// </summary>
        public static async Task<List<DailyPoint>> GetDailyPointsAsync()
        {
            try
            {
                var dailyPoints = await _dbCon.Table<DailyPoint>().ToListAsync();
                return dailyPoints;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetDailyPointsAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetDailyPointsAsync");
                return null;
            }
        }

        /// <summary>
        /// Passes date to the connection's DeleteDailyPoints, which decides which rows are removed;
        /// errors are logged and swallowed.
        /// </summary>
        public static async Task DeleteDailyPoint(DateTime date)
        {
            try
            {
                await _dbCon.DeleteDailyPoints(date);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteAppMessageInfos");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteAppMessageInfos");
            }
        }
        /// <summary>
        /// Passes date to the connection's DeleteDailyValues, a different connection method from
        /// the DeleteDailyValue used further down with the same argument type.
        /// </summary>
        public static async Task DeleteOldDailyValues(DateTime date)
        {
            try
            {
                await _dbCon.DeleteDailyValues(date);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteAppMessageInfos");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteAppMessageInfos");
            }
        }
        /// <summary>
        /// Reads every DailyValue row with no ordering; null on failure.
        /// </summary>
        public static async Task<List<DailyValue>> GetDailyValuesAsync()
        {
            try
            {
                var dailyValues = await _dbCon.Table<DailyValue>().ToListAsync();
                return dailyValues;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetGeoPointsAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetGeoPointsAsync");
                return null;
            }
        }

        /// <summary>
        /// Passes date to the connection's DeleteDailyValue; errors are logged and swallowed.
        /// </summary>
        public static async Task DeleteDailyValue(DateTime date)
        {
            try
            {
                await _dbCon.DeleteDailyValue(date);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteDailyValue");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteDailyValue");
            }
        }
        /// <summary>
        /// Pairs with GetAccelerometerAsync, whose batches are ordered by Id; the connection
        /// decides which rows maxId removes, and failures are only logged.
        /// </summary>
        public static async Task DeleteAccelerometer(int maxId)
        {
            try
            {
                await _dbCon.DeleteAccelerometer(maxId);
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "DeleteGeoPoints");
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "DeleteGeoPoints");
            }
        }
        /// <summary>
        /// take caps the batch size, and null is returned after any error.
        /// </summary>
        public static async Task<List<Accelerometer>> GetAccelerometerAsync(int take)
        {
            try
            {
                // Rows are ordered by Id, which is insertion order, like the other batch reads.
                // The log tag below says GetMotionActivityAsync.
                var accelerometers = await _dbCon.Table<Accelerometer>().OrderBy(x => x.Id).Take(take).ToListAsync();
                return accelerometers;
            }
            catch (SQLiteException sqlEx)
            {
                if (!String.IsNullOrEmpty(DatabaseName) && !String.IsNullOrEmpty(DatabasePath))
                {
                    await InitDbConnection(DatabasePath, DatabaseName);
                }
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(sqlEx), AppMessagetype.DbMessage, "DBHandler", "GetMotionActivityAsync");
                return null;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.DbMessage, "DBHandler", "GetMotionActivityAsync");
                return null;
            }
        }
    }
}
