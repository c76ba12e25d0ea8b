/*
 * Reads and writes USERINFO rows and the related group, role, detail-field, course and
 * device-binding tables through the IDBHelper from DBUtil.GetInstance, and returns either mapped
 * USERINFO objects or DataTables. UserCode, Mobile and Mail go through EncryptUser when written
 * and DecryptUser when read; both check the static flag that Initialize sets, so Initialize must
 * run before any read or write that should use the encoded form. Passwords are stored as the
 * lowercase hex MD5 of "name:password", where name has any "branch|" prefix removed by
 * RemoveBranchCodePrefix. The search and paging methods share GetSQLSearchUserWhere, which turns a
 * key/value dictionary into join and WHERE fragments, and they page with TOP limit plus NOT IN
 * (TOP start) over the same filtered, UserID-ordered set. The lookups by ID list load the IDs into
 * a #UserIDs temp table inside one transaction and run only on the System.Data.SqlClient provider.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;   
using Nature.DAL.Util;
using System.Data;
using System.Data.Common;
using Nature.Model;
using System.Text;

using System.Data.SqlClient;
using Nature.Common;

namespace Nature.DAL {
	public class USERService
	{
		/// <summary>
		/// 用户缓存信息
		/// </summary>
		private static string COLUMNS_SIMPLE = "";
		/// <summary>
		/// 仅用来获取详细信息的SQL字段列表,不建议使用
		/// 该方法添加一个要素  UserCode, Mobile,Mail,OPENID,BranchGroupID,CreateID,Created,LastUpdated,LastContacted,Locked,PhotoType
		/// </summary>
		private static string COLUMNS_Usual = "UserID,Name,ChineseName,UserCode,Password,MOBILE,MAIL,OPENID,BranchGroupID,CreateID,Created,LastUpdated,LastContacted,Locked,PhotoType ";
		/// <summary>
		/// 添加字段 usercode,mobile,mail,OPENID,IDCard,branchgroupId,photo下载
		/// </summary>
		private static string COLUMNS_ALL = "UserID,Name,ChineseName,Password,DefaultSubjectID,COURSEID, LastUpdated,Created,CreateID,UserCode,Locked,LoginPosition,LastContacted,IDCard,Mobile,Mail,QQ,WEIXIN,OPENID,BranchGroupID,PhotoType";
		/// <summary>
		/// 用户信息是否加密配置
		/// </summary>
		private static bool isEncryptedUser = false;
        /// <summary>
        /// 初始化用户信息加密配置
        /// </summary>
        /// <param name="isEncrypted"></param>
        public static void Initialize(bool isEncrypted) {
            // Only sets the flag. Call it once at startup before user data is touched, because
            // stored values are compared against parameters encoded under whatever setting is
            // current at the time of the call.
            isEncryptedUser = isEncrypted;
        }

        /// <summary>
        /// 加密用户信息
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string EncryptUser(string value) {
            // With the flag off the value comes back unchanged, so lookups such as CheckUserCode
            // and GetUserByUserCode compare the raw text. With it on they compare
            // Nature.Common.Util.Encrypt output, which is why every search on these columns
            // encrypts the search text before matching.
            if (isEncryptedUser) {
                return Nature.Common.Util.Encrypt(value);
            }
            return value;
        }
        /// <summary>
        /// 加上机构前缀
        /// </summary>
        /// <param name="branchPrefix"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string AddBranchCodePrefix(string branchPrefix, string name) {
            // Joins prefix and name with '|': ("B01", "alice") gives "B01|alice". A null or empty
            // prefix returns name unchanged. RemoveBranchCodePrefix is the inverse, and the
            // password paths use it before hashing.
            if(!string.IsNullOrEmpty(branchPrefix)) {
                return branchPrefix + "|" + name;
            }

            return name;
        }

        /// <summary>
        /// 去除机构前缀
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string RemoveBranchCodePrefix(string name) {
            // Splits on every '|' and keeps only the second piece: "B01|alice" gives "alice", a
            // name without '|' comes back whole, and "a|b|c" gives "b". A null name makes Split
            // throw. The result is the text the password hash is built on, so every login and
            // password-change path must strip the name the same way.
            string[] split = name.Split('|');
            if(split.Length> 1) { 
                return split[1];
            }

            return name;
        }

        /// <summary>
        /// 解密用户信息
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DecryptUser(string value) { 
            // Mirror of EncryptUser, applied to UserCode, Mobile and Mail as rows are read. With
            // the flag off it returns its input unchanged.
            if(isEncryptedUser) { 
                return Nature.Common.Util.Decrypt(value);
            }
            return value;
        }
        /// <summary>
        /// Loads every USERINFO row into objects with only the core fields filled: no mail, mobile,
        /// login position or branch. LastUpdated is converted without a fallback, so each row needs
        /// a value there.
        /// </summary>
        public static List<USERINFO> GetAllUsers()
        {
            string sqlStr = "select " + COLUMNS_ALL + " from USERINFO";
            List<USERINFO> users = new List<USERINFO>();
            IDBHelper db = DBUtil.GetInstance();
            DataTable tblUser = new DataTable();
            db.Fill(tblUser, sqlStr);
            foreach (DataRow dr in tblUser.Rows)
            {

                USERINFO u = new USERINFO();
                u.UserID = Convert.ToInt32(dr["UserID"]);
                u.Name = dr["Name"].ToString();
                u.ChineseName = DBUtil.DB2Value(dr["ChineseName"], "").ToString();
                u.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(dr["DefaultSubjectID"], 0));
                u.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(dr["COURSEID"], 0));
                u.Lastupdated = Convert.ToDateTime(dr["LastUpdated"]);
                u.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"],0));
                u.UserCode= DecryptUser(dr["UserCode"].ToString());
                u.Locked = Convert.ToBoolean(DBUtil.DB2Value(dr["Locked"], false));
                users.Add(u);
            }
            return users;
        }
        /// <summary>
        /// Returns the raw COLUMNS_Usual table, including the stored password hash, with the
        /// usercode column decrypted in place. The name column is read and written back unchanged.
        /// </summary>
        public static DataTable GetUserTable()
        {
            string sqlStr = "select " + COLUMNS_Usual + " from USERINFO";
            IDBHelper db = DBUtil.GetInstance();
            DataTable tblUser = new DataTable();
            db.Fill(tblUser, sqlStr);
            foreach (DataRow dr in tblUser.Rows)
            {
                string dName = dr["name"].ToString();
                string dUserCode = dr["usercode"].ToString();
                dr["name"] = dName;
                dr["usercode"] = DecryptUser(dUserCode);
            }
            return tblUser;
        }
        /// <summary>
        /// Joins the user to test arrangements through teststudent and keeps the arrangements whose
        /// paper is paperID. The result has one row for each arrangement of that paper that lists
        /// the user, or is empty. usercode is decrypted in each row.
        /// </summary>
        public static DataTable GetUserInfoByPIDandUserID(int userID, int paperID)
        {
            StringBuilder sqlBld = new StringBuilder();
            sqlBld.Append("select u.userid,u.name,u.chinesename,u.usercode,ta.testarrangeid,ta.paperid,ta.testarrangename from userinfo u ");
            sqlBld.Append(" inner join teststudent ts on u.userid=ts.studentuserid ");
            sqlBld.Append(" inner join testarrange ta on ta.testarrangeid=ts.testarrangeid ");
            sqlBld.Append(" where u.userid=@userid and ta.paperid=@paperid");
            string sqlStr = sqlBld.ToString();
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] {                                                    
                    db.MakeInParam("userid", userID),
                    db.MakeInParam("paperid", paperID)
            };
            DataTable tb = new DataTable();
            db.Fill(tb, sqlStr, param);
            foreach (DataRow dr in tb.Rows)
            {
                string dName = dr["name"].ToString();
                string dUserCode = dr["usercode"].ToString();
                dr["name"] = dName;
                dr["usercode"] = DecryptUser(dUserCode);
            }
            return tb;
        }
        /// <summary>
        /// Overload with no branch filter: a branchGroupID of 0 searches every branch.
        /// </summary>
        public static bool CheckUserCode(string userCode, string userID) {
            return CheckUserCode(userCode, userID, 0);
        }
        /// <summary>
        /// Returns true when a user other than userID already holds userCode, so callers read true
        /// as "taken". The code is encrypted first because the column stores the encoded form.
        /// </summary>
        public static bool CheckUserCode(string userCode, string userID, int branchGroupID)
        {
            string sqlStr = "select * from USERINFO where userCode = @userCode";
            // branchGroupID is an int, so appending it to the SQL adds only digits. Values of 0 or
            // less skip the branch filter.
            if(branchGroupID>0) { 
                sqlStr = sqlStr +" and branchGroupID="+ branchGroupID;
            }
            IDBHelper db = DBUtil.GetInstance();
            DataTable tb = new DataTable();
            // An empty userID is the new-user case and checks the whole table. Otherwise the
            // user's own row is excluded, so saving an unchanged code is not reported as a clash.
            // userID must then parse as an int or Convert.ToInt32 throws.
            if (string.IsNullOrEmpty(userID))
            {
                db.Fill(tb, sqlStr, db.MakeParameters("userCode", EncryptUser(userCode)));
            }
            else
            {
                sqlStr += " and USERID <>@userID";
                db.Fill(tb, sqlStr,
                    db.MakeInParam("userCode", EncryptUser(userCode)),
                    db.MakeInParam("userID", Convert.ToInt32(userID))

                );
            }
            if (tb.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
		/// <summary>
		/// 获取单个用户详细信息
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static USERINFO GetUser(int id) {
			// Maps the first row for the ID with every COLUMNS_ALL field, or returns null when no
			// row matches. ModifyPwd and CheckPwd rely on this to find the name the password hash
			// is built from.
			string selectStr = "select " + COLUMNS_ALL+ " ,Password from USERINFO where USERID=@userid";
			IDBHelper db = DBUtil.GetInstance();
			using(IDataReader iReader = db.ExecuteReader(selectStr, db.MakeParameters("userid", id))) {
				if(iReader.Read()) {
					USERINFO u = new USERINFO();
					u.UserID = Convert.ToInt32(iReader["UserID"]);
					u.Name = iReader["Name"].ToString();
					u.ChineseName = DBUtil.DB2Value(iReader["ChineseName"], "").ToString();
					u.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(iReader["DefaultSubjectID"], 0));
					u.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(iReader["COURSEID"], 0));
					u.Lastupdated = Convert.ToDateTime(iReader["LastUpdated"]);
					u.CreateID = Convert.ToInt32(DBUtil.DB2Value(iReader["CreateID"], 0));
					u.UserCode = DecryptUser(iReader["UserCode"].ToString());
					u.Locked= Convert.ToBoolean(DBUtil.DB2Value(iReader["Locked"], false));
					u.LoginPosition= DBUtil.DB2Value(iReader["LoginPosition"], "").ToString();
					u.LastContacted= DBUtil.DBDateTime2Null(iReader["LastContacted"]);
					u.Mail = DecryptUser(DBUtil.DB2Value(iReader["Mail"], "").ToString());
					u.Mobile = DecryptUser(DBUtil.DB2Value(iReader["Mobile"], "").ToString());
					u.QQ= DBUtil.DB2Value(iReader["QQ"], "").ToString();
					u.WEIXIN = DBUtil.DB2Value(iReader["WEIXIN"], "").ToString();
					u.OPENID = DBUtil.DB2Value(iReader["OPENID"], "").ToString();
                    u.IDCard = DBUtil.DB2Value(iReader["IDCard"], "").ToString();
                    u.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(iReader["BranchGroupID"], 0));
                    // HasPhoto reflects only whether PhotoType is non-empty. The photo bytes
                    // themselves are read by GetUserPhoto.
                    u.HasPhoto = !String.IsNullOrEmpty(DBUtil.DB2Value(iReader["PhotoType"], "").ToString());
                    // The reader is closed before returning the mapped user. The same Close and
                    // Dispose pair follows the no-row case below.
                    iReader.Close();
					iReader.Dispose();
					return u;
				}
				iReader.Close();
				iReader.Dispose();
			}
			return null;
		}

		/// <summary>
		/// 根据用户编码及密码获取用户信息
		/// </summary>
		/// <param name="usercode"></param>
		/// <param name="password">密文</param>
		/// <returns></returns>
		[Obsolete]
		public static USERINFO GetUserByUserCode(string usercode,string password) {
			// Looks up the user by encrypted code, limited to the session's BranchGroupID when one
			// is set, then checks the password against the stored hash. It returns null both when
			// no row matches and when the hash differs, so a caller cannot tell the two cases
			// apart.
			string strQuery = "select " + COLUMNS_ALL+ "  from UserInfo where usercode=@usercode";
			int branchGroupID = 0;
			
			// Outside an HTTP request, or without session state, no branch filter applies. A
			// missing session value converts to 0, which also turns the filter off.
			if ( System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Session != null ) { 
				branchGroupID = Convert.ToInt32(System.Web.HttpContext.Current.Session["BranchGroupID"]);
			}
			if(branchGroupID>0) { 
				strQuery = strQuery + " and branchgroupID=" +branchGroupID;
			}

			IDBHelper db = DBUtil.GetInstance();
			DbParameter[] paramArray = new DbParameter[] {
   
                    db.MakeInParam("usercode", EncryptUser(usercode))
                };

			//获取数据库中的记录
			using (IDataReader iReader = db.ExecuteReader(strQuery, paramArray))
			{
				if (iReader.Read())
				{
					// Only the first matching row is checked. If several users share the code
					// across branches and no branch filter applies, the row order from the
					// database decides which user is tested.
					string dbPWD = Convert.ToString(iReader["Password"]);					
					string name = RemoveBranchCodePrefix(iReader["Name"].ToString());
					

					//传入密码明文要先加密后作为加密方法参数
					if (!GetMD5Hash(name + ":" +password).Equals(dbPWD))
					{
						iReader.Close();
						iReader.Dispose();
						return null ;
					}
					USERINFO u = new USERINFO();
					u.UserID = Convert.ToInt32(iReader["UserID"]);
					u.Name = iReader["Name"].ToString();
					u.ChineseName = DBUtil.DB2Value(iReader["ChineseName"], "").ToString();
					u.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(iReader["DefaultSubjectID"], 0));
					u.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(iReader["COURSEID"], 0));
					u.Lastupdated = Convert.ToDateTime(iReader["LastUpdated"]);
					u.LastContacted= DBUtil.DBDateTime2Null(iReader["LastContacted"]);
					u.CreateID = Convert.ToInt32(DBUtil.DB2Value(iReader["CreateID"], 0));
					u.UserCode = DecryptUser(iReader["UserCode"].ToString());
					u.Locked = Convert.ToBoolean(DBUtil.DB2Value(iReader["Locked"], false));
					u.LoginPosition = DBUtil.DB2Value(iReader["LoginPosition"], "").ToString();
					u.Mail = DecryptUser(DBUtil.DB2Value(iReader["Mail"], "").ToString());
					u.Mobile = DecryptUser(DBUtil.DB2Value(iReader["Mobile"], "").ToString());
					u.QQ= DBUtil.DB2Value(iReader["QQ"], "").ToString();
					u.WEIXIN = DBUtil.DB2Value(iReader["WEIXIN"], "").ToString();
					u.OPENID = DBUtil.DB2Value(iReader["OPENID"], "").ToString();
                    u.IDCard = DBUtil.DB2Value(iReader["IDCard"], "").ToString();
                    u.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(iReader["BranchGroupID"], 0));
                    u.HasPhoto = !String.IsNullOrEmpty(DBUtil.DB2Value(iReader["PhotoType"], "").ToString());
                    iReader.Close();
					iReader.Dispose();
					return u;
				}
				iReader.Close();
				iReader.Dispose();
			}
			return null;
		}

		/// <summary>
		/// Builds a wide DataTable for the given IDs: the COLUMNS_ALL columns, comma-joined
		/// GroupIDs and RoleIDs, and one Field_&lt;FieldID&gt; column per user detail field. Only
		/// the System.Data.SqlClient provider is handled. Any other provider gets an empty table
		/// with no columns.
		/// </summary>
		public static DataTable GetUsers(List<int> userIDs) { 
			IDBHelper db = DBUtil.GetInstance();
			DataTable tb = new DataTable();
			if(DBUtil.ProviderName.Equals("System.Data.SqlClient")) { 
				
				// The temp table, the bulk copy and the queries run inside one transaction. A
				// #table exists only in the database session that created it, so every step must
				// share that session, and the drop comes before the commit.
				IDbTransaction tran = db.BeginTransaction();
				db.ExecuteNonQuery("create table #UserIDs(UserID int not null)");
				IDbConnection conn= db.GetDbConnection();

				DataTable userIDTable=new DataTable();
				userIDTable.Columns.Add("UserID",typeof(Int32));
				foreach(int id in userIDs) { 
					userIDTable.Rows.Add(id);
				}
				// SqlBulkCopy is given the helper's connection and transaction, cast to the
				// SqlClient types, so it writes into this session's #UserIDs. The in-memory UserID
				// column maps one-to-one onto the temp table's only column, and rows are sent in
				// batches of 100.
				SqlBulkCopy copy = new SqlBulkCopy(conn as SqlConnection,SqlBulkCopyOptions.Default,tran as SqlTransaction);
				copy.DestinationTableName="#UserIDs";
				copy.BatchSize=100;

				SqlBulkCopyColumnMapping map=new SqlBulkCopyColumnMapping("UserID","UserID");
				copy.ColumnMappings.Add(map);
				copy.WriteToServer(userIDTable);

				// Selecting through the temp table avoids building an IN list from the IDs. An ID
				// that matches no user yields no row, and a duplicated ID still gives one row per
				// user.
				String sql="select " + COLUMNS_ALL+ "  from UserInfo where UserID in (select userid from #UserIDs)";
				db.Fill(tb,sql);
				//用户组集合
				tb.Columns.Add("GroupIDs");
				tb.Columns.Add("GroupNames");
				tb.Columns.Add("RoleIDs");
				tb.Columns.Add("RoleNames");
		
				sql ="select GroupID,UserID from GroupUser where UserID in (select userID from #UserIDs)";
				DataTable dtBelongGroups=new DataTable();
				db.Fill(dtBelongGroups,sql);
		
				// Roles come from the user's direct UserRole rows and from the roles of the user's
				// groups. UNION removes duplicates, so a role held both ways appears once.
				sql="select UserID,roleid from UserRole where userid in (select userid from #UserIDs) "+Environment.NewLine+
					" union "+Environment.NewLine+
					" select gu.userID,gr.RoleID from GroupUser gu inner join GroupRole gr on gu.GroupID = gr.GroupID "+Environment.NewLine+
					" where userid in (select userid from #UserIDs) ";
				DataTable dtBelongRoles=new DataTable();
				db.Fill(dtBelongRoles,sql);
		
				sql="select userid,fieldid,value from userdetails where userid in (select userid from #UserIDs) ";
				DataTable dtFieldValues=new DataTable();
				db.Fill(dtFieldValues,sql);
		
				// One column per detail field is added before the rows are filled, so every Field_
				// column exists even for users who have no value for it.
				foreach(UserDetailFields field in UserDetailsService.GetAllUserDetailFields()) { 
					tb.Columns.Add("Field_"+field.FieldID);
				}
				
				foreach(DataRow row in tb.Rows) {
					string groupIDs=string.Empty;
					string groupNames=string.Empty;
					// DataTable.Select filters the in-memory group rows down to this user. For
					// groups 3 and 7 the loop builds "3,7," and the trim leaves "3,7". A user in
					// no group gets an empty string.
					foreach(DataRow belongGroup in dtBelongGroups.Select("UserID="+row["UserID"].ToString())) {
						groupIDs+=belongGroup["GroupID"].ToString()+",";
					}
					if(groupIDs.EndsWith(",")) { 
						groupIDs=groupIDs.TrimEnd(',');
					}
					row["GroupIDs"]=groupIDs;
			
					string roleIDs=string.Empty;
					string roleNames=string.Empty;
					foreach(DataRow belongRole in dtBelongRoles.Select("UserID="+row["UserID"].ToString())) {
						roleIDs+=belongRole["RoleID"].ToString()+",";
					}
					roleIDs=roleIDs.TrimEnd(',');
					// When no exact name match exists, DataRow column lookup falls back to a
					// case-insensitive match, so "roleIDs" writes the RoleIDs column added above.
					row["roleIDs"]=roleIDs;
					foreach(DataRow fieldValue in dtFieldValues.Select("UserID="+row["UserID"].ToString())) { 
						// Each detail value goes into the Field_ column named after its FieldID. A
						// detail row whose FieldID is not among GetAllUserDetailFields has no
						// matching column, and the assignment throws.
						row["Field_"+fieldValue["FieldID"].ToString()]=DBUtil.DB2Value(fieldValue["Value"],"").ToString();
					}
				}

				// The temp table is dropped before the commit, so a later call in the same session
				// can create #UserIDs again.
				db.ExecuteNonQuery("drop table #UserIDs");
				db.CommitTransaction();
			}
			return tb;
			
		}

		/// <summary>
		/// 根据用户名密码获取用户对象
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		[Obsolete]
		public static USERINFO GetUser(string userName, string password)
		{
			// Logs in by exact Name, branch prefix included, optionally limited to the session's
			// branch. Returns the full user, or null when the name is unknown or the password does
			// not match.
			string strQuery = "select " + COLUMNS_ALL + "  from UserInfo where NAME=@name";
			int branchGroupID = 0;
			if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Session != null)
			{
				branchGroupID = Convert.ToInt32(System.Web.HttpContext.Current.Session["BranchGroupID"]);
			}
			if (branchGroupID > 0)
			{
				strQuery = strQuery + " and branchgroupID=" + branchGroupID;
			}

			IDBHelper db = DBUtil.GetInstance();
			DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("name", userName)
                };

			//获取数据库中的记录
			using (IDataReader iReader = db.ExecuteReader(strQuery, paramArray))
			{
				if (iReader.Read())
				{
					// A NULL password column is read as an empty string so the first-login check
					// below can detect it.
					string dbPWD = Convert.ToString(DBUtil.DB2Value(iReader["Password"], ""));					
					string name = RemoveBranchCodePrefix(iReader["Name"].ToString());					
					string pwdSource = GetMD5Hash(name + ":" + password);
					Logger.Log(Logger.LEVEL.DEBUG, "USERService.GetUser密码核对", "用户:" + name);

					//放开密码不能为空的要求,这里应该是config里的机构根据情况设置
					if (string.IsNullOrEmpty(dbPWD) && name==password)
					{ 
						ModifyPwd(Convert.ToInt32(iReader["UserID"]), password);
					}
					else if (!pwdSource.Equals(dbPWD))
					{ 
						//传入密码明文要先加密后作为加密方法参数
						iReader.Close();
						iReader.Dispose();
						return null;
					}
					Logger.Log(Logger.LEVEL.DEBUG, "调试", "返回user1");
					// From here the user is built exactly as in GetUser(int), with UserCode, Mail
					// and Mobile decrypted.
					USERINFO u = new USERINFO();
					u.UserID = Convert.ToInt32(iReader["UserID"]);
					u.Name = iReader["Name"].ToString();
					u.ChineseName = DBUtil.DB2Value(iReader["ChineseName"], "").ToString();
					u.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(iReader["DefaultSubjectID"], 0));
					u.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(iReader["COURSEID"], 0));
					u.Lastupdated = Convert.ToDateTime(iReader["LastUpdated"]);
					u.LastContacted = DBUtil.DBDateTime2Null(iReader["LastContacted"]);
					u.CreateID = Convert.ToInt32(DBUtil.DB2Value(iReader["CreateID"], 0));
					//加密配置固定
					u.UserCode = DecryptUser(iReader["UserCode"].ToString());
					u.Locked = Convert.ToBoolean(DBUtil.DB2Value(iReader["Locked"], false));
					u.LoginPosition = DBUtil.DB2Value(iReader["LoginPosition"], "").ToString();
                    //是否加密都固定解密，解密是自动套用加密后的字符串使用
					u.Mail = DecryptUser(DBUtil.DB2Value(iReader["Mail"], "").ToString());
					u.Mobile = DecryptUser(DBUtil.DB2Value(iReader["Mobile"], "").ToString());
					u.QQ = DBUtil.DB2Value(iReader["QQ"], "").ToString();
					u.WEIXIN = DBUtil.DB2Value(iReader["WEIXIN"], "").ToString();
					u.OPENID = DBUtil.DB2Value(iReader["OPENID"], "").ToString();
                    u.IDCard = DBUtil.DB2Value(iReader["IDCard"], "").ToString();
                    u.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(iReader["BranchGroupID"], 0));
                    u.HasPhoto = !String.IsNullOrEmpty(DBUtil.DB2Value(iReader["PhotoType"], "").ToString());
                    Logger.Log(Logger.LEVEL.DEBUG, "调试", "返回user2");
					iReader.Close();
					iReader.Dispose();
					return u;
				}
				iReader.Close();
				iReader.Dispose();
			}
			return null;
		}
		/// <summary>
		/// 按条件查询用户uid列表 key="groupID","userName","trueName","userNameOrTrueName","userCode",roleID,AdminGroupIDs
		/// </summary>
		/// <param name="dicParam"></param>
		/// <returns></returns>
		public static List<int> SearchUserIDs(Dictionary<string, string> dicParam) {

			// Returns every matching user ID in ascending order, with no paging. The base joins
			// and conditions come from GetSQLSearchUserWhere. Each key handled below adds a
			// condition that starts with " and ", so it chains after "where 1=1".
			string sqlWhere = string.Empty;
			string sqlMain = string.Empty;
			List<int> userIDs = new List<int>();
			sqlWhere = GetSQLSearchUserWhere(dicParam,out sqlMain);
			string groupID = string.Empty;
			bool onlyStudent = false;
			if (dicParam.ContainsKey("groupID"))
			{
				groupID = dicParam["groupID"];
				// groupID takes a comma list of IDs passed through DALUtil.CheckIntArray. The
				// value "root" or an empty value means no group restriction.
				if (!string.IsNullOrEmpty(groupID) && !"root".Equals(groupID))
				{
					sqlWhere = sqlWhere + " and u.userid in (select userid from groupuser where groupid in(" + DALUtil.CheckIntArray(groupID) + ")) ";
				}
			}

			if (dicParam.ContainsKey("onlyStudent"))
			{

				// Convert.ToBoolean accepts "true" and "false" in any case. Other text, such as
				// "1", throws FormatException.
				onlyStudent = Convert.ToBoolean(dicParam["onlyStudent"]);

				if (onlyStudent)
				{
					// A user passes when right 71 is granted through one of the user's own roles
					// or through a role of one of the user's groups. Both EXISTS checks correlate
					// on u.userid.
					sqlWhere += " and \n"+
						"( exists ( select userid from userrole ur inner join rolesrights rr1 on ur.roleid=rr1.roleid"
						+ " where rr1.rightid=71 and ur.userid=u.userid)\n"
						+ " or \n" +
						" exists (select userid from groupuser gu inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid "
						+ " where rr2.rightid=71 and gu.userid=u.userid)\n" +
						")\n";

				}

			}
			// Here the key's value must be "true" for the filter to apply, while the paged
			// GetUsersByGroupIDs applies it whenever the key is present. The filter keeps users
			// who hold any role ID above 0, directly or through a group.
			if(dicParam.ContainsKey("IsTeacherRole") && Convert.ToBoolean(dicParam["IsTeacherRole"]) ) { 
				sqlWhere += " and (\n" ;
				sqlWhere+= " u.userid in (select userid from userrole where roleid>0)  \n";
				sqlWhere+= " or u.userid in (select userid from groupuser gu1 inner join grouprole gr1 on gu1.groupid=gr1.groupid where gr1.roleid>0 ) \n";
				sqlWhere += " ) \n";
			}

			
			//注意这里让学生只能看到学生，管理员也不能看到学生
			if (dicParam.ContainsKey("AdminGroupIDs") && !onlyStudent )
			{
				// This is skipped when onlyStudent is true. GetSQLSearchUserWhere already turns an
				// AdminGroupIDs key into the same groupuser filter, so when this branch runs the
				// condition appears twice, which leaves the result unchanged.
				if (!string.IsNullOrEmpty(dicParam["AdminGroupIDs"]))
				{
					sqlWhere = sqlWhere + " and u.userid in (select userid from groupuser where groupid in(" + DALUtil.CheckIntArray(dicParam["AdminGroupIDs"]) + ")) ";
				}
			}

			if (dicParam.ContainsKey("SearchUser"))
			{
				string para = dicParam["SearchUser"];
				// Quotes are doubled before the text is spliced into the LIKE patterns. UserCode
				// is matched against EncryptUser(para), the encoded form of the whole search text.
				para = para.Replace("'", "''");
				sqlWhere = sqlWhere + " and (u.Name like '%" + para +
					"%' or u.ChineseName like '%" + para + "%' or u.UserCode like '%" + EncryptUser(para) + "%' ) ";
			}

			if (dicParam.ContainsKey("roleID"))
			{
				// roleID must parse as an int, and only the number goes into the SQL.
				// GetSQLSearchUserWhere also matches this key case-insensitively as RoleID, so the
				// same role filter is already present and this adds it a second time.
				int roleID = Convert.ToInt32(dicParam["roleID"]);
				sqlWhere = sqlWhere + " and (u.userid in (select userid from userrole where roleid=" + roleID + ") ";
				sqlWhere = sqlWhere + " or u.userid in (select userid from groupuser gu1 inner join grouprole gr1 on gu1.groupid=gr1.groupid where gr1.roleid=" + roleID + ")";
				sqlWhere += " )\n";
			}

			// The join fragments in sqlMain must come before WHERE, because the detail-field
			// conditions in sqlWhere refer to their ud<FieldID> aliases.
			string sqlPaging = "Select u.userID from USERINFO u " + sqlMain + " where 1=1 ";
			sqlPaging += sqlWhere;
			

			sqlPaging += " order by u.userid";

			

			IDBHelper db = DBUtil.GetInstance();
			DataTable tbPaging = new DataTable();
			db.Fill(tbPaging, sqlPaging);
			List<int> list = new List<int>();
			foreach (DataRow dr in tbPaging.Rows)
			{
				list.Add( Convert.ToInt32(dr["UserID"]));
			}
			return list;
		}

		/// <summary>
		/// 根据用户编码获取用户信息
		/// </summary>
		/// <param name="userCode"></param>
		/// <returns></returns>
		public static USERINFO GetUserByUserCode(string userCode) {
			// Exact lookup by code, encrypted to match the stored form. Returns the first matching
			// row across all branches, or null.
			string strQuery = "select " + COLUMNS_ALL+ " from UserInfo where UserCode=@UserCode";
			IDBHelper db = DBUtil.GetInstance();
			DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("UserCode",EncryptUser(userCode)) };

			//获取数据库中的记录
			using (IDataReader iReader = db.ExecuteReader(strQuery, paramArray))
			{
				if (iReader.Read())
				{					
					USERINFO u = new USERINFO();
					u.UserID = Convert.ToInt32(iReader["UserID"]);
					u.Name = iReader["Name"].ToString();
					u.UserCode = DecryptUser(iReader["UserCode"].ToString());
					u.ChineseName = DBUtil.DB2Value(iReader["ChineseName"], "").ToString();
					u.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(iReader["DefaultSubjectID"], 0));
					u.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(iReader["COURSEID"], 0));
					u.Lastupdated = Convert.ToDateTime(iReader["LastUpdated"]);
					u.CreateID = Convert.ToInt32(DBUtil.DB2Value(iReader["CreateID"], 0));
					u.Locked = Convert.ToBoolean(DBUtil.DB2Value(iReader["Locked"], false));
					u.LoginPosition = DBUtil.DB2Value(iReader["LoginPosition"], "").ToString();
					u.LastContacted = DBUtil.DBDateTime2Null(iReader["LastContacted"]);
					u.Mail = DecryptUser(DBUtil.DB2Value(iReader["Mail"], "").ToString());
					u.Mobile = DecryptUser(DBUtil.DB2Value(iReader["Mobile"],"").ToString());
					u.QQ = DBUtil.DB2Value(iReader["QQ"], "").ToString();
					u.WEIXIN = DBUtil.DB2Value(iReader["WEIXIN"], "").ToString();
					u.OPENID = DBUtil.DB2Value(iReader["OPENID"], "").ToString();
                    u.IDCard = DBUtil.DB2Value(iReader["IDCard"], "").ToString();
                    u.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(iReader["BranchGroupID"], 0));
                    u.HasPhoto = !String.IsNullOrEmpty(DBUtil.DB2Value(iReader["PhotoType"], "").ToString());
                    iReader.Close();
					iReader.Dispose();
					return u;
				}
				iReader.Close();
				iReader.Dispose();
			}
			return null;
		}

		/// <summary>
		/// 同步用户信息
		/// </summary>
		/// <param name="user"></param>
		/// <returns></returns>
		public static bool SyncUSERINFO(USERINFO user)
		{
			StringBuilder sqlBuilder = new StringBuilder();
			
			// Upsert that keeps the caller's UserID. IDENTITY_INSERT is switched on so the insert
			// can supply USERID, then switched off again in the same batch, since a session can
			// have it on for only one table at a time. An existing row has its profile columns
			// overwritten while Password, DefaultSubjectID, OPENID and the photo stay untouched. A
			// new row gets ROLE -1 and no password.
			string sqlStr = " set identity_insert USERINFO on \n"
                           + "if exists(select * from USERINFO where USERID=@USERID)\n"
                           + "update USERINFO set COURSEID = @COURSEID, NAME = @NAME"
                           + ",CHINESENAME = @CHINESENAME, LASTUPDATED = @LASTUPDATED, UserCode = @UserCode, Created = @Created, CreateID = @CreateID"
                           + ",  LoginPosition = @LoginPosition, LastContacted = @LastContacted, Locked = @Locked, BranchGroupID = @BranchGroupID"
						   +",  IDCARD = @IDCARD, MOBILE = @MOBILE, MAIL = @MAIL, QQ = @QQ, WEIXIN = @WEIXIN where USERID = @USERID\n"
                           +"else\n" +
                          "insert into USERINFO(USERID,COURSEID,NAME,CHINESENAME,ROLE,LASTUPDATED,UserCode,Created,CreateID,LoginPosition,LastContacted,Locked,BranchGroupID,IDCARD,MOBILE,MAIL,QQ,WEIXIN) values\n" +
                           "(@USERID,@COURSEID,@NAME,@CHINESENAME,-1,@LASTUPDATED,@UserCode,@Created,@CreateID,@LoginPosition,@LastContacted,@Locked,@BranchGroupID,@IDCARD,@MOBILE,@MAIL,@QQ,@WEIXIN)\n" +
                          "set identity_insert USERINFO off";
			IDBHelper db = DBUtil.GetInstance();
			DbParameter[] paramArray = new DbParameter[] { 
                    db.MakeInParam("USERID", user.UserID),
                    db.MakeInParam("COURSEID", DBUtil.GetNull(user.DefaultCourseID)),
                    db.MakeInParam("NAME", user.Name),
                    db.MakeInParam("CHINESENAME", user.ChineseName),
                    db.MakeInParam("LASTUPDATED", DBUtil.GetNull(user.Lastupdated)),
                    db.MakeInParam("UserCode", EncryptUser(user.UserCode)),
                    db.MakeInParam("Created", DBUtil.GetNull(user.Created)),
                    db.MakeInParam("CreateID", DBUtil.GetNull(user.CreateID)),
					db.MakeInParam("LoginPosition",DBUtil.GetNull(user.LoginPosition)),
					db.MakeInParam("LastContacted",DBUtil.GetNull(user.LastContacted)),
					db.MakeInParam("Locked",user.Locked),
                    db.MakeInParam("BranchGroupID", DBUtil.GetNull(user.BranchGroupID)),
                    db.MakeInParam("IDCARD", DBUtil.GetNull(user.IDCard)),
					db.MakeInParam("MOBILE",DBUtil.GetNull(EncryptUser(user.Mobile))),
					db.MakeInParam("MAIL",DBUtil.GetNull(EncryptUser(user.Mail))),
					db.MakeInParam("QQ",DBUtil.GetNull(user.QQ)),
					db.MakeInParam("WEIXIN",DBUtil.GetNull(user.WEIXIN))
                    };

			// true means the reported affected-row count is above zero. The log line is written
			// whatever the outcome.
			int result = db.ExecuteNonQuery(sqlStr, paramArray);
			Logger.Log(Logger.LEVEL.INFO,"USERServer.SyncUSERINFO","同步用户"+user.Name+"，状态锁定！");

            return result > 0;
		}

		/// <summary>
		/// 根据用户名获取用户对象
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static USERINFO GetUserByName(string name)
		{
			// Exact match on Name as stored, prefix included. Returns the first row or null.
			string strQuery = "select " + COLUMNS_ALL + " from UserInfo where name=@name";
			IDBHelper db = DBUtil.GetInstance();
			DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("name", name) };
			using (IDataReader iReader = db.ExecuteReader(strQuery, paramArray))
			{
				if (iReader.Read())
				{ 
					USERINFO u = new USERINFO();
					u.UserID = Convert.ToInt32(iReader["UserID"]);
					u.Name = iReader["Name"].ToString();
					u.ChineseName = DBUtil.DB2Value(iReader["ChineseName"], "").ToString();
					u.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(iReader["DefaultSubjectID"], 0));
					u.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(iReader["COURSEID"], 0));
					u.Lastupdated = Convert.ToDateTime(iReader["LastUpdated"]);
					u.CreateID = Convert.ToInt32(DBUtil.DB2Value(iReader["CreateID"], 0));
					u.UserCode = DecryptUser(iReader["UserCode"].ToString());
					u.Locked = Convert.ToBoolean(DBUtil.DB2Value(iReader["Locked"], false));
					u.LoginPosition = DBUtil.DB2Value(iReader["LoginPosition"], "").ToString();
					u.LastContacted = DBUtil.DBDateTime2Null(iReader["LastContacted"]);
					u.Mail = DecryptUser(DBUtil.DB2Value(iReader["Mail"], "").ToString());
					u.Mobile = DecryptUser(DBUtil.DB2Value(iReader["Mobile"], "").ToString());
					u.QQ = DBUtil.DB2Value(iReader["QQ"], "").ToString();
					u.WEIXIN = DBUtil.DB2Value(iReader["WEIXIN"], "").ToString();
					u.OPENID = DBUtil.DB2Value(iReader["OPENID"], "").ToString();
                    u.IDCard = DBUtil.DB2Value(iReader["IDCard"], "").ToString();
                    u.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(iReader["BranchGroupID"], 0));
                    u.HasPhoto = !String.IsNullOrEmpty(DBUtil.DB2Value(iReader["PhotoType"], "").ToString());
                    iReader.Close();
					iReader.Dispose();
					return u;
				}
				iReader.Close();
				iReader.Dispose();
			}
			return null;
		}
		public static USERINFO GetUserByExtendAccount(string account, int accountType) {
			IDBHelper db = DBUtil.GetInstance();
			DbParameter param = null;
			string whereStr = string.Empty;
			// accountType picks the column: 1 (MOBILE) and 2 (MAIL) are compared in encrypted
			// form, 3 (QQ) and 4 (WEIXIN) as given. Any other value, including 5, which
			// BindAccount uses for OPENID, falls back to the condition userid = -1.
			if(accountType==1) { 
				whereStr=" and MOBILE = @MOBILE";
				param=db.MakeInParam("MOBILE",DBUtil.GetNull(EncryptUser(account)));
			} //	电子邮箱
			else if(accountType==2) { 
				whereStr=" and MAIL= @MAIL";
				param=db.MakeInParam("MAIL",DBUtil.GetNull(EncryptUser(account)));
			} //	QQ
			else if(accountType==3) { 
				whereStr=" and QQ= @QQ";
				param=db.MakeInParam("QQ",DBUtil.GetNull(account));
			}  //	微信
			else if(accountType==4) { 
				whereStr=" and WEIXIN= @WEIXIN";
				param=db.MakeInParam("WEIXIN",DBUtil.GetNull(account));
			} else { 
				whereStr=" and userid= @userid";
				param=db.MakeInParam("userid",-1);
			}

			// "where 1=1" lets the chosen condition be appended with its leading " and ". Only the
			// first row is mapped, even if several users share the account.
			string strQuery = "select " + COLUMNS_ALL + " from UserInfo where 1=1 "+whereStr;
			
			using (IDataReader iReader = db.ExecuteReader(strQuery, param))
			{
				if (iReader.Read())
				{
					USERINFO user = new USERINFO();
					user.UserID= Convert.ToInt32(iReader["UserID"]);
					user.Name= iReader["Name"].ToString();
					user.UserCode = DecryptUser(iReader["UserCode"].ToString());
					user.ChineseName= DBUtil.DB2Value(iReader["ChineseName"],"").ToString();
					user.DefaultSubjectID= Convert.ToInt32(DBUtil.DB2Value(iReader["DefaultSubjectID"],0));
					user.DefaultCourseID= Convert.ToInt32(DBUtil.DB2Value(iReader["COURSEID"],0));
					user.Lastupdated= Convert.ToDateTime(iReader["LastUpdated"]);
					user.CreateID= Convert.ToInt32(DBUtil.DB2Value(iReader["CreateID"],0));
					user.Locked= Convert.ToBoolean(DBUtil.DB2Value(iReader["Locked"],false));
					user.LoginPosition=DBUtil.DB2Value(iReader["LoginPosition"],"").ToString();
					user.LastContacted= DBUtil.DBDateTime2Null(iReader["LastContacted"]);
					user.Mail = DecryptUser(DBUtil.DB2Value(iReader["Mail"], "").ToString());
					user.Mobile = DecryptUser(DBUtil.DB2Value(iReader["Mobile"], "").ToString());
					user.QQ = DBUtil.DB2Value(iReader["QQ"], "").ToString();
					user.WEIXIN = DBUtil.DB2Value(iReader["WEIXIN"], "").ToString();
					user.OPENID = DBUtil.DB2Value(iReader["OPENID"], "").ToString();
                    user.IDCard = DBUtil.DB2Value(iReader["IDCard"], "").ToString();
                    user.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(iReader["BranchGroupID"], 0));
                    user.HasPhoto = !String.IsNullOrEmpty(DBUtil.DB2Value(iReader["PhotoType"], "").ToString());
                    iReader.Close();
					iReader.Dispose();   
					return user;
				}
				iReader.Close();
				iReader.Dispose();
			}
			return null;
		}
		/// <summary>
		/// 检查用户名和密码是否有效
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public static bool checkUser(string userName, string password)
		{
			// Counts rows whose full Name matches and whose password equals the MD5 of the
			// prefix-stripped name, ':' and the password. true means at least one match. Unlike
			// GetUser(name, password), there is no empty-password first-login case.
			string strQuery = "select count(*) from UserInfo where NAME=@name and Password=@password";
			IDBHelper db = DBUtil.GetInstance();
			string name = RemoveBranchCodePrefix(userName);
			DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("name", userName),
                    db.MakeInParam("password", GetMD5Hash(name + ":"+ password))//传入密码明文要先加密后作为加密方法参数
            };
			int result =Convert.ToInt32(db.ExecuteScalar(strQuery, paramArray));
			if (result > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		//获取权限下用户列表 作用与GetUsersByGroupIDs基本一致
		public static List<USERINFO> GetUsersByRightItem(int rightid,int BranchGroupID)
		{
			List<USERINFO> users = new List<USERINFO>();
			IDBHelper db = DBUtil.GetInstance();
			DataTable tblUsers = new DataTable();
			string WhereStr = string.Empty;
			// A BranchGroupID above 0 is appended as digits to both halves of the union.
			if (BranchGroupID > 0)
			{
				WhereStr = " and BranchGroupID = " + BranchGroupID;
			}
			//先查找有角色用户,再查找属于用户组中角色的用户 union不重复 ，用户执行搜索的一方
			string strQuery = "select distinct u.userid,u.name, u.chinesename from userinfo u inner join userrole ur on u.userid=ur.userid inner join rolesrights rr on rr.roleid=ur.roleid where rr.rightid=@rightid" + WhereStr;
			strQuery += " union select distinct u1.userid,u1.name , u1.chinesename from userinfo u1 inner join groupuser gu on gu.userid=u1.userid inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid where rr2.rightid=@rightid";
			strQuery += WhereStr;
			strQuery += " order by u.userid ";
			db.Fill(tblUsers, strQuery,
				db.MakeInParam("rightid", rightid) // 用户所有权限列表
			);
			foreach (DataRow dr in tblUsers.Rows)
			{
				USERINFO user = new USERINFO();
				user.UserID = Convert.ToInt32(dr["userid"]);
				user.Name = dr["name"].ToString();
				user.ChineseName = DBUtil.DB2Value(dr["ChineseName"], "").ToString();
				users.Add(user);
			}
			return users;
		}

		/// <summary>
		/// 按用户组查询用户
		/// </summary>
		/// <param name="groupIDs"></param>
		/// <param name="userName"></param>
		/// <param name="start"></param>
		/// <param name="limit"></param>
		/// <param name="userCount"></param>
		/// <returns></returns>
		public static List<USERINFO> GetUsersByGroupIDs(string groupIDs, string userName,
			int start, int limit, out int userCount, int BranchGroupID)
		{ 
			// Forwards with isAuthor set to false.
			return GetUsersByGroupIDs(groupIDs, userName, start, limit, false, out userCount, BranchGroupID);
		}
		//重载GetUsersByGroupIDs方法，增加isAuthor参数，
		//判断是否是更新试题作者/审核者 true则判断是否有该权限

		public static List<USERINFO> GetUsersByGroupIDs(string groupIDs, string userName,
			int start, int limit, bool isAuthor, out int userCount,int BranchGroupID)
		{
			// Returns one page of users, optionally limited to groups, a substring of the name or
			// Chinese name, and a branch, and puts the total in userCount. A count query runs
			// first, then a page query ordered by UserID. With isAuthor, users must also hold
			// right 51 through a role or a group role.
			List<USERINFO> users = new List<USERINFO>();
			IDBHelper db = DBUtil.GetInstance();
			DataTable tbUser = new DataTable();
			string sql = string.Empty;
			string WhereStr = string.Empty;
			if(BranchGroupID>0) { 
				WhereStr = " and BranchGroupID = " + BranchGroupID;
			}

			// userName must not be null, because Replace runs before any check. Quotes are doubled
			// so the value can sit inside LIKE string literals.
			userName=userName.Replace("'","''");
			if (isAuthor)
			{
				//先只查询出总数量，不查询出用户记录 nestedUsers.numcount
				sql = " select count(*) numcount from ( select distinct u.userid,u.name, u.chinesename ";
				string sqlSelectUserByRight = " from userinfo u inner join userrole ur on u.userid=ur.userid inner join rolesrights rr on rr.roleid=ur.roleid where rr.rightid=51";
				//该用户组下有该权限的用户
				if (!string.IsNullOrEmpty(groupIDs))
				{
					sqlSelectUserByRight += " and u.UserID in (select distinct UserID from GROUPUSER where GroupID in (" + DALUtil.CheckIntArray(groupIDs) + "))";
				}
				if (!string.IsNullOrEmpty(userName))
				{
					sqlSelectUserByRight += " and ([NAME] like '%" + userName + "%' or CHINESENAME like '%" + userName + "%')";
				}
				sqlSelectUserByRight += " union select distinct u1.userid,u1.name , u1.chinesename from userinfo u1 inner join groupuser gu on gu.userid=u1.userid inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid where rr2.rightid=51";
				if (!string.IsNullOrEmpty(groupIDs))
				{
					sqlSelectUserByRight += " and u1.UserID in (select distinct UserID from GROUPUSER where GroupID in (" + DALUtil.CheckIntArray(groupIDs) + "))";
				}
				sqlSelectUserByRight+=WhereStr;
				
				sql += sqlSelectUserByRight;
				sql += " ) as newuser ";
			}
			else
			{
				// Plain count over the group, name and branch filters.
				sql = "select count(*) from userinfo where 1=1";

				if (!string.IsNullOrEmpty(groupIDs))
				{
					sql = sql + " and UserID in (select distinct UserID from GROUPUSER where GroupID in (" + DALUtil.CheckIntArray(groupIDs) + "))";
				}
				if (!string.IsNullOrEmpty(userName))
				{
					userName = userName.Replace("'", "''");
					sql = sql + " and ([NAME] like '%" + userName + "%'" + " or CHINESENAME like '%" + userName + "%')";
				}

				sql = sql + WhereStr;
			}
			object iCount = db.ExecuteScalar(sql);
			userCount = Convert.ToInt32(iCount);

			sql = "select ";
			// A limit of 0 or less drops TOP, so every filtered row after the offset is returned.
			if (limit > 0)
			{
				sql = sql + " top " + limit.ToString() + " ";
			}
			sql = sql + COLUMNS_ALL + " from UserInfo where 1=1 ";
			if (!string.IsNullOrEmpty(groupIDs))
			{
				sql = sql + " and UserID in (select distinct UserID from GROUPUSER where GroupID in (" + DALUtil.CheckIntArray(groupIDs) + "))";
			}
			if (!string.IsNullOrEmpty(userName))
			{
				sql = sql + " and ([NAME] like '%" + userName + "%'" + " or CHINESENAME like '%" + userName + "%')";
			}
			if (isAuthor)
			{
				string sqlSelectUserIDByRight = "select distinct u.userid from userinfo u inner join userrole ur on u.userid=ur.userid inner join rolesrights rr on rr.roleid=ur.roleid where rr.rightid=51";
				sqlSelectUserIDByRight+= " union select distinct u1.userid from userinfo u1 inner join groupuser gu on gu.userid=u1.userid inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid where rr2.rightid=51";
				// The right-51 restriction uses the unaliased table name, userinfo.userid, because
				// this SELECT has no alias.
				sql += " and userinfo.userid in (" + sqlSelectUserIDByRight + ") ";
			}
			// Offset paging: the page leaves out the first start UserIDs of the same filtered,
			// UserID-ordered set. With start 20 and limit 10 it returns the 21st to 30th matching
			// users. Both queries must keep identical filters and ordering, or pages overlap or
			// skip users.
			if (start > 0)
			{
				sql = sql + " and UserID not in ( ";
				sql = sql + "select top " + start.ToString() + " userid from UserInfo where 1=1 ";
				if (!string.IsNullOrEmpty(groupIDs))
				{
					sql = sql + " and UserID in (select distinct UserID from GROUPUSER where GroupID in (" + DALUtil.CheckIntArray(groupIDs) + "))";
				}
				if (!string.IsNullOrEmpty(userName))
				{
					sql = sql + " and ([NAME] like '%" + userName + "%'" + " or CHINESENAME like '%" + userName + "%')";
				}
				if (isAuthor)
				{
					string sqlSelectUserIDByRight = "select distinct u.userid from userinfo u inner join userrole ur on u.userid=ur.userid inner join rolesrights rr on rr.roleid=ur.roleid where rr.rightid=51";
					sqlSelectUserIDByRight += " union select distinct u1.userid from userinfo u1 inner join groupuser gu on gu.userid=u1.userid inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid where rr2.rightid=51";
					sql += " and userinfo.userid in (" + sqlSelectUserIDByRight + ") ";
				}
				sql += WhereStr;
				sql += " order by userid";
				sql += ")";
			}

			
			// The branch filter and ordering are appended last so they apply to the outer page
			// query. The inner offset subquery got its own copy above.
			sql += WhereStr;
			sql += " order by userid";
			db.Fill(tbUser, sql);
			foreach (DataRow dr in tbUser.Rows)
			{
				USERINFO u = new USERINFO();
				u.UserID = Convert.ToInt32(dr["UserID"]);
				u.Name = dr["Name"].ToString();
				u.ChineseName = DBUtil.DB2Value(dr["ChineseName"], "").ToString();
				u.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(dr["DefaultSubjectID"], 0));
				u.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(dr["COURSEID"], 0));
				u.Lastupdated = Convert.ToDateTime(dr["LastUpdated"]);
				u.LastContacted = DBUtil.DBDateTime2Null(dr["LastContacted"]);
				u.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
				u.UserCode = DecryptUser(dr["UserCode"].ToString());
				u.Mobile = DecryptUser(DBUtil.DB2Value(dr["Mobile"], "").ToString());
				u.Mail = DecryptUser(DBUtil.DB2Value(dr["Mail"], "").ToString());
				u.OPENID= DBUtil.DB2Value(dr["OPENID"], "").ToString();
				u.Locked= Convert.ToBoolean(DBUtil.DB2Value(dr["Locked"], false));
				users.Add(u);
			}
			return users;
		}

		/// <summary>
		/// 通过搜索条件获取user列表
		/// </summary>
		/// <param name="start"></param>
		/// <param name="limit"></param>
		/// <param name="searchParams"></param>
		/// <param name="userCount"></param>
		/// <returns></returns>
		public static List<USERINFO> GetUsersByGroupIDs(int start, int limit, Dictionary<string, string> searchParams,out int userCount)
		{
			// Paged search driven only by the dictionary. GetSQLSearchUserWhere builds the joins
			// and conditions, roleID and IsTeacherRole add role filters, then one query fetches
			// the page and another counts all matches into userCount.
			string sqlWhere = string.Empty;
			string sqlMain = string.Empty;
			sqlWhere = GetSQLSearchUserWhere(searchParams,out sqlMain);
			
			//增加roleid参数
			if ( searchParams.ContainsKey("roleID"))
			{
				int roleID = Convert.ToInt32(searchParams["roleID"]);
				sqlWhere += " and (u.userid in (select userid from userrole where roleid=" + roleID + ") or u.userid in (select userid from groupuser gu1 inner join grouprole gr1 on gu1.groupid=gr1.groupid where gr1.roleid=" + roleID + ")) \n";
			}
			// The filter applies whenever the IsTeacherRole key is present, whatever its value.
			if (searchParams.ContainsKey("IsTeacherRole"))
			{
				sqlWhere += " and (\n";
				sqlWhere += " u.userid in (select userid from userrole where roleid>0)  \n";
				sqlWhere += " or u.userid in (select userid from groupuser gu1 inner join grouprole gr1 on gu1.groupid=gr1.groupid where gr1.roleid>0 ) \n";
				sqlWhere += " ) \n";
			}
			string sqlPaging = "Select ";
			if (limit > 0)
			{
				sqlPaging += " Top " +limit;
			}
			sqlPaging += " u.UserID,u.Name,u.UserCode,u.ChineseName,u.DefaultSubjectID,u.COURSEID, u.LastUpdated,u.Created,u.CreateID,u.Locked,u.LoginPosition,u.LastContacted,u.Mobile,u.Mail from UserInfo u " + sqlMain + " where 1=1 ";
			sqlPaging += sqlWhere;
			// The offset subquery repeats sqlMain and sqlWhere so it ranks exactly the same rows.
			// With start 0 it is left out entirely.
			if (start > 0)
			{
				sqlPaging = sqlPaging + " and u.UserID not in( select top " + start.ToString() + " u.userid from UserInfo u " + sqlMain + " where 1=1 " + sqlWhere + " order by u.userid )";
			}
			sqlPaging += " order by u.userid";
			// The count uses the same joins and conditions without TOP or offset, so userCount is
			// the total across all pages.
			string sqltotalCount = "Select count(*) number from UserInfo u " + sqlMain + " where 1=1 ";
			sqltotalCount += sqlWhere;

			IDBHelper db = DBUtil.GetInstance();
			DataTable tbUser = new DataTable();
			db.Fill(tbUser, sqlPaging);
			userCount = Convert.ToInt32(db.ExecuteScalar(sqltotalCount));
			List<USERINFO> users = new List<USERINFO>();
			foreach (DataRow dr in tbUser.Rows)
			{
				USERINFO u = new USERINFO();
				u.UserID = Convert.ToInt32(dr["UserID"]);
				u.Name = dr["Name"].ToString();
				u.UserCode = DecryptUser(dr["UserCode"].ToString());
				u.ChineseName = DBUtil.DB2Value(dr["ChineseName"], "").ToString();
				u.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(dr["DefaultSubjectID"], 0));
				u.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(dr["COURSEID"], 0));
				u.Lastupdated = Convert.ToDateTime(dr["LastUpdated"]);
				u.LastContacted = DBUtil.DBDateTime2Null(dr["LastContacted"]);
				u.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
				u.Mobile = DecryptUser(DBUtil.DB2Value(dr["Mobile"], "").ToString());
				u.Mail = DecryptUser(DBUtil.DB2Value(dr["Mail"], "").ToString());
				u.Locked = Convert.ToBoolean(DBUtil.DB2Value(dr["Locked"], false));
				users.Add(u);
			}
			return users;
		}

		/// <summary>
		/// 检查用户名是否已存在
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="userID"></param>
		/// <returns>true：已存在</returns>
		public static bool checkUserName(string userName, string userID)
		{
			// true means a user other than userID already has the name. An empty userID checks all
			// users, and a given userID must parse as an int. The comparison uses the full stored
			// Name, so prefixed and unprefixed forms count as different names.
			string sql = "select count(*) from UserInfo where Name = @name";
			IDBHelper db = DBUtil.GetInstance();
			int count=0;
			if (!string.IsNullOrEmpty(userID))
			{
				sql = sql + " and UserID <>@ID";
				count=Convert.ToInt32(db.ExecuteScalar(sql,
							db.MakeInParam("name", userName)
							, db.MakeInParam("ID", Convert.ToInt32(userID))));
			}
			else {
				count=Convert.ToInt32(db.ExecuteScalar(sql,
							db.MakeInParam("name", userName)
				));
			}
			if (count > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 根据用户名获取用户ID
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		public static int GetUserID(string userName)
		{
			// Returns the first matching UserID, or 0 when no user has that exact name.
			string strQuery = "select UserID from UserInfo where NAME=@name";
			int UserID = 0;
			IDBHelper db = DBUtil.GetInstance();
			using (IDataReader iReader = db.ExecuteReader(strQuery,
				db.MakeInParam("name", userName)))
			{
				if (iReader.Read())
				{
					UserID = Convert.ToInt32(iReader[0]);
					iReader.Close();
					iReader.Dispose();
				}
				else
				{
					iReader.Close();
					iReader.Dispose();
				}
			}
			return UserID;
		}
		/// <summary>
		/// 根据用户名密码获取用户id
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		[Obsolete]
		public static int getUserID(string userName, string password)
		{
			// Same hash rule as checkUser, but returns the matching UserID, or 0 when the name or
			// password does not match.
			string strQuery = "select UserID from UserInfo where NAME=@name and Password=@password";
			int UserID = 0;
			IDBHelper db = DBUtil.GetInstance();
			string name = RemoveBranchCodePrefix(userName);
			//传入密码明文要先加密后作为加密方法参数
			DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("name", userName),
                    db.MakeInParam("password", GetMD5Hash(name + ":" + password))
            };
			using (IDataReader iReader = db.ExecuteReader(strQuery, paramArray))
			{
				if (iReader.Read())
				{
					UserID = Convert.ToInt32(iReader[0]);
					iReader.Close();
					iReader.Dispose();
				}
				else
				{
					iReader.Close();
					iReader.Dispose();
				}
			}
			return UserID;
		}

		/// <summary>
		/// 密码验证
		/// </summary>
		/// <param name="userid"></param>
		/// <param name="oldPwd"></param>
		/// <returns></returns>
		[Obsolete]
		public static bool CheckPwd(int userid,string oldPwd)
		{
			string strQuery="select count(*) from UserInfo where UserID=@userID and Password=@password";
			IDBHelper db=DBUtil.GetInstance();
			// GetUser(userid) must find the user, because a missing user makes .Name throw before
			// any query runs. The stored name is stripped of its prefix to rebuild the same hash
			// the password was saved with.
			string name = RemoveBranchCodePrefix(GetUser(userid).Name);
			DbParameter[] paramArray=new DbParameter[]{
                   db.MakeInParam("userID",userid),
                    //传入密码明文要先加密后作为加密方法参数
                    db.MakeInParam("password",GetMD5Hash(name + ":" +oldPwd) )
            };
			int result=Convert.ToInt32(db.ExecuteScalar(strQuery,paramArray));
			if(result>0)
			{
				return true;
			}
			else
			{
				return false;
			}

		}

		/// <summary>
		/// 新增用户
		/// </summary>
		/// <param name="user"></param>
		/// <returns>用户ID</returns>
		public static int AddUser(USERINFO user)
		{
			// Inserts with ROLE fixed at -1 and Created taken from the server clock.
			string strQuery = "insert into USERINFO (NAME,Password,CHINESENAME,UserCode,Locked,DefaultSubjectID,COURSEID,Role,CreateID,Created,BranchGroupID,MOBILE,MAIL) values (@name,@password,@chinesename,@usercode,@locked,@defaultSubjectID,@defaultCourseID,-1,@createID,getdate(),@BranchGroupID,@mobile,@mail)";
			IDBHelper db = DBUtil.GetInstance();
			// The password is hashed from the prefix-stripped name, while NAME itself is stored
			// with its prefix. This matches how every login path rebuilds the hash.
			string name = RemoveBranchCodePrefix(user.Name);
			DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("name", user.Name),
                    db.MakeInParam("password", GetMD5Hash(name +":" + user.Password)),//传入密码明文要先加密后作为加密方法参数
				db.MakeInParam("chinesename", DBUtil.GetNull(user.ChineseName)),
				db.MakeInParam("usercode",DBUtil.GetNull(EncryptUser(user.UserCode))),
				db.MakeInParam("createID",DBUtil.GetNull(user.CreateID)),
				db.MakeInParam("defaultSubjectID",DBUtil.GetNull(user.DefaultSubjectID)),
				db.MakeInParam("defaultCourseID",DBUtil.GetNull(user.DefaultCourseID)),
				db.MakeInParam("locked",user.Locked),
                db.MakeInParam("BranchGroupID",DBUtil.GetNull(user.BranchGroupID)),
                 db.MakeInParam("MOBILE",DBUtil.GetNull(EncryptUser(user.Mobile))),
                 db.MakeInParam("MAIL",DBUtil.GetNull(EncryptUser(user.Mail)))
            };

			// SELECT @@IDENTITY is appended to the same batch, so the insert and the read of the
			// new identity value happen in one round trip.
			strQuery += " SELECT @@IDENTITY";

			// The new ID is written back into the passed object as well as returned, so callers
			// can keep using the same USERINFO.
			int UserID = Convert.ToInt32(db.ExecuteScalar(strQuery, paramArray));
            user.UserID = UserID;
			if(user.Locked) { 
				Logger.Log(Logger.LEVEL.INFO,"USERService.AddUser","新增用户"+user.Name+"，状态为锁定！");
			}

			return UserID;
		}
		/// <summary>
		/// 删除用户及其相关的数据
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static bool DelUser(int id)
		{
			// All deletion work happens inside the sp_drop_user procedure. This method returns
			// true once the call returns, without checking a row count.
			string strQuery = "sp_drop_user";//存储过程
			IDBHelper db = DBUtil.GetInstance();
			db.ExecuteProcedure(strQuery,
				db.MakeInParam("userid", id));

			return true;
		}
		/// <summary>
		/// 修改用户基本数据
		/// </summary>
		/// <param name="user"></param>
		/// <returns></returns>
		public static bool ModifyUser(USERINFO user)
		{
			IDBHelper db = DBUtil.GetInstance();
			string strQuery = "";
			DbParameter[] paramArray;
			// An empty Password on the object means "keep the current one", so the first statement
			// leaves the Password column out. Otherwise the new plain password is hashed with the
			// prefix-stripped new Name, as AddUser does.
			if(string.IsNullOrEmpty(user.Password)){
				strQuery = "update USERINFO set NAME=@name,CHINESENAME=@chinesename,userCode = @usercode,Locked=@locked,MOBILE=@mobile,MAIL=@mail,LASTUPDATED=getdate() where USERID=@userid";
				paramArray=new DbParameter[]{
					//加密配置固定
                    db.MakeInParam("userid", user.UserID),
                    db.MakeInParam("name", user.Name),
                    db.MakeInParam("usercode",EncryptUser( user.UserCode)),
                    db.MakeInParam("chinesename", user.ChineseName),
                    db.MakeInParam("locked",user.Locked),
					db.MakeInParam("MOBILE",DBUtil.GetNull(EncryptUser(user.Mobile))),
					db.MakeInParam("MAIL",DBUtil.GetNull(EncryptUser(user.Mail)))
				};
					}else{
						string name = RemoveBranchCodePrefix(user.Name);
				strQuery = "update USERINFO set NAME=@name,Password=@password,CHINESENAME=@chinesename,userCode = @usercode,Locked=@locked,MOBILE=@mobile,MAIL=@mail,LASTUPDATED=getdate() where USERID=@userid";
				paramArray=new DbParameter[]{
					//加密配置固定
                    db.MakeInParam("userid", user.UserID),
                    db.MakeInParam("name", user.Name),
                    db.MakeInParam("password",GetMD5Hash(name +":" + user.Password)),//传入密码明文要先加密后作为加密方法参数
                    db.MakeInParam("usercode",EncryptUser( user.UserCode)),
                    db.MakeInParam("chinesename", user.ChineseName),
                    db.MakeInParam("locked",user.Locked),
					db.MakeInParam("MOBILE",EncryptUser(user.Mobile)),
					db.MakeInParam("MAIL",EncryptUser(user.Mail))
				};
			}
			// Locking is logged together with the SQL text. Updates that leave the user unlocked
			// are not logged.
			if(user.Locked) { 
				Logger.Log(Logger.LEVEL.INFO,"USERService.ModifyUser","修改用户"+user.Name+"，锁定用户Locked:"+user.Locked.ToString()+",sql:"+strQuery);
			}
			

			// true when a row with the given USERID was updated.
			if (db.ExecuteNonQuery(strQuery, paramArray) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 修改用户当前课程
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="courseID"></param>
		/// <returns></returns>
		public static bool ModifyUserCourseID(int userID, int courseID)
		{
			IDBHelper db = DBUtil.GetInstance();
			// Also sets lastcontacted to the server time in the same update.
			string strQuery = "update USERINFO set COURSEID=@courseID,lastcontacted=getdate() where USERID=@userid";
			DbParameter[] paramArray = new DbParameter[]{
                    db.MakeInParam("userid",userID),
                    db.MakeInParam("courseID",courseID)
            };
			if (db.ExecuteNonQuery(strQuery, paramArray) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 密码修改
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="newPwd"></param>
		/// <returns></returns>
		public static bool ModifyPwd(int userID, string newPwd)
		{
			string strQuery = "update UserInfo set Password = @password,lastupdated=getdate() where UserID =@userID";
			IDBHelper db = DBUtil.GetInstance();
			// The user is looked up first to get the Name the hash must be built from. A missing
			// userID makes GetUser return null and .Name throw. GetUser(name, password) calls this
			// method on first login.
			string name = RemoveBranchCodePrefix(GetUser(userID).Name);
            string pwdSource = GetMD5Hash(name + ":" + newPwd);
            Logger.Log(Logger.LEVEL.DEBUG, "USERService.ModifyPwd", "用户:" + name);
			DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("userID", userID),
                    //传入密码明文要先加密后作为加密方法参数
                    db.MakeInParam("password",pwdSource )
            };
			return db.ExecuteNonQuery(strQuery, paramArray)>0;
		}

		/// <summary>
		/// 获取用户账号锁定状态
		/// </summary>
		/// <param name="userID"></param>
		/// <returns></returns>
		public static int GetUserLockedStatus(int userID)
		{
			IDBHelper db = DBUtil.GetInstance();
			string strQuery = "select locked from userinfo where userid=@userid";
			DbParameter[] paramArray = new DbParameter[]{ 
                        db.MakeInParam("userid", userID)
            };
			// Returns the locked column as an int. ExecuteScalar's result goes through
			// DBUtil.DB2Value with a fallback of 0.
			return Convert.ToInt32(DBUtil.DB2Value(db.ExecuteScalar(strQuery, paramArray), 0));
		}

		/// <summary>
		/// 修改用户锁定状态
		/// </summary>
		/// <param name="userIDs"></param>
		/// <param name="LockeStateID"></param>
		/// <returns></returns>
		public static bool ModifyLockeState(string userIDs, int LockeStateID)
		{
			// userIDs is a comma-separated ID list run through DALUtil.CheckIntArray before it is
			// spliced into IN(...). The lock state itself is bound as a parameter. Both the
			// request and the final SQL are logged.
			Logger.Log(Logger.LEVEL.INFO,"USERServcie.ModifyLockedState","触发用户锁定操作,Locked="+LockeStateID+"UserIDs:"+userIDs);
			string strQuery = "update UserInfo set Locked = @Locked,lastupdated=getdate() where UserID in(" + DALUtil.CheckIntArray(userIDs) + ")";
			Logger.Log(Logger.LEVEL.INFO,"USERServcie.ModifyLockedState","触发用户锁定操作,锁定SQL:"+strQuery);
			IDBHelper db = DBUtil.GetInstance();
			if (db.ExecuteNonQuery(strQuery,
				db.MakeInParam("Locked", LockeStateID)
			) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 修改用户机构权限
		/// </summary>
		/// <param name="branchGroupID"></param>
		/// <param name="userID"></param>
		/// <returns></returns>
		public static bool ModifySetBranchGroupID(int branchGroupID, int userID)
		{
			// userID is an int, so concatenating it adds only digits. BranchGroupID goes through
			// DBUtil.GetNull before binding.
			string strQuery = "update UserInfo set BranchGroupID = @BranchGroupID where UserID=" + userID;

			IDBHelper db = DBUtil.GetInstance();
			if (db.ExecuteNonQuery(strQuery, db.MakeInParam("BranchGroupID", DBUtil.GetNull(branchGroupID))) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 未导入准考证的用户设置为锁定
		/// </summary>
		/// <param name="userNames"></param>
		/// <param name="LockeStateID"></param>
		public static void ModifyNotinExcel(string userNames, int LockeStateID)
		{
			// A trailing comma from a caller-built list is trimmed first, so ToSqlStringList does
			// not produce an extra empty name.
			userNames = userNames.TrimEnd(',');
			IDBHelper db = DBUtil.GetInstance();
			// Sets Locked on every user whose Name is outside the list, except users holding role
			// 0 directly or through a group. "a,b," becomes NOT IN('a','b'). An empty userNames
			// becomes NOT IN(''), which reaches every non-role-0 user with a non-empty name.
			string strQuery = "update UserInfo set Locked = @Locked,lastupdated=getdate() where Name not in(" + ToSqlStringList(userNames) + ") ";
			//增加过滤考试管理员账号
			strQuery += "and USERID not in (select USERID from UserRole where RoleID = 0 union select USERID from GroupUser gu inner join GroupRole gr on gu.GroupID = gr.GroupID  where gr.RoleID = 0)";
			db.ExecuteNonQuery(strQuery,
				db.MakeInParam("Locked", LockeStateID)
			);
			Logger.Log(Logger.LEVEL.INFO,"USERService.ModifyNotinExcel","锁定所有Excel用户名单之外的账号。");
		}


		/// <summary>
		/// 修改用户信息
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="trueName"></param>
		/// <param name="defaultSubjectID"></param>
		/// <param name="defaultCourseID"></param>
		/// <returns></returns>
		public static bool ModifyUserInfo(int userID, string trueName, int defaultSubjectID,
			int defaultCourseID)
		{
			// The subject and course IDs go through DBUtil.GetNull before binding, and the Chinese
			// name is bound as given. Returns true when the user row exists.
			string strQuery = "update UserInfo set CHINESENAME = @chinesname,DefaultSubjectID=@defaultSubjectID,COURSEID=@defaultCourseID where UserID =@userID";
			IDBHelper db = DBUtil.GetInstance();
			DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("userID", userID),
                    db.MakeInParam("chinesname", trueName),
                   db.MakeInParam("defaultSubjectID",DBUtil.GetNull(defaultSubjectID)),
                  db.MakeInParam("defaultCourseID",DBUtil.GetNull(defaultCourseID))
                    };
			if (db.ExecuteNonQuery(strQuery, paramArray) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}

		}

		/// <summary>
		/// 修改用户登录位置
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="loginPosition"></param>
		/// <returns></returns>
		public static bool ModifyLoginPosition(int userID, string loginPosition)
		{
			// Overwrites LoginPosition with the given text. Returns true when the user row exists.
			string strQuery = "update UserInfo set LoginPosition = @loginPosition where UserID =@userID";
			IDBHelper db = DBUtil.GetInstance();
			DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("userID", userID),
                    db.MakeInParam("loginPosition", loginPosition)

                    };
			if (db.ExecuteNonQuery(strQuery, paramArray) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 绑定手机号
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="phone"></param>
		/// <returns></returns>
		public static bool BindPhone(int userID, string phone) {
			IDBHelper db = DBUtil.GetInstance();
			// The phone is stored in encrypted form when encryption is on, matching how
			// GetUserByExtendAccount and the userPhone search key look it up.
			string strQuery = "update UserInfo set MOBILE=@MOBILE where UserID =@userID";
			//加密配置根据情况调整
			if (db.ExecuteNonQuery(strQuery, 
				db.MakeInParam("userID", userID),
				db.MakeInParam("MOBILE", EncryptUser(phone))
				) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 绑定Email
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="mail"></param>
		/// <returns></returns>
		public static bool BindMail(int userID, string mail) {
			IDBHelper db = DBUtil.GetInstance();
			// Mail is stored through EncryptUser for the same reason as BindPhone. Returns true
			// when the user row exists.
			string strQuery = "update UserInfo set MAIL=@MAIL where UserID =@userID";
			return db.ExecuteNonQuery(strQuery,
				db.MakeInParam("userID", userID),
				db.MakeInParam("MAIL", EncryptUser(mail))
				) > 0;
		}
		/// <summary>
		/// 绑定账号
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="account"></param>
		/// <param name="accountType"></param>
		/// <returns></returns>
		public static bool BindAccount(int userID, string account, int accountType)
		{
			IDBHelper db = DBUtil.GetInstance();
			string accountFieldStr = string.Empty;
			DbParameter param = null;
			// accountType selects one column: 1 (MOBILE) and 2 (MAIL) are encrypted, while 3 (QQ),
			// 4 (WEIXIN) and 5 (OPENID) are stored as given. Any other value leaves the SET clause
			// empty and param null, so the statement fails at the database instead of updating.
			if(accountType==1) { 
				accountFieldStr="MOBILE= @MOBILE";
				param=db.MakeInParam("MOBILE", EncryptUser(account));
			} else if(accountType==2) { 
				accountFieldStr="MAIL= @MAIL";
				param=db.MakeInParam("MAIL", EncryptUser(account));
			} else if(accountType==3) { 
				accountFieldStr="QQ= @QQ";
				param=db.MakeInParam("QQ", account);
			} else if(accountType==4) { 
				accountFieldStr="WEIXIN= @WEIXIN";
				param=db.MakeInParam("WEIXIN", account);
			} else if(accountType==5) { 
				accountFieldStr="OPENID= @OPENID";
				param=db.MakeInParam("OPENID", account);
			}

			string strQuery = "update UserInfo set "+ accountFieldStr +" where UserID =@userID";
			if (db.ExecuteNonQuery(strQuery, 
				db.MakeInParam("userID", userID),
				param) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 取消账号绑定
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="accountType"></param>
		/// <returns></returns>
		public static bool cancelAccountBind(int userID, int accountType)
		{
			IDBHelper db = DBUtil.GetInstance();
			string accountFieldStr = string.Empty;
			DbParameter param = null;
			// Clears the chosen column to an empty string rather than NULL. Only types 1 to 4 are
			// handled here. The empty Mobile and Mail values are written without EncryptUser.
			if(accountType==1) { 
				accountFieldStr="MOBILE= @MOBILE";
				param=db.MakeInParam("MOBILE", "");
			} else if(accountType==2) { 
				accountFieldStr="MAIL= @MAIL";
				param=db.MakeInParam("MAIL", "");
			}else if(accountType==3) { 
				accountFieldStr="QQ= @QQ";
				param=db.MakeInParam("QQ", "");
			}
			else if(accountType==4) { 
				accountFieldStr="WEIXIN= @WEIXIN";
				param=db.MakeInParam("WEIXIN", "");
			} 

			string strQuery = "update UserInfo set "+accountFieldStr+" where UserID =@userID";
			if (db.ExecuteNonQuery(strQuery, db.MakeInParam("userID", userID),param) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 修改最近登录时间
		/// </summary>
		/// <param name="userID"></param>
		/// <returns></returns>
		public static bool ModifyLastContacted(int userID)
		{
			// Stamps the server time as the user's last contact. Returns true when the user
			// exists.
			string strQuery = "update UserInfo set LastContacted=getdate()  where UserID =@userID";
			IDBHelper db = DBUtil.GetInstance();
			if (db.ExecuteNonQuery(strQuery, db.MakeInParam("userID", userID)) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 获取授权用户信息
		/// </summary>
		/// <param name="courseID"></param>
		/// <returns></returns>
		public static List<USERINFO> GetAccreditUser(int courseID)
		{
			// Returns users listed in CoursesUsers under courseID or under CourseID -1. Only
			// UserID and Name are filled, read from column positions 0 and 1.
			string strQuery = "select userid,[name] from UserInfo where UserID in (select UserID from CoursesUsers where CourseID = @courseID or CourseID =-1)";
			List<USERINFO> users = new List<USERINFO>();
			IDBHelper db = DBUtil.GetInstance();
			DataTable tbUser = new DataTable();
			db.Fill(tbUser, strQuery,
				db.MakeInParam("courseID", courseID));
			foreach (DataRow dr in tbUser.Rows)
			{
				USERINFO user = new USERINFO();
				user.UserID = Convert.ToInt32(dr[0]);
				user.Name = dr[1].ToString();
				users.Add(user);
			}
			return users;
		}
		/// <summary>
		/// 根据参数生成用户SQL查询部分
		/// </summary>
		/// <param name="searchParams"></param>
		/// <param name="sqlMain"></param>
		/// <returns></returns>
		public static string GetSQLSearchUserWhere(Dictionary<string,string> searchParams, out string sqlMain)
		{
			// Walks every dictionary entry and builds two outputs. sqlMain collects INNER JOINs to
			// userDetails, one alias ud<FieldID> per field. The returned text collects conditions
			// that each start with " and ". Callers must put sqlMain after "from UserInfo u" and
			// the conditions after a WHERE clause. Unknown keys are ignored, and text values have
			// their quotes doubled before being spliced into literals.
			string sqlWhere = string.Empty;
			sqlMain = string.Empty;
			// Records which detail fields already have a join, so a beginfield_ and endfield_ pair
			// on the same field shares one alias.
			List<int> fields = new List<int>();
			int fieldID = 0;

			foreach (KeyValuePair<string, string> kv in searchParams)
			{
	
				if (kv.Key == "userName")
				{
					string para = kv.Value.Replace("'", "''");
						sqlWhere = sqlWhere + " and u.name like '%" + para + "%' ";
				}
				else if (kv.Key == "trueName" || kv.Key == "chineseName")
				{
					string para = kv.Value.Replace("'", "''");
						sqlWhere = sqlWhere + " and u.chinesename like '%" + para + "%' ";
				}
				else if (kv.Key == "userNameOrTrueName")
				{
					string para = kv.Value.Replace("'", "''");
					sqlWhere = sqlWhere + " and (u.chinesename like '%" + para + "%' or u.name like '%" + para + "%')\n";
				}
				else if (kv.Key == "userCode")
				{
					string para = kv.Value.Replace("'", "''");

						// UserCode, MOBILE and MAIL hold encrypted text when encryption is on, so
						// the search text is encrypted before it goes into the LIKE pattern.
						sqlWhere = sqlWhere + " and u.usercode like '%" + EncryptUser(para) + "%' ";
				}
				else if (kv.Key == "userPhone")
				{
					string para = kv.Value.Replace("'", "''");
						sqlWhere = sqlWhere + " and u.MOBILE like '%" + EncryptUser(para) + "%' ";
				}
				else if (kv.Key == "userEmail")
				{
					string para = kv.Value.Replace("'", "''");
						sqlWhere = sqlWhere + " and u.MAIL like '%" + EncryptUser(para) + "%' ";
				}
				else if (kv.Key == "isLock")
				{
					// The presence of isLock alone limits results to locked users; its value is
					// never read.
					sqlWhere += " and u.Locked =1 ";
				}
				else if (kv.Key == "userGroupID" || "AdminGroupIDs".Equals(kv.Key))
				{
					// userGroupID and AdminGroupIDs both become the same group-membership filter.
					// An empty value or "root" adds nothing.
					if (!string.IsNullOrEmpty(kv.Value) && !"root".Equals(kv.Value))
					{
						sqlWhere = sqlWhere + " and u.userid in (select userid from groupuser where groupid in(" + 
							DALUtil.CheckIntArray(kv.Value) + ")) ";
					}
				}
				else if (kv.Key.Length >= "field_".Length && kv.Key.Substring(0,"field_".Length).Equals("field_"))
				{
					// The suffix must parse as an int, or Convert.ToInt32 throws. For key field_5
					// with value x, sqlMain gains " inner join userDetails ud5 on
					// u.userid=ud5.userid and ud5.FieldID=5 " and the conditions gain " and
					// ud5.value='x' ". The inner join drops users who have no value for field 5.
					fieldID  = Convert.ToInt32(kv.Key.Substring("field_".Length));
					fields.Add(fieldID);
					sqlMain += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
					string para = kv.Value.Replace("'", "''");
					sqlWhere = sqlWhere + " and ud" + fieldID + ".value='" + para + "' ";
				}
				else if (kv.Key.StartsWith("multifield_"))
				{
					if (!string.IsNullOrEmpty(kv.Value))
					{
						// An empty value adds nothing. Otherwise the comma list becomes quoted
						// literals through ToSqlStringList: "a,b" gives value in ('a','b' ).
						fieldID = Convert.ToInt32(kv.Key.Substring("multifield_".Length));
						fields.Add(fieldID);
						sqlMain += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
						sqlWhere = sqlWhere + " and ud" + fieldID + ".value in (" + ToSqlStringList(kv.Value) + " )";
					}
				}
                else if(kv.Key.Length >= "beginfield_".Length && kv.Key.Substring(0,"beginfield_".Length).Equals("beginfield_"))
                {                    
                    // Both bounds are written as quoted literals. A beginfield_7 and endfield_7
                    // pair reuses one ud7 join and produces value>='begin' and value<='end'. When
                    // value is a text column, the comparison runs character by character, so '10'
                    // sorts before '9'.
                    fieldID = Convert.ToInt32(kv.Key.Substring("beginfield_".Length));
                    if(!fields.Contains(fieldID))
                    {
                        fields.Add(fieldID);
                        sqlMain += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }                    
                    string para = kv.Value.Replace("'", "''");
                    sqlWhere = sqlWhere + " and ud" + fieldID + ".value>='" + para + "' ";
                }
                else if(kv.Key.Length >= "endfield_".Length && kv.Key.Substring(0,"endfield_".Length).Equals("endfield_"))
                {                    
                    fieldID = Convert.ToInt32(kv.Key.Substring("endfield_".Length));
                    if(!fields.Contains(fieldID))
                    {
                        fields.Add(fieldID);
                        sqlMain += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }                    
                    string para = kv.Value.Replace("'", "''");
                    sqlWhere = sqlWhere + " and ud" + fieldID + ".value<='" + para + "' ";
                }
				else if ("BranchGroupID".Equals(kv.Key,StringComparison.CurrentCultureIgnoreCase))
				{
					// The key is matched case-insensitively. The value must parse as an int, and 0
					// or less adds no branch filter.
					if (Convert.ToInt32(kv.Value) > 0) { 
			 			sqlWhere = sqlWhere + " and u.BranchGroupID=" + kv.Value;
					}
				}
				else if ("RoleID".Equals(kv.Key, StringComparison.CurrentCultureIgnoreCase))
				{
					// The key is matched case-insensitively, so a "roleID" key lands here too, and
					// the parsed int puts only digits into the SQL. A user matches through a
					// direct UserRole row or through a role of one of the user's groups.
					int roleID = Convert.ToInt32(kv.Value);
					sqlWhere = sqlWhere +" and (u.UserID in (select userid from UserRole where roleid="+roleID+") or u.UserID in (select UserID from GroupUser gu inner join GroupRole gr on gu.GroupID=gr.GroupID where gr.RoleID="+roleID+")  )";
				}
			}
			
			return sqlWhere;
		}

		public static List<USERINFO> GetAccreditUser(int start,int limit,string courseIDs,Dictionary<string,string> searchParams,string type, 
			string userIDs,out int count,int flag)
		{
			// Returns a page of users for course authorization, with the total in count. With type
			// "getPermissionsUserList" it lists users already assigned to every course in
			// courseIDs. Any other type lists candidates for batch assignment outside the userIDs
			// list. A flag above 0 checks AdminFlag, otherwise StudyFlag.
			string sqlWhere="";
			string sqlPaging = "";
			string sqlMain="";
			string sqlLimitUsers="";
			string sqlCount = "";
			string groupID = string.Empty;
			List<int> fields = new List<int>();
			List<USERINFO> users = new List<USERINFO>();
			userIDs = DALUtil.CheckIntArray(userIDs);
			courseIDs = DALUtil.CheckIntArray(courseIDs);
			
			sqlWhere = GetSQLSearchUserWhere(searchParams, out sqlMain);
			string courseFlagFilter = string.Empty;
			string flagOffFilter = string.Empty;

			if(flag>0)
			{	
				courseFlagFilter = " and AdminFlag=1 ";
				flagOffFilter = " or AdminFlag=0 ";
			}
			else
			{//学员
				courseFlagFilter = " and StudyFlag=1 ";
				flagOffFilter = " or StudyFlag=0 ";
			}
		
			
			if(type=="getPermissionsUserList")
			{
				string courseIDStr = string.Empty;

				string[] courseIDArray = courseIDs.Split(',');
				// Each course adds its own IN subquery joined by AND, so a user must be assigned
				// to every listed course. With a positive flag, "3,5" gives one subquery for
				// CourseID 3 with AdminFlag=1 and another for CourseID 5 with AdminFlag=1. Each
				// piece must parse as an int.
				for (int i = 0; i < courseIDArray.Length; i++)
				{ 
					if(i<1) { 
						courseIDStr +=" u.UserID in (select UserID from CoursesUsers where CourseID in ("+ Convert.ToInt32(courseIDArray[i]) +") "+courseFlagFilter+" ) ";
						
					} else { 
						courseIDStr += " and u.UserID in (select UserID from CoursesUsers where CourseID in (" + Convert.ToInt32(courseIDArray[i]) + ") " + courseFlagFilter + ") ";
					}
				}
	
				// limit is always written as TOP, so a limit of 0 returns no rows here, unlike
				// SearchUsers. The offset subquery repeats the course and search conditions; with
				// start 0 it selects no IDs and excludes nothing.
				sqlPaging = "select top "+limit+" u.userid,u.[name],u.usercode,u.chinesename from UserInfo u "
					+sqlMain+" where "+courseIDStr +" ";
				sqlPaging +=" and u.userid not in (select top "+start+" u.userid from UserInfo u "+sqlMain+" where "+courseIDStr+" "+sqlWhere+" order by u.userid )";
		
				sqlPaging += sqlWhere;
				sqlPaging += " order by u.userid";
				
				//获取总数
				sqlCount = " select count(*) number from UserInfo u " + sqlMain + " where " + courseIDStr + " ";
				sqlCount += sqlWhere;
			}
			//批量授权
			else
			{
				// Candidates are users not listed under CourseID -1 (or matching flagOffFilter)
				// and not in userIDs. The page and offset queries share these conditions so that
				// pages line up.
				sqlPaging = "select top "+limit+" u.userid,u.[name],u.usercode,u.chinesename from UserInfo u "+sqlMain+" where (u.UserID  not in (select UserID from CoursesUsers where CourseID =-1)  " + flagOffFilter + ") and u.UserID  not in (" + userIDs +") ";
				sqlPaging += sqlWhere;

				sqlLimitUsers = " and u.userid not in (select top " + start + " u.userid from UserInfo u " 
					+ sqlMain 
					+" where (u.UserID not in (select UserID from CoursesUsers where CourseID =-1) " + flagOffFilter + ") and u.UserID  not in (" + userIDs + ")"+ sqlWhere;
				
				sqlLimitUsers+=" order by u.userid )";

				sqlPaging =sqlPaging+ sqlLimitUsers + " order by u.userid";
				sqlCount = "select count(*) number from UserInfo u "+sqlMain+" where (u.UserID not in (select UserID from CoursesUsers where  CourseID =-1) " + flagOffFilter + ") and u.UserID  not in (" + userIDs + ") ";
				sqlCount += sqlWhere;
			}
		
			IDBHelper db = DBUtil.GetInstance();
			DataTable tbUser = new DataTable();
			db.Fill(tbUser, sqlPaging);

			// count uses the same joins and conditions without paging.
			count = Convert.ToInt32(db.ExecuteScalar(sqlCount));
			foreach (DataRow dr in tbUser.Rows)
			{
				USERINFO user = new USERINFO();
				user.UserID = Convert.ToInt32(dr["UserID"]);
				user.Name = dr["name"].ToString();
                user.UserCode = DecryptUser(dr["usercode"].ToString());
				user.ChineseName = dr["chinesename"].ToString();
				users.Add(user);
			}
			return users;
		}
		
		/// <summary>
		/// 通过搜索条件获取用户列表,str key="groupID","userName","trueName","userNameOrTrueName","userCode",roleID,AdminGroupIDs
		/// </summary>
		/// <param name="groupID"></param>
		/// <param name="dicParam"></param>
		/// <param name="onlyStudent"></param>
		/// <param name="start"></param>
		/// <param name="limit"></param>
		/// <param name="totalCount"></param>
		/// <returns></returns>
		public static List<USERINFO> SearchUsers(string groupID,Dictionary<string,string> dicParam
			, bool onlyStudent, int start,int limit,out int totalCount)
		{
			// Paged search with an explicit groupID and onlyStudent flag. It layers the same extra
			// conditions as SearchUserIDs on top of GetSQLSearchUserWhere, returns users ordered
			// by UserID, and puts the unpaged total in totalCount.
			string sqlWhere = string.Empty;
			string sqlMain = string.Empty;
			List<int> fields = new List<int>();
			sqlWhere = GetSQLSearchUserWhere(dicParam,out sqlMain);
			//注意这里让学生只能看到学生，管理员也不能看到学生
			if (dicParam.ContainsKey("AdminGroupIDs") && !onlyStudent)
			{
				if (!string.IsNullOrEmpty(dicParam["AdminGroupIDs"]))
				{
					sqlWhere = sqlWhere + " and u.userid in (select userid from groupuser where groupid in(" + DALUtil.CheckIntArray(dicParam["AdminGroupIDs"]) + ")) ";
				}
			}

			if (dicParam.ContainsKey("SearchUser"))
			{
				string para = dicParam["SearchUser"];
				para= para.Replace("'", "''");
				sqlWhere = sqlWhere + " and (u.Name like '%" + para +
					"%' or u.ChineseName like '%" + para + "%' or u.UserCode like '%" + EncryptUser(para) + "%' ) ";
				
			}

			
	
			if ( dicParam.ContainsKey("roleID"))
			{
				// As in SearchUserIDs, this repeats the role filter that GetSQLSearchUserWhere
				// already adds for the same key.
				sqlWhere = sqlWhere + " and (u.userid in (select userid from userrole where roleid=" + Convert.ToInt32(dicParam["roleID"]) + ") or u.userid in (select userid from groupuser gu1 inner join grouprole gr1 on gu1.groupid=gr1.groupid where gr1.roleid=" + Convert.ToInt32(dicParam["roleID"]) + ")) ";
			}
			
			if (!string.IsNullOrEmpty(groupID) && !"root".Equals(groupID))
			{
				sqlWhere = sqlWhere + " and u.userid in (select userid from groupuser where groupid in(" + 
					DALUtil.CheckIntArray(groupID) + ")) ";
			}

			// Right 71 must be granted through a role of the user or of one of the user's groups.
			// The AdminGroupIDs block above is skipped in this case.
			if (onlyStudent)
			{
				//修改为只取有该权限的角色参与显示学生权限;
				sqlWhere += " and \n"+
						"( exists ( select userid from userrole ur inner join rolesrights rr1 on ur.roleid=rr1.roleid"
						+ " where rr1.rightid=71 and ur.userid=u.userid)\n"
						+ " or \n" +
						" exists (select userid from groupuser gu inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid "
						+ " where rr2.rightid=71 and gu.userid=u.userid)\n" +
						")\n";

			}
			string sqlPaging = "Select  ";
			if (limit > 0)
			{
				sqlPaging = sqlPaging + " Top " + limit;
			}
			sqlPaging += " u.UserID,u.Name,u.ChineseName,u.DefaultSubjectID,u.COURSEID, u.LastUpdated,u.Created,u.CreateID,u.UserCode,u.Locked,u.LoginPosition,u.LastContacted,u.MOBILE,u.MAIL from UserInfo u " + sqlMain + " where 1=1 ";
			sqlPaging += sqlWhere;
			if (start > 0)
			{
				// Same offset scheme as the dictionary-driven GetUsersByGroupIDs: the subquery
				// repeats sqlMain and sqlWhere so the excluded IDs come from the same ordered set.
				sqlPaging = sqlPaging + " and u.UserID not in( select top " + start.ToString() + " u.userid from UserInfo u " + sqlMain + " where 1=1 " + sqlWhere + " order by u.userid )";
			}
			sqlPaging += " order by u.userid";
			string sqltotalCount = "Select count(*) number from UserInfo u " + sqlMain + " where 1=1 ";
			sqltotalCount += sqlWhere;

			IDBHelper db = DBUtil.GetInstance();
			DataTable tbUser = new DataTable();
			db.Fill(tbUser, sqlPaging);
			totalCount = Convert.ToInt32(db.ExecuteScalar(sqltotalCount));
			List<USERINFO> users = new List<USERINFO>();
			foreach (DataRow dr in tbUser.Rows)
			{
				USERINFO u = new USERINFO();
				u.UserID = Convert.ToInt32(dr["UserID"]);
				u.Name = dr["Name"].ToString();
				u.ChineseName = DBUtil.DB2Value(dr["ChineseName"], "").ToString();
				u.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(dr["DefaultSubjectID"], 0));
				u.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(dr["COURSEID"], 0)); 
				u.Lastupdated = Convert.ToDateTime(dr["LastUpdated"]);
				u.LastContacted = DBUtil.DBDateTime2Null(dr["LastContacted"]);
				u.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
				u.UserCode = DecryptUser(dr["UserCode"].ToString());
				u.Locked = Convert.ToBoolean(DBUtil.DB2Value(dr["Locked"], false));
				u.Mobile = DecryptUser(DBUtil.DB2Value(dr["MOBILE"], "").ToString());
				u.Mail = DecryptUser(DBUtil.DB2Value(dr["MAIL"], "").ToString());
				users.Add(u);
			}
			return users;
		}

		/// <summary>
		/// 【学霸榜排行】 根据做题数量排序
		/// </summary>
		/// <returns></returns>
		public static DataTable GetUserStudyRank(int BranchGroupID)
		{
			IDBHelper db = DBUtil.GetInstance();
			DataTable tbUser = new DataTable();
			string sqlWhere = string.Empty;
			if (BranchGroupID > 0)
			{
				// A BranchGroupID above 0 filters the USERINFO rows.
				sqlWhere = " where BranchGroupID = " + BranchGroupID;
			}
			// Returns the top 100 users by doneProblemCount from View_StudyRank, highest first.
			// Ties are returned in no set order.
			string sqlPaging = "select top 100 u.USERID,u.NAME,u.CHINESENAME,v_rank.doneProblemCount from USERINFO u inner join [View_StudyRank] v_rank on u.USERID=v_rank.userid " + sqlWhere;
			sqlPaging += " order by doneProblemCount desc";
			db.Fill(tbUser, sqlPaging);
			return tbUser;
		}


        #region 移动端设备绑定方法
        /// <summary>
        /// 获取移动端绑定账户,设备号表
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetUserDeviceDic() {
            // Maps each bound name to its device. Dictionary.Add throws ArgumentException if
            // userDeviceBind holds the same name twice, so the table is expected to keep one row
            // per name, which AddUserDevice maintains.
            IDBHelper db = DBUtil.GetInstance();
            DataTable tbValue = new DataTable();
            string sqlstr = "select name,device from userDeviceBind";
            db.Fill(tbValue, sqlstr);
            Dictionary<string, string> dicValue = new Dictionary<string, string>();
            foreach(DataRow dr in tbValue.Rows) { 
                dicValue.Add(dr["name"].ToString(), dr["device"].ToString());
            }
            return dicValue;
        }
        /// <summary>
        /// 新增或者更新用户客户端登录绑定
        /// </summary>
        /// <param name="name"></param>
        /// <param name="device_uuid"></param>
        /// <returns></returns>
        public static bool AddUserDevice(string name,string device_uuid) {
            // A single statement inserts the binding when the name has none and otherwise replaces
            // the device. Each name keeps at most one device, and rebinding moves the name to the
            // new device.
            string sqlstr = "if not exists (select name from userDeviceBind where name=@name) insert into userDeviceBind (name,device,updated) values (@name,@device,getdate()) ";
            sqlstr += " else update userDeviceBind set device=@device,Updated=getdate() where name=@name";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("name", name),
                    db.MakeInParam("device",device_uuid)
                    };
            if (db.ExecuteNonQuery(sqlstr, paramArray) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 删除设备
        /// </summary>
        /// <param name="device_uuid"></param>
        /// <returns></returns>

        public static bool DelUserDevice(string device_uuid)
        {
            // An empty name means every binding of this device is removed, whatever the user.
            return DelUserDevice(string.Empty, device_uuid);
        }
        /// <summary>
        /// 删除客户端登录绑定信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="device_uuid"></param>
        /// <returns></returns>
        public static bool DelUserDevice(string name, string device_uuid)
        {
            // With a name, only that user's binding to the device is removed; an empty name
            // switches to the device-only form. Both parameters are bound in either case, even
            // when the SQL uses only @device.
            string sqlstr = " delete userDeviceBind where name=@name and device=@device ";
            if (string.IsNullOrEmpty(name))
            {
                sqlstr = " delete userDeviceBind where device=@device ";
            }

            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("name", name),
                    db.MakeInParam("device",device_uuid)
                    };
            if (db.ExecuteNonQuery(sqlstr, paramArray) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// 批量修改用户科目和课程信息
        /// </summary>
        /// <param name="userIDs"></param>
        /// <param name="defaultSubjectID"></param>
        /// <param name="defaultCourseID"></param>
        /// <returns></returns>
        public static bool ModifyBulkUsersDefaultSubjectCourse(List<int> userIDs, int defaultSubjectID, int defaultCourseID)
        {
            string strUserIDs = DALUtil.Join(",", userIDs);
            if (!string.IsNullOrEmpty(strUserIDs)) {
                // Zero means "leave that column unchanged". Nothing runs and false is returned
                // when the ID list is empty or both IDs are 0. With subject 0 and course 8 the SET
                // clause is just "CourseID=@defaultCourseID"; with both set it is
                // "DefaultSubjectID=@defaultSubjectID ,CourseID=@defaultCourseID".
                if (defaultSubjectID != 0 || defaultCourseID != 0) {
                    IDBHelper db = DBUtil.GetInstance();
                    List<DbParameter> paramArray = new List<DbParameter>();

                    string setField = string.Empty;
                    if (defaultSubjectID != 0)
                    {
                        setField = "DefaultSubjectID=@defaultSubjectID";
                        paramArray.Add(db.MakeInParam("defaultSubjectID", defaultSubjectID));
                    }
                    if (defaultCourseID != 0)
                    {
                        setField += (string.IsNullOrEmpty(setField) ? "" : " ,") + "CourseID=@defaultCourseID";

                        paramArray.Add(db.MakeInParam("defaultCourseID", defaultCourseID));
                    }
                    string strQuery = "update UserInfo set " + setField + " where UserID in (" + strUserIDs + ")";
                    db.ExecuteNonQuery(strQuery, paramArray.ToArray());
                    // true reports that the update ran, not that any row changed.
                    return true;

                }
            }
            return false;
        }
		/// <summary>
		/// 判断用户当前是否处于考试中
		/// </summary>
        [Obsolete]
		public static bool IsInExaming(int userID)
		{
			// Counts this user's uncommitted test arrangements whose window is open now, and
			// returns true when there is at least one.
			string isShowPractice=ConfigService.GetConfig(ConfigService.Practice_ShowPracticeBeforeExam);
			// Number of minutes before the start at which a test already counts. It defaults to 40
			// when the config is empty and must parse as an int otherwise.
			int minutesBeforeBegin=40;
			string minuteBeforeBeginStr=ConfigService.GetConfig(ConfigService.Test_PrepareExamMinitues);
			if(!string.IsNullOrEmpty(minuteBeforeBeginStr))
			{
				minutesBeforeBegin=Convert.ToInt32(minuteBeforeBeginStr);
			}
			// The window runs from TestBeginTime minus the lead minutes to TestEndTime plus the
			// student's AddTime: begin 9:00, lead 40, end 10:00 and AddTime 15 give 8:20 to 10:15.
			// RegStatus must be 0 or more for tests without a fee and above 0 for tests with one.
			// testmode must be 0 or more and not 30.
			string strQuery = "select count(ta.TestArrangeID) from teststudent ts inner join testarrange ta on ts.TestArrangeID=ta.TestArrangeID "
				+" inner join TestSetting st on ts.paperid=st.paperid\n where st.testmode>=0 and st.testmode!=30"+
				" and ((isnull(st.regFee,0)=0 and ts.RegStatus>=0)"
				+" or (st.regFee>0 and ts.RegStatus>0) ) and getdate()>dateadd(minute,-"
				+minutesBeforeBegin+",ta.TestBeginTime) and "
				+" getdate()< dateadd(MINUTE,isnull(ts.AddTime,0),ta.TestEndTime) and ts.StudentUserID=@userid and (ts.CommitStatus = 0 or ts.CommitStatus is null)";

			// When this config value is "1", free-start arrangements count only after the student
			// has a begintime, while fixed-start ones count as before.
			if("1".Equals(isShowPractice)) {
				strQuery+=" and ((ta.IsFreeTimeStart=1 and ts.begintime is not null) or ta.IsFreeTimeStart=0)";
			}
			IDBHelper db=DBUtil.GetInstance();
			int count=Convert.ToInt32(db.ExecuteScalar(strQuery,db.MakeInParam("userid",userID)));
			return count>0;
		}
		/// <summary>
		/// 批量获取学员的用户组信息
		/// </summary>
		/// <param name="userIDs"></param>
		/// <returns></returns>
		public static DataTable GetGroupUserByUserIDs(string userIDs)
		{
			// An empty list becomes "0", so DALUtil.CheckIntArray never receives an empty string.
			// The query returns one row per user-group membership, with the group's parent and
			// name.
			if (string.IsNullOrEmpty(userIDs))
			{
				userIDs = "0";
			}
			string strQuery = "select gu.UserID,g.GroupID ,g.ParentGroupID ,g.Name as GroupName " 
                +" from GroupInfo g inner join GroupUser gu on gu.GroupID =g.GroupID " 
				+" where UserID in ("+DALUtil.CheckIntArray(userIDs)+")";
			IDBHelper db = DBUtil.GetInstance();
			DataTable tb = new DataTable();
			db.Fill(tb, strQuery);
			return tb;


		}
        /// <summary>
        /// 获取管理用户ID集合
        /// </summary>
        /// <returns></returns>
        public static List<int> GetAdminUserIDList() {

            // Returns users holding role 0 directly through UserRole or through a role of one of
            // their groups. Each user appears once because the EXISTS tests do not multiply rows.
            string strQuery = @"select UserID from USERINFO u where exists (select userid from UserRole ur where ur.RoleID=0 and ur.userid=u.userid) or exists(select userid from GroupUser gu inner join GroupRole gr on gu.groupid=gr.groupid where gr.roleID=0 and gu.userid=u.userid ) ";

            IDBHelper db = DBUtil.GetInstance();
            List<int> userIDs = new List<int>();
            DataTable tb = new DataTable();
            db.Fill(tb, strQuery);
            foreach (DataRow dr in tb.Rows) { 
                userIDs.Add(Convert.ToInt32(dr[0]));
            }
            return userIDs;
        }
		/// <summary>
		/// 获取首选学科，首选课程，如果没有，获取排名第一的
		/// </summary>
		/// <param name="userIDs"></param>
		/// <returns></returns>
		public static DataTable GetDefaultSubjectCourseByUserIDs(string userIDs)
		{
			// Left joins keep users who have no course or subject. When DefaultSubjectID is NULL,
			// the subject falls back to the single SUBJECTID above 0 picked by TOP 1. A
			// DefaultSubjectID that matches no subject still yields a row, with NULL subject
			// columns.
			string strQuery = "select u.USERID,s.subjectid as DefaultSubjectID,s.NAME as SubjectName,c.courseid,c.NAME as CourseName "
                +" from userinfo u " 
				+" left join course c on c.courseid=u.courseid " 
				+" left join SUBJECT s on s.SUBJECTID =u.DefaultSubjectID "
				+"  or (u.DefaultSubjectID is null and s.SUBJECTID =(select top 1 SUBJECTID from SUBJECT where SUBJECTID>0 )) "
				+" where u.UserID in ("+DALUtil.CheckIntArray(userIDs)+")";
			IDBHelper db = DBUtil.GetInstance();
			DataTable tb = new DataTable();
			db.Fill(tb, strQuery);
			return tb;


		}
		/// <summary>
		/// 数据库备份
		/// </summary>
		/// <param name="pBackPath"></param>
		public static void BackUpDataBase(string pBackPath)
		{
			IDBHelper db = DBUtil.GetInstance();
			// The database name comes from the current connection. Quotes in the path are doubled
			// so it stays inside the disk literal, and a null path becomes an empty one. WITH INIT
			// overwrites the backup sets already in the target file, and the path is resolved on
			// the database server.
			string strBackSQL = "backup database " + db.GetDbConnection().Database + " to disk='" + (pBackPath ?? "").Replace("'", "''") + "' with init";
			db.ExecuteNonQuery(strBackSQL);

		}

		/// <summary>
		/// Writes the bytes and the type in one update, so readers that derive HasPhoto from
		/// PhotoType see both change together. A null image or type goes through DBUtil.GetNull.
		/// Returns true once the update returns, without checking a row count.
		/// </summary>
		public static bool SaveUserPhoto(int userID, byte[] image,string photoType) {
			IDBHelper db = DBUtil.GetInstance();
			DbParameter[] paramArray = new DbParameter[] {
                    db.MakeInParam("userID", userID),
                    db.MakeInParam("photo", DBUtil.GetNull(image)),
					db.MakeInParam("photoType",DBUtil.GetNull(photoType))
            };
			string strQuery = "update UserInfo set Photo=@photo,PhotoType=@photoType where UserID=@userID";
			db.ExecuteNonQuery(strQuery, paramArray);
            return true;
		}
		public static byte[] GetUserPhoto(int userID, out string photoType) {
            string strQuery = "select Photo,PhotoType from UserInfo where UserID=@userID";
			IDBHelper db = DBUtil.GetInstance();
			// photoType is cleared first so it is empty whenever null is returned: either no such
			// user exists or Photo is NULL.
			photoType = "";
			using (IDataReader iReader = db.ExecuteReader(strQuery,
				db.MakeInParam("userID", userID)))
			{
				if (iReader.Read())
				{
					byte[] image = null;

					if (!DBNull.Value.Equals(iReader["Photo"]))
					{
						image = (byte[])iReader["Photo"];
						photoType = iReader["PhotoType"].ToString();
					}
					
					iReader.Close();
					iReader.Dispose();
					return image; 
				}
				else
				{
					iReader.Close();
					iReader.Dispose();
				}
			}
			return null;
		}
        #region 获取用户列表展示字段信息,包括字段值
        /// <summary>
        /// 获取用户完整的任意字段的值列表,包括用户组、角色和扩展字段
        /// </summary>
        /// <param name="userIDs"></param>
        /// <returns></returns>
        public static DataTable GetUserDisplayFieldsByUserIDs(List<int> userIDs) {
            // Uses the same temp-table pattern as GetUsers, but the base columns are only userid,
            // name, chinesename and usercode. These are followed by comma-joined GroupIDs and
            // RoleIDs and one Field_<FieldID> column per detail field. usercode is returned as
            // stored, without DecryptUser. Non-SqlClient providers get an empty table.
            DataTable tb = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (DBUtil.ProviderName.Equals("System.Data.SqlClient"))
            {
                //写入列表
                IDbTransaction tran = dbHelper.BeginTransaction();
                // Created inside the transaction started above so that the bulk copy, the selects
                // and the drop all see it in the same session.
                dbHelper.ExecuteNonQuery("create table #UserIDs(UserID int not null)");
                IDbConnection conn = dbHelper.GetDbConnection();

                DataTable userIDTable = new DataTable();
                userIDTable.Columns.Add("UserID", typeof(Int32));
                foreach (int id in userIDs)
                {
                    userIDTable.Rows.Add(id);
                }
                SqlBulkCopy copy = new SqlBulkCopy(conn as SqlConnection, SqlBulkCopyOptions.Default, tran as SqlTransaction);
                copy.DestinationTableName = "#UserIDs";
                copy.BatchSize = 100;

                SqlBulkCopyColumnMapping map = new SqlBulkCopyColumnMapping("UserID", "UserID");
                copy.ColumnMappings.Add(map);
                copy.WriteToServer(userIDTable);

                //开始取之前用户信息表(实体)内容
                string selectUserInfoStr = "select u.userid,u.name,u.chinesename,u.usercode" +
                    " from userinfo u where u.userid in (select userID from #UserIDs)";
                dbHelper.Fill(tb, selectUserInfoStr);

                //加入统计字段集,通过或者循环行输入统计数字
                tb.Columns.Add("GroupIDs");
                tb.Columns.Add("GroupNames");
                tb.Columns.Add("RoleIDs");
                tb.Columns.Add("RoleNames");

                //用户组
                selectUserInfoStr = "select GroupID,UserID from GroupUser where UserID in (select userID from #UserIDs)";
                DataTable dtBelongGroups = new DataTable();
                dbHelper.Fill(dtBelongGroups, selectUserInfoStr);

                //用户角色
                selectUserInfoStr = "select UserID,roleid from UserRole where userid in (select userid from #UserIDs) " + Environment.NewLine +
                    " union " + Environment.NewLine +
                    " select gu.userID,gr.RoleID from GroupUser gu inner join GroupRole gr on gu.GroupID = gr.GroupID " + Environment.NewLine +
                    " where userid in (select userid from #UserIDs) ";
                DataTable dtBelongRoles = new DataTable();
                dbHelper.Fill(dtBelongRoles, selectUserInfoStr);

                //用户其它可选字段(根据userid和FieldID相关联)
                selectUserInfoStr = "select userid,fieldid,value from userdetails where userid in (select userid from #UserIDs) ";
                DataTable dtFieldValues = new DataTable();
                dbHelper.Fill(dtFieldValues, selectUserInfoStr);

                // Field columns are added before the row loop so every user row has them, even
                // when empty.
                foreach (UserDetailFields field in UserDetailsService.GetAllUserDetailFields())
                {
                    
                    tb.Columns.Add("Field_" + field.FieldID);
                }
                foreach (DataRow row in tb.Rows)
                {
                    string groupIDs = string.Empty;
                    string groupNames = string.Empty;
                    foreach (DataRow belongGroup in dtBelongGroups.Select("UserID=" + row["UserID"].ToString()))
                    {
                        groupIDs += belongGroup["GroupID"].ToString() + ",";
                    }
                    if (groupIDs.EndsWith(","))
                    {
                        groupIDs = groupIDs.TrimEnd(',');
                    }
                    row["GroupIDs"] = groupIDs;

                    string roleIDs = string.Empty;
                    string roleNames = string.Empty;
                    foreach (DataRow belongRole in dtBelongRoles.Select("UserID=" + row["UserID"].ToString()))
                    {
                        roleIDs += belongRole["RoleID"].ToString() + ",";
                    }
                    roleIDs = roleIDs.TrimEnd(',');
                    row["roleIDs"] = roleIDs;
                    foreach (DataRow fieldValue in dtFieldValues.Select("UserID=" + row["UserID"].ToString()))
                    {
                        //fieldid就是可以区分字段的唯一id
                        row["Field_" + fieldValue["FieldID"].ToString()] = DBUtil.DB2Value(fieldValue["Value"], "").ToString();
                    }
                }

                // Dropped before the commit so a later call in this session can create #UserIDs
                // again.
                dbHelper.ExecuteNonQuery("drop table #UserIDs");
                dbHelper.CommitTransaction();
            }
            return tb;
		}
        #endregion 
        #region 通用方法(获取用户关键信息列表)
        /// <summary>
        /// 通过列表获取用户基本信息表(目前是新建临时表方式)
        /// </summary>
        /// <param name="userIDs"></param>
        /// <returns></returns>
        public static DataTable GetUserInfoByUserIDs(List<int> userIDs) {
            // Fetches the key columns of the listed users, including the password hash, through
            // the #UserIDs temp table, then decrypts UserCode, Mobile and Mail in place. On other
            // providers the table stays empty and the decrypt loop does nothing.
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable tb = new DataTable();
            
                if (DBUtil.ProviderName.Equals("System.Data.SqlClient"))
                {
                    //写入列表
                    IDbTransaction tran = dbHelper.BeginTransaction();
                    dbHelper.ExecuteNonQuery("create table #UserIDs(UserID int not null)");
                    IDbConnection conn = dbHelper.GetDbConnection();

                    DataTable userIDTable = new DataTable();
                    userIDTable.Columns.Add("UserID", typeof(Int32));
                    foreach (int id in userIDs) {
                        userIDTable.Rows.Add(id);
                    }
                    SqlBulkCopy copy = new SqlBulkCopy(conn as SqlConnection, SqlBulkCopyOptions.Default, tran as SqlTransaction);
                    copy.DestinationTableName = "#UserIDs";
                    copy.BatchSize = 100;

                    SqlBulkCopyColumnMapping map = new SqlBulkCopyColumnMapping("UserID", "UserID");
                    copy.ColumnMappings.Add(map);
                    copy.WriteToServer(userIDTable);

                    //开始取之前用户信息表(实体)内容
                    string selectUserInfoStr = "select u.userid,u.name,u.chinesename,u.usercode"+
                        ",Password,u.CreateID,u.Created,u.LastContacted,u.Lastupdated,u.locked,u.Mobile,u.Mail,u.OPENID,u.BranchGroupID"+
                        " from userinfo u where u.userid in (select userID from #UserIDs)";
                    dbHelper.Fill(tb, selectUserInfoStr);

                    dbHelper.ExecuteNonQuery("drop table #UserIDs");
                    dbHelper.CommitTransaction();
                }
            foreach(DataRow dr in tb.Rows) { 
                // When no exact name match exists, DataRow column lookup ignores case, so
                // "UserCode" finds the usercode column from the SELECT.
                dr["UserCode"]=DecryptUser(dr["UserCode"].ToString());
                dr["Mobile"] = DecryptUser(DBUtil.DB2Value(dr["Mobile"], "").ToString());
                dr["Mail"] = DecryptUser(DBUtil.DB2Value(dr["Mail"], "").ToString());
            }
            return tb;
        }
        #endregion
		/// <summary>
		/// 将逗号分隔的值列表转换为SQL字符串常量列表
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		private static string ToSqlStringList(string values)
		{
			// Turns a comma list into quoted SQL literals. Each piece is trimmed; a piece that is
			// already quoted is unwrapped and its doubled quotes restored; then every quote is
			// doubled and the piece is wrapped again. "a, 'b''c' ,d" gives 'a','b''c','d'. Commas
			// inside values are split on as well, and an empty string yields ''.
			List<string> items = new List<string>();
			foreach (string part in values.Split(','))
			{
				string item = part.Trim();
				if (item.Length >= 2 && item.StartsWith("'") && item.EndsWith("'"))
				{
					item = item.Substring(1, item.Length - 2).Replace("''", "'");
				}
				items.Add("'" + item.Replace("'", "''") + "'");
			}
			return string.Join(",", items.ToArray());
		}
		private static string UnEncrypt(String password)
		{
			// Reads the input two hex digits at a time and turns each pair into one char, the
			// inverse of Encrypt for character codes up to 0xFF: "4142" gives "AB". An odd length
			// makes Substring throw on the last pair, and a non-hex pair makes int.Parse throw.
			int tmpInt = 0;

			string target = null;
			target = "";
			int j = 0;

			for (j = 0; j < password.Length; j = j + 2)
			{
				tmpInt = int.Parse(password.Substring(j, 2), System.Globalization.NumberStyles.HexNumber);
				target = target + Convert.ToChar(tmpInt).ToString();
			}//--for
			return target;
		}
		private static string Encrypt(string strPWD)
		{
			// Writes each char's code as lowercase hex with at least two digits: "AB" gives
			// "4142". Codes above 0xFF produce more digits, which UnEncrypt does not read back as
			// one char. An empty input leaves target null, so null is returned.
			int num = 0;

			string target = null;
			for (num = 0; num < strPWD.Length; num++)
			{
				char c = strPWD[num];
				target += string.Format("{0:x2}", (int)c);
			}//--for
			return target;

		}

		/// <summary>
		/// 获取字符串的MD5哈希码
		/// </summary>
		/// <param name="input"></param>
		/// <returns>返回MD5哈希码结果</returns>
		private static string GetMD5Hash(string input)
		{
			// Hashes the UTF-8 bytes and writes each of the 16 digest bytes as two lowercase hex
			// digits, giving the 32-character string stored in the Password column. Every path
			// that sets or checks a password must pass in the same "strippedName:password" text.
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] bts = Encoding.UTF8.GetBytes(input); ;
			bts = md5.ComputeHash(bts);
			StringBuilder sb = new StringBuilder();
			foreach (byte b in bts)
			{
				sb.Append(b.ToString("x2").ToLower());
			}
			return sb.ToString();
		}
	}
}
