/*
 * Reads exam-arrangement data into DataTables: the arrangement list with paper, subject and
 * check-item names and per-paper counts, plus the full subject and check-item tables those names
 * come from. Each method opens its own helper through DBUtil.GetInstance and fills a new DataTable
 * with one query.
 */
using System.Collections.Generic;
using System.Linq;
using Nature.DAL.Util;
using System.Data;
using System.Data.Common;
using Nature.DAL;
using Nature.Model;

namespace Nature.DAL.ZP
{
    /// <summary>
    /// 专普培训考试服务
    /// </summary>
    public class SoldaZaService
    {

        /// <summary>
        /// 取得考试安排
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataTable GetSoldaZaTemplateList(Dictionary<string, string> para)
        {
            IDBHelper idbHelper = DBUtil.GetInstance();
            System.Data.DataTable dt = new System.Data.DataTable();
            // Inner joins drop arrangements that have no PAPER or TestSetting row, and only
            // settings with Category -5 are kept; left joins keep arrangements without a subject
            // or check item, leaving SubjectName or CheckName null, and ExamCount and StudentCount
            // count TESTARRANGE and TESTSTUDENT rows for the same paper.
            string sql = @"select p.paperID,p.Name,zs.SubjectID,zs.Name as SubjectName ,soldaza.CheckID,zc.CheckName
                          ,(select count(*) from TESTARRANGE where paperid = soldaza.paperid) as ExamCount,
                          (select count(*) from TESTSTUDENT where paperid = soldaza.paperid) as StudentCount
                           from ZP_SubjectExamArrange soldaza 
                        inner join PAPER p on p.paperid=soldaza.paperid
                        inner join TestSetting ts on ts.PaperID = soldaza.PaperID
                        left join ZP_Subject zs on soldaza.SubjectID = zs.SubjectID
                        left join ZP_CheckItem zc on zc.CheckID = soldaza.CheckID
                          where ts.Category = -5";
            idbHelper.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// 取得所有专业考试科目
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataTable GetSubjects()
        {
            IDBHelper idbHelper = DBUtil.GetInstance();
            System.Data.DataTable dt = new System.Data.DataTable();
            // Returns every row and column of the subject table, unfiltered.
            string sql = "select * from zp_subject";
            idbHelper.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// 取得所有检查项目
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataTable GetCheckItems()
        {
            IDBHelper idbHelper = DBUtil.GetInstance();
            System.Data.DataTable dt = new System.Data.DataTable();
            // Returns every row and column of the check-item table, unfiltered.
            string sql = "select * from ZP_CheckItem";
            idbHelper.Fill(dt, sql);
            return dt;
        }     


    }
}
