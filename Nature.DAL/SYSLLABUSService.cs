/*
 * Reads and writes rows of the SYLLABUS table and maps them to SYSLLABUS objects. Each row links a
 * content item (CONTENTID) to a subject (SUBJECTID) and holds a DEFAULTWEIGHT and a REQUIREMENT.
 * The lookups that take both IDs also accept a row whose SUBJECTID is -1, and they prefer the
 * subject's own row. Each static method gets its own IDBHelper from DBUtil.GetInstance and keeps
 * no state. Writes return true when at least one row was affected.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Web.Security;
using Nature.Model;
using Nature.Common;
using Nature.DAL;
using Nature.DAL.Util;
namespace Nature.DAL
{
    public class SYSLLABUSService
    {
        /// <summary>
        /// 读取SYLLABUS数据表中的值，返回SYLLABUS列表
        /// </summary>
        /// <returns></returns>
        public static List<SYSLLABUS> GetAllSyllabus()
        {
            string sql = "select DEFAULTWEIGHT, REQUIREMENT, CONTENTID, SUBJECTID from SYLLABUS";
            List<SYSLLABUS> sys = new List<SYSLLABUS>();
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();

            db.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                SYSLLABUS sys1 = new SYSLLABUS();
                // Each value is turned into text and then parsed. This means DEFAULTWEIGHT must
                // not be NULL, because a NULL gives an empty string and float.Parse throws on it.
                // A NULL REQUIREMENT is turned into 0 by DBUtil.DB2Value first. Both ToString and
                // float.Parse use the current culture.
                sys1.Defaultweight = float.Parse(dr[0].ToString());
                sys1.Requirement = float.Parse(DBUtil.DB2Value(dr[1],0).ToString());
                sys1.ContentID = int.Parse(dr[2].ToString());
                sys1.SubjectID = int.Parse(dr[3].ToString());

                sys.Add(sys1);
            }
            return sys;
        }


        /// <summary>
        /// 根据内容表ID，读取SYLLABUS数据表中的值，返回SYLLABUS列表
        /// </summary>
        //// <returns></returns>
        public static List<SYSLLABUS> GetSyllabusByConID(int conid)
        {
            // Uses the same column handling as GetAllSyllabus, but only for one content item. An
            // unknown ID gives an empty list.
            string sql = "select DEFAULTWEIGHT, REQUIREMENT, CONTENTID, SUBJECTID from SYLLABUS where CONTENTID=@CONTENTID";
            List<SYSLLABUS> sys = new List<SYSLLABUS>();
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            db.Fill(dt, sql, db.MakeParameters("CONTENTID", conid));
            foreach (DataRow dr in dt.Rows)
            {
                SYSLLABUS sys1 = new SYSLLABUS();
                sys1.Defaultweight = float.Parse(dr[0].ToString());
                sys1.Requirement = float.Parse(DBUtil.DB2Value(dr[1],0).ToString());
                sys1.ContentID = int.Parse(dr[2].ToString());
                sys1.SubjectID = int.Parse(dr[3].ToString());

                sys.Add(sys1);
            }
            return sys;
        }


        /// <summary>
        /// 根据考试科目ID，读取SYLLABUS数据表中的值，返回SYLLABUS列表
        /// </summary>
        //// <returns></returns>
        public static List<SYSLLABUS> GetSyllabusBySubID(int subid)
        {
            // Returns every content row of the subject. Rows stored with SUBJECTID -1 are not
            // included.
            string sql = "select DEFAULTWEIGHT, REQUIREMENT, CONTENTID, SUBJECTID from SYLLABUS where SUBJECTID=@SUBJECTID";
            List<SYSLLABUS> sys = new List<SYSLLABUS>();
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            db.Fill(dt, sql, db.MakeParameters("SUBJECTID", subid));
            foreach (DataRow dr in dt.Rows)
            {
                SYSLLABUS sys1 = new SYSLLABUS();
                sys1.Defaultweight = float.Parse(dr[0].ToString());
                sys1.Requirement = float.Parse(DBUtil.DB2Value(dr[1],0).ToString());
                sys1.ContentID = int.Parse(dr[2].ToString());
                sys1.SubjectID = int.Parse(dr[3].ToString());

                sys.Add(sys1);
            }
            return sys;
        }

        /// <summary>
        /// 根据内容ID,SYLLABUS数据表中的值，返回SYLLABUS
        /// </summary>
        /// <param name="subid"></param>
        /// <param name="conid"></param>
        /// <returns></returns>
        public static SYSLLABUS GetSyllabus(int subid, int conid)
        {
            // Sorting by SUBJECTID in descending order puts the subject's own row before the -1
            // row. For example, subid 4 matches rows 4 and -1, and row 4 is read. When only the -1
            // row exists, that row is used. Only the first row is read, and null is returned when
            // neither row exists.
            string sql = "select DEFAULTWEIGHT, REQUIREMENT, CONTENTID, SUBJECTID from SYLLABUS where CONTENTID=@CONTENTID and (SUBJECTID=@SUBJECTID or SUBJECTID=-1) order by SUBJECTID DESC";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] dbps = { db.MakeInParam("CONTENTID", conid), db.MakeInParam("SUBJECTID", subid) };
            using (IDataReader dr = db.ExecuteReader(sql, dbps))
            {
                if (dr.Read())
                {
                    SYSLLABUS syllabus = new SYSLLABUS();
                    syllabus.Defaultweight = float.Parse(dr[0].ToString());
                    syllabus.Requirement = float.Parse(DBUtil.DB2Value(dr[1], 0).ToString());
                    syllabus.ContentID = int.Parse(dr[2].ToString());
                    syllabus.SubjectID = int.Parse(dr[3].ToString());
                    dr.Close();
                    dr.Dispose();
                    return syllabus;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
            }
        }


        /// <summary>
        /// 根据内容ID,SYLLABUS数据表中的值，返回SYLLABUS
        /// </summary>
        /// <param name="subid"></param>
        /// <param name="conid"></param>
        /// <returns></returns>
        public static string GetTime(int subid, int conid)
        {
            // Sorting SUBJECTID descending reads the subject row before the -1 row when both
            // exist. The weight is returned as text, or null when there is no row.
            string sql = "select DEFAULTWEIGHT from SYLLABUS where CONTENTID=@CONTENTID and (SUBJECTID=@SUBJECTID or SUBJECTID=-1) order by SUBJECTID DESC";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] dbps = { db.MakeInParam("CONTENTID", conid), db.MakeInParam("SUBJECTID", subid) };
            using (IDataReader dr = db.ExecuteReader(sql, dbps))
            {
                if (dr.Read())
                {
                    SYSLLABUS syllabus = new SYSLLABUS();
                    // The SYSLLABUS object only holds the parsed float, so the returned text is
                    // the float's ToString. For example, a stored 1.50 comes back as 1.5.
                    syllabus.Defaultweight = float.Parse(dr[0].ToString());
                    dr.Close();
                    dr.Dispose();
                    return syllabus.Defaultweight.ToString();
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
            }
        }


        /// <summary>
        /// 根据内容ID,SYLLABUS数据表中的值，返回SYLLABUS
        /// </summary>
        /// <param name="conid"></param>
        /// <returns></returns>
        public static string GetTime(int conid)
        {
            // There is no subject filter and no ORDER BY. When several subjects share this
            // content, the weight comes from whichever row the database returns first. Null means
            // there is no row.
            string sql = "select DEFAULTWEIGHT from SYLLABUS where CONTENTID=@CONTENTID";
            IDBHelper db = DBUtil.GetInstance();
            using (IDataReader dr = db.ExecuteReader(sql, db.MakeParameters("CONTENTID", conid)))
            {
                if (dr.Read())
                {
                    SYSLLABUS syllabus = new SYSLLABUS();
                    syllabus.Defaultweight = float.Parse(dr[0].ToString());
                    dr.Close();
                    dr.Dispose();
                    return syllabus.Defaultweight.ToString();
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
            }
        }


        /// <summary>
        /// 添加SYLLABUS
        /// </summary>
        /// <param name="sys"></param>
        /// <returns></returns>
        public static bool AddSyllabus(SYSLLABUS sys)
        {
            string sql = "insert into SYLLABUS (CONTENTID,SUBJECTID,DEFAULTWEIGHT,REQUIREMENT) values (@CONTENTID,@SUBJECTID,@DEFAULTWEIGHT,@REQUIREMENT)";
            IDBHelper db = DBUtil.GetInstance();
            // DEFAULTWEIGHT and REQUIREMENT pass through DBUtil.GetNull, while the two IDs are
            // sent as given. Returns true once the row is inserted.
            DbParameter[] dbps = { 
                                    db.MakeInParam("CONTENTID",sys.ContentID),
                                    db.MakeInParam("SUBJECTID",sys.SubjectID),
                                    db.MakeInParam("DEFAULTWEIGHT",DBUtil.GetNull(sys.Defaultweight)),
                                    db.MakeInParam("REQUIREMENT",DBUtil.GetNull(sys.Requirement))
                                 };
            int affectedRows = db.ExecuteNonQuery(sql, dbps);
            if (affectedRows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 根据内容表ID删除SYLLABUS
        /// </summary>
        /// <param name="contentid"></param>
        /// <returns></returns>
        public static bool DelSyllabusByConID(int contentid)
        {
            
            // Removes the content's rows for every subject, including -1. Returns false when there
            // was nothing to delete, which is not an error.
            string sql="delete from SYLLABUS where CONTENTID=@CONTENTID";
            IDBHelper db = DBUtil.GetInstance();
            int affectedRows = db.ExecuteNonQuery(sql, db.MakeParameters("CONTENTID", contentid));
            if (affectedRows > 0) return true;
            else return false;
        }

        /// <summary>
        /// 根据考试科目ID删除SYLLABUS
        /// </summary>
        /// <param name="subjectid"></param>
        /// <returns></returns>
        public static bool DelSyllabusBySubID(int subjectid)
        {
            // Removes every row of the subject. Rows with SUBJECTID -1 are left alone unless -1 is
            // passed.
            string sql = "delete from SYLLABUS where SUBJECTID=@SUBJECTID";
            IDBHelper db = DBUtil.GetInstance();
            int affectedRows = db.ExecuteNonQuery(sql, db.MakeParameters("SUBJECTID", subjectid));
            if (affectedRows > 0) return true;
            else return false;
        }

        /// <summary>
        /// 根据内容ID删除SYLLABUS
        /// </summary>
        /// <param name="contentids"></param>
        /// <param name="subjectid"></param>
        /// <returns></returns>
        public static bool DelSyllabus(string contentids, int subjectid)
        {
            // contentids is a comma-separated ID list. DALUtil.CheckIntArray turns it into text,
            // which is placed inside IN (...), and only the subject ID is bound as a parameter.
            // For example, "3,8" with subject 2 deletes the rows for contents 3 and 8 under
            // subject 2.
            string sql = "delete from SYLLABUS where CONTENTID in (" + DALUtil.CheckIntArray(contentids) + ") and (SUBJECTID=@SUBJECTID)";
            IDBHelper db = DBUtil.GetInstance();
            int affectedRows = db.ExecuteNonQuery(sql, db.MakeInParam("SUBJECTID", subjectid));
            if (affectedRows > 0) return true;
            else return false;
        }

        /// <summary>
        /// 根据 考试科目编号更新SYLLABUS信息
        /// </summary>
        /// <param name="conid"></param>
        /// <param name="oldsubid"></param>
        /// <param name="newsubid"></param>
        /// <returns></returns>
        public static bool ModifySyllabus(int conid, int oldsubid, int newsubid)
        {
            string sql;
            // Moves one content's row from oldsubid to newsubid and stamps LASTUPDATED with the
            // server time. Returns false when the content had no row under oldsubid.
            sql = "update SYLLABUS set SUBJECTID=@NSUBJECTID,LASTUPDATED=getdate() where (CONTENTID=@CONTENTID and SUBJECTID=@SUBJECTID)";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] dbps = { db.MakeInParam("CONTENTID", conid), db.MakeInParam("NSUBJECTID", newsubid), db.MakeInParam("SUBJECTID", oldsubid) };
            int affectedRows = db.ExecuteNonQuery(sql, dbps);

            if (affectedRows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 更新内容范围信息
        /// </summary>
        /// <param name="conid"></param>
        /// <param name="subid"></param>
        /// <param name="times"></param>
        /// <returns></returns>
        public static bool UpdateSyllabus(int conid, int subid, string times)
        {
            double weight = 0;
            // If times does not parse, weight stays 0, so the weight is written as 0 and no error is
            // raised. For example, "1.5" stores 1.5, and "abc" stores 0.
            double.TryParse(times, out weight);
            // Only DEFAULTWEIGHT and LASTUPDATED change, and only on the row for exactly this
            // subject. A row stored with SUBJECTID -1 is not updated by a subid such as 4, and in
            // that case the call returns false.
            string sql = "update SYLLABUS set DEFAULTWEIGHT=@DEFAULTWEIGHT,LASTUPDATED=getdate() where (CONTENTID=@CONTENTID and SUBJECTID=@SUBJECTID)";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] dbps = { db.MakeInParam("DEFAULTWEIGHT", weight), db.MakeInParam("CONTENTID", conid), db.MakeInParam("SUBJECTID", subid) };
            int affectedRows = db.ExecuteNonQuery(sql, dbps);

            if (affectedRows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
