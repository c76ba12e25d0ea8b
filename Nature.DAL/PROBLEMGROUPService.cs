/*
 * Reads and writes PROBLEMGROUP rows through the IDBHelper from DBUtil.GetInstance and maps them
 * to Nature.Model.PROBLEMGROUP objects. A preamble is stored in one of two forms. Text that begins
 * with '<' goes into the PREAMBLE column. Any other text is compressed and wrapped in a binary
 * blob (a 2-byte head, then a 16-byte Guid, then the data), which is written to DATA together with
 * a hash. GetProblemGroup reads the DATA blob when it is not null and otherwise falls back to
 * PREAMBLE. For inserts, the DBVersion config value decides whether the hash goes to ProblemHash
 * as a hex string or to HASH as raw bytes.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;
using Nature.Common;
using Nature.Core;

namespace Nature.DAL
{
    public class PROBLEMGROUPService
    {
        /// <summary>
        /// Loads every group in one query and reads the columns by position, so the select list
        /// order must match the indexes below. Null PREAMBLE, PROBLEMHIERARCHY or SCRIPTS values
        /// become empty strings. The DATA blob is not read here, so Preamble holds only what the
        /// PREAMBLE column contains.
        /// </summary>
        public static List<Nature.Model.PROBLEMGROUP> GetAllProblemGroups()
        {
            string sql = "select PROBLEMGROUPID, PREAMBLE, PROBLEMHIERARCHY ,SCRIPTS from PROBLEMGROUP";

            IDBHelper helper = DBUtil.GetInstance();
            List<Nature.Model.PROBLEMGROUP> list = new List<Model.PROBLEMGROUP>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                Nature.Model.PROBLEMGROUP group = new Model.PROBLEMGROUP();
                // Problemid carries the group's PROBLEMGROUPID, not the id of a problem.
                group.Problemid = Convert.ToInt32(dr[0]);
                group.Preamble=DBUtil.DB2Value(dr[1], "").ToString();
                
                group.Problemhierarchy=DBUtil.DB2Value (dr[2],"").ToString ();
                group.Scripts=DBUtil.DB2Value(dr[3],"").ToString ();
                list.Add(group);
            }
            return list;
        }

        /// <summary>
        /// Returns null when no row matches the id.
        /// </summary>
        public static Nature.Model.PROBLEMGROUP GetProblemGroup(int problemgroupid)
        {
            string sql = "select PROBLEMGROUPID ,PREAMBLE,data ,ProblemHash, PROBLEMHIERARCHY from PROBLEMGROUP where PROBLEMGROUPID=@PROBLEMGROUPID";

            IDBHelper helper = DBUtil.GetInstance();

            using (IDataReader sr = helper.ExecuteReader(sql, helper.MakeInParam("PROBLEMGROUPID", problemgroupid )))
            {
                if (sr.Read())
                {
                    Model.PROBLEMGROUP group = new Model.PROBLEMGROUP();
                    group.Problemid = Convert.ToInt32(sr["PROBLEMGROUPID"]);
                    // A non-null Data blob takes precedence over PREAMBLE, and the plain text
                    // column is used only when Data is null. This matches the two storage forms
                    // that AddProblemGroup writes.
                    if (DBNull.Value.Equals(sr["Data"]))
                    {
                        group.Preamble = DBUtil.DB2Value(sr["PREAMBLE"], "").ToString();
                    }
                    else
                    {
                        byte[] preamble = (byte[])sr["data"];
                        // The whole blob, including its head and Guid bytes, is passed to
                        // BanksGrantHandler.Decode, and the string it returns becomes the
                        // preamble.
                        group.Preamble = BanksGrantHandler.Decode(preamble);

                    }
                    group.HASH = DBUtil.DB2Value(sr["ProblemHash"], "").ToString();

                    Logger.Log(Logger.LEVEL.DEBUG, "调试", "ProblemGroup.Preamble:" + group.Preamble);
                    group.Problemhierarchy = DBUtil.DB2Value(sr["PROBLEMHIERARCHY"], "").ToString();
                    sr.Close(); sr.Dispose();

                    return group;
                }
                sr.Close(); sr.Dispose();
                return null;
            }
        }

        public static List<int> GetProblemIDsInGroup(int groupid)
        {
            // Ids come back ordered by the sort column, with problemid breaking ties. A group with
            // no problems yields an empty list.
            string sql = "select PROBLEMID,SORT from PROBLEM where problemgroupid=@groupid order by [sort],problemid ";
            IDBHelper helper= DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("groupid", groupid));
            List<int> list = new List<int>();
            foreach (DataRow row in dt.Rows)
            {
                list.Add(Convert.ToInt32(row["problemID"]));
            }
            return list;
        }
        /// <summary>
        /// Returns the raw DataTable with the PROBLEMGROUPID, PREAMBLE and PROBLEMHIERARCHY
        /// columns, without SCRIPTS or the DATA blob.
        /// </summary>
        [System.Obsolete]
        public static DataTable GetProblemGroupTable()
        {
            string sql = "select PROBLEMGROUPID ,PREAMBLE , PROBLEMHIERARCHY from PROBLEMGROUP ";

            IDBHelper helper = DBUtil.GetInstance();
            

            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
           
            return dt;
        }

        public static int AddProblemGroup(Nature.Model.PROBLEMGROUP group)
        {
            IDBHelper helper = DBUtil.GetInstance();
             
            string insertSql = string.Empty ;
           
            string dbver = ConfigService.GetConfig("DBVersion");
            Logger.Log(Logger.LEVEL.DEBUG, "tiaoshi:AddProblemGroup", "group.Preamble:" + group.Preamble);
            // A preamble starting with '<' is kept as plain text in PREAMBLE together with
            // PROBLEMHIERARCHY. The two blob branches below do not store PROBLEMHIERARCHY at all.
            if (group.Preamble.StartsWith("<"))
            {
                insertSql = "insert into PROBLEMGROUP (PREAMBLE,PROBLEMHIERARCHY,SCRIPTS) values (@PREAMBLE,@PROBLEMHIERARCHY,@SCRIPTS)";
                DbParameter[] para = 
                {
                    helper.MakeInParam("PREAMBLE",DBUtil.GetNull(group.Preamble)),
                    helper.MakeInParam("PROBLEMHIERARCHY",DBUtil.GetNull(group.Problemhierarchy)),
                    helper.MakeInParam("SCRIPTS",DBUtil.GetNull(group.Scripts))
			     };
                // @@IDENTITY yields the identity value just generated in this session as a numeric
                // value, which Convert.ToInt32 turns into the new id.
                insertSql += " SELECT @@IDENTITY";
                return Convert.ToInt32(helper.ExecuteScalar(insertSql, para));
            }
            else if (dbver.StartsWith("2."))
            {
                byte[] data = Nature.Common.Util.Compress(group.Preamble);
                // In this branch the hash is stored as a hex string in ProblemHash, whereas the
                // last branch stores the raw bytes in HASH.
                string hash = Nature.Common.Util.Convert2Hexstring(PROBLEMService.GetProblemHash(group.Preamble));
                byte[] head = new byte[2];
                Guid guid = Guid.NewGuid();
                // With a course, the Guid comes from the course's SN, which must be in Guid format
                // or the Guid constructor throws. Without a course, the fresh random Guid created
                // above is kept.
                if (group.CourseID > 0)
                {
                    guid = new Guid(COURSEService.GetCourseById(group.CourseID).SN);
                }
                byte[] bin = guid.ToByteArray();
                head[0] = 0;
                // The first head byte is fixed at 0. Random.Next(127) returns a value from 0 to
                // 126, so the second head byte always fits in a byte.
                byte bytes = (byte)new Random().Next(127);
                head[1] = bytes;

                // Blob layout: 2 head bytes, then the 16 Guid bytes, then the compressed preamble.
                // For example, 100 compressed bytes give a 118-byte hf, with the Guid at offset 2
                // and the data at offset 18.
                byte[] hf = new byte[head.Length + bin.Length + data.Length];
                head.CopyTo(hf, 0);
                bin.CopyTo(hf, head.Length);
                data.CopyTo(hf, head.Length + bin.Length);

                insertSql = "insert into PROBLEMGROUP (DATA,ProblemHash,SCRIPTS,SN) values (@DATA,@ProblemHash,@SCRIPTS,@sn)";
                string sn = group.SN;
                // A null or empty SN is replaced by a new Guid string, so every row inserted by
                // this branch gets an SN.
                if (string.IsNullOrEmpty(group.SN)) sn = Guid.NewGuid().ToString();

                DbParameter[] para  = 
                {
                    helper.MakeInParam("DATA",hf),
                    helper.MakeInParam("ProblemHash", hash),
                    helper.MakeInParam("SCRIPTS",DBUtil.GetNull(group.Scripts)),
                    helper.MakeInParam("sn",sn)
			     };
                insertSql += " SELECT @@IDENTITY";
                return Convert.ToInt32(helper.ExecuteScalar(insertSql, para));
            }
            else
            {
                byte[] data = Nature.Common.Util.Compress(group.Preamble);
                byte[] hash = PROBLEMService.GetProblemHash(group.Preamble);
                byte[] head = new byte[2];
                Guid guid = Guid.NewGuid();
                if (group.CourseID > 0)
                {
                    guid = new Guid(COURSEService.GetCourseById(group.CourseID).SN);
                }
                byte[] bin = guid.ToByteArray();
                head[0] = 0;
                byte bytes = (byte)new Random().Next(127);
                head[1] = bytes;

                byte[] hf = new byte[head.Length + bin.Length + data.Length];
                head.CopyTo(hf, 0);
                bin.CopyTo(hf, head.Length);
                data.CopyTo(hf, head.Length + bin.Length);

                // This branch writes to the PROBLEMGROUP table, so the returned identity is a
                // PROBLEMGROUP row ID.
                insertSql = "insert into PROBLEMGROUP (DATA,HASH,SCRIPTS) values (@DATA,@HASH,@SCRIPTS)";

                DbParameter[] para = 
                {
                    helper.MakeInParam("DATA",hf),
                    helper.MakeInParam("HASH", hash),
                    helper.MakeInParam("SCRIPTS",DBUtil.GetNull(group.Scripts)),
			     };
                insertSql += " SELECT @@IDENTITY";
                return Convert.ToInt32(helper.ExecuteScalar(insertSql, para));
            }
			
		}

		/// <summary>
		/// Returns true when at least one row was deleted; an unknown id returns false.
		/// </summary>
		public static bool DelProblemGroup(int problemgroupid)
		{
			string delSql = "delete from PROBLEMGROUP where PROBLEMGROUPID=@PROBLEMGROUPID";
			
			IDBHelper helper = DBUtil.GetInstance();
			if(helper.ExecuteNonQuery(delSql,helper.MakeInParam("PROBLEMGROUPID",problemgroupid)) > 0)
			{
				return true;
			}			
			return false;
		}

		/// <summary>
		/// Updates a group using the same storage choice as AddProblemGroup. A '&lt;' preamble
		/// updates PREAMBLE, PROBLEMHIERARCHY and SCRIPTS. Any other preamble is rebuilt into a
		/// fresh blob with a new random head byte and written to Data and hash, leaving SCRIPTS and
		/// PROBLEMHIERARCHY untouched. LASTUPDATED comes from the database clock via getdate().
		/// </summary>
		public static bool ModifyProblemGroup(Nature.Model.PROBLEMGROUP group)
		{
            string dbver = ConfigService.GetConfig("DBVersion");
            if (group.Preamble.StartsWith("<"))
            {
                string updSql = "update PROBLEMGROUP set PREAMBLE=@PREAMBLE,PROBLEMHIERARCHY=@PROBLEMHIERARCHY,SCRIPTS=@SCRIPTS,LASTUPDATED=getdate() where PROBLEMGROUPID=@PROBLEMGROUPID";

                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] paras = 
                {
                    helper.MakeInParam("PROBLEMGROUPID",group.Problemid),
                    helper.MakeInParam("PREAMBLE",DBUtil.GetNull(group.Preamble)),
                    helper.MakeInParam("PROBLEMHIERARCHY",DBUtil.GetNull(group.Problemhierarchy)),
                    helper.MakeInParam("SCRIPTS",DBUtil.GetNull(group.Scripts))
			    };
                if (helper.ExecuteNonQuery(updSql, paras) > 0)
                {
                    return true;
                }
                return false ;
            }
            else if (dbver.StartsWith("2."))
            {
              
                // This branch builds the same blob and passes the raw byte hash to the
                // three-argument overload, so on update both version branches write the same
                // columns.
                byte[] data = Nature.Common.Util.Compress(group.Preamble);
                byte[] hash = PROBLEMService.GetProblemHash(group.Preamble);
                byte[] head = new byte[2];
                Guid guid = Guid.NewGuid();
                if (group.CourseID > 0)
                {
                    guid = new Guid(COURSEService.GetCourseById(group.CourseID).SN);
                }
                byte[] bin = guid.ToByteArray();
                head[0] = 0;
                byte bytes = (byte)new Random().Next(127);
                head[1] = bytes;

                byte[] hf = new byte[head.Length + bin.Length + data.Length];
                head.CopyTo(hf, 0);
                bin.CopyTo(hf, head.Length);
                data.CopyTo(hf, head.Length + bin.Length);

                return ModifyProblemGroup(group.Problemid, hf, hash); 
                
            }
            else{
                byte[] data = Nature.Common.Util.Compress(group.Preamble);
                byte[] hash = PROBLEMService.GetProblemHash(group.Preamble);
                byte[] head = new byte[2];
                Guid guid = Guid.NewGuid();
                if (group.CourseID > 0)
                {
                    guid = new Guid(COURSEService.GetCourseById(group.CourseID).SN);
                }
                byte[] bin = guid.ToByteArray();
                head[0] = 0;
                byte bytes = (byte)new Random().Next(127);
                head[1] = bytes;

                byte[] hf = new byte[head.Length + bin.Length + data.Length];
                head.CopyTo(hf, 0);
                bin.CopyTo(hf, head.Length);
                data.CopyTo(hf, head.Length + bin.Length);
                // This updates the group's own row with the new blob and hash.
                string updSql = "update PROBLEMGROUP set Data=@data,hash=@hash,LASTUPDATED=getdate() where PROBLEMGROUPID = @problemgroupid";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] paras = 
			     {
				        helper.MakeInParam("problemgroupid",group.Problemid),
				        helper.MakeInParam("data",hf),
                        helper.MakeInParam("hash",hash)
			     };


                if (helper.ExecuteNonQuery(updSql, paras) > 0)
                {
                    return true;
                }
                return false;
            }
		}

        /// <summary>
        /// Writes an already built blob and hash to Data and hash for one group, and returns false
        /// when no row has that id.
        /// </summary>
        public static bool ModifyProblemGroup(int problemGroupID, byte[] data ,byte[] hash)
        {
            string updSql = "update PROBLEMGROUP set Data=@data,hash=@hash,LASTUPDATED=getdate() where PROBLEMGROUPID = @problemgroupid";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] paras = 
			     {
				        helper.MakeInParam("problemgroupid",problemGroupID),
				        helper.MakeInParam("data",data),
                        helper.MakeInParam("hash",hash)
			     };


            if (helper.ExecuteNonQuery(updSql, paras) > 0)
            {
                return true;
            }
            return false;
        }
	}
}
