/*
 * Looks up, adds, changes and deletes exam subjects in the SUBJECT table and returns SUBJECT
 * objects or lists of them. The user-based queries decide which subjects to return by matching
 * Course.KEYSUBJECTID against the courses that View_CourseUser lists for the given userid. Each
 * static method gets a new IDBHelper from DBUtil.GetInstance and keeps no state between calls.
 * Nullable text columns are read through DBUtil.DB2Value with an empty-string default, and
 * deletion is left to the sp_drop_subject stored procedure.
 */
using System;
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
    public class SUBJECTService
    {
        /// <summary>
        /// 读取考试科目数据表中的值，返回考试科目列表
        /// </summary>
        /// <returns></returns>
        public static List<SUBJECT> GetAllSubjects()
        {
            // The filter SUBJECTID>0 leaves out rows whose ID is zero or negative. SubjectCode is
            // read here but not in the other list methods.
            string sql = "select SUBJECTID,[NAME],[DESCRIPTION],[SubjectCode] from SUBJECT where SUBJECTID>0";
            IDBHelper db = DBUtil.GetInstance();
            List<SUBJECT> subs = new List<SUBJECT>();
            DataTable dt = new DataTable();

            db.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                SUBJECT sub = new SUBJECT();

                sub.SubjectID = Convert.ToInt32(dr["SubjectID"]);
                sub.Name = dr["Name"].ToString();
                sub.Description = DBUtil.DB2Value(dr["Description"], "").ToString();
                sub.SubjectCode = DBUtil.DB2Value(dr["SubjectCode"],"").ToString(); 
                subs.Add(sub);
            }
            return subs;
        }

        public static List<SUBJECT> GetAllSubjectsByUserID(int userid)
        {
            // Returns the subjects the user created, plus the key subjects of any course listed
            // for the user in View_CourseUser. The userid is written into the text for the first
            // condition and passed as @userID for the second. Because the second condition is an
            // IN test on SUBJECT, a subject that matches both conditions still comes back only
            // once.
            string sql ="select * from SUBJECT where createid="+userid+" or SUBJECTID in (select distinct c.KEYSUBJECTID from Course c where 1=1 ";

            string viewName = "View_CourseUser";
            sql += " and courseid in (select courseid from " + viewName + " where userid=@userID) )";

            IDBHelper db = DBUtil.GetInstance();
            List<SUBJECT> subs = new List<SUBJECT>();
            DataTable dt = new DataTable();

            db.Fill(dt, sql,db.MakeInParam("userID",userid));
            foreach (DataRow dr in dt.Rows)
            {
                SUBJECT sub = new SUBJECT();

                // Values are read by position from select *, so this depends on the first three
                // SUBJECT columns being the ID, the name and the description, in that order.
                sub.SubjectID = Convert.ToInt32(dr[0]);
                sub.Name = dr[1].ToString();
                sub.Description = DBUtil.DB2Value(dr[2], "").ToString();
                subs.Add(sub);
            }
            return subs;
        }

        /// <summary>
        /// 根据课程ID获取考试科目
        /// </summary>
        /// <param name="courseid">课程ID</param>
        /// <returns></returns>
        public static List<SUBJECT> GetSubjectsByCourseID(int courseid)
        {
            // Joins SUBJECT with coursessubjects and keeps the rows for this course. Fields are
            // read by column name, so the extra columns from the join are ignored.
            string sql = "select * from subject s inner join coursessubjects cs on s.subjectid=cs.subjectid where cs.courseid=@courseid";
            List<SUBJECT> subs = new List<SUBJECT>();
            DataTable dt = new DataTable();

            IDBHelper db = DBUtil.GetInstance();
            db.Fill(dt, sql, db.MakeInParam("courseid", courseid));
            foreach (DataRow dr in dt.Rows)
            {
                SUBJECT sub = new SUBJECT();

                sub.SubjectID = Convert.ToInt32(dr["SubjectID"]);
                sub.Name = dr["Name"].ToString();
                sub.Description = DBUtil.DB2Value(dr["Description"], "").ToString();

                subs.Add(sub);
            }
            return subs;
        }


        /// <summary>
        /// 根据考试科目id查询考试科目表中的一行数据，返回考试科目对象
        /// </summary>
        /// <param name="subjectid"></param>
        /// <returns></returns>
        public static SUBJECT GetSubject(int subjectid)
        {
            string sql = "select SUBJECTID,[NAME],[DESCRIPTION],LASTUPDATED from SUBJECT where SUBJECTID=@subjectid";
            IDBHelper db = DBUtil.GetInstance();
            // Returns null when no subject has this ID. LASTUPDATED must hold a value, because
            // Convert.ToDateTime throws on a database NULL.
            using (IDataReader dr = db.ExecuteReader(sql, db.MakeParameters("subjectid", subjectid)))
            {
                if (dr.Read())
                {
                    SUBJECT subject = new SUBJECT();
                    subject.SubjectID = Convert.ToInt32(dr[0]);
                    subject.Name = dr[1].ToString();
                    subject.Description = DBUtil.DB2Value(dr[2], "").ToString();
                    subject.Lastupdated = Convert.ToDateTime(dr[3]);
                    dr.Close();
                    dr.Dispose();
                    return subject;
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
        /// 根据机构ID 返回科目列表
        /// </summary>
        /// <param name="branchGroupID"></param>
        /// <returns></returns>
        public static List<SUBJECT> GetSubjectByBranchGroupID(int branchGroupID,int userID)
        {
            IDBHelper db = DBUtil.GetInstance();
            List<SUBJECT> subjectList = new List<SUBJECT>();
            DataTable dt = new DataTable();
            // The result is built in two passes. The first pass gets the key subjects of courses
            // the user is linked to through View_CourseUser. The second gets the subjects created
            // by any user of the branch group. userID is used only in the first pass, and
            // branchGroupID only in the second.
            string sql = " select subjectid,name,description,Created,CreateID from [SUBJECT] where \n"
                + " SUBJECTID in (select c.KEYSUBJECTID from Course c where 1=1 \n";
            
            string viewName="View_CourseUser";
            sql += " and courseid in (select courseid from " + viewName + " where userid=@userID)";
            sql += " )";
            
            db.Fill(dt, sql,db.MakeInParam("userID",userID));
            foreach (DataRow dr in dt.Rows)
            {
                SUBJECT subject = new SUBJECT();
                subject.SubjectID = Convert.ToInt32(dr["SubjectID"]);
                subject.Name = dr["Name"].ToString();
                subject.Description = DBUtil.DB2Value(dr["Description"], "").ToString();
                subjectList.Add(subject);
            }

            //获取
            string sqladmin = "select subjectid,name,description,Created,CreateID "
                +" from [SUBJECT] where createid in (select userid from userinfo where branchGroupID=@branchGroupID) ";

            // The second pass adds a subject only if its ID is not already in the list, so each
            // subject appears once and the entries from the first pass are kept. For example,
            // first-pass IDs 3 and 5 with second-pass IDs 5 and 7 give 3, 5, 7. The check scans
            // the whole list for every row.
            db.Fill(dt, sqladmin, db.MakeInParam("branchGroupID", branchGroupID));
            foreach (DataRow dr in dt.Rows)
            {
                int subjectID = Convert.ToInt32(dr["subjectID"]);
                bool isexist=false;
                foreach (SUBJECT subject in subjectList)
                {
                    if (subject.SubjectID == subjectID) 
                    {
                        isexist = true;
                        break;
                    } 
                }
                if (!isexist) 
                {
                    SUBJECT subject = new SUBJECT();
                    subject.SubjectID = Convert.ToInt32(dr["SubjectID"]);
                    subject.Name = dr["Name"].ToString();
                    subject.Description = DBUtil.DB2Value(dr["Description"], "").ToString();
                    subjectList.Add(subject);
                }
            }
            return subjectList;
        }
        /// <summary>
        /// 检查名称是否已经存在．
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool CheckSubjectExist(string name, string id)
        {
            string sql = "select * from SUBJECT where NAME = @name";
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // With no id, any subject with this name counts as a match. With an id, that subject
            // itself is left out, so keeping a subject's current name is not a clash. A
            // non-numeric id makes Convert.ToInt32 throw.
            if (string.IsNullOrEmpty(id))
            {
                db.Fill(dt, sql, db.MakeParameters("name", name));
            }
            else
            {
                sql += " and SUBJECTID <>@ID";
                db.Fill(dt, sql, db.MakeInParam("name", name), db.MakeInParam("ID", Convert.ToInt32(id)));
            }
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 根据考试科目名称求科目编号
        /// </summary>
        /// <param name="subName"></param>
        /// <returns></returns>
        public static int GetSubjectIDByName(string subName)
        {
            // Takes one row when several subjects share the name, and returns 0 when none has it,
            // so callers must treat 0 as not found.
            string sql = "select top 1 SUBJECTID from SUBJECT where name=@name";
            IDBHelper db = DBUtil.GetInstance();
            using (IDataReader dr = db.ExecuteReader(sql, db.MakeInParam("name", subName)))
            {
                if (dr.Read())
                {
                    int subID = Convert.ToInt32(dr[0]);
                    dr.Close();
                    dr.Dispose();
                    return subID;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
            }
        }
        /// <summary>
        /// 添加考试科目
        /// </summary>
        /// <param name="sub"></param>
        /// <returns></returns>
        public static int AddSubject(SUBJECT sub)
        {
            string sql = "insert into SUBJECT (NAME,DESCRIPTION,Created,CreateID) values (@name,@description,getdate(),@CreateID)";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] dbps = { 
                                     db.MakeInParam("name",sub.Name),
                                     db.MakeInParam("description",sub.Description),
                                     db.MakeInParam("CreateID",DBUtil.GetNull(sub.CreateID))
                                 };
            // The identity query is added to the same batch, so ExecuteScalar returns the
            // SUBJECTID that this insert just created.
            sql += "SELECT @@IDENTITY";
            return Convert.ToInt32(db.ExecuteScalar(sql, dbps));
        }

        /// <summary>
        /// 删除考试科目
        /// </summary>
        /// <param name="id"></param> 
        /// <returns></returns>
        public static bool DelSubject(int id) 
        { 
            try 
            {
                string spName = "sp_drop_subject";
                IDBHelper db = DBUtil.GetInstance();
                // The removal itself is done by sp_drop_subject. Any exception is logged with the
                // method name and turned into false.
                db.ExecuteProcedure(spName, db.MakeInParam("subjectid", id));
                return true;
            }
            catch (Exception e) 
            {
                Logger.Log(Logger.LEVEL.ERROR, "SubjectService.DelSubject", e.Message);
                return false;
            }
            }

        /// <summary>
        /// 更新考试科目信息
        /// </summary>
        /// <param name="sub"></param>
        /// <returns></returns>
        public static bool ModifySubject(SUBJECT sub)
        {

            string sql = "update SUBJECT set NAME=@NAME,DESCRIPTION=@DESCRIPTION,LASTUPDATED=@LASTUPDATED where SUBJECTID=@subjectid";
            IDBHelper db = DBUtil.GetInstance();
            // LASTUPDATED is taken from the object rather than set by the database, so the caller
            // must fill in sub.Lastupdated. Only the description goes through DBUtil.GetNull.
            DbParameter[] dbps = {
                                     db.MakeInParam("NAME",sub.Name), 
                                     db.MakeInParam("DESCRIPTION",DBUtil.GetNull(sub.Description)),
                                     db.MakeInParam("LASTUPDATED",sub.Lastupdated),
                                     db.MakeInParam("subjectid",sub.SubjectID)
                                 };
            int i = db.ExecuteNonQuery(sql, dbps);
            // Returns true when a row with this SubjectID was changed, and false when none
            // matched.
            if (i > 0)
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
