/*
 * Reads and writes the ExamLog table, where each row is one exam event for a test arrangement and
 * the students it concerns are held as a comma-separated StudentUserIDs string. Every method gets
 * a helper from DBUtil.GetInstance and sends parameterised SQL. The readers fill a DataTable and
 * copy each row into a new ExamLog using the same column-by-column mapping. Student filtering is
 * done in memory in GetExamLogsByUserID, but through SQL LIKE in the two filtered overloads.
 * GetUnResponsedExamLogByTeacherID joins to ExamMessage so that only events with an unanswered
 * per-student message come back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Data;
using Nature.DAL.Util;
using Nature.Model;

namespace Nature.DAL
{
  /// <summary>
  /// Has only static methods and no fields, and each method fetches its helper from
  /// DBUtil.GetInstance on every call.
  /// </summary>
  public class ExamLogService
  {
    #region AddExamLog
    /// <summary>
    /// EventID is not in the column list, so the database assigns it and the method returns it.
    /// ExamMessage rows carry that id in their EventID column, as the join in
    /// GetUnResponsedExamLogByTeacherID shows.
    /// </summary>
    public static int AddExamLog(ExamLog log)
    {
      string strSql = "insert into ExamLog(PaperID,TestArrangeID,TeacherUserID,StudentUserIDs,Position,EventTime,EventType,EventMessage,EventInfo,Responsed)";
      strSql += " values(@PaperID,@TestArrangeID,@TeacherUserID,@StudentUserIDs,@Position,@EventTime,@EventType,@EventMessage,@EventInfo,@Responsed)";

      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] DbParameters ={ dbHelper.MakeInParam("PaperID", log.PaperID),
                                  dbHelper.MakeInParam("TestArrangeID", log.TestArrangeID),
                                  dbHelper.MakeInParam("TeacherUserID",log.TeacherUserID),
                                  dbHelper.MakeInParam("StudentUserIDs",log.StudentUserIDs),
                                  dbHelper.MakeInParam("Position",log.Position),
                                  dbHelper.MakeInParam("EventTime",log.EventTime),
                                  dbHelper.MakeInParam("EventType",log.EventType),
                                  dbHelper.MakeInParam("EventMessage",log.EventMessage),
                                  dbHelper.MakeInParam("EventInfo",log.EventInfo),
                                  dbHelper.MakeInParam("Responsed",log.Responsed)
                                };
      // Appending SELECT @@IDENTITY makes the insert and the id lookup one batch, so ExecuteScalar
      // returns the new identity and Convert.ToInt32 turns it into the return value.
      strSql += " SELECT @@IDENTITY";
      return Convert.ToInt32(dbHelper.ExecuteScalar(strSql, DbParameters));
    }

    #endregion
    /// <summary>
    /// Returns every event of one arrangement in no set order, because the query has no ORDER BY.
    /// Integer columns are read through ToString and int.Parse, so a NULL in any of them becomes an
    /// empty string and int.Parse throws FormatException.
    /// </summary>
    public static System.Collections.Generic.List<ExamLog> GetExamLogsByArrangeID(int testArrangeID)
    {
      string strSql = "select EventID,PaperID,TestArrangeID,TeacherUserID,StudentUserIDs,Position,EventTime,EventType,EventMessage,EventInfo,Responsed from ExamLog where TestArrangeID=@testArrangeID";
      IDBHelper dbHelper = DBUtil.GetInstance();
      System.Collections.Generic.List<ExamLog> result = new System.Collections.Generic.List<ExamLog>();
      DataTable dt = new DataTable();
      dbHelper.Fill(dt, strSql, dbHelper.MakeInParam("testArrangeID", testArrangeID));
      foreach (DataRow row in dt.Rows)
      {
        ExamLog log = new ExamLog();
        log.EventID = int.Parse(row["EventID"].ToString());
        log.PaperID = int.Parse(row["PaperID"].ToString());
        log.TestArrangeID = int.Parse(row["TestArrangeID"].ToString());
        log.TeacherUserID = int.Parse(row["TeacherUserID"].ToString());
        log.StudentUserIDs = row["StudentUserIDs"].ToString();
        // Position is the only column read through DB2Value with an empty-string default. The
        // other text columns use ToString, which already turns DBNull into an empty string.
        log.Position = DBUtil.DB2Value(row["Position"],"").ToString();
        log.EventTime = Convert.ToDateTime(row["EventTime"]);
        log.EventType = row["EventType"].ToString();
        log.EventMessage = row["EventMessage"].ToString();
        log.EventInfo = row["EventInfo"].ToString();
        log.Responsed = int.Parse(row["Responsed"].ToString());
        result.Add(log);
      }
      return result;
    }

    /// <summary>
    /// SQL narrows the rows to the arrangement and sorts them newest first. The student match is
    /// done here in memory, so the result keeps that newest-first order.
    /// </summary>
    public static System.Collections.Generic.List<ExamLog> GetExamLogsByUserID(int testArrangeID, int userID)
    {
      string strSql = "select EventID,PaperID,TestArrangeID,TeacherUserID,StudentUserIDs,Position,EventTime,EventType,EventMessage,EventInfo,Responsed from ExamLog where TestArrangeID=@testArrangeID";
      strSql += " order by EventTime desc";
      IDBHelper dbHelper = DBUtil.GetInstance();
      System.Collections.Generic.List<ExamLog> result = new System.Collections.Generic.List<ExamLog>();
      DataTable dt = new DataTable();
      dbHelper.Fill(dt, strSql, dbHelper.MakeInParam("testArrangeID", testArrangeID));
      foreach (DataRow row in dt.Rows)
      {
        // Each comma-separated entry goes through Convert.ToInt32. For "3,17,42" and userID 17,
        // the second entry matches. An empty entry, such as from an empty list or a trailing
        // comma, throws FormatException.
        foreach (string idstr in row["StudentUserIDs"].ToString().Split(','))
        {
          if (Convert.ToInt32(idstr) == userID)
          {
            ExamLog log = new ExamLog();
            log.EventID = int.Parse(row["EventID"].ToString());
            log.PaperID = int.Parse(row["PaperID"].ToString());
            log.TestArrangeID = int.Parse(row["TestArrangeID"].ToString());
            log.TeacherUserID = int.Parse(row["TeacherUserID"].ToString());
            log.StudentUserIDs = row["StudentUserIDs"].ToString();
            log.Position = DBUtil.DB2Value(row["Position"], "").ToString();
            log.EventTime = Convert.ToDateTime(row["EventTime"]);
            log.EventType = row["EventType"].ToString();
            log.EventMessage = row["EventMessage"].ToString();
            log.EventInfo = row["EventInfo"].ToString();
            log.Responsed = int.Parse(row["Responsed"].ToString());
            result.Add(log);
            // Stops scanning the list after the first match, so a row whose list names the same
            // student twice is still added only once.
            break;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Builds one WHERE clause and reuses it in the count query, the page query and the page's skip
    /// subquery. So count covers all matches, while the list holds only the rows after the first
    /// start rows.
    /// </summary>
    public static System.Collections.Generic.List<ExamLog> GetExamLogsByArrangeID(int testArrangeID, string userID,string teacherID,string EventType, int start, int limit, out int count)
    {
      string strWhere = "";
      string sql = "";
      string sqlOrder = "";
      string countSql = "";
      IDBHelper dbHelper = DBUtil.GetInstance();
      System.Collections.Generic.List<DbParameter> prarms = new System.Collections.Generic.List<DbParameter>();
      strWhere += " TestArrangeID=@testArrangeID";
      prarms.Add(dbHelper.MakeInParam("TestArrangeID", testArrangeID));
      if (!string.IsNullOrEmpty(userID))
      {
        // A student filter also requires TeacherUserID=-1 and takes precedence, so teacherID is
        // ignored whenever userID is non-empty. No wildcards are added, so LIKE matches userID
        // exactly as passed.
        strWhere += " and studentuserids like @studentuserids and TeacherUserID=-1";
        prarms.Add(dbHelper.MakeInParam("studentuserids", userID));
      }
      else if (!string.IsNullOrEmpty(teacherID))
      {
        strWhere += " and TeacherUserID = @TeacherUserID";
        prarms.Add(dbHelper.MakeInParam("TeacherUserID", teacherID));
      }
      if (!string.IsNullOrEmpty(EventType))
      {
        // EventType goes to LIKE as passed, so a value with no wildcard characters behaves as an
        // equality test.
        strWhere += " and EventType like @EventType";
        prarms.Add(dbHelper.MakeInParam("EventType", EventType));
      }
      sqlOrder = " order by EventTime desc ";
      sql = "select  EventID,PaperID,TestArrangeID,TeacherUserID,StudentUserIDs,Position,EventTime,EventType,EventMessage,EventInfo,Responsed from ExamLog where " + strWhere;
      // Skips rows by excluding the EventIDs of the first start rows in the same order. With
      // start=20, the subquery takes the 20 newest matching EventIDs and the page begins at the
      // 21st newest. With start=0, TOP 0 yields nothing and no row is excluded.
      sql += " and  eventid not in (select top " + start + " eventid from ExamLog where " + strWhere + " " + sqlOrder + ") " + sqlOrder;
      countSql = "select count(*) from ExamLog where " + strWhere;
      // The count runs before the page query and uses the same filter and parameters, so it is the
      // total number of matches whatever start is.
      count = Convert.ToInt32(dbHelper.ExecuteScalar(countSql, prarms.ToArray()));
      System.Collections.Generic.List<ExamLog> result = new System.Collections.Generic.List<ExamLog>();
      DataTable dt = new DataTable();
      dbHelper.Fill(dt, sql, prarms.ToArray());
      foreach (DataRow row in dt.Rows)
      {
        ExamLog log = new ExamLog();
        log.EventID = int.Parse(row["EventID"].ToString());
        log.PaperID = int.Parse(row["PaperID"].ToString());
        log.TestArrangeID = int.Parse(row["TestArrangeID"].ToString());
        log.TeacherUserID = int.Parse(row["TeacherUserID"].ToString());
        log.StudentUserIDs = row["StudentUserIDs"].ToString();
        log.Position = DBUtil.DB2Value(row["Position"], "").ToString();
        log.EventTime = Convert.ToDateTime(row["EventTime"]);
        log.EventType = row["EventType"].ToString();
        log.EventMessage = row["EventMessage"].ToString();
        log.EventInfo = row["EventInfo"].ToString();
        log.Responsed = int.Parse(row["Responsed"].ToString());
        result.Add(log);
      }
      return result;
    }
    /// <summary>
    /// Same filters and count as the paged overload, but returns all matching rows newest first.
    /// Here count matches the list length unless the table changes between the two queries.
    /// </summary>
    public static System.Collections.Generic.List<ExamLog> GetExamLogsByArrangeID(int testArrangeID, string userID, string teacherID,string EventType, out int count)
    {
      string strWhere = "";
      string sql = "";
      string sqlOrder = "";
      string countSql = "";
      IDBHelper dbHelper = DBUtil.GetInstance();
      System.Collections.Generic.List<DbParameter> prarms = new System.Collections.Generic.List<DbParameter>();
      strWhere += " TestArrangeID=@testArrangeID";
      prarms.Add(dbHelper.MakeInParam("TestArrangeID", testArrangeID));
      if (!string.IsNullOrEmpty(userID))
      {
        strWhere += " and studentuserids like @studentuserids and TeacherUserID=-1";
        prarms.Add(dbHelper.MakeInParam("studentuserids", userID));
      }
      else if(!string.IsNullOrEmpty(teacherID))
      {
        strWhere += " and TeacherUserID = @TeacherUserID";
        prarms.Add(dbHelper.MakeInParam("TeacherUserID",teacherID));
      }
      if (!string.IsNullOrEmpty(EventType))
      {
        strWhere += " and EventType like @EventType";
        prarms.Add(dbHelper.MakeInParam("EventType",EventType));
      }
      sqlOrder = " order by EventTime desc ";
      sql = "select  EventID,PaperID,TestArrangeID,TeacherUserID,StudentUserIDs,Position,EventTime,EventType,EventMessage,EventInfo,Responsed from ExamLog where " + strWhere;
      sql +=  sqlOrder;
      countSql = "select count(*) from ExamLog where " + strWhere;
      count = Convert.ToInt32(dbHelper.ExecuteScalar(countSql, prarms.ToArray()));
      System.Collections.Generic.List<ExamLog> result = new System.Collections.Generic.List<ExamLog>();
      DataTable dt = new DataTable();
      dbHelper.Fill(dt, sql, prarms.ToArray());
      foreach (DataRow row in dt.Rows)
      {
        ExamLog log = new ExamLog();
        log.EventID = int.Parse(row["EventID"].ToString());
        log.PaperID = int.Parse(row["PaperID"].ToString());
        log.TestArrangeID = int.Parse(row["TestArrangeID"].ToString());
        log.TeacherUserID = int.Parse(row["TeacherUserID"].ToString());
        log.StudentUserIDs = row["StudentUserIDs"].ToString();
        log.Position = DBUtil.DB2Value(row["Position"], "").ToString();
        log.EventTime = Convert.ToDateTime(row["EventTime"]);
        log.EventType = row["EventType"].ToString();
        log.EventMessage = row["EventMessage"].ToString();
        log.EventInfo = row["EventInfo"].ToString();
        log.Responsed = int.Parse(row["Responsed"].ToString());
        result.Add(log);
      }
      return result;
    }

    /// <summary>
    /// Lists events that still have an unanswered per-student message of one of five watched types.
    /// The join is on EventID, so an event with several such messages, one per student, appears
    /// once for each message.
    /// </summary>
    public static List<Nature.Model.ExamLog> GetUnResponsedExamLogByTeacherID(int testArrangeID, int teacherUserID, int branchGroupID)
    {
      // The always-true 1=1 lets every optional condition below begin with " and".
      string strSql = "select el.EventID,el.PaperID,el.TestArrangeID,el.TeacherUserID,el.StudentUserIDs,el.Position,el.EventTime,el.EventType,el.EventMessage,el.EventInfo,el.Responsed from ExamLog el with(nolock) inner join ExamMessage em with(nolock) on el.EventID=em.EventID  "
        + " inner join TESTARRANGE ta on ta.TestArrangeID = em.TestArrangeID "
        + " inner join PAPER p on p.paperID = ta.PaperID "
        + " where 1=1 ";
      // A positive testArrangeID limits the query to that arrangement. Zero or less instead takes
      // every arrangement whose TestEndTime is later than the database server's current time.
      if (testArrangeID > 0)
      {
        strSql += " and em.TestArrangeID=@testArrangeID ";
      }
      else
      {
        strSql += "  and ta.TestEndTime>GETDATE() ";
      }
      if (branchGroupID > 0)
      {
        // branchGroupID is an int, so it is appended as digits rather than bound. Zero or less
        // drops the paper's branch-group condition.
        strSql += "  and p.BranchGroupID= " + branchGroupID;
      }
      // A message counts as unanswered while Response is 0, empty or NULL and ResponseExt is NULL.
      // Setting either column, as the ExamMessageService updates do, removes the event from this
      // list.
      strSql += " and em.Type in ('IllegalPosition' ,'AgainLogin','ExamCheat','FaceVerify','OpenTopWin') and(em.Response = 0 or em.Response = '' or em.Response is null) and em.ResponseExt is null";
      IDBHelper dbHelper = DBUtil.GetInstance();
      System.Collections.Generic.List<ExamLog> result = new System.Collections.Generic.List<ExamLog>();
      DataTable dt = new DataTable();
      // The testArrangeID parameter is bound even on the branch where the query text has no
      // @testArrangeID.
      dbHelper.Fill(dt, strSql, dbHelper.MakeInParam("testArrangeID", testArrangeID));
      foreach (DataRow row in dt.Rows)
      {
        ExamLog log = new ExamLog();
        log.EventID = int.Parse(row["EventID"].ToString());
        log.PaperID = int.Parse(row["PaperID"].ToString());
        log.TestArrangeID = int.Parse(row["TestArrangeID"].ToString());
        log.TeacherUserID = int.Parse(row["TeacherUserID"].ToString());
        log.StudentUserIDs = row["StudentUserIDs"].ToString();
        log.Position = DBUtil.DB2Value(row["Position"], "").ToString();
        log.EventTime = Convert.ToDateTime(row["EventTime"]);
        log.EventType = row["EventType"].ToString();
        log.EventMessage = row["EventMessage"].ToString();
        log.EventInfo = row["EventInfo"].ToString();
        log.Responsed = int.Parse(row["Responsed"].ToString());
        result.Add(log);
      }
      return result;
    }
    /// <summary>
    /// Adds up EventMessage values as minutes of added time for AddTime events. Any message
    /// that does not cast to int makes the whole query fail. With no rows, the SQL sum is NULL and
    /// 0 is returned.
    /// </summary>
    [Obsolete]
    public static int GetTotalAddTimeByArrangeID(int arrangeID)
    {
      // Reads ExamLog rows only. Per-student added time is summed from ExamMessage by
      // ExamMessageService.GetTotalAddTimeByStudentID.
      string strSql = "select sum(cast( EventMessage as int) ) from ExamLog where testArrangeID=@testArrangeID  and (EventType='AddTime') ";
      IDBHelper dbHelper = DBUtil.GetInstance();
      object addTime = dbHelper.ExecuteScalar(strSql, dbHelper.MakeInParam("testArrangeID", arrangeID));
      return Convert.ToInt32(DBUtil.DB2Value(addTime, 0));
    }
  }
}
