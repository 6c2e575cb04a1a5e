/*
 * Pulls business records and business-to-category links from a remote listings API into the local
 * database, walking forward through date windows from the last window saved in a BackgroundSync
 * row. UpdateBusinessByAPI runs the business walk first and then the category walk. For each
 * window a walk asks for a record count, fetches pages of up to 500 records by skip and take until
 * that count is covered, upserts every record, and saves its progress to the BackgroundSync row
 * after each page. The date cursors, window strings and counters are instance fields shared by
 * both walks and by the count methods, so the walks have to run one after the other. Failures are
 * caught and reported through StatusMessage and a 0 or -1 result.
 */
using TorbeRo.Model;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;


namespace TorbeRo.Repositories
{
    public class BizAdsNewRespository : BaseRepository
    {
        /// <summary>
        /// In every template {0} and {1} are the window's from and to dates as yyyy-MM-dd; the page
        /// templates add {2} as the number of records to skip and {3} as the number to take.
        /// </summary>
        private const string UrlAdsCatCount = "http://api.listings.example/api/KeyID=YOUR_API_KEY/cats-count/{0}/{1}/";
        private const string UrlAdsBizCat = "http://api.listings.example/api/KeyID=YOUR_API_KEY/cats/{0}/{1}/{2}/{3}";
        private const string UrlAdsCount = "http://api.listings.example/api/KeyID=YOUR_API_KEY/modifiedcount/{0}/{1}/";
        private const string UrlAdsBiz = "http://api.listings.example/api/KeyID=YOUR_API_KEY/modifieddate/{0}/{1}/{2}/{3}";

        /// <summary>
        /// Holds the message of the last exception caught by a method here; no method in this class
        /// clears it after a later success.
        /// </summary>
        public string StatusMessage { get; set; }
        /// <summary>
        /// Start and end of the current sync window; each walk overwrites both from its own
        /// BackgroundSync row before using them.
        /// </summary>
        private DateTime fdt = DateTime.Now;
        private DateTime tdt = DateTime.Now;
        /// <summary>
        /// The current window in yyyy-MM-dd form; the two count methods read these fields rather
        /// than taking parameters, so a walk must set them first.
        /// </summary>
        private string curFromDate, curToDate;
        /// <summary>
        /// totalCount is the server's record count for the window and curCount how many records
        /// have been requested so far; both are reset to 0 at the start of each window.
        /// </summary>
        private int totalCount, curCount;
        /// <summary>
        /// Page size (the take value) used by both the business walk and the category walk.
        /// </summary>
        private const int adsCount = 500;
        private const int bizCatCount = 1000;


        /// <summary>
        /// A new client is built for every request, with its Accept header limited to
        /// application/json.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return httpClient;
        }

        /// <summary>
        /// Returns the category walk's result: 1 when it processed up to today, 0 when offline,
        /// when it stopped on a failure, or when no category sync row exists. The business walk's
        /// result is discarded, so a failed business walk still lets the category walk run.
        /// </summary>
        public async Task<int> UpdateBusinessByAPI()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    //Update Businesses
                    await PostGetLastUpdatedBiz();

