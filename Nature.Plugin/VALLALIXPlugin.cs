using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using Nature.BLL;
using Nature.Common;
using Nature.Common.Export;
using Nature.DAL.Util;
using Nature.Model;

namespace Nature.Plugin
{
    public class VALLALIXPlugin
    {
        /// <summary>
        /// Inserts or updates one student's row for a course and semester. ScoreType selects which
        /// single score column (total, first retake or re-study) is written. The other two score
        /// columns are never touched. A ScoreType outside 1–3 writes none of them.
        /// </summary>
        public static bool AddCourseSchoolReport(int SemesterID, int CourseID, int UserID, string Credit, int Postpone, int CheckType, int ScoreType, string Score1, string Score2, string Score3, string Score4, string Score5, string Score6, string UsualScore, string PaperScore, string RatioScore, string TotalScore, string FirstRepetitionScore, string RepetitionScore)
        {
            string text = string.Empty;
            string text2 = string.Empty;
            string text3 = string.Empty;
            if (ScoreType == 1)
            {
                text = " , TotalScore=@TotalScore ";
                text2 = ",TotalScore ";
                text3 = " ,@TotalScore";
            }
            else if (ScoreType == 2)
            {
                text = " , FirstRepetitionScore=@FirstRepetitionScore ";
                text2 = ",FirstRepetitionScore ";
                text3 = " ,@FirstRepetitionScore";
            }
            else if (ScoreType == 3)
            {
                text = " , RepetitionScore=@RepetitionScore ";
                text2 = ",RepetitionScore ";
                text3 = " ,@RepetitionScore";
            }
            // The existence check and the write run in one batch keyed on course, semester and
            // user. A repeated call therefore updates the row instead of adding another, and each
            // update sets UpdateDate.
            string sql = "if not exists (select courseID from CourseSchoolReport where courseID=@courseID and SemesterID=@SemesterID and UserID=@UserID) ";
            sql = sql + " insert into CourseSchoolReport(SemesterID,CourseID,UserID,Credit,Postpone,CheckType,ScoreType,Score1,Score2,Score3,Score4,Score5,Score6,UsualScore,PaperScore,RatioScore " + text2 + ") ";
            sql = sql + " values(@SemesterID,@CourseID,@UserID,@Credit,@Postpone,@CheckType,@ScoreType,@Score1,@Score2,@Score3,@Score4,@Score5,@Score6,@UsualScore,@PaperScore,@RatioScore " + text3 + ")";
            sql = sql + " else update CourseSchoolReport set Credit=@Credit,Postpone=@Postpone,CheckType=@CheckType,ScoreType=@ScoreType,Score1=@Score1,Score2=@Score2,Score3=@Score3,Score4=@Score4,Score5=@Score5,Score6=@Score6,UsualScore=@UsualScore,PaperScore=@PaperScore,RatioScore=@RatioScore,UpdateDate=getdate() " + text;
            sql += " where courseID=@courseID and SemesterID=@SemesterID and UserID=@UserID ";
            IDBHelper instance = DBUtil.GetInstance();
            // All three score parameters are always supplied, and only the one named in the SQL is
            // used.
            DbParameter[] commandParameters = new DbParameter[19]
            {
            instance.MakeInParam("SemesterID", SemesterID),
            instance.MakeInParam("CourseID", CourseID),
            instance.MakeInParam("UserID", UserID),
            instance.MakeInParam("Credit", Credit),
            instance.MakeInParam("Postpone", Postpone),
            instance.MakeInParam("CheckType", CheckType),
            instance.MakeInParam("ScoreType", ScoreType),
            instance.MakeInParam("Score1", Score1),
            instance.MakeInParam("Score2", Score2),
            instance.MakeInParam("Score3", Score3),
            instance.MakeInParam("Score4", Score4),
            instance.MakeInParam("Score5", Score5),
            instance.MakeInParam("Score6", Score6),
            instance.MakeInParam("UsualScore", UsualScore),
            instance.MakeInParam("PaperScore", PaperScore),
            instance.MakeInParam("RatioScore", RatioScore),
            instance.MakeInParam("TotalScore", TotalScore),
            instance.MakeInParam("FirstRepetitionScore", FirstRepetitionScore),
            instance.MakeInParam("RepetitionScore", RepetitionScore)
            };
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the archive rows for one graduation month. The month is read from the first
        /// row, so every row in dt must share the same byny. An empty table deletes rows with byny
        /// 0 and copies nothing.
        /// </summary>
        public static bool SaveFileDocument(DataTable dt)
        {
            IDBHelper instance = DBUtil.GetInstance();
            int num = 0;
            if (dt.Rows.Count > 0)
            {
                num = Convert.ToInt32(dt.Rows[0]["byny"]);
            }
            // The delete runs on its own before the copy and is not rolled back when the copy
            // fails.
            string sqlText = "delete from fileDocument where byny=@byny";
            int num2 = instance.ExecuteNonQuery(sqlText, instance.MakeInParam("byny", num));
            if (num2 > 0)
            {
                Logger.Log(Logger.LEVEL.INFO, "fileDocument 删除！", "删除毕业年月" + num + "的数据" + num2 + "条");
            }
            try
            {
                instance = DBUtil.GetInstance();
                // Without column mappings, SqlBulkCopy matches columns by position, so dt must
                // list its columns in the fileDocument column order.
                using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(instance.GetDbConnection() as SqlConnection))
                {
                    sqlBulkCopy.DestinationTableName = "fileDocument";
                    sqlBulkCopy.WriteToServer(dt);
                    sqlBulkCopy.Close();
                    instance.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.INFO, "fileDocument！", ex.Message + ex.StackTrace);
                return false;
            }
        }

        public static List<string> getGraduatedList()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select byny from fileDocument group by byny order by byny desc";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            List<string> list = new List<string>();
            foreach (DataRow row in dataTable.Rows)
            {
                list.Add(row["byny"].ToString());
            }
            return list;
        }

