/*
 * Looks up business listings and their categories, first in the local SQLite database through conn
 * and then, when the device is online, from a remote web service. The three local search methods
 * load every matching row and cut a page of 20 in memory. Only when that page is short do they ask
 * GetBusinessFromAPI for the rest, whose rows are appended after the local ones. The lookups by
 * business ID go to the service only when the local query returns nothing. The BusinessApiDTO
 * methods skip the database and page straight against the newer search endpoint through
 * GetBusinessFromNewAPI. Errors are caught and reported through StatusMessage rather than thrown.
 */
using Newtonsoft.Json;
using TorbeRo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using SQLite;
using Plugin.Permissions.Abstractions;

using Plugin.Connectivity;
using Plugin.Permissions;

namespace TorbeRo.Repositories
{
    public class BusinessRepository : BaseRepository
    {
        //Old API
        private const string Url = "http://api.listings.example/api/keyID=YOUR_API_KEY/{0}/{1}/{2}/{3}/{4}/{5}"; //CatID, TspID, biz_name, include_ads, skipcount, takecount

        //New API
        private const string NewUrl = "http://api.listings.example/api/search/?keyID=YOUR_API_KEY&bizname={0}&CatID={1}&TspID={2}&RegionID={3}&skipCount={4}&takeCount={5}"; //bizname,catid,tspid,regionID,skipcount,takecount


        /// <summary>
        /// Takes a business ID. The reply is read as a list, and its first entry is used.
        /// </summary>
        private const string UrlBiz = "http://api.listings.example/api/keyID=YOUR_API_KEY/{0}";
        /// <summary>
        /// Takes a business ID and a second segment. GetAllCategoriesByBussinessID sends "0" and
        /// GetMainCategoryByBussinessID sends "1".
        /// </summary>
        private const string UrlBizCat = "http://api.listings.example/api/keyID=YOUR_API_KEY/{0}/{1}";
        /// <summary>
        /// One page size drives three things: the in-memory paging of local rows, the size of the
        /// remote top-up and the skip offsets. Page n starts at row 20 × n.
        /// </summary>
        private const int itemCountPerPage = 20;


