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
    /// <summary>
    /// The class has no fields. Calls share nothing but the database and, within a single call, the
    /// temp tables created on the helper's connection.
    /// </summary>
    public class VALLALIXPlugin
    {
        /// <summary>
        /// Upserts one score row keyed by course, semester and user in a single batch: IF NOT
        /// EXISTS inserts the row, and otherwise the row is updated. Of the three score columns,
        /// only the one chosen by ScoreType is written; the insert and the update leave out the
        /// other two, so an existing row keeps them. A ScoreType other than 1, 2 or 3 writes none
        /// of the three. Returns true when the batch reports at least one affected row.
        /// </summary>
        public static bool AddCourseSchoolReport(int SemesterID, int CourseID, int UserID, string Credit, int Postpone, int CheckType, int ScoreType, string Score1, string Score2, string Score3, string Score4, string Score5, string Score6, string UsualScore, string PaperScore, string RatioScore, string TotalScore, string FirstRepetitionScore, string RepetitionScore)
        {
            string updateScoreSet = string.Empty;
            string insertScoreColumn = string.Empty;
            string insertScoreValue = string.Empty;
            // Each branch supplies three matching fragments: the SET item, the insert column and
            // the insert value. All three start with a comma because they are appended after the
            // fixed lists. For example, ScoreType 2 adds ',FirstRepetitionScore' to the columns
            // and ' ,@FirstRepetitionScore' to the values.
            if (ScoreType == 1)
            {
                updateScoreSet = " , TotalScore=@TotalScore ";
                insertScoreColumn = ",TotalScore ";
                insertScoreValue = " ,@TotalScore";
            }
            else if (ScoreType == 2)
            {
                updateScoreSet = " , FirstRepetitionScore=@FirstRepetitionScore ";
                insertScoreColumn = ",FirstRepetitionScore ";
                insertScoreValue = " ,@FirstRepetitionScore";
            }
            else if (ScoreType == 3)
            {
                updateScoreSet = " , RepetitionScore=@RepetitionScore ";
                insertScoreColumn = ",RepetitionScore ";
                insertScoreValue = " ,@RepetitionScore";
            }
            // The existence test and the update's WHERE both use the same three keys, so the batch
            // touches at most the rows of that one course, semester and user.
            string sql = "if not exists (select courseID from CourseSchoolReport where courseID=@courseID and SemesterID=@SemesterID and UserID=@UserID) ";
            sql = sql + " insert into CourseSchoolReport(SemesterID,CourseID,UserID,Credit,Postpone,CheckType,ScoreType,Score1,Score2,Score3,Score4,Score5,Score6,UsualScore,PaperScore,RatioScore " + insertScoreColumn + ") ";
            sql = sql + " values(@SemesterID,@CourseID,@UserID,@Credit,@Postpone,@CheckType,@ScoreType,@Score1,@Score2,@Score3,@Score4,@Score5,@Score6,@UsualScore,@PaperScore,@RatioScore " + insertScoreValue + ")";
            // Only the update stamps UpdateDate with getdate(). The insert does not list
            // UpdateDate among its columns.
            sql = sql + " else update CourseSchoolReport set Credit=@Credit,Postpone=@Postpone,CheckType=@CheckType,ScoreType=@ScoreType,Score1=@Score1,Score2=@Score2,Score3=@Score3,Score4=@Score4,Score5=@Score5,Score6=@Score6,UsualScore=@UsualScore,PaperScore=@PaperScore,RatioScore=@RatioScore,UpdateDate=getdate() " + updateScoreSet;
            sql += " where courseID=@courseID and SemesterID=@SemesterID and UserID=@UserID ";
            IDBHelper instance = DBUtil.GetInstance();
            // All three score parameters are bound whatever ScoreType chose, so the SQL text alone
            // decides which score column is written.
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
            // The count comes from whichever branch ran, the insert or the update, so an existing
            // row that was matched also yields true.
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces every fileDocument row of one byny with the rows of dt. The byny of the first
        /// row decides what is deleted, so rows of dt with another byny are added without their old
        /// rows being removed. The delete and the bulk copy are separate steps with no shared
        /// transaction. Returns false only when the copy throws, and the exception text is logged.
        /// </summary>
        public static bool SaveFileDocument(DataTable dt)
        {
            IDBHelper instance = DBUtil.GetInstance();
            int graduationMonth = 0;
            // With an empty dt, graduationMonth stays 0 and the delete targets byny 0.
            if (dt.Rows.Count > 0)
            {
                // This conversion sits outside the try, so a DBNull or non-numeric byny throws to
                // the caller instead of returning false.
                graduationMonth = Convert.ToInt32(dt.Rows[0]["byny"]);
            }
            string sqlText = "delete from fileDocument where byny=@byny";
            // The log entry is written only when old rows were actually deleted. Its count is the
            // number of rows removed for that byny.
            int deletedCount = instance.ExecuteNonQuery(sqlText, instance.MakeInParam("byny", graduationMonth));
            if (deletedCount > 0)
            {
                Logger.Log(Logger.LEVEL.INFO, "fileDocument 删除！", "删除毕业年月" + graduationMonth + "的数据" + deletedCount + "条");
            }
            try
            {
                // A fresh helper supplies the connection for SqlBulkCopy. No column mappings are
                // added, so dt's columns map to fileDocument by ordinal position and must follow
                // the table's column order.
                instance = DBUtil.GetInstance();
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

        /// <summary>
        /// Returns each distinct byny stored in fileDocument as a string, in descending order of
        /// byny. The list is empty when the table holds no rows.
        /// </summary>
        public static List<string> getGraduatedList()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select byny from fileDocument group by byny order by byny desc";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            List<string> graduationMonths = new List<string>();
            foreach (DataRow row in dataTable.Rows)
            {
                // ToString turns each value into the string form the list carries, whatever the
                // column's type.
                graduationMonths.Add(row["byny"].ToString());
            }
            return graduationMonths;
        }

        /// <summary>
        /// Reads the columns spelled out in the select for one byny. A column added to fileDocument
        /// does not appear in the result until it is listed here.
        /// </summary>
        public static DataTable getFileDocument(string byny)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "SELECT [yx],[zy],[bj],[xh],[xm],[xllx],[rxny] ,[byny],[xcrq],[gdrq],[cjdpath] ,[ywcjdpath],[zlcj],[zrz],[bgqx] ,[kfbs] ,[scfs]\r\n                        ,[jsjwj],[ywjsjwj],[jsjwjdx],[ywjsjwjdx],[gzgz],[gzsj],[gzr] ,[gzjg],[dzwjxcxt],[gdfs],[nd] ,[fz],[wjbsm],[ys]\r\n                        ,[ccgs],[jgrylx],[jgrymc],[gzzs],[gzzsyz],[qmsfbs],[stbsf1],[stbsf2],[gxmc],[createdate],[updatedate]\r\n                        FROM [dbo].[fileDocument] where byny=@byny";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("byny", byny));
            return dataTable;
        }

        /// <summary>
        /// Sets gdrq on every fileDocument row of one byny. Returns false when no row has that
        /// byny.
        /// </summary>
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
        /// Sums Credit, cast to float, over the user's score rows. The inner join to COURSE drops
        /// rows whose course no longer exists.
        /// </summary>
        public static double getStuTotalCredit(int userID)
        {
            string sql = " select SUM(CAST(Credit as float)) as totalCredit from CourseSchoolReport csr inner join COURSE c on c.COURSEID=csr.CourseID  where UserID=@UserID ";
            IDBHelper instance = DBUtil.GetInstance();
            using (IDataReader dataReader = instance.ExecuteReader(sql, instance.MakeInParam("UserID", userID)))
            {
                // An aggregate without GROUP BY returns one row even when nothing matches. In that
                // case the sum is NULL, and the DBNull check turns it into 0.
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

        /// <summary>
        /// Returns the same list as GetCourseSchoolReport with adminFlag fixed at 1, so only
        /// CoursesUsers and CoursesGroups links with AdminFlag = 1 grant access.
        /// </summary>
        public static DataTable GetCourseSchoolReport_Admin(int subjectID, int userID, string groupids)
        {
            return GetCourseSchoolReport(subjectID, userID, 1, groupids);
        }

        /// <summary>
        /// Lists courses with their per-semester student counts and publish settings. When userID
        /// is positive, the list is restricted to courses the user, or the users of groupids, can
        /// reach either directly or through a group. adminFlag &gt; 0 restricts this to rows with
        /// AdminFlag = 1.
        /// </summary>
        public static DataTable GetCourseSchoolReport(int subjectID, int userID, int adminFlag, string groupids)
        {
            string whereClause = string.Empty;
            // Starting with 'where 1=1' lets every later filter be appended in the same form,
            // beginning with ' and '.
            whereClause = "where 1=1 ";
            string userAdminFilter = string.Empty;
            string groupAdminFilter = string.Empty;
            if (subjectID != 0)
            {
                // subjectID is an int, so the concatenated text holds only digits and a sign. The
                // IN subquery keeps courses linked to that subject through CoursesSubjects.
                whereClause = whereClause + " and c.courseid IN (Select CourseID From CoursesSubjects where SubjectID =" + subjectID + " ) ";
            }
            // These filters are spliced into both halves of the access union below, so they have
            // an effect only when userID is positive.
            if (adminFlag > 0)
            {
                userAdminFilter = " and cu.AdminFlag=1 ";
                groupAdminFilter = " and cg.AdminFlag=1 ";
            }
            string courseIdsTempSql = "";
            if (userID > 0)
            {
                // The accessible course IDs go into #vallalix_temp_courseids. The table is dropped
                // first if it still exists on this connection, because SELECT INTO fails when the
                // target exists. The drop, the SELECT INTO and the main select are sent as one
                // batch through Fill.
                courseIdsTempSql = "if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#vallalix_temp_courseids')) ";
                courseIdsTempSql += "drop table #vallalix_temp_courseids;";
                // A CoursesUsers or CoursesGroups row whose courseid is -1 matches every course,
                // granting access to all of them.
                courseIdsTempSql = courseIdsTempSql + " select * into #vallalix_temp_courseids from (Select distinct c.COURSEID from Course c,CoursesUsers cu where ((c.Courseid = cu.Courseid or cu.courseid = -1) " + userAdminFilter + ") ";
                // With groupids given, access is checked for every member of those groups instead
                // of for userID. SanitizeIdList keeps only digits, commas and spaces, so '12, 15'
                // passes as it is and '12;x' becomes '12'.
                if (String.IsNullOrEmpty(groupids))
                {
                    courseIdsTempSql += " and cu.UserID = @userID ";
                }
                else
                {
                    courseIdsTempSql = courseIdsTempSql + "  and cu.UserID in(select UserID from GroupUser where GroupID in(" + SanitizeIdList(groupids) + ")) ";
                }
                // The union adds the courses reached through CoursesGroups for the same users, and
                // UNION removes IDs that both halves find.
                courseIdsTempSql += " union ";
                courseIdsTempSql += " Select distinct c.COURSEID from Course c,GroupUser gu,CoursesGroups cg where ";
                courseIdsTempSql = courseIdsTempSql + " (((c.Courseid = cg.Courseid or cg.courseid = -1)) and (gu.Groupid =cg.Groupid " + groupAdminFilter + ")  ";
                if (String.IsNullOrEmpty(groupids))
                {
                    courseIdsTempSql += " and (gu.Userid = @userID) ";
                }
                else
                {
                    courseIdsTempSql = courseIdsTempSql + "  and gu.Userid in(select UserID from GroupUser where GroupID in(" + SanitizeIdList(groupids) + "))   ";
                }
                courseIdsTempSql += " )) as tab ";
                // userID is written into the text instead of being bound, because Fill is called
                // below with no parameters. As an int it renders only as digits.
                courseIdsTempSql = courseIdsTempSql.Replace("@userID", userID.ToString());
                // The main query keeps only the courses collected in the temp table. With userID 0
                // or less no temp table is built and all courses pass.
                whereClause += " and c.courseid in (select CourseID from #vallalix_temp_courseids)";
            }
            // The css derived table counts CourseSchoolReport rows per course and semester. A
            // course therefore yields one row per semester that has scores, and a single row with
            // NULL semester columns when it has none. ScorePublishSet joins on both course and
            // semester, so each row carries that semester's publish setting.
            string selectText = courseIdsTempSql + "select c.courseid,c.name,c.EnglishName,c.courseCode,css.SemesterID,css.Name as semesterName,css.studentCount,css.dueDate,sps.publishType,sps.publishDate, cp.price,cp.paperID,cp.deadline,c.description,c.coursecode,cp.isShowAnswer,cp.PracticeArrange,cp.ConsumeType,cp.Points,cp.During,cp.Deadline cpDeadline,s.name as keySubjectName\r\n                        \r\n                        from course c left join coursepracticesetting cp on cp.courseid=c.courseid\r\n                        left join subject s on c.keysubjectid=s.subjectid\r\n                        left join (select CourseSemester.*,s.Name,s.DueDate from (\r\n                        select CourseID,SemesterID,COUNT(*) as studentCount from CourseSchoolReport\r\n                        group by CourseID,SemesterID ) as CourseSemester\r\n                        inner join Semester s on s.SemesterID=CourseSemester.SemesterID) as css on css.CourseID=c.COURSEID\r\n                        left join ScorePublishSet sps on sps.courseID=c.COURSEID and sps.SemesterID=css.SemesterID\r\n                           " + whereClause ?? "";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Returns, for one course and semester, each user's three score columns and ScoreType, one
        /// row per score row.
        /// </summary>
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

        /// <summary>
        /// Returns one row for each distinct combination of semester, course and ScoreType. A
        /// course whose rows carry different ScoreType values appears once per value.
        /// </summary>
        public static DataTable getCourseScoreStatus()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select csr.SemesterID, csr.CourseID, ScoreType from CourseSchoolReport csr group by SemesterID, CourseID, ScoreType";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Returns three blocks joined by UNION ALL. Each block has one row per semester and
        /// course, with the row total and a pass count for one rule: numeric CheckType 1 scores
        /// above 59 once addScore is added, CheckType 1 rows marked '免试', and CheckType 2 rows
        /// holding one of the listed grades. Each semester and course therefore appears three times
        /// with the same total, and its passes are the sum of the three passCount values.
        /// </summary>
        public static DataTable getpassRateCheckType()
        {
            IDBHelper instance = DBUtil.GetInstance();
            // ISNUMERIC guards the CAST. Because the test is '>59' on a float sum, 59.5 counts as
            // a pass, and so do TotalScore 57 with addScore 3.
            string sql = "select *,(select COUNT(1) from CourseSchoolReport csr where csr.SemesterID=cstemp.SemesterID and csr.CourseID=cstemp.CourseID and CheckType=1 and ISNUMERIC(TotalScore)=1 and (CAST(TotalScore as float)+ISNULL(addScore,0))>59 ) as passCount  ";
            sql += " from (select SemesterID,CourseID,COUNT(1) as total from CourseSchoolReport group by SemesterID,CourseID) as cstemp";
            sql += " union all ";
            sql += " select *,(select COUNT(1) from CourseSchoolReport csr where csr.SemesterID=cstemp.SemesterID and csr.CourseID=cstemp.CourseID and CheckType=1 and TotalScore ='免试' ) as passCount  ";
            sql += " from (select SemesterID,CourseID,COUNT(1) as total from CourseSchoolReport group by SemesterID,CourseID) as cstemp";
            sql += " union all ";
            sql += " select *,(select COUNT(1) from CourseSchoolReport csr where csr.SemesterID=cstemp.SemesterID and csr.CourseID=cstemp.CourseID and CheckType=2 and TotalScore in('优','良','中','及格','免试'))  as passCount";
            sql += " from (select SemesterID,CourseID,COUNT(1) as total from CourseSchoolReport group by SemesterID,CourseID) as cstemp";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            return dataTable;
        }

        /// <summary>
        /// Returns one row per distinct CheckType within each semester and course. Two rows for a
        /// pair mean its score rows disagree on CheckType.
        /// </summary>
        public static DataTable getCourseSchoolReportGroupbyCheckType()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select SemesterID,CourseID,CheckType from CourseSchoolReport group by SemesterID,CourseID,CheckType ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Returns one row per distinct Credit within each semester and course. Passing rows carry
        /// the course credit and failing ones carry 0, so a pair usually shows both.
        /// </summary>
        public static DataTable getCourseSchoolReportGroupbyCredit()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select SemesterID,CourseID,Credit from CourseSchoolReport group by SemesterID,CourseID,Credit ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Returns every course code and unit name pair, as AddCourseUnit stores them.
        /// </summary>
        public static DataTable getCourseUnit()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select CourseCode,CourseUnitName from [CourseUnit] ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Pages one course's score rows for a semester, joined to USERINFO and ordered by user
        /// name, after applying the filters in parmsDic. Keys that are not recognised are ignored.
        /// With limit 0 every row is returned and count stays 0. With a positive limit, count is
        /// the filtered total before paging.
        /// </summary>
        public static DataTable QueryCourseSchoolReport(int courseID, int semesterID, Dictionary<string, string> parmsDic, int start, int limit, out int count)
        {
            IDBHelper instance = DBUtil.GetInstance();
            List<DbParameter> parameters = new List<DbParameter>();
            string filterSql = string.Empty;
            foreach (KeyValuePair<string, string> parm in parmsDic)
            {
                // Name and chineseName become bound LIKE patterns wrapped in %, so the value
                // matches anywhere in the field.
                if (parm.Key.Equals("Name"))
                {
                    filterSql += " AND u.NAME like @NAME ";
                    parameters.Add(instance.MakeInParam("NAME", "%" + parm.Value + "%"));
                }
                else if (parm.Key.Equals("chineseName"))
                {
                    filterSql += " AND u.chineseName like @chineseName ";
                    parameters.Add(instance.MakeInParam("chineseName", "%" + parm.Value + "%"));
                }
                else if (parm.Key == "beginScore")
                {
                    try
                    {
                        // The first conversion only tests whether the value is numeric. A number
                        // is embedded as a lower bound on the float TotalScore of CheckType 1
                        // rows. Any other text goes to the catch and must match TotalScore
                        // exactly. For example, '85' adds CAST(TotalScore as float) >= 85, while
                        // '优' adds TotalScore = '优'.
                        Convert.ToDouble(parm.Value);
                        filterSql = filterSql + " and  CheckType=1 and ISNUMERIC(csr.TotalScore)=1 and CAST(csr.TotalScore as float) >=" + Convert.ToDouble(parm.Value) + " ";
                    }
                    catch (Exception)
                    {
                        filterSql += " and  CheckType=1 and csr.TotalScore=@beginScore ";
                        parameters.Add(instance.MakeInParam("beginScore", parm.Value ?? string.Empty));
                    }
                }
                else if (parm.Key == "endScore")
                {
                    filterSql = filterSql + " and  CheckType=1 and ISNUMERIC(csr.TotalScore)=1 and CAST(csr.TotalScore as float) <" + Convert.ToDouble(parm.Value) + " ";
                }
                else if (parm.Key == "InvestigateScore")
                {
                    // InvestigateScore matches a CheckType 2 grade exactly. Combined with a
                    // beginScore or endScore it asks for CheckType 1 and 2 at once, which no row
                    // satisfies.
                    filterSql += " and  CheckType=2 and csr.TotalScore=@InvestigateScore ";
                    parameters.Add(instance.MakeInParam("InvestigateScore", parm.Value ?? string.Empty));
                }
            }
            // The key parameters are added after the filter parameters. The count and the page
            // query share the same filter text and so use the same list.
            parameters.Add(instance.MakeInParam("CourseID", courseID));
            parameters.Add(instance.MakeInParam("SemesterID", semesterID));
            string selectSql = "select top " + limit + " csr.*,u.NAME,u.CHINESENAME from CourseSchoolReport csr ";
            // limit 0 drops TOP so every matching row comes back.
            if (limit == 0)
            {
                selectSql = "select csr.*,u.NAME,u.CHINESENAME from CourseSchoolReport csr ";
            }
            selectSql += " inner join USERINFO u on csr.UserID=u.USERID ";
            selectSql = selectSql + " where csr.CourseID=@CourseID and SemesterID=@SemesterID " + filterSql;
            // Paging skips the users among the first start rows in name order, using the same
            // joins and filters, and then takes TOP limit. For example, start 20 and limit 10
            // returns the rows of the 21st to 30th users by name.
            if (start > 0)
            {
                selectSql += " and u.USERID not in( ";
                selectSql = selectSql + " select top " + start + " u.USERID from CourseSchoolReport csr inner join USERINFO u on csr.UserID=u.USERID where csr.CourseID=@CourseID and SemesterID=@SemesterID " + filterSql + " order by u.name) ";
            }
            selectSql += " order by u.name ";
            count = 0;
            // The count query runs only when paging is requested.
            if (limit > 0)
            {
                string sql = "select count(1)  from CourseSchoolReport csr";
                sql += " inner join USERINFO u on csr.UserID=u.USERID ";
                sql = sql + " where csr.CourseID=@CourseID and SemesterID=@SemesterID " + filterSql;
                count = Convert.ToInt32(instance.ExecuteScalar(sql, parameters.ToArray()));
            }
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectSql, parameters.ToArray());
            return dataTable;
        }

        /// <summary>
        /// Returns every score row of one user with its semester columns, the course code and
        /// names, and any matching StudentApplyRecord. applyStatus is that record's UserID, so it
        /// is NULL when no application exists. Rows are ordered by semester EndDate, then by course
        /// code.
        /// </summary>
        public static DataTable getCourseSchoolReportByUserID(int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select csr.*,s.*,c.CourseCode,c.NAME as courseName ,c.EnglishName,sar.UserID as applyStatus,sar.Status from CourseSchoolReport csr inner join Semester s on s.SemesterID=csr.SemesterID ";
            sql += " inner join COURSE c on c.COURSEID=csr.CourseID left join StudentApplyRecord sar on sar.SemesterID =csr.SemesterID and sar.CourseID=csr.CourseID  and sar.UserID=csr.UserID ";
            sql += " where csr.UserID = @UserID order by EndDate,c.CourseCode";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("UserID", userID));
            return dataTable;
        }

        /// <summary>
        /// Maps each SemesterID to its number of score rows, so a student in five courses adds
        /// five. GROUP BY makes the keys distinct, so Add never meets a duplicate.
        /// </summary>
        public static Dictionary<int, int> getSemesterPersonCount()
        {
            IDBHelper instance = DBUtil.GetInstance();
            Dictionary<int, int> personCountBySemester = new Dictionary<int, int>();
            string selectText = "select SemesterID, COUNT(1) personCount from CourseSchoolReport group by SemesterID ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            foreach (DataRow row in dataTable.Rows)
            {
                personCountBySemester.Add(Convert.ToInt32(row["SemesterID"]), Convert.ToInt32(row["personCount"].ToString()));
            }
            return personCountBySemester;
        }

        /// <summary>
        /// Returns every publish setting. ExportScoreExcel loads these once and looks them up per
        /// score row.
        /// </summary>
        public static DataTable getScorePublishSet()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select SemesterID,CourseID,publishType,publishDate from ScorePublishSet ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Returns the publish rows of one course whose publishType equals publishStatus.
        /// </summary>
        public static DataTable getScorePublishSetbyCourseID(int courseID, int publishStatus)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select SemesterID,CourseID,publishType from ScorePublishSet where publishType=@publishType and courseID=@courseID";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("publishType", publishStatus), instance.MakeInParam("courseID", courseID));
            return dataTable;
        }

        /// <summary>
        /// Returns the IDs of the user's groups, limited to groups whose ParentGroupID is 1095. The
        /// list is empty when the user has none.
        /// </summary>
        public static List<int> getGroupIDsByUserID(int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            List<int> groupIDs = new List<int>();
            string sql = "select GroupID,UserID from GroupUser gu where gu.GroupID in(select GroupID from GroupInfo where ParentGroupID=1095) and gu.UserID=@userID ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("userID", userID));
            foreach (DataRow row in dataTable.Rows)
            {
                groupIDs.Add(Convert.ToInt32(row["GroupID"].ToString()));
            }
            return groupIDs;
        }

        /// <summary>
        /// Lists upload records with the uploader's name and Chinese name, newest LastUpdate first.
        /// </summary>
        public static DataTable getCourseSemesterUploader()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select csu.CourseID,SemesterID,csu.UserID,csu.LastUpdate,u.NAME,u.CHINESENAME from [CourseSemesterUploader] csu inner join USERINFO u on csu.UserID=u.USERID  order by LastUpdate desc";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Returns every ClassCodeContrast row. ExportScoreExcel matches CodeName against a code
        /// cut from the class name.
        /// </summary>
        public static DataTable getClassCodeContrast()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string selectText = "select CodeName,Department,EnglishDepartment,Major,EnglishMajor,LengthSchooling,years from [ClassCodeContrast] ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Returns the numeric TotalScore of the user's CheckType 1 row, or -1 when no such row
        /// exists or its text does not convert. addScore is not included. For example, '78' returns
        /// 78 and '免试' returns -1.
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
            string scoreText = "-1";
            if (dataTable.Rows.Count > 0)
            {
                try
                {
                    // The first conversion is a probe. If it throws, scoreText keeps '-1' and the
                    // final conversion yields -1.
                    Convert.ToDouble(dataTable.Rows[0]["TotalScore"]);
                    scoreText = dataTable.Rows[0]["TotalScore"].ToString();
                }
                catch (Exception)
                {
                }
            }
            return Convert.ToDouble(scoreText);
        }

        /// <summary>
        /// Returns the raw text of the score column chosen by scoreType, read only from a row whose
        /// ScoreType equals that type. It returns '' when no row matches or the column is NULL. Any
        /// scoreType other than 1, 2 or 3 runs the TotalScore query, but none of the branches below
        /// reads a column for it, so the result is ''.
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
                    // An exception while reading the row comes back as its message in place of a
                    // score.
                    result = ex.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// Averages, over the user's published CheckType 1 rows (publishType 1), the best numeric
        /// score each row reached across the three score columns. Rows of the four listed course
        /// codes are left out, best scores above 100 are dropped, and addScore is not included. The
        /// decimal(18,2) conversion rounds to two places. When nothing qualifies, AVG is NULL,
        /// converting DBNull throws into the empty catch, and the result is 0. For example, one row
        /// at 55 with a retake of 72 and another at 90 give 81.00.
        /// </summary>
        public static double getStuAvgScore(int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            // The same exclusion is appended to all three UNION branches, so no branch lets an
            // excluded course back in.
            string excludedCourses = " and csr.CourseID not in(select CourseID from COURSE where CourseCode='AGL13001' or CourseCode='AGL13002' or CourseCode='AGL13003' or CourseCode='AGL13004') ";
            string sql = "select Convert(decimal(18,2),avg(CAST(stuavgscore as float)) ) as avgscore from ( ";
            sql = sql + "  SELECT  MAX(max_score) as stuavgscore FROM (SELECT ID, CAST(TotalScore as float) as max_score FROM CourseSchoolReport  csr inner join ScorePublishSet sps on sps.SemesterID=csr.SemesterID and csr.CourseID=sps.CourseID where UserID=@UserID and CheckType=1 and ISNUMERIC(TotalScore)=1 and sps.publishType=1 " + excludedCourses;
            // UNION removes duplicate (ID, score) pairs, and GROUP BY ID keeps the maximum per
            // record. MAX over this column compares the values as numbers.
            sql = sql + "  UNION SELECT ID, CAST(FirstRepetitionScore as float)  FROM CourseSchoolReport  csr inner join ScorePublishSet sps on sps.SemesterID=csr.SemesterID and csr.CourseID=sps.CourseID where UserID=@UserID and CheckType=1 and ISNUMERIC(FirstRepetitionScore)=1 and sps.publishType=1 " + excludedCourses;
            sql = sql + "  UNION SELECT ID, CAST(RepetitionScore as float)  FROM CourseSchoolReport  csr inner join ScorePublishSet sps on sps.SemesterID=csr.SemesterID and csr.CourseID=sps.CourseID where UserID=@UserID and CheckType=1 and ISNUMERIC(RepetitionScore)=1 and sps.publishType=1 " + excludedCourses + ") MaxData GROUP BY id";
            // The cap applies to each row's best score before averaging, so a stored 105 drops out
            // instead of raising the mean.
            sql += "  ) as stuavg  where stuavgscore<=100";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("UserID", userID));
            double result = 0.0;
            if (dataTable.Rows.Count > 0)
            {
                try
                {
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
        /// Returns the addScore of the user's CheckType 1 row as an int, or 0 when the column is
        /// NULL (isnull in the SQL) or no row matches. A fractional numeric value is rounded to the
        /// nearest integer with ties to even, and a value that cannot be converted leaves 0.
        /// ModifyScore adds this value to a new score before deciding credit.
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
        /// Upserts the publish setting of one semester and course, inserting when it is absent and
        /// otherwise overwriting publishType and publishDate. The upsert holds at most one row per
        /// pair as long as rows are written only through here.
        /// </summary>
        public static bool AddScorePublishSet(int semesterID, int courseID, int publishType, DateTime publishDate)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = " if not exists (select courseID from ScorePublishSet where SemesterID=@SemesterID and courseID=@courseID)  ";
            sql += " insert into ScorePublishSet(SemesterID,courseID,publishType,publishDate) values(@SemesterID,@courseID,@publishType,@publishDate)";
            sql += " else update ScorePublishSet set publishType=@publishType,publishDate=@publishDate where SemesterID=@SemesterID and courseID=@courseID ";
            DbParameter[] commandParameters = new DbParameter[4]
            {
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("courseID", courseID),
            instance.MakeInParam("publishType", publishType),
            instance.MakeInParam("publishDate", publishDate)
            };
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Records that a user uploaded scores for a course and semester. A repeat call by the same
        /// user only refreshes LastUpdate, which getCourseSemesterUploader sorts on. The insert
        /// itself does not set LastUpdate.
        /// </summary>
        public static bool AddCourseSemesterUploader(int courseID, int semesterID, int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = " if not exists (select courseID from CourseSemesterUploader where SemesterID=@SemesterID and CourseID=@CourseID and userID=@userID)   ";
            sql += " insert into CourseSemesterUploader(CourseID,SemesterID,UserID) values(@CourseID,@SemesterID,@UserID)";
            sql += " else update CourseSemesterUploader set LastUpdate=GETDATE() where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID)
            };
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a course code and unit name pair unless that exact pair exists, so one code can
        /// hold several unit names. Returns false for a duplicate because nothing is inserted.
        /// </summary>
        public static bool AddCourseUnit(string CourseCode, string CourseUnit)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = " if not exists (select CourseCode from CourseUnit where CourseCode=@CourseCode and CourseUnitName=@CourseUnitName) ";
            sql += "  insert into CourseUnit(CourseCode,CourseUnitName) values(@CourseCode,@CourseUnitName)";
            DbParameter[] commandParameters = new DbParameter[2]
            {
            instance.MakeInParam("CourseCode", CourseCode),
            instance.MakeInParam("CourseUnitName", CourseUnit)
            };
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the English name on every course row with that code. Returns false when the code is
        /// not found.
        /// </summary>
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
        /// Creates an application for one user's course score unless one already exists, and
        /// returns false on a duplicate. ModifyExamScore checks this record to set scoreStatus, and
        /// the list queries expose it as applyStatus.
        /// </summary>
        public static bool AddStudentApplyRecord(int courseID, int semesterID, int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = " if not exists (select courseID from StudentApplyRecord where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID)   ";
            sql += " insert into StudentApplyRecord(CourseID,SemesterID,UserID) values(@CourseID,@SemesterID,@UserID)";
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID)
            };
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the user's application for that course and semester. Returns false when none
        /// existed.
        /// </summary>
        public static bool CancelStudentApplyRecord(int courseID, int semesterID, int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = " delete StudentApplyRecord where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            DbParameter[] commandParameters = new DbParameter[3]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID)
            };
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes score into the column chosen by type. When the user has an application for that
        /// course and semester, it then sets scoreStatus to 1 on the same row. With a type other
        /// than 1, 2 or 3 the batch holds only the status step, so no score is written. Credit is
        /// not recalculated here, unlike ModifyScore.
        /// </summary>
        public static bool ModifyExamScore(int courseID, int semesterID, int userID, string score, int type)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = string.Empty;
            if (type == 1)
            {
                sql = " update CourseSchoolReport set TotalScore=@Score where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            }
            else if (type == 2)
            {
                sql = " update CourseSchoolReport set FirstRepetitionScore=@Score where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            }
            else if (type == 3)
            {
                sql = " update CourseSchoolReport set RepetitionScore=@Score where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            }
            sql += " if exists (select courseID from StudentApplyRecord where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID)   ";
            sql += " update CourseSchoolReport set scoreStatus=1 where SemesterID=@SemesterID and CourseID=@CourseID and UserID=@UserID";
            DbParameter[] commandParameters = new DbParameter[4]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", userID),
            instance.MakeInParam("Score", score)
            };
            // The affected count adds up both updates, so true means at least one of them touched
            // the row.
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets credit on every row of the course and semester whose current Credit converts to a
        /// number above 0. Rows at 0, such as failing rows that AutoUpdateCredit zeroed, keep 0.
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

        /// <summary>
        /// Gives the student the largest credit found for the course and semester, without saving
        /// the old credit first.
        /// </summary>
        public static bool ModifyStudentCourseCredit(int courseID, int semesterID, int studentID)
        {
            return ModifyStudentCourseCredit(courseID, semesterID, studentID, string.Empty, 0);
        }

        /// <summary>
        /// Like the three-argument form, but scoretype 2 or 3 first copies the old credit into
        /// OldCredit and marks CreditUpdate.
        /// </summary>
        public static bool ModifyStudentCourseCredit(int courseID, int semesterID, int studentID, int scoretype)
        {
            return ModifyStudentCourseCredit(courseID, semesterID, studentID, string.Empty, scoretype);
        }

        /// <summary>
        /// Writes an explicit credit without saving the old value. An empty credit falls back to
        /// the course maximum.
        /// </summary>
        public static bool ModifyStudentCourseCredit(int courseID, int semesterID, int studentID, string credit)
        {
            return ModifyStudentCourseCredit(courseID, semesterID, studentID, credit, 0);
        }

        /// <summary>
        /// Sets one student's credit for a course and semester. With scoretype 2 or 3, the batch
        /// first copies Credit into OldCredit and sets CreditUpdate, before the new credit is
        /// written. An empty or null credit takes the largest Credit on any row of that course and
        /// semester instead of the bound value. For example, scoretype 3 with credit '' saves the
        /// old credit, marks CreditUpdate 2 and then copies MAX(credit).
        /// </summary>
        public static bool ModifyStudentCourseCredit(int courseID, int semesterID, int studentID, string credit, int scoretype)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string saveOldCreditSql = " ";
            if (scoretype == 3)
            {
                // CreditUpdate 1 and 2 record which retake level saved OldCredit.
                // DelRetakeSemesterScore finds courses by these marks and steps them back one
                // level.
                saveOldCreditSql = " update CourseSchoolReport set OldCredit=credit,CreditUpdate=2 where SemesterID=@SemesterID and CourseID=@CourseID  and UserID=@UserID";
            }
            else if (scoretype == 2)
            {
                saveOldCreditSql = " update CourseSchoolReport set OldCredit=credit,CreditUpdate=1 where SemesterID=@SemesterID and CourseID=@CourseID  and UserID=@UserID";
            }
            string sql = saveOldCreditSql + " update CourseSchoolReport set credit=@credit where SemesterID=@SemesterID and CourseID=@CourseID  and UserID=@UserID";
            if (string.IsNullOrEmpty(credit))
            {
                sql = saveOldCreditSql;
                // The subquery covers the student's own row too, so its current credit takes part
                // in the maximum.
                sql += " update CourseSchoolReport set credit=(select max(credit) from CourseSchoolReport where SemesterID=@SemesterID and CourseID=@CourseID) ";
                sql += " where SemesterID=@SemesterID and CourseID=@CourseID  and UserID=@UserID";
            }
            // The credit parameter is always bound, even when the text built above does not
            // reference it.
            DbParameter[] commandParameters = new DbParameter[4]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID),
            instance.MakeInParam("UserID", studentID),
            instance.MakeInParam("credit", credit)
            };
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies checkType, bound as a string, to every row of the course and semester. Credit is
        /// left alone, so a call to AutoUpdateCredit is needed to re-evaluate passes under the new
        /// type.
        /// </summary>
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

        /// <summary>
        /// Sets the application's Status and stamps AuditDateTime. GetSQLUserQueryWhere treats
        /// Status 1 as '已复查', and a record with Status 0 or NULL as '已申请'.
        /// </summary>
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
        /// Recomputes Credit for every row of one course and semester in a single batch of updates.
        /// A passing row gets the largest Credit among that course's rows of the same CheckType,
        /// and a failing row gets 0. CheckType 1 passes when any of the three scores plus addScore
        /// reaches 60, or when TotalScore is '免试'. CheckType 2 passes when any score is one of the
        /// grade texts. Returns true when the batch reports any affected row.
        /// </summary>
        public static bool AutoUpdateCredit(int courseID, int semesterID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string courseFilter = " and CourseID=@CourseID ";
            // Each MAX subquery reads the table as it stands when its update runs. The updates in
            // this batch therefore see credits written by the earlier ones.
            string sql = " update CourseSchoolReport  set Credit=(select MAX(Credit) from CourseSchoolReport where SemesterID=@SemesterID " + courseFilter + " and CheckType=1) where SemesterID=@SemesterID" + courseFilter;
            // ISNUMERIC(TotalScore) guards the CAST. In the retake alternatives, ISNULL turns a
            // missing retake into 0. For example, TotalScore 52, addScore 3 and
            // FirstRepetitionScore 61 pass through the retake: 52 + 3 = 55 fails, but 61 + 3 = 64
            // reaches 60.
            sql += "  and  CheckType=1 and ISNUMERIC(TotalScore)=1 and ((CAST(TotalScore as float)+ISNULL(addScore,0)) >=60";
            sql += " or (CAST(ISNULL(FirstRepetitionScore,0) as float)+ISNULL(addScore,0)) >=60";
            sql += " or (CAST(ISNULL(RepetitionScore,0) as float)+ISNULL(addScore,0)) >=60)";
            sql = sql + " update CourseSchoolReport  set Credit=(select MAX(Credit) from CourseSchoolReport where SemesterID=@SemesterID " + courseFilter + " and CheckType=1) where SemesterID=@SemesterID" + courseFilter;
            // '免试' rows take the maximum credit without any score comparison.
            sql += " and  CheckType=1 and TotalScore='免试'";
            // These two updates reach rows whose TotalScore is not numeric, such as an empty
            // initial score, but whose retake or re-study score passes on its own.
            sql = sql + " update CourseSchoolReport  set Credit=(select MAX(Credit) from CourseSchoolReport where SemesterID=@SemesterID " + courseFilter + " and CheckType=1) where SemesterID=@SemesterID" + courseFilter;
            sql += " and  CheckType=1 and ISNUMERIC(FirstRepetitionScore)=1 and (CAST(ISNULL(FirstRepetitionScore,0) as float)+ISNULL(addScore,0))>=60";
            sql = sql + " update CourseSchoolReport  set Credit=(select MAX(Credit) from CourseSchoolReport where SemesterID=@SemesterID " + courseFilter + " and CheckType=1) where SemesterID=@SemesterID" + courseFilter;
            sql += " and  CheckType=1 and ISNUMERIC(RepetitionScore)=1 and (CAST(ISNULL(RepetitionScore,0) as float)+ISNULL(addScore,0))>=60";
            // Zeroing applies only when TotalScore is numeric and all three sums fall short. A row
            // with a non-numeric TotalScore and no passing retake keeps the credit it had.
            sql = sql + " update CourseSchoolReport  set Credit=0 where SemesterID=@SemesterID " + courseFilter;
            sql += " and  CheckType=1 and ISNUMERIC(TotalScore)=1 and (CAST(TotalScore as float)+ISNULL(addScore,0))<60";
            sql += " and (CAST(ISNULL(FirstRepetitionScore,0) as float)+ISNULL(addScore,0))<60";
            sql += " and (CAST(ISNULL(RepetitionScore,0) as float)+ISNULL(addScore,0))<60";
            // CheckType 2 rows take the maximum credit when any of the three columns holds a
            // passing grade or '免试'.
            sql = sql + " update CourseSchoolReport  set Credit=(select MAX(Credit) from CourseSchoolReport where SemesterID=@SemesterID " + courseFilter + " and CheckType=2) where SemesterID=@SemesterID " + courseFilter;
            sql += " and  CheckType=2 and (TotalScore in('优','良','中','及格','免试')";
            sql += " or FirstRepetitionScore in('优','良','中','及格','免试')";
            sql += " or RepetitionScore in('优','良','中','及格','免试'))";
            // The CheckType 2 zeroing is split into three updates by which retake columns are
            // NULL. NOT IN against a NULL value is never true, so a single update could not reach
            // rows whose retakes are NULL.
            sql = sql + " update CourseSchoolReport  set Credit=0 where SemesterID=@SemesterID " + courseFilter;
            sql += " and  CheckType=2 and TotalScore not in('优','良','中','及格','免试')";
            sql += "  and FirstRepetitionScore is null and RepetitionScore is null  ";
            sql = sql + " update CourseSchoolReport  set Credit=0 where SemesterID=@SemesterID " + courseFilter;
            sql += " and  CheckType=2 and TotalScore not in('优','良','中','及格','免试')";
            sql += " and FirstRepetitionScore not in('优','良','中','及格','免试') ";
            sql += " and RepetitionScore is null  ";
            sql = sql + " update CourseSchoolReport  set Credit=0 where SemesterID=@SemesterID " + courseFilter;
            sql += " and  CheckType=2 and TotalScore not in('优','良','中','及格','免试')";
            sql += " and FirstRepetitionScore not in('优','良','中','及格','免试')";
            sql += " and RepetitionScore not in('优','良','中','及格','免试')";
            // Only CourseID and SemesterID are bound, and every statement in the batch filters on
            // both.
            DbParameter[] commandParameters = new DbParameter[2]
            {
            instance.MakeInParam("CourseID", courseID),
            instance.MakeInParam("SemesterID", semesterID)
            };
            if (instance.ExecuteNonQuery(sql, commandParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores score as the row's addScore. AutoUpdateCredit, ModifyScore, getGPA,
        /// ExportScoreExcel and the pass-rate query add it to numeric scores. Credit is not
        /// recomputed here.
        /// </summary>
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
        /// Maps ScoreType values 1, 2 and 3 to the labels that GetSQLUserQueryWhere compares
        /// ScoreTypeStatus against.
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
        /// A linear scale: 50 maps to 0 points and each further 10 marks adds 1, so 85 gives 3.5
        /// and 60 gives 1.0. Scores below 50 give negative points, and values above 100 are not
        /// capped.
        /// </summary>
        public static double ConvertGP(double score)
        {
            return (score - 50.0) / 10.0;
        }

        /// <summary>
        /// Maps a grade text to points: '优' 4.5, '良' 3.5, '中' 2.5 and '及格' 1.5. '不及格' and any other
        /// text, including '' and '免试', give 0. '优' at 4.5 lines up with a score of 95 on the
        /// numeric scale.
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
        /// Returns the largest of three score texts as a number. Any text that does not convert,
        /// such as '免试' or '', counts as 0, and null converts to 0 as well. The result is therefore
        /// never below 0.
        /// </summary>
        public static double getMaxScore(string score, string score2, string score3)
        {
            double scoreValue = 0.0;
            double scoreValue2 = 0.0;
            double scoreValue3 = 0.0;
            try
            {
                // Each conversion has its own try, so one bad text does not discard the other two.
                scoreValue = Convert.ToDouble(score);
            }
            catch (Exception)
            {
            }
            try
            {
                scoreValue2 = Convert.ToDouble(score2);
            }
            catch (Exception)
            {
            }
            try
            {
                scoreValue3 = Convert.ToDouble(score3);
            }
            catch (Exception)
            {
            }
            // Three compare-and-swap steps sort the values ascending, which leaves the maximum in
            // scoreValue3. For example, (70, 55, 80) ends with scoreValue3 = 80.
            if (scoreValue > scoreValue2)
            {
                double swap = scoreValue;
                scoreValue = scoreValue2;
                scoreValue2 = swap;
            }
            if (scoreValue > scoreValue3)
            {
                double swap = scoreValue3;
                scoreValue3 = scoreValue;
                scoreValue = swap;
            }
            if (scoreValue2 > scoreValue3)
            {
                double swap = scoreValue2;
                scoreValue2 = scoreValue3;
                scoreValue3 = swap;
            }
            return scoreValue3;
        }

        /// <summary>
        /// Picks the best of three grade texts. Each text is mapped through ConvertGP(string), the
        /// points are sorted with the same three swaps as getMaxScore, and the maximum is mapped
        /// back to its grade. Unknown or empty texts map to 0 and so read as '不及格'. For example,
        /// ('中', '', '良') yields '良'.
        /// </summary>
        public static string getMaxScore2(string score, string score2, string score3)
        {
            double points = 0.0;
            double points2 = 0.0;
            double points3 = 0.0;
            try
            {
                points = ConvertGP(score);
            }
            catch (Exception)
            {
            }
            try
            {
                points2 = ConvertGP(score2);
            }
            catch (Exception)
            {
            }
            try
            {
                points3 = ConvertGP(score3);
            }
            catch (Exception)
            {
            }
            if (points > points2)
            {
                double swap = points;
                points = points2;
                points2 = swap;
            }
            if (points > points3)
            {
                double swap = points3;
                points3 = points;
                points = swap;
            }
            if (points2 > points3)
            {
                double swap = points2;
                points2 = points3;
                points3 = swap;
            }
            string level = string.Empty;
            // Exact equality holds because each value is one of ConvertGP's fixed constants. One
            // of these branches always matches, so the result is never empty.
            if (points3 == 4.5)
            {
                level = "优";
            }
            else if (points3 == 3.5)
            {
                level = "良";
            }
            else if (points3 == 2.5)
            {
                level = "中";
            }
            else if (points3 == 1.5)
            {
                level = "及格";
            }
            else if (points3 == 0.0)
            {
                level = "不及格";
            }
            return level;
        }

        /// <summary>
        /// Computes a credit-weighted grade point average over all of the user's score rows except
        /// the four listed course codes. CheckType 1 rows use the best numeric score plus addScore
        /// through ConvertGP(double), and CheckType 2 rows use the best grade through
        /// ConvertGP(string). For example, credit 2 at 80 (3.0 points) and credit 3 at '良' (3.5
        /// points) give (6 + 10.5) / 5 = 3.3.
        /// </summary>
        public static double getGPA(int userID)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select TotalScore,FirstRepetitionScore,RepetitionScore,Credit,CheckType,addScore from CourseSchoolReport csr where UserID=@UserID ";
            sql += " and csr.CourseID not in(select CourseID from COURSE where CourseCode='AGL13001' or CourseCode='AGL13002' or CourseCode='AGL13003' or CourseCode='AGL13004') ";
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("UserID", userID));
            double weightedPointsSum = 0.0;
            double creditSum = 0.0;
            foreach (DataRow row in dataTable.Rows)
            {
                // These conversions sit outside any try, so a row with an empty or non-numeric
                // CheckType or Credit stops the whole calculation with an exception.
                int checkType = Convert.ToInt32(row["CheckType"].ToString());
                double credit = Convert.ToDouble(row["Credit"].ToString());
                double addScore = 0.0;
                // A NULL addScore stays 0 rather than reaching the conversion.
                if (!DBNull.Value.Equals(row["addScore"]))
                {
                    addScore = Convert.ToDouble(row["addScore"].ToString());
                }
                double weightedPoints = 0.0;
                if (checkType == 1)
                {
                    double score = 0.0;
                    // '免试' counts as exactly 60 with no addScore, which ConvertGP turns into 1.0
                    // point.
                    if (row["TotalScore"].ToString().Trim() == "免试")
                    {
                        score = 60.0;
                    }
                    else
                    {
                        // addScore is added once, to the best of the three columns. If anything in
                        // this block throws, score keeps the value it had reached.
                        try
                        {
                            score = getMaxScore(row["TotalScore"].ToString(), row["FirstRepetitionScore"].ToString(), row["RepetitionScore"].ToString());
                            score += addScore;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // A CheckType other than 1 or 2 leaves weightedPoints at 0, yet its credit still
                    // enters the denominator.
                    weightedPoints = credit * ConvertGP(score);
                }
                else if (checkType == 2)
                {
                    string level = string.Empty;
                    if (row["TotalScore"].ToString().Trim() == "免试")
                    {
                        // For CheckType 2, '免试' counts as '及格', worth 1.5 points, not the 1.0 it
                        // gets under CheckType 1.
                        level = "及格";
                    }
                    else
                    {
                        level = getMaxScore2(row["TotalScore"].ToString(), row["FirstRepetitionScore"].ToString(), row["RepetitionScore"].ToString());
                    }
                    weightedPoints = credit * ConvertGP(level);
                }
                // Every row's credit enters the denominator, including rows that earn 0 points. A
                // zero-credit row changes neither sum.
                creditSum += credit;
                weightedPointsSum += weightedPoints;
            }
            return weightedPointsSum / creditSum;
        }

        /// <summary>
        /// Deletes every score row of one semester. This statement touches only CourseSchoolReport.
        /// </summary>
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

        /// <summary>
        /// Deletes every score row of one course in one semester.
        /// </summary>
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

        /// <summary>
        /// Deletes one student's score row for a course and semester.
        /// </summary>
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

        /// <summary>
        /// Without a publish row, ExportScoreExcel shows the course as '未发布', and the row drops out
        /// of getStuAvgScore and of UserScoreQuery with SecondAdmin, because all of them require a
        /// publish setting.
        /// </summary>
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

        /// <summary>
        /// Deletes every upload record of one course and semester.
        /// </summary>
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

        /// <summary>
        /// Empties CourseUnit. Returns true only when the table held rows.
        /// </summary>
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
        /// Blanks FirstRepetitionScore and resets ScoreType to 1 on every row of the course and
        /// semester, including rows at ScoreType 3. Credit, CreditUpdate and RepetitionScore stay
        /// as they are. DelRetakeSemesterScore also recomputes credit.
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
        /// Searches score rows joined to user, course, semester and application data, using the
        /// filters from GetSQLUserQueryWhere plus a few extra keys. Paging skips the first start
        /// row IDs in the same order and then takes TOP limit. totalCount comes from a separate
        /// count query with the same joins and filters. Rows run from the newest SemesterID down,
        /// then by course and user.
        /// </summary>
        public static DataTable UserScoreQuery(string groupID, Dictionary<string, string> dicParam, int checkType, bool onlyStudent, bool SecondAdmin, int start, int limit, out int totalCount)
        {
            string whereClause = string.Empty;
            string sqlMain = string.Empty;
            // sqlMain carries the userDetails joins that the where text refers to, so it is
            // spliced into the main, paging and count queries alongside it.
            whereClause = GetSQLUserQueryWhere(dicParam, out sqlMain);
            // AdminGroupIDs limits results to members of those groups, except when onlyStudent is
            // set.
            if (dicParam.ContainsKey("AdminGroupIDs") && !onlyStudent && !string.IsNullOrEmpty(dicParam["AdminGroupIDs"]))
            {
                whereClause = whereClause + " and u.userid in (select userid from groupuser where groupid in(" + SanitizeIdList(dicParam["AdminGroupIDs"]) + ")) ";
            }
            if (dicParam.ContainsKey("SearchUser"))
            {
                // SearchUser matches name, Chinese name or user code anywhere in the field.
                // EscapeSqlLiteral doubles each single quote, so the value stays inside its quoted
                // literal.
                string searchUser = EscapeSqlLiteral(dicParam["SearchUser"]);
                whereClause = whereClause + " and (u.Name like '%" + searchUser + "%' or u.ChineseName like '%" + searchUser + "%' or u.UserCode like '%" + searchUser + "%' ) ";
            }
            // A groupID that is empty or 'root' means no group filter.
            if (!string.IsNullOrEmpty(groupID) && !"root".Equals(groupID))
            {
                whereClause = whereClause + " and u.userid in (select userid from groupuser where groupid in(" + SanitizeIdList(groupID) + ")) ";
            }
            if (onlyStudent)
            {
                // onlyStudent keeps users who hold right 71 either through a direct role or
                // through a role of one of their groups.
                whereClause += " and \n( exists ( select userid from userrole ur inner join rolesrights rr1 on ur.roleid=rr1.roleid where rr1.rightid=71 and ur.userid=u.userid)\n or \n exists (select userid from groupuser gu inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid where rr2.rightid=71 and gu.userid=u.userid)\n)\n";
            }
            string semesterFilter = " ";
            foreach (KeyValuePair<string, string> item in dicParam)
            {
                if (item.Key == "semesterName")
                {
                    semesterFilter = " and s.SemesterID = " + Convert.ToDouble(item.Value);
                }
            }
            string sql = "Select  ";
            // A limit of 0 or less omits TOP and returns every matching row.
            if (limit > 0)
            {
                sql = sql + " Top " + limit;
            }
            sql += " csr.SemesterID,c.CourseID,s.Name as semesterName,s.dueDate, c.NAME as courseName,c.EnglishName, c.CourseCode,csr.TotalScore as Score,csr.addScore,csr.FirstRepetitionScore,csr.RepetitionScore,csr.CheckType,csr.ScoreType ,csr.Credit,csr.scoreStatus,u.UserID,u.UserCode,u.Name,u.ChineseName,sar.UserID as applyStatus,sar.Status,sar.ApplyDateTime,sar.AuditDateTime from UserInfo u ";
            string joinSql = " inner join CourseSchoolReport csr on u.USERID=csr.UserID ";
            joinSql += " inner join COURSE c on c.COURSEID=csr.CourseID ";
            joinSql = joinSql + " inner join Semester s on s.SemesterID=csr.SemesterID " + semesterFilter;
            if (SecondAdmin)
            {
                // SecondAdmin keeps only course-semesters published with publishType 1.
                joinSql += " inner join ScorePublishSet sps on sps.SemesterID=csr.SemesterID and sps.CourseID = csr.CourseID and sps.publishType=1 ";
            }
            joinSql += " left join StudentApplyRecord sar on sar.SemesterID =csr.SemesterID and sar.CourseID=csr.CourseID and sar.UserID=csr.UserID ";
            sql += joinSql;
            sql = sql + sqlMain + " where 1=1 ";
            sql += whereClause;
            if (start > 0)
            {
                // The paging subquery repeats the joins, sqlMain and filters so that its TOP start
                // set follows the outer query's order. For example, start 50 and limit 25 return
                // rows 51 to 75.
                sql = sql + " and csr.ID not in( select top " + start.ToString() + " csr.ID from UserInfo u " + joinSql + sqlMain + " where 1=1 " + whereClause + " order by csr.SemesterID desc,csr.CourseID desc,u.USERID  )";
            }
            sql += " order by csr.SemesterID desc,csr.CourseID desc,u.USERID  ";
            string countSql = "Select count(1) number from UserInfo u " + joinSql + sqlMain + " where 1=1 ";
            countSql += whereClause;
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            totalCount = Convert.ToInt32(instance.ExecuteScalar(countSql));
            return dataTable;
        }

        /// <summary>
        /// Lists users with more than repeatNoPassCourses rows in view_nopass2_ScoreInfo within one
        /// semester (default 3, so at least 4), leaving out users listed in view_passcourse_stuInfo
        /// for that semester. The optional group filter narrows the result further. Those views
        /// decide what counts as a failed course.
        /// </summary>
        public static DataTable getBelowMarkStudent(string groupID, Dictionary<string, string> dicParam, int semesterID)
        {
            string whereClause = string.Empty;
            string extraJoin = string.Empty;
            if (!string.IsNullOrEmpty(groupID) && !"root".Equals(groupID))
            {
                whereClause = whereClause + " and u.userid in (select userid from groupuser where groupid in(" + SanitizeIdList(groupID) + ")) ";
            }
            int repeatNoPassCourses = 3;
            foreach (KeyValuePair<string, string> item in dicParam)
            {
                // Only the repeatNoPassCourses key is read, and the semester keys are skipped, so
                // the semester comes from semesterID. A non-integer value throws.
                if (!(item.Key == "semesterName") && !(item.Key == "semesterName2") && item.Key == "repeatNoPassCourses")
                {
                    repeatNoPassCourses = Convert.ToInt32(item.Value);
                }
            }
            // A semesterID of 0 or less lists every semester, with each user and semester pair as
            // its own row.
            if (semesterID > 0)
            {
                whereClause = whereClause + " and SemesterID=" + semesterID;
            }
            string sql = "select vnp2.*,u.NAME,u.CHINESENAME from ( select SemesterID,USERID,count(1) courseCount from view_nopass2_ScoreInfo group by SemesterID ,USERID having COUNT(1)>" + repeatNoPassCourses + ") vnp2 ";
            sql = sql + " inner join USERINFO u on vnp2.UserID=u.USERID " + extraJoin + " ";
            sql = sql + " where vnp2.USERID not in(select userID from view_passcourse_stuInfo where SemesterID=vnp2.SemesterID) " + whereClause;
            sql += " order by SemesterID ";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            return dataTable;
        }

        /// <summary>
        /// For the pair semesterID and semesterID2 taken together, returns users with more than 7
        /// rows in view_nopass1_ScoreInfo. UNION ALL then adds users with more than
        /// repeatNoPassCourses rows (default 4) in view_nopass2_ScoreInfo. A user who meets both
        /// conditions appears twice, once in each block.
        /// </summary>
        public static DataTable getBelowMarkStudent(string groupID, Dictionary<string, string> dicParam, bool onlyStudent, int semesterID, int semesterID2)
        {
            string whereClause = string.Empty;
            string extraJoin = string.Empty;
            int repeatNoPassCourses = 4;
            if (!string.IsNullOrEmpty(groupID) && !"root".Equals(groupID))
            {
                whereClause = whereClause + " and u.userid in (select userid from groupuser where groupid in(" + SanitizeIdList(groupID) + ")) ";
            }
            foreach (KeyValuePair<string, string> item in dicParam)
            {
                if (item.Key == "repeatNoPassCourses")
                {
                    repeatNoPassCourses = Convert.ToInt32(item.Value);
                }
            }
            string markedFailSql = "Select csr.UserID from view_nopass_ScoreInfo csr  ";
            markedFailSql += " inner join userInfo u on u.USERID=csr.UserID  inner join COURSE c on c.COURSEID=csr.CourseID";
            markedFailSql = markedFailSql + " inner join Semester s on s.SemesterID=csr.SemesterID and s.SemesterID in (" + semesterID + "," + semesterID2 + ")";
            markedFailSql = markedFailSql + " where ScoreType=1 and CheckType=1 and ISNUMERIC(TotalScore)=1 and csr.SemesterID in(" + semesterID + "," + semesterID2 + ")  and (CAST(TotalScore as float)+ISNULL(addScore,0))<60  ";
            markedFailSql += " group by csr.USERID having COUNT(1)>7";
            string gradedFailSql = " Select csr.UserID from view_nopass_ScoreInfo csr  ";
            gradedFailSql += " inner join userInfo u on u.USERID=csr.UserID  inner join COURSE c on c.COURSEID=csr.CourseID";
            gradedFailSql = gradedFailSql + " inner join Semester s on s.SemesterID=csr.SemesterID and s.SemesterID  in(" + semesterID + "," + semesterID2 + ")";
            gradedFailSql = gradedFailSql + " where ScoreType=1 and CheckType=2 and TotalScore ='不及格' and csr.SemesterID  in(" + semesterID + "," + semesterID2 + ")";
            gradedFailSql += " group by csr.USERID having COUNT(1)>7 ";
            // Counts run over both semesters together: 4 failures in each semester make 8, which
            // passes the '>7' test.
            string sql = "select vnp1.*,u.NAME,u.CHINESENAME from (select USERID,count(1) courseCount from view_nopass1_ScoreInfo where SemesterID in(" + semesterID + "," + semesterID2 + ") group by USERID having COUNT(1)>7) vnp1";
            sql = sql + " inner join USERINFO u on vnp1.UserID=u.USERID " + extraJoin;
            sql = sql + " where 1=1 " + whereClause;
            sql = sql + " union all select vnp2.*,u.NAME,u.CHINESENAME from (select USERID,count(1) courseCount from view_nopass2_ScoreInfo  where SemesterID in(" + semesterID + "," + semesterID2 + ") group by USERID having COUNT(1)>" + repeatNoPassCourses + ") vnp2";
            sql = sql + " inner join USERINFO u on vnp2.UserID=u.USERID " + extraJoin;
            sql = sql + " where 1=1 " + whereClause;
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            return dataTable;
        }

        /// <summary>
        /// Turns search keys into SQL conditions, each starting with ' and ', for queries that
        /// alias users as u, score rows as csr and applications as sar. Keys it does not know are
        /// skipped. Through sqlMain it also returns one inner join to userDetails per custom field,
        /// aliased ud plus the field ID. State carries between keys in the dictionary's enumeration
        /// order, so ScoreTypeStatus must come before beginScore, endScore or InvestigateScore for
        /// them to use its column.
        /// </summary>
        public static string GetSQLUserQueryWhere(Dictionary<string, string> searchParams, out string sqlMain)
        {
            string whereClause = string.Empty;
            sqlMain = string.Empty;
            string scoreColumn = "";
            // beginfield_ and endfield_ consult this list, so a range on one field joins
            // userDetails for that field only once.
            List<int> joinedFieldIDs = new List<int>();
            int fieldID = 0;
            foreach (KeyValuePair<string, string> searchParam in searchParams)
            {
                if (searchParam.Key == "userName")
                {
                    whereClause = whereClause + " and u.name like '%" + EscapeSqlLiteral(searchParam.Value) + "%' ";
                }
                else if (searchParam.Key == "trueName")
                {
                    whereClause = whereClause + " and u.chinesename like '%" + EscapeSqlLiteral(searchParam.Value) + "%' ";
                }
                else if (searchParam.Key == "userCode")
                {
                    whereClause = whereClause + " and u.usercode like '%" + EscapeSqlLiteral(searchParam.Value) + "%' ";
                }
                else if (searchParam.Key == "userGroupID")
                {
                    // 'root' means no group restriction. Any other value is reduced by
                    // SanitizeIdList to digits, commas and spaces.
                    if (!"root".Equals(searchParam.Value))
                    {
                        whereClause = whereClause + " and u.userid in (select userid from groupuser where groupid in(" + SanitizeIdList(searchParam.Value) + ")) ";
                    }
                }
                else if (searchParam.Key == "isConvention")
                {
                    // isConvention finds scores that are neither numeric nor one of the five grade
                    // texts. With ScoreTypeStatus present, only that column is checked. Otherwise
                    // any of the three columns may match, with empty retake columns excluded.
                    if (searchParams.ContainsKey("ScoreTypeStatus"))
                    {
                        if (searchParams["ScoreTypeStatus"] == "初考成绩")
                        {
                            whereClause += " and  ISNUMERIC(csr.TotalScore)=0 and csr.TotalScore not in('优','良','中','及格','不及格')";
                        }
                        else if (searchParams["ScoreTypeStatus"] == "重考成绩")
                        {
                            whereClause += " and  ISNUMERIC(csr.FirstRepetitionScore)=0 and csr.FirstRepetitionScore<>'' and csr.FirstRepetitionScore IS NOT NULL  and csr.FirstRepetitionScore not in('优','良','中','及格','不及格')";
                        }
                        else if (searchParams["ScoreTypeStatus"] == "重修成绩")
                        {
                            whereClause += " and  ISNUMERIC(csr.RepetitionScore)=0 and csr.FirstRepetitionScore<>'' and csr.FirstRepetitionScore IS NOT NULL  and csr.RepetitionScore not in('优','良','中','及格','不及格')";
                        }
                    }
                    else
                    {
                        whereClause += " and  (ISNUMERIC(csr.TotalScore)=0 and csr.TotalScore not in('优','良','中','及格','不及格')";
                        whereClause += " or  ISNUMERIC(csr.FirstRepetitionScore)=0 and csr.FirstRepetitionScore<>'' and csr.FirstRepetitionScore IS NOT NULL  and csr.FirstRepetitionScore not in('优','良','中','及格','不及格')";
                        whereClause += " or  ISNUMERIC(csr.RepetitionScore)=0 and csr.RepetitionScore<>'' and csr.RepetitionScore IS NOT NULL  and csr.RepetitionScore not in('优','良','中','及格','不及格')) ";
                    }
                }
                else if (searchParam.Key == "isAuditScore")
                {
                    // scoreStatus 1 is set by ModifyExamScore when the student had applied for a
                    // check of the score.
                    whereClause += " and  csr.scoreStatus=1 ";
                }
                else if (searchParam.Key == "ScoreTypeStatus")
                {
                    // scoreColumn holds the score column chosen by ScoreTypeStatus, and later score
                    // filters use it.
                    if (searchParam.Value == "初考成绩")
                    {
                        scoreColumn = "TotalScore";
                    }
                    else if (searchParam.Value == "重考成绩")
                    {
                        scoreColumn = "FirstRepetitionScore";
                        // Choosing a retake column also requires it to be filled, so rows without
                        // that retake drop out.
                        whereClause += " and csr.FirstRepetitionScore<>'' and csr.FirstRepetitionScore IS NOT NULL ";
                    }
                    else if (searchParam.Value == "重修成绩")
                    {
                        scoreColumn = "RepetitionScore";
                        whereClause += " and csr.RepetitionScore<>'' and csr.RepetitionScore IS NOT NULL ";
                    }
                }
                else if (searchParam.Key == "beginScore")
                {
                    try
                    {
                        Convert.ToDouble(searchParam.Value);
                        whereClause += " and  CheckType=1 ";
                        if (!string.IsNullOrEmpty(scoreColumn))
                        {
                            // With a column chosen, the bound applies to that column alone, and
                            // continue skips the three-column form.
                            whereClause = whereClause + " and  ISNUMERIC(csr." + scoreColumn + ")=1 and (CAST(ISNULL(csr." + scoreColumn + ",0) as float)) >=" + Convert.ToDouble(searchParam.Value) + " ";
                            continue;
                        }
                        // Without a chosen column, a row passes if any of its three numeric scores
                        // meets the bound. beginScore and endScore produce separate OR groups, so
                        // with 60 and 70, TotalScore 80 with FirstRepetitionScore 65 passes both.
                        whereClause = whereClause + " and  (ISNUMERIC(csr.TotalScore)=1 and (CAST(ISNULL(csr.TotalScore,0) as float)) >=" + Convert.ToDouble(searchParam.Value) + " ";
                        whereClause = whereClause + " or ISNUMERIC(csr.FirstRepetitionScore)=1 and (CAST(ISNULL(csr.FirstRepetitionScore,0) as float)) >=" + Convert.ToDouble(searchParam.Value) + " ";
                        whereClause = whereClause + " or ISNUMERIC(csr.RepetitionScore)=1 and (CAST(ISNULL(csr.RepetitionScore,0) as float)) >=" + Convert.ToDouble(searchParam.Value) + " ) ";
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
                        whereClause += " and  CheckType=1 ";
                        if (!string.IsNullOrEmpty(scoreColumn))
                        {
                            whereClause = whereClause + " and  ISNUMERIC(csr." + scoreColumn + ")=1 and (CAST(ISNULL(csr." + scoreColumn + ",0) as float)) <" + Convert.ToDouble(searchParam.Value) + " ";
                            continue;
                        }
                        whereClause = whereClause + " and  (ISNUMERIC(csr.TotalScore)=1 and (CAST(ISNULL(csr.TotalScore,0) as float)) <" + Convert.ToDouble(searchParam.Value) + " ";
                        whereClause = whereClause + " or ISNUMERIC(csr.FirstRepetitionScore)=1 and (CAST(ISNULL(csr.FirstRepetitionScore,0) as float)) <" + Convert.ToDouble(searchParam.Value) + " ";
                        whereClause = whereClause + " or ISNUMERIC(csr.RepetitionScore)=1 and (CAST(ISNULL(csr.RepetitionScore,0) as float)) <" + Convert.ToDouble(searchParam.Value) + " ) ";
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (searchParam.Key == "InvestigateScore")
                {
                    // '其他' selects CheckType 2 rows whose grade is outside the five grade texts,
                    // in the chosen column or in TotalScore. Any other value must match exactly,
                    // and it sets scoreColumn to TotalScore if none was chosen, which later score
                    // keys then reuse.
                    if (searchParam.Value == "其他")
                    {
                        whereClause = whereClause + " and  CheckType=2  and csr." + (string.IsNullOrEmpty(scoreColumn) ? "TotalScore" : scoreColumn) + " not in('优','良','中','及格','不及格') ";
                        continue;
                    }
                    if (string.IsNullOrEmpty(scoreColumn))
                    {
                        scoreColumn = "TotalScore";
                    }
                    whereClause = whereClause + " and  CheckType=2  and csr." + scoreColumn + "='" + EscapeSqlLiteral(searchParam.Value) + "' ";
                }
                else if (searchParam.Key == "ReviewApplyStatus")
                {
                    // These conditions read sar, so the outer query must left join
                    // StudentApplyRecord under that alias. '已申请' means a record exists with Status
                    // 0 or NULL, '已复查' means Status 1, and any other value means no record exists.
                    if (searchParam.Value == "已申请")
                    {
                        whereClause += " and ISNULL(sar.CourseID,'')<>'' and ISNULL(sar.Status,0)=0";
                    }
                    else if (searchParam.Value == "已复查")
                    {
                        whereClause += " and ISNULL(sar.Status,0)=1";
                    }
                    else
                    {
                        whereClause += " and   ISNULL(sar.CourseID,'')=''";
                    }
                }
                else if (searchParam.Key == "semesterName")
                {
                    whereClause = whereClause + " and csr.SemesterID = " + Convert.ToDouble(searchParam.Value) + "";
                }
                else if (searchParam.Key == "subIDOfCourse")
                {
                    // subIDOfCourse keeps courses whose key subject is that subject or that link
                    // to it through COURSESSUBJECTS. A value of 0 or less adds no filter, and a
                    // non-integer throws.
                    int subjectID = Convert.ToInt32(searchParam.Value);
                    if (subjectID > 0)
                    {
                        whereClause = whereClause + " and csr.courseID in(select COURSEID from COURSE where KEYSUBJECTID = " + subjectID + " union ";
                        whereClause = whereClause + " select COURSEID from COURSE where COURSEID in (select COURSEID from COURSESSUBJECTS where SUBJECTID=" + subjectID + ")) ";
                    }
                }
                else if (searchParam.Key.Length >= "field_".Length && searchParam.Key.Substring(0, "field_".Length).Equals("field_"))
                {
                    // field_N joins userDetails for field N and requires an exact value. For
                    // example, field_12 = 'A' joins alias ud12 and adds ud12.value='A'. N must
                    // parse as an int, or the method throws.
                    fieldID = Convert.ToInt32(searchParam.Key.Substring("field_".Length));
                    joinedFieldIDs.Add(fieldID);
                    sqlMain = sqlMain + " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    whereClause = whereClause + " and ud" + fieldID + ".value='" + EscapeSqlLiteral(searchParam.Value) + "' ";
                }
                else if (searchParam.Key.Length >= "beginfield_".Length && searchParam.Key.Substring(0, "beginfield_".Length).Equals("beginfield_"))
                {
                    fieldID = Convert.ToInt32(searchParam.Key.Substring("beginfield_".Length));
                    if (!joinedFieldIDs.Contains(fieldID))
                    {
                        joinedFieldIDs.Add(fieldID);
                        sqlMain = sqlMain + " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    // beginfield_N and endfield_N bound the value inclusively with >= and <=,
                    // reusing the join when the field is already joined.
                    whereClause = whereClause + " and ud" + fieldID + ".value>='" + EscapeSqlLiteral(searchParam.Value) + "' ";
                }
                else
                {
                    // A key without any recognised prefix ends up here and is skipped.
                    if (searchParam.Key.Length < "endfield_".Length || !searchParam.Key.Substring(0, "endfield_".Length).Equals("endfield_"))
                    {
                        continue;
                    }
                    fieldID = Convert.ToInt32(searchParam.Key.Substring("endfield_".Length));
                    if (!joinedFieldIDs.Contains(fieldID))
                    {
                        joinedFieldIDs.Add(fieldID);
                        sqlMain = sqlMain + " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    whereClause = whereClause + " and ud" + fieldID + ".value<='" + EscapeSqlLiteral(searchParam.Value) + "' ";
                }
            }
            return whereClause;
        }

        /// <summary>
        /// Returns all semesters ordered by StartDate, with Name breaking ties.
        /// </summary>
        public static DataTable getSemesterSort()
        {
            string selectText = "select SemesterID,Name,SemesterEnglishName,StartDate,EndDate,DueDate from Semester order by StartDate ,Name";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, selectText);
            return dataTable;
        }

        /// <summary>
        /// Year 0 selects users whose FieldID 7 value is '否' instead of matching a year.
        /// </summary>
        public static DataTable GetScoreArchivedData()
        {
            return GetScoreArchivedData(0);
        }

        /// <summary>
        /// Lists users whose FieldID 6 value is '是', with their FieldID 5, 8 and 9 values as
        /// EnglishName, buildDate and graduateDate. A GroupIDs column then lists each user's group
        /// IDs, separated by commas. A positive year keeps users whose FieldID 9 value contains the
        /// year's digits. Otherwise only users whose FieldID 7 value is '否' are kept.
        /// </summary>
        public static DataTable GetScoreArchivedData(int year)
        {
            string sql = "select u.userID,u.NAME,u.CHINESENAME,ud0.Value as EnglishName,ud3.Value as buildDate,ud4.Value as graduateDate from USERINFO u ";
            sql += " left join USERDETAILS ud0 on u.USERID=ud0.USERID and ud0.FieldID=5";
            sql += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            sql += " left join USERDETAILS ud3 on u.USERID=ud3.USERID and ud3.FieldID=8 ";
            sql += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                // year is an int and is embedded as digits. CHARINDEX matches it anywhere in the
                // text, so 2019 matches both '2019-07' and '7/2019'.
                sql = sql + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            else
            {
                sql += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            // The temp table, the bulk copy and the group query run in one transaction on the
            // helper's connection, because a # table exists only on the connection that created
            // it. Later queries filter on it with a subquery.
            IDbTransaction transaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection connection = instance.GetDbConnection();
            DataTable userIDTable = new DataTable();
            userIDTable.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                userIDTable.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            // SqlBulkCopy is given the open transaction, because a bulk copy on a connection with
            // a pending local transaction fails without it.
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connection as SqlConnection, SqlBulkCopyOptions.Default, transaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            // Rows are sent in batches of 100 within the one transaction.
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(userIDTable);
            dataTable.Columns.Add("GroupIDs");
            dataTable.Columns.Add("GroupNames");
            sql = "select GroupID,UserID from GroupUser where UserID in (select userID from #ArchivedUserIDs)";
            DataTable groupUserTable = new DataTable();
            instance.Fill(groupUserTable, sql);
            foreach (DataRow userRow in dataTable.Rows)
            {
                string groupIDs = string.Empty;
                // DataTable.Select filters the in-memory group rows by user. For example, a user
                // in groups 3 and 7 gets '3,7'.
                foreach (DataRow groupUserRow in groupUserTable.Select("UserID=" + userRow["UserID"].ToString()))
                {
                    groupIDs = groupIDs + groupUserRow["GroupID"].ToString() + ",";
                }
                if (groupIDs.EndsWith(","))
                {
                    groupIDs = groupIDs.TrimEnd(',');
                }
                userRow["GroupIDs"] = groupIDs;
            }
            // Dropping the table before commit lets a later call on the same connection create it
            // again.
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return dataTable;
        }

        /// <summary>
        /// Sets the FieldID 7 value to '是' for every user whose FieldID 6 value is '是' and FieldID
        /// 7 value is '否', using the same temp-table pattern. Returns true when any detail row
        /// changed. Afterwards those users drop out of the year-0 archive lists, which require '否'.
        /// </summary>
        public static bool UpdateArchivedStatus()
        {
            string sql = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            sql += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            sql += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            IDbTransaction transaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection connection = instance.GetDbConnection();
            DataTable userIDTable = new DataTable();
            userIDTable.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                userIDTable.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connection as SqlConnection, SqlBulkCopyOptions.Default, transaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(userIDTable);
            // FieldID=7 confines the update to that one detail, so the users' other USERDETAILS
            // rows are left as they are.
            sql = " update USERDETAILS set Value='是' where UserID in (select userID from #ArchivedUserIDs) and FieldID=7 ";
            int updatedCount = instance.ExecuteNonQuery(sql);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            if (updatedCount > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the same columns as getCourseSchoolReportByUserID for every user whose FieldID 6
        /// value is '是' and FieldID 7 value is '否', in one result. Rows of different users are
        /// mixed under the EndDate and course code ordering, so UserID is what separates them.
        /// </summary>
        public static DataTable GetALLArchiveScore()
        {
            string sql = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            sql += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            sql += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            IDbTransaction transaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection connection = instance.GetDbConnection();
            DataTable userIDTable = new DataTable();
            userIDTable.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                userIDTable.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connection as SqlConnection, SqlBulkCopyOptions.Default, transaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(userIDTable);
            sql = "select csr.*,s.*,c.CourseCode,c.NAME as courseName ,c.EnglishName,sar.UserID as applyStatus,sar.Status from CourseSchoolReport csr inner join Semester s on s.SemesterID=csr.SemesterID ";
            sql += " inner join COURSE c on c.COURSEID=csr.CourseID left join StudentApplyRecord sar on sar.SemesterID =csr.SemesterID and sar.CourseID=csr.CourseID  and sar.UserID=csr.UserID ";
            sql += " where csr.UserID in (select userID from #ArchivedUserIDs) order by EndDate,c.CourseCode";
            DataTable scoreTable = new DataTable();
            instance.Fill(scoreTable, sql);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return scoreTable;
        }

        /// <summary>
        /// Like GetALLArchiveScore, but picks users by the year in their FieldID 9 value. With year
        /// 0 or less there is no year or FieldID 7 filter, so every user whose FieldID 6 value is
        /// '是' is included.
        /// </summary>
        public static DataTable GetArchiveScoreByYear(int year)
        {
            string sql = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            sql += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            sql += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                // year is embedded as digits and matched anywhere in the FieldID 9 text. Because
                // ud4 is left joined, users without that detail drop out only when a year is
                // given.
                sql = sql + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            IDbTransaction transaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection connection = instance.GetDbConnection();
            DataTable userIDTable = new DataTable();
            userIDTable.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                userIDTable.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            // The copy joins the transaction begun above, on the same connection where
            // #ArchivedUserIDs was created.
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connection as SqlConnection, SqlBulkCopyOptions.Default, transaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(userIDTable);
            sql = "select csr.*,s.*,c.CourseCode,c.NAME as courseName ,c.EnglishName,sar.UserID as applyStatus,sar.Status from CourseSchoolReport csr inner join Semester s on s.SemesterID=csr.SemesterID ";
            sql += " inner join COURSE c on c.COURSEID=csr.CourseID left join StudentApplyRecord sar on sar.SemesterID =csr.SemesterID and sar.CourseID=csr.CourseID  and sar.UserID=csr.UserID ";
            sql += " where csr.UserID in (select userID from #ArchivedUserIDs) order by EndDate,c.CourseCode";
            DataTable scoreTable = new DataTable();
            instance.Fill(scoreTable, sql);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return scoreTable;
        }

        /// <summary>
        /// Returns one row per selected user with the float sum of Credit over rows whose course
        /// still exists, the same sum getStuTotalCredit gives for one user. Users without score
        /// rows get no row.
        /// </summary>
        public static DataTable GetStuTotalCredit(int year)
        {
            string sql = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            sql += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            sql += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                sql = sql + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            else
            {
                sql += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            IDbTransaction transaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection connection = instance.GetDbConnection();
            DataTable userIDTable = new DataTable();
            userIDTable.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                userIDTable.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connection as SqlConnection, SqlBulkCopyOptions.Default, transaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(userIDTable);
            // GROUP BY UserID turns the single-user sum of getStuTotalCredit into one total per
            // archived user.
            sql = " select UserID,SUM(CAST(Credit as float)) as totalCredit from CourseSchoolReport csr inner join COURSE c on c.COURSEID=csr.CourseID  ";
            sql += " where UserID in (select userID from #ArchivedUserIDs) group by UserID ";
            DataTable creditTable = new DataTable();
            instance.Fill(creditTable, sql);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return creditTable;
        }

        /// <summary>
        /// Returns, for every selected user, the raw score rows that getGPA reads, with UserID
        /// added. The weighting is left to the caller.
        /// </summary>
        public static DataTable GetStudentGPA(int year)
        {
            string sql = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            sql += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            sql += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                sql = sql + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            else
            {
                sql += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            IDbTransaction transaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection connection = instance.GetDbConnection();
            DataTable userIDTable = new DataTable();
            userIDTable.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                userIDTable.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connection as SqlConnection, SqlBulkCopyOptions.Default, transaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(userIDTable);
            // The four listed course codes are excluded here too, matching getGPA.
            sql = "select UserID,TotalScore,FirstRepetitionScore,RepetitionScore,Credit,CheckType,addScore from CourseSchoolReport csr where UserID in (select userID from #ArchivedUserIDs) ";
            sql += " and csr.CourseID not in(select CourseID from COURSE where CourseCode='AGL13001' or CourseCode='AGL13002' or CourseCode='AGL13003' or CourseCode='AGL13004') ";
            DataTable scoreTable = new DataTable();
            instance.Fill(scoreTable, sql);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return scoreTable;
        }

        /// <summary>
        /// Per-user form of getStuAvgScore over the selected users, with two differences: no
        /// ScorePublishSet row is required, and MAX runs on the score values as stored, not cast to
        /// float. Best scores above 100 are still dropped before averaging.
        /// </summary>
        public static DataTable GetStuAvgScore(int year)
        {
            string sql = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            sql += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            sql += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                sql = sql + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            else
            {
                sql += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            IDbTransaction transaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection connection = instance.GetDbConnection();
            DataTable userIDTable = new DataTable();
            userIDTable.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                userIDTable.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connection as SqlConnection, SqlBulkCopyOptions.Default, transaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(userIDTable);
            string excludedCourses = " and csr.CourseID not in(select CourseID from COURSE where CourseCode='AGL13001' or CourseCode='AGL13002' or CourseCode='AGL13003' or CourseCode='AGL13004') ";
            sql = "select UserID, Convert(decimal(18,2),avg(CAST(stuavgscore as float)) ) as avgscore from (";
            sql += " select UserID,stuavgscore FROM CourseSchoolReport csr inner join (";
            sql = sql + "  SELECT ID, MAX(max_score) as stuavgscore FROM (SELECT ID, TotalScore as max_score FROM CourseSchoolReport csr where UserID in (select userID from #ArchivedUserIDs) and CheckType=1 and ISNUMERIC(TotalScore)=1 " + excludedCourses;
            sql = sql + "  UNION SELECT ID, FirstRepetitionScore  FROM CourseSchoolReport csr where UserID in (select userID from #ArchivedUserIDs) and CheckType=1 and ISNUMERIC(FirstRepetitionScore)=1  " + excludedCourses;
            sql = sql + "  UNION SELECT ID, RepetitionScore  FROM CourseSchoolReport csr where UserID in (select userID from #ArchivedUserIDs) and CheckType=1 and ISNUMERIC(RepetitionScore)=1 " + excludedCourses + ") MaxData GROUP BY ID";
            // Joining back to CourseSchoolReport by ID recovers each best score's UserID, so the
            // average can be grouped per user.
            sql += "  ) as avgScoreTable on csr.ID =avgScoreTable.ID  ";
            sql += " ) as stuavg  where  stuavgscore<=100  group by UserID";
            dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            return dataTable;
        }

        /// <summary>
        /// For users whose FieldID 6 value is '是' and FieldID 7 value is '否', optionally narrowed
        /// by year in FieldID 9, replaces the FieldID 8 value with the current server date.
        /// Deleting before inserting leaves exactly one FieldID 8 row per user, including users who
        /// had none.
        /// </summary>
        public static bool UpdateBuildDate(int year)
        {
            string sql = "select u.userID,u.NAME,u.CHINESENAME from USERINFO u ";
            sql += " inner join USERDETAILS ud on u.USERID=ud.USERID and ud.FieldID=6 and ud.Value='是' ";
            sql += " inner join USERDETAILS ud2 on u.USERID=ud2.USERID and ud2.FieldID=7 and ud2.Value='否' ";
            sql += " left join USERDETAILS ud4 on u.USERID=ud4.USERID and ud4.FieldID=9 ";
            if (year > 0)
            {
                sql = sql + " where CHARINDEX('" + year + "',ud4.Value)>0";
            }
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql);
            IDbTransaction transaction = instance.BeginTransaction();
            instance.ExecuteNonQuery("create table #ArchivedUserIDs(UserID int not null)");
            IDbConnection connection = instance.GetDbConnection();
            DataTable userIDTable = new DataTable();
            userIDTable.Columns.Add("UserID", typeof(int));
            foreach (DataRow row in dataTable.Rows)
            {
                userIDTable.Rows.Add(Convert.ToInt32(row["userID"]));
            }
            SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connection as SqlConnection, SqlBulkCopyOptions.Default, transaction as SqlTransaction);
            sqlBulkCopy.DestinationTableName = "#ArchivedUserIDs";
            sqlBulkCopy.BatchSize = 100;
            SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping("UserID", "UserID");
            sqlBulkCopy.ColumnMappings.Add(mapping);
            sqlBulkCopy.WriteToServer(userIDTable);
            sql = "delete USERDETAILS  where USERID  in (select userID from #ArchivedUserIDs) and FieldID=8  ";
            instance.ExecuteNonQuery(sql);
            // varchar(11) keeps the first 11 characters of style 120, which is the date followed
            // by a space.
            sql = "INSERT INTO USERDETAILS (USERID, FieldID, Value)  SELECT USERID,8,CONVERT(varchar(11),GETDATE(),120) FROM  #ArchivedUserIDs  ";
            // One row is inserted per selected user, so the result is true whenever any user was
            // selected.
            int insertedCount = instance.ExecuteNonQuery(sql);
            instance.ExecuteNonQuery("drop table #ArchivedUserIDs");
            instance.CommitTransaction();
            if (insertedCount > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one score column and recalculates the row's credit in the same update. A numeric
        /// score that reaches 60 with addScore gets the largest CheckType 1 credit for the course,
        /// and a passing grade gets the largest CheckType 2 credit. '免试' gets the largest credit of
        /// any row, and anything else sets credit to 0. For example, '58' with addScore 2 reaches
        /// 60 and gets the maximum credit, while '不及格' sets 0.
        /// </summary>
        public static bool ModifyScore(int semesterID, int courseID, int userID, string score, string field)
        {
            string scoreAssignment = string.Empty;
            string creditExpression = "0";
            if (field == "totalScore")
            {
                scoreAssignment = "TotalScore=@TotalScore";
            }
            else if (field == "firstRepetitionScore")
            {
                scoreAssignment = "FirstRepetitionScore=@FirstRepetitionScore";
            }
            else if (field == "repetitionScore")
            {
                scoreAssignment = "RepetitionScore=@RepetitionScore";
            }
            try
            {
                if (Convert.ToDouble(score) + (double)getStuAddScore(courseID, semesterID, userID) >= 60.0)
                {
                    creditExpression = " (select MAX(Credit) from CourseSchoolReport where SemesterID=@semesterID and CourseID=@courseID and CheckType=1)";
                }
            }
            catch (Exception)
            {
                if (score == "优" || score == "良" || score == "中" || score == "及格")
                {
                    creditExpression = " (select MAX(Credit) from CourseSchoolReport where SemesterID=@semesterID and CourseID=@courseID and CheckType=2)";
                }
                else if (score == "免试")
                {
                    creditExpression = " (select MAX(Credit) from CourseSchoolReport where SemesterID=@semesterID and CourseID=@courseID)";
                }
            }
            // The credit comes from creditExpression alone: a failing numeric score sets 0 even
            // when another score column of the row passes.
            string sqlText = "update CourseSchoolReport set " + scoreAssignment + " ,credit=" + creditExpression + " where semesterID=@semesterID and courseID=@courseID and userID=@userID";
            IDBHelper instance = DBUtil.GetInstance();
            // All three score parameters carry the same value, so whichever column
            // scoreAssignment names finds its parameter.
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

        /// <summary>
        /// Writes score into FirstRepetitionScore, or into RepetitionScore when scoreType is 3, and
        /// sets ScoreType to scoreType. The parameter named FirstRepetitionScore carries the value
        /// in both texts. Credit is not recalculated here.
        /// </summary>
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
            List<int> courseIDs = new List<int>();
            string sql = string.Empty;
            if (scoreType == 2)
            {
                // Course IDs are collected before the update resets CreditUpdate, because those
                // marks are the only record of which courses had a retake credit saved.
                courseIDs = getCourseIDsBySemesterID(semesterID, 1);
                // ScoreType returns to 1 and CreditUpdate to 0 on every row of the semester,
                // including rows that never had a retake.
                sql = "update CourseSchoolReport set FirstRepetitionScore='',ScoreType=1,CreditUpdate = 0 where SemesterID=@SemesterID";
            }
            else
            {
                courseIDs = getCourseIDsBySemesterID(semesterID, 2);
                // The CASE expressions step each row back one level: ScoreType 3 becomes 2 and
                // CreditUpdate 2 becomes 1, while other values stay.
                sql = "update CourseSchoolReport set RepetitionScore='',ScoreType=CASE WHEN ScoreType=3 THEN 2 ELSE ScoreType END,CreditUpdate = CASE WHEN CreditUpdate=2 THEN 1 ELSE CreditUpdate END where SemesterID=@SemesterID";
            }
            IDBHelper instance = DBUtil.GetInstance();
            if (instance.ExecuteNonQuery(sql, instance.MakeInParam("SemesterID", semesterID)) > 0)
            {
                // AutoUpdateCredit runs only for the marked courses, and only when the update
                // touched some row.
                for (int i = 0; i < courseIDs.Count; i++)
                {
                    AutoUpdateCredit(courseIDs[i], semesterID);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists the distinct courses of a semester that have rows with the given CreditUpdate
        /// mark. CreditUpdate is an int and is embedded in the text as digits.
        /// </summary>
        public static List<int> getCourseIDsBySemesterID(int semesterID, int CreditUpdate)
        {
            IDBHelper instance = DBUtil.GetInstance();
            string sql = "select distinct CourseID from CourseSchoolReport where SemesterID = @SemesterID and [CreditUpdate] = " + CreditUpdate;
            DataTable dataTable = new DataTable();
            instance.Fill(dataTable, sql, instance.MakeInParam("SemesterID", semesterID));
            List<int> courseIDs = new List<int>();
            foreach (DataRow row in dataTable.Rows)
            {
                courseIDs.Add(Convert.ToInt32(row["CourseID"]));
            }
            return courseIDs;
        }

        /// <summary>
        /// Builds one worksheet per user in userIDList and saves them together as one workbook
        /// under path. Each sheet holds a title row, a student info row, the user's courses grouped
        /// by semester into five-column grids laid out two per band, blank placeholder grids, and a
        /// footer with total credit and GPA. ScorePublishSet decides whether each score is shown,
        /// hidden or replaced by its publish date.
        /// </summary>
        public static void ExportScoreExcel(string path, List<int> userIDList)
        {
            ExcelBuilder excelBuilder = new ExcelBuilder();
            // The publish settings are loaded once for all users and looked up per score row with
            // DataTable.Select.
            DataTable scorePublishSet = getScorePublishSet();
            for (int i = 0; i < userIDList.Count; i++)
            {
                int userID = userIDList[i];
                DataTable courseSchoolReportByUserID = getCourseSchoolReportByUserID(userID);
                Dictionary<string, DataTable> semesterTables = new Dictionary<string, DataTable>();
                foreach (DataRow row in courseSchoolReportByUserID.Rows)
                {
                    // For CheckType 1 the displayed score is TotalScore plus addScore when both
                    // convert. A grade text or a NULL addScore makes a conversion throw, so the
                    // raw TotalScore is shown. For example, 76 and 4 display as 80.
                    string displayScore = row["totalScore"].ToString();
                    if (row["CheckType"].ToString() == "1")
                    {
                        try
                        {
                            double totalScore = Convert.ToDouble(displayScore);
                            double addScore = Convert.ToDouble(row["addScore"]);
                            displayScore = (totalScore + addScore).ToString();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    DataRow[] publishRows = scorePublishSet.Select("SemesterID=" + row["SemesterID"].ToString() + " and CourseID=" + row["CourseID"].ToString());
                    string scoreCell = "未发布";
                    string retakeCell = "未发布";
                    string restudyCell = "未发布";
                    // publishType 1 shows all three scores. publishType 2 shows the scores once
                    // publishDate is no later than now, and before that shows the publish date in
                    // every score column. With no ScorePublishSet row, or any other type, every
                    // column reads 未发布.
                    if (publishRows.Length >= 1 && publishRows[0]["publishType"].ToString() == "1")
                    {
                        scoreCell = displayScore;
                        retakeCell = row["firstRepetitionScore"].ToString();
                        restudyCell = row["repetitionScore"].ToString();
                    }
                    else if (publishRows.Length >= 1 && publishRows[0]["publishType"].ToString() == "2")
                    {
                        // A publish date equal to the current time counts as published.
                        if (DateTime.Compare(Convert.ToDateTime(publishRows[0]["publishDate"].ToString()), DateTime.Now) <= 0)
                        {
                            scoreCell = displayScore;
                            retakeCell = row["firstRepetitionScore"].ToString();
                            restudyCell = row["repetitionScore"].ToString();
                        }
                        else
                        {
                            scoreCell = publishRows[0]["publishDate"].ToString();
                            retakeCell = publishRows[0]["publishDate"].ToString();
                            restudyCell = publishRows[0]["publishDate"].ToString();
                        }
                    }
                    // Grids are keyed by the semester Name, so two semesters with the same name
                    // share one grid.
                    if (!semesterTables.ContainsKey(row["Name"].ToString()))
                    {
                        DataTable semesterTable = new DataTable();
                        semesterTable.Columns.Add("课程名称");
                        semesterTable.Columns.Add("获得\n学分");
                        semesterTable.Columns.Add("成绩");
                        semesterTable.Columns.Add("重考\n成绩");
                        semesterTable.Columns.Add("重修\n成绩");
                        DataRow courseRow = semesterTable.NewRow();
                        courseRow["课程名称"] = row["courseName"].ToString();
                        courseRow["获得\n学分"] = row["Credit"].ToString();
                        courseRow["成绩"] = scoreCell;
                        courseRow["重考\n成绩"] = retakeCell;
                        courseRow["重修\n成绩"] = restudyCell;
                        semesterTable.Rows.Add(courseRow);
                        semesterTables.Add(row["Name"].ToString(), semesterTable);
                    }
                    else
                    {
                        DataTable semesterTable = semesterTables[row["Name"].ToString()];
                        DataRow courseRow = semesterTable.NewRow();
                        courseRow["课程名称"] = row["courseName"].ToString();
                        courseRow["获得\n学分"] = row["Credit"].ToString();
                        courseRow["成绩"] = scoreCell;
                        courseRow["重考\n成绩"] = retakeCell;
                        courseRow["重修\n成绩"] = restudyCell;
                        semesterTable.Rows.Add(courseRow);
                    }
                }
                // USERManager.GetUserById supplies the Name and Chinese name used in the sheet
                // title and the info row.
                USERINFO userInfo = USERManager.GetUserById(userID);
                // The index prefix keeps sheet names distinct when two users have the same names.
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
                // Rows 0 and 1 span all ten columns. Row 2 is pre-merged as two five-column blocks
                // to match the first band.
                excelBuilder.Merge(0, 0, 1, 10);
                excelBuilder.Merge(1, 0, 1, 10);
                excelBuilder.Merge(2, 0, 1, 5);
                excelBuilder.Merge(2, 5, 1, 5);
                Style titleStyle = new Style();
                titleStyle.HorizontalAlignment = TextAlignmentType.Center;
                titleStyle.Font.IsBold = true;
                titleStyle.Font.Name = "宋体";
                titleStyle.Font.Size = 18;
                excelBuilder.SetStyle(0, 0, titleStyle);
                Style infoStyle = new Style();
                infoStyle.IsTextWrapped = true;
                infoStyle.VerticalAlignment = TextAlignmentType.Center;
                excelBuilder.SetStyle(1, 0, infoStyle);
                Style cellStyle = new Style();
                cellStyle.IsTextWrapped = true;
                cellStyle.HorizontalAlignment = TextAlignmentType.Center;
                cellStyle.VerticalAlignment = TextAlignmentType.Center;
                cellStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                cellStyle.Borders[BorderType.TopBorder].Color = Color.Black;
                cellStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                cellStyle.Borders[BorderType.BottomBorder].Color = Color.Black;
                cellStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                cellStyle.Borders[BorderType.LeftBorder].Color = Color.Black;
                cellStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                cellStyle.Borders[BorderType.RightBorder].Color = Color.Black;
                excelBuilder.SetRowHeight(3, 25);
                DataTable classCodeContrast = getClassCodeContrast();
                DataTable userGroups = USERManager.GetGroupUserByUserIDs(userID.ToString());
                string className = string.Empty;
                string classCode = "class_code";
                // When the user is in several groups, the last name returned becomes the class
                // name.
                foreach (DataRow groupRow in userGroups.Select("UserID=" + userID))
                {
                    className = groupRow["GroupName"].ToString();
                }
                // The class code is the class name without its last four characters, for names of
                // 6 to 8 characters. For example, an 8-character name keeps its first 4. Any other
                // length keeps 'class_code', which leaves department, major and length empty
                // unless a ClassCodeContrast row has that CodeName.
                if (className.Length == 6)
                {
                    classCode = className.Substring(0, 2);
                }
                else if (className.Length == 7)
                {
                    classCode = className.Substring(0, 3);
                }
                else if (className.Length == 8)
                {
                    classCode = className.Substring(0, 4);
                }
                string department = string.Empty;
                string major = string.Empty;
                string lengthSchooling = string.Empty;
                DataRow[] classCodeRows = classCodeContrast.Select("CodeName='" + classCode + "'");
                if (classCodeRows.Length >= 1)
                {
                    department = classCodeRows[0]["Department"].ToString();
                    major = classCodeRows[0]["Major"].ToString();
                    lengthSchooling = classCodeRows[0]["LengthSchooling"].ToString();
                }
                string studentInfo = "学院、系（部）： " + department + "         专业： " + major + "           学制： " + lengthSchooling + " ";
                // The entry year comes from the first four characters of the user's Name, followed
                // by a fixed month and day. A Name shorter than four characters throws.
                studentInfo = studentInfo + "\n入学日期： " + userInfo.Name.Substring(0, 4) + "年9月1号      班级：  " + className + "        学号： " + userInfo.Name + "      姓名： " + userInfo.ChineseName + "  ";
                string[] titleRow = new string[1]
                {
                 "示例学院学生成绩单"
                };
                excelBuilder.InsertRowAt(0, titleRow);
                string[] studentInfoRow = new string[1]
                {
                 studentInfo
                };
                excelBuilder.InsertRowAt(1, studentInfoRow);
                // Blocks start at row 2, just below the title and info rows.
                int slot = 0;
                int bandRow = 2;
                int column = 0;
                int bandHeight = 0;
                int blockCount = 0;
                foreach (KeyValuePair<string, DataTable> semesterEntry in semesterTables)
                {
                    blockCount++;
                    string semesterName = semesterEntry.Key;
                    DataTable semesterGrid = semesterEntry.Value;
                    // slot is the position within the current band: 0 is the left grid at column 0
                    // and 1 is the right grid at column 5. bandHeight tracks the taller of the two
                    // grids so the next band starts below both.
                    if (slot == 0)
                    {
                        column = 0;
                        bandHeight = ((semesterGrid.Rows.Count > bandHeight) ? semesterGrid.Rows.Count : bandHeight);
                    }
                    else if (slot == 1)
                    {
                        column = 5;
                        bandHeight = ((semesterGrid.Rows.Count > bandHeight) ? semesterGrid.Rows.Count : bandHeight);
                    }
                    excelBuilder.InsertCell(bandRow, column, semesterName);
                    excelBuilder.SetStyle(bandRow, column, cellStyle);
                    excelBuilder.SetStyle(bandRow, column + 1, cellStyle);
                    excelBuilder.SetStyle(bandRow, column + 2, cellStyle);
                    excelBuilder.SetStyle(bandRow, column + 3, cellStyle);
                    excelBuilder.SetStyle(bandRow, column + 4, cellStyle);
                    excelBuilder.Merge(bandRow, column, 1, 5);
                    // InsertGrid writes the header at bandRow + 1 and the data rows below it. The
                    // loops that follow put the border style on the caption row, the header row
                    // and each data row across the five columns of the block.
                    excelBuilder.InsertGrid(semesterGrid, bandRow + 1, column, true);
                    excelBuilder.SetStyle(bandRow + 1, column, cellStyle);
                    excelBuilder.SetStyle(bandRow + 1, column + 1, cellStyle);
                    excelBuilder.SetStyle(bandRow + 1, column + 2, cellStyle);
                    excelBuilder.SetStyle(bandRow + 1, column + 3, cellStyle);
                    excelBuilder.SetStyle(bandRow + 1, column + 4, cellStyle);
                    int gridRow = bandRow + 1;
                    foreach (DataRow gridDataRow in semesterGrid.Rows)
                    {
                        gridRow++;
                        excelBuilder.SetStyle(gridRow, column, cellStyle);
                        excelBuilder.SetStyle(gridRow, column + 1, cellStyle);
                        excelBuilder.SetStyle(gridRow, column + 2, cellStyle);
                        excelBuilder.SetStyle(gridRow, column + 3, cellStyle);
                        excelBuilder.SetStyle(gridRow, column + 4, cellStyle);
                    }
                    slot++;
                    // After the right slot the band closes. The next band starts bandHeight + 2
                    // rows lower, which leaves room for the caption row and the header row. For
                    // example, grids of 3 and 5 rows move the next band 7 rows down.
                    if (slot > 1)
                    {
                        bandRow = bandRow + bandHeight + 2;
                        bandHeight = 0;
                        slot = 0;
                    }
                }
                // Pads the sheet with empty semester grids so it always shows at least 10 blocks.
                // When 10 or more real blocks exist, the target becomes 16. With 16 or more real
                // blocks the loop adds nothing, because targetBlockCount - blockCount is zero or
                // negative. For example, 4 real blocks add 6 blanks, and 12 real blocks add 4
                // blanks.
                int targetBlockCount = 10;
                // Both targets are even, so when the blocks total 10 or 16, the loop ends with
                // slot 0 and bandRow on the first row below the last band.
                if (10 - blockCount <= 0)
                {
                    targetBlockCount = 16;
                }
                for (int j = 0; j < targetBlockCount - blockCount; j++)
                {
                    // Placeholder grids carry a fixed title and one empty row, so each fills two
                    // header rows and one data row.
                    string placeholderTitle = "20xx学年-20xx学年第x学期";
                    DataTable blankGrid = new DataTable();
                    blankGrid.Columns.Add("课程名称");
                    blankGrid.Columns.Add("获得\n学分");
                    blankGrid.Columns.Add("成绩");
                    blankGrid.Columns.Add("重考\n成绩");
                    blankGrid.Columns.Add("重修\n成绩");
                    DataRow blankRow = blankGrid.NewRow();
                    blankRow["课程名称"] = "";
                    blankRow["获得\n学分"] = "";
                    blankRow["成绩"] = "";
                    blankRow["重考\n成绩"] = "";
                    blankRow["重修\n成绩"] = "";
                    blankGrid.Rows.Add(blankRow);
                    if (slot == 0)
                    {
                        column = 0;
                        bandHeight = ((blankGrid.Rows.Count > bandHeight) ? blankGrid.Rows.Count : bandHeight);
                    }
                    else if (slot == 1)
                    {
                        column = 5;
                        bandHeight = ((blankGrid.Rows.Count > bandHeight) ? blankGrid.Rows.Count : bandHeight);
                    }
                    excelBuilder.InsertCell(bandRow, column, placeholderTitle);
                    excelBuilder.SetStyle(bandRow, column, cellStyle);
                    excelBuilder.SetStyle(bandRow, column + 1, cellStyle);
                    excelBuilder.SetStyle(bandRow, column + 2, cellStyle);
                    excelBuilder.SetStyle(bandRow, column + 3, cellStyle);
                    excelBuilder.SetStyle(bandRow, column + 4, cellStyle);
                    excelBuilder.Merge(bandRow, column, 1, 5);
                    excelBuilder.InsertGrid(blankGrid, bandRow + 1, column, true);
                    excelBuilder.SetStyle(bandRow + 1, column, cellStyle);
                    excelBuilder.SetStyle(bandRow + 1, column + 1, cellStyle);
                    excelBuilder.SetStyle(bandRow + 1, column + 2, cellStyle);
                    excelBuilder.SetStyle(bandRow + 1, column + 3, cellStyle);
                    excelBuilder.SetStyle(bandRow + 1, column + 4, cellStyle);
                    int gridRow = bandRow + 1;
                    foreach (DataRow gridDataRow in blankGrid.Rows)
                    {
                        gridRow++;
                        excelBuilder.SetStyle(gridRow, column, cellStyle);
                        excelBuilder.SetStyle(gridRow, column + 1, cellStyle);
                        excelBuilder.SetStyle(gridRow, column + 2, cellStyle);
                        excelBuilder.SetStyle(gridRow, column + 3, cellStyle);
                        excelBuilder.SetStyle(gridRow, column + 4, cellStyle);
                    }
                    slot++;
                    if (slot > 1)
                    {
                        bandRow = bandRow + bandHeight + 2;
                        bandHeight = 0;
                        slot = 0;
                    }
                }
                // The footer shows getStuTotalCredit and getGPA for the user, with the GPA
                // formatted to two places, so 3.276 prints as 3.28.
                double stuTotalCredit = getStuTotalCredit(userID);
                double gpa = getGPA(userID);
                string[] footerRow = new string[1]
                {
                 "               课程总学分： " + stuTotalCredit + "                                                      平均学分绩点： " + gpa.ToString("0.00") + "     "
                };
                footerRow[0] += "\n\n               教务处盖章：";
                // The footer row goes at bandRow and is merged across all ten columns with the
                // wrapping info style.
                excelBuilder.InsertRowAt(bandRow, footerRow);
                excelBuilder.SetRowHeight(bandRow, 43);
                excelBuilder.Merge(bandRow, 0, 1, 10);
                excelBuilder.SetStyle(bandRow, 0, infoStyle);
            }
            // SaveAs runs once after every user is processed, so all sheets land in the single
            // file 学生成绩单.xlsx.
            excelBuilder.SaveAs(path, "学生成绩单.xlsx", true);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: a'b becomes
        /// a''b. null is returned as null, which string concatenation treats as empty.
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
        /// Keeps only digits, commas and spaces from ids so the result can be placed in an IN list.
        /// For example, '3, 7;x' becomes '3, 7'. null or empty input comes back unchanged.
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
