/*
 * Passes a dictionary of attendance statistics conditions straight to AttendanceStatService and
 * returns its DataTable unchanged.
 */
using System.Collections.Generic;
using System.Data;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL 
{
    public class AttendanceStatManager
    {
        /// <summary>
        /// 统计员工考勤
        /// </summary>
        /// <param name="para">以groupid为键统计条件为值的字典，如"date"=>"2012-1-1"</param>
        public static DataTable GetAttendanceStat(Dictionary<string,string> para)
        {
            return AttendanceStatService.GetAttendanceStat(para);
        }
       
    }
}
