/*
 * Keeps per-user practice state in the ASP.NET HttpRuntime cache, under keys made of a prefix plus
 * the user ID, with sliding expirations of 30 or 60 minutes and no absolute expiry. Practice init
 * data has two layers: a shared dictionary of every user's init, loaded from PracticeInitService
 * under "all_PracticeInit", and per-user entries copied from it on demand. SetCache_PracticeInit
 * updates the shared dictionary, then the per-user entry, then the service. The other getters only
 * read back what their matching setters stored, yielding null once an entry is missing or expired.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Collections.Generic;
using Nature.BLL;
using Nature.DAL;
using Nature.Common;
using Nature.Model;
using ICSharpCode.SharpZipLib.Zip;
using System.Drawing.Imaging;
using System.Web.Caching;
using System.DirectoryServices;

/// <summary>
/// practice 的摘要说明
/// </summary>
public class practiceCache
{
    /// <summary>
    /// One lock shared by every static method here; it serialises both the first load of the shared
    /// dictionary and each read or write of that dictionary, which is not safe for concurrent
    /// mutation.
    /// </summary>
    private static object objSync = new object();
	public practiceCache()
	{
	}
    /// <summary>
    /// 得到练习Init信息
    /// </summary>
    /// <param name="userID"></param>
    /// <returns></returns>
    public static PracticeInit GetCache_PracticeInit(int userID)
    {
        // A hit on the per-user key skips the shared dictionary entirely; only a miss falls
        // through to copy the user's entry from it.
        if (HttpRuntime.Cache.Get("PracticeInit_" + userID) == null)
        {
            Dictionary<int, PracticeInit> allPracticeInit = GetCache_AllPracticeInit();
            // A user without an entry in the all-users dictionary gets null.
            PracticeInit init;
            lock (objSync)
            {
                // Looked up under the same lock that SetCache_PracticeInit holds while writing, so
                // a lookup never overlaps a write to the dictionary.
                if (!allPracticeInit.TryGetValue(userID, out init))
                {
                    return null;
                }
            }
            // A per-user copy made here slides for 30 minutes, whereas one written by
            // SetCache_PracticeInit slides for 60.
            HttpRuntime.Cache.Insert("PracticeInit_" + userID, init, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
         }
        return HttpRuntime.Cache.Get("PracticeInit_" + userID) as PracticeInit;
    }
    /// <summary>
    /// 得到所有练习Init信息
    /// </summary>
    /// <returns></returns>
    private static Dictionary<int, PracticeInit> GetCache_AllPracticeInit()
    {
        string PracticeInitString = "all_PracticeInit";
        //进入锁状态
        lock (objSync)
        {
            // Check and load sit inside one lock, so when two requests miss at once, the first
            // loads from the service and the second finds the entry already inserted and loads
            // nothing.
            if (HttpRuntime.Cache.Get("all_PracticeInit") == null)
            {
                Dictionary<int, PracticeInit> allPracticeInit = PracticeInitService.GetPracticeInit();
                HttpRuntime.Cache.Insert(PracticeInitString, allPracticeInit, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }
        }
        // The same dictionary instance is handed to every caller, so changes made through it are
        // seen by later per-user misses without reinserting it.
        return HttpRuntime.Cache.Get(PracticeInitString) as Dictionary<int, PracticeInit>;
    }
    /// <summary>
    /// 得到Praticeid的试题列表
    /// </summary>
    /// <param name="userID"></param>
    /// <returns></returns>
    [Obsolete]
    public static Dictionary<int, int> GetCache_ProIDlist(int userID)
    {
        if (HttpRuntime.Cache.Get("PracticeProIDlist_" + userID) == null)
        {
        }
        // Only SetCache_ProIDlist fills this key; a missing or expired entry yields null through
        // the as-cast.
        return HttpRuntime.Cache.Get("PracticeProIDlist_" + userID) as Dictionary<int, int>;
    }
    /// <summary>
    /// 2014.08.08Record
    /// 得到Praticeid的试题列表
    /// </summary>
    /// <param name="practiceID"></param>
    /// <returns></returns>
    public static Dictionary<int, int> GetCache_PracticeProblemIDs(int practiceID)
    {
        throw new Exception();
    }
    [Obsolete]
    /// <summary>
    /// 得到PraticeNextOrPreid的试题列表
    /// </summary>
    /// <param name="userID"></param>
    /// <returns></returns>
    public static Dictionary<int, int> GetCache_NextOrPreProIDlist(int userID)
    {
        if (HttpRuntime.Cache.Get("PracticeNextOrPreProIDlist_" + userID) == null)
        {
        }
        return HttpRuntime.Cache.Get("PracticeNextOrPreProIDlist_" + userID) as Dictionary<int, int>;
    }
    /// <summary>
    /// 得到练习轨迹
    /// </summary>
    /// <param name="userID"></param>
    /// <returns></returns>
    [Obsolete]
    public static Dictionary<int, MobilePracticeShow> GetCache_PracticeRecord(int userID)
    {
        if (HttpRuntime.Cache.Get("PracticeRecord_" + userID) == null)
        {
        }
        return HttpRuntime.Cache.Get("PracticeRecord_" + userID) as Dictionary<int, MobilePracticeShow>;
    }
    /// <summary>
    /// 得到练习结果
    /// </summary>
    /// <param name="userID"></param>
    /// <returns></returns>
    [Obsolete]
    public static List<PracticeResult> GetCache_PracticeResult(int userID)
    {
        // Null comes back both for a missing entry and, through the as-cast, for an entry of
        // another type.
        if (HttpRuntime.Cache.Get("PracticeResult_" + userID) == null)
        {
            return null;
        }
        return HttpRuntime.Cache.Get("PracticeResult_" + userID) as List<PracticeResult>;
    }
    /// <summary>
    /// 存储收藏问题清单
    /// </summary>
    /// <param name="userID"></param>
    /// <returns></returns>
    public static List<int> GetCache_PracticeErrorOrCollectProblemIDList(int userID)
    {
        if (HttpRuntime.Cache.Get("Practice_errorOrCollectProblemIDList_" + userID) == null)
        {
            return null;
        }
        return HttpRuntime.Cache.Get("Practice_errorOrCollectProblemIDList_" + userID) as List<int>;
    }
    [Obsolete]
    /// <summary>
    /// 存储练习Init
    /// </summary>
    /// <param name="init"></param>
    public static void SetCache_PracticeInit(Nature.Model.PracticeInit init)
    {
        // The practice start is logged with its practice ID before any cached or stored state
        // changes.
        Logger.Log(Logger.LEVEL.SYS, "学员开始练习", "PracticeID" + init.Current_PracticeID);        
        // This comes from the "all_PracticeInit" cache entry.
        Dictionary<int, PracticeInit> allPracticeInit = GetCache_AllPracticeInit();        
        // An existing entry for this user is overwritten here.
        lock (objSync)
        {
            // The indexer adds the user or replaces an existing init; since this is the cached
            // instance, no reinsert of "all_PracticeInit" is needed.
            allPracticeInit[init.UserID] = init;            
        }
        // Insert replaces any per-user entry and restarts its 60-minute sliding window.
        HttpRuntime.Cache.Insert("PracticeInit_" + init.UserID, init, null, DateTime.MaxValue, TimeSpan.FromMinutes(60));
        // Persisting comes last, so if the service call throws, both cache layers already hold the
        // new init.
        PracticeInitService.SavePracticeInit(init);
    }
    /// <summary>
    /// 存储Practice习题表
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="proIDlist"></param>
    [Obsolete]
    public static void SetCache_ProIDlist(int userID, Dictionary<int, int> proIDlist)
    {
        // Each call replaces the previous list for the user and restarts the 60-minute sliding
        // window.
        HttpRuntime.Cache.Insert("PracticeProIDlist_" + userID, proIDlist, null, DateTime.MaxValue, TimeSpan.FromMinutes(60));
    }
    [Obsolete]
    /// <summary>
    /// 存储PracticeNextPre习题表
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="NextOrPreProIDlist"></param>
    public static void SetCache_NextOrPreProIDlist(int userID, Dictionary<int, int> NextOrPreProIDlist)
    {
        HttpRuntime.Cache.Insert("PracticeNextOrPreProIDlist_" + userID, NextOrPreProIDlist, null, DateTime.MaxValue, TimeSpan.FromMinutes(60));
    }
    /// <summary>
    /// 存储练习轨迹
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="PracticeShowDic"></param>
    public static void SetCache_PracticeRecord(int userID, Dictionary<int, MobilePracticeShow> PracticeShowDic)
    {
        // The dictionary reference itself is cached in-process, so later changes the caller makes
        // to it show up in GetCache_PracticeRecord.
        HttpRuntime.Cache.Insert("PracticeRecord_" + userID, PracticeShowDic, null, DateTime.MaxValue, TimeSpan.FromMinutes(60));
    }
    /// <summary>
    /// 存储练习结果
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="results"></param>
    public static void SetCache_PracticeResult(int userID, List<PracticeResult> results)
    {
        // Replaces any earlier results for the user; GetCache_PracticeResult reads them back until
        // 60 minutes pass without access.
        HttpRuntime.Cache.Insert("PracticeResult_" + userID, results, null, DateTime.MaxValue, TimeSpan.FromMinutes(60));
    }
    /// <summary>
    /// 存储收藏问题清单
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="errproblemIDList"></param>
    public static void SetCache_PracticeErrorOrCollectProblemIDList(int userID, List<int> errproblemIDList)
    {
        // Overwrites the user's whole list, so callers pass the complete set rather than
        // additions.
        HttpRuntime.Cache.Insert("Practice_errorOrCollectProblemIDList_" + userID, errproblemIDList, null, DateTime.MaxValue, TimeSpan.FromMinutes(60));
    }
}
