/*
 * Maps UserAnswer rows, one per user and problem, holding an answer Result, a Score, a FavoriteID
 * mark, a Description note and LastUpdated. The readers map columns by position, so the select
 * lists must keep their order. Each writer is an upsert on the user and problem pair that touches
 * only its own columns, so answers, marks and notes can be saved independently, and a missing row
 * is created with only those columns set. The bulk methods re-point marks across many rows, and
 * each method returns true only when the database reports affected rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.Model;
using Nature.DAL.Util;

namespace Nature.DAL
{
    public class USERANSWERService
    {
        /// <summary>
        /// 从数据库获取数据
        /// </summary>
        /// <returns></returns>
        public static List<USERANSWER> GetAllUserAnswers()
        {
            // Loads every answer of every user without a filter; indices 0 to 6 follow this select
            // list.
            string strSql = "select UserID,ProblemID,Result, FavoriteID,Score,Description,LastUpdated from UserAnswer";
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<USERANSWER> list = new List<USERANSWER>();
            DataTable data = new DataTable();
            dbHelper.Fill(data, strSql);
            foreach (DataRow row in data.Rows)
            {
                USERANSWER userAnswer = new USERANSWER();
                userAnswer.UserID = Convert.ToInt32(row[0]);
                userAnswer.ProblemID = Convert.ToInt32(row[1]);
                userAnswer.Result = DBUtil.DB2Value(row[2], "").ToString();
                // As in GetAnswerByID, FavoriteID and Score fall back to 0 when the column is NULL.
                userAnswer.FavoriteID = Convert.ToInt32(Util.DBUtil.DB2Value(row[3], 0));
                userAnswer.Score = Convert.ToDouble(Util.DBUtil.DB2Value(row[4], 0));
                userAnswer.Description = Util.DBUtil.DB2Value(row[5], "").ToString();
                // LastUpdated has no NULL fallback, so Convert.ToDateTime needs a non-null value
                // in every row.
                userAnswer.LastUpdated = Convert.ToDateTime(row[6]);
                list.Add(userAnswer);
            }
            return list;
        }

        /// <summary>
        /// The pair of user and problem identifies the row; null is returned when the user has not
        /// answered or marked the problem.
        /// </summary>
        public static USERANSWER GetAnswerByID(int userid, int problemid)
        {
            string strSql = "select UserID,ProblemID,Result, FavoriteID,Score,Description,LastUpdated from UserAnswer where UserID=@UserID and ProblemID = @ProblemID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("UserID",userid),
                dbHelper.MakeInParam("ProblemID",problemid)
            };
            using (IDataReader reader = dbHelper.ExecuteReader(strSql, parameters))
            {
                if (reader.Read())
                {
                    USERANSWER userAnswer = new USERANSWER();
                    
                    userAnswer.UserID = Convert.ToInt32(reader[0]);
                    userAnswer.ProblemID = Convert.ToInt32(reader[1]);
                    // Result and Description become empty strings when NULL, FavoriteID and Score
                    // become 0, the same mapping as in GetAllUserAnswers.
                    userAnswer.Result = DBUtil.DB2Value(reader[2], "").ToString();
                    userAnswer.FavoriteID = Convert.ToInt32(Util.DBUtil.DB2Value(reader[3], 0));
                    userAnswer.Score = Convert.ToDouble(Util.DBUtil.DB2Value(reader[4], 0));
                    userAnswer.Description = Util.DBUtil.DB2Value(reader[5], "").ToString();
                    userAnswer.LastUpdated = Convert.ToDateTime(reader[6]);
                    reader.Close();
                    reader.Dispose();

                    return userAnswer;
                }
                else
                {
                    reader.Close();
                    reader.Dispose();

                    return null;
                }
            }
        }

        /// <summary>
        /// 取得某个标记下的题目数
        /// </summary>
        /// <returns></returns>
        public static int GetproblemCountByMarkID(int favoriteID)
        {
            // Counts the rows under this mark across all users, not only one user.
            string strSql = "select count(*) from UserAnswer where FavoriteID = @favoriteID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            return Convert.ToInt32(dbHelper.ExecuteScalar(strSql, dbHelper.MakeInParam("favoriteID", favoriteID)));
        }

        /// <summary>
        /// 答案保存
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="problemid"></param>
        /// <param name="result"></param>
        /// <param name="score"></param>
        /// <returns></returns>
        public static bool SetResult(int userID, int problemid, string result, double score)
        {
            // The update changes only Result and Score, leaving any mark or note in place; an
            // insert sets just these four columns and leaves the rest to table defaults.
            string strSql = @"if exists (select * from UserAnswer where UserID = @UserID and ProblemID = @ProblemID) update UserAnswer set Result =@Result,Score=@Score where UserID = @UserID and ProblemID = @ProblemID else insert into UserAnswer (UserID,ProblemID,Result,Score) values (@UserID,@ProblemID,@Result,@Score)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("UserID",userID),
                dbHelper.MakeInParam("ProblemID",problemid),
                dbHelper.MakeInParam("Result",Util.DBUtil.GetNull(result)),
                dbHelper.MakeInParam("Score",score),
            };
            // True when the update or insert affected at least one row.
            if (dbHelper.ExecuteNonQuery(strSql, parameters) > 0)
                return true;

            return false;
        }

        /// <summary>
        /// 修改题目标记
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="problemID"></param>
        /// <param name="favoriteID"></param>
        /// <returns></returns>
        public static bool SetFavoriteType(int userID, int problemID, int favoriteID)
        {
            // Sets only the mark; if the user has no row for the problem yet, one is created
            // holding just the mark.
            string strSql = @"if exists (select * from UserAnswer where UserID = @UserID and ProblemID = @ProblemID) update UserAnswer set FavoriteID =@FavoriteID where UserID = @UserID and ProblemID = @ProblemID else insert into UserAnswer (UserID,ProblemID,FavoriteID) values (@UserID,@ProblemID,@FavoriteID)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("UserID",userID),
                dbHelper.MakeInParam("ProblemID",problemID),
                dbHelper.MakeInParam("FavoriteID",Util.DBUtil.GetNull(favoriteID))
            };
            if (dbHelper.ExecuteNonQuery(strSql, parameters) > 0)
                return true;

            return false;
        }

        public static bool SetDescription(int userID, int problemID, string description)
        {
            // Sets only the note, creating the row when missing, the same way as SetFavoriteType.
            string strSql = @"if exists (select * from UserAnswer where UserID = @UserID and ProblemID = @ProblemID) update UserAnswer set Description =@Description where UserID = @UserID and ProblemID = @ProblemID else insert into UserAnswer (UserID,ProblemID,Description) values (@UserID,@ProblemID,@Description)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("UserID",userID),
                dbHelper.MakeInParam("ProblemID",problemID),
                dbHelper.MakeInParam("Description",Util.DBUtil.GetNull(description))
            };
            if (dbHelper.ExecuteNonQuery(strSql, parameters) > 0)
                return true;

            return false;
        }
        public static bool CencelFavoriteType(int favoriteID, int userID, string problemIDs)
        {
            // Only existing rows of this user for the listed problem ids are updated; no rows are
            // inserted, and problemIDs passes through DALUtil.CheckIntArray before being spliced
            // in.
            string strSql = @"update UserAnswer set FavoriteID =@FavoriteID  where UserID = @UserID and ProblemID in (" + DALUtil.CheckIntArray(problemIDs) + ")";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("UserID",userID),
                dbHelper.MakeInParam("FavoriteID",Util.DBUtil.GetNull(favoriteID))
            };
            if (dbHelper.ExecuteNonQuery(strSql, parameters) > 0)
                return true;

            return false;
        }

        public static bool DelFavoriteType(int oldFavoriteID,int newFavoriteID)
        {
            // Moves every row with the old mark to the new one for all users, so deleting a mark
            // can reassign its problems in one statement.
            string strSql = "update UserAnswer set FavoriteID =@NewFavoriteID where FavoriteID=@OldFavoriteID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("OldFavoriteID",oldFavoriteID),
                dbHelper.MakeInParam("NewFavoriteID",Util.DBUtil.GetNull(newFavoriteID))
            }; 
            if (dbHelper.ExecuteNonQuery(strSql, parameters) > 0)
                return true;
            return false;
        }


        /// <summary>
        /// Returns the mark as text: a NULL FavoriteID gives an empty string because DBNull
        /// converts to "", and a missing row gives null.
        /// </summary>
        public static string ProblemUnMarked(int userid, int problemid)
        {
            string strSql = "select FavoriteID from UserAnswer where problemID = @problemid and UserID = @userid";
            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] parameters = new DbParameter[]
            {
                dbHelper.MakeInParam("problemid",problemid),
                dbHelper.MakeInParam("userid",userid)
            };
            using (IDataReader reader = dbHelper.ExecuteReader(strSql, parameters))
            {
                if (reader.Read())
                {
                    return reader[0].ToString();
                }
                else
                {
                    reader.Close();
                    reader.Dispose();
                    return null;
                }
            }
        }

        public static bool DelUserPermission(int userID, int problemid)
        {
            // Deletes the whole answer row, so the answer, score, mark and note for that problem
            // are removed together.
            string strSql = "delete from UserAnswer where UserID = @userID and ProblemID = @problemID";
            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("userID",userID),
                dbHelper.MakeInParam("problemID",problemid)
            };
            if (dbHelper.ExecuteNonQuery(strSql, parameters) > 0)
                return true;
            return false;
        }
    }
}
