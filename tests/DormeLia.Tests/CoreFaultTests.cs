using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;
using Xunit;

namespace DormeLia.Tests
{
    /// <summary>
    /// Faults found in the rules the core jobs rest on, each seen to give a wrong result before
    /// its mend.
    /// </summary>
    public class CoreFaultTests
    {
        /// <summary>
        /// The refresh deleted through DbConnection.DeleteAppString, which compares Id with "&lt;=",
        /// so dropping one string (or one language of it) deleted every string whose id sorts
        /// before it, in every language; it now deletes by id and language.
        /// </summary>
        [Fact]
        public async Task AppStringRefresh_DropsOnlyTheAbsentIdAndLanguage()
        {
            await CoreTests.Clear<AppString>();
            var all = new List<AppString>
            {
                new AppString { Id = "DataProtectionUrl", Language = "de", Text = "dp-de" },
                new AppString { Id = "FaqUrlAndroid", Language = "de", Text = "faq-de" },
                new AppString { Id = "InfoUrl", Language = "de", Text = "info-de" },
                new AppString { Id = "InfoUrl", Language = "en", Text = "info-en" },
                new AppString { Id = "ValidationUrl", Language = "de", Text = "val-de" },
            };
            await AppStringHelper.RefreshDbAppString(all);

            // The server drops English InfoUrl and ValidationUrl; the rest must stay.
            await AppStringHelper.RefreshDbAppString(all.Take(3).Select(s => new AppString { Id = s.Id, Language = s.Language, Text = s.Text }).ToList());

            Assert.Equal(new[] { "DataProtectionUrl:de", "FaqUrlAndroid:de", "InfoUrl:de" },
                CoreTests.Rows<AppString>().Select(s => s.Id + ":" + s.Language).OrderBy(s => s));
            Assert.Equal("info-de", await AppStringHelper.GetTextStringAsync("InfoUrl", "en"));
        }

        /// <summary>
        /// DbConnection.DeleteAppString compared Id with "&lt;=", so deleting one text id deleted
        /// every id that sorts before it as well.
        /// </summary>
        [Fact]
        public async Task AppStringDelete_RemovesOnlyThatId()
        {
            await CoreTests.Clear<AppString>();
            await DbHandler.InsertAsync(new AppString { Id = "DataProtectionUrl", Language = "de", Text = "dp-de" });
            await DbHandler.InsertAsync(new AppString { Id = "InfoUrl", Language = "de", Text = "info-de" });

            await new DAL.DbConnection(TestApp.DataFolder).DeleteAppString("InfoUrl");

            Assert.Equal("DataProtectionUrl", Assert.Single(CoreTests.Rows<AppString>()).Id);
        }

        /// <summary>
        /// Refreshes were let in five at a time, so two arriving together both found the new
        /// strings missing and both inserted them.
        /// </summary>
        [Fact]
        public async Task AppStringRefreshes_ArrivingTogether_StoreEachStringOnce()
        {
            await CoreTests.Clear<AppString>();
            List<AppString> Strings() => Enumerable.Range(1, 20).Select(i => new AppString { Id = "Text" + i, Language = "de", Text = "t" }).ToList();

            await Task.WhenAll(AppStringHelper.RefreshDbAppString(Strings()), AppStringHelper.RefreshDbAppString(Strings()));

            Assert.Equal(20, CoreTests.Rows<AppString>().Count);
        }

        /// <summary>
        /// Likewise two reference-day refreshes both found new days missing; one's insert then
        /// failed on the key or overwrote the other's, so days kept the earlier refresh's date.
        /// </summary>
        [Fact]
        public async Task ReferenceDayRefreshes_ArrivingTogether_KeepTheLast()
        {
            await CoreTests.Clear<ReferenceDate>();
            var today = DateTime.Now.Date;
            List<ReferenceDate> Days(int days) => Enumerable.Range(1, 20).Select(i => new ReferenceDate { ReferenceId = i, Date = today.AddDays(days) }).ToList();

            await Task.WhenAll(ReferenceDayHelper.RefreshReferenceDaysAsyncTask(Days(1)), ReferenceDayHelper.RefreshReferenceDaysAsyncTask(Days(2)));

            Assert.All(CoreTests.Rows<ReferenceDate>(), d => Assert.Equal(today.AddDays(2), d.Date));
        }

