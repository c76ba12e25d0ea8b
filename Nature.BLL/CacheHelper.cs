/*
 * Wraps the application-wide HttpRuntime.Cache in static methods that read, insert, list and
 * remove entries by string key. The cache is shared by every request in the application, so an
 * entry set here is seen by all of them until it expires or is removed.
 */
using System;
using System.Collections;
using System.Web.Caching;
using System.Web;

namespace Nature.BLL
{
    /// <summary>
    /// CacheHelper 缓存操作帮助类
    /// </summary>
    public class CacheHelper
    {
        /// <summary>
        /// 获取数据缓存
        /// </summary>
        /// <param name="CacheKey"></param>
        public static object GetCache(string CacheKey)
        {
            // Returns null when the key is absent or the entry has expired.
            return HttpRuntime.Cache[CacheKey];
        }

        /// <summary>
        /// 获取当前应用程序所有Cache的键
        /// </summary>
        /// <returns></returns>
        public static ArrayList ShowAllCache()
        {
            ArrayList keys = new ArrayList();
            Cache cache = HttpRuntime.Cache;
            if (cache.Count > 0)
            {
                IDictionaryEnumerator cacheEnum = cache.GetEnumerator();
                while (cacheEnum.MoveNext())
                {
                    keys.Add(cacheEnum.Key);
                }
            }
            return keys;
        }

        /// <summary>
        /// 设置数据缓存
        /// </summary>
        public static void SetCache(string CacheKey, object objObject)
        {
            // Insert replaces any entry with the same key; this overload sets no expiration.
            HttpRuntime.Cache.Insert(CacheKey, objObject);
        }

		/// <summary>
		/// 设置数据缓存
		/// </summary>
		public static void SetCache(string CacheKey, object objObject, TimeSpan Timeout)
		{
			// DateTime.MaxValue is the cache's no-absolute-expiration value, so only the sliding
			// Timeout applies and the entry lapses after Timeout without access. NotRemovable
			// keeps it from being evicted under memory pressure before then.
			HttpRuntime.Cache.Insert(CacheKey, objObject, null, DateTime.MaxValue, Timeout, CacheItemPriority.NotRemovable, null);
		}

        /// <summary>
        /// 设置数据缓存
        /// </summary>
        /// <param name="CacheKey">键</param>
        /// <param name="objObject">值</param>
        /// <param name="absoluteExpiration"></param>
        /// <param name="slidingExpiration"></param>
        public static void SetCache(string CacheKey, object objObject, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            // The cache accepts only one kind of expiration, so one argument must be
            // Cache.NoAbsoluteExpiration or Cache.NoSlidingExpiration, or Insert throws.
            HttpRuntime.Cache.Insert(CacheKey, objObject, null, absoluteExpiration, slidingExpiration);
        }

        /// <summary>
        /// 移除指定数据缓存
        /// </summary>
        public static void RemoveCache(string CacheKey)
        {
            HttpRuntime.Cache.Remove(CacheKey);
        }

        /// <summary>
        /// 移除全部缓存
        /// </summary>
        public static void RemoveAllCache()
        {
            Cache cache = HttpRuntime.Cache;
            IDictionaryEnumerator cacheEnum = cache.GetEnumerator();
            while (cacheEnum.MoveNext())
            {
                // Every key is removed, including entries set by other classes in the application.
                cache.Remove(cacheEnum.Key.ToString());
            }
        }
    }
}
