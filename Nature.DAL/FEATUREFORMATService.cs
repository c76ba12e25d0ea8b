/*
 * Maps the FEATUREFORMAT lookup table to FEATUREFORMAT objects and writes changes back, one static
 * method per query, each with its own helper from DBUtil.GetInstance. List reads fill a DataTable
 * and copy columns by ordinal position. Single reads use a data reader and return null when
 * nothing matches, and GetFormatByFeatureID reaches the table through a join from FEATURE. Inserts
 * return the new identity, while deletes and updates return true only when at least one row is
 * affected. Name and Description pass through DB2Value with an empty-string fallback on reads and
 * through DBUtil.GetNull on writes.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;

namespace Nature.DAL
{
   public class FEATUREFORMATService
    {

        /// <summary>
        /// 获取要素格式字典表
        /// </summary>
        /// <returns>List集合</returns>
        public static List<FEATUREFORMAT> GetAllFeatureformats()
        {
            // Columns are read by index, so row[0] to row[4] must stay in this SELECT's order. A
            // DBNull FORMAT becomes an empty string through ToString, while a DBNull LASTUPDATED
            // throws in Convert.ToDateTime. An empty table gives an empty list.
            string Sql = "select FEATUREFORMATID,FORMAT,NAME,DESCRIPTION,LASTUPDATED from FEATUREFORMAT";
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<FEATUREFORMAT> featureformats = new List<FEATUREFORMAT>();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, Sql);
            foreach (DataRow row in dt.Rows)
            {
                FEATUREFORMAT featureformat = new FEATUREFORMAT();
                featureformat.FeatureformatID = Convert.ToInt32(row[0]);
                featureformat.Format = row[1].ToString();
                featureformat.Name = DBUtil.DB2Value(row[2], "").ToString();
                featureformat.Description = DBUtil.DB2Value(row[3], "").ToString();
                featureformat.Lastupdated = Convert.ToDateTime(row[4]);
                featureformats.Add(featureformat);
            }
            return featureformats;
        }

        /// <summary>
        /// 获取要素格式的名称和ID字典表
        /// </summary>
        /// <returns>List集合</returns>
        public static List<FEATUREFORMAT> GetFeatureformats()
        {
            // The SELECT order here is ID, NAME, FORMAT, so row[1] is Name and row[2] is Format,
            // unlike GetAllFeatureformats. Description and Lastupdated keep their defaults on each
            // returned object.
            string Sql = "select FEATUREFORMATID,NAME,FORMAT from FEATUREFORMAT";
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<FEATUREFORMAT> featureformats = new List<FEATUREFORMAT>();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, Sql);
            foreach (DataRow row in dt.Rows)
            {
                FEATUREFORMAT featureformat = new FEATUREFORMAT();
                featureformat.FeatureformatID = Convert.ToInt32(row[0]);
                featureformat.Name = DBUtil.DB2Value(row[1], "").ToString();
                featureformat.Format = row[2].ToString();
                featureformats.Add(featureformat);
            }
            return featureformats;
        }
        /// <summary>
        /// Returns a FEATUREFORMAT with only Name filled in, or null when the ID is absent. Its
        /// other properties keep their defaults.
        /// </summary>
        public static FEATUREFORMAT GetFeatureFormatName(int featureformatid)
        {
            string Sql = "select NAME from FEATUREFORMAT where FEATUREFORMATID=@featureformatid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader reader = dbHelper.ExecuteReader(Sql, new DbParameter[] { dbHelper.MakeInParam("featureformatid", featureformatid) }))
            {
                if (reader.Read())
                {
                    FEATUREFORMAT featureformat = new FEATUREFORMAT();
                    featureformat.Name = reader[0].ToString();
                    reader.Close();
                    reader.Dispose();
                    return featureformat;
                }
                reader.Close();
                reader.Dispose();
                return null;
            }
        }
        /// <summary>
        /// 根据要素的featureid获取对应要素类型的格式；
        /// </summary>
        /// <param name="featureid">要素id</param>
        /// <returns>该要素关联的要素类型的格式</returns>
        public static string GetFormatByFeatureID(int featureid)
        {
            string Sql = "select Format from FEATUREFORMAT fm inner join FEATURE f on f.FEATUREFORMATID=fm.FEATUREFORMATID where f.FeatureID=@featureid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            // ExecuteScalar yields the first column of the first row. Convert.ToString turns a
            // missing result into an empty string rather than null. That happens for an unknown
            // feature, or for a feature whose FEATUREFORMATID has no row and is dropped by the
            // inner join.
            return Convert.ToString(dbHelper.ExecuteScalar(Sql, new DbParameter[] { dbHelper.MakeInParam("featureid", featureid) }));
        }
        /// <summary>
        /// 根据数据库中的FEATUREFORMAT中的Id查找相对的FEATUREFORMAT对象
        /// </summary>
        /// <param name="featureformatID">id</param>
        /// <returns>返回FEATUREFORMAT对象信息,否则为null</returns>
        public static FEATUREFORMAT GetFeatureformat(int featureformatID)
        {
            // Uses the same ordinal mapping and fallbacks as GetAllFeatureformats, but for one ID,
            // and returns null when that ID is absent.
            string Sql = "select FEATUREFORMATID,FORMAT,NAME,DESCRIPTION,LASTUPDATED from FEATUREFORMAT where FEATUREFORMATID=@featureformatID";

            IDBHelper dbHelper = DBUtil.GetInstance();

            using (IDataReader reader = dbHelper.ExecuteReader(Sql, new DbParameter[] { dbHelper.MakeInParam("featureformatID", featureformatID) }))
            {
                if (reader.Read())
                {
                    FEATUREFORMAT featureformat = new FEATUREFORMAT();
                    featureformat.FeatureformatID = Convert.ToInt32(reader[0]);
                    featureformat.Format = reader[1].ToString();
                    featureformat.Name = DBUtil.DB2Value(reader[2], "").ToString();
                    featureformat.Description = DBUtil.DB2Value(reader[3], "").ToString();
                    featureformat.Lastupdated = Convert.ToDateTime(reader[4]);
                    reader.Close();
                    reader.Dispose();
                    return featureformat;
                }
                reader.Close();
                reader.Dispose();
                return null;
            }
        }
        /// <summary>
        /// 增加数据格式
        /// </summary>
        /// <param name="featureformat">FEATUREFORMAT对象</param>
        /// <returns>int 返回添加成功后在数据库中的ID</returns>
        public static int AddFeatureformat(FEATUREFORMAT featureformat)
        {
            // LASTUPDATED comes from the caller here, whereas ModifyFeatureformat stamps the
            // server's time.
            string Sql = "insert into FEATUREFORMAT(FORMAT,NAME,DESCRIPTION,LASTUPDATED) values (@FORMAT,@NAME,@DESCRIPTION,@LASTUPDATED)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] dbs = new DbParameter[]{
                dbHelper.MakeInParam("FORMAT",featureformat.Format),
                dbHelper.MakeInParam("NAME",DBUtil.GetNull(featureformat.Name)),
                dbHelper.MakeInParam("DESCRIPTION",DBUtil.GetNull(featureformat.Description)),
                dbHelper.MakeInParam("LASTUPDATED",featureformat.Lastupdated)
            };
            // Appending SELECT @@IDENTITY runs the insert and the identity read as one batch.
            // ExecuteScalar then returns the value just generated, for example 42 when the new row
            // received FEATUREFORMATID 42.
            Sql += "SELECT @@IDENTITY";
            return Convert.ToInt32(dbHelper.ExecuteScalar(Sql, dbs));
        }
        /// <summary>
        /// 删除FeatureFormat
        /// </summary>
        /// <param name="featureformatID">id</param>
        /// <returns>true 删除成功,否则false</returns>
        public static Boolean DelFeatureformat(int featureformatID)
        {
            // Deletes by FEATUREFORMATID. An unknown ID removes nothing and returns false.
            string Sql = "delete from FEATUREFORMAT where FEATUREFORMATID=@featureformat";
            IDBHelper dbHelper = DBUtil.GetInstance();
            if(dbHelper.ExecuteNonQuery(Sql,new DbParameter[] { dbHelper.MakeInParam("featureformat",featureformatID) })>0)
                return true;
            return false;
        }
        /// <summary>
        /// 修改FeatureFormat
        /// </summary>
        /// <param name="featureformat">FEATUREFORMAT对象</param>
        /// <returns>true修改成功,否则false</returns>
        public static Boolean ModifyFeatureformat(FEATUREFORMAT featureformat)
        {
            // LASTUPDATED is set by the server's getdate(), so featureformat.Lastupdated is not
            // used. FORMAT, NAME and DESCRIPTION are all overwritten, so the caller must fill all
            // three, not only the changed ones. Returns false when FeatureformatID matches no row.
            string Sql = "update FEATUREFORMAT set FORMAT=@FORMAT,NAME=@NAME,DESCRIPTION=@DESCRIPTION,LASTUPDATED=getdate() where FEATUREFORMATID=@FEATUREFORMATID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] dbs = new DbParameter[]{
                dbHelper.MakeInParam("FEATUREFORMATID",featureformat.FeatureformatID),
                dbHelper.MakeInParam("FORMAT",featureformat.Format),
                dbHelper.MakeInParam("NAME",DBUtil.GetNull(featureformat.Name)),
                dbHelper.MakeInParam("DESCRIPTION",DBUtil.GetNull(featureformat.Description))
            };
            if (dbHelper.ExecuteNonQuery(Sql, dbs) > 0)
                return true;
            return false;
        }
    }
}