        public static DataTable getFileDocument(string byny)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "SELECT [yx],[zy],[bj],[xh],[xm],[xllx],[rxny] ,[byny],[xcrq],[gdrq],[cjdpath] ,[ywcjdpath],[zlcj],[zrz],[bgqx] ,[kfbs] ,[scfs]\r\n                        ,[jsjwj],[ywjsjwj],[jsjwjdx],[ywjsjwjdx],[gzgz],[gzsj],[gzr] ,[gzjg],[dzwjxcxt],[gdfs],[nd] ,[fz],[wjbsm],[ys]\r\n                        ,[ccgs],[jgrylx],[jgrymc],[gzzs],[gzzsyz],[qmsfbs],[stbsf1],[stbsf2],[gxmc],[createdate],[updatedate]\r\n                        FROM [dbo].[fileDocument] where byny=@byny";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("byny", byny));
            return dataTable;
        }

        public static bool ModifyGDRQ(string byny, DateTime gdrq)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sqlText = " update fileDocument set gdrq=@gdrq where byny=@byny";
            if (instance.ExecuteNonQuery(sqlText, instance.MakeInParam("byny", byny), instance.MakeInParam("gdrq", gdrq)) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// SUM returns NULL when the user has no rows, and that case is reported as 0.
        /// </summary>
        public static double getStuTotalCredit(int userID)
        {
            string sql = " select SUM(CAST(Credit as float)) as totalCredit from CourseSchoolReport csr inner join COURSE c on c.COURSEID=csr.CourseID  where UserID=@UserID ";
            IDBHelper instance = DBUtil.GetInstance();
            using (IDataReader dataReader = instance.ExecuteReader(sql, instance.MakeInParam("UserID", userID)))
            {
                if (dataReader.Read())
                {
                    double result = 0.0;
                    if (!DBNull.Value.Equals(dataReader["totalCredit"]))
                    {
                        result = Convert.ToDouble(dataReader["totalCredit"]);
                    }
                    dataReader.Close();
                    dataReader.Dispose();
                    return result;
                }
                dataReader.Close();
                dataReader.Dispose();
                return 0.0;
            }
        }

        public static DataTable GetCourseSchoolReport_Admin(int subjectID, int userID, string groupids)
        {
            return GetCourseSchoolReport(subjectID, userID, 1, groupids);
        }

        /// <summary>
        /// Lists courses with their per-semester student counts and publish settings. When userID
        /// is positive, the list is restricted to courses the user, or the users of groupids, can
        /// reach either directly or through a group. flag &gt; 0 restricts this to rows with
        /// AdminFlag = 1.
        /// </summary>
        public static DataTable GetCourseSchoolReport(int subjectID, int userID, int flag, string groupids)
        {
            string text = string.Empty;
            text = "where 1=1 ";
            string text2 = string.Empty;
            string text3 = string.Empty;
            if (subjectID != 0)
            {
                text = text + " and c.courseid IN (Select CourseID From CoursesSubjects where SubjectID =" + subjectID + " ) ";
            }
            if (flag > 0)
            {
                text2 = " and cu.AdminFlag=1 ";
                text3 = " and cg.AdminFlag=1 ";
            }
            string text4 = "";
            if (userID > 0)
            {
                // The temp table is dropped first so that a second call on the same session does
                // not fail on SELECT INTO.
                text4 = "if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#vallalix_temp_courseids')) ";
                text4 += "drop table #vallalix_temp_courseids;";
                // A CoursesUsers or CoursesGroups row with courseid -1 matches every course.
                text4 = text4 + " select * into #vallalix_temp_courseids from (Select distinct c.COURSEID from Course c,CoursesUsers cu where ((c.Courseid = cu.Courseid or cu.courseid = -1) " + text2 + ") ";
                if (String.IsNullOrEmpty(groupids))
                {
                    text4 += " and cu.UserID = @userID ";
                }
                else
                {
                    // Group IDs are cut down to digits, commas and spaces before being placed in
                    // the IN list.
                    text4 = text4 + "  and cu.UserID in(select UserID from GroupUser where GroupID in(" + SanitizeIdList(groupids) + ")) ";
                }
                text4 += " union ";
                text4 += " Select distinct c.COURSEID from Course c,GroupUser gu,CoursesGroups cg where ";
                text4 = text4 + " (((c.Courseid = cg.Courseid or cg.courseid = -1)) and (gu.Groupid =cg.Groupid " + text3 + ")  ";
                if (String.IsNullOrEmpty(groupids))
                {
                    text4 += " and (gu.Userid = @userID) ";
                }
                else
                {
                    text4 = text4 + "  and gu.Userid in(select UserID from GroupUser where GroupID in(" + SanitizeIdList(groupids) + "))   ";
                }
                text4 += " )) as tab ";
                // Fill is called without parameters, so @userID is replaced with the integer text
                // directly.
                text4 = text4.Replace("@userID", userID.ToString());
                text += " and c.courseid in (select CourseID from #vallalix_temp_courseids)";
            }
            // The + binds before ??, so the whole string is never null and the ?? has no effect.
            string selectText = text4 + "select c.courseid,c.name,c.EnglishName,c.courseCode,css.SemesterID,css.Name as semesterName,css.studentCount,css.dueDate,sps.publishType,sps.publishDate, cp.price,cp.paperID,cp.deadline,c.description,c.coursecode,cp.isShowAnswer,cp.PracticeArrange,cp.ConsumeType,cp.Points,cp.During,cp.Deadline cpDeadline,s.name as keySubjectName\r\n                        \r\n                        from course c left join coursepracticesetting cp on cp.courseid=c.courseid\r\n                        left join subject s on c.keysubjectid=s.subjectid\r\n                        left join (select CourseSemester.*,s.Name,s.DueDate from (\r\n                        select CourseID,SemesterID,COUNT(*) as studentCount from CourseSchoolReport\r\n                        group by CourseID,SemesterID ) as CourseSemester\r\n                        inner join Semester s on s.SemesterID=CourseSemester.SemesterID) as css on css.CourseID=c.COURSEID\r\n                        left join ScorePublishSet sps on sps.courseID=c.COURSEID and sps.SemesterID=css.SemesterID\r\n                           " + text ?? "";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        public static DataTable getCourseSchoolReport(int semesterID, int courseID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select UserID,TotalScore,FirstRepetitionScore,RepetitionScore,ScoreType from [CourseSchoolReport] where SemesterID=@SemesterID and CourseID=@CourseID";
            DataTable dataTable = new DataTable();
            DbParameter[] commandParameters = new DbParameter[2]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID)
            };
            instance.Fill(dataTable, sql, commandParameters);
            return dataTable;
        }

        public static DataTable getCourseScoreStatus()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select csr.SemesterID, csr.CourseID, ScoreType from CourseSchoolReport csr group by SemesterID, CourseID, ScoreType";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Returns three row sets, joined with UNION ALL, for each semester and course: numeric
        /// passes, exempt passes of marked courses, and passes of graded courses. Each row carries
        /// the same total, so a caller adds the passCount values and uses total once.
        /// </summary>
        public static DataTable getpassRateCheckType()
        {
            IDBHelper instance = DBUtil.GetInstance();
            // A numeric pass here is anything above 59 after addScore. For example, 59.5 passes in
            // this count, while the credit rules require 60.
            string text = "select *,(select COUNT(1) from CourseSchoolReport csr where csr.SemesterID=cstemp.SemesterID and csr.CourseID=cstemp.CourseID and CheckType=1 and ISNUMERIC(TotalScore)=1 and (CAST(TotalScore as float)+ISNULL(addScore,0))>59 ) as passCount  ";
            text += " from (select SemesterID,CourseID,COUNT(1) as total from CourseSchoolReport group by SemesterID,CourseID) as cstemp";
            text += " union all ";
            text += " select *,(select COUNT(1) from CourseSchoolReport csr where csr.SemesterID=cstemp.SemesterID and csr.CourseID=cstemp.CourseID and CheckType=1 and TotalScore ='免试' ) as passCount  ";
            text += " from (select SemesterID,CourseID,COUNT(1) as total from CourseSchoolReport group by SemesterID,CourseID) as cstemp";
            text += " union all ";
            text += " select *,(select COUNT(1) from CourseSchoolReport csr where csr.SemesterID=cstemp.SemesterID and csr.CourseID=cstemp.CourseID and CheckType=2 and TotalScore in('优','良','中','及格','免试'))  as passCount";
            text += " from (select SemesterID,CourseID,COUNT(1) as total from CourseSchoolReport group by SemesterID,CourseID) as cstemp";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text);
            return dataTable;
        }

        public static DataTable getCourseSchoolReportGroupbyCheckType()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select SemesterID,CourseID,CheckType from CourseSchoolReport group by SemesterID,CourseID,CheckType ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        public static DataTable getCourseSchoolReportGroupbyCredit()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select SemesterID,CourseID,Credit from CourseSchoolReport group by SemesterID,CourseID,Credit ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        public static DataTable getCourseUnit()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select CourseCode,CourseUnitName from [CourseUnit] ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Pages students of one course and semester, ordered by login name. limit 0 returns every
        /// row and leaves count at 0. Paging skips the first start users by excluding them with a
        /// NOT IN subquery that uses the same filters and order.
        /// </summary>
        public static DataTable QueryCourseSchoolReport(int courseID, int semesterID, Dictionary<string, string> parmsDic, int start, int limit, out int count)
        {
            IDBHelper instance = DBUtil.GetInstance();
            List<DbParameter> list = new List<DbParameter>();
            string text = string.Empty;
            foreach (KeyValuePair<string, string> parm in parmsDic)
            {
                if (parm.Key.Equals("Name"))
                {
                    text += " AND u.NAME like @NAME ";
                    list.Add(instance.MakeInParam("NAME", "%" + parm.Value + "%"));
                }
                else if (parm.Key.Equals("chineseName"))
                {
                    text += " AND u.chineseName like @chineseName ";
                    list.Add(instance.MakeInParam("chineseName", "%" + parm.Value + "%"));
                }
                else if (parm.Key == "beginScore")
                {
                    try
                    {
                        // A numeric beginScore is written into the SQL as a number. Any other text
                        // becomes an exact-match filter on TotalScore.
                        Convert.ToDouble(parm.Value);
                        text = text + " and  CheckType=1 and ISNUMERIC(csr.TotalScore)=1 and CAST(csr.TotalScore as float) >=" + Convert.ToDouble(parm.Value) + " ";
                    }
                    catch (Exception)
                    {
                        text += " and  CheckType=1 and csr.TotalScore=@beginScore ";
                        list.Add(instance.MakeInParam("beginScore", parm.Value ?? string.Empty));
                    }
                }
                else if (parm.Key == "endScore")
                {
                    text = text + " and  CheckType=1 and ISNUMERIC(csr.TotalScore)=1 and CAST(csr.TotalScore as float) <" + Convert.ToDouble(parm.Value) + " ";
                }
                else if (parm.Key == "InvestigateScore")
                {
                    text += " and  CheckType=2 and csr.TotalScore=@InvestigateScore ";
                    list.Add(instance.MakeInParam("InvestigateScore", parm.Value ?? string.Empty));
                }
            }
            list.Add(instance.MakeInParam("CourseID", courseID));
            list.Add(instance.MakeInParam("SemesterID", semesterID));
            string text2 = "select top " + limit + " csr.*,u.NAME,u.CHINESENAME from CourseSchoolReport csr ";
            if (limit == 0)
            {
                text2 = "select csr.*,u.NAME,u.CHINESENAME from CourseSchoolReport csr ";
            }
            text2 += " inner join USERINFO u on csr.UserID=u.USERID ";
            text2 = text2 + " where csr.CourseID=@CourseID and SemesterID=@SemesterID " + text;
            if (start > 0)
            {
                text2 += " and u.USERID not in( ";
                text2 = text2 + " select top " + start + " u.USERID from CourseSchoolReport csr inner join USERINFO u on csr.UserID=u.USERID where csr.CourseID=@CourseID and SemesterID=@SemesterID " + text + " order by u.name) ";
            }
            text2 += " order by u.name ";
            count = 0;
            if (limit > 0)
            {
                string sql = "select count(1)  from CourseSchoolReport csr";
                sql += " inner join USERINFO u on csr.UserID=u.USERID ";
                sql = sql + " where csr.CourseID=@CourseID and SemesterID=@SemesterID " + text;
                // The count uses the same filters without paging, so it is the total across all
                // pages.
                count = Convert.ToInt32(instance.ExecuteScalar(sql, list.ToArray()));
            }
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text2, list.ToArray());
            return dataTable;
        }

        public static DataTable getCourseSchoolReportByUserID(int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string text = "select csr.*,s.*,c.CourseCode,c.NAME as courseName ,c.EnglishName,sar.UserID as applyStatus,sar.Status from CourseSchoolReport csr inner join Semester s on s.SemesterID=csr.SemesterID ";
            text += " inner join COURSE c on c.COURSEID=csr.CourseID left join StudentApplyRecord sar on sar.SemesterID =csr.SemesterID and sar.CourseID=csr.CourseID  and sar.UserID=csr.UserID ";
            text += " where csr.UserID = @UserID order by EndDate,c.CourseCode";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text, instance.MakeInParam("UserID", userID));
            return dataTable;
        }

        /// <summary>
        /// Counts score rows, so a student with three courses in a semester adds 3.
        /// </summary>
        public static Dictionary<int, int> getSemesterPersonCount()
        {
            IDBHelper instance = DBUtil.GetInstance();
            Dictionary<int, int> dictionary = new Dictionary<int, int>();
            string selectText = "select SemesterID, COUNT(1) personCount from CourseSchoolReport group by SemesterID ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            foreach (DataRow row in dataTable.Rows)
            {
                dictionary.Add(Convert.ToInt32(row["SemesterID"]), Convert.ToInt32(row["personCount"].ToString()));
            }
            return dictionary;
        }

        public static DataTable getScorePublishSet()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select SemesterID,CourseID,publishType,publishDate from ScorePublishSet ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        public static DataTable getScorePublishSetbyCourseID(int courseID, int publishStatus)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select SemesterID,CourseID,publishType from ScorePublishSet where publishType=@publishType and courseID=@courseID";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("publishType", publishStatus), instance.MakeInParam("courseID", courseID));
            return dataTable;
        }

        public static List<int> getGroupIDsByUserID(int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            List<int> list = new List<int>();
            string sql = "select GroupID,UserID from GroupUser gu where gu.GroupID in(select GroupID from GroupInfo where ParentGroupID=1095) and gu.UserID=@userID ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("userID", userID));
            foreach (DataRow row in dataTable.Rows)
            {
                list.Add(Convert.ToInt32(row["GroupID"].ToString()));
            }
            return list;
        }

        public static DataTable getCourseSemesterUploader()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select csu.CourseID,SemesterID,csu.UserID,csu.LastUpdate,u.NAME,u.CHINESENAME from [CourseSemesterUploader] csu inner join USERINFO u on csu.UserID=u.USERID  order by LastUpdate desc";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        public static DataTable getClassCodeContrast()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select CodeName,Department,EnglishDepartment,Major,EnglishMajor,LengthSchooling,years from [ClassCodeContrast] ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Returns the marked (CheckType 1) total score as a number. The result is -1 when no row
        /// exists or the score is not numeric, for example 免试.
        /// </summary>
        public static double getStuScore(int courseID, int semesterID, int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select TotalScore from [CourseSchoolReport] where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID and CheckType=1";
            DataTable dataTable = new DataTable();
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID)
            };
            instance.Fill(dataTable, sql, commandParameters);
            string text = "-1";
            if (dataTable.Rows.Count > 0)
            {
                try
                {
                    Convert.ToDouble(dataTable.Rows[0]["TotalScore"]);
                    text = dataTable.Rows[0]["TotalScore"].ToString();
                }
                catch (Exception)
                {
                }
            }
            return Convert.ToDouble(text);
        }

        /// <summary>
        /// Each branch also requires the row's ScoreType to equal the requested type. A row at
        /// another stage returns "". A scoreType outside 1–3 queries TotalScore but reads no
        /// column, so it also returns "".
        /// </summary>
        public static string getStuScore(int courseID, int semesterID, int userID, int scoreType)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select TotalScore from [CourseSchoolReport] where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID and ScoreType=1";
            if (scoreType == 2)
            {
                sql = "select FirstRepetitionScore from [CourseSchoolReport] where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID and ScoreType=2";
            }
            else if (scoreType == 3)
            {
                sql = "select RepetitionScore from [CourseSchoolReport] where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID and ScoreType=3";
            }
            DataTable dataTable = new DataTable();
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID)
            };
            instance.Fill(dataTable, sql, commandParameters);
            string result = "";
            if (dataTable.Rows.Count > 0)
            {
                try
                {
                    if (scoreType == 1)
                    {
                        result = dataTable.Rows[0]["TotalScore"].ToString();
                    }
                    else if (scoreType == 2)
                    {
                        result = dataTable.Rows[0]["FirstRepetitionScore"].ToString();
                    }
                    else if (scoreType == 3)
                    {
                        result = dataTable.Rows[0]["RepetitionScore"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// Average of the student's best numeric attempt per course. Only courses with published
        /// scores (publishType 1) are counted, and the four AGL130xx codes are excluded. addScore
        /// is not included, and a best score above 100 is dropped. For example, attempts 55 and 72
        /// count as 72.
        /// </summary>
        public static double getStuAvgScore(int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string arg = " and csr.CourseID not in(select CourseID from COURSE where CourseCode='AGL13001' or CourseCode='AGL13002' or CourseCode='AGL13003' or CourseCode='AGL13004') ";
            string sql = "select Convert(decimal(18,2),avg(CAST(stuavgscore as float)) ) as avgscore from ( ";
            sql = sql + "  SELECT  MAX(max_score) as stuavgscore FROM (SELECT ID, CAST(TotalScore as float) as max_score FROM CourseSchoolReport  csr inner join ScorePublishSet sps on sps.SemesterID=csr.SemesterID and csr.CourseID=sps.CourseID where UserID=@UserID and CheckType=1 and ISNUMERIC(TotalScore)=1 and sps.publishType=1 " + arg;
            // UNION removes duplicate (ID, score) pairs, and GROUP BY ID keeps the maximum per
            // record. MAX over this column compares the values as numbers.
            sql = sql + "  UNION SELECT ID, CAST(FirstRepetitionScore as float)  FROM CourseSchoolReport  csr inner join ScorePublishSet sps on sps.SemesterID=csr.SemesterID and csr.CourseID=sps.CourseID where UserID=@UserID and CheckType=1 and ISNUMERIC(FirstRepetitionScore)=1 and sps.publishType=1 " + arg;
            sql = sql + "  UNION SELECT ID, CAST(RepetitionScore as float)  FROM CourseSchoolReport  csr inner join ScorePublishSet sps on sps.SemesterID=csr.SemesterID and csr.CourseID=sps.CourseID where UserID=@UserID and CheckType=1 and ISNUMERIC(RepetitionScore)=1 and sps.publishType=1 " + arg + ") MaxData GROUP BY id";
            sql += "  ) as stuavg  where stuavgscore<=100";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("UserID", userID));
            double result = 0.0;
            if (dataTable.Rows.Count > 0)
            {
                try
                {
                    // When no course qualifies, AVG returns NULL, the conversion throws, and the
                    // method returns 0.
                    Convert.ToDouble(dataTable.Rows[0]["avgscore"]);
                    result = Convert.ToDouble(dataTable.Rows[0]["avgscore"].ToString());
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when there is no marked row or addScore is NULL.
        /// </summary>
        public static int getStuAddScore(int courseID, int semesterID, int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select isnull(addScore,0) as addScore from [CourseSchoolReport] where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID and CheckType=1";
            DataTable dataTable = new DataTable();
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID)
            };
            instance.Fill(dataTable, sql, commandParameters);
            int result = 0;
            if (dataTable.Rows.Count > 0)
            {
                try
                {
                    result = Convert.ToInt32(dataTable.Rows[0]["addScore"]);
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// One publish setting per course and semester. A second call overwrites the type and date.
        /// </summary>
        public static bool AddScorePublishSet(int semesterID, int courseID, int publishType, DateTime publishDate)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string text = " if not exists (select courseID from ScorePublishSet where SemesterID=@SemesterID and courseID=@courseID)  ";
            text += " insert into ScorePublishSet(SemesterID,courseID,publishType,publishDate) values(@SemesterID,@courseID,@publishType,@publishDate)";
            text += " else update ScorePublishSet set publishType=@publishType,publishDate=@publishDate where SemesterID=@SemesterID and courseID=@courseID ";
            DbParameter[] commandParameters = new DbParameter[4]
            {
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("courseID", courseID),
            instance.MakeInParam("publishType", publishType),
            instance.MakeInParam("publishDate", publishDate)
            };
            if (instance.ExecuteNonQuery(text, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Records who uploaded scores. A repeat upload by the same user only refreshes LastUpdate.
        /// </summary>
        public static bool AddCourseSemesterUploader(int courseID, int semesterID, int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string text = " if not exists (select courseID from CourseSemesterUploader where SemesterID=@SemesterID and CourseID=@CourseID and userID=@userID)   ";
            text += " insert into CourseSemesterUploader(CourseID,SemesterID,UserID) values(@CourseID,@SemesterID,@UserID)";
            text += " else update CourseSemesterUploader set LastUpdate=GETDATE() where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID)
            };
            if (instance.ExecuteNonQuery(text, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool AddCourseUnit(string CourseCode, string CourseUnit)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string text = " if not exists (select CourseCode from CourseUnit where CourseCode=@CourseCode and CourseUnitName=@CourseUnitName) ";
            text += "  insert into CourseUnit(CourseCode,CourseUnitName) values(@CourseCode,@CourseUnitName)";
            DbParameter[] commandParameters = new DbParameter[2]
            {
            instance.MakeInParam("CourseCode", CourseCode),
            instance.MakeInParam("CourseUnitName", CourseUnit)
            };
            if (instance.ExecuteNonQuery(text, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool UpdateCourseEnglishName(string CourseCode, string CourseEnglishName)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sqlText = " update Course set EnglishName=@EnglishName where CourseCode=@CourseCode";
            DbParameter[] commandParameters = new DbParameter[2]
            {
            instance.MakeInParam("CourseCode", CourseCode),
            instance.MakeInParam("EnglishName", CourseEnglishName)
            };
            if (instance.ExecuteNonQuery(sqlText, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Files at most one review application per student, course and semester. A duplicate
        /// affects no rows and returns false.
        /// </summary>
        public static bool AddStudentApplyRecord(int courseID, int semesterID, int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string text = " if not exists (select courseID from StudentApplyRecord where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID)   ";
            text += " insert into StudentApplyRecord(CourseID,SemesterID,UserID) values(@CourseID,@SemesterID,@UserID)";
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID)
            };
            if (instance.ExecuteNonQuery(text, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool CancelStudentApplyRecord(int courseID, int semesterID, int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string text = " delete StudentApplyRecord where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID)
            };
            if (instance.ExecuteNonQuery(text, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the chosen score column. When the student has a review application for the
        /// course, scoreStatus is also set to 1 in the same batch. A type outside 1–3 runs only the
        /// scoreStatus part.
        /// </summary>
        public static bool ModifyExamScore(int courseID, int semesterID, int userID, string score, int type)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string text = string.Empty;
            if (type == 1)
            {
                text = " update CourseSchoolReport set TotalScore=@Score where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            }
            else if (type == 2)
            {
                text = " update CourseSchoolReport set FirstRepetitionScore=@Score where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            }
            else if (type == 3)
            {
                text = " update CourseSchoolReport set RepetitionScore=@Score where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            }
            text += " if exists (select courseID from StudentApplyRecord where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID)   ";
            text += " update CourseSchoolReport set scoreStatus=1 where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            DbParameter[] commandParameters = new DbParameter[4]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID),
            instance.MakeInParam("Score", score)
            };
            if (instance.ExecuteNonQuery(text, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only rows with a positive credit are changed, so students whose credit was zeroed keep
        /// 0. Credit must convert to float, or the statement fails.
        /// </summary>
        public static bool ModifyCourseCredit(int courseID, int semesterID, string credit)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sqlText = " update CourseSchoolReport set credit=@credit where SemesterID=@SemesterID and CourseID=@CourseID and convert(float,Credit)  >0";
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("credit", credit)
            };
            if (instance.ExecuteNonQuery(sqlText, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool ModifyStudentCourseCredit(int courseID, int semesterID, int studentID)
        {
            return ModifyStudentCourseCredit(courseID, semesterID, studentID, string.Empty, 0);
        }

        public static bool ModifyStudentCourseCredit(int courseID, int semesterID, int studentID, int scoretype)
        {
            return ModifyStudentCourseCredit(courseID, semesterID, studentID, string.Empty, scoretype);
        }

        public static bool ModifyStudentCourseCredit(int courseID, int semesterID, int studentID, string credit)
        {
            return ModifyStudentCourseCredit(courseID, semesterID, studentID, credit, 0);
        }

        /// <summary>
        /// Sets one student's credit for a course. For scoreType 2 or 3, the current credit is
        /// first copied to OldCredit, and CreditUpdate is set to 1 or 2 to record which retake
        /// level changed it. getCourseIDsBySemesterID later relies on that marker.
        /// </summary>
        public static bool ModifyStudentCourseCredit(int courseID, int semesterID, int studentID, string credit, int scoretype)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string arg = " ";
            if (scoretype == 3)
            {
                arg = " update CourseSchoolReport set OldCredit=credit,CreditUpdate=2 where SemesterID=@SemesterID and CourseID=@CourseID  and UserID=@UserID";
            }
            else if (scoretype == 2)
            {
                arg = " update CourseSchoolReport set OldCredit=credit,CreditUpdate=1 where SemesterID=@SemesterID and CourseID=@CourseID  and UserID=@UserID";
            }
            string text = arg + " update CourseSchoolReport set credit=@credit where SemesterID=@SemesterID and CourseID=@CourseID  and UserID=@UserID";
            // An empty credit copies the largest credit recorded for the course in that semester
            // instead of using a given value.
            if (string.IsNullOrEmpty(credit))
            {
                text = arg;
                text += " update CourseSchoolReport set credit=(select max(credit) from CourseSchoolReport where SemesterID=@SemesterID and CourseID=@CourseID) ";
                text += " where SemesterID=@SemesterID and CourseID=@CourseID  and UserID=@UserID";
            }
            DbParameter[] commandParameters = new DbParameter[4]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", studentID),
            instance.MakeInParam("credit", credit)
            };
            if (instance.ExecuteNonQuery(text, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool ModifyCheckType(int courseID, int semesterID, string checkType)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sqlText = " update CourseSchoolReport set CheckType=@CheckType where SemesterID=@SemesterID and CourseID=@CourseID";
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("CheckType", checkType)
            };
            if (instance.ExecuteNonQuery(sqlText, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool ModifyReviewStatus(int SemesterID, int courseID, int userID, int status)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sqlText = " update [StudentApplyRecord] set [Status]=@status,AuditDateTime=getdate() where SemesterID=@SemesterID and courseID=@courseID and userID=@userID";
            DbParameter[] commandParameters = new DbParameter[4]
            {
            instance.MakeInParam("SemesterID", SemesterID),
            instance.MakeInParam("courseID", courseID),
            instance.MakeInParam("userID", userID),
            instance.MakeInParam("status", status)
            };
            if (instance.ExecuteNonQuery(sqlText, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recomputes Credit for every student of one course in one semester as a single batch.
        /// Later statements override earlier ones for the same row, so the order sets the final
        /// value.
        /// </summary>
        public static bool AutoUpdateCredit(int courseID, int semesterID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string text = " and CourseID=@CourseID ";
            // The first four statements award the course credit (the largest Credit among
            // CheckType 1 rows) when any attempt plus addScore reaches 60, or when the course is
            // exempt. The MAX is evaluated again in each statement against the current table.
            string text2 = " update CourseSchoolReport  set Credit=(select MAX(Credit) from CourseSchoolReport where SemesterID=@SemesterID " + text + " and CheckType=1) where SemesterID=@SemesterID" + text;
            text2 += "  and  CheckType=1 and ISNUMERIC(TotalScore)=1 and ((CAST(TotalScore as float)+ISNULL(addScore,0)) >=60";
            // A blank retake score cast to float gives 0 in SQL Server, so an empty
            // FirstRepetitionScore or RepetitionScore never counts as a pass by itself.
            text2 += " or (CAST(ISNULL(FirstRepetitionScore,0) as float)+ISNULL(addScore,0)) >=60";
            text2 += " or (CAST(ISNULL(RepetitionScore,0) as float)+ISNULL(addScore,0)) >=60)";
            text2 = text2 + " update CourseSchoolReport  set Credit=(select MAX(Credit) from CourseSchoolReport where SemesterID=@SemesterID " + text + " and CheckType=1) where SemesterID=@SemesterID" + text;
            text2 += " and  CheckType=1 and TotalScore='免试'";
            text2 = text2 + " update CourseSchoolReport  set Credit=(select MAX(Credit) from CourseSchoolReport where SemesterID=@SemesterID " + text + " and CheckType=1) where SemesterID=@SemesterID" + text;
            text2 += " and  CheckType=1 and ISNUMERIC(FirstRepetitionScore)=1 and (CAST(ISNULL(FirstRepetitionScore,0) as float)+ISNULL(addScore,0))>=60";
            text2 = text2 + " update CourseSchoolReport  set Credit=(select MAX(Credit) from CourseSchoolReport where SemesterID=@SemesterID " + text + " and CheckType=1) where SemesterID=@SemesterID" + text;
            text2 += " and  CheckType=1 and ISNUMERIC(RepetitionScore)=1 and (CAST(ISNULL(RepetitionScore,0) as float)+ISNULL(addScore,0))>=60";
            // Zeroes the credit only when all three attempts stay below 60 after addScore. For
            // example, 50, 58 and blank with addScore 1 gives 0.
            text2 = text2 + " update CourseSchoolReport  set Credit=0 where SemesterID=@SemesterID " + text;
            text2 += " and  CheckType=1 and ISNUMERIC(TotalScore)=1 and (CAST(TotalScore as float)+ISNULL(addScore,0))<60";
            text2 += " and (CAST(ISNULL(FirstRepetitionScore,0) as float)+ISNULL(addScore,0))<60";
            text2 += " and (CAST(ISNULL(RepetitionScore,0) as float)+ISNULL(addScore,0))<60";
            // For graded courses, credit is awarded when any attempt is 优, 良, 中, 及格 or 免试.
            text2 = text2 + " update CourseSchoolReport  set Credit=(select MAX(Credit) from CourseSchoolReport where SemesterID=@SemesterID " + text + " and CheckType=2) where SemesterID=@SemesterID " + text;
            text2 += " and  CheckType=2 and (TotalScore in('优','良','中','及格','免试')";
            text2 += " or FirstRepetitionScore in('优','良','中','及格','免试')";
            text2 += " or RepetitionScore in('优','良','中','及格','免试'))";
            // The three zeroing statements for graded courses cover, in turn: no retakes yet; a
            // failed first retake with no re-study; and all three attempts failing.
            text2 = text2 + " update CourseSchoolReport  set Credit=0 where SemesterID=@SemesterID " + text;
            text2 += " and  CheckType=2 and TotalScore not in('优','良','中','及格','免试')";
            text2 += "  and FirstRepetitionScore is null and RepetitionScore is null  ";
            text2 = text2 + " update CourseSchoolReport  set Credit=0 where SemesterID=@SemesterID " + text;
            text2 += " and  CheckType=2 and TotalScore not in('优','良','中','及格','免试')";
            text2 += " and FirstRepetitionScore not in('优','良','中','及格','免试') ";
            text2 += " and RepetitionScore is null  ";
            text2 = text2 + " update CourseSchoolReport  set Credit=0 where SemesterID=@SemesterID " + text;
            text2 += " and  CheckType=2 and TotalScore not in('优','良','中','及格','免试')";
            text2 += " and FirstRepetitionScore not in('优','良','中','及格','免试')";
            text2 += " and RepetitionScore not in('优','良','中','及格','免试')";
            DbParameter[] commandParameters = new DbParameter[2]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID)
            };
            // The affected count is summed over every statement in the batch. It is positive as
            // soon as any row was touched, even if the final credit did not change.
            if (instance.ExecuteNonQuery(text2, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool AddExamScore(int courseID, int semesterID, int userID, string score)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sqlText = " update CourseSchoolReport set addScore=@addScore where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            DbParameter[] commandParameters = new DbParameter[4]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID),
            instance.MakeInParam("addScore", score)
            };
            if (instance.ExecuteNonQuery(sqlText, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The keys match the ScoreType values 1–3. The names are the same strings that
        /// GetSQLUserQueryWhere matches for ScoreTypeStatus.
        /// </summary>
        public static Dictionary<int, string> getScoreTypeDic()
        {
            return new Dictionary<int, string>
            {
            {
                1,
                "初考成绩"
            },
            {
                2,
                "重考成绩"
            },
            {
                3,
                "重修成绩"
            }
            };
        }

        /// <summary>
        /// Linear mapping from a percentage score to grade points: 60 gives 1.0, 85 gives 3.5 and
        /// 95 gives 4.5. Scores below 50 give negative points, and addScore can push the result
        /// past 5.0.
        /// </summary>
        public static double ConvertGP(double score)
        {
            return (score - 50.0) / 10.0;
        }

        /// <summary>
        /// Level-to-point table. Any string not listed, including 免试 and an empty string, maps to
        /// 0.0, the same value as 不及格.
        /// </summary>
        public static double ConvertGP(string level)
        {
            double result = 0.0;
            if (level == "优")
            {
                result = 4.5;
            }
            else if (level == "良")
            {
                result = 3.5;
            }
            else if (level == "中")
            {
                result = 2.5;
            }
            else if (level == "及格")
            {
                result = 1.5;
            }
            else if (level == "不及格")
            {
                result = 0.0;
            }
            return result;
        }

        /// <summary>
        /// Returns the largest of three scores. A value that is empty, null or not numeric counts
        /// as 0, so three unparseable inputs return 0.
        /// </summary>
        public static double getMaxScore(string score, string score2, string score3)
        {
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            try
            {
                num = Convert.ToDouble(score);
            }
            catch (Exception)
            {
            }
            try
            {
                num2 = Convert.ToDouble(score2);
            }
            catch (Exception)
            {
            }
            try
            {
                num3 = Convert.ToDouble(score3);
            }
            catch (Exception)
            {
            }
            // Three compare-and-swap steps sort the values ascending, which leaves the maximum in
            // num3. For example, (70, 55, 80) ends with num3 = 80.
            if (num > num2)
            {
                double num4 = num;
                num = num2;
                num2 = num4;
            }
            if (num > num3)
            {
                double num5 = num3;
                num3 = num;
                num = num5;
            }
            if (num2 > num3)
            {
                double num6 = num2;
                num2 = num3;
                num3 = num6;
            }
            return num3;
        }

        /// <summary>
        /// Same maximum as getMaxScore, but over graded levels. Levels are compared by grade point
        /// and the winner is mapped back to its level string.
        /// </summary>
        public static string getMaxScore2(string score, string score2, string score3)
        {
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            // ConvertGP(string) does not throw, so these catch blocks never run. Unknown strings
            // simply become 0.0.
            try
            {
                num = ConvertGP(score);
            }
            catch (Exception)
            {
            }
            try
            {
                num2 = ConvertGP(score2);
            }
            catch (Exception)
            {
            }
            try
            {
                num3 = ConvertGP(score3);
            }
            catch (Exception)
            {
            }
            if (num > num2)
            {
                double num4 = num;
                num = num2;
                num2 = num4;
            }
            if (num > num3)
            {
                double num5 = num3;
                num3 = num;
                num = num5;
            }
            if (num2 > num3)
            {
                double num6 = num2;
                num2 = num3;
                num3 = num6;
            }
            string text = string.Empty;
            // Exact comparison works because every value comes from the literals in ConvertGP. A
            // 0.0 result, including three blanks, is reported as 不及格.
            if (num3 == 4.5)
            {
                text = "优";
            }
            else if (num3 == 3.5)
            {
                text = "良";
            }
            else if (num3 == 2.5)
            {
                text = "中";
            }
            else if (num3 == 1.5)
            {
                text = "及格";
            }
            else if (num3 == 0.0)
            {
                text = "不及格";
            }
            return text;
        }

        /// <summary>
        /// Credit-weighted GPA over all of the user's rows, excluding the four AGL13001–AGL13004
        /// course codes. Every row adds its credit to the denominator. A failed course normally
        /// carries credit 0, so it adds to neither sum.
        /// </summary>
        public static double getGPA(int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select TotalScore,FirstRepetitionScore,RepetitionScore,Credit,CheckType,addScore from CourseSchoolReport csr where UserID=@UserID ";
            sql += " and csr.CourseID not in(select CourseID from COURSE where CourseCode='AGL13001' or CourseCode='AGL13002' or CourseCode='AGL13003' or CourseCode='AGL13004') ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("UserID", userID));
            double num = 0.0;
            double num2 = 0.0;
            foreach (DataRow row in dataTable.Rows)
            {
                int num3 = Convert.ToInt32(row["CheckType"].ToString());
                double num4 = Convert.ToDouble(row["Credit"].ToString());
                double num5 = 0.0;
                if (!DBNull.Value.Equals(row["addScore"]))
                {
                    num5 = Convert.ToDouble(row["addScore"].ToString());
                }
                double num6 = 0.0;
                if (num3 == 1)
                {
                    double num7 = 0.0;
                    // An exempt (免试) marked course counts as exactly 60, giving GP 1.0. addScore
                    // is not added in this case.
                    if (row["TotalScore"].ToString().Trim() == "免试")
                    {
                        num7 = 60.0;
                    }
                    else
                    {
                        try
                        {
                            // The best of the first, retake and re-study scores is used, and
                            // addScore is added after choosing it. For example, attempts 55, 68
                            // and blank with addScore 2 give 70, which is GP 2.0.
                            num7 = getMaxScore(row["TotalScore"].ToString(), row["FirstRepetitionScore"].ToString(), row["RepetitionScore"].ToString());
                            num7 += num5;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // A CheckType other than 1 or 2 leaves num6 at 0, yet its credit still enters
                    // the denominator.
                    num6 = num4 * ConvertGP(num7);
                }
                else if (num3 == 2)
                {
                    // Graded courses (CheckType 2) use the best of the three level strings. An
                    // exempt course counts as 及格, which is GP 1.5.
                    string level = string.Empty;
                    if (row["TotalScore"].ToString().Trim() == "免试")
                    {
                        level = "及格";
                    }
                    else
                    {
                        level = getMaxScore2(row["TotalScore"].ToString(), row["FirstRepetitionScore"].ToString(), row["RepetitionScore"].ToString());
                    }
                    num6 = num4 * ConvertGP(level);
                }
                num2 += num4;
                num += num6;
            }
            // With no rows, both sums are zero and the double division returns NaN rather than
            // throwing. When every row has credit 0, the result is also NaN.
            return num / num2;
        }

        public static bool DelCourseSchoolReport(int SemesterID)
        {
            string sql = "delete CourseSchoolReport where SemesterID=@SemesterID ";
            IDBHelper instance = DBUtil.GetInstance();
            if (instance.ExecuteNonQuery(sql, instance.MakeInParam("SemesterID", SemesterID)) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool DelCourseSchoolReport(int SemesterID, int courseID)
        {
            string sql = "delete CourseSchoolReport where SemesterID=@SemesterID and courseID=@courseID ";
            IDBHelper instance = DBUtil.GetInstance();
            if (instance.ExecuteNonQuery(sql, instance.MakeInParam("SemesterID", SemesterID), instance.MakeInParam("courseID", courseID)) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool DelCourseSchoolReport(int SemesterID, int courseID, int userID)
        {
            string sql = "delete CourseSchoolReport where SemesterID=@SemesterID and courseID=@courseID and userID=@userID";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("SemesterID", SemesterID),
            instance.MakeInParam("courseID", courseID),
            instance.MakeInParam("userID", userID)
            };
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool DelScorePublishSet(int SemesterID, int courseID)
        {
            string sql = "delete ScorePublishSet where SemesterID=@SemesterID and courseID=@courseID ";
            IDBHelper instance = DBUtil.GetInstance();
            if (instance.ExecuteNonQuery(sql, instance.MakeInParam("SemesterID", SemesterID), instance.MakeInParam("courseID", courseID)) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool DelCourseSemesterUploader(int SemesterID, int courseID)
        {
            string sql = "delete CourseSemesterUploader where SemesterID=@SemesterID and CourseID=@courseID ";
            IDBHelper instance = DBUtil.GetInstance();
            if (instance.ExecuteNonQuery(sql, instance.MakeInParam("SemesterID", SemesterID), instance.MakeInParam("courseID", courseID)) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool DelALLCourseUnit()
        {
            string sql = "delete CourseUnit ";
            if (DBUtil.GetInstance().ExecuteNonQuery(sql) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resets the course to first-attempt scores. The retake column becomes an empty string
        /// rather than NULL, and the credit rules read an empty string as 0.
        /// </summary>
        public static bool DelRetakeScore(int SemesterID, int courseID)
        {
            string sql = "update CourseSchoolReport set FirstRepetitionScore='',ScoreType=1 where SemesterID=@SemesterID and courseID=@courseID ";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] commandParameters = new DbParameter[2]
            {
            instance.MakeInParam("SemesterID", SemesterID),
            instance.MakeInParam("courseID", courseID)
            };
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pages score rows across users, newest semester first, then by course and user. limit 0
        /// or less returns every row. totalCount ignores paging.
        /// </summary>
        public static DataTable UserScoreQuery(string groupID, Dictionary<string, string> dicParam, int checkType, bool onlyStudent, bool SecondAdmin, int start, int limit, out int totalCount)
        {
            string text = string.Empty;
            string sqlMain = string.Empty;
            text = GetSQLUserQueryWhere(dicParam, out sqlMain);
            // The admin-group restriction applies only when the query is not limited to students.
            if (dicParam.ContainsKey("AdminGroupIDs") && !onlyStudent && !string.IsNullOrEmpty(dicParam["AdminGroupIDs"]))
            {
                text = text + " and u.userid in (select userid from groupuser where groupid in(" + SanitizeIdList(dicParam["AdminGroupIDs"]) + ")) ";
            }
            if (dicParam.ContainsKey("SearchUser"))
            {
                // Single quotes are doubled because the search text is placed inside a SQL string
                // literal.
                string searchUser = EscapeSqlLiteral(dicParam["SearchUser"]);
                text = text + " and (u.Name like '%" + searchUser + "%' or u.ChineseName like '%" + searchUser + "%' or u.UserCode like '%" + searchUser + "%' ) ";
            }
            if (!string.IsNullOrEmpty(groupID) && !"root".Equals(groupID))
            {
                text = text + " and u.userid in (select userid from groupuser where groupid in(" + SanitizeIdList(groupID) + ")) ";
            }
            if (onlyStudent)
            {
                text += " and \n( exists ( select userid from userrole ur inner join rolesrights rr1 on ur.roleid=rr1.roleid where rr1.rightid=71 and ur.userid=u.userid)\n or \n exists (select userid from groupuser gu inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid where rr2.rightid=71 and gu.userid=u.userid)\n)\n";
            }
            string text2 = " ";
            foreach (KeyValuePair<string, string> item in dicParam)
            {
                if (item.Key == "semesterName")
                {
                    text2 = " and s.SemesterID = " + Convert.ToDouble(item.Value);
                }
            }
            string text3 = "Select  ";
            if (limit > 0)
            {
                text3 = text3 + " Top " + limit;
            }
            text3 += " csr.SemesterID,c.CourseID,s.Name as semesterName,s.dueDate, c.NAME as courseName,c.EnglishName, c.CourseCode,csr.TotalScore as Score,csr.addScore,csr.FirstRepetitionScore,csr.RepetitionScore,csr.CheckType,csr.ScoreType ,csr.Credit,csr.scoreStatus,u.UserID,u.UserCode,u.Name,u.ChineseName,sar.UserID as applyStatus,sar.Status,sar.ApplyDateTime,sar.AuditDateTime from UserInfo u ";
            string text4 = " inner join CourseSchoolReport csr on u.USERID=csr.UserID ";
            text4 += " inner join COURSE c on c.COURSEID=csr.CourseID ";
            text4 = text4 + " inner join Semester s on s.SemesterID=csr.SemesterID " + text2;
            if (SecondAdmin)
            {
                // Second-level admins see only published scores, because the inner join drops
                // unpublished courses.
                text4 += " inner join ScorePublishSet sps on sps.SemesterID=csr.SemesterID and sps.CourseID = csr.CourseID and sps.publishType=1 ";
            }
            text4 += " left join StudentApplyRecord sar on sar.SemesterID =csr.SemesterID and sar.CourseID=csr.CourseID and sar.UserID=csr.UserID ";
            text3 += text4;
            text3 = text3 + sqlMain + " where 1=1 ";
            text3 += text;
            if (start > 0)
            {
                // Paging excludes the first start records, chosen with the same joins, filters and
                // order as the main query.
                text3 = text3 + " and csr.ID not in( select top " + start.ToString() + " csr.ID from UserInfo u " + text4 + sqlMain + " where 1=1 " + text + " order by csr.SemesterID desc,csr.CourseID desc,u.USERID  )";
            }
            text3 += " order by csr.SemesterID desc,csr.CourseID desc,u.USERID  ";
            string sqlText = "Select count(1) number from UserInfo u " + text4 + sqlMain + " where 1=1 ";
            sqlText += text;
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text3);
            totalCount = Convert.ToInt32(instance.ExecuteScalar(sqlText));
            return dataTable;
        }

        /// <summary>
        /// Lists students whose number of rows in view_nopass2_ScoreInfo within a semester is
        /// greater than repeatNoPassCourses (default 3), excluding students found in
        /// view_passcourse_stuInfo for that semester.
        /// </summary>
        public static DataTable getBelowMarkStudent(string groupID, Dictionary<string, string> dicParam, int semesterID)
        {
            string text = string.Empty;
            string text2 = string.Empty;
            if (!string.IsNullOrEmpty(groupID) && !"root".Equals(groupID))
            {
                text = text + " and u.userid in (select userid from groupuser where groupid in(" + SanitizeIdList(groupID) + ")) ";
            }
            int num = 3;
            foreach (KeyValuePair<string, string> item in dicParam)
            {
                if (!(item.Key == "semesterName") && !(item.Key == "semesterName2") && item.Key == "repeatNoPassCourses")
                {
                    num = Convert.ToInt32(item.Value);
                }
            }
            if (semesterID > 0)
            {
                text = text + " and SemesterID=" + semesterID;
            }
            string text3 = "select vnp2.*,u.NAME,u.CHINESENAME from ( select SemesterID,USERID,count(1) courseCount from view_nopass2_ScoreInfo group by SemesterID ,USERID having COUNT(1)>" + num + ") vnp2 ";
            text3 = text3 + " inner join USERINFO u on vnp2.UserID=u.USERID " + text2 + " ";
            text3 = text3 + " where vnp2.USERID not in(select userID from view_passcourse_stuInfo where SemesterID=vnp2.SemesterID) " + text;
            text3 += " order by SemesterID ";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text3);
            return dataTable;
        }

        /// <summary>
        /// Combines two lists for the two given semesters. The first lists students with more than
        /// 7 rows in view_nopass1_ScoreInfo. The second lists students with more than
        /// repeatNoPassCourses rows (default 4) in view_nopass2_ScoreInfo. A student can appear in
        /// both.
        /// </summary>
        public static DataTable getBelowMarkStudent(string groupID, Dictionary<string, string> dicParam, bool onlyStudent, int semesterID, int semesterID2)
        {
            string text = string.Empty;
            string text2 = string.Empty;
            int num = 4;
            if (!string.IsNullOrEmpty(groupID) && !"root".Equals(groupID))
            {
                text = text + " and u.userid in (select userid from groupuser where groupid in(" + SanitizeIdList(groupID) + ")) ";
            }
            foreach (KeyValuePair<string, string> item in dicParam)
            {
                if (item.Key == "repeatNoPassCourses")
                {
                    num = Convert.ToInt32(item.Value);
                }
            }
            string text3 = "Select csr.UserID from view_nopass_ScoreInfo csr  ";
            text3 += " inner join userInfo u on u.USERID=csr.UserID  inner join COURSE c on c.COURSEID=csr.CourseID";
            text3 = text3 + " inner join Semester s on s.SemesterID=csr.SemesterID and s.SemesterID in (" + semesterID + "," + semesterID2 + ")";
            text3 = text3 + " where ScoreType=1 and CheckType=1 and ISNUMERIC(TotalScore)=1 and csr.SemesterID in(" + semesterID + "," + semesterID2 + ")  and (CAST(TotalScore as float)+ISNULL(addScore,0))<60  ";
            text3 += " group by csr.USERID having COUNT(1)>7";
            string text4 = " Select csr.UserID from view_nopass_ScoreInfo csr  ";
            text4 += " inner join userInfo u on u.USERID=csr.UserID  inner join COURSE c on c.COURSEID=csr.CourseID";
            text4 = text4 + " inner join Semester s on s.SemesterID=csr.SemesterID and s.SemesterID  in(" + semesterID + "," + semesterID2 + ")";
            text4 = text4 + " where ScoreType=1 and CheckType=2 and TotalScore ='不及格' and csr.SemesterID  in(" + semesterID + "," + semesterID2 + ")";
            text4 += " group by csr.USERID having COUNT(1)>7 ";
            string text5 = "select vnp1.*,u.NAME,u.CHINESENAME from (select USERID,count(1) courseCount from view_nopass1_ScoreInfo where SemesterID in(" + semesterID + "," + semesterID2 + ") group by USERID having COUNT(1)>7) vnp1";
            text5 = text5 + " inner join USERINFO u on vnp1.UserID=u.USERID " + text2;
            text5 = text5 + " where 1=1 " + text;
            text5 = text5 + " union all select vnp2.*,u.NAME,u.CHINESENAME from (select USERID,count(1) courseCount from view_nopass2_ScoreInfo  where SemesterID in(" + semesterID + "," + semesterID2 + ") group by USERID having COUNT(1)>" + num + ") vnp2";
            text5 = text5 + " inner join USERINFO u on vnp2.UserID=u.USERID " + text2;
            text5 = text5 + " where 1=1 " + text;
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text5);
            return dataTable;
        }

        /// <summary>
        /// Builds the WHERE fragment for user score queries, and returns extra joins through
        /// sqlMain. Filters are applied in dictionary enumeration order. ScoreTypeStatus must be
        /// enumerated before beginScore, endScore and InvestigateScore for those filters to target
        /// its column. Otherwise they check all three columns, or TotalScore.
        /// </summary>
        public static string GetSQLUserQueryWhere(Dictionary<string, string> searchParams, out string sqlMain)
        {
            string text = string.Empty;
            sqlMain = string.Empty;
            string text2 = "";
            List<int> list = new List<int>();
            int num = 0;
            foreach (KeyValuePair<string, string> searchParam in searchParams)
            {
                if (searchParam.Key == "userName")
                {
                    text = text + " and u.name like '%" + EscapeSqlLiteral(searchParam.Value) + "%' ";
                }
                else if (searchParam.Key == "trueName")
                {
                    text = text + " and u.chinesename like '%" + EscapeSqlLiteral(searchParam.Value) + "%' ";
                }
                else if (searchParam.Key == "userCode")
                {
                    text = text + " and u.usercode like '%" + EscapeSqlLiteral(searchParam.Value) + "%' ";
                }
                else if (searchParam.Key == "userGroupID")
                {
                    if (!"root".Equals(searchParam.Value))
                    {
                        text = text + " and u.userid in (select userid from groupuser where groupid in(" + SanitizeIdList(searchParam.Value) + ")) ";
                    }
                }
                else if (searchParam.Key == "isConvention")
                {
                    if (searchParams.ContainsKey("ScoreTypeStatus"))
                    {
                        if (searchParams["ScoreTypeStatus"] == "初考成绩")
                        {
                            text += " and  ISNUMERIC(csr.TotalScore)=0 and csr.TotalScore not in('优','良','中','及格','不及格')";
                        }
                        else if (searchParams["ScoreTypeStatus"] == "重考成绩")
                        {
                            text += " and  ISNUMERIC(csr.FirstRepetitionScore)=0 and csr.FirstRepetitionScore<>'' and csr.FirstRepetitionScore IS NOT NULL  and csr.FirstRepetitionScore not in('优','良','中','及格','不及格')";
                        }
                        else if (searchParams["ScoreTypeStatus"] == "重修成绩")
                        {
                            text += " and  ISNUMERIC(csr.RepetitionScore)=0 and csr.FirstRepetitionScore<>'' and csr.FirstRepetitionScore IS NOT NULL  and csr.RepetitionScore not in('优','良','中','及格','不及格')";
                        }
                    }
                    else
                    {
                        text += " and  (ISNUMERIC(csr.TotalScore)=0 and csr.TotalScore not in('优','良','中','及格','不及格')";
                        text += " or  ISNUMERIC(csr.FirstRepetitionScore)=0 and csr.FirstRepetitionScore<>'' and csr.FirstRepetitionScore IS NOT NULL  and csr.FirstRepetitionScore not in('优','良','中','及格','不及格')";
                        text += " or  ISNUMERIC(csr.RepetitionScore)=0 and csr.RepetitionScore<>'' and csr.RepetitionScore IS NOT NULL  and csr.RepetitionScore not in('优','良','中','及格','不及格')) ";
                    }
                }
                else if (searchParam.Key == "isAuditScore")
                {
                    text += " and  csr.scoreStatus=1 ";
                }
                else if (searchParam.Key == "ScoreTypeStatus")
                {
                    // text2 holds the score column chosen by ScoreTypeStatus, and later score
                    // filters use it.
                    if (searchParam.Value == "初考成绩")
                    {
                        text2 = "TotalScore";
                    }
                    else if (searchParam.Value == "重考成绩")
                    {
                        text2 = "FirstRepetitionScore";
                        text += " and csr.FirstRepetitionScore<>'' and csr.FirstRepetitionScore IS NOT NULL ";
                    }
                    else if (searchParam.Value == "重修成绩")
                    {
                        text2 = "RepetitionScore";
                        text += " and csr.RepetitionScore<>'' and csr.RepetitionScore IS NOT NULL ";
                    }
                }
                else if (searchParam.Key == "beginScore")
                {
                    try
                    {
                        Convert.ToDouble(searchParam.Value);
                        text += " and  CheckType=1 ";
                        if (!string.IsNullOrEmpty(text2))
                        {
                            text = text + " and  ISNUMERIC(csr." + text2 + ")=1 and (CAST(ISNULL(csr." + text2 + ",0) as float)) >=" + Convert.ToDouble(searchParam.Value) + " ";
                            continue;
                        }
                        // With no column chosen, a row matches when any numeric attempt meets the
                        // bound.
                        text = text + " and  (ISNUMERIC(csr.TotalScore)=1 and (CAST(ISNULL(csr.TotalScore,0) as float)) >=" + Convert.ToDouble(searchParam.Value) + " ";
                        text = text + " or ISNUMERIC(csr.FirstRepetitionScore)=1 and (CAST(ISNULL(csr.FirstRepetitionScore,0) as float)) >=" + Convert.ToDouble(searchParam.Value) + " ";
                        text = text + " or ISNUMERIC(csr.RepetitionScore)=1 and (CAST(ISNULL(csr.RepetitionScore,0) as float)) >=" + Convert.ToDouble(searchParam.Value) + " ) ";
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (searchParam.Key == "endScore")
                {
                    try
                    {
                        Convert.ToDouble(searchParam.Value);
                        text += " and  CheckType=1 ";
                        if (!string.IsNullOrEmpty(text2))
                        {
                            text = text + " and  ISNUMERIC(csr." + text2 + ")=1 and (CAST(ISNULL(csr." + text2 + ",0) as float)) <" + Convert.ToDouble(searchParam.Value) + " ";
                            continue;
                        }
                        text = text + " and  (ISNUMERIC(csr.TotalScore)=1 and (CAST(ISNULL(csr.TotalScore,0) as float)) <" + Convert.ToDouble(searchParam.Value) + " ";
                        text = text + " or ISNUMERIC(csr.FirstRepetitionScore)=1 and (CAST(ISNULL(csr.FirstRepetitionScore,0) as float)) <" + Convert.ToDouble(searchParam.Value) + " ";
                        text = text + " or ISNUMERIC(csr.RepetitionScore)=1 and (CAST(ISNULL(csr.RepetitionScore,0) as float)) <" + Convert.ToDouble(searchParam.Value) + " ) ";
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (searchParam.Key == "InvestigateScore")
                {
                    if (searchParam.Value == "其他")
                    {
                        text = text + " and  CheckType=2  and csr." + (string.IsNullOrEmpty(text2) ? "TotalScore" : text2) + " not in('优','良','中','及格','不及格') ";
                        continue;
                    }
                    if (string.IsNullOrEmpty(text2))
                    {
                        text2 = "TotalScore";
                    }
                    text = text + " and  CheckType=2  and csr." + text2 + "='" + EscapeSqlLiteral(searchParam.Value) + "' ";
                }
                else if (searchParam.Key == "ReviewApplyStatus")
                {
                    // 已申请 means an application exists and is still at status 0. 已复查 means status
                    // 1. Any other value means no application.
                    if (searchParam.Value == "已申请")
                    {
                        text += " and ISNULL(sar.CourseID,'')<>'' and ISNULL(sar.Status,0)=0";
                    }
                    else if (searchParam.Value == "已复查")
                    {
                        text += " and ISNULL(sar.Status,0)=1";
                    }
                    else
                    {
                        text += " and   ISNULL(sar.CourseID,'')=''";
                    }
                }
                else if (searchParam.Key == "semesterName")
                {
                    text = text + " and csr.SemesterID = " + Convert.ToDouble(searchParam.Value) + "";
                }
                else if (searchParam.Key == "subIDOfCourse")
                {
                    int num2 = Convert.ToInt32(searchParam.Value);
                    if (num2 > 0)
                    {
                        text = text + " and csr.courseID in(select COURSEID from COURSE where KEYSUBJECTID = " + num2 + " union ";
                        text = text + " select COURSEID from COURSE where COURSEID in (select COURSEID from COURSESSUBJECTS where SUBJECTID=" + num2 + ")) ";
                    }
                }
                else if (searchParam.Key.Length >= "field_".Length && searchParam.Key.Substring(0, "field_".Length).Equals("field_"))
                {
                    num = Convert.ToInt32(searchParam.Key.Substring("field_".Length));
                    list.Add(num);
                    sqlMain = sqlMain + " inner join userDetails ud" + num + " on u.userid=ud" + num + ".userid and ud" + num + ".FieldID=" + num + " ";
                    text = text + " and ud" + num + ".value='" + EscapeSqlLiteral(searchParam.Value) + "' ";
                }
                else if (searchParam.Key.Length >= "beginfield_".Length && searchParam.Key.Substring(0, "beginfield_".Length).Equals("beginfield_"))
                {
                    num = Convert.ToInt32(searchParam.Key.Substring("beginfield_".Length));
                    if (!list.Contains(num))
                    {
                        list.Add(num);
                        sqlMain = sqlMain + " inner join userDetails ud" + num + " on u.userid=ud" + num + ".userid and ud" + num + ".FieldID=" + num + " ";
                    }
                    text = text + " and ud" + num + ".value>='" + EscapeSqlLiteral(searchParam.Value) + "' ";
                }
                else
                {
                    if (searchParam.Key.Length < "endfield_".Length || !searchParam.Key.Substring(0, "endfield_".Length).Equals("endfield_"))
                    {
                        continue;
                    }
                    num = Convert.ToInt32(searchParam.Key.Substring("endfield_".Length));
                    if (!list.Contains(num))
                    {
                        list.Add(num);
                        sqlMain = sqlMain + " inner join userDetails ud" + num + " on u.userid=ud" + num + ".userid and ud" + num + ".FieldID=" + num + " ";
                    }
                    text = text + " and ud" + num + ".value<='" + EscapeSqlLiteral(searchParam.Value) + "' ";
                }
            }
            return text;
        }

        public static DataTable getSemesterSort()
        {
            string selectText = "select SemesterID,Name,SemesterEnglishName,StartDate,EndDate,DueDate from Semester order by StartDate ,Name";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        public static DataTable GetScoreArchivedData()
        {
            return GetScoreArchivedData(0);
        }

        /// <summary>
        /// Returns users matched by FieldID 6 together with a comma-joined list of their group IDs.
        /// A positive year keeps users whose FieldID 9 value contains that number anywhere.
        /// Otherwise it keeps users whose FieldID 7 value is 否.
        /// </summary>
        public static DataTable GetScoreArchivedData(int year)
        {
            string text = "select u.userID,u.NAME,u.CHINESENAME,ud0.Value as EnglishName,ud3.Value as buildDate,ud4.Value as graduateDate from USERINFO u ";
            text += " left join USERDETAILS ud0 on u.USERID=ud0.USERID and ud0.FieldID=5";
            text += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            text += " left join USERDETAILS ud3 on u.USERID=ud3.USERID and ud3.FieldID=8 ";
            text += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                text = text + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            else
            {
                text += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text);
            // The IDs are bulk-copied into a session temp table so that later queries can filter
            // with a subquery instead of a long literal list. The copy runs inside the transaction
            // so it uses the same session in which the table was created.
            IDbTransaction iDbTransaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection dbConnection = instance.GetDbConnection();
            DataTable dataTable2 = new DataTable();
            dataTable2.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                dataTable2.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(dbConnection as SqlConnection, SqlBulkCopyOptions.Default, iDbTransaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(dataTable2);
            dataTable.Columns.Add("GroupIDs");
            dataTable.Columns.Add("GroupNames");
            text = "select GroupID,UserID from GroupUser where UserID in (select userID from #ArchivedUserIDs)";
            DataTable dataTable3 = new DataTable();
            instance.Fill(dataTable3, text);
            foreach (DataRow row2 in dataTable.Rows)
            {
                string text2 = string.Empty;
                // The UserID comes from an integer column, so the DataTable filter needs no
                // quoting.
                foreach (DataRow item in dataTable3.Select("UserID=" + row2["UserID"].ToString()))
                {
                    text2 = text2 + item["GroupID"].ToString() + ",";
                }
                if (text2.EndsWith(","))
                {
                    text2 = text2.TrimEnd(',');
                }
                row2["GroupIDs"] = text2;
            }
            // The temp table is dropped before commit so the session does not carry it into the
            // next use.
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return dataTable;
        }

        /// <summary>
        /// Sets FieldID 7 to 是 for every user matched by FieldID 6 = 是 and FieldID 7 = 否. Returns
        /// false when nobody matched.
        /// </summary>
        public static bool UpdateArchivedStatus()
        {
            string text = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            text += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            text += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text);
            IDbTransaction iDbTransaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection dbConnection = instance.GetDbConnection();
            DataTable dataTable2 = new DataTable();
            dataTable2.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                dataTable2.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(dbConnection as SqlConnection, SqlBulkCopyOptions.Default, iDbTransaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(dataTable2);
            text = " update USERDETAILS set Value='是' where UserID in (select userID from #ArchivedUserIDs) and FieldID=7 ";
            int num = instance.ExecuteNonQuery(text);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            if (num > 0)
            {
                return true;
            }
            return false;
        }

        public static DataTable GetALLArchiveScore()
        {
            string text = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            text += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            text += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text);
            IDbTransaction iDbTransaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection dbConnection = instance.GetDbConnection();
            DataTable dataTable2 = new DataTable();
            dataTable2.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                dataTable2.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(dbConnection as SqlConnection, SqlBulkCopyOptions.Default, iDbTransaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(dataTable2);
            text = "select csr.*,s.*,c.CourseCode,c.NAME as courseName ,c.EnglishName,sar.UserID as applyStatus,sar.Status from CourseSchoolReport csr inner join Semester s on s.SemesterID=csr.SemesterID ";
            text += " inner join COURSE c on c.COURSEID=csr.CourseID left join StudentApplyRecord sar on sar.SemesterID =csr.SemesterID and sar.CourseID=csr.CourseID  and sar.UserID=csr.UserID ";
            text += " where csr.UserID in (select userID from #ArchivedUserIDs) order by EndDate,c.CourseCode";
            DataTable dataTable3 = new DataTable();
            instance.Fill(dataTable3, text);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return dataTable3;
        }

        public static DataTable GetArchiveScoreByYear(int year)
        {
            string text = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            text += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            text += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                text = text + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text);
            IDbTransaction iDbTransaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection dbConnection = instance.GetDbConnection();
            DataTable dataTable2 = new DataTable();
            dataTable2.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                dataTable2.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(dbConnection as SqlConnection, SqlBulkCopyOptions.Default, iDbTransaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(dataTable2);
            text = "select csr.*,s.*,c.CourseCode,c.NAME as courseName ,c.EnglishName,sar.UserID as applyStatus,sar.Status from CourseSchoolReport csr inner join Semester s on s.SemesterID=csr.SemesterID ";
            text += " inner join COURSE c on c.COURSEID=csr.CourseID left join StudentApplyRecord sar on sar.SemesterID =csr.SemesterID and sar.CourseID=csr.CourseID  and sar.UserID=csr.UserID ";
            text += " where csr.UserID in (select userID from #ArchivedUserIDs) order by EndDate,c.CourseCode";
            DataTable dataTable3 = new DataTable();
            instance.Fill(dataTable3, text);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return dataTable3;
        }

        public static DataTable GetStuTotalCredit(int year)
        {
            string text = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            text += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            text += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                text = text + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            else
            {
                text += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text);
            IDbTransaction iDbTransaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection dbConnection = instance.GetDbConnection();
            DataTable dataTable2 = new DataTable();
            dataTable2.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                dataTable2.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(dbConnection as SqlConnection, SqlBulkCopyOptions.Default, iDbTransaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(dataTable2);
            text = " select UserID,SUM(CAST(Credit as float)) as totalCredit from CourseSchoolReport csr inner join COURSE c on c.COURSEID=csr.CourseID  ";
            text += " where UserID in (select userID from #ArchivedUserIDs) group by UserID ";
            DataTable dataTable3 = new DataTable();
            instance.Fill(dataTable3, text);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return dataTable3;
        }

        public static DataTable GetStudentGPA(int year)
        {
            string text = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            text += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            text += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                text = text + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            else
            {
                text += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text);
            IDbTransaction iDbTransaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection dbConnection = instance.GetDbConnection();
            DataTable dataTable2 = new DataTable();
            dataTable2.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                dataTable2.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(dbConnection as SqlConnection, SqlBulkCopyOptions.Default, iDbTransaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(dataTable2);
            text = "select UserID,TotalScore,FirstRepetitionScore,RepetitionScore,Credit,CheckType,addScore from CourseSchoolReport csr where UserID in (select userID from #ArchivedUserIDs) ";
            text += " and csr.CourseID not in(select CourseID from COURSE where CourseCode='AGL13001' or CourseCode='AGL13002' or CourseCode='AGL13003' or CourseCode='AGL13004') ";
            DataTable dataTable3 = new DataTable();
            instance.Fill(dataTable3, text);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return dataTable3;
        }

        /// <summary>
        /// Same best-attempt average as getStuAvgScore, computed per user for the selected group.
        /// Unlike getStuAvgScore, it does not require scores to be published.
        /// </summary>
        public static DataTable GetStuAvgScore(int year)
        {
            string text = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            text += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            text += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                text = text + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            else
            {
                text += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text);
            IDbTransaction iDbTransaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection dbConnection = instance.GetDbConnection();
            DataTable dataTable2 = new DataTable();
            dataTable2.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                dataTable2.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(dbConnection as SqlConnection, SqlBulkCopyOptions.Default, iDbTransaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(dataTable2);
            string arg = " and csr.CourseID not in(select CourseID from COURSE where CourseCode='AGL13001' or CourseCode='AGL13002' or CourseCode='AGL13003' or CourseCode='AGL13004') ";
            text = "select UserID, Convert(decimal(18,2),avg(CAST(stuavgscore as float)) ) as avgscore from (";
            text += " select UserID,stuavgscore FROM CourseSchoolReport csr inner join (";
            text = text + "  SELECT ID, MAX(max_score) as stuavgscore FROM (SELECT ID, TotalScore as max_score FROM CourseSchoolReport csr where UserID in (select userID from #ArchivedUserIDs) and CheckType=1 and ISNUMERIC(TotalScore)=1 " + arg;
            text = text + "  UNION SELECT ID, FirstRepetitionScore  FROM CourseSchoolReport csr where UserID in (select userID from #ArchivedUserIDs) and CheckType=1 and ISNUMERIC(FirstRepetitionScore)=1  " + arg;
            text = text + "  UNION SELECT ID, RepetitionScore  FROM CourseSchoolReport csr where UserID in (select userID from #ArchivedUserIDs) and CheckType=1 and ISNUMERIC(RepetitionScore)=1 " + arg + ") MaxData GROUP BY ID";
            text += "  ) as avgScoreTable on csr.ID =avgScoreTable.ID  ";
            text += " ) as stuavg  where  stuavgscore<=100  group by UserID";
            dataTable = new DataTable();
            instance.Fill(dataTable, text);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return dataTable;
        }

        /// <summary>
        /// Stamps FieldID 8 with today's date for the selected users. The old value is deleted
        /// first so each user ends with exactly one FieldID 8 row.
        /// </summary>
        public static bool UpdateBuildDate(int year)
        {
            string text = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            text += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            text += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            text += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                text = text + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, text);
            IDbTransaction iDbTransaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection dbConnection = instance.GetDbConnection();
            DataTable dataTable2 = new DataTable();
            dataTable2.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                dataTable2.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(dbConnection as SqlConnection, SqlBulkCopyOptions.Default, iDbTransaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(dataTable2);
            text = "delete USERDETAILS  where USERID  in (select userID from #ArchivedUserIDs) and FieldID=8  ";
            instance.ExecuteNonQuery(text);
            // CONVERT style 120 truncated to varchar(11) keeps the yyyy-mm-dd date part followed
            // by one space.
            text = "INSERT INTO USERDETAILS (USERID, FieldID, Value)  SELECT USERID,8,CONVERT(varchar(11),GETDATE(),120) FROM  #ArchivedUserIDs  ";
            int num = instance.ExecuteNonQuery(text);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            if (num > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one score column and sets the credit in the same update. A numeric score plus
        /// addScore of 60 or more gets the course credit. For example, 57 with addScore 3 reaches
        /// 60.
        /// </summary>
        public static bool ModifyScore(int semesterID, int courseID, int userID, string score, string field)
        {
            string arg = string.Empty;
            string arg2 = "0";
            if (field == "totalScore")
            {
                arg = "TotalScore=@TotalScore";
            }
            else if (field == "firstRepetitionScore")
            {
                arg = "FirstRepetitionScore=@FirstRepetitionScore";
            }
            else if (field == "repetitionScore")
            {
                arg = "RepetitionScore=@RepetitionScore";
            }
            try
            {
                if (Convert.ToDouble(score) + (double)getStuAddScore(courseID, semesterID, userID) >= 60.0)
                {
                    arg2 = " (select MAX(Credit) from CourseSchoolReport where SemesterID=@semesterID and CourseID=@courseID and CheckType=1)";
                }
            }
            catch (Exception)
            {
                // A non-numeric score is treated as a level. A passing level takes the largest
                // CheckType 2 credit. 免试 takes the largest credit of any type. Any other text
                // leaves the credit at "0".
                if (score == "优" || score == "良" || score == "中" || score == "及格")
                {
                    arg2 = " (select MAX(Credit) from CourseSchoolReport where SemesterID=@semesterID and CourseID=@courseID and CheckType=2)";
                }
                else if (score == "免试")
                {
                    arg2 = " (select MAX(Credit) from CourseSchoolReport where SemesterID=@semesterID and CourseID=@courseID)";
                }
            }
            string sqlText = "update CourseSchoolReport set " + arg + " ,credit=" + arg2 + " where semesterID=@semesterID and courseID=@courseID and userID=@userID";
            IDBHelper instance = DBUtil.GetInstance();
            // All three score parameters carry the same value, so whichever column arg names finds
            // its parameter.
            DbParameter[] commandParameters = new DbParameter[6]
            {
            instance.MakeInParam("semesterID", semesterID),
            instance.MakeInParam("courseID", courseID),
            instance.MakeInParam("TotalScore", score),
            instance.MakeInParam("FirstRepetitionScore", score),
            instance.MakeInParam("RepetitionScore", score),
            instance.MakeInParam("userID", userID)
            };
            if (instance.ExecuteNonQuery(sqlText, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool ModifyRetakeScore(int semesterID, int courseID, int userID, int scoreType, string score)
        {
            string sqlText = "update CourseSchoolReport set FirstRepetitionScore=@FirstRepetitionScore,ScoreType=@scoreType where semesterID=@semesterID and courseID=@courseID and userID=@userID";
            if (scoreType == 3)
            {
                sqlText = "update CourseSchoolReport set RepetitionScore=@FirstRepetitionScore,ScoreType=@scoreType where semesterID=@semesterID and courseID=@courseID and userID=@userID";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] commandParameters = new DbParameter[5]
            {
            instance.MakeInParam("semesterID", semesterID),
            instance.MakeInParam("courseID", courseID),
            instance.MakeInParam("FirstRepetitionScore", score),
            instance.MakeInParam("ScoreType", scoreType),
            instance.MakeInParam("userID", userID)
            };
            if (instance.ExecuteNonQuery(sqlText, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears one retake level for a whole semester and then recomputes credits. scoreType 2
        /// clears FirstRepetitionScore and returns rows to ScoreType 1. Any other value clears
        /// RepetitionScore and returns re-study rows to ScoreType 2.
        /// </summary>
        public static bool DelRetakeSemesterScore(int semesterID, int scoreType)
        {
            List<int> list = new List<int>();
            string sql = string.Empty;
            if (scoreType == 2)
            {
                // The course list is read before the update because the update rewrites
                // CreditUpdate, and the lookup filters on it. Reading afterwards would find no
                // courses. For example, courses with CreditUpdate 1 are collected, then reset to
                // 0.
                list = getCourseIDsBySemesterID(semesterID, 1);
                sql = "update CourseSchoolReport set FirstRepetitionScore='',ScoreType=1,CreditUpdate = 0 where SemesterID=@SemesterID";
            }
            else
            {
                list = getCourseIDsBySemesterID(semesterID, 2);
                sql = "update CourseSchoolReport set RepetitionScore='',ScoreType=CASE WHEN ScoreType=3 THEN 2 ELSE ScoreType END,CreditUpdate = CASE WHEN CreditUpdate=2 THEN 1 ELSE CreditUpdate END where SemesterID=@SemesterID";
            }
            IDBHelper instance = DBUtil.GetInstance();
            if (instance.ExecuteNonQuery(sql, instance.MakeInParam("SemesterID", semesterID)) > 0)
            {
                // Credits are recomputed only for courses whose credit had been changed by the
                // cleared retake level.
                for (int i = 0; i < list.Count; i++)
                {
                    AutoUpdateCredit(list[i], semesterID);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// CreditUpdate is inserted as an integer literal. DelRetakeSemesterScore uses it to find
        /// the courses whose credit was changed at a given retake level.
        /// </summary>
        public static List<int> getCourseIDsBySemesterID(int semesterID, int CreditUpdate)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select distinct CourseID from CourseSchoolReport where SemesterID = @SemesterID and [CreditUpdate] = " + CreditUpdate;
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("SemesterID", semesterID));
            List<int> list = new List<int>();
            foreach (DataRow row in dataTable.Rows)
            {
                list.Add(Convert.ToInt32(row["CourseID"]));
            }
            return list;
        }

        /// <summary>
        /// Builds one workbook with one sheet per user ID, in list order. Each sheet has a title
        /// row, a student info row, and then the semester grids laid out two per band. It ends with
        /// a row showing total credit and GPA. The file is saved once, after every student has been
        /// written.
        /// </summary>
        public static void ExportScoreExcel(string path, List<int> userIDList)
        {
            ExcelBuilder excelBuilder = new ExcelBuilder();
            DataTable scorePublishSet = getScorePublishSet();
            for (int i = 0; i < userIDList.Count; i++)
            {
                int num = userIDList[i];
                DataTable courseSchoolReportByUserID = getCourseSchoolReportByUserID(num);
                Dictionary<string, DataTable> dictionary = new Dictionary<string, DataTable>();
                // Rows arrive ordered by semester EndDate, then course code. Grouping by semester
                // name keeps that order within each semester's table.
                foreach (DataRow row in courseSchoolReportByUserID.Rows)
                {
                    string text = row["totalScore"].ToString();
                    // For marked courses (CheckType 1) the displayed score includes addScore, so
                    // 58 plus 3 shows as 61. When either value is not numeric, or addScore is
                    // DBNull, the conversion throws and the raw text is kept.
                    if (row["CheckType"].ToString() == "1")
                    {
                        try
                        {
                            double num2 = Convert.ToDouble(text);
                            double num3 = Convert.ToDouble(row["addScore"]);
                            double num4 = num2 + num3;
                            text = num4.ToString();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The filter is built from the row's integer IDs, so no quoting is needed in
                    // the DataTable expression.
                    DataRow[] array = scorePublishSet.Select("SemesterID=" + row["SemesterID"].ToString() + " and CourseID=" + row["CourseID"].ToString());
                    string text2 = "未发布";
                    string text3 = "未发布";
                    string text4 = "未发布";
                    // publishType 1 shows all three scores. publishType 2 shows the scores once
                    // publishDate is no later than now, and before that shows the publish date in
                    // every score column. With no ScorePublishSet row, or any other type, every
                    // column reads 未发布.
                    if (array.Length >= 1 && array[0]["publishType"].ToString() == "1")
                    {
                        text2 = text;
                        text3 = row["firstRepetitionScore"].ToString();
                        text4 = row["repetitionScore"].ToString();
                    }
                    else if (array.Length >= 1 && array[0]["publishType"].ToString() == "2")
                    {
                        if (DateTime.Compare(Convert.ToDateTime(array[0]["publishDate"].ToString()), DateTime.Now) <= 0)
                        {
                            text2 = text;
                            text3 = row["firstRepetitionScore"].ToString();
                            text4 = row["repetitionScore"].ToString();
                        }
                        else
                        {
                            text2 = array[0]["publishDate"].ToString();
                            text3 = array[0]["publishDate"].ToString();
                            text4 = array[0]["publishDate"].ToString();
                        }
                    }
                    if (!dictionary.ContainsKey(row["Name"].ToString()))
                    {
                        DataTable dataTable = new DataTable();
                        dataTable.Columns.Add("课程名称");
                        dataTable.Columns.Add("获得\n学分");
                        dataTable.Columns.Add("成绩");
                        dataTable.Columns.Add("重考\n成绩");
                        dataTable.Columns.Add("重修\n成绩");
                        DataRow dataRow = dataTable.NewRow();
                        dataRow["课程名称"] = row["courseName"].ToString();
                        dataRow["获得\n学分"] = row["Credit"].ToString();
                        dataRow["成绩"] = text2;
                        dataRow["重考\n成绩"] = text3;
                        dataRow["重修\n成绩"] = text4;
                        dataTable.Rows.Add(dataRow);
                        dictionary.Add(row["Name"].ToString(), dataTable);
                    }
                    else
                    {
                        DataTable dataTable2 = dictionary[row["Name"].ToString()];
                        DataRow dataRow2 = dataTable2.NewRow();
                        dataRow2["课程名称"] = row["courseName"].ToString();
                        dataRow2["获得\n学分"] = row["Credit"].ToString();
                        dataRow2["成绩"] = text2;
                        dataRow2["重考\n成绩"] = text3;
                        dataRow2["重修\n成绩"] = text4;
                        dataTable2.Rows.Add(dataRow2);
                    }
                }
                USERINFO userInfo = USERManager.GetUserById(num);
                // The index prefix keeps sheet names distinct when two students share the same
                // name text.
                excelBuilder.InsertSheet(i + "-" + userInfo.Name + "(" + userInfo.ChineseName + ")成绩单");
                excelBuilder.RemoveAt("Sheet1");
                excelBuilder.AutoFitRow(0);
                excelBuilder.SetRowHeight(0, 30);
                excelBuilder.SetRowHeight(1, 43);
                excelBuilder.SetSheetMargin();
                excelBuilder.SetColumnWidth(0, 25.0);
                excelBuilder.SetColumnWidth(1, 4.0);
                excelBuilder.SetColumnWidth(2, 4.0);
                excelBuilder.SetColumnWidth(3, 4.0);
                excelBuilder.SetColumnWidth(4, 4.0);
                excelBuilder.SetColumnWidth(5, 25.0);
                excelBuilder.SetColumnWidth(6, 4.0);
                excelBuilder.SetColumnWidth(7, 4.0);
                excelBuilder.SetColumnWidth(8, 4.0);
                excelBuilder.SetColumnWidth(9, 4.0);
                excelBuilder.Merge(0, 0, 1, 10);
                excelBuilder.Merge(1, 0, 1, 10);
                excelBuilder.Merge(2, 0, 1, 5);
                excelBuilder.Merge(2, 5, 1, 5);
                Style style = new Style();
                style.HorizontalAlignment = TextAlignmentType.Center;
                style.Font.IsBold = true;
                style.Font.Name = "宋体";
                style.Font.Size = 18;
                excelBuilder.SetStyle(0, 0, style);
                Style style2 = new Style();
                style2.IsTextWrapped = true;
                style2.VerticalAlignment = TextAlignmentType.Center;
                excelBuilder.SetStyle(1, 0, style2);
                Style style3 = new Style();
                style3.IsTextWrapped = true;
                style3.HorizontalAlignment = TextAlignmentType.Center;
                style3.VerticalAlignment = TextAlignmentType.Center;
                style3.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                style3.Borders[BorderType.TopBorder].Color = Color.Black;
                style3.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                style3.Borders[BorderType.BottomBorder].Color = Color.Black;
                style3.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                style3.Borders[BorderType.LeftBorder].Color = Color.Black;
                style3.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style3.Borders[BorderType.RightBorder].Color = Color.Black;
                excelBuilder.SetRowHeight(3, 25);
                DataTable classCodeContrast = getClassCodeContrast();
                DataTable groupUserByUserIDs = USERManager.GetGroupUserByUserIDs(num.ToString());
                string text5 = string.Empty;
                string text6 = "class_code";
                // When the user belongs to several groups, the last row returned wins.
                foreach (DataRow item in groupUserByUserIDs.Select("UserID=" + num))
                {
                    text5 = item["GroupName"].ToString();
                }
                // The class-code prefix is the first 2, 3 or 4 characters of a group name that is
                // 6, 7 or 8 characters long. For any other length the placeholder "class_code" is
                // looked up, and Department, Major and LengthSchooling then stay empty unless a
                // row with that CodeName exists.
                if (text5.Length == 6)
                {
                    text6 = text5.Substring(0, 2);
                }
                else if (text5.Length == 7)
                {
                    text6 = text5.Substring(0, 3);
                }
                else if (text5.Length == 8)
                {
                    text6 = text5.Substring(0, 4);
                }
                string text7 = string.Empty;
                string text8 = string.Empty;
                string s = string.Empty;
                DataRow[] array2 = classCodeContrast.Select("CodeName='" + text6 + "'");
                if (array2.Length >= 1)
                {
                    text7 = array2[0]["Department"].ToString();
                    text8 = array2[0]["Major"].ToString();
                    s = array2[0]["LengthSchooling"].ToString();
                }
                string text9 = "学院、系（部）： " + text7 + "         专业： " + text8 + "           学制： " + s + " ";
                // Name.Substring(0, 4) throws when the login name is shorter than four characters.
                // The enrolment date is built from the first four characters of the name.
                text9 = text9 + "\n入学日期： " + userInfo.Name.Substring(0, 4) + "年9月1号      班级：  " + text5 + "        学号： " + userInfo.Name + "      姓名： " + userInfo.ChineseName + "  ";
                string[] array3 = new string[1]
                {
                 "示例学院学生成绩单"
                };
                excelBuilder.InsertRowAt(0, array3);
                string[] array4 = new string[1]
                {
                 text9
                };
                excelBuilder.InsertRowAt(1, array4);
                int num5 = 0;
                int num6 = 2;
                int num7 = 0;
                int num8 = 0;
                int num9 = 0;
                foreach (KeyValuePair<string, DataTable> item2 in dictionary)
                {
                    num9++;
                    string key = item2.Key;
                    DataTable value = item2.Value;
                    // num5 is the slot within the current band: 0 is the left grid at column 0 and
                    // 1 is the right grid at column 5. num8 tracks the taller of the two grids so
                    // the next band starts below both.
                    if (num5 == 0)
                    {
                        num7 = 0;
                        num8 = ((value.Rows.Count > num8) ? value.Rows.Count : num8);
                    }
                    else if (num5 == 1)
                    {
                        num7 = 5;
                        num8 = ((value.Rows.Count > num8) ? value.Rows.Count : num8);
                    }
                    excelBuilder.InsertCell(num6, num7, key);
                    excelBuilder.SetStyle(num6, num7, style3);
                    excelBuilder.SetStyle(num6, num7 + 1, style3);
                    excelBuilder.SetStyle(num6, num7 + 2, style3);
                    excelBuilder.SetStyle(num6, num7 + 3, style3);
                    excelBuilder.SetStyle(num6, num7 + 4, style3);
                    excelBuilder.Merge(num6, num7, 1, 5);
                    // InsertGrid writes the header at num6 + 1 and the data rows below it. The
                    // loops that follow put the border style on the caption row, the header row
                    // and each data row across the five columns of the block.
                    excelBuilder.InsertGrid(value, num6 + 1, num7, true);
                    excelBuilder.SetStyle(num6 + 1, num7, style3);
                    excelBuilder.SetStyle(num6 + 1, num7 + 1, style3);
                    excelBuilder.SetStyle(num6 + 1, num7 + 2, style3);
                    excelBuilder.SetStyle(num6 + 1, num7 + 3, style3);
                    excelBuilder.SetStyle(num6 + 1, num7 + 4, style3);
                    int num10 = num6 + 1;
                    foreach (DataRow row2 in value.Rows)
                    {
                        num10++;
                        excelBuilder.SetStyle(num10, num7, style3);
                        excelBuilder.SetStyle(num10, num7 + 1, style3);
                        excelBuilder.SetStyle(num10, num7 + 2, style3);
                        excelBuilder.SetStyle(num10, num7 + 3, style3);
                        excelBuilder.SetStyle(num10, num7 + 4, style3);
                    }
                    num5++;
                    // After the right slot the band closes. The next band starts num8 + 2 rows
                    // lower, which leaves room for the caption row and the header row. For
                    // example, grids of 3 and 5 rows move the next band 7 rows down.
                    if (num5 > 1)
                    {
                        num6 = num6 + num8 + 2;
                        num8 = 0;
                        num5 = 0;
                    }
                }
                // Pads the sheet with empty semester grids so it always shows at least 10 blocks.
                // When 10 or more real blocks exist, the target becomes 16. With 16 or more real
                // blocks the loop adds nothing, because num11 - num9 is zero or negative. For
                // example, 4 real blocks add 6 blanks, and 12 real blocks add 4 blanks.
                int num11 = 10;
                if (10 - num9 <= 0)
                {
                    num11 = 16;
                }
                for (int j = 0; j < num11 - num9; j++)
                {
                    string text10 = "20xx学年-20xx学年第x学期";
                    DataTable dataTable3 = new DataTable();
                    dataTable3.Columns.Add("课程名称");
                    dataTable3.Columns.Add("获得\n学分");
                    dataTable3.Columns.Add("成绩");
                    dataTable3.Columns.Add("重考\n成绩");
                    dataTable3.Columns.Add("重修\n成绩");
                    DataRow dataRow3 = dataTable3.NewRow();
                    dataRow3["课程名称"] = "";
                    dataRow3["获得\n学分"] = "";
                    dataRow3["成绩"] = "";
                    dataRow3["重考\n成绩"] = "";
                    dataRow3["重修\n成绩"] = "";
                    dataTable3.Rows.Add(dataRow3);
                    if (num5 == 0)
                    {
                        num7 = 0;
                        num8 = ((dataTable3.Rows.Count > num8) ? dataTable3.Rows.Count : num8);
                    }
                    else if (num5 == 1)
                    {
                        num7 = 5;
                        num8 = ((dataTable3.Rows.Count > num8) ? dataTable3.Rows.Count : num8);
                    }
                    excelBuilder.InsertCell(num6, num7, text10);
                    excelBuilder.SetStyle(num6, num7, style3);
                    excelBuilder.SetStyle(num6, num7 + 1, style3);
                    excelBuilder.SetStyle(num6, num7 + 2, style3);
                    excelBuilder.SetStyle(num6, num7 + 3, style3);
                    excelBuilder.SetStyle(num6, num7 + 4, style3);
                    excelBuilder.Merge(num6, num7, 1, 5);
                    excelBuilder.InsertGrid(dataTable3, num6 + 1, num7, true);
                    excelBuilder.SetStyle(num6 + 1, num7, style3);
                    excelBuilder.SetStyle(num6 + 1, num7 + 1, style3);
                    excelBuilder.SetStyle(num6 + 1, num7 + 2, style3);
                    excelBuilder.SetStyle(num6 + 1, num7 + 3, style3);
                    excelBuilder.SetStyle(num6 + 1, num7 + 4, style3);
                    int num12 = num6 + 1;
                    foreach (DataRow row3 in dataTable3.Rows)
                    {
                        num12++;
                        excelBuilder.SetStyle(num12, num7, style3);
                        excelBuilder.SetStyle(num12, num7 + 1, style3);
                        excelBuilder.SetStyle(num12, num7 + 2, style3);
                        excelBuilder.SetStyle(num12, num7 + 3, style3);
                        excelBuilder.SetStyle(num12, num7 + 4, style3);
                    }
                    num5++;
                    if (num5 > 1)
                    {
                        num6 = num6 + num8 + 2;
                        num8 = 0;
                        num5 = 0;
                    }
                }
                double stuTotalCredit = getStuTotalCredit(num);
                // A student with no qualifying rows gives NaN from getGPA, and "0.00"-formatting
                // prints it as NaN.
                double gpa = getGPA(num);
                string[] array5 = new string[1]
                {
                 "               课程总学分： " + stuTotalCredit + "                                                      平均学分绩点： " + gpa.ToString("0.00") + "     "
                };
                array5[0] += "\n\n               教务处盖章：";
                string[] array6 = array5;
                excelBuilder.InsertRowAt(num6, array6);
                excelBuilder.SetRowHeight(num6, 43);
                excelBuilder.Merge(num6, 0, 1, 10);
                excelBuilder.SetStyle(num6, 0, style2);
            }
            excelBuilder.SaveAs(path, "学生成绩单.xlsx", true);
        }

        /// <summary>
        /// Doubles single quotes for text placed inside a SQL string literal. null is returned
        /// unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Keeps only digits, commas and spaces. For example, "12, 3a;" becomes "12, 3". null and
        /// "" are returned unchanged.
        /// </summary>
        private static string SanitizeIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return ids;
            }
            char[] chars = Array.FindAll(ids.ToCharArray(), ch => (ch >= '0' && ch <= '9') || ch == ',' || ch == ' ');
            return new string(chars);
        }
    }
}
