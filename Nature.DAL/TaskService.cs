/*
 * Reads the Task table and updates a task's status or its planned run time, running one statement
 * per call.
 */
namespace Nature.DAL
{
    using Nature.DAL.Util;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;

    public class TaskService
    {
        /// <summary>
        /// Returns every column of every task as a DataTable.
        /// </summary>
        public static DataTable SearchTask()
        {
            string sql = "select * from Task";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            instance.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// Returns true even when no task has the given id.
        /// </summary>
        public static bool SetTaskStatus(int taskID, int status)
        {
            string sql = " update Task set status=@status where TaskID=@TaskID";
            IDBHelper instance = DBUtil.GetInstance();
            instance.ExecuteNonQuery(sql, new DbParameter[] { instance.MakeInParam("TaskID", taskID), instance.MakeInParam("status", status) });
            return true;
        }

        /// <summary>
        /// Writes the given time to PlanRunTime for the task.
        /// </summary>
        public static bool SetTaskNextRunTime(int taskID, DateTime nextRunTime)
        {
            string sql = " update Task set PlanRunTime=@nextRunTime where TaskID=@TaskID";
            IDBHelper instance = DBUtil.GetInstance();
            instance.ExecuteNonQuery(sql, new DbParameter[] { instance.MakeInParam("TaskID", taskID), instance.MakeInParam("nextRunTime", nextRunTime) });
            return true;
        }
    }
}
