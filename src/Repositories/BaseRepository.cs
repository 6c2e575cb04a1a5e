/*
 * Each repository instance opens its own async connection to the same database file, but only the
 * first construction for a given path in a process runs the synchronous table creation and
 * seeding, under a lock. Subclasses use conn for local reads and CreateHttpClient for web calls,
 * and the repositories that set StatusMessage do so in place of throwing.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using SQLite;
using TorbeRo.Model;

namespace TorbeRo.Repositories
{
    /// <summary>
    /// Opens the local database, a file in the app's local data folder. The first open in a
    /// process creates the tables, and an empty database gets its seed: the two sync windows, the
    /// Home tiles' categories and the states and townships.
    /// </summary>
    public class BaseRepository
    {
        /// <summary>
        /// Both sync windows start with from and to on this same day, so each starts as an empty
        /// window.
        /// </summary>
        private const string SyncStartDate = "2026-11-01";
        /// <summary>
        /// Shared across every instance, so two repositories built on different threads at once
        /// cannot both run CreateDatabase.
        /// </summary>
        private static readonly object createLock = new object();
        /// <summary>
        /// The path last prepared; null before the first construction, so that one always creates.
        /// </summary>
        private static string createdPath;

        protected SQLiteAsyncConnection conn;
        public string StatusMessage { get; set; }

        public BaseRepository()
        {
            // SpecialFolderOption.Create makes the folder if it does not exist yet, so the file
            // can be opened there.
            string dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TorbeRo.db3");
            lock (createLock)
            {
                if (createdPath != dbPath)
                {
                    CreateDatabase(dbPath);
                    // Set only after CreateDatabase returns, so if it throws, the next
                    // construction tries again.
                    createdPath = dbPath;
                }
            }
            // Opened after the tables exist, so queries on conn find them.
            conn = new SQLiteAsyncConnection(dbPath);
        }

        /// <summary>
        /// A new client each call, asking for JSON replies.
        /// </summary>
        protected HttpClient CreateHttpClient()
        {
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return httpClient;
        }

        private static void CreateDatabase(string dbPath)
        {
            // A short-lived synchronous connection, closed by the using block before the async one
            // opens.
            using (var db = new SQLiteConnection(dbPath))
            {
                // CreateTable leaves an existing table and its rows in place, so this also runs on
                // an existing file.
                db.CreateTable<Businesses>();
                db.CreateTable<BusinessCategory>();
                db.CreateTable<Categories>();
                db.CreateTable<Townships>();
                db.CreateTable<Divisions>();
                db.CreateTable<BackgroundSync>();
                // Any BackgroundSync row counts as already seeded, and then none of the seed below
                // runs.
                if (db.Table<BackgroundSync>().Count() > 0)
                {
                    return;
                }

                // One transaction: if an insert fails, none of the seed is kept, BackgroundSync
                // stays empty and the next first open seeds again.
                db.RunInTransaction(() =>
                {
                    // IDs 1 and 2 match the Business_Ads and BizCat_Ads values of
                    // BackgroundUpdatedType.
                    db.InsertAll(new[]
                    {
                        new BackgroundSync { ID = 1, UpdatedType = (int)BackgroundUpdatedType.Business_Ads, FromDate = SyncStartDate, ToDate = SyncStartDate },
                        new BackgroundSync { ID = 2, UpdatedType = (int)BackgroundUpdatedType.BizCat_Ads, FromDate = SyncStartDate, ToDate = SyncStartDate },
                    });
                    db.InsertAll(new[]
                    {
                        new Categories { Category_ID = "89428F54-8D4B-4B97-B2D9-ADD7E0F3A991", Name = "Hotels", Name_Myanmar = "ဟိုတယ်များ", Name_Myanmar3 = "ဟိုတယ်များ" },
                        new Categories { Category_ID = "D631007B-8BC1-4D3A-868D-52387E3904DD", Name = "Highway Bus Lines", Name_Myanmar = "အဝေးပြေးကားလိုင်းများ", Name_Myanmar3 = "အဝေးပြေးကားလိုင်းများ" },
                        new Categories { Category_ID = "BCBB5E0C-4282-40CB-BA42-B4A832CCACD2", Name = "Air Ticketing Agents", Name_Myanmar = "လေယာဉ်လက်မှတ် ကိုယ်စားလှယ်", Name_Myanmar3 = "လေယာဉ်လက်မှတ် ကိုယ်စားလှယ်" },
                        new Categories { Category_ID = "6B6AFA0D-77C0-405A-9D0E-D97464025069", Name = "Office Equipment", Name_Myanmar = "ရုံးသုံးစက်ကိရိယာ", Name_Myanmar3 = "ရုံးသုံးစက်ကိရိယာ" },
                        new Categories { Category_ID = "5842E83E-7E9C-44AF-BBDA-C26F73AD2B3F", Name = "Office Rentals", Name_Myanmar = "ရုံးခန်းအငှားလုပ်ငန်း", Name_Myanmar3 = "ရုံးခန်းအငှားလုပ်ငန်း" },
                        new Categories { Category_ID = "011F2050-D584-4973-A4BD-E192B85819FA", Name = "Office Furniture", Name_Myanmar = "ရုံးသုံးပရိဘောဂများ", Name_Myanmar3 = "ရုံးသုံးပရိဘောဂများ" },
                    });
                    // The townships below point at these through Division_ID.
                    db.InsertAll(new[]
                    {
                        new Divisions { Division_ID = "D01", Name = "Yangon Region" },
                        new Divisions { Division_ID = "D02", Name = "Mandalay Region" },
                        new Divisions { Division_ID = "D03", Name = "Shan State" },
                    });
                    // Each Township_ID carries its division's number in its first two digits:
                    // T0201 belongs to D02.
                    db.InsertAll(new[]
                    {
                        new Townships { Township_ID = "T0101", Name = "Kamayut", Name_Myanmar = "ကမာရွတ်", Name_Myanmar3 = "ကမာရွတ်", Division_ID = "D01" },
                        new Townships { Township_ID = "T0102", Name = "Bahan", Name_Myanmar = "ဗဟန်း", Name_Myanmar3 = "ဗဟန်း", Division_ID = "D01" },
                        new Townships { Township_ID = "T0103", Name = "Sanchaung", Name_Myanmar = "စမ်းချောင်း", Name_Myanmar3 = "စမ်းချောင်း", Division_ID = "D01" },
                        new Townships { Township_ID = "T0104", Name = "Botahtaung", Name_Myanmar = "ဗိုလ်တထောင်", Name_Myanmar3 = "ဗိုလ်တထောင်", Division_ID = "D01" },
                        new Townships { Township_ID = "T0201", Name = "Chanayethazan", Name_Myanmar = "ချမ်းအေးသာဇံ", Name_Myanmar3 = "ချမ်းအေးသာဇံ", Division_ID = "D02" },
                        new Townships { Township_ID = "T0202", Name = "Mahaaungmye", Name_Myanmar = "မဟာအောင်မြေ", Name_Myanmar3 = "မဟာအောင်မြေ", Division_ID = "D02" },
                        new Townships { Township_ID = "T0203", Name = "Pyigyitagon", Name_Myanmar = "ပြည်ကြီးတံခွန်", Name_Myanmar3 = "ပြည်ကြီးတံခွန်", Division_ID = "D02" },
                        new Townships { Township_ID = "T0301", Name = "Taunggyi", Name_Myanmar = "တောင်ကြီး", Name_Myanmar3 = "တောင်ကြီး", Division_ID = "D03" },
                        new Townships { Township_ID = "T0302", Name = "Nyaungshwe", Name_Myanmar = "ညောင်ရွှေ", Name_Myanmar3 = "ညောင်ရွှေ", Division_ID = "D03" },
                    });
                });
            }
        }
    }
}
