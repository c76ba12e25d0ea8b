/*
 * Manages the COURSESSUBJECTS link table between courses and subjects. Each static method takes a
 * helper from DBUtil.GetInstance and runs a single statement, so no state is shared and calls need
 * no order. Lookups go by course or by subject and return link objects, subject IDs, or subject
 * names grouped per course. Writes add one link, guarded against duplicates, or remove all links
 * of a course.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL.Util;
using System.Data;
using System.Data.Common;

namespace Nature.DAL
{
    public class Cour_SubService
    {

        /// <summary>
        /// 根据课程获取 其对应的学科 列表
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static List<COURSESSUBJECTS> GetCourseSubjectByCourseID(int courseid)
        {
            // Columns are read by position below, so the select list order LASTUPDATED, COURSEID,
            // SUBJECTID must stay as it is.
            string strSql = "select LASTUPDATED,COURSEID, SUBJECTID from COURSESSUBJECTS where COURSEID=@COURSEID";
            IDBHelper helper = DBUtil.GetInstance();
            List<COURSESSUBJECTS> courseSubjects = new List<COURSESSUBJECTS>();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql,
                new DbParameter[]{helper.MakeInParam("COURSEID",courseid)});

            foreach (DataRow dr in dt.Rows)
            {
                COURSESSUBJECTS courses = new COURSESSUBJECTS();
                courses.Lastupdated = Convert.ToDateTime(dr[0]);
                courses.CourseID = Convert.ToInt32(dr[1]);
                courses.SubjectID = Convert.ToInt32(dr[2]);
                courseSubjects.Add(courses);
            }
            return courseSubjects;
        }
        /// <summary>
        /// 根据学科 获取课程 列表
        /// </summary>
        /// <param name="subjectid"></param>
        /// <returns></returns>
        public static List<COURSESSUBJECTS> GetCourseSubjectBySubjectID(int subjectid)
        {
            // Mirror of GetCourseSubjectByCourseID filtered by subject instead of course, with the
            // same positional mapping.
            string strSql = "select LASTUPDATED,COURSEID,SUBJECTID from COURSESSUBJECTS where SUBJECTID=@SUBJECTID";
            IDBHelper helper = DBUtil.GetInstance();
            List<COURSESSUBJECTS> courseSubjects = new List<COURSESSUBJECTS>();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql,
                new DbParameter[] { helper.MakeInParam("SUBJECTID", subjectid) });

            foreach (DataRow dr in dt.Rows)
            {
                COURSESSUBJECTS courses = new COURSESSUBJECTS();
                courses.Lastupdated = Convert.ToDateTime(dr[0]);
                courses.CourseID = Convert.ToInt32(dr[1]);
                courses.SubjectID = Convert.ToInt32(dr[2]);
                courseSubjects.Add(courses);
            }
            return courseSubjects;
        }

        public static List<int> GetSubjectIDs(int courseid)
        {
            // Returns only the subject IDs; an empty list means the course has no links.
            string strSql = "select SUBJECTID from COURSESSUBJECTS where COURSEID=@courid";
            IDBHelper helper = DBUtil.GetInstance();
            List<int> subjectIDs = new List<int>();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql, new DbParameter[] { helper.MakeInParam("courid", courseid) });
            foreach (DataRow row in dt.Rows)
            {
                subjectIDs.Add(Convert.ToInt32(row[0]));
            }
            return subjectIDs;
        }

        /// <summary>
        /// 获取课程对象对应的学科列表
        /// </summary>
        /// <returns></returns>
        public static Dictionary<int,List<string>> GetCourseSubject()
        {
            // The inner join keeps only links whose subject exists in SUBJECT, and SUBJECTID>0
            // drops links with zero or negative IDs.
            string strSql = "select cs.COURSEID,s.NAME,cs.SUBJECTID from COURSESSUBJECTS "
                        +" cs inner join SUBJECT s on s.SUBJECTID=cs.SUBJECTID "
                        +" where cs.SUBJECTID>0";
            IDBHelper helper = DBUtil.GetInstance();
            List<string> subName;
            Dictionary<int, List<string>> subjectNamesByCourse = new Dictionary<int, List<string>>();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql);
            int id;
            string name;
            foreach (DataRow dr in dt.Rows)
            {
                id= Convert.ToInt32(dr["COURSEID"]);
                name= Convert.ToString(dr["NAME"]);
                subName = new List<string>();
                // Groups names per course: a course's first row creates its list and later rows
                // append to it. Example: rows (3, Physics), (3, Math), (4, Art) give {3: [Physics,
                // Math], 4: [Art]}; name order follows row order, which the query leaves
                // unspecified.
                if (!subjectNamesByCourse.ContainsKey(id))
                {
                    subName.Add(name);
                    subjectNamesByCourse.Add(id, subName);
                }
                else
                {
                    subName = subjectNamesByCourse[id];
                    subName.Add(name);
                    subjectNamesByCourse[id] = subName;
                }

            }
            return subjectNamesByCourse;
        }
        /// <summary>
        /// 在表中为课程添加一个学科的关联
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="subjectid"></param>
        /// <returns></returns>
        public static bool AddCourseSubjects(int courseid, int subjectid)
        {
            // The IF NOT EXISTS guard keeps pairs unique: an existing pair is left alone, no row
            // is counted, and the method returns false, so false also covers an already linked
            // pair.
            string strSql = @"if not exists ( select * from coursessubjects where COURSEID=@COURSEID and SUBJECTID=@SUBJECTID) " 
                +" insert into COURSESSUBJECTS (COURSEID,SUBJECTID) values (@COURSEID,@SUBJECTID)";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbpar = new DbParameter[] { helper.MakeInParam("COURSEID", courseid),helper.MakeInParam("SUBJECTID",subjectid) };
            if (helper.ExecuteNonQuery(strSql,dbpar)>0)
            {
                return true;
            }
            return false;
        }

        
        public static bool DelCourseSubjectsByCouID(int courseid)
        {
            // Removes every subject link of the course; returns false when the course had none.
            string strSql = "delete from COURSESSUBJECTS where COURSEID=@COURSEID";
            IDBHelper helper = DBUtil.GetInstance();
            if (helper.ExecuteNonQuery(strSql, new DbParameter[] { helper.MakeInParam("COURSEID",courseid) }) > 0)
            {
                return true;
            }
            return false;

        }
    }
}
