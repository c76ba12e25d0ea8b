/*
 * Keeps one process-wide dictionary of token JSON objects in the ASP.NET runtime cache and hands
 * the same instance to every caller.
 */
using Nature.BLL;
using Nature.Common;
using Nature.Common.Json;
using Nature.DAL;
using Nature.DAL.Util;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Web;
namespace Nature.Plugin
{
    /// <summary>
    /// 考试系统插件
    /// </summary>
    public class BRALELORPlugin
    {
        #region Token列表与Cache
        static object objSync = new object();
        public static Dictionary<string, JsonObject> GetCache_TokenList()
        {
            string cache_key = "list_bralelor_token";
            // The lock makes the null check and insert one step, so concurrent first callers
            // cannot each insert a different dictionary; the entry has no absolute or sliding
            // expiration.
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cache_key) == null)
                {
                    Dictionary<string, JsonObject> list_token = new Dictionary<string, JsonObject>();
                    HttpRuntime.Cache.Insert(cache_key, list_token, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration);
                }
            }
            return HttpRuntime.Cache.Get(cache_key) as Dictionary<string, JsonObject>;

        }
        #endregion
    }
}
