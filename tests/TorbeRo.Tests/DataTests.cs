/*
 * Checks the data layer against the local web services. Each test starts from an empty database in
 * DataFolder and drives BizAdsNewRespository, BusinessRepository or ExchangeRateRepository, either
 * directly or through StartApp. It then reads the SQLite tables back with Local to see what was
 * stored. Between steps, connectivity, HttpClient.DefaultProxy and the installed version are
 * switched to reach the offline, failing and unreachable paths. Several tests assert the counts 34
 * businesses and 39 categories again after a second sync, to show that nothing is stored twice.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Connectivity;
using SQLite;
using TorbeRo.Host;
using TorbeRo.Model;
using TorbeRo.Repositories;
using Xunit;

namespace TorbeRo.Tests
{
    // The version prompt, the ads sync, the local-first lookups and the exchange rates.
    public class DataTests : PhoneTest
    {
        /// <summary>
        /// Zero-padded year-month-day strings compare ordinally in calendar order, which the
        /// sync-window check relies on.
        /// </summary>
        string Today => DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// Opens the same TorbeRo.db3 the app writes, under DataFolder, and reads a whole table.
        /// The connection is closed before returning, so each call sees the rows present at that
        /// moment.
        /// </summary>
        T[] Local<T>() where T : new()
        {
            using (var db = new SQLiteConnection(System.IO.Path.Combine(DataFolder, "TorbeRo.db3")))
                return db.Table<T>().ToArray();
        }

        // Every request reaches the services' stand-in, but for those whose path holds `failing`.
        class FailingProxy : IWebProxy
        {
            /// <summary>
            /// A path fragment such as "/cats/". It is a plain substring test on AbsolutePath, so
            /// the query string never decides a match.
            /// </summary>
            readonly string failing;
            public FailingProxy(string failing) => this.failing = failing;
            public ICredentials Credentials { get; set; }
            /// <summary>
            /// A matching request goes to the same loopback port 9 that ServicesUnreachable uses,
            /// so it cannot connect. Every other request goes to Services.Address.
            /// </summary>
            public Uri GetProxy(Uri destination) => new Uri(destination.AbsolutePath.Contains(failing) ? "http://127.0.0.1:9" : Services.Address);
            /// <summary>
            /// Returning false sends even loopback destinations through GetProxy, so no request
            /// skips the diversion.
            /// </summary>
            public bool IsBypassed(Uri host) => false;
        }

        /// <summary>
        /// StartApp runs the sync on its own. The test waits for the windows, then checks the
        /// stored rows, including the JSON that WorkingHour and VideoLink keep as text for business
        /// 101.
        /// </summary>
        [Fact]
        public Task Home_syncs_the_changed_businesses_and_a_second_run_brings_nothing_twice() => OnPhone(async () =>
        {
            await StartApp();
            // Holds when FromDate <= today <= ToDate by ordinal compare. For example, a window
            // from the 1st to the 5th of a month holds on the 3rd. Until polls every 20 ms for up
            // to 10 seconds.
            await Until(() => Local<BackgroundSync>().All(s => string.CompareOrdinal(s.FromDate, Today) <= 0 && string.CompareOrdinal(Today, s.ToDate) <= 0));
            Assert.Equal(34, Local<Businesses>().Length);
            Assert.Equal(39, Local<BusinessCategory>().Length);
            var lotus = Local<Businesses>().Single(b => b.Business_ID == 101);
            Assert.StartsWith("{\"Code\":\"A005\",\"WorkingHour\":[{\"Day\":\"1\"", lotus.WorkingHour);
            Assert.Equal("{\"Code\":\"A011\",\"Url\":\"https://www.youtube.com/watch?v=Lotus101Tour\"}", lotus.VideoLink);

            // A second run returns 1 and both counts stay the same, so re-fetched rows add no
            // duplicates.
            Assert.Equal(1, await new BizAdsNewRespository().UpdateBusinessByAPI());
            Assert.Equal(34, Local<Businesses>().Length);
            Assert.Equal(39, Local<BusinessCategory>().Length);
        });

        /// <summary>
        /// Each case diverts one of the four sync endpoints on the first run only. The second run
        /// must still end with all 34 businesses and 39 categories, so the failed part is requested
        /// again rather than skipped.
        /// </summary>
        [Theory]
        [InlineData("/modifiedcount/")]
        [InlineData("/modifieddate/")]
        [InlineData("/cats-count/")]
        [InlineData("/cats/")]
        public Task A_sync_request_that_fails_is_asked_again_on_the_next_run(string failing) => OnPhone(async () =>
        {
            // DefaultProxy is a process-wide static, so this diversion holds for every request
            // until it is replaced.
            HttpClient.DefaultProxy = new FailingProxy(failing);
            await new BizAdsNewRespository().UpdateBusinessByAPI();
            // Calling Phone.Init again with the services' address undoes the FailingProxy before
            // the second run.
            Phone.Init(Services.Address);
            await new BizAdsNewRespository().UpdateBusinessByAPI();
            Assert.Equal(34, Local<Businesses>().Length);
            Assert.Equal(39, Local<BusinessCategory>().Length);
        });

        [Fact]
        public Task Offline_the_sync_brings_nothing_and_keeps_its_windows() => OnPhone(async () =>
        {
            // Connectivity is switched off before StartApp, so the sync the app starts also sees
            // no network. Every window keeps its starting FromDate, ready to be fetched once
            // online.
            CrossConnectivity.Current.IsConnected = false;
            await StartApp();

            Assert.Equal(0, await new BizAdsNewRespository().UpdateBusinessByAPI());
            Assert.Empty(Local<Businesses>());
            Assert.All(Local<BackgroundSync>(), s => Assert.Equal("2026-11-01", s.FromDate));
        });

        /// <summary>
        /// One sync fills the database, then going offline forces every lookup onto the local rows.
        /// Back online, the service's rows are appended. With the services unreachable, the local
        /// rows come back and StatusMessage records the failure.
        /// </summary>
        [Fact]
        public Task Older_lookups_read_the_synced_rows_and_top_up_from_the_service_online() => OnPhone(async () =>
        {
            await new BizAdsNewRespository().UpdateBusinessByAPI();
            var repository = new BusinessRepository();
            CrossConnectivity.Current.IsConnected = false;

            var restaurants = (await repository.GetBusinessAsyncByCategory(21, 0)).ToList();
            Assert.Equal(new[] { "Golden Lotus Hotel", "Yangon Noodle House" }, restaurants.Select(b => b.Name));
            // The category lookup joins township and region into Township, while
            // GetBusinessAsyncByBussinessID for the same business returns the bare township.
            Assert.Equal("Kamayut, Yangon Region", restaurants[0].Township);
            Assert.Equal(new[] { "Pyay Road Lodge", "Inya Lake Lodge", "Thamada Lodge" }, (await repository.GetBusinessAsyncByCategory(0, 0, "lodge")).Select(b => b.Name));
            // The extra "T0101" argument narrows the text search to two guest houses.
            Assert.Equal(new[] { "Kandawgyi Guest House", "Pearl Garden Guest House" }, (await repository.GetBusinessAsync(0, 0, "guest house", "T0101")).Select(b => b.Name));
            // Office Pro Equipment is in two categories, and listed once.
            Assert.Single(await repository.GetBusinessAsyncByCategory(0, 0, "office pro"));
            Assert.Single(await repository.GetBusinessAsync(0, 0, "office pro", ""));
            Assert.Equal("Kamayut", (await repository.GetBusinessAsyncByBussinessID(101)).Township);
            Assert.Equal(new[] { "Hotels" }, (await repository.GetAllCategoriesByBussinessID(101)).Select(c => c.Name));
            Assert.Equal("Hotels", (await repository.GetMainCategoryByBussinessID(101)).Name);

            CrossConnectivity.Current.IsConnected = true;
            var toppedUp = (await repository.GetBusinessAsyncByCategory(21, 0)).Select(b => b.Name);
            // Online, the local page comes first and the service's page is appended without
            // dropping repeats, so each name appears twice. StatusMessage stays null on success.
            Assert.Equal(new[] { "Golden Lotus Hotel", "Yangon Noodle House", "Golden Lotus Hotel", "Yangon Noodle House" }, toppedUp);
            Assert.Null(repository.StatusMessage);

            ServicesUnreachable();
            // Unreachable does not throw: the local two rows still come back, and only
            // StatusMessage reports the failure.
            Assert.Equal(new[] { "Golden Lotus Hotel", "Yangon Noodle House" }, (await repository.GetBusinessAsyncByCategory(21, 0)).Select(b => b.Name));
            Assert.StartsWith("Failed to retrieve data.", repository.StatusMessage);
        });

        [Fact]
        public Task The_next_page_goes_on_from_the_service_rows_a_short_local_page_showed() => OnPhone(async () =>
        {
            // Six businesses held locally; the service's 34 follow them over the two pages.
            var sync = new BizAdsNewRespository();
            // Only the business and category tables are filled here, with no BackgroundSync
            // windows or counts involved.
            await sync.GetAdsBusinessFromAPI("2026-11-01", "2026-11-05", 0, 500);
            await sync.GetAdsBizCatFromAPI("2026-11-01", "2026-11-05", 0, 500);
            var repository = new BusinessRepository();

            var first = (await repository.GetBusinessAsync(0, 0, null, null)).ToList();
            var second = (await repository.GetBusinessAsync(0, 1, null, null)).ToList();
            // A page holds 20 rows: the six local ones, then 14 from the service. The second page
            // must go on from the 15th service row, so 14 + 20 gives 34 distinct IDs, none
            // repeated or skipped.
            Assert.Equal(20, first.Count);
            Assert.Equal(34, first.Skip(6).Concat(second).Select(b => b.Business_ID).Distinct().Count());
        });

        /// <summary>
        /// Nothing is synced first, so both lookups must reach the service. When unreachable, the
        /// by-ID lookup returns an empty business with Business_ID 0 rather than null.
        /// </summary>
        [Fact]
        public Task Lookups_not_held_locally_come_from_the_service_and_a_failure_sets_StatusMessage() => OnPhone(async () =>
        {
            var repository = new BusinessRepository();
            Assert.Equal("Golden Lotus Hotel", (await repository.GetBusinessAsyncByBussinessID(101)).Name);
            Assert.Equal(new[] { "Hotels", "Restaurants" }, (await repository.GetAllCategoriesByBussinessID(101)).Select(c => c.Name));

            ServicesUnreachable();
            Assert.Equal(0, (await repository.GetBusinessAsyncByBussinessID(102)).Business_ID);
            Assert.StartsWith("Failed to retrieve data.", repository.StatusMessage);
        });

        [Fact]
        public Task Exchange_rates_are_the_latest_and_empty_when_unreachable() => OnPhone(async () =>
        {
            var repository = new ExchangeRateRepository();
            var latest = await repository.GetLatestCER_FromAPI();
            // rates maps currency codes to preformatted strings with thousands separators, not to
            // numbers.
            Assert.Equal("2,448.2", latest.rates["EUR"]);
            Assert.Equal("Central Bank of Myanmar", latest.info);

            ServicesUnreachable();
            // When unreachable, a result object is still returned, but its rates is null.
            Assert.Null((await repository.GetLatestCER_FromAPI()).rates);
            Assert.StartsWith("Failed to retrieve data.", repository.StatusMessage);
        });

        /// <summary>
        /// An installed version that differs from the services' version, with the services
        /// reachable, gets the offer. A matching version, or unreachable services, gets none.
        /// AcceptAlerts answers yes, so an offer also opens the store page.
        /// </summary>
        [Theory]
        [InlineData("0.9.0.0", true, true)]
        [InlineData("1.0.0.0", true, false)]
        [InlineData("0.9.0.0", false, false)]
        public Task Home_offers_an_update_only_for_another_version(string installed, bool reachable, bool offered) => OnPhone(async () =>
        {
            Phone.Version.AppVersion = installed;
            Phone.AcceptAlerts = true;
            if (!reachable)
                ServicesUnreachable();
            await StartApp();

            // A fixed one-second wait rather than Until, because the cases without an offer have
            // no screen change to poll for.
            await Task.Delay(1000);
            Assert.Equal(offered, Alerts().Contains("New Version Available !"));
            Assert.Equal(offered, Phone.Opened.Contains(new Uri("https://play.google.com/store/apps/details?id=com.example.listings")));
        });
    }
}