        /// <summary>
        /// Reports the plugin's current connectivity. The methods below read CrossConnectivity
        /// directly instead of calling this.
        /// </summary>
        public bool CheckConnection()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// Builds a new client on each call, with application/json as its only Accept header. Every
        /// service request in this class goes through it.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return httpClient;
        }
        /// <summary>
        /// Appends the service results to selectResult and returns that same list, so local rows
        /// come before remote ones. On failure the local rows come back alone.
        /// </summary>
        public async Task<IEnumerable<BusinessesDTO>> GetBusinessFromAPI(List<BusinessesDTO> selectResult, int catID, string tspID, string bizName, int inCludeAds, int skipCount, int takeCount)
        {
            try
            {
                // Fills the old path-style URL. A category of 0, or an empty township or name,
                // becomes a single space, so every path segment is still present and the later
                // segments keep their positions. Only the name is escaped.
                var json = await CreateHttpClient().GetStringAsync(string.Format(Url,
                                                                                catID.Equals(0) ? " " : catID.ToString(),
                                                                                string.IsNullOrEmpty(tspID) ? " " : tspID,
                                                                                string.IsNullOrEmpty(bizName) ? " " : Uri.EscapeDataString(bizName),
                                                                                inCludeAds.ToString(),
                                                                                skipCount.ToString(),
                                                                                takeCount.ToString()
                                                                                  ));
                // A JSON null here makes ToList throw, and the catch then returns selectResult
                // unchanged.
                var result = JsonConvert.DeserializeObject<IEnumerable<BusinessesDTO>>(json);
                if (result.ToList().Count > 0)
                {
                    foreach (var bus in result)
                    {
                        selectResult.Add(bus);
                    }
                }

                return selectResult;
            }
            catch (Exception e)
            {
                // Only StatusMessage tells a failed call apart from one that found nothing, since
                // both return the caller's rows.
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return selectResult;

        }
        /// <summary>
        /// Lists one page of businesses in a category, with local rows first, topped up from the
        /// service when the local page falls short and the device is online. Offline, a short or
        /// empty page comes back as it is.
        /// </summary>
        public async Task<IEnumerable<BusinessesDTO>> GetBusinessAsyncByCategory(int categoryID, int pageCount)
        {
            try
            {
                //Query Data from Local SQL Lite Server
                List<BusinessesDTO> localList = await conn.QueryAsync<BusinessesDTO>("SELECT B.Business_ID, B.Name, B.Address, B.Logo, B.Phones, B.Points, T.Name || ', ' || D.Name as Township " +
                                          " FROM Businesses B " +
                                          " INNER JOIN Townships T ON B.Township_ID = T.Township_ID " +
                                          " INNER JOIN Divisions D on T.Division_ID = D.Division_ID " +
                                          " INNER JOIN BusinessCategory BC ON B.Business_ID = BC.Business_ID AND BC.Category_ID = " + categoryID + " ORDER BY B.Points DESC , B.Code_Order ASC ");
                // All matching local rows are loaded and the page is cut in memory. localList
                // stays whole because its count feeds the remote skip below. With 25 local rows,
                // page 1 takes rows 20 to 24 here, then asks the service for 15 rows from 0. Page
                // 2 finds no local rows and asks for 20 from 15.
                List<BusinessesDTO> busList = localList.Skip(itemCountPerPage * pageCount).Take(itemCountPerPage).ToList();

                //If List Count is less than 20 rows, then can use API Calls
                if (busList.Count < itemCountPerPage)
                {
                    //If List Count is 0, then create an empty list, and When calling API will check the list is zero
                    if (busList.Count == 0)
                    {
                        busList = new List<BusinessesDTO>();
                    }

                    //Getting Remaining Items
                    int remainingItems = itemCountPerPage - busList.Count;

                    // The service's rows follow all the local ones, so the skip sent to it is the
                    // page's offset less the local rows. With 5 local rows, page 0 asks for 15
                    // rows starting at 0, and page 1 for 20 starting at 15.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        //Query from API , when mobile connected internet
                       return await GetBusinessFromAPI(busList, categoryID, "", "", 0, Math.Max(0, itemCountPerPage * pageCount - localList.Count), remainingItems);
                    }
                }

                // Reached when the local page is full or the device is offline. A full page never
                // touches the service.
                return busList;
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            // Reached when the local query throws. Service errors are handled inside
            // GetBusinessFromAPI, which returns the local rows instead.
            return Enumerable.Empty<BusinessesDTO>();

        }
        /// <summary>
        /// Uses the same paging and top-up as the overload above. Here the category filter is
        /// optional, and a name narrows the results by substring.
        /// </summary>
        public async Task<IEnumerable<BusinessesDTO>> GetBusinessAsyncByCategory(int categoryID, int pageCount, string name)
        {

            try
            {
                //Query Data from Local SQL Lite Server
                String strsql = "SELECT B.Business_ID, B.Name, B.Address, B.Logo, B.Phones, B.Points, T.Name || ', ' || D.Name AS Township, " +
                           " C.Name AS CatName, C.Name_Myanmar AS CatNameMyanmar, C.Name_Myanmar3 AS CatNameMyanmar3, " +
" B.website AS Website, B.SocialProfile, B.Emails, B.GoogleMap , B.WorkingHour " +
                           "FROM Businesses B " +
                           "INNER JOIN Townships T ON B.Township_ID = T.Township_ID " +
                           "INNER JOIN Divisions D on T.Division_ID = D.Division_ID " +
                           "INNER JOIN BusinessCategory BC ON B.Business_ID = BC.Business_ID " +
                           "INNER JOIN Categories C ON C.Category_ID = BC.Category_ID " +
                           "WHERE 1=1 ";
                // Holds values for the ? placeholders in the order they appear. The category ID is
                // written into the SQL text and takes no slot.
                List<object> args = new List<object>();
                // A category of 0 or less adds no filter, so every category's businesses are
                // searched.
                if (categoryID > 0)
                {
                    strsql = strsql + " AND C.Category_ID =" + categoryID;
                }

                // An empty name adds no filter. Otherwise '%name%' matches the name anywhere in
                // B.Name.
                if (!string.IsNullOrEmpty(name))
                {
                    strsql = strsql + " AND B.Name LIKE ? ";
                    args.Add("%" + name + "%");
                }

                // GROUP BY keeps one row per business when it belongs to several categories. The
                // category columns then come from one of its matching rows.
                strsql = strsql + " GROUP BY B.Business_ID ORDER BY B.Points DESC, B.Code_Order ASC ";

                List<BusinessesDTO> localList = await conn.QueryAsync<BusinessesDTO>(strsql, args.ToArray());
                List<BusinessesDTO> busList = localList.Skip(itemCountPerPage * pageCount).Take(itemCountPerPage).ToList();

                //If List Count is less than 20 rows, then can use API Calls
                if (busList.Count < itemCountPerPage)
                {
                    //If List Count is 0, then create an empty list, and When calling API will check the list is zero
                    if (busList.Count == 0)
                    {
                        busList = new List<BusinessesDTO>();
                    }

                    //Getting Remaining Items
                    int remainingItems = itemCountPerPage - busList.Count;

                    // The name goes on to the service as well, where GetBusinessFromAPI escapes
                    // it.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        //Query from API , when mobile connected internet
                       return await GetBusinessFromAPI(busList, categoryID, "", name, 0, Math.Max(0, itemCountPerPage * pageCount - localList.Count), remainingItems);
                    }
                }

                return busList;
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return Enumerable.Empty<BusinessesDTO>();
        }
        /// <summary>
        /// Searches by category, name and township. GROUP BY keeps a business with several matching
        /// categories from appearing once per category row, which DISTINCT alone does not, since
        /// the category columns differ.
        /// </summary>
        public async Task<IEnumerable<BusinessesDTO>> GetBusinessAsync(int categoryID, int pageCount, string name, string townshipID)
        {
            try
            {
                //Query Data from Local SQL Lite Server
                String strsql = "SELECT DISTINCT B.Business_ID, B.Name, B.Name_Myanmar, B.Name_Myanmar3, B.Address, B.Logo, B.Phones, B.Points, T.Name || ', ' || D.Name as Township , " +
                           " C.Name AS CatName, C.Name_Myanmar AS CatNameMyanmar, C.Name_Myanmar3 AS CatNameMyanmar3, " +
" B.website AS Website, B.SocialProfile, B.Emails, B.GoogleMap , B.WorkingHour " +
                           " FROM Businesses B " +
                           " INNER JOIN Townships T ON B.Township_ID = T.Township_ID " +
                           " INNER JOIN Divisions D on T.Division_ID = D.Division_ID " +
                           " INNER JOIN BusinessCategory BC ON B.Business_ID = BC.Business_ID " +
                           " INNER JOIN Categories C ON C.Category_ID = BC.Category_ID " +
                           " WHERE 1=1 ";
                // Placeholders are filled in this order: the name twice, then the township. Any
                // new ? filter must add its value at the matching point.
                List<object> args = new List<object>();
                if (categoryID > 0)
                {
                    strsql = strsql + " AND C.Category_ID =" + categoryID;
                }

                if (!string.IsNullOrEmpty(name))
                {
                    // The same pattern is bound to both ? slots, so a match in either B.Name or
                    // B.Name_Myanmar qualifies.
                    strsql = strsql + " AND (B.Name LIKE ? OR B.Name_Myanmar LIKE ?)";
                    args.Add("%" + name + "%");
                    args.Add("%" + name + "%");
                }

                if (!string.IsNullOrEmpty(townshipID))
                {
                    // Township_ID is matched as an upper-cased substring. The service below
                    // receives townshipID as passed, not upper-cased.
                    strsql = strsql + " AND B.Township_ID LIKE ? ";
                    args.Add("%" + townshipID.ToUpper() + "%");
                }

                strsql = strsql + " GROUP BY B.Business_ID ORDER BY B.Points DESC, B.Code_Order ASC ";

                List<BusinessesDTO> localList = await conn.QueryAsync<BusinessesDTO>(strsql, args.ToArray());
                List<BusinessesDTO> busList = localList.Skip(itemCountPerPage * pageCount).Take(itemCountPerPage).ToList();

                //If List Count is less than 20 rows, then can use API Calls
                if (busList.Count < itemCountPerPage)
                {
                    //If List Count is 0, then create an empty list, and When calling API will check the list is zero
                    if (busList.Count == 0)
                    {
                        busList = new List<BusinessesDTO>();
                    }

                    //Getting Remaining Items
                    int remainingItems = itemCountPerPage - busList.Count;

                    // Unlike in the other two searches, the township also reaches the service, as
                    // its TspID segment.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        //Query from API , when mobile connected internet
                        return await GetBusinessFromAPI(busList, categoryID, townshipID, name, 0, Math.Max(0, itemCountPerPage * pageCount - localList.Count), remainingItems);
                    }
                }

                return busList;
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return Enumerable.Empty<BusinessesDTO>();
        }
        /// <summary>
        /// Loads one business's full record from the local database when it is there, otherwise
        /// from the service when online.
        /// </summary>
        public async Task<Businesses> GetBusinessAsyncByBussinessID(int bussinessID)
        {
            // Starts as an empty Businesses, which is what an offline miss or an exception
            // returns. A service reply with no entries sets it to null through FirstOrDefault.
            Businesses busInfo = new Businesses();
            try
            {
                
                //Query Data from Local SQL Lite Server
                string strsql = "SELECT B.Business_ID, B.Name,B.Name_Myanmar,B.Name_Myanmar3, B.Phones, B.Emails, B.Address,B.Township_ID,T.Name AS Township, " +
                                " B.Points, B.BusinessProfile,B.Website,B.Logo,B.SocialProfile,B.ProductService,B.Specialization,B.GoogleMap,B.WorkingHour,B.VideoLink,B.Photos " +
                                " FROM Businesses B " +
                                " INNER JOIN Townships T ON B.Township_ID = T.Township_ID " +
                                " WHERE B.Business_ID=" + bussinessID.ToString();

                var result = await conn.QueryAsync<Businesses>(strsql);

                if(result.Count==0)
                {
                    //Query from API , when mobile connected internet
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        var json = await CreateHttpClient().GetStringAsync(string.Format(UrlBiz, bussinessID));
                        var objResult = JsonConvert.DeserializeObject<IEnumerable<Businesses>>(json);
                        busInfo = objResult.FirstOrDefault();


                    }
                }
                else
                {
                    busInfo = result.First();
                }


            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);

            }
            return busInfo;
        }
        /// <summary>
        /// Lists every category linked to a business. The service is asked only when no local link
        /// exists, and an offline miss or an exception yields an empty list.
        /// </summary>
        public async Task<List<Categories>> GetAllCategoriesByBussinessID(int bussinessID)
        {
            List<Categories> catList = new List<Categories>();
            try
            {

                //Query Data from Local SQL Lite Server
                string strsql = "SELECT C.*" +
                                " FROM BusinessCategory BC" +
                                " INNER JOIN Categories C ON BC.Category_ID = C.Category_ID " +
                                " WHERE BC.Business_ID = " + bussinessID.ToString();

                var result = await conn.QueryAsync<Categories>(strsql);

                if (result.ToList().Count == 0)
                {
                    //Query from API , when mobile connected internet
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // A JSON null reply makes ToList throw, and the catch leaves catList
                        // empty.
                        var json = await CreateHttpClient().GetStringAsync(string.Format(UrlBizCat, bussinessID,"0"));
                        var objResult = JsonConvert.DeserializeObject<IEnumerable<Categories>>(json);
                        catList = objResult.ToList();


                    }
                }
                else
                {
                    catList = result.ToList();
                }


            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);

            }
            return catList;
        }
        /// <summary>
        /// Finds the category with BC.Main=1, using the same local-then-service fallback. An
        /// offline miss or an exception returns the empty Categories below. An empty service reply
        /// yields null.
        /// </summary>
        public async Task<Categories> GetMainCategoryByBussinessID(int bussinessID)
        {
            Categories catInfo = new Categories();
            try
            {

                //Query Data from Local SQL Lite Server
                string strsql = "SELECT C.*" +
                                " FROM BusinessCategory BC" +
                                " INNER JOIN Categories C ON BC.Category_ID = C.Category_ID " +
                                " WHERE BC.Main=1 AND BC.Business_ID = " + bussinessID.ToString();

                var result = await conn.QueryAsync<Categories>(strsql);

                if (result.ToList().Count == 0)
                {
                    //Query from API , when mobile connected internet
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        var json = await CreateHttpClient().GetStringAsync(string.Format(UrlBizCat, bussinessID, "1"));
                        var objResult = JsonConvert.DeserializeObject<IEnumerable<Categories>>(json);
                        catInfo = objResult.FirstOrDefault();


                    }
                }
                else
                {
                    catInfo = result.FirstOrDefault();
                }


            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);

            }
            return catInfo;
        }

        //Over Ride Old API with New API
        public async Task<IEnumerable<BusinessApiDTO>> GetBusinessAsyncApiByCategory(string categoryID, int pageCount, string name)
        {
            // Pages against the newer search endpoint only, with no local query. Page n asks for
            // 20 rows starting at 20 × n, so page 2 skips 40. Offline it returns the empty
            // busList.
            try
            {
                // A null category becomes an empty string, which GetBusinessFromNewAPI leaves
                // blank. Any other value is upper-cased.
                categoryID = (categoryID == null) ? "" : categoryID.ToUpper();

                //Transfrom the ' sign
                if (!string.IsNullOrEmpty(name))
                {
                    // Straight and curly apostrophes both become two straight ones, so A’B is sent
                    // as A''B before being URL-escaped.
                    if (name.Contains("'"))
                    {
                        name = name.Replace("'", "''");
                    }

                    if (name.Contains("’"))
                    {
                        name = name.Replace("’", "''");
                    }
                }

                List<BusinessApiDTO> busList = new List<BusinessApiDTO>();

                if (CrossConnectivity.Current.IsConnected)
                {
                    //Query from API , when mobile connected internet
                    return await GetBusinessFromNewAPI(busList, categoryID, "", name, "", (itemCountPerPage * pageCount), itemCountPerPage);
                }



                return busList;
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return Enumerable.Empty<BusinessApiDTO>();
        }
        /// <summary>
        /// The name is URL-encoded, so a name with &amp; or # stays one value. An empty value or "0"
        /// for category, township or region leaves that filter blank.
        /// </summary>
        public async Task<IEnumerable<BusinessApiDTO>> GetBusinessFromNewAPI(List<BusinessApiDTO> selectResult, string catID, string tspID, string bizName, string divID, int skipCount, int takeCount)
        {
            try
            {
                // Values fill the URL in the order bizname, CatID, TspID, RegionID, skip, take.
                // This differs from the method's own parameter order, and divID lands in RegionID.
                var json = await CreateHttpClient().GetStringAsync(string.Format(NewUrl,
                                                                                string.IsNullOrEmpty(bizName) ? "" : Uri.EscapeDataString(bizName),
                                                                                string.IsNullOrEmpty(catID) ? "" : catID == "0" ? "" : catID,
                                                                                string.IsNullOrEmpty(tspID) ? "" : tspID == "0" ? "" : tspID,
                                                                                string.IsNullOrEmpty(divID) ? "" : divID == "0" ? "" : divID,
                                                                                skipCount.ToString(),
                                                                                takeCount.ToString()
                                                                                  ));
                var result = JsonConvert.DeserializeObject<IEnumerable<BusinessApiDTO>>(json);
                // Rows are appended into selectResult, and that same list is returned, so any rows
                // from the caller stay first.
                if (result.ToList().Count > 0)
                {
                    foreach (var bus in result)
                    {
                        selectResult.Add(bus);
                    }
                }

                return selectResult;
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            // Unlike GetBusinessFromAPI, a failure returns an empty sequence and drops what
            // selectResult held. Both callers here pass an empty list.
            return Enumerable.Empty<BusinessApiDTO>();
        }
        /// <summary>
        /// Follows the same flow as GetBusinessAsyncApiByCategory, adding township and division
        /// filters. The division is sent as RegionID.
        /// </summary>
        public async Task<IEnumerable<BusinessApiDTO>> GetBusinessAsyncApi(string name, string categoryID, string townshipID, string divisionID, int pageCount)
        {
            try
            {
                // Null IDs become empty strings, which leave those filters blank. Other values are
                // upper-cased.
                categoryID = (categoryID == null) ? "" : categoryID.ToUpper();
                townshipID = (townshipID == null) ? "" : townshipID.ToUpper();
                divisionID = (divisionID == null) ? "" : divisionID.ToUpper();

                //Transfrom the ' sign
                if (!string.IsNullOrEmpty(name))
                {
                    if (name.Contains("'"))
                    {
                        name = name.Replace("'", "''");
                    }

                    if (name.Contains("’"))
                    {
                        name = name.Replace("’", "''");
                    }
                }

                List<BusinessApiDTO> busList = new List<BusinessApiDTO>();

                if (CrossConnectivity.Current.IsConnected)
                {
                    //Query from API , when mobile connected internet
                    return await GetBusinessFromNewAPI(busList, categoryID, townshipID, name, divisionID, (itemCountPerPage * pageCount), itemCountPerPage);
                }



                // Offline, the new empty list comes back without a service call.
                return busList;
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return Enumerable.Empty<BusinessApiDTO>();
        }

    }

}