                    //Update Business Category
                    int rBizCat = await PostGetLastUpdatedBizCat();
                    return rBizCat;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Resumes the business sync from the Business_Ads row. Returns 1 once the window that
        /// contains today has been processed, and 0 when the row is missing, the device goes
        /// offline, a count or page fails, or the stored dates do not parse.
        /// </summary>
        private async Task<int> PostGetLastUpdatedBiz()
        {
            try
            {
                //Get from database businesses updated date
                BackgroundSync lud = await conn.Table<BackgroundSync>().Where(l => l.UpdatedType == (int)BackgroundUpdatedType.Business_Ads).FirstOrDefaultAsync();

                if (lud != null)
                {
                    // Dates are stored as year-month-day strings split on '-'; a value with fewer
                    // than three parts or a non-number part throws and ends in the catch,
                    // returning 0.
                    string[] fromDate = lud.FromDate.Split('-');
                    fdt = new DateTime(Int32.Parse(fromDate[0]), Int32.Parse(fromDate[1]), Int32.Parse(fromDate[2]));

                    string[] toDate = lud.ToDate.Split('-');
                    tdt = new DateTime(Int32.Parse(toDate[0]), Int32.Parse(toDate[1]), Int32.Parse(toDate[2]));

                    // The loop continues while the window starts on or before today, so the last
                    // window processed may end in the future.
                    while (fdt.Date <= DateTime.Now.Date)
                    {
                        totalCount = 0;
                        curCount = 0;

                        curFromDate = fdt.Year.ToString() + "-" + fdt.Month.ToString("00") + "-" + fdt.Day.ToString("00");
                        curToDate = tdt.Year.ToString() + "-" + tdt.Month.ToString("00") + "-" + tdt.Day.ToString("00");

                        // The window is written back into the row before fetching, so a run that
                        // stops here resumes at this same window next time.
                        lud.FromDate = curFromDate;
                        lud.ToDate = curToDate;

                        if (CrossConnectivity.Current.IsConnected)
                        {
                            //Get Business Counting from Online by used parameter (from, to Date)
                            totalCount = await GetAdsCountByDate();
                            // A failed count or page stops the walk, so the next run starts again
                            // from the last window saved.
                            if (totalCount < 0)
                            {
                                return 0;
                            }
                            // Example with totalCount 1200 and pages of 500: requests skip 0, 500
                            // and 1000, and UpdatedCount is saved as 500, 1000 and then 1500, so
                            // it can exceed TotalCount after the last page.
                            if (totalCount > 0)
                            {
                                //Get Business From Online 
                                while (curCount < totalCount)
                                {
                                    if (await GetAdsBusinessFromAPI(curFromDate, curToDate, curCount, adsCount) < 0)
                                    {
                                        return 0;
                                    }

                                    //Save current syncing table and records in database
                                    lud.TotalCount = totalCount;
                                    lud.UpdatedCount = curCount + adsCount;
                                    // Progress is saved after every page, not only when the window
                                    // is finished.
                                    await SaveLastUpdatedDate(lud);
                                    curCount = lud.UpdatedCount;
                                }
                            }
                            else
                            {
                                // An empty window is still saved, recording it as the resume point
                                // with zero counts.
                                lud.TotalCount = 0;
                                lud.UpdatedCount = 0;
                                await SaveLastUpdatedDate(lud);
                            }
                        }
                        else
                        {
                            return 0;
                        }
                        // Each following window covers 11 calendar days: it starts the day after
                        // the previous end and ends 10 days later, e.g. days 1 to 11, then days 12
                        // to 22.
                        fdt = tdt.AddDays(1);
                        tdt = fdt.AddDays(10);
                    }
                    return 1;
                }
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
                return 0;
            }
            // Reached only when no Business_Ads sync row exists.
            return 0;
        }

