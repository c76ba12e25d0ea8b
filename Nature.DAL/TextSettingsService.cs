/*
 * Stores per-user text settings in UserTextSettings, where each row has a SettingID, a user, a
 * name and a settings text. UpdateOrInsertTextSetting writes a row whose name is the empty string,
 * while the style methods list, read, add, rename and delete rows by SettingID. Every method
 * builds its own helper and statement and shares no state with the others.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.Model;
using Nature.DAL.Util;

namespace Nature.DAL
{
    public class TextSettingsService
    {
        /// <summary>
        /// ExecuteScalar returns the first column of the first matching row, or null when none
        /// matches; Convert.ToBoolean turns null into false and a numeric value into true when it
        /// is not zero.
        /// </summary>
        public static bool IsExist(int userid)
        {
            string strSql = "select * from UserTextSettings where UserID=@UserID";
            IDBHelper dbHelper = DBUtil.GetInstance();

            return Convert.ToBoolean(dbHelper.ExecuteScalar(strSql, dbHelper.MakeInParam("UserID", userid)));
        }

        /// <summary>
        /// 读
        /// </summary>
        /// <param name="Userid"></param>
        /// <returns></returns>
        public static UserTextSetting LoadTextSettings(int Userid)
        {
            // A user may have several rows, empty-named and named, and only the first row the
            // reader returns is mapped.
            string strSql = "select SettingID,UserID,Name,Settings from UserTextSettings where UserID=@UserID";
            IDBHelper dbHelper = DBUtil.GetInstance();

            UserTextSetting userTextSetting = new UserTextSetting();
            using (IDataReader reader = dbHelper.ExecuteReader(strSql, dbHelper.MakeInParam("UserID", Userid)))
            {
                if (reader.Read())
                {
                    userTextSetting.Settingid = Convert.ToInt32(reader["SettingID"]);
                    userTextSetting.Userid = Convert.ToInt32(reader["UserID"]);
                    userTextSetting.Name = Convert.ToString(reader["Name"]);
                    userTextSetting.Settings = Convert.ToString(reader["Settings"]);

                    return userTextSetting;
                }
                else
                {

                    reader.Close();
                    reader.Dispose();
                    // Returns null when the user has no row.
                    return null;
                }
            }
        }
        /// <summary>
        /// 修改文字大小
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="xml"></param>
        /// <param name="rand"></param>
        /// <returns></returns>
        public static bool UpdateOrInsertTextSetting(int userid, string xml,int rand)
        {
            string strSql="";
            string updateSql="";
            // A positive rand updates only the user's empty-name row and returns false when that
            // row does not exist; zero or a negative value always inserts a new empty-name row.
            if (rand > 0)
            {
                updateSql = "update usertextsettings set Settings=@Settings where userid=@userid and [name]=''";
                IDBHelper updateHelper = DBUtil.GetInstance();
                DbParameter[] parm = new DbParameter[] 
            {
                updateHelper.MakeInParam("userid",userid),
                updateHelper.MakeInParam("Settings",xml),
            };
                if (updateHelper.ExecuteNonQuery(updateSql, parm) > 0)
                {
                    return true;
                }
                else return false;

            }
            // Each insert adds another empty-name row for the user, since nothing checks for an
            // existing one here.
            strSql = "insert into usertextsettings(userid,[name],settings) values(@userid,'',@settings)";
            IDBHelper dbHelper = DBUtil.GetInstance();
                DbParameter[] parameter = new DbParameter[] 
            {
                dbHelper.MakeInParam("userid",userid),
                dbHelper.MakeInParam("Settings",xml),
            };
                if (dbHelper.ExecuteNonQuery(strSql, parameter) > 0 )
                {
                    return true;
                }
                return false;
        }
        #region 字体样式数据操作
        /// <summary>
        /// 获取字体样式
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <returns>字典数据</returns>
        public static Dictionary<int, string> GetTextSetingsListByUserID(int userID)
        {
            // The list includes every row of the user, including the empty-name one written by
            // UpdateOrInsertTextSetting.
            string strSql = "select settingid,[name] from UserTextSettings where userID = @userID";

            Dictionary<int, string> dlist = new Dictionary<int, string>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            System.Data.DataTable data = new System.Data.DataTable();
            dbHelper.Fill(data, strSql, dbHelper.MakeInParam("userID", userID));

            foreach (System.Data.DataRow row in data.Rows)
            {
                // Columns are read by position, 0 for settingid and 1 for name; Dictionary.Add
                // throws if the same settingid appears twice.
                dlist.Add(Convert.ToInt32(row[0]), row[1].ToString());
            }

            return dlist;
        }

        /// <summary>
        /// 获取一个字体样式
        /// </summary>
        /// <param name="settingID">字体样式编号</param>
        /// <returns>样式内容</returns>
        public static string GetTextSettingsByID(int settingID)
        {
            string strSql = "select settings from UserTextSettings where settingID = @settingID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader reader = dbHelper.ExecuteReader(strSql, dbHelper.MakeParameters("settingID", settingID)))
            {
                if (reader.Read())
                {
                    // Returns the settings text of the first matching row; a NULL column gives an
                    // empty string, since DBNull converts to "".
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

        /// <summary>
        /// 添加字体样式
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="name">样式名称</param>
        /// <param name="settings">样式内容</param>
        /// <returns>返回新增项的主键值</returns>
        public static int AddTextSettings(int userID,string name,string settings)
        {
            string strSql = "insert into UserTextSettings (userID,[name],settings) values (@userID,@name,@settings)";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("userID",userID),
                dbHelper.MakeInParam("name",name),
                dbHelper.MakeInParam("settings",settings),
            };

            // Appending SELECT @@IDENTITY in the same batch makes ExecuteScalar return the
            // identity value created by the insert, which becomes the method's result.
            strSql += " SELECT @@IDENTITY";

            return Convert.ToInt32(dbHelper.ExecuteScalar(strSql, parameters));
        }

        public static bool ModifyTextSettings(int settingID,string name,string settings)
        {
            string strSql = "update UserTextSettings set [name]=@name,settings=@settings where settingID=@settingID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("name",name),
                dbHelper.MakeInParam("settings",settings),
                dbHelper.MakeInParam("settingID",settingID),
            };

            // True only when a row with this settingID was changed; an unknown id gives false.
            if (dbHelper.ExecuteNonQuery(strSql, parameters) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Deletes a single style by settingID and reports false when nothing matched.
        /// </summary>
        public static bool DelType(int settingID)
        {
            string strSql = "delete from UserTextSettings where settingID=@settingID";

            IDBHelper dbHelper = DBUtil.GetInstance();

            if (dbHelper.ExecuteNonQuery(strSql, dbHelper.MakeInParam("settingID", settingID)) > 0)
                return true;

            return false;
        }
        #endregion

    }
}
