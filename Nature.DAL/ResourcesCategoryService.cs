/*
 * Manages resource categories in resourcescategory and reads related file rows from
 * resourcesrecord. The list query counts files per category and joins that count back onto each
 * category's own columns, while the single lookup loads one category without a count. Add, modify
 * and delete each run one statement, and add and modify set ModifyDatetime from the server clock.
 * Add returns the new identity value; the others report whether a row changed.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL.Util;


namespace Nature.DAL
{
    /// <summary>
    /// 视频分类分类服务
    /// </summary>
    public class ResourcesCategoryService
    {
        #region 资源管理——视频分类

        /// <summary>
        /// 获取视频信息列表(视频分类)
        /// </summary>
        /// <returns></returns>
        public static List<ResourcesCategory> GetResourcesCategoryList()
        {
            // The inner query left-joins records to categories and uses count(fileid), which skips
            // NULLs, so a category with no files gets 0 and one with three records gets 3. The
            // outer join then adds the name, description and date. The alias rr names
            // resourcesrecord inside the subquery and resourcescategory outside it.
            string sql = "select newcategory.CategoryID,CategoryName,CategoryDescript,ModifyDatetime,number from (";
            sql += " select rc.CategoryID,count(fileid) number from resourcescategory rc ";
            sql += " left join resourcesrecord rr on rc.categoryid=rr.categoryid ";
            sql += " group by rc.CategoryID) as newcategory  ";
            sql += " inner  join resourcescategory rr on newcategory.categoryid=rr.categoryid  ";


            IDBHelper impl = DBUtil.GetInstance();
            List<ResourcesCategory> listrecord = new List<ResourcesCategory>();

            DataTable dt = new DataTable();
            impl.Fill(dt, sql);
            // There is no ORDER BY, so categories come back in whatever order the database returns
            // them.
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesCategory rc = new ResourcesCategory();
                rc.Categoryid = Convert.ToInt32(dr["CategoryID"]);
                rc.Categoryname = Convert.ToString(dr["CategoryName"]);
                rc.Filecount = Convert.ToInt32(dr["number"]);
                rc.Descript = Convert.ToString(dr["CategoryDescript"]);
                rc.Modifydatetime = Convert.ToDateTime(dr["ModifyDatetime"]);
                listrecord.Add(rc);
            }
            return listrecord;
        }

        /// <summary>
        /// 根据视频分类编号..
        /// </summary>
        /// 返回一个视频分类
        public static ResourcesCategory GetResourcesCategoryByID(int categoryID)
        {
            string sql = "select * from ResourcesCategory where CategoryID=@CategoryID";

            IDBHelper impl = DBUtil.GetInstance();
            using (IDataReader reader = impl.ExecuteReader(sql, impl.MakeInParam("CategoryID", categoryID)))
            {
                // Filecount is not set here and keeps its default. Null is returned when no
                // category has that id.
                if (reader.Read())
                {
                    ResourcesCategory rc = new ResourcesCategory();
                    rc.Categoryid = Convert.ToInt32(reader["CategoryID"]);
                    rc.Categoryname = Convert.ToString(reader["CategoryName"]);
                    rc.Descript = Convert.ToString(reader["CategoryDescript"]);
                    rc.Modifydatetime = Convert.ToDateTime(reader["ModifyDatetime"]);
                    reader.Close();
                    reader.Dispose();
                    return rc;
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
        /// 获取资源信息..
        /// </summary>
        /// <returns></returns>
        public static DataTable GetResourcesCategoryTable(string fileIDs)
        {
            // Returns FILEID, CategoryID and FILENAME for the listed file ids, with the
            // DALUtil.CheckIntArray result placed directly in the IN list.
            string sql = "select FILEID,CategoryID,FILENAME from ResourcesRecord  where fileid in(" + DALUtil.CheckIntArray(fileIDs) + ")";
            IDBHelper impl = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            impl.Fill(dt, sql);
            return dt;
        }


        /// <summary>
        /// 添加视频分类
        /// </summary>
        /// <returns></returns>
        public static int AddResourcesCategory(ResourcesCategory category)
        {
            string sql = "insert into resourcescategory(CategoryName,CategoryDescript,ModifyDatetime) values (@CategoryName,@CategoryDescript,getdate())";

            IDBHelper impl = DBUtil.GetInstance();

            DbParameter[] dbParams = new DbParameter[]{
                    impl.MakeInParam("CategoryName",category.Categoryname), 
                    impl.MakeInParam("CategoryDescript",category.Descript) 
            };
            // SELECT @@IDENTITY runs in the same batch as the insert, so ExecuteScalar returns the
            // identity value the insert generated, converted to int.
            sql += " SELECT @@IDENTITY";
            return Convert.ToInt32(impl.ExecuteScalar(sql, dbParams));
        }


        /// <summary>
        /// 删除视频分类信息
        /// </summary>
        /// <param name="categoryid"></param>
        /// <returns></returns>
        public static bool DelResourcesCategory(int categoryid)
        {
            // This statement removes only the category row. True when a row matched the id.
            string SqlStr = "delete from resourcescategory where categoryid=@categoryid";
            IDBHelper impl = DBUtil.GetInstance();
            if (impl.ExecuteNonQuery(SqlStr, impl.MakeInParam("categoryid", categoryid)) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 修改视频分类信息
        /// </summary>
        /// <param name="category"></param>
        public static bool ModifyDelResourcesCategory(ResourcesCategory category)
        {
            // Name and description are replaced and ModifyDatetime is reset to the server time.
            // False when no category has the given id.
            string sql = "update resourcescategory set CategoryName=@CategoryName,CategoryDescript=@CategoryDescript,ModifyDatetime=getdate() where CategoryID = @CategoryID";

            IDBHelper impl = DBUtil.GetInstance();
            DbParameter[] dbParams = new DbParameter[]{
                     impl.MakeInParam("CategoryID",category.Categoryid), 
                     impl.MakeInParam("CategoryName",category.Categoryname), 
                     impl.MakeInParam("CategoryDescript",category.Descript) 
            };
            if (impl.ExecuteNonQuery(sql, dbParams) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
