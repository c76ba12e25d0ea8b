/*
 * Manages custom user profile fields. UserDetailFields defines each field (name, type, enum
 * options, sort, visibility, required flag, branch group), and UserDetails stores values per user
 * and field, joined on FieldID. Readers map rows into UserDetailFields models, dictionaries or raw
 * DataTables. Writers upsert a single value, replace a user's whole set inside a transaction, or
 * edit field definitions. The name-based SaveUserDetail calls AddUserDetailFields to create a
 * field the first time a name is seen, and the lookups by name take the first matching row. Each
 * method gets its own helper from DBUtil.GetInstance() and keeps no state.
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
    public class UserDetailsService
    {
        public static List<UserDetailFields> GetUserDetailFieldsByBranchGroupID(int BranchGroupID)
        {

            string sql = "";
            //开放所有方向就不在此处增加分组条件，后面会变成全部用户可查看全部内容。
            if (BranchGroupID == 0)
            {
                sql = "select FieldID,[Name],[Type],[Enums],[Sort],[Enabled],[Visible],IsRequired from UserDetailFields Order by Sort,FieldID";
            }
            else
            {
                // The group ID is an int placed into the WHERE text. Fields with no group (null or
                // 0) stay visible to every group; for example, 5 returns fields whose
                // BranchGroupID is null, 0 or 5, ordered by Sort then FieldID.
                sql = "select FieldID,[Name],[Type],[Enums],[Sort],[Enabled],[Visible],IsRequired from UserDetailFields where ( isnull(BranchGroupID,0)=0 or BranchGroupID=" + BranchGroupID + ")  Order by Sort,FieldID";
            }
            IDBHelper helper = DBUtil.GetInstance();

            List<UserDetailFields> list = new List<UserDetailFields>();

            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow theRow in dt.Rows)
            {
                UserDetailFields model = new UserDetailFields();
                model.FieldID = Convert.ToInt32(theRow["FieldID"]);
                model.Name = theRow["Name"].ToString();
                model.Type = Convert.ToInt32(theRow["Type"]);
                // Enums and Sort get fallbacks ("" and 0) through DBUtil.DB2Value. Type, Visible
                // and IsRequired are converted directly, so a DBNull in any of them makes Convert
                // throw.
                model.Enums = DBUtil.DB2Value(theRow["Enums"], "").ToString();

                model.Sort = Convert.ToInt32(DBUtil.DB2Value(theRow["Sort"], 0));
                model.Visible = Convert.ToInt32(theRow["Visible"]);
                model.IsRequired = Convert.ToInt32(theRow["IsRequired"]);
                list.Add(model);
            }
            return list;
        }

        public static List<UserDetailFields> GetAllUserDetailFields()
        {
            // Unlike the grouped query, this one has no branch filter and does not select
            // IsRequired, so the returned models leave IsRequired at its default.
            string sql = "select FieldID,[Name],[Type],[Enums],[Sort],[Enabled],[Visible] from UserDetailFields  Order by Sort,FieldID";
            IDBHelper helper = DBUtil.GetInstance();

            List<UserDetailFields> list = new List<UserDetailFields>();

            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow theRow in dt.Rows)
            {
                UserDetailFields model = new UserDetailFields();
                model.FieldID = Convert.ToInt32(theRow["FieldID"]);
                model.Name = theRow["Name"].ToString();
                model.Type = Convert.ToInt32(theRow["Type"]);
                model.Enums = DBUtil.DB2Value(theRow["Enums"], "").ToString();

                model.Sort = Convert.ToInt32(DBUtil.DB2Value(theRow["Sort"], 0));
                model.Visible = Convert.ToInt32(theRow["Visible"]);
                list.Add(model);
            }
            return list;
        }
        /// <summary>
        /// 获得dbo.UserDetails表中用户编号
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetUSERDETAILSUserID(string Name, string value)
        {
            // Finds a user by the value stored under the field with this Name. With no ORDER BY,
            // when several users hold that value the first row the reader returns decides.
            string sql = "select userID from userdetailfields udf inner join userdetails ud on udf.fieldid=ud.fieldid where Name=@Name and Value=@Value";
            // Stays 0 when no user matches, and both branches below return it.
            int userID = 0;

            IDBHelper helper = DBUtil.GetInstance();


            DbParameter[] parameters = new DbParameter[] {
            helper.MakeInParam("Name", Name),
                 helper.MakeInParam("Value", value)
            };

            using (IDataReader reader = helper.ExecuteReader(sql, parameters))
            {
                if (reader.Read())
                {
                    userID = Convert.ToInt32(reader["userID"]);
                    reader.Close();
                    reader.Dispose();
                    return userID;
                }
                else
                {
                    reader.Close();
                    reader.Dispose();
                    return userID;
                }
            }
        }
        /// <summary>
        /// 用户明细表的单个明细的值
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static string GetUSERDETAILSValue(int userID, string fieldName)
        {
            // Returns one user's stored value for the named field, or "" when there is no such
            // row; Convert.ToString also turns a DBNull Value into "".
            string sql = "select Value from userdetailfields udf inner join userdetails ud on udf.fieldid=ud.fieldid where ud.userid=@userid and Name=@Name ";
            string value = "";

            IDBHelper helper = DBUtil.GetInstance();


            DbParameter[] parameters = new DbParameter[] {
            helper.MakeInParam("Name", fieldName),
                 helper.MakeInParam("userid", userID)
            };

            using (IDataReader reader = helper.ExecuteReader(sql, parameters))
            {
                if (reader.Read())
                {
                    value = Convert.ToString(reader["Value"]);
                    reader.Close();
                    reader.Dispose();
                    return value;
                }
                else
                {
                    reader.Close();
                    reader.Dispose();
                    return value;
                }
            }
        }
        /// <summary>
        /// 获得某字段所有取值
        /// </summary>
        /// <param name="fieldID">字段ID</param>
        /// <returns></returns>
        public static List<string> GetFieldEnumValues(int fieldID)
        {
            // DISTINCT drops repeats, and value!='' also drops NULL values because a comparison
            // with NULL is never true. For example, stored "A", "B", "A", "" and NULL give ["A",
            // "B"].
            string sql = "select distinct Value from USERDETAILS where FieldID=@fieldID and value!=''";

            DataTable valueTable = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();

            helper.Fill(valueTable, sql, helper.MakeInParam("fieldID", fieldID));
            List<string> enums = new List<string>();
            foreach (DataRow theRow in valueTable.Rows)
            {
                enums.Add(theRow[0].ToString());
            }
            return enums;
        }
        /// <summary>
        /// 获得用户所有的明细记录
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static DataTable GetUserDetail(int userID)
        {
            // select * over the join returns every column of both tables, including FieldID from
            // each side, and leaves column handling to the caller.
            string sql = "select * from userdetailfields udf inner join userdetails ud on udf.fieldid=ud.fieldid where ud.userid=@userid ";

            IDBHelper helper = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("userid", userID));

            return dt;
        }
        /// <summary>
        /// 修改用户明细字段
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="fieldValues"></param>
        /// <returns></returns>
        [Obsolete]
        public static bool ModifyUserDetailFields(int userID, Dictionary<int, string> fieldValues)
        {
            string sql = string.Empty;
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> parameters = new List<DbParameter> { helper.MakeInParam("userid", userID) };
            // Each entry adds one UPDATE to a single batch with its own numbered value parameter,
            // while the field ID is written into the text. For example, {3:"a", 8:"b"} gives "...
            // value=@value1 ... fieldID=3" then "... value=@value2 ... fieldID=8", sharing
            // @userid.
            int index = 0;
            foreach (KeyValuePair<int, string> item in fieldValues)
            {
                int key = item.Key;
                string value = item.Value;
                index++;
                sql += " update userdetails set value=@value" + index + " where userid=@userid and fieldID=" + key + " ";
                // A null value is stored as "" rather than as NULL.
                parameters.Add(helper.MakeInParam("value" + index, value ?? ""));
            }
            // Only existing rows are updated, so a field with no stored value for this user stays
            // without one; true only means the helper reported at least one affected row.
            if (helper.ExecuteNonQuery(sql, parameters.ToArray()) > 0)
            {
                return true;
            }
            return false;
        }
        #region 用户明细字段信息
        /// <summary>
        /// 明细字段信息
        /// </summary>
        /// <param name="fieldID"></param>
        /// <returns></returns>
        public static UserDetailFields GetUserDetailFields(int fieldID)
        {
            // Reads one definition by ID, or returns null when absent. Visible and IsRequired are
            // not selected, so those model properties keep their defaults. The parameter is built
            // with helper.MakeParameters rather than an array of MakeInParam.
            string sql = "select FieldID,[Name],[Type],[Enums],[Sort],[Enabled] from UserDetailFields "
                + " where FieldID=@fieldID";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader reader = helper.ExecuteReader(sql, helper.MakeParameters("fieldID", fieldID)))
            {
                if (reader.Read())
                {
                    UserDetailFields model = new UserDetailFields();
                    model.FieldID = Convert.ToInt32(reader["FieldID"]);
                    model.Name = reader["Name"].ToString();
                    model.Type = Convert.ToInt32(reader["Type"]);
                    model.Enums = DBUtil.DB2Value(reader["Enums"], "").ToString();
                    model.Sort = Convert.ToInt32(DBUtil.DB2Value(reader["Sort"], 0));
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
        /// 添加用户明细字段
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static int AddUserDetailFields(Nature.Model.UserDetailFields field)
        {
            // New fields are always created with Enabled set to 1. Enums is bound through
            // DBUtil.Null2DB and the other values as given.
            string sql = "insert into UserDetailFields "
                + " ([Name],[Type],[Enums],[Sort],[Enabled],[BranchGroupID],[CreateID]) values (@name,@type,@enums,@sort,1,@branchgroupid,@createid)";
            IDBHelper helper = DBUtil.GetInstance();

            DbParameter[] parameters = new DbParameter[]{
                helper.MakeInParam("name",field.Name),
                helper.MakeInParam("type",field.Type),
                helper.MakeInParam("enums",DBUtil.Null2DB(field.Enums)),
                helper.MakeInParam("sort",field.Sort),
                 helper.MakeInParam("branchgroupid",field.BranchGroupID),
                  helper.MakeInParam("createid",field.CreateID)
            };

            // Appending SELECT @@IDENTITY makes the same batch return the session's last identity
            // value, which ExecuteScalar's result is converted into and returned as the new
            // FieldID.
            sql += "SELECT @@IDENTITY";
            return Convert.ToInt32(helper.ExecuteScalar(sql, parameters));
        }
        /// <summary>
        /// 删除用户明细字段
        /// </summary>
        /// <param name="fieldID"></param>
        /// <returns></returns>
        public static bool DelUserDetailFields(int fieldID)
        {
            // Returns true whenever the delete does not throw, even if no field had that ID;
            // values already stored in UserDetails for the field are not deleted here.
            try
            {

                string sql = "delete from UserDetailFields where FieldID=@fieldID";
                IDBHelper helper = DBUtil.GetInstance();
                helper.ExecuteNonQuery(sql, helper.MakeInParam("fieldID", fieldID));
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LEVEL.ERROR, "UserDetailFieldsService.DelUserDetailFields", e.Message);
                return false;
            }
        }

        /// <summary>
        /// 获得用户明细字段所绑定用户所属BranchGroupID
        /// </summary>
        /// <param name="fieldID"></param>
        /// <returns></returns>
        public static int GetUserDetailFieldsBranchGroupID(int fieldID)
        {
            // Expects the field to exist, because with no matching row Rows[0] throws; a null
            // BranchGroupID becomes 0 through the DB2Value fallback.
            string sql = "select BranchGroupID from USERDETAILFIELDS where FieldID=" + fieldID;
            DataTable fieldTable = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();

            helper.Fill(fieldTable, sql);
            return Convert.ToInt32(DBUtil.DB2Value(fieldTable.Rows[0]["BranchGroupID"], 0));
        }
        /// <summary>
        /// 修改用户明细字段
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static bool ModifyUserDetailFields(Nature.Model.UserDetailFields field)
        {
            // Rewrites name, type, enums, sort, visibility and the required flag, leaving Enabled,
            // BranchGroupID and CreateID unchanged. Enums goes through DBUtil.GetNull here,
            // whereas AddUserDetailFields uses DBUtil.Null2DB.
            string sql = "update UserDetailFields set Name=@name,[Type]=@type,Enums=@enums,"
                + "[Sort]=@sort,Visible=@visible,IsRequired=@required where FieldID=@fieldID";
            IDBHelper helper = DBUtil.GetInstance();

            DbParameter[] parameters = new DbParameter[]{
                helper.MakeInParam("fieldID",field.FieldID),
                helper.MakeInParam("name",field.Name),
                helper.MakeInParam("type",field.Type),
                helper.MakeInParam("enums",DBUtil.GetNull(field.Enums)),
                helper.MakeInParam("sort",field.Sort),
                helper.MakeInParam("visible",field.Visible),
                helper.MakeInParam("required",field.IsRequired)
            };
            if (helper.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region 用户信息明细
        /// <summary>
        /// 列出并返回用户明细字段
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static Dictionary<int, string> GetUserDetails(int userID)
        {
            string sql = "select fieldID,Value from UserDetails "
                + " where userID=@userID";
            IDBHelper helper = DBUtil.GetInstance();

            Dictionary<int, string> list = new Dictionary<int, string>();

            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("userID", userID));
            foreach (DataRow theRow in dt.Rows)
            {
                // Maps FieldID to value with "" as the fallback for null; two rows for the same
                // user and field would make Dictionary.Add throw ArgumentException.
                list.Add(Convert.ToInt32(theRow["FieldID"]), DBUtil.DB2Value(theRow["Value"], "").ToString());
            }
            return list;
        }
        /// <summary>
        /// 保存用户明细字段
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public static bool SaveUserDetails(int userID, Dictionary<int, string> details)
        {
            string sql = string.Empty;
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> parameters = new List<DbParameter> { };
            int index = 0;
            // The loop builds one INSERT per entry with numbered parameters. For example, {2:"x",
            // 5:"y"} gives inserts using @fieldID1/@value1 and @fieldID2/@value2.
            foreach (KeyValuePair<int, string> item in details)
            {
                index++;
                sql += "insert into userdetails(userID,fieldID,value) values(@userID,@fieldID" + index + ",@value" + index + ")\n";
                parameters.Add(helper.MakeInParam("fieldID" + index, item.Key));
                parameters.Add(helper.MakeInParam("value" + index, DBUtil.GetNull(item.Value)));
            }
            // With an empty dictionary no SQL is built, so nothing is deleted and the method
            // returns true.
            if (!string.IsNullOrEmpty(sql))
            {
                helper.BeginTransaction();
                try
                {
                    // @userID is added once and is shared by the delete and every insert.
                    parameters.Add(helper.MakeInParam("userID", userID));
                    // The DELETE is put in front so removing the old rows and writing the new ones
                    // happen in one batch inside the transaction. Fields absent from the
                    // dictionary end up with no stored value for this user.
                    sql = "delete from UserDetails where userID=@userID\n" + sql;
                    helper.ExecuteNonQuery(sql, parameters.ToArray());
                    helper.CommitTransaction();
                    return true;
                }
                catch (Exception e)
                {
                    // Any failure rolls back the whole batch, leaving the user's previous values
                    // in place, and is logged before returning false.
                    helper.RollbackTransaction();
                    Logger.Log(Logger.LEVEL.ERROR, "UserDetailFieldsService.SaveUserDetails", e.Message);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 保存单个明细字段。因为适应特定的使用情况，明细字段可能没有存储的值，所以需要先添加一遍
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SaveUserDetail(int userID, string name, string value)
        {
            string sql = string.Empty;
            IDBHelper helper = DBUtil.GetInstance();

            //字段编号不存储于数据库，在程序中读取，会有导致重复地情况，且根据userdetaifield表中是否包含该字段可看出该字段之前是否存储过值且是否是当前的用户
            sql = "select fieldID from UserDetailFields where name =@name";
            // A missing or null result falls back to 0, which the next check treats as "no such
            // field".
            int fieldID = Convert.ToInt32(DBUtil.DB2Value(helper.ExecuteScalar(sql, helper.MakeInParam("name", name)), 0));
            if (fieldID == 0)
            {
                // The new field has only Name set, so its other columns take the model's defaults
                // plus Enabled = 1 from AddUserDetailFields; the returned identity becomes
                // fieldID.
                fieldID = AddUserDetailFields(new UserDetailFields { Name = name });
            }

            // Upserts the single value for this user and field. The value is bound as given,
            // unlike SaveUserDetails, which passes values through DBUtil.GetNull.
            sql = "if exists(select 1 from userDetails where fieldID=@fieldID and UserID=@userID)\n";
            sql += "     update UserDetails set value=@value where fieldID=@fieldID and UserID=@userID\n";
            sql += "else\n";
            sql += "    insert into userdetails(userID,fieldID,value) values(@userID,@fieldID,@value)";

            DbParameter[] parameters = new DbParameter[]{
                helper.MakeInParam("fieldID",fieldID),
                helper.MakeInParam("userID",userID),
                helper.MakeInParam("value",value)
            };
            helper.ExecuteNonQuery(sql, parameters);
            // Always returns true; a failing statement surfaces as an exception rather than as
            // false.
            return true;
        }
        /// <summary>
        /// 保存指定用户的明细字段值
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="fieldID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SaveUserDetail(int userID, int fieldID, string value)
        {
            string sql = string.Empty;
            IDBHelper helper = DBUtil.GetInstance();
            // Same upsert as the name-based overload, but for a field whose ID is already known,
            // so no lookup or field creation takes place; it returns true unless the statement
            // throws.
            sql = "if exists(select 1 from userDetails where fieldID=@fieldID and UserID=@userID)\n";
            sql += "     update UserDetails set value=@value where fieldID=@fieldID and UserID=@userID\n";
            sql += "else\n";
            sql += "    insert into userdetails(userID,fieldID,value) values(@userID,@fieldID,@value)";
            DbParameter[] parameters = new DbParameter[]{
                helper.MakeInParam("fieldID",fieldID),
                helper.MakeInParam("userID",userID),
                helper.MakeInParam("value",value)
            };
            helper.ExecuteNonQuery(sql, parameters);
            return true;
        }
        #endregion
    }
}
