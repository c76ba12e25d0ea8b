using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using Nature.Model;
using Nature.DAL;


namespace Nature.BLL
{
    /// <summary>
    /// 学期管理类
    /// </summary>
    public class SemesterManager
    {

        /// <summary>
        /// 获取学期列表
        /// </summary>
        /// <returns></returns>
        public static List<Semester> getSemesterList()
        {
            // The list and table forms read the same semesters; neither call is cached here.
            return SemesterService.getSemesterList();
        }

        /// <summary>
        /// 获取学期列表Table
        /// </summary>
        /// <returns></returns>
        public static DataTable getSemesterTable()
        {
            return SemesterService.getSemesterTable();
        }
        
        /// <summary>
        /// 根据学期ID获取学期信息
        /// </summary>
        /// <param name="SemesterID"></param>
        /// <returns></returns>
        public static Semester GetSemesterByID(int SemesterID)
        {
            // Looks up one semester by its ID.
            return SemesterService.GetSemesterByID(SemesterID);
        }

        /// <summary>
        /// 根据学期名称获取学期信息
        /// </summary>
        /// <param name="SemesterName"></param>
        /// <returns></returns>
        public static Semester GetSemesterByName(string SemesterName)
        {
            // Name lookup for a single semester, e.g. to check for a duplicate name before adding.
            return SemesterService.GetSemesterByName(SemesterName);
        }

        /// <summary>
        /// 添加学期
        /// </summary>
        /// <param name="semester"></param>
        /// <returns></returns>
        public static int AddSemester(Semester semester)
        {
            // Returns the int result from the data layer, unlike UpdateSemester and
            // DeleteSemester, which return bool.
            return SemesterService.AddSemester(semester);
        }

        /// <summary>
        /// 修改学期
        /// </summary>
        /// <param name="semester"></param>
        /// <returns></returns>
        public static bool UpdateSemester(Semester semester)
        {
            return SemesterService.UpdateSemester(semester);
        }

        /// <summary>
        /// 删除学期
        /// </summary>
        /// <param name="SemesterID"></param>
        /// <returns></returns>
        public static bool DeleteSemester(int SemesterID)
        {
            // Deletes the semester with this ID and reports the outcome as a bool.
            return SemesterService.DeleteSemester(SemesterID);
        }

    }
}
