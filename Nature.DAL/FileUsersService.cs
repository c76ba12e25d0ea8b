/*
 * Manages the FileUsers rows that grant files to users and builds the user lists for permission
 * screens. The writes use named parameters and report whether any row changed. The paged lists use
 * one scheme: select top limit rows ordered by user ID, and exclude the first start IDs found by a
 * nested top start subquery under the same filters. A separate count query with the same joins and
 * filters fills the out parameter. GetUnAuthorizedFileUsers and GetUnAuthorizedFileUsersList take
 * their join and where text from USERService.GetSQLSearchUserWhere. For a nonzero fileID they drop
 * users granted that file directly or through a group, and a row with FileID -1 drops a user for
 * any file.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Nature.Model;
using Nature.DAL.Util;
using System.Data.SqlClient;
using System.Data.Common;
using Nature.Common;

namespace Nature.DAL
{
    /// <summary>
    /// Holds static methods only and keeps no state between calls.
    /// </summary>
    public class FileUsersService
    {
        /// <summary>
        /// 获取授权用户列表
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="fileIDs"></param>
        /// <param name="searchParams"></param>
        /// <param name="type"></param>
        /// <param name="userIDs"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        [Obsolete]
        public static List<USERINFO> GetFileAccreditUser(int start, int limit, List<int> fileIDs, Dictionary<string, string> searchParams, string type, List<int> userIDs, out int count)
        {
            // sqlWhere collects conditions on UserInfo columns, sqlDetailsWhere collects
            // conditions on userDetails values, and joinSql holds one inner join per detail field.
            // All three are spliced into the page, skip and count queries below. fieldIdList
            // records which detail fields already have a join.
            string sqlWhere = string.Empty;
            string sqlDetailsWhere = string.Empty;
            string joinSql = string.Empty;
            List<int> fieldIdList = new List<int>();
            foreach (KeyValuePair<string, string> kv in searchParams)
            {
                // Single quotes are doubled so the value can sit inside a quoted SQL literal, and
                // a null value becomes an empty string.
                string value = (kv.Value ?? string.Empty).Replace("'", "''");
                // userName, trueName and userCode filter by exact equality on name, chinesename
                // and usercode. Keys that match no branch are ignored.
                if (kv.Key == "userName")
                {
                    sqlWhere += " and u.name='" + value + "' ";
                }
                else if (kv.Key == "trueName")
                {
                    sqlWhere += " and u.chinesename='" + value + "' ";
                }
                else if (kv.Key == "userCode")
                {
                    sqlWhere += " and u.usercode='" + value + "' ";
                }
                else if (kv.Key == "userGroupID")
                {
                    int userGroupID = 0;
                    // A userGroupID that does not parse as an integer adds no filter instead of
                    // throwing. A parsed value reaches the text only as an int.
                    if (Int32.TryParse(kv.Value, out userGroupID))
                    {
                        sqlWhere += " and u.userid in (select userid from groupuser where groupid in(" + userGroupID + ")) ";
                    }
                }
                // 学员信息
                else if (kv.Key.Length >= "field_".Length && kv.Key.Substring(0, "field_".Length).Equals("field_"))
                {
                    int fieldId = Convert.ToInt32(kv.Key.Substring("field_".Length));
                    fieldIdList.Add(fieldId);
                    joinSql += " inner join userDetails ud" + fieldId + " on u.userid=ud" + fieldId + ".userid and ud" + fieldId + ".FieldID=" + fieldId + " ";
                    sqlDetailsWhere =sqlDetailsWhere +" and ud" + fieldId + ".value='" + value + "' ";
                }
                else if (kv.Key.Length >= "beginfield_".Length && kv.Key.Substring(0, "beginfield_".Length).Equals("beginfield_"))
                {
                    int fieldId = Convert.ToInt32(kv.Key.Substring("beginfield_".Length));
                    if (!fieldIdList.Contains(fieldId))
                    {
                        fieldIdList.Add(fieldId);
                        joinSql += " inner join userDetails ud" + fieldId + " on u.userid=ud" + fieldId + ".userid and ud" + fieldId + ".FieldID=" + fieldId + " ";
                    }
                    sqlDetailsWhere = sqlDetailsWhere + " and ud" + fieldId + ".value>='" + value + "' ";
                }
                else if (kv.Key.Length >= "endfield_".Length && kv.Key.Substring(0, "endfield_".Length).Equals("endfield_"))
                {
                    int fieldId = Convert.ToInt32(kv.Key.Substring("endfield_".Length));
                    if (!fieldIdList.Contains(fieldId))
                    {
                        fieldIdList.Add(fieldId);
                        joinSql += " inner join userDetails ud" + fieldId + " on u.userid=ud" + fieldId + ".userid and ud" + fieldId + ".FieldID=" + fieldId + " ";
                    }
                    sqlDetailsWhere = sqlDetailsWhere + " and ud" + fieldId + ".value<='" + value + "' ";
                }
            }
            string userSql = string.Empty;
            string userIDsSql = string.Empty;
            string countSql = string.Empty;
            // type selects the mode. getPermissionsUserList lists users who already hold every
            // file in fileIDs. Any other value lists users who are not in userIDs and who have no
            // FileUsers row for FileID -1. In that mode fileIDs is not read.
            if (type == "getPermissionsUserList")
            {
                string sqlFileWhere = string.Empty;
                // Each file adds its own IN subquery, and the subqueries are joined with "and", so
                // a user needs a FileUsers row for every listed file. For [3,7] the clause is
                // "u.UserID in (… FileID in (3)) and u.UserID in (… FileID in (7))".
                for (int i = 0; i < fileIDs.Count; i++)
                {
                    if (i < 1)
                    {
                        sqlFileWhere += " u.UserID in (select UserID from FileUsers where FileID in (" + fileIDs[i] + ") ) ";
                        continue;
                    }
                    sqlFileWhere += " and u.UserID in (select UserID from FileUsers where FileID in (" + fileIDs[i] + ") ) ";
                }

                // Takes the next limit users, and the clause added after the search conditions
                // drops the first start user IDs in user-ID order under the same filters. For
                // start 20 and limit 10 this yields the 21st to 30th matching users. With start 0
                // the subquery is top 0, returns nothing, and skips nothing.
                userSql = "select top " + limit + " u.userid,u.[name],u.usercode,u.chinesename from UserInfo u " + joinSql + " where "+sqlFileWhere+" ";
               
                /**
                 * 加上查询的条件
                 */
                userSql +=sqlWhere;

                //获取排除已存在列表的用户ID
                userSql += "and u.userid not in (select top " + start + " u.userid from UserInfo u " + joinSql + " where " + sqlFileWhere + " " + sqlWhere + sqlDetailsWhere + " order by u.userid )";

                /**
                 * 检索字段过滤
                 */
                userSql += sqlDetailsWhere;
                // The outer order matches the subquery's order by u.userid, so the skipped IDs are
                // exactly the ones that precede the page.
                userSql += " order by u.userid";

                // The count uses the same joins and filters but no paging, so count is the total
                // number of matches and not the page size.
                countSql = "select count(*) number from UserInfo u " + joinSql + " where " + sqlFileWhere + " ";
                countSql += sqlWhere;
                countSql += sqlDetailsWhere;
            }
            else
            {
                // Removes users that have a FileUsers row for FileID -1, as well as the IDs in
                // userIDs, whose text from Nature.Common.Util.Join forms the IN list. The search
                // conditions are appended after this base clause.
                userSql = "select top " + limit + " u.userid,u.[name],u.usercode,u.chinesename from UserInfo u " + joinSql + " where u.UserID  not in (select UserID from FileUsers where FileID =-1) and u.UserID  not in (" + Nature.Common.Util.Join(userIDs) + ") ";
                /**
                 * 加上查询的条件
                 */
                userSql = userSql + sqlWhere + sqlDetailsWhere;


                // The skip subquery repeats every exclusion and filter of the outer query, so the
                // rows it skips are the ones the outer query would otherwise return first.
                userIDsSql = " and u.userid not in (select top " + start + " u.userid from UserInfo u " + joinSql + " where u.UserID not in (select UserID from FileUsers where FileID =-1) and u.UserID  not in (" + Nature.Common.Util.Join(userIDs) + ")" + sqlWhere + sqlDetailsWhere;
                userIDsSql += " order by u.userid )";
                userSql = userSql+ userIDsSql + " order by u.userid";

                countSql = "select count(*) number from UserInfo u " + joinSql + " where u.UserID not in (select UserID from FileUsers where  FileID =-1) and u.UserID  not in (" + Nature.Common.Util.Join(userIDs) + ") ";
                countSql += sqlWhere;
                countSql += sqlDetailsWhere;
            }

            //查询部分数据
            List<USERINFO> userInfoList = new List<USERINFO>();
            IDBHelper dBHelper = DBUtil.GetInstance();
            DataTable dtUser = new DataTable();
            // Two round trips run here: the page is filled first, and then the count is read.
            dBHelper.Fill(dtUser, userSql);
            //查询所有的列表
            count = Convert.ToInt32(dBHelper.ExecuteScalar(countSql));
            foreach (DataRow dr in dtUser.Rows)
            {
                USERINFO userinfo = new USERINFO();
                // The ID and login name are read by column position and the other two fields by
                // column name, which matches the order of the select list above.
                userinfo.UserID = Convert.ToInt32(dr[0]);
                userinfo.Name = dr[1].ToString();
                userinfo.UserCode = dr["usercode"].ToString();
                userinfo.ChineseName = dr["chinesename"].ToString();
                userInfoList.Add(userinfo);
            }
            return userInfoList;
        }






        /// <summary>
        /// 添加文件用户
        /// </summary>
        /// <param name="userID">用户id</param>
        /// <param name="fileID">文件id</param>
        /// <param name="categoryID">权限类型 0 授权文件,1 授权目录 </param>
        /// <returns></returns>
        public static bool AddFileUser(int userID, int fileID,int categoryID)
        {
            // Inserts only when the user has no row for this file yet, and an existing grant keeps
            // its stored CategoryID.
            string sql = "if not exists(select * from FileUsers where userid=@UserID and fileID=@fileID) ";
            sql += " insert into FileUsers (UserID,fileID,CategoryID) values (@UserID,@fileID,@CategoryID) ";
            IDBHelper dBHelper = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[]{
                                                dBHelper.MakeInParam("UserID", userID),
                                                dBHelper.MakeInParam("fileID", fileID),
                                                dBHelper.MakeInParam("CategoryID", categoryID)
            };
            // The other methods here test for a count above zero, but Convert.ToBoolean returns
            // true for any non-zero count.
            return Convert.ToBoolean(dBHelper.ExecuteNonQuery(sql, dbParameters));
        }
        /// <summary>
        /// 根据文件ID和用户ID删除文件用户
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public static bool DelFileUser(int userID, int fileID)
        {
            // Removes one user's grant on one file, and it returns false when no such grant
            // existed.
            string sql = "delete from FileUsers where UserID = @userID and fileID = @fileID";
            IDBHelper dBHelper = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[]{
                                            dBHelper.MakeInParam("userID", userID),
                                            dBHelper.MakeInParam("fileID",fileID)
            };
            if (dBHelper.ExecuteNonQuery(sql, dbParameters) > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 根据文件ID删除文件用户
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public static bool DelFileUser(int fileID) 
        {
            // Removes every user grant on the file. A file without grants returns false.
            string sql = "delete from FileUsers where fileID = @fileID";
            IDBHelper dBHelper = DBUtil.GetInstance();
            if (dBHelper.ExecuteNonQuery(sql, dBHelper.MakeInParam("fileID",fileID)) > 0) 
                return true;
            else
                return false;
        }
        /// <summary>
        /// 根据目录ID删除文件用户
        /// </summary>
        /// <param name="categoryID"></param>
        /// <returns></returns>
        public static bool DelFileUserByCategoyID(int categoryID) 
        {
            // Removes the user links of every file filed in the directory categoryID
            // (ResourcesRecord.CategoryID). FileUsers.CategoryID is the permission type, not a
            // directory.
            string sql = "delete from FileUsers where FileID in (select FileID from ResourcesRecord where CategoryID = @CategoryID)";
            IDBHelper dBHelper = DBUtil.GetInstance();
            if (dBHelper.ExecuteNonQuery(sql, dBHelper.MakeInParam("CategoryID", categoryID)) > 0)
                return true;
            else
                return false;
        }




        /// <summary>
        /// 根据条件查询未授权用户列表
        /// </summary>
        /// <returns></returns>
        public static List<int> GetUnAuthorizedFileUsersList(Dictionary<string, string> searchParams)
        {
            // Passes fileID 0, which skips the FileUsers and FileGroups exclusions, so the result
            // is every user who matches searchParams.
            return GetUnAuthorizedFileUsersList(0, searchParams);
        }

        /// <summary>
        /// 根据文件ID查询未授权用户列表
        /// </summary>
        /// <param name="fileID">文件ID</param>
        /// <param name="searchParams">查询条件</param>
        /// <returns></returns>
        public static List<int> GetUnAuthorizedFileUsersList(int fileID, Dictionary<string, string> searchParams)
        {
            // 增加排序
            string sql = "select  u.UserID from Userinfo u  ";
            string sqlJoin = string.Empty;
            // GetSQLSearchUserWhere returns the where text and also supplies a join string through
            // its out parameter. Both are spliced after the base select.
            string sqlWhere = USERService.GetSQLSearchUserWhere(searchParams, out sqlJoin);
            // For a nonzero file, a user is left out when granted the file directly in FileUsers
            // or through a group in FileGroups. A row with FileID -1 in either table leaves the
            // user out for every file.
            if (fileID != 0)
            {
                sqlWhere += " and not exists(select userid from FileUsers where (fileID=@fileID or fileID=-1) and userid=u.userid)\n";
                sqlWhere += " and not exists(select userid from GroupUser gu inner join FileGroups cg on gu.groupid=cg.groupid and (fileID=@fileID or fileID=-1) and gu.userid=u.userid)\n";
            }
            // where 1=1 lets every appended condition, including those from GetSQLSearchUserWhere,
            // start with "and".
            sql += sqlJoin + " where 1=1 " + sqlWhere;
            sql += "\n order by u.userid";

            IDBHelper db = DBUtil.GetInstance();
            List<int> userIDs = new List<int>();
            DataTable dt = new DataTable();
            // The @fileID parameter is passed only when the text refers to it, which is when
            // fileID is not 0.
            if (fileID != 0)
            {
                db.Fill(dt, sql, db.MakeInParam("fileID", fileID));
            }
            else
            {
                db.Fill(dt, sql);
            }
            foreach (DataRow dr in dt.Rows)
            {
                userIDs.Add(Convert.ToInt32(dr["UserID"]));
            }
            return userIDs;
        }




        /// <summary>
        /// 根据查询条件查询未授权用户列表
        /// </summary>
        /// <returns></returns>
        public static List<USERINFO> GetUnAuthorizedFileUsers(Dictionary<string, string> searchParams, int start, int limit, out int count)
        {
            // Passes fileID 0, so the page and the count are filtered by searchParams alone.
            return GetUnAuthorizedFileUsers(0, searchParams, start, limit, out count);
        }

        /// <summary>
        /// 根据文件ID查询未授权用户列表
        /// </summary>
        /// <param name="fileID">文件ID</param>
        /// <param name="searchParams">查询条件</param>
        /// <returns></returns>
        public static List<USERINFO> GetUnAuthorizedFileUsers(int fileID, Dictionary<string, string> searchParams, int start, int limit, out int count)
        {
            // One join/where pair feeds three statements: the count, the page, and the nested list
            // of IDs to skip. All three therefore filter identically.
            string sqlCount = "select count(1) from Userinfo u ";
            string sql = "select  top " + limit + " u.UserID,u.Name,u.UserCode,u.ChineseName from Userinfo u  ";

            string sqlJoin = string.Empty;
            string sqlWhere = USERService.GetSQLSearchUserWhere(searchParams, out sqlJoin);
            if (fileID != 0)
            {
                sqlWhere += " and not exists(select userid from FileUsers where (fileID=@fileID or fileID=-1) and userid=u.userid)\n";
                sqlWhere += " and not exists(select userid from GroupUser gu inner join filegroups cg on gu.groupid=cg.groupid and (fileID=@fileID or fileID=-1) and gu.userid=u.userid)\n";
            }
            sql += sqlJoin + " where 1=1 " + sqlWhere;
            // Skips the first start user IDs in user-ID order under the same filter. For start 40
            // and limit 20 the page holds the 41st to 60th users. A start of 0 makes the subquery
            // top 0, which excludes nothing.
            sql += "\n and u.userid not in (select top " + start + " u.userid from userinfo u " + sqlJoin + " where 1=1 " + sqlWhere + " order by u.userid)";
            sql += "\n order by u.userid";


            sqlCount += sqlJoin + " where 1=1 " + sqlWhere;

            IDBHelper db = DBUtil.GetInstance();
            object countResult = 0;
            // The count and the page each need their own @fileID parameter, because they run as
            // separate commands.
            if (fileID != 0)
            {
                countResult = db.ExecuteScalar(sqlCount, db.MakeInParam("fileID", fileID));
            }
            else
            {
                countResult = db.ExecuteScalar(sqlCount);
            }
            count = Convert.ToInt32(countResult);

            List<USERINFO> users = new List<USERINFO>();
            DataTable dt = new DataTable();
            if (fileID != 0)
            {
                db.Fill(dt, sql, db.MakeInParam("fileID", fileID));
            }
            else
            {
                db.Fill(dt, sql);
            }
            // Rows with no matches give an empty list while count still reflects the filter, so a
            // start beyond the total returns an empty page with a non-zero count.
            foreach (DataRow dr in dt.Rows)
            {
                USERINFO ui = new USERINFO();
                ui.UserID = Convert.ToInt32(dr["UserID"]);
                ui.Name = dr["Name"].ToString();
                ui.UserCode = dr["usercode"].ToString();
                ui.ChineseName = dr["chinesename"].ToString();
                users.Add(ui);
            }
            return users;
        }

    }
}
