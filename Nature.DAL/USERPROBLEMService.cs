/*
 * Reads and writes the UserProblem table, where each row links one user to one problem and holds
 * that user's favorite mark (FavoriteID), vote points (Point) and description. Every method gets a
 * helper from DBUtil.GetInstance() and builds SQL with named parameters, except the IN list of
 * CencelFavoriteType. Results are either mapped into USERPROBLEM models or reported as whether any
 * row was affected. The write methods upsert with T-SQL if exists/else, so SetFavoriteType can
 * create a row holding only a favorite, and SetDescription one holding only points and a
 * description. No state is kept between calls.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Nature.DAL.Util;
using Nature.Model;
using Nature.Common;
namespace Nature.DAL
{
    public class USERPROBLEMService
    {
        /// <summary>
        /// 获取所有的收藏记录
        /// </summary>
        public static List<USERPROBLEM> GetAllUserProblems()
        {
            // Loads every row for all users with no filter or ORDER BY, so the list follows
            // whatever order the database returns.
            string sql = "select UserID,ProblemID,FavoriteID,Point,Description,LastUpdated from UserProblem";
            IDBHelper helper = DBUtil.GetInstance();


            List<USERPROBLEM> userProblems = new List<USERPROBLEM>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow theRow in dt.Rows)
            {
                USERPROBLEM model = new USERPROBLEM();
                model.UserID = Convert.ToInt32(theRow["UserID"]);
                model.ProblemID = Convert.ToInt32(theRow["ProblemID"]);
                // Only FavoriteID, Point and Description go through DBUtil.DB2Value with a
                // fallback (-1, -1, ""). UserID, ProblemID and LastUpdated are converted directly,
                // and Convert throws on a DBNull there.
                model.FavoriteID = Convert.ToInt32(DBUtil.DB2Value(theRow["FavoriteID"], -1));
                model.Point = Convert.ToInt32(DBUtil.DB2Value(theRow["Point"], -1));
                model.Description = DBUtil.DB2Value(theRow["Description"], "").ToString();
                model.LastUpdated = Convert.ToDateTime(theRow["LastUpdated"]);
                userProblems.Add(model);
            }
            return userProblems;
        }

        /// <summary>
        /// 通过UserID获取某用户所对应的题目记录
        /// </summary>
        public static List<USERPROBLEM> GetUserProblemsByuserID(int userID)
        {
            // Uses the same column mapping as GetAllUserProblems, limited to one user; a userID
            // with no rows gives an empty list.
            string sql = "select UserID,ProblemID,FavoriteID,Point,Description,LastUpdated from UserProblem where userid =@userid";
            IDBHelper helper = DBUtil.GetInstance();


            List<USERPROBLEM> userProblems = new List<USERPROBLEM>();
            DataTable dt = new DataTable();
           

            helper.Fill(dt, sql, helper.MakeInParam("userid", userID));
            foreach (DataRow theRow in dt.Rows)
            {
                USERPROBLEM model = new USERPROBLEM();
                model.UserID = Convert.ToInt32(theRow["UserID"]);
                model.ProblemID = Convert.ToInt32(theRow["ProblemID"]);
                // A null FavoriteID or Point becomes -1, so -1 marks "not set".
                model.FavoriteID = Convert.ToInt32(DBUtil.DB2Value(theRow["FavoriteID"], -1));
                model.Point = Convert.ToInt32(DBUtil.DB2Value(theRow["Point"], -1));
                model.Description = DBUtil.DB2Value(theRow["Description"], "").ToString();
                model.LastUpdated = Convert.ToDateTime(theRow["LastUpdated"]);
                userProblems.Add(model);
            }
            return userProblems;
        }

        /// <summary>
        /// 通过收藏标记ID获取题目ID列表
        /// </summary>
        /// <param name="FavoriteID"></param>
        /// <returns></returns>
        public static List<int> GetUserProblemIDs(int userID, int FavoriteID)
        {

            // With FavoriteID of zero or less the filter is dropped and every problem ID of the
            // user is returned. For example, FavoriteID 3 gives "... where userid =@userid  and
            // FavoriteID=@FavoriteID", while FavoriteID 0 keeps only the user condition.
            string favoriteFilter = string.Empty;
            if (FavoriteID > 0)
            {
                favoriteFilter = " and FavoriteID=@FavoriteID";
            }
            string sql = "select ProblemID from UserProblem where userid =@userid " + favoriteFilter;
            IDBHelper helper = DBUtil.GetInstance();


            List<int> problemIDs = new List<int>();
            DataTable dt = new DataTable();
            // The FavoriteID parameter is bound in both cases; when the filter is absent the query
            // just never references it.
            helper.Fill(dt, sql, helper.MakeInParam("userid", userID), helper.MakeInParam("FavoriteID", FavoriteID));
            foreach (DataRow theRow in dt.Rows)
            {
                problemIDs.Add(Convert.ToInt32(theRow["ProblemID"]));
            }
            return problemIDs;
        }


        /// <summary>
        /// 获取当前用户已经做过的回答的信息
        /// </summary>
        public static USERPROBLEM GetAnswerByID(int userid, int problemid)
        {
            // Treats (UserID, ProblemID) as one record: only the first row read is mapped, and
            // null is returned when the user has no row for that problem.
            string sql = "select UserID,ProblemID,FavoriteID,Point,Description,LastUpdated from UserProblem where UserID=@UserID and ProblemID = @ProblemID";
            IDBHelper helper = DBUtil.GetInstance();


            DbParameter[] parameters = new DbParameter[]{
                helper.MakeInParam("UserID",userid),
                helper.MakeInParam("ProblemID",problemid)};

            using (IDataReader reader = helper.ExecuteReader(sql, parameters))
            {
                if (reader.Read())
                {
                    USERPROBLEM model = new USERPROBLEM();
                    model.UserID = Convert.ToInt32(reader["UserID"]);
                    model.ProblemID = Convert.ToInt32(reader["ProblemID"]);
                    model.FavoriteID = Convert.ToInt32(DBUtil.DB2Value(reader["FavoriteID"], -1));
                    model.Point = Convert.ToInt32(DBUtil.DB2Value(reader["Point"], -1));
                    model.Description = DBUtil.DB2Value(reader["Description"], "").ToString();
                    model.LastUpdated = Convert.ToDateTime(reader["LastUpdated"]);
                    reader.Close();
                    reader.Dispose();
                    return model;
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
        /// 通过标记ID得到当前用户标记的题目数量
        /// </summary>
        public static int GetproblemCountByMarkID(int favoriteID, int userID)
        {
            // Counts the user's rows carrying exactly this favorite mark; rows whose FavoriteID is
            // null match no value.
            string sql = "select count(*) from UserProblem where FavoriteID = @favoriteID and userID=@userID";

            IDBHelper helper = DBUtil.GetInstance();


            DbParameter[] parameters = new DbParameter[]{
                helper.MakeInParam("favoriteID",favoriteID),
                helper.MakeInParam("userID",userID)
                };
            return Convert.ToInt32(helper.ExecuteScalar(sql, parameters));
        }
      

        /// <summary>
        /// 设置收藏类型
        /// </summary>
        public static bool SetFavoriteType(int userID, int problemID, int favoriteID)
        {
            // Updates the favorite on the user's existing row for the problem. Otherwise it
            // inserts a row with only UserID, ProblemID and FavoriteID, leaving Point, Description
            // and LastUpdated to the table.
            string sql = "if exists (select * from UserProblem where UserID = @UserID and ProblemID = @ProblemID)"
                + " update UserProblem set FavoriteID =@FavoriteID where UserID = @UserID and ProblemID = @ProblemID "
                + "else"
                + " insert into UserProblem (UserID,ProblemID,FavoriteID)"
                + " values (@UserID,@ProblemID,@FavoriteID)";
            IDBHelper helper = DBUtil.GetInstance();

            DbParameter[] parameters = new DbParameter[] { 
                helper.MakeInParam("UserID",userID),
                helper.MakeInParam("ProblemID",problemID), 
                helper.MakeInParam("FavoriteID",DBUtil.GetNull(favoriteID)) };
            // On success either branch touches one row, so false means the statement changed
            // nothing.
            if (helper.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 设置自己的点评意见，以及所投赞赏票数
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="problemID"></param>
        /// <param name="point"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool SetDescription(int userID, int problemID, int point, string description)
        {
            // Same upsert pattern as SetFavoriteType, but for Point and Description; a row
            // inserted here gets no FavoriteID from this statement.
            string sql = "if exists (select * from UserProblem where UserID = @UserID and ProblemID = @ProblemID) update UserProblem set Description =@Description,Point = @point where UserID = @UserID and ProblemID = @ProblemID "

                            + "else insert into UserProblem (UserID,ProblemID,Point,Description) values (@UserID,@ProblemID,@point,@Description)";
            IDBHelper helper = DBUtil.GetInstance();

            DbParameter[] upsertParams = new DbParameter[] { 
                helper.MakeInParam("UserID",userID),
                helper.MakeInParam("ProblemID",problemID),
                helper.MakeInParam("Point",point),
                helper.MakeInParam("Description",DBUtil.GetNull(description)) };

            // Each call also adds a history row to ProblemComments, stamped by the server's
            // getdate() and Type 0. Repeated calls therefore keep every past comment there, while
            // UserProblem keeps only the latest.
            string commentSql = "insert into ProblemComments (UserID,ProblemID,Point,Comments,CommentDate,Type) values (@UserID,@ProblemID,@point,@Comments,getdate(),@Type)";
            DbParameter[] commentParams = new DbParameter[] { 
                helper.MakeInParam("UserID",userID),
                helper.MakeInParam("ProblemID",problemID),
                helper.MakeInParam("Point",point),
                helper.MakeInParam("Comments",DBUtil.GetNull(description)),
                 helper.MakeInParam("Type",0) };
            // The comment insert runs first and its result is not checked. The two statements run
            // separately, so the comment row remains even if the following upsert changes nothing
            // or throws.
            helper.ExecuteNonQuery(commentSql, commentParams);

            // The return value reflects only the UserProblem upsert.
            if (helper.ExecuteNonQuery(sql, upsertParams) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 取消题目的收藏标记
        /// </summary>
        public static bool CencelFavoriteType(int favoriteID, int userID, List<int> problemList)
        {
            //批量取消收藏
            try
            {
                // The problem IDs are joined by Common.Util.Join and placed directly into the IN
                // list, while UserID and the new FavoriteID are bound as parameters.
                string problems = Common.Util.Join(problemList);
                // Sets the mark for all listed problems of this user in one statement; a listed
                // problem with no row for this user is not created.
                string sql = "update UserProblem set FavoriteID =@FavoriteID "
                                + " where UserID = @UserID and ProblemID in (" + problems + ")";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameters = new DbParameter[]{
                         helper.MakeInParam("UserID",userID),
                        helper.MakeInParam("FavoriteID",DBUtil.GetNull(favoriteID))
                    };
                if (helper.ExecuteNonQuery(sql, parameters) > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Any exception, including one from a malformed IN list, is logged with message
                // and stack trace and becomes false.
                Logger.Log(Logger.LEVEL.ERROR, "USERPROBLEMService.CencelFavoriteType", e.Message + e.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// 修改属于指定收藏分类的题目的分类。
        /// </summary>
        /// <param name="oldFavoriteID">原收藏分类</param>
        /// <param name="newFavoriteID">新收藏分类</param>
        /// <returns></returns>
        public static bool DelFavoriteType(int oldFavoriteID, int newFavoriteID)
        {
            //改指定收藏标记的题目的标记
            string sql = "update UserProblem set FavoriteID =@NewFavoriteID"
                            + " where FavoriteID=@OldFavoriteID";
            // The update has no UserID condition, so it remaps the mark on every user's rows that
            // carry oldFavoriteID; false only means no row had that mark.
            IDBHelper helper = DBUtil.GetInstance();

            DbParameter[] parameters = new DbParameter[]{
                helper.MakeInParam("OldFavoriteID",oldFavoriteID),
                helper.MakeInParam("NewFavoriteID",DBUtil.GetNull(newFavoriteID))
            };
            if (helper.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获得当前用户收藏的题目标记
        /// </summary>
        public static string ProblemUnMarked(int userid, int problemid)
        {
            // Only FavoriteID is read, and the first matching row's value is returned as a string.
            string sql = "select FavoriteID from UserProblem where problemID = @problemid and UserID = @userid";
            IDBHelper helper = DBUtil.GetInstance();

            DbParameter[] parameters = new DbParameter[]{helper.MakeInParam("problemid",problemid),helper.MakeInParam("userid",userid)};

            using (IDataReader reader = helper.ExecuteReader(sql, parameters))
            {
                if (reader.Read())
                {
                    // A row whose FavoriteID is null gives an empty string here (DBNull.ToString),
                    // while no row at all gives null below, so callers can tell the two apart.
                    return reader[0].ToString();
                }
                reader.Close();
                reader.Dispose();
                return null;
            }
        }


        /// <summary>
        /// 删除题目权限
        /// </summary>
        public static bool DelUserPermission(int userID, int problemid)
        {
            // Deleting the row drops this user's favorite mark, points and description for the
            // problem together; ProblemComments rows written by SetDescription are left alone.
            string sql = "delete from UserProblem where UserID = @userID and ProblemID = @problemID";
            IDBHelper helper = DBUtil.GetInstance();


            DbParameter[] parameters = new DbParameter[] { 
                helper.MakeInParam("userID",userID),
                helper.MakeInParam("problemID",problemid) };
            if (helper.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
