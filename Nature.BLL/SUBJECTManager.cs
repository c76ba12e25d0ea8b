/*
 * Serves subject records for the business layer: lookups and writes go to SUBJECTService, while
 * the full subject list comes from CacheManager, and writes keep that list in step. A new subject
 * is appended to the list the cache returns, while a modify or delete drops the all_subjects_list
 * cache entry first.
 */
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;
namespace Nature.BLL
{
    public class SUBJECTManager
    {
        public static List<SUBJECT> GetAllSubjects()
        {
            return CacheManager.GetCache_AllSubjects();
        }
        public static List<SUBJECT> GetAllSubjectsByUserID(int userid)
        {
            return SUBJECTService.GetAllSubjectsByUserID(userid);
        }
        public static SUBJECT GetSubject(int subjectid)
        {
            return SUBJECTService.GetSubject(subjectid);
        }
        public static int AddSubject(SUBJECT sub)
        {
            // Add is called on the list returned by the cache, and the caller's own object is what
            // gets appended, carrying the key the service returned as its SubjectID.
            List<SUBJECT> cached = CacheManager.GetCache_AllSubjects();
            int n = SUBJECTService.AddSubject(sub);
            sub.SubjectID = n;
            cached.Add(sub);
            return n;
        }
        public static bool DelSubject(int id)
        {
            // The cache entry is dropped before the database call, so it is gone even when the
            // delete reports failure; ModifySubject below follows the same order.
            CacheManager.Remove("all_subjects_list");
            return SUBJECTService.DelSubject(id);
        }
        public static bool ModifySubject(SUBJECT sub)
        {
            CacheManager.Remove("all_subjects_list");
            return SUBJECTService.ModifySubject(sub);
        }
        public static bool CheckSubjectExist(string name, string id)
        {
            return SUBJECTService.CheckSubjectExist(name, id);
        }
        public static int GetSubjectIDByName(string subName)
        {
            return SUBJECTService.GetSubjectIDByName(subName);
        }

        /// <summary>
        /// 根据BranchGroupID获取可用学科列表
        /// </summary>
        /// <param name="branchGroupID">题型组ID</param>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static List<SUBJECT> GetSubjectByBranchGroupID(int branchGroupID, int userID)
        {
            return SUBJECTService.GetSubjectByBranchGroupID(branchGroupID, userID);
        }
    }
}
