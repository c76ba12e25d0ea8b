/*
 * Maps the library table to Nature.Model.Library objects. It covers insert returning the new
 * identity, delete by an ID list, updates of name and content, a read counter, and lookups by ID,
 * by linked content, or as a full or paged list. Each method takes the shared helper from
 * DBUtil.GetInstance and binds scalar values as parameters. Rows are converted field by field.
 * LastDatetime goes through DBUtil.DB2Value with DateTime.Now as its second argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data.SqlClient;
using Nature.DAL.Util;
using System.Data;
using System.Data.OleDb;
using Nature.Model;

namespace Nature.DAL
{
    public class LibraryService
    {
        /// <summary>
        /// 增加课件
        /// </summary>
        /// <param name="library">实体类别</param>
        /// <returns>int</returns>
        public static int AddLibrary(Nature.Model.Library library)
        {
            string sql = "insert into library (NAME,AUTHOR, Attachment,Content) values (@NAME,@AUTHOR,@Attachment,@Content)";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { 
                         db.MakeInParam("NAME",DBUtil.GetNull(library.Name)) , 
                         db.MakeInParam("AUTHOR",DBUtil.GetNull(library.Author)) ,
                         db.MakeInParam("Attachment",DBUtil.GetNull(library.Attachment)) , 
                         db.MakeInParam("Content",DBUtil.GetNull(library.Content))
            };
            // SELECT @@IDENTITY runs in the same batch right after the insert, so ExecuteScalar
            // returns the new LibraryID, which is converted to int.
            sql += " SELECT @@IDENTITY";
            return Convert.ToInt32(db.ExecuteScalar(sql, parms));

        }

        /// <summary>
        /// 删除课件
        /// </summary>
        /// <param name="libraryIDs">课件ID数组</param>
        /// <returns>bool</returns>
        public static bool DelLibrary(string libraryIDs)
        {
            // libraryIDs is a comma-separated list passed through DALUtil.CheckIntArray before it
            // is inlined into IN (...). Returns true if at least one row was deleted.
            string sql = "delete from library where LibraryID in (" +DALUtil.CheckIntArray(libraryIDs)+ ")";
            if (DBUtil.GetInstance().ExecuteNonQuery(sql) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 修改课件
        /// </summary>
        /// <param name="library">实体类别</param>
        /// <returns>bool</returns>
        public static bool ModifyLibrary(Nature.Model.Library library)
        {
            IDBHelper db = DBUtil.GetInstance();
            // Only NAME and Content change, and LastDatetime is set to the server time; AUTHOR and
            // Attachment keep their values. Returns false when no row has the given LibraryID.
            string sql = "update library set NAME=@NAME,Content=@Content,LastDatetime=getdate() where LibraryID=@LibraryID";
            DbParameter[] parms = new DbParameter[] { 
                  db.MakeInParam("LibraryID",library.LibraryID),db.MakeInParam("Content",library.Content),      
                         db.MakeInParam("NAME",DBUtil.GetNull(library.Name))
            };
            if (db.ExecuteNonQuery(sql, parms) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 修改Reads
        /// </summary>
        /// <param name="libraryID">libraryID</param>
        /// <returns>bool</returns>
        public static bool ModifyReads(int libraryID)
        {
            IDBHelper db = DBUtil.GetInstance();
            // Reads is incremented in one statement on the server, so the count is never read back
            // first. false means the LibraryID does not exist.
            string sql = "update library set Reads=Reads+1,LastDatetime=getdate() where LibraryID=@LibraryID";
            if (db.ExecuteNonQuery(sql, new DbParameter[] { db.MakeInParam("LibraryID", libraryID) }) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据LibraryID查找课件
        /// </summary>
        /// <param name="libraryID">libraryID</param>
        /// <returns>Library</returns> 
        public static Nature.Model.Library GetLibraryByLibraryID(int libraryID)
        {

            string sql = "select [LibraryID],[NAME],[AUTHOR],[Attachment],[Content],[Reads],[LastDatetime] from library where LibraryID=@LibraryID ";
            IDBHelper db = DBUtil.GetInstance();
            Nature.Model.Library library = new Nature.Model.Library();
            // Returns null when no row matches. On a match each column is read as text and parsed,
            // so LibraryID and Reads must hold values that int.Parse accepts.
            using (IDataReader dr = db.ExecuteReader(sql, new DbParameter[] { db.MakeInParam("LibraryID", libraryID)}))
            {
                if (dr.Read())
                {
                    library.LibraryID = int.Parse(dr["LibraryID"].ToString());
                    library.Name = dr["NAME"].ToString();
                    library.Author =dr["AUTHOR"].ToString();
                    library.Attachment = dr["Attachment"].ToString();
                    library.Content = dr["Content"].ToString();
                    library.LastDateTime = Convert.ToDateTime(DBUtil.DB2Value(dr["LastDatetime"], DateTime.Now));
                    library.Reads = int.Parse(dr["Reads"].ToString());
                    dr.Close();
                    dr.Dispose();
                    return library;
                }
                dr.Close();
                dr.Dispose();
                return null;

            }
        }

        /// <summary>
        /// Passing limit 0 selects the unpaged branch, so this returns every library, and the count
        /// it receives is 0.
        /// </summary>
        public static List<Nature.Model.Library> GetLibrary()
        {            
            int count;
            return GetLibrary(0, 0, out count);
        }

        public static List<Nature.Model.Library> GetLibrary(int start, int limit, out int count)
        {
            string sql = string.Empty;
            IDBHelper hepler = DBUtil.GetInstance();
            // With limit > 0 the page is TOP limit rows in LibraryID order, after skipping the
            // first start IDs in that order. For example, start=20 and limit=10 returns the 21st
            // to 30th libraries, and count holds the whole table's row count.
            if (limit > 0)
            {
                sql = "select top " + limit + " [LibraryID],[NAME],[AUTHOR],[Attachment],[Content],[Reads],[LastDatetime] from library  ";

                if (start > 0)
                {
                    sql += " where LibraryID not in (select top " + start + " LibraryID from library order by LibraryID) ";
                }
                sql += " order by LibraryID";

                string countSql = " select count(*) from library ";
                count = Convert.ToInt32(hepler.ExecuteScalar(countSql));
            }
            else
            {
                // Without a limit every row is returned with no ORDER BY, and count is set to 0
                // rather than to the total.
                sql = "select [LibraryID],[NAME],[AUTHOR],[Attachment],[Content],[Reads],[LastDatetime] from library  ";
                count = 0;
            }
            DataTable table = new DataTable();
            hepler.Fill(table, sql);
            List<Nature.Model.Library> libraryList = new List<Nature.Model.Library>();
            foreach (DataRow dr in table.Rows)
            {
                Nature.Model.Library library = new Nature.Model.Library();
                library.LibraryID = int.Parse(dr["LibraryID"].ToString());
                library.Name = dr["NAME"].ToString();
                library.Author = dr["AUTHOR"].ToString();
                library.Attachment = dr["Attachment"].ToString();
                library.Content = dr["Content"].ToString();
                library.LastDateTime = Convert.ToDateTime(DBUtil.DB2Value(dr["LastDatetime"], DateTime.Now));
                library.Reads = int.Parse(dr["Reads"].ToString());
                libraryList.Add(library);
            }
            return libraryList;

        }

        /// <summary>
        /// 根据ContentID查找课件实体
        /// </summary>
        /// <param name="contentID">课件ID</param>
        /// <returns>Library</returns>
        public static Nature.Model.Library GetLibraryByContentID(int contentID)
        {

            // Finds the library linked to a content through ContentLibrary. If several libraries
            // are linked, only the first row read is returned, and the query sets no order.
            // Returns null when none is linked.
            string sql = "select * from Library where LibraryID in(select LibraryID from ContentLibrary where ContentID=@ContentID)  ";
            IDBHelper db = DBUtil.GetInstance();
            Nature.Model.Library library = new Nature.Model.Library();
            using (IDataReader dr = db.ExecuteReader(sql, new DbParameter[] { db.MakeInParam("ContentID", contentID) }))
            {
                if (dr.Read())
                {
                    library.LibraryID = int.Parse(dr["LibraryID"].ToString());
                    library.Name = dr["NAME"].ToString();
                    library.Author = dr["AUTHOR"].ToString();
                    library.Attachment = dr["Attachment"].ToString();
                    library.Content = dr["Content"].ToString();
                    library.LastDateTime = Convert.ToDateTime(DBUtil.DB2Value(dr["LastDatetime"], DateTime.Now));
                    library.Reads = int.Parse(dr["Reads"].ToString());
                    dr.Close();
                    dr.Dispose();
                    return library;
                }
                dr.Close();
                dr.Dispose();
                return null;

            }
        }

        /// <summary>
        /// Returns the whole ContentLibrary link table with no filter.
        /// </summary>
        [Obsolete]
        public static DataTable getAllContentLibrary()
        {
            string sql = "select * from ContentLibrary";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable table = new DataTable();
            helper.Fill(table, sql);
            return table;
        }


    }
}
