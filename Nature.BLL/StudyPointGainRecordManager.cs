/*
 * Exposes the study point gain record operations (adding or updating, paged listing, subtotals,
 * credit info, ranking and deletion) as static methods. Each method passes its arguments unchanged
 * to the same-named method of StudyPointGainRecordService and returns that result, so paging,
 * filtering and ranking are all decided in that layer.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;
using Nature.Common;

namespace Nature.BLL
{
    public class StudyPointGainRecordManager
    {
        /// <summary>
        /// Returns the service's success flag for a single record, which is keyed by the student,
        /// the study point type and the item id, with Points as the amount.
        /// </summary>
        public static bool AddorUpdateStudyPointGainRecord(int studentID, string studyPointType, int id, int Points)
        {
            return StudyPointGainRecordService.AddorUpdateStudyPointGainRecord(studentID, studyPointType, id, Points);
        }

        /// <summary>
        /// The paged list overloads take start and limit for one page, and return the total match
        /// count through the out parameter count so callers can page; they differ only in filtering
        /// by student ID, by study type, or not at all.
        /// </summary>
        public static List<StudyPointGainRecord> GetStudyPointGainRecordList(int studentid, int start, int limit, out int count)
        {
            return StudyPointGainRecordService.GetStudyPointGainRecordList(studentid, start, limit, out count);
        }
        public static List<StudyPointGainRecord> GetStudyPointGainRecordList(string StudyType, int start, int limit, out int count)
        {
            return StudyPointGainRecordService.GetStudyPointGainRecordList(StudyType, start, limit, out count);
        }
        public static List<StudyPointGainRecord> GetStudyPointGainRecordList(int start, int limit, out int count)
        {
            return StudyPointGainRecordService.GetStudyPointGainRecordList(start, limit, out count);
        }

        /// <summary>
        /// Subtotals filtered by a type name and a search text, paged by start and limit, with the
        /// total returned through count.
        /// </summary>
        public static List<StudyPointGainRecord> GetSubtotal(string typeName, string searchName, int start, int limit, out int count)
        {
            return StudyPointGainRecordService.GetSubtotal(typeName, searchName, start, limit, out count);
        }
        /// <summary>
        /// Marked Obsolete; the same as the overload above plus a branchGroupID filter.
        /// </summary>
        [System.Obsolete]
        public static List<StudyPointGainRecord> GetSubtotal(string typeName, string searchName, int branchGroupID, int start, int limit, out int count)
        {
            return StudyPointGainRecordService.GetSubtotal(typeName, searchName, branchGroupID, start, limit, out count);
        }

        /// <summary>
        /// Combines the student ID, study type and search text filters in one paged query.
        /// </summary>
        public static List<StudyPointGainRecord> GetStudyPointGainRecordList(int studentid, string StudyType, string searchName, int start, int limit, out int count)
        {
            return StudyPointGainRecordService.GetStudyPointGainRecordList(studentid, StudyType,  searchName,start, limit, out count);
        }
        public static StudyPointGainRecord getMyCreditInfo(int studentID)
        {
            return StudyPointGainRecordService.getMyCreditInfo(studentID);
        
        }
        /// <summary>
        /// 获取总积分排名 返回UserID,Rank
        /// </summary>
        /// <returns></returns>
        public static Dictionary<int, int> getCreditRankDic(string TypeName)
        {
            
            // The returned dictionary maps each user ID to that user's rank.
            return StudyPointGainRecordService.getCreditRankDic(TypeName);
        }
        /// <summary>
        ///获总积分 个人排名
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static int GetMyCreditRank(int userID)
        {
            return StudyPointGainRecordService.GetMyCreditRank(userID);
        }

        /// <summary>
        /// 删除学分记录
        /// </summary>
        /// <param name="studyPointType"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool DelStudyPointGainRecord(string studyPointType, int id)
        {
            // The type and the id together pick which records are removed; the return value is the
            // service's success flag.
            return StudyPointGainRecordService.DelStudyPointGainRecord(studyPointType, id);
        }

    }
}