        /// <summary>
        /// SetNewReferenceDay logged Login.AppUser's flag instead of its user's, so it threw for a
        /// user passed in while none is loaded.
        /// </summary>
        [Fact]
        public void SetNewReferenceDay_WorksOnTheGivenUser()
        {
            var loaded = Login.AppUser;
            try
            {
                Login.AppUser = null;
                var user = new User
                {
                    ProjectState = ProjectStep.NoAlternative,
                    CurrentReferenceDay = DateTime.Now.Date.AddDays(-3),
                    ReferenceDays = new List<ReferenceDate> { new ReferenceDate { ReferenceId = 1, Date = DateTime.Now.Date.AddDays(4) } },
                };

                var result = HandleReferenceDay.SetNewReferenceDay(user, true);

                Assert.Equal(DateTime.Now.Date.AddDays(4), result.CurrentReferenceDay);
                Assert.Equal(ProjectStep.ActivityCheckSuitable, result.ProjectState);
                Assert.Equal(ReferenceDayChange.Show, result.ReferenceDayChangeShow);
            }
            finally
            {
                Login.AppUser = loaded;
            }
        }

        /// <summary>
        /// LocationHelper's update filter lacked parentheses, so with two zones at different
        /// places every zone counted as changed and an unchanged list raised ValueChanged.
        /// </summary>
        [Fact]
        public async Task GeoZoneRefresh_UnchangedList_RaisesNoChange()
        {
            await CoreTests.Clear<GeoRegion>();
            List<GeoRegion> Zones() => new List<GeoRegion>
            {
                new GeoRegion { Id = 1, Latitude = 52.5, Longitude = 13.4, DesiredAccuracy = 100 },
                new GeoRegion { Id = 2, Latitude = 48.1, Longitude = 11.6, DesiredAccuracy = 100 },
            };
            await LocationHelper.RefreshDbGeofencingZones(Zones());
            LocationHelper.ValueChanged = false;

            await LocationHelper.RefreshDbGeofencingZones(Zones());
            Assert.False(LocationHelper.ValueChanged);
        }

        /// <summary>
        /// Beacon zones with a negative coordinate got a fixed tiny distance, so a zone west of
        /// Greenwich ranked nearest wherever the phone was.
        /// </summary>
        [Fact]
        public async Task BeaconZones_WestOfGreenwich_RankByDistance()
        {
            await CoreTests.Clear<BeaconRegion>();
            await DbHandler.InsertAsync(new BeaconRegion { Id = 1, Uuid = "u1", Latitude = 40.71, Longitude = -74.01 });
            await DbHandler.InsertAsync(new BeaconRegion { Id = 2, Uuid = "u2", Latitude = 47.37, Longitude = 8.54 });

            var ranked = await BeaconHelper.CreateBeaconRegionListAsync(47.38, 8.53);

            Assert.Equal(new[] { 2, 1 }, ranked.Select(r => r.Id));
        }

        /// <summary>
        /// DbHandler.AddUpdateUser dropped a save that arrived while another was still running, so
        /// the later user data was lost.
        /// </summary>
        [Fact]
        public async Task UserSaves_ArrivingTogether_KeepTheLast()
        {
            await MainTracker.InitAsync(TestApp.DataFolder);
            var first = (User)await DbHandler.GetUserAsync();
            var second = (User)await DbHandler.GetUserAsync();
            first.Name = "first";
            second.Name = "second";

            await Task.WhenAll(DbHandler.AddUpdateUser(first), DbHandler.AddUpdateUser(second));

            Assert.Equal("second", CoreTests.Rows<User>().Single().Name);
        }
    }
}
