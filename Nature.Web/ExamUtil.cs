/*
 * Static helpers for system settings: SetCacheConfig with a name and a value adds or overwrites
 * that entry in the dictionary from CacheManager.GetCache_SystemConfig, while GetCacheConfig reads
 * through ConfigManager.GetConfig instead.
 */
using System;
using Nature.BLL;
using System.Collections.Generic;
using Nature.Model;
using Nature.Common;

public class ExamUtil
{
	public ExamUtil()
	{
        
	}


     
    public static void SetCacheConfig(string name, String value)
    {
        Dictionary<string, string> cache = CacheManager.GetCache_SystemConfig();
        cache[name] = value;
    }
    

    public static string GetCacheConfig(string name)
    {
       return ConfigManager.GetConfig(name);
    }

    public static void SetCacheConfig(int userID, string name, object value)
    {
        
    }

    public static void GetUserCache(string name, object value)
    {
      
    }

 }
