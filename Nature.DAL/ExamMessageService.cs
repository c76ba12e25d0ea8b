/*
 * Stores and updates ExamMessage rows, the per-student copies of an exam event, linked to ExamLog
 * through EventID. A message counts as unread while Response is 0; the list getters return only
 * such rows, and the various received updates set Response to '1'. A teacher's answer is kept in
 * ResponseExt, written either on its own or together with Response. Each method builds SQL, binds
 * parameters through a helper from DBUtil.GetInstance, and either maps rows into ExamMessage
 * objects or returns ExecuteNonQuery's affected-row count.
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
  /// Has only static methods and no fields. ExamLogService.GetUnResponsedExamLogByTeacherID reads
  /// the same Response and ResponseExt columns these methods write.
  /// </summary>
  public class ExamMessageService
  {
    #region AddExamMessage
    /// <summary>
    /// 添加一条ExamMessage
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    public static int AddExamMessage(ExamMessage msg)
    {
      // EventID ties the message to an ExamLog row, as in the join in ExamLogService. The return
      // value is the affected-row count from ExecuteNonQuery, not a new id.
      string strSql = "insert into ExamMessage(EventID,PaperID,TestArrangeID,TeacherUserID,StudentUserID,Type,Message,Response,ResponseExt)";
      strSql += " values(@EventID,@PaperID,@TestArrangeID,@TeacherUserID,@StudentUserID,@Type,@Message,@Response,@ResponseExt)";

      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] DbParameters ={ dbHelper.MakeInParam("EventID", msg.EventID),
                                  dbHelper.MakeInParam("PaperID", msg.PaperID),
                                  dbHelper.MakeInParam("TestArrangeID", msg.TestArrangeID),
                                  dbHelper.MakeInParam("TeacherUserID",msg.TeacherUserID),
                                  dbHelper.MakeInParam("StudentUserID",msg.StudentUserID),
                                  dbHelper.MakeInParam("Type",msg.Type),
                                  dbHelper.MakeInParam("Message",msg.Message),
                                  dbHelper.MakeInParam("Response",msg.Response.ToString()),
                                  dbHelper.MakeInParam("ResponseExt",DBUtil.GetNull(msg.ResponseExt))};
      return dbHelper.ExecuteNonQuery(strSql, DbParameters);
    }

    #endregion
    #region UpdateExamMessageResponseExt
    /// <summary>
    /// 更新某个event下的响应
    /// </summary>
    /// <param name="eventID"></param>
    /// <param name="eventType"></param>
    /// <param name="responseExt"></param>
    /// <returns></returns>
    public static int UpdateExamMessageResponseExt(int eventID, string eventType, string responseExt)
    {
      // Changes every student's row for the event and type, and leaves Response untouched. Any
      // non-NULL ResponseExt takes the event out of GetUnResponsedExamLogByTeacherID. Returns 0
      // when no row matches.
      string strSql = "update ExamMessage set ResponseExt=@responseExt where EventID=@eventID and Type=@eventType";
      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] DbParameters ={ dbHelper.MakeInParam("eventID", eventID),
                                    dbHelper.MakeInParam("eventType", eventType),
                                  dbHelper.MakeInParam("responseExt",responseExt)
                                };
      return dbHelper.ExecuteNonQuery(strSql, DbParameters);
    }
    #endregion
    #region UpdateExamMessageRecieved
    /// <summary>
    /// 根据事件ID，学生ID，事件类型更新Message到已接收
    /// </summary>
    /// <param name="eventID"></param>
    /// <param name="studentUserID"></param>
    /// <param name="eventType"></param>
    /// <returns></returns>
    public static int UpdateExamMessageRecieved(int eventID, int studentUserID, string eventType)
    {
      // Only this student's row for the event is marked; other students of the same event keep
      // their Response.
      string strSql = "update ExamMessage set Response='1' where EventID=@eventID and  StudentUserID=@studentUserID and Type=@eventType";
      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] DbParameters ={ dbHelper.MakeInParam("eventID", eventID),
                                  dbHelper.MakeInParam("studentUserID", studentUserID),
                                  dbHelper.MakeInParam("eventType",eventType)
                                };
      return dbHelper.ExecuteNonQuery(strSql, DbParameters);
    }
    /// <summary>
    /// 根据考试号，学生ID，事件类型更新Message同意响应
    /// </summary>
    /// <param name="arrangeID"></param>
    /// <param name="studentUserID"></param>
    /// <param name="eventType"></param>
    /// <returns></returns>
    public static int UpdateStudentExamMessage(int arrangeID, int studentUserID, string eventType)
    {
      // Matches by arrangement rather than by event, so every message of that type for the
      // student, across all events of the arrangement, is marked received and answered with '1'.
      string strSql = "update ExamMessage set Response='1',ResponseExt='1' where TestArrangeID=@TestArrangeID and  StudentUserID=@studentUserID and Type=@eventType";

      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] DbParameters ={ dbHelper.MakeInParam("TestArrangeID", arrangeID),
                                  dbHelper.MakeInParam("studentUserID", studentUserID),
                                  dbHelper.MakeInParam("eventType",eventType)
                                };
      return dbHelper.ExecuteNonQuery(strSql, DbParameters);
    }
    #endregion
    #region GetExamMessageByStudentID
    /// <summary>
    /// 根据考号查询未响应的非法位置和重复登陆ExamMessage
    /// </summary>
    /// <param name="testArrangeID"></param>
    /// <param name="teacherUserID"></param>
    /// <returns></returns>
    public static System.Collections.Generic.List<ExamMessage> GetExamMessageByTeacherID(int testArrangeID, int teacherUserID)
    {
      // Returns unread IllegalPosition and AgainLogin rows for every student in the arrangement.
      string strSql = "select EventID,PaperID,TestArrangeID,TeacherUserID,StudentUserID,Type,Message,Response,ResponseExt " +
        "from ExamMessage where TestArrangeID=@testArrangeID and (Type='IllegalPosition' or Type='AgainLogin') and Response=0";
      IDBHelper dbHelper = DBUtil.GetInstance();
      System.Collections.Generic.List<ExamMessage> result = new System.Collections.Generic.List<ExamMessage>();
      DataTable dt = new DataTable();
      dbHelper.Fill(dt, strSql, dbHelper.MakeInParam("testArrangeID", testArrangeID), dbHelper.MakeInParam("teacherUserID", teacherUserID));
      foreach (DataRow row in dt.Rows)
      {
        ExamMessage message = new ExamMessage();
        message.EventID = int.Parse(row["EventID"].ToString());
        message.PaperID = int.Parse(row["PaperID"].ToString());
        message.TestArrangeID = int.Parse(row["TestArrangeID"].ToString());
        message.TeacherUserID = int.Parse(row["TeacherUserID"].ToString());
        message.StudentUserID = int.Parse(row["StudentUserID"].ToString());
        message.Type = row["Type"].ToString();
        message.Message = DBUtil.DB2Value(row["Message"],"").ToString();
        // Response goes through DB2Value with a default of 0, while the other getters convert it
        // directly.
        message.Response = Convert.ToInt32(DBUtil.DB2Value(row["Response"],0));
        message.ResponseExt = DBUtil.DB2Value(row["ResponseExt"],"").ToString();
        result.Add(message);
      }
      return result;
    }
    /// <summary>
    /// All unread messages of any type for one student in one arrangement, in no set order.
    /// </summary>
    public static System.Collections.Generic.List<ExamMessage> GetExamMessageByStudentID(int testArrangeID, int studentUserID)
    {
      string strSql = "select EventID,PaperID,TestArrangeID,TeacherUserID,StudentUserID,Type,Message,Response,ResponseExt "+
        "from ExamMessage  where TestArrangeID=@testArrangeID and StudentUserID=@studentUserID and Response=0 ";
      IDBHelper dbHelper = DBUtil.GetInstance();
      System.Collections.Generic.List<ExamMessage> result = new System.Collections.Generic.List<ExamMessage>();
      DataTable dt = new DataTable();
      dbHelper.Fill(dt, strSql, dbHelper.MakeInParam("testArrangeID", testArrangeID), dbHelper.MakeInParam("studentUserID", studentUserID));
      foreach (DataRow row in dt.Rows)
      {
        ExamMessage message = new ExamMessage();
        message.EventID = int.Parse(row["EventID"].ToString());
        message.PaperID = int.Parse(row["PaperID"].ToString());
        message.TestArrangeID = int.Parse(row["TestArrangeID"].ToString());
        message.TeacherUserID = int.Parse(row["TeacherUserID"].ToString());
        message.StudentUserID = int.Parse(row["StudentUserID"].ToString());
        message.Type = row["Type"].ToString();
        message.Message = DBUtil.DB2Value(row["Message"], "").ToString();
        // No DB2Value is needed: a NULL Response fails the Response=0 test, so DBNull never
        // reaches Convert.ToInt32 here.
        message.Response = Convert.ToInt32(row["Response"]);
        message.ResponseExt = DBUtil.DB2Value(row["ResponseExt"], "").ToString();
        result.Add(message);
      }
      return result;
    }

    /// <summary>
    /// Like GetExamMessageByStudentID, but limited to unread AgainLogin and IllegalPosition rows.
    /// These are the two types UpdateLoginMessageRecieved clears and the arrangement-wide
    /// UpdateExamMessageRecieved leaves alone.
    /// </summary>
    public static System.Collections.Generic.List<ExamMessage> GetEnterExamMessageByStudentID(int testArrangeID, int studentUserID)
    {
      string strSql = "select EventID,PaperID,TestArrangeID,TeacherUserID,StudentUserID,Type,Message,Response,ResponseExt " +
        "from ExamMessage  where TestArrangeID=@testArrangeID and StudentUserID=@studentUserID and Response=0 and ([Type]='AgainLogin' or [Type]='IllegalPosition' ) ";
      IDBHelper dbHelper = DBUtil.GetInstance();
      System.Collections.Generic.List<ExamMessage> result = new System.Collections.Generic.List<ExamMessage>();
      DataTable dt = new DataTable();
      dbHelper.Fill(dt, strSql, dbHelper.MakeInParam("testArrangeID", testArrangeID), dbHelper.MakeInParam("studentUserID", studentUserID));
      foreach (DataRow row in dt.Rows)
      {
        ExamMessage message = new ExamMessage();
        message.EventID = int.Parse(row["EventID"].ToString());
        message.PaperID = int.Parse(row["PaperID"].ToString());
        message.TestArrangeID = int.Parse(row["TestArrangeID"].ToString());
        message.TeacherUserID = int.Parse(row["TeacherUserID"].ToString());
        message.StudentUserID = int.Parse(row["StudentUserID"].ToString());
        message.Type = row["Type"].ToString();
        message.Message = DBUtil.DB2Value(row["Message"], "").ToString();
        message.Response = Convert.ToInt32(row["Response"]);
        message.ResponseExt = DBUtil.DB2Value(row["ResponseExt"], "").ToString();
        result.Add(message);
      }
      return result;
    }
    public static System.Collections.Generic.List<ExamMessage> GetExamMessageByStudentID(int testArrangeID, int studentUserID, ExamLog.EnumType type)
    {
      string strSql = "select EventID,PaperID,TestArrangeID,TeacherUserID,StudentUserID,Type,Message,Response,ResponseExt "+
        "from ExamMessage  where TestArrangeID=@testArrangeID and StudentUserID=@studentUserID and Response=0 and Type=@eventType";
      IDBHelper dbHelper = DBUtil.GetInstance();
      System.Collections.Generic.List<ExamMessage> result = new System.Collections.Generic.List<ExamMessage>();
      DataTable dt = new DataTable();
      // The enum is bound by its member name through ToString, so a stored Type matches only if it
      // equals the name of an ExamLog.EnumType member.
      dbHelper.Fill(dt, strSql, dbHelper.MakeInParam("testArrangeID", testArrangeID), dbHelper.MakeInParam("studentUserID", studentUserID),dbHelper.MakeInParam("eventType",type.ToString()));
      foreach (DataRow row in dt.Rows)
      {
        ExamMessage message = new ExamMessage();
        message.EventID = int.Parse(row["EventID"].ToString());
        message.PaperID = int.Parse(row["PaperID"].ToString());
        message.TestArrangeID = int.Parse(row["TestArrangeID"].ToString());
        message.TeacherUserID = int.Parse(row["TeacherUserID"].ToString());
        message.StudentUserID = int.Parse(row["StudentUserID"].ToString());
        message.Type = row["Type"].ToString();
        message.Message = DBUtil.DB2Value(row["Message"],"").ToString();
        message.Response = Convert.ToInt32(row["Response"]);
        message.ResponseExt = DBUtil.DB2Value(row["ResponseExt"],"").ToString();
        result.Add(message);
      }
      return result;
    }
    #endregion
    #region GetTotalAddTimeByStudentID
    /// <summary>
    /// Sums the Message text of every StudentAddTime and AddTime row for the student, read or not,
    /// then marks those rows received. Because the sum has no Response filter, it is a running
    /// total: messages "10" and "5" give 15 on this call and 15 again on the next.
    /// </summary>
    public static int GetTotalAddTimeByStudentID(int arrangeID, int userID)
    {
      string strSql = "select sum(cast( Message as int) ) from ExamMessage where testArrangeID=@testArrangeID and StudentUserID=@studentUserID and (Type='StudentAddTime' or Type='AddTime') ";
      IDBHelper dbHelper = DBUtil.GetInstance();
      // If any matching Message does not cast to int, this statement fails before the update below
      // runs. With no matching rows the sum is NULL, and DB2Value turns it into 0.
      object addTime = dbHelper.ExecuteScalar(strSql, dbHelper.MakeInParam("testArrangeID", arrangeID), dbHelper.MakeInParam("studentUserID", userID));
      // The sum above is read first and this update runs as a separate call. The returned value is
      // the earlier sum, not this statement's row count.
      strSql = "update ExamMessage set Response='1' where testArrangeID=@testArrangeID and StudentUserID=@studentUserID and (Type='StudentAddTime' or Type='AddTime')";
      dbHelper.ExecuteNonQuery(strSql, dbHelper.MakeInParam("testArrangeID", arrangeID), dbHelper.MakeInParam("studentUserID", userID));
      return Convert.ToInt32(DBUtil.DB2Value(addTime,0));
    }
    #endregion
    /// <summary>
    /// Returns the matching message with the highest EventID, whatever its Response, or null when
    /// there is none. Ordering EventID descending takes the most recently numbered event.
    /// </summary>
    public static ExamMessage GetFirstExamMessageByStudentID(int pArrangeID, int studentUserID, ExamLog.EnumType enumType)
    {
      string sql = "select top 1 EventID,PaperID,TestArrangeID,TeacherUserID,StudentUserID,Type,Message,Response,ResponseExt " +
        "from ExamMessage  where TestArrangeID=@testArrangeID and StudentUserID=@studentUserID and Type=@eventType order by EventID desc";
      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] dbParams = new DbParameter[] { 
        dbHelper.MakeInParam("testArrangeID", pArrangeID),
        dbHelper.MakeInParam("studentUserID", studentUserID),
        dbHelper.MakeInParam("eventType", enumType.ToString()) };
      using (IDataReader idr = dbHelper.ExecuteReader(sql, dbParams))
      {
        if (idr.Read())
        {
          return new ExamMessage()
                {
                  EventID = int.Parse(idr["EventID"].ToString()),
                  PaperID = int.Parse(idr["PaperID"].ToString()),
                  TestArrangeID = int.Parse(idr["TestArrangeID"].ToString()),
                  TeacherUserID = int.Parse(idr["TeacherUserID"].ToString()),
                  StudentUserID = int.Parse(idr["StudentUserID"].ToString()),
                  Type = idr["Type"].ToString(),
                  Message = DBUtil.DB2Value(idr["Message"], "").ToString(),
                  Response = Convert.ToInt32(idr["Response"]),
                  ResponseExt = DBUtil.DB2Value(idr["ResponseExt"], "").ToString()
                };
        }
        // Reached only when Read finds no row. The using block disposes the reader on both paths,
        // including the early return above.
        idr.Close();
        idr.Dispose();
        return null;
      }
    }

    /// <summary>
    /// An arrangeID of zero or less drops the arrangement condition, so every message of that type
    /// in every arrangement gets the new ResponseExt. Response is not changed.
    /// </summary>
    public static int UpdateAllExamMessageResponseExt(int arrangeID, string eventType, string responseExt)
    {
      string sql = "update ExamMessage set ResponseExt=@responseExt where  Type=@eventType";
      if (arrangeID > 0)
      {
        sql += " and TestArrangeID=@arrangeID";
      }
      IDBHelper dbHelper = DBUtil.GetInstance();
      // arrangeID is bound even when the query text has no @arrangeID.
      DbParameter[] dbParams = new DbParameter[]{
        dbHelper.MakeInParam("arrangeID", arrangeID),
        dbHelper.MakeInParam("eventType", eventType),
        dbHelper.MakeInParam("responseExt",responseExt)
      };
      return dbHelper.ExecuteNonQuery(sql, dbParams);
    }
  
    public static int UpdateAllExamMessage(int arrangeID, string eventType)
    {
      // Marks every student's messages of this type in the arrangement as received and answered
      // with '1'. Unlike UpdateAllExamMessageResponseExt, it always requires an arrangement match.
      string sql = "update ExamMessage set Response='1',ResponseExt='1' where  Type=@eventType and TestArrangeID=@arrangeID";
      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] dbParams = new DbParameter[]{
        dbHelper.MakeInParam("arrangeID", arrangeID),
        dbHelper.MakeInParam("eventType", eventType)
      };
      return dbHelper.ExecuteNonQuery(sql, dbParams);
    }
    /// <summary>
    /// 压入使用
    /// </summary>
    /// <param name="arrangeID"></param>
    /// <param name="studentUserID"></param>
    /// <returns></returns>
    public static int UpdateExamMessageRecieved(int arrangeID, int studentUserID)
    {
      // Response<>1 skips rows already received, and also rows whose Response is NULL, since NULL
      // fails the comparison. AgainLogin and IllegalPosition stay unread for
      // UpdateLoginMessageRecieved, and CurProcess rows are not touched.
      string strSql = "update ExamMessage set Response='1' where TestArrangeID=@arrangeID and Response<>1 and StudentUserID=@studentUserID and Type not in ('AgainLogin','IllegalPosition','CurProcess')";

      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] DbParameters ={ dbHelper.MakeInParam("arrangeID",arrangeID),
                                  dbHelper.MakeInParam("studentUserID", studentUserID) };
      return dbHelper.ExecuteNonQuery(strSql, DbParameters);
    }
    /// <summary>
    /// 压入使用
    /// </summary>
    /// <param name="studentUserID"></param>
    /// <param name="eventIDs"></param>
    /// <returns></returns>
    public static int UpdateExamMessageRecieved(int studentUserID, string eventIDs)
    {
      // eventIDs is a comma-separated list of event ids such as "12,15". The result of
      // DALUtil.CheckIntArray goes inside IN (...), and the StudentUserID condition still limits
      // the change to this student's rows.
      string strSql = "update ExamMessage set Response='1' where StudentUserID=@studentUserID and eventID in (" + DALUtil.CheckIntArray(eventIDs) + ")";
      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] DbParameters ={
                                  dbHelper.MakeInParam("studentUserID", studentUserID) };
      return dbHelper.ExecuteNonQuery(strSql, DbParameters);
    }
    /// <summary>
    /// 更新登陆消息为已接收
    /// </summary>
    /// <param name="arrangeID"></param>
    /// <param name="studentUserID"></param>
    /// <returns></returns>
    public static int UpdateLoginMessageRecieved(int arrangeID, int studentUserID)
    {
      // Clears the two login types for every event of the student in the arrangement, the
      // counterpart of the types skipped by UpdateExamMessageRecieved(arrangeID, studentUserID).
      string strSql = "update ExamMessage set Response='1' where TestArrangeID=@arrangeID and StudentUserID=@studentUserID and Type in ('AgainLogin','IllegalPosition')";

      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] DbParameters ={ dbHelper.MakeInParam("arrangeID",arrangeID),
                                  dbHelper.MakeInParam("studentUserID", studentUserID)
                                };
      return dbHelper.ExecuteNonQuery(strSql, DbParameters);
    }

    /// <summary>
    /// Only the given student's rows are changed. Only rows still at '0' are changed, so a
    /// second call with a new responseExt does not overwrite the first answer.
    /// </summary>
    public static int UpdateStudentExamMessageResponseExt(int arrangeID, int studentUserID, string eventType, string responseExt)
    {
      // Response becomes '1' in the same statement as ResponseExt, so the row leaves the
      // Response=0 getters at once. A repeated call returns 0 because the row no longer matches
      // Response='0'.
      string sql = "update ExamMessage set Response='1',ResponseExt=@responseExt where  Type=@eventType and TestArrangeID=@arrangeID and StudentUserID=@studentUserID and Response='0'";
      IDBHelper dbHelper = DBUtil.GetInstance();
      DbParameter[] dbParams = new DbParameter[]{
        dbHelper.MakeInParam("arrangeID", arrangeID),
        dbHelper.MakeInParam("studentUserID", studentUserID),
        dbHelper.MakeInParam("eventType", eventType),
        dbHelper.MakeInParam("responseExt",responseExt)
      };
      return dbHelper.ExecuteNonQuery(sql, dbParams);
    }

  }
}
