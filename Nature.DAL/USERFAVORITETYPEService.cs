using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Nature.DAL.Util;
using Nature.Model;
using Nature.Common;
namespace Nature.DAL
{
    /// <summary>
    /// Named, coloured favourite categories that each user defines; FavoriteID is what
    /// UserProblem.FavoriteID refers to.
    /// </summary>
    public class USERFAVORITETYPEService
    {
        /// <summary>
        /// 得到收藏类型
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static List<USERFAVORITETYPE> GetFavoriteTypes(int userID)
        {
            string sql = "select FavoriteID,UserID,Name,color from UserFavoriteType where userID=@userID";
            IDBHelper helper = DBUtil.GetInstance();


            List<USERFAVORITETYPE> favoriteTypes = new List<USERFAVORITETYPE>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeParameters("userID", userID));
            foreach (DataRow theRow in dt.Rows)
            {
                USERFAVORITETYPE type = new USERFAVORITETYPE();
                // Columns are read by position, so the SELECT column order must stay FavoriteID,
                // UserID, Name, color.
                type.FavoriteID = Convert.ToInt32(theRow[0]);
                type.UserID = Convert.ToInt32(theRow[1]);
                type.Name = theRow[2].ToString();
                type.Color = theRow[3].ToString();
                favoriteTypes.Add(type);
            }
            return favoriteTypes;

        }
        /// <summary>
        /// 通过分类ID得到使用
        /// </summary>
        public static USERFAVORITETYPE GetFavoriteTypeByID(int favoriteID)
        {
            string sql = "select FavoriteID,UserID,Name,color from UserFavoriteType where FavoriteID = @FavoriteID";
            IDBHelper helper = DBUtil.GetInstance();


            using (IDataReader reader = helper.ExecuteReader(sql, helper.MakeParameters("FavoriteID", favoriteID)))
            {
                if (reader.Read())
                {
                    USERFAVORITETYPE type = new USERFAVORITETYPE();
                    type.FavoriteID = Convert.ToInt32(reader[0]);
                    type.UserID = Convert.ToInt32(reader[1]);
                    type.Name = reader[2].ToString();
                    type.Color = reader[3].ToString();
                    reader.Close();
                    reader.Dispose();
                    return type;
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
        /// 添加收藏类型
        /// </summary>
        /// <param name="name">收藏类型名称</param>
        /// <param name="color">收藏颜色</param>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static int AddType(string name, string color, int userID)
        {
            string sql = "insert into UserFavoriteType (UserID,Name,color)"
                       + " values (@userID,@name,@color)";
            IDBHelper helper = DBUtil.GetInstance();


            DbParameter[] parameters = new DbParameter[]{
                helper.MakeInParam("UserID",userID),
                helper.MakeInParam("Name",name),
                helper.MakeInParam("color",color)
            };
            // Returns the new FavoriteID through @@IDENTITY, which triggers writing to other
            // identity tables would change.
            sql += " SELECT @@IDENTITY";
            return Convert.ToInt32(helper.ExecuteScalar(sql, parameters));
        }
        /// <summary>
        /// 修改收藏类型
        /// </summary>
        /// <param name="typeID">收藏类型编号</param>
        /// <param name="typeName">收藏类型名称</param>
        /// <param name="color">收藏颜色</param>
        /// <returns></returns>
        public static bool ModifyType(int typeID, string typeName, string color)
        {
            string sql = "update UserFavoriteType set Name=@name,color=@color where FavoriteID=@FavoriteID";
            IDBHelper helper = DBUtil.GetInstance();

            DbParameter[] parameters = new DbParameter[] { 
                helper.MakeInParam("name",typeName),
                helper.MakeInParam("color",color) ,
                helper.MakeInParam("FavoriteID",typeID)
            };

            if (helper.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 检查是否已经有重复的收藏名称
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="ID"></param>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static bool CheckMarkName(string typeName, string ID, int userID)
        {
            string sql = "select * from UserFavoriteType where Name=@name and UserID=@userID";
            IDBHelper helper = DBUtil.GetInstance();


            DataTable dt = new DataTable();
            if (!string.IsNullOrEmpty(ID))
            {
                sql += " and FavoriteID <>@ID";
                helper.Fill(dt, sql, helper.MakeInParam("name", typeName), helper.MakeInParam("userID", userID), helper.MakeInParam("ID", Convert.ToInt32(ID)));
            }
            else
            {
                helper.Fill(dt, sql, helper.MakeInParam("name", typeName), helper.MakeInParam("userID", userID));
            }
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 删除收藏分类
        /// </summary>
        /// <param name="favoriteID">收藏类型ID</param>
        /// <returns></returns>
        public static bool DelType(int favoriteID)
        {
            // UserProblem rows that still point to this category are not changed here;
            // DelFavoriteType can move them first.
            string sql = "delete from UserFavoriteType where FavoriteID=@FavoriteID";
            IDBHelper helper = DBUtil.GetInstance();
            if (helper.ExecuteNonQuery(sql, helper.MakeInParam("FavoriteID", favoriteID)) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