        /// <summary>
        /// Builds its URL from the shared curFromDate and curToDate fields, so the count only
        /// matches the window a walk has just set.
        /// </summary>
        public async Task<int> GetAdsCountByDate()
        {
            try
            {
                string url = string.Format(UrlAdsCount, curFromDate, curToDate);

                var content = await CreateHttpClient().GetStringAsync(url);

                IEnumerable<BizCount> postsJson = JsonConvert.DeserializeObject<IEnumerable<BizCount>>(content);
                foreach (BizCount bc in postsJson)
                {
                    // Only the first count entry is used; an empty array gives 0, so the window
                    // counts as having no records. A failed request gives -1.
                    return bc.TotalCount;
                }
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Fetches one page of businesses, maps each item to a Businesses row and upserts it.
        /// Returns -1 when offline or on any exception, the result of the last SaveItemAsync when
        /// the page had items, and 0 for an empty page.
        /// </summary>
        public async Task<int> GetAdsBusinessFromAPI(string strFromDate, string strToDate, int skipCount, int takeCount)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    string url = string.Format(UrlAdsBiz, strFromDate, strToDate, skipCount, takeCount);

                    var content = await CreateHttpClient().GetStringAsync(url);

                    IEnumerable<AdsBiz> postsJson = JsonConvert.DeserializeObject<IEnumerable<AdsBiz>>(content);
                    var dataList = new List<Businesses>();

                    foreach (AdsBiz biz in postsJson)
                    {
                        // PackageInfo is cut at every "}, " into pieces, and the cut removes a
                        // closing brace that the loop below puts back. A null PackageInfo throws
                        // here, which fails the whole page with -1.
                        string[] Reflist = Regex.Split(biz.PackageInfo, @"}, ");

                        Businesses bs = new Businesses();
                        bs.Business_ID = biz.Advertisement_ID;
                        // Missing text fields are stored as empty strings, and a negative point
                        // value is stored as 0.
                        bs.Name = biz.Name==null?"":biz.Name;
                        bs.Name_Myanmar = biz.Name_Myanmar == null ? "" : biz.Name_Myanmar;
                        bs.Name_Myanmar3 = biz.Name_Myanmar3 == null ? "" : biz.Name_Myanmar3;
                        bs.Address = biz.Address == null ? "" : biz.Address;
                        bs.Township_ID = biz.Township_ID == null ? "" : biz.Township_ID;
                        bs.Township = biz.Township == null ? "" : biz.Township;
                        bs.Points = biz.Point < 0 ? 0 : biz.Point;

                        bs.Website = biz.Website == null ? "" : biz.Website;
                        bs.Logo = biz.Logo == null ? "" : biz.Logo;
                        bs.Phones = biz.Phones == null ? "" : biz.Phones;
                        bs.Emails = biz.Emails == null ? "" : biz.Emails;

                        // The package fields start empty and are only filled from the PackageInfo
                        // pieces below.
                        bs.Photos = "";
                        bs.Specialization = "";
                        bs.WorkingHour = "";
                        bs.SocialProfile = "";
                        bs.GoogleMap = "";
                        bs.VideoLink = "";
                        bs.ProductService = "";
                        bs.BusinessProfile = "";

                        // A PackageInfo with no "}, " yields a single piece and is not parsed,
                        // leaving every package field empty.
                        if (Reflist.Length > 1)
                        {
                            for (int i = 0; i < Reflist.Length; i++)
                            {
                                string strValue;
                                // The first piece drops its first character and gets its brace
                                // back; the last piece is cut before its last ']' and keeps its
                                // own brace; a last piece with no ']' makes LastIndexOf return -1,
                                // Substring throws, and the page returns -1.
                                if (i == 0)
                                {
                                    strValue = Reflist[i];
                                    strValue = strValue.Substring(1, strValue.Length - 1) + "}";
                                }
                                else if ((i + 1) == Reflist.Length)
                                {
                                    strValue = Reflist[i].Substring(0, Reflist[i].LastIndexOf("]"));
                                }
                                else
                                {
                                    strValue = Reflist[i] + "}";
                                }

                                // Each piece goes to the first field whose code it contains,
                                // tested in this order; a piece matching no code is dropped, and a
                                // later piece with the same code overwrites an earlier one. A008
                                // only replaces Website when the piece also contains "www".
                                if (strValue.Contains("A002"))
                                {
                                    bs.Photos = strValue;
                                }
                                else if (strValue.Contains("A003"))
                                {
                                    bs.Specialization = strValue;
                                }
                                else if (strValue.Contains("A005"))
                                {
                                    bs.WorkingHour = strValue;
                                }
                                else if (strValue.Contains("A008") && strValue.Contains("www"))
                                {
                                    bs.Website = strValue;
                                }
                                else if (strValue.Contains("A009"))
                                {
                                    bs.SocialProfile = strValue;
                                }
                                else if (strValue.Contains("A010"))
                                {
                                    bs.GoogleMap = strValue;
                                }
                                else if (strValue.Contains("A011"))
                                {
                                    bs.VideoLink = strValue;
                                }
                                else if (strValue.Contains("A013"))
                                {
                                    bs.ProductService = strValue;
                                }
                                else if (strValue.Contains("A014"))
                                {
                                    bs.BusinessProfile = strValue;
                                }
                            }
                        }
                        dataList.Add(bs);
                    }
                    // Only the last save's result is returned; a save that failed earlier returns
                    // 0, which the caller does not treat as a failure.
                    int count = 0;
                    if (dataList.Count > 0)
                    {
                        foreach (Businesses item in dataList)
                        {
                            count = await SaveItemAsync(item);
                        }
                        return count;
                    }
                }
                else
                {
                    // Offline the page is not fetched: -1, as for a failed fetch below.
                    return -1;
                }
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Upserts by Business_ID: updates when a row with that ID exists, otherwise inserts.
        /// Returns the affected row count, or 0 with StatusMessage set on an exception.
        /// </summary>
        public async Task<int> SaveItemAsync(Businesses item)
        {
            try
            {
                Businesses bz = await conn.Table<Businesses>().Where(b => b.Business_ID == item.Business_ID).FirstOrDefaultAsync();
                if (bz != null)
                {

                    if (bz.Business_ID == item.Business_ID)
                    {
                        return await conn.UpdateAsync(item);
                    }
                    else
                    {
                        return await conn.InsertAsync(item);
                    }
                }
                else
                {

                    return await conn.InsertAsync(item);

                }

            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
                return 0;
            }
        }


        /// <summary>
        /// Runs the same windowed walk as PostGetLastUpdatedBiz, using the BizCat_Ads row and the
        /// category URLs; its result is the one UpdateBusinessByAPI returns.
        /// </summary>
        private async Task<int> PostGetLastUpdatedBizCat()
        {
            try
            {
                //Get from database business category updated date
                BackgroundSync lud = await conn.Table<BackgroundSync>().Where(l => l.UpdatedType == (int)BackgroundUpdatedType.BizCat_Ads).FirstOrDefaultAsync();

                if (lud != null)
                {
                    string[] fromDate = lud.FromDate.Split('-');
                    fdt = new DateTime(Int32.Parse(fromDate[0]), Int32.Parse(fromDate[1]), Int32.Parse(fromDate[2]));

                    string[] toDate = lud.ToDate.Split('-');
                    tdt = new DateTime(Int32.Parse(toDate[0]), Int32.Parse(toDate[1]), Int32.Parse(toDate[2]));

                    while (fdt.Date <= DateTime.Now.Date)
                    {
                        totalCount = 0;
                        curCount = 0;

                        curFromDate = fdt.Year.ToString() + "-" + fdt.Month.ToString("00") + "-" + fdt.Day.ToString("00");
                        curToDate = tdt.Year.ToString() + "-" + tdt.Month.ToString("00") + "-" + tdt.Day.ToString("00");

                        lud.FromDate = curFromDate;
                        lud.ToDate = curToDate;

                        if (CrossConnectivity.Current.IsConnected)
                        {
                            //Get Business Category Counting from Online by used parameter (from, to Date)
                            totalCount = await GetAdsBizCatCountByDate();
                            if (totalCount < 0)
                            {
                                return 0;
                            }
                            if (totalCount > 0)
                            {
                                //Get Business Category From Online 
                                while (curCount < totalCount)
                                {
                                    // Category pages use the same 500-record page size as business
                                    // pages.
                                    if (await GetAdsBizCatFromAPI(curFromDate, curToDate, curCount, adsCount) < 0)
                                    {
                                        return 0;
                                    }

                                    //Save current syncing table and records in database
                                    lud.TotalCount = totalCount;
                                    lud.UpdatedCount = curCount + adsCount;
                                    await SaveLastUpdatedDate(lud);
                                    curCount = lud.UpdatedCount;
                                }
                            }
                            else
                            {
                                lud.TotalCount = 0;
                                lud.UpdatedCount = 0;
                                await SaveLastUpdatedDate(lud);
                            }
                        }
                        else
                        {
                            return 0;
                        }
                        fdt = tdt.AddDays(1);
                        tdt = fdt.AddDays(10);
                    }
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Same as GetAdsCountByDate against the category count URL: the first entry's TotalCount,
        /// 0 for an empty array, -1 on an exception.
        /// </summary>
        public async Task<int> GetAdsBizCatCountByDate()
        {
            try
            {
                string url = string.Format(UrlAdsCatCount, curFromDate, curToDate);

                var content = await CreateHttpClient().GetStringAsync(url);

                IEnumerable<BizCount> postsJson = JsonConvert.DeserializeObject<IEnumerable<BizCount>>(content);
                foreach (BizCount bc in postsJson)
                {
                    return bc.TotalCount;
                }
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Copies each fetched item into a new BusinessCategory with only its two IDs, Category_ID
        /// and Main set, then upserts each one. Save results are ignored, so a failed save does not
        /// stop the walk.
        /// </summary>
        public async Task<int> GetAdsBizCatFromAPI(string strFromDate, string strToDate, int skipCount, int takeCount)
        {
            try
            {
                string url = string.Format(UrlAdsBizCat, strFromDate, strToDate, skipCount, takeCount);

                var content = await CreateHttpClient().GetStringAsync(url);

                IEnumerable<BusinessCategory> postsJson = JsonConvert.DeserializeObject<IEnumerable<BusinessCategory>>(content);
                var dataList = new List<BusinessCategory>();

                foreach (BusinessCategory biz in postsJson)
                {
                    BusinessCategory bs = new BusinessCategory();
                    bs.BizCat_ID = biz.BizCat_ID;
                    bs.Business_ID = biz.Business_ID;
                    bs.Category_ID = biz.Category_ID;
                    bs.Main = biz.Main;

                    dataList.Add(bs);
                }
                if (dataList.Count > 0)
                {
                    foreach (BusinessCategory item in dataList)
                    {
                        await SaveBizCatAsync(item);
                    }
                }

                // 0 once the page is saved; -1 when it could not be fetched.
                return 0;

            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
            }

            return -1;
        }
        /// <summary>
        /// Upserts by BizCat_ID, the same way SaveItemAsync does by Business_ID.
        /// </summary>
        public async Task<int> SaveBizCatAsync(BusinessCategory item)
        {
            try
            {
                BusinessCategory biz = await conn.Table<BusinessCategory>().Where(b => b.BizCat_ID == item.BizCat_ID).FirstOrDefaultAsync();
                if (biz != null)
                {

                    if (biz.BizCat_ID == item.BizCat_ID)
                    {
                        return await conn.UpdateAsync(item);
                    }
                    else
                    {
                        return await conn.InsertAsync(item);
                    }
                }
                else
                {

                    return await conn.InsertAsync(item);

                }

            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Updates the sync row in place and never inserts; the walks only pass rows they have read
        /// from the table. A 0 on failure is not checked by the walks.
        /// </summary>
        public async Task<int> SaveLastUpdatedDate(BackgroundSync item)
        {
            try
            {
                return await conn.UpdateAsync(item);
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
                return 0;
            }
        }
    }
}
