/*
 * Stores and reads file bytes in the Media table, keyed by a hash the caller supplies, with the
 * file type kept beside the data. SaveMedia writes each hash at most once. The readers fetch the
 * type, the bytes, or both in a single query.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using Nature.DAL.Util;

namespace Nature.DAL
{
    public class MEDIAService
    {
        /// <summary>
        /// 按hash值保存一个文件
        /// </summary>
        /// <param name="hash">文件的hash值</param>
        /// <param name="filetype">文件扩展名</param>
        /// <param name="data">文件数据</param>
        /// <returns>是否保存成功</returns>
        public static bool SaveMedia(string hash, string filetype, byte[] data)
        {
            IDBHelper hepler = DBUtil.GetInstance();
            // The insert runs only when the hash is absent. Saving a known hash again leaves the
            // stored data unchanged, ExecuteNonQuery reports no rows, and the method returns
            // false.
            string sql = " if not exists (select hash from Media where hash=@hash) ";
            sql += " insert into Media(hash,Type,Data) values (@hash,@Type,@Data) ";
            DbParameter[] parms = new DbParameter[] { 
                                                hepler.MakeInParam("hash",hash),
                                                hepler.MakeInParam("Type",filetype),
                                                hepler.MakeInParam("Data",data),
            };
            if (hepler.ExecuteNonQuery(sql, parms) > 0) return true;
            return false;
        }

        public static string GetMediaType(string name)
        {
            string sql = "select type from MEDIA where hash=@hash";
            IDBHelper helper = DBUtil.GetInstance();
            return (string)helper.ExecuteScalar(sql, new DbParameter[] { helper.MakeInParam("hash", name) });
        }

        public static byte[] ReadMedia(string hash)
        {
            string sql = "select data from MEDIA where hash=@hash";
            IDBHelper helper = DBUtil.GetInstance();
            return (byte[])helper.ExecuteScalar(sql, new DbParameter[] { helper.MakeInParam("hash", hash) });

        }

        /// <summary>
        /// Sets fileType to an empty string and returns null when the hash is not found. Otherwise
        /// the data column is cast directly to byte[].
        /// </summary>
        public static byte[] ReadMedia(string hash, out string fileType)
        {
            string sql = "select [data],[type] from MEDIA where hash=@hash";
            IDBHelper helper = DBUtil.GetInstance();
            fileType = "";
            using (IDataReader reader = helper.ExecuteReader(sql, new DbParameter[] { helper.MakeInParam("hash", hash) }))
            {
                if (reader.Read())
                {
                    byte[] data = (byte[])reader["data"];
                    fileType = reader["type"].ToString();
                    return data;
                }
            }
            return null;
        }
    }
}
