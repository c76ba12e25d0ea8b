/*
 * Keeps one current-practice record per user in PracticeInit: which practice is in progress, how
 * long it has lasted and when it started. GetPracticeInit loads every row into a dictionary keyed
 * by user id. SavePracticeInit writes one user's row, updating it if it exists and inserting it
 * otherwise.
 */
namespace Nature.DAL
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Text;
    using Nature.DAL.Util;
    using Nature.Model;

    public class PracticeInitService
    {

        public static Dictionary<int, PracticeInit> GetPracticeInit()
        {
            string sql = "select userID,current_PracticeID,current_LastDuring,current_StartTime from PracticeInit";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable table = new DataTable();
            dbHelper.Fill(table, sql);
            var dict = new Dictionary<int, PracticeInit>();
            foreach (DataRow row in table.Rows)
            {
                var info = new PracticeInit();
                info.UserID = Convert.ToInt32(row["userID"]);
                info.Current_PracticeID = Convert.ToInt32(row["current_PracticeID"]);
                info.Current_LastDuring = Convert.ToInt32(row["current_LastDuring"]);
                // A NULL start time is replaced by the time of this read, so that value changes on
                // every load.
                info.Current_StartTime = Convert.ToDateTime(DBUtil.DB2Value(row["current_StartTime"], DateTime.Now));
                // Dictionary.Add throws if two rows share a userID, so the load depends on userID
                // being unique in the table.
                dict.Add(info.UserID, info);
            }
            return dict;
        }

        public static bool SavePracticeInit(PracticeInit init)
        {
            var sb = new StringBuilder();
            // The update or insert runs as one batch keyed on userID, so saving twice for the same
            // user leaves a single row.
            sb.AppendLine("if exists (select userID  from PracticeInit where userID=@userID)");
            sb.AppendLine(" update PracticeInit set current_PracticeID=@current_PracticeID,current_LastDuring=@current_LastDuring,current_StartTime=@current_StartTime where userID=@userID");
            sb.AppendLine(" else");
            sb.AppendLine(" insert into PracticeInit (userID,current_PracticeID,current_LastDuring,current_StartTime) values(@userID,@current_PracticeID,@current_LastDuring,@current_StartTime)");
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[]{
                dbHelper.MakeInParam("userID",init.UserID),
                dbHelper.MakeInParam("current_PracticeID",init.Current_PracticeID),
                dbHelper.MakeInParam("current_LastDuring",init.Current_LastDuring),
                dbHelper.MakeInParam("current_StartTime",init.Current_StartTime)
            };
            dbHelper.ExecuteScalar(sb.ToString(), parms);
            // Returns true whenever the batch runs without throwing; the ExecuteScalar result is
            // not used.
            return true;
        }
    }
}
