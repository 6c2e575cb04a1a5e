using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorbeRo.Model;

namespace TorbeRo.Repositories
{
    /// <summary>
    /// Reads the categories of the local database.
    /// </summary>
    public class CategoryRepository : BaseRepository
    {
        //Categories From Local SQL Lite
        public async Task<IEnumerable<Categories>> GetAllCategoryAsync()
        {
            try
            {
                return await conn.Table<Categories>().OrderBy(c => c.Name).ToListAsync();
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return Enumerable.Empty<Categories>();
        }
    }
}
