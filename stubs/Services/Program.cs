// Stand-in for the web services the app calls: api.listings.example (the listings API),
// api.eventfeed.example (the My Yangon feeds) and forex.cbm.gov.mm (the central bank's rates).
// The app reaches it as an HTTP proxy, so the Host header of each request tells which service is
// asked. It answers from data.json, and keeps the free listings posted to it while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace TorbeRo.Services
{
    public class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            });
            var app = builder.Build();
            var data = Data.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));

            var api = app.MapGroup("/api").RequireHost("api.listings.example");
            api.MapGet("/search/", (string bizname, string CatID, string TspID, string RegionID, int skipCount, int takeCount) =>
                data.Find(bizname, CatID, TspID, RegionID).Skip(skipCount).Take(takeCount).Select(data.SearchRow));
            // The older calls put each filter in a path segment; a single space is no filter.
            api.MapGet("/keyID={key}/{catID}/{tspID}/{name}/{includeAds}/{skip:int}/{take:int}", (string catID, string tspID, string name, int skip, int take) =>
                data.Find(name, catID, tspID, null).Skip(skip).Take(take).Select(data.OldRow));
            api.MapGet("/keyID={key}/{businessID:int}", (int businessID) =>
                data.Businesses.Where(b => b.Id == businessID).Select(data.BusinessRow));
            api.MapGet("/keyID={key}/{businessID:int}/{mainOnly:int}", (int businessID, int mainOnly) =>
                data.Businesses.Where(b => b.Id == businessID).SelectMany(b => b.Categories)
                    .Where(l => mainOnly == 0 || l.Main == 1).Select(l => data.CategoryRow(data.Category(l.Category))));
            api.MapGet("/Division/", (string Name) =>
                data.Divisions.Where(d => Data.Matches(Name, d.Name, d.NameMM))
                    .Select(d => new { division_id = d.Id, Division = d.Name, DivisionMM = d.NameMM, DivisionMMZ = d.NameMM }));
            api.MapGet("/Township/", (string Name, string DivisionID) =>
                data.Townships.Where(t => Data.Matches(Name, t.Name, t.NameMM) && (Data.NoFilter(DivisionID) || Data.Same(t.Division, DivisionID)))
                    .Select(t => new { Township_ID = t.Id, t.Name, Name_Myanmar = t.NameMM, Name_MyanmarZ = t.NameMM }));
            api.MapGet("/Version/", () => new { data.Version });
            api.MapPost("/FreeListing/", (JsonObject listing) => data.AddListing(listing));

            // The ads sync: what changed between two dates ("yyyy-MM-dd"), counted and paged.
            api.MapGet("/KeyID={key}/modifiedcount/{from}/{to}/", (string from, string to) =>
                new[] { new { TotalCount = data.Changed(from, to).Count() } });
            api.MapGet("/KeyID={key}/modifieddate/{from}/{to}/{skip:int}/{take:int}", (string from, string to, int skip, int take) =>
                data.Changed(from, to).Skip(skip).Take(take).Select(data.AdsRow));
            api.MapGet("/KeyID={key}/cats-count/{from}/{to}/", (string from, string to) =>
                new[] { new { TotalCount = data.ChangedLinks(from, to).Count() } });
            api.MapGet("/KeyID={key}/cats/{from}/{to}/{skip:int}/{take:int}", (string from, string to, int skip, int take) =>
                data.ChangedLinks(from, to).Skip(skip).Take(take)
                    .Select(x => new { BizCat_ID = x.Link.Id, Business_ID = x.Business.Id, Category_ID = x.Link.Category, x.Link.Main }));

            // A feed's items that are not over on the date.
            app.MapGet("/{feed}/{date}", (string feed, string date) =>
                data.Events.Where(e => e.Feed == feed && string.CompareOrdinal(e.EndDate, date) >= 0)
                    .Select(e => new { e.Title, e.Description, e.Venue, e.StartDate, e.EndDate }))
                .RequireHost("api.eventfeed.example");

            app.MapGet("/api/latest", () =>
            {
                var latest = data.Rates.OrderBy(r => r.Date).Last();
                return new
                {
                    info = "Central Bank of Myanmar",
                    description = "Official Website of Central Bank of Myanmar",
                    timestamp = DateTimeOffset.Parse(latest.Date + "T00:00:00+06:30").ToUnixTimeSeconds().ToString(),
                    rates = latest.Values
                };
            }).RequireHost("forex.cbm.gov.mm");

            return app;
        }
    }

    public record Division(string Id, string Name, string NameMM);
    public record Township(string Id, string Name, string NameMM, string Division);
    public record Category(string Id, string Name, string NameMM);
    public record Link(int Id, string Category, int Main);
    public record MapPoint(double Lat, double Lng, string Title);
    public record Hours(string Day, string Open, string Closed, string Remark);
    public record FeedItem(string Feed, string Title, string Description, string Venue, string StartDate, string EndDate);
    public record Rates(string Date, Dictionary<string, string> Values);

    public record Business(int Id, string Name, string NameMM, string Address, string Township, int Points, int Order,
        string Phones, string Emails, string Logo, string Website, string Facebook, List<MapPoint> Map, List<Hours> Hours,
        string Video, List<string> Photos, List<string> Products, string Profile, List<Link> Categories, string Modified);

    public class Data
    {
        static readonly JsonSerializerOptions compact = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly List<JsonObject> listings = new List<JsonObject>();

        public string Version { get; set; }
        public List<Division> Divisions { get; set; }
        public List<Township> Townships { get; set; }
        public List<Category> Categories { get; set; }
        public List<Business> Businesses { get; set; }
        public List<FeedItem> Events { get; set; }
        public List<Rates> Rates { get; set; }

        public static Data Load(string path) =>
            JsonSerializer.Deserialize<Data>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        // An empty value, a single space or "0" leaves a filter out.
        public static bool NoFilter(string value) => string.IsNullOrWhiteSpace(value) || value == "0";

        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        // The app sends an apostrophe as two.
        public static bool Matches(string name, params string[] texts) =>
            NoFilter(name) || texts.Any(t => t != null && t.Contains(name.Trim().Replace("''", "'"), StringComparison.OrdinalIgnoreCase));

        public Township Township(string id) => Townships.First(t => t.Id == id);
        public Division Division(string id) => Divisions.First(d => d.Id == id);
        public Category Category(string id) => Categories.First(c => Same(c.Id, id));
        Category MainCategory(Business b) => Category(b.Categories.First(l => l.Main == 1).Category);

        public IEnumerable<Business> Find(string name, string catID, string tspID, string regionID) =>
            Businesses.Where(b => Matches(name, b.Name, b.NameMM)
                    && (NoFilter(catID) || b.Categories.Any(l => Same(l.Category, catID.Trim())))
                    && (NoFilter(tspID) || Same(b.Township, tspID.Trim()))
                    && (NoFilter(regionID) || Same(Township(b.Township).Division, regionID.Trim())))
                .OrderByDescending(b => b.Points).ThenBy(b => b.Order);

        public IEnumerable<Business> Changed(string from, string to) =>
            Businesses.Where(b => string.CompareOrdinal(b.Modified, from) >= 0 && string.CompareOrdinal(b.Modified, to) <= 0).OrderBy(b => b.Id);

        public IEnumerable<(Business Business, Link Link)> ChangedLinks(string from, string to) =>
            Changed(from, to).SelectMany(b => b.Categories.Select(l => (b, l)));

        public object SearchRow(Business b)
        {
            var township = Township(b.Township);
            var others = b.Categories.Where(l => l.Main != 1).Select(l => new { Text = Category(l.Category).Name }).ToList();
            return new
            {
                b.Name,
                b.Address,
                Township = township.Name,
                State = Division(township.Division).Name,
                b.Phones,
                b.Emails,
                b.Logo,
                CatName = MainCategory(b).Name,
                BusinessProfile = b.Profile,
                Website = b.Website == null ? null : new[] { new { URL = b.Website } },
                SocialProfile = b.Facebook == null ? null : new[] { new { URL = b.Facebook } },
                GoogleMap = b.Map,
                WorkingHour = b.Hours,
                VideoLink = b.Video == null ? null : new[] { new { Type = b.Video.Contains("youtube.com") ? "youtube" : "video", Url = b.Video } },
                Photos = b.Photos?.Select(p => new { src = p }),
                Specialization = b.Products?.Select(p => new { Value = p }),
                OtherBusinessCategories = others.Count == 0 ? null : others
            };
        }

        public object OldRow(Business b)
        {
            var township = Township(b.Township);
            var category = MainCategory(b);
            var extras = Extras(b);
            return new
            {
                Business_ID = b.Id,
                b.Name,
                Name_Myanmar = b.NameMM,
                Name_Myanmar3 = b.NameMM,
                b.Address,
                b.Logo,
                b.Phones,
                b.Points,
                Township = township.Name + ", " + Division(township.Division).Name,
                CatName = category.Name,
                CatNameMyanmar = category.NameMM,
                CatNameMyanmar3 = category.NameMM,
                b.Website,
                SocialProfile = b.Facebook,
                b.Emails,
                GoogleMap = extras.GetValueOrDefault("A010", ""),
                WorkingHour = extras.GetValueOrDefault("A005", "")
            };
        }

        public object BusinessRow(Business b)
        {
            var extras = Extras(b);
            return new
            {
                Business_ID = b.Id,
                b.Name,
                Name_Myanmar = b.NameMM,
                Name_Myanmar3 = b.NameMM,
                b.Address,
                Township_ID = b.Township,
                Township = Township(b.Township).Name,
                b.Points,
                Code_Order = b.Order,
                b.Website,
                b.Logo,
                b.Phones,
                b.Emails,
                Photos = extras.GetValueOrDefault("A002", ""),
                Specialization = extras.GetValueOrDefault("A003", ""),
                WorkingHour = extras.GetValueOrDefault("A005", ""),
                SocialProfile = extras.GetValueOrDefault("A009", ""),
                GoogleMap = extras.GetValueOrDefault("A010", ""),
                VideoLink = extras.GetValueOrDefault("A011", ""),
                ProductService = extras.GetValueOrDefault("A013", ""),
                BusinessProfile = extras.GetValueOrDefault("A014", "")
            };
        }

        public object AdsRow(Business b) => new
        {
            Advertisement_ID = b.Id,
            b.Name,
            Name_Myanmar = b.NameMM,
            Name_Myanmar3 = b.NameMM,
            b.Address,
            Township_ID = b.Township,
            Township = Township(b.Township).Name,
            Point = b.Points,
            b.Website,
            b.Logo,
            b.Phones,
            b.Emails,
            // The text of a JSON array whose objects are joined by "}, ", as the app splits it.
            PackageInfo = "[" + string.Join(", ", Extras(b).Values) + "]"
        };

        public object CategoryRow(Category c) =>
            new { Category_ID = c.Id, c.Name, Name_Myanmar = c.NameMM, Name_Myanmar3 = c.NameMM };

        // The package extras a business has, each a compact JSON object carrying its code.
        Dictionary<string, string> Extras(Business b)
        {
            var extras = new Dictionary<string, string>();
            void Add(string code, string name, object value)
            {
                if (value != null)
                    extras[code] = JsonSerializer.Serialize(new Dictionary<string, object> { ["Code"] = code, [name] = value }, compact);
            }
            Add("A002", "Photos", b.Photos?.Select(p => new { src = p }));
            Add("A003", "Specialization", b.Products?.Select(p => new { Value = p }));
            Add("A005", "WorkingHour", b.Hours);
            Add("A008", "URL", b.Website);
            Add("A009", "URL", b.Facebook);
            Add("A010", "GoogleMap", b.Map);
            Add("A011", "Url", b.Video);
            Add("A013", "ProductService", b.Products == null ? null : string.Join("; ", b.Products));
            Add("A014", "BusinessProfile", b.Profile);
            return extras;
        }

        public JsonObject AddListing(JsonObject listing)
        {
            lock (listings)
            {
                listing["id"] = listings.Count + 1;
                listings.Add(listing);
            }
            Console.WriteLine("[free listing] " + listing.ToJsonString(compact));
            return listing;
        }
    }
}
