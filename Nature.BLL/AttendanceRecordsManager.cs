/*
 * Passes attendance record inserts and queries straight to AttendanceRecordsService, with no
 * caching or checks of its own.
 */
using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL 
{
    public class AttendanceRecordsManager
    {
        /// <summary>
        /// 添加考勤记录
        /// </summary>
        /// <param name="record">考勤记录对象</param>
        /// <returns></returns>
        public static bool AddAttendanceRecord(AttendanceRecords record)
        {
            return AttendanceRecordsService.AddAttendanceRecord(record);
        }
        /// <summary>
        /// 获取考勤纪录列表
        /// </summary>
        /// <param name="userID">用户UserID</param>
        /// <returns></returns>
        public static List<AttendanceRecords> GetAttendanceRecordList(int userID)
        {
            // Unpaged list for one user.
            return AttendanceRecordsService.GetAttendanceRecordList(userID);
        }

        /// <summary>
        /// 获取考勤纪录列表
        /// </summary>
        /// <param name="userID">用户UserID</param>
        /// <returns></returns>
        public static List<AttendanceRecords> GetTodayAttendanceRecordList(int userID,string beginTime,string endTime)
        {
            // beginTime and endTime are passed as strings unchanged, so their format must match
            // what the service expects; the range is whatever the caller gives, not necessarily
            // today.
            return AttendanceRecordsService.GetTodayAttendanceRecordList(userID, beginTime, endTime);
        }
        /// <summary>
        /// 获取考勤纪录列表
        /// </summary>
        /// <param name="dic_para">查询参数字典列表 如："beginDate"=>2011-1-1</param>
        /// <returns></returns>
        public static List<AttendanceRecords> GetAttendanceRecordList(int start, int limit, Dictionary<string, string> dic_para)
        {
            // Paged query: start is the offset and limit the page size, with no userID argument,
            // so any user filter must come through dic_para.
            return AttendanceRecordsService.GetAttendanceRecordList(start, limit, dic_para);
        }

    
    }
}
