/*
 * Reads and writes per-paper admission ticket layouts and reusable layout templates in the
 * TestTicketFormat table, and gathers the exam and student values that fill the labels on a
 * printed ticket. Paper layouts and templates share the table and are told apart by the IsTemplate
 * flag; AddTemplate numbers templates downward from -1 below the smallest existing template
 * PaperID. The student queries page by skipping the first `start` students in ascending
 * StudentUserID order and taking `limit`, report the unpaged total through `count`, and then add a
 * GroupNames column built from per-user group lookups. Every method takes its own helper from
 * DBUtil.GetInstance, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using Nature.DAL.Util;
using Nature.Model;
using Nature.Common;

namespace Nature.DAL
{
    /// <summary>
    /// All members are static and keep no fields, so any method can be called on its own in any
    /// order.
    /// </summary>
    public class TestTicketFormatService
    {
        /// <summary>
        /// 从数据库获取试卷的准考证格式
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static TestTicketFormat GetTestTicketFormat(int paperid)
        {
            // PaperID is used as the lookup key; if several rows matched, only the first one the
            // reader returns would be mapped.
            string strSql = "select PaperID,TicketFormat,PrintCount from TestTicketFormat where PaperID=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            TestTicketFormat testTicketFormat = new TestTicketFormat();
            using (IDataReader reader = dbHelper.ExecuteReader(strSql, dbHelper.MakeInParam("paperid", paperid)))
            {
                if (reader.Read())
                {
                    // PaperID is copied from the argument rather than read from the row, so it
                    // always equals what the caller asked for.
                    testTicketFormat.PaperID = paperid;
                    testTicketFormat.TicketFormat = Convert.ToString(reader["TicketFormat"]);
                    testTicketFormat.PrintCount = Convert.ToInt32(reader["PrintCount"]);

                    // The reader is closed before returning; the enclosing using block disposes it
                    // again on exit.
                    reader.Close();
                    reader.Dispose();
                    return testTicketFormat;
                }
                else
                {
                    reader.Close();
                    reader.Dispose();
                    // No row means the paper has no saved layout, so callers must check for null
                    // before using the result.
                    return null;
                }
            }
        }

        public static bool SaveTestTicketFormat(int paperid, string ticketFormat, int printCount)
        {
            // The existence check and the update or insert run as one batch, so a single call
            // either rewrites the existing layout or creates it; new rows get isTemplate 0 and
            // therefore never appear in GetTemplateList.
            string strSql = @"if exists(select PaperID from TestTicketFormat where PaperID=@paperid) 
   update TestTicketFormat set ticketFormat=@ticketFormat,printCount=@printCount where PaperID=@paperid
else 
   insert into TestTicketFormat(PaperID,ticketFormat,PrintCount,isTemplate) values (@paperid,@ticketFormat,@printCount,0)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("paperid",paperid),
                dbHelper.MakeInParam("ticketFormat",ticketFormat),
                dbHelper.MakeInParam("printCount",printCount)
            };
            // Database errors are logged with their message only and reported to the caller as
            // false instead of being thrown.
            try
            {
                dbHelper.ExecuteNonQuery(strSql, parameters);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "TestTicketFormatService:SaveTestTicketFormat", ex.Message);
                return false;
            }
        }
        public static List<TestTicketFormat> GetTemplateList()
        {
            // Only rows flagged IsTemplate=1 are returned; their PaperID values are the template
            // ids handed out by AddTemplate.
            string strSql = "select PaperID,TemplateName,TicketFormat,PrintCount from TestTicketFormat where IsTemplate=1";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable table = new DataTable();
            dbHelper.Fill(table, strSql);
            List<TestTicketFormat> list = new List<TestTicketFormat>();
            foreach (DataRow row in table.Rows)
            {
                TestTicketFormat testTicketFormat = new TestTicketFormat();
                testTicketFormat.PaperID = Convert.ToInt32(row["PaperID"]);
                testTicketFormat.TicketFormat = Convert.ToString(row["TicketFormat"]);
                testTicketFormat.PrintCount = Convert.ToInt32(row["PrintCount"]);
                // A NULL TemplateName is turned into an empty string through DB2Value before
                // ToString, so the name is never null.
                testTicketFormat.TemplateName = DBUtil.DB2Value(row["TemplateName"], string.Empty).ToString();
                // Set to true without reading the column, because the where clause already limits
                // the rows to templates.
                testTicketFormat.IsTemplate = true;
                list.Add(testTicketFormat);
            }
            return list;

        }

        /// <summary>
        /// Inserts a template and returns the PaperID it was given; unlike the other writers it has
        /// no try/catch, so database errors reach the caller.
        /// </summary>
        public static int AddTemplate(string name, string ticketFormat, int printCount)
        {
            string strSql = "select min(PaperID) from TestTicketFormat where IsTemplate=1";
            IDBHelper dbHelper = DBUtil.GetInstance();
            object value = dbHelper.ExecuteScalar(strSql);
            int iPaperID = 0;
            // With no templates, MIN returns a single NULL row, which arrives as DBNull, so the
            // first template gets -1.
            if (value == DBNull.Value)
            {
                iPaperID = -1;
            }
            else
            {
                // Example: existing template ids -1 and -3 give MIN -3, so the new template gets
                // -4; ids keep counting down below the smallest one.
                iPaperID = Convert.ToInt32(value) - 1;
            }
            strSql = "insert into TestTicketFormat (PaperID,TicketFormat,PrintCount,IsTemplate,TemplateName) values(@paperid,@ticketFormat,@printCount,1,@name)";
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("paperid",iPaperID),
                dbHelper.MakeInParam("ticketFormat",ticketFormat),
                dbHelper.MakeInParam("printCount",printCount),
                dbHelper.MakeInParam("name",name)
            };
            dbHelper.ExecuteNonQuery(strSql, parameters);
            return iPaperID;
        }

        /// <summary>
        /// 修改模板
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="templateName"></param>
        /// <param name="strTicketFormat"></param>
        /// <param name="iPrintCount"></param>
        /// <returns></returns>
        public static bool UpdateTemplate(int paperid,string templateName, string strTicketFormat, int iPrintCount)
        {
            #region 保存排版
            // The row is matched by PaperID alone, without checking IsTemplate, so passing a
            // paper's id rewrites that paper's layout and its TemplateName too.
            string strSql = "Update TestTicketFormat set TicketFormat=@ticketFormat ,PrintCount=@printCount,TemplateName=@templateName where PaperID=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("paperid",paperid),
                dbHelper.MakeInParam("ticketFormat",strTicketFormat),
                dbHelper.MakeInParam("PrintCount",iPrintCount),
                dbHelper.MakeInParam("templateName",templateName)
            };

            try
            {
                dbHelper.ExecuteNonQuery(strSql, parameters);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "TestTicketFormatService:UpdateTemplate", ex.Message);
                return false;
            }
            #endregion
        }

        /// <summary>
        /// Removes the row for this id whether it is a paper layout or a template; returns true
        /// even when no row matched, since the affected count is not checked.
        /// </summary>
        public static bool DeleteTicketFormat(int paperid)
        {
            string strSql = "Delete from TestTicketFormat where PaperID=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("paperid",paperid),
            };

            try
            {
                dbHelper.ExecuteNonQuery(strSql, parameters);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "TestTicketFormatService:DeleteTicketFormat", ex.Message);
                return false;
            }
        }

        public static bool IsOnlyName(string name)
        {
            // The count covers every row with this TemplateName, templates and paper layouts
            // alike.
            string strSql = "select count(*) from TestTicketFormat where TemplateName=@name";
            IDBHelper dbHelper = DBUtil.GetInstance();
            try
            {
                // True when no row uses the name, so a caller can accept it for a new or renamed
                // template.
                return Convert.ToInt32( dbHelper.ExecuteScalar(strSql, dbHelper.MakeInParam("name",name))) <=0;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "TestTicketFormatService:IsOnlyName", ex.Message);
                // On a query error the name is reported as unused (true) after logging.
                return true;
            }
        }

        /// <summary>
        /// 根据考试ID取数据
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static System.Data.DataTable GetTestTicketPaperLabelValues(int paperID)
        {
            // Inner joins yield one row per test arrangement of the paper, carrying paper design
            // score, passing score and description plus the arrangement times; a paper with no
            // arrangement or no design gives an empty table.
            string strSql = @"select p.PaperID,ta.TestArrangeID,p.Name as PaperName,pd.SCORE,pd.PASSINGSCORE,pd.DESCRIPTION 
,ta.TestArrangeName,ta.TestBeginTime,ta.TestEndTime,ta.TimeAllocated 
from Paper p inner join PaperDesign pd on p.PaperDesignID=pd.PaperDesignID
 inner join TestArrange ta on p.PaperID=ta.PaperID
where ta.PaperID =@paperID ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            System.Data.DataTable data = new System.Data.DataTable();
            dbHelper.Fill(data, strSql,
                dbHelper.MakeInParam("paperID", paperID));


            return data;

        }


        /// <summary>
        /// 根据考试安排取数据
        /// </summary>
        /// <param name="arrangeIDs"></param>
        /// <returns></returns>
        public static System.Data.DataTable GetTestTicketUserLabelValues(string arrangeIDs)
        {
            // arrangeIDs is a comma-separated id list passed through DALUtil.CheckIntArray and
            // spliced into the IN list; rows are unpaged and unordered.
            string strSql = @"select ts.PaperID,ts.TestArrangeID,ts.Position,ts.TotalProblems ,u.UserID,u.Name,u.ChineseName,u.UserCode,u.Photo,u.PhotoType 
 from TestStudent ts inner join UserInfo u on u.UserID=ts.StudentUserID where ts.TestArrangeID in (" + DALUtil.CheckIntArray(arrangeIDs) + ")";
            IDBHelper dbHelper = DBUtil.GetInstance();
            System.Data.DataTable data = new System.Data.DataTable();
            dbHelper.Fill(data, strSql);

            // GroupNames is added after Fill, so it is filled row by row below with one group
            // lookup per user and one name lookup per group.
            data.Columns.Add("GroupNames");
            foreach (DataRow row in data.Rows)
            {
                List<int> groups = GROUPUSERService.GetGroupsByUserID(Convert.ToInt32(row["UserID"]));
                string groupNames = "";
                if (groups.Count > 0 && groups != null)
                {
                    for (int i = 0; i < groups.Count; i++)
                    {
                        groupNames += GROUPINFOService.GetGroupByID(groups[i]).Name + ",";
                    }
                    // Drops the trailing comma: groups "A" and "B" build "A,B," which becomes
                    // "A,B"; a user with no groups keeps an empty string.
                    groupNames = groupNames.Substring(0, groupNames.Length - 1);
                }
                row["GroupNames"] = groupNames;
            }
            return data;

        }

        public static DataTable GetLabelValuesByGroupIDs(int paperID, string groupIDs, int start, int limit, out int count)
        {
            // The cleaned list is reused in the page query, the skip subquery and the count query,
            // so all three see the same groups.
            groupIDs = DALUtil.CheckIntArray(groupIDs);
            // limit 0 or less leaves out TOP, so every row after the skipped ones is returned.
            string topClause = (limit > 0 ? "top " + limit.ToString() : "");
            // Students are limited to the paper and to users belonging to any of the listed
            // groups.
            string strSql = @"select " + topClause + @" u.UserID,u.Name,u.ChineseName,u.UserCode,u.Photo,u.PhotoType ,ts.PaperID,ts.TestArrangeID,ts.Position,ts.TotalProblems 
 from TestStudent ts inner join UserInfo u on u.UserID=ts.StudentUserID where ts.PaperID=@paperID and u.userid in (select UserID from GroupUser where GroupID in (" + groupIDs + "))";

            // The inner TOP and the outer query share one ORDER BY on the student id, so the
            // "first start" rows and the page follow the same order.
            strSql += " and u.UserID not in (select top " + start.ToString() + " StudentUserID from TestStudent where PaperID=@paperID and StudentUserID in (select UserID from GroupUser where GroupID in (" + groupIDs + ")) order by StudentUserID asc )";
            // Example: start 20, limit 10 skips the 20 lowest StudentUserIDs and returns the next
            // 10, that is the 21st to 30th students; start 0 builds "top 0", which excludes
            // nobody.
            strSql += " order by ts.StudentUserID asc ";

            IDBHelper dbHelper = DBUtil.GetInstance();

            // The total ignores start and limit so a pager can show the full result size; it
            // counts TestStudent rows without the UserInfo join used by the page query.
            string strCountSql = @"select count(*) from TestStudent where PaperID=@paperID and StudentUserID in (select UserID from GroupUser where GroupID in (" + groupIDs + "))";

            // The count query runs before the page query and is passed its own paperID parameter.
            count = Convert.ToInt32(dbHelper.ExecuteScalar(strCountSql, dbHelper.MakeInParam("paperID", paperID)));

            System.Data.DataTable data = new System.Data.DataTable();
            dbHelper.Fill(data, strSql, dbHelper.MakeInParam("paperID", paperID));

            // GroupNames is filled with the same per-row lookup and trailing-comma trim as in
            // GetTestTicketUserLabelValues.
            data.Columns.Add("GroupNames");
            foreach (DataRow row in data.Rows)
            {
                List<int> groups = GROUPUSERService.GetGroupsByUserID(Convert.ToInt32(row["UserID"]));
                string groupNames = "";
                if (groups.Count > 0 && groups != null)
                {
                    for (int i = 0; i < groups.Count; i++)
                    {
                        groupNames += GROUPINFOService.GetGroupByID(groups[i]).Name + ",";
                    }
                    groupNames = groupNames.Substring(0, groupNames.Length - 1);
                }
                row["GroupNames"] = groupNames;
            }
            return data;

        }


        /// <summary>
        /// Pages students by test arrangement instead of group, using the same skip-then-take
        /// pattern on ascending StudentUserID.
        /// </summary>
        public static DataTable GetLabelValuesByArrangeIDs(int paperID, string arrangeIDs, int start, int limit, out int count)
        {

            arrangeIDs = DALUtil.CheckIntArray(arrangeIDs);

            // A limit of 0 or less drops TOP and returns every remaining row.
            string topClause = (limit > 0 ? " top " + limit.ToString() : "");
            string strSql = @"select  " + topClause + @" u.UserID,u.Name,u.ChineseName,u.UserCode,u.Photo,u.PhotoType,ts.PaperID,ts.TestArrangeID,ts.Position,ts.TotalProblems  
 from TestStudent ts inner join UserInfo u on u.UserID=ts.StudentUserID where ts.TestArrangeID in (" + arrangeIDs + ")";

            // The skip subquery uses the same arrangement filter and order as the outer query, so
            // start counts rows of the same result set.
            strSql += " and u.UserID not in (select top " + start.ToString() + " StudentUserID from TestStudent where TestArrangeID in (" + arrangeIDs + ") order by StudentUserID asc ) ";
            strSql += " order by ts.StudentUserID asc ";

            IDBHelper dbHelper = DBUtil.GetInstance();

            string strCountSql = @"select count(*) from TestStudent where TestArrangeID in (" + arrangeIDs + ")";

            // The total covers all students in the listed arrangements and is taken without
            // paging.
            count = Convert.ToInt32(dbHelper.ExecuteScalar(strCountSql));

            System.Data.DataTable data = new System.Data.DataTable();
            dbHelper.Fill(data, strSql);

            // GroupNames is built per row the same way as in the other label queries.
            data.Columns.Add("GroupNames");
            foreach (DataRow row in data.Rows)
            {
                List<int> groups = GROUPUSERService.GetGroupsByUserID(Convert.ToInt32(row["UserID"]));
                string groupNames = "";
                if (groups.Count > 0 && groups != null)
                {
                    for (int i = 0; i < groups.Count; i++)
                    {
                        groupNames += GROUPINFOService.GetGroupByID(groups[i]).Name + ",";
                    }
                    groupNames = groupNames.Substring(0, groupNames.Length - 1);
                }
                row["GroupNames"] = groupNames;
            }

            return data;

        }


        /// <summary>
        /// Pages a paper's students filtered by user search fields;
        /// USERService.GetSQLSearchUserWhere turns searchParams into a where fragment and returns
        /// any extra join text through wherejoin.
        /// </summary>
        public static DataTable GetLabelValuesByUserParams(int paperID, System.Collections.Generic.Dictionary<string, string> searchParams, int start, int limit, out int count)
        {
            string orderBy = string.Empty;
            string strWhere = string.Empty;
            string strJoin = string.Empty;
            string wherejoin = string.Empty;

            orderBy = "order by TestStudent.studentuserid asc";
            strWhere = USERService.GetSQLSearchUserWhere(searchParams, out wherejoin);

            // An optional "userIDs" entry narrows the result to an explicit id list cleaned
            // through DALUtil.CheckIntArray.
            if (searchParams.ContainsKey("userIDs"))
            {
                strWhere += " and u.userID in(" + DALUtil.CheckIntArray(searchParams["userIDs"]) + ")";
            }

            // A limit of 0 or less drops TOP, returning every row after the skipped ones.
            string topClause = (limit > 0 ? " top " + limit.ToString() : "");
            string strSql = @"select " + topClause + @" u.UserID,u.Name,u.ChineseName,u.UserCode,u.Photo,u.PhotoType,TestStudent.PaperID,TestStudent.TestArrangeID,TestStudent.Position,TestStudent.TotalProblems  
";

            // strJoin holds the from, extra joins and paper filter, and is reused inside the skip
            // subquery so both pick from the same joined rows.
            strJoin = @" from TestStudent inner join UserInfo u on u.UserID=TestStudent.StudentUserID ";
            strJoin += wherejoin;
            strJoin+=	@" where teststudent.paperid=@paperid ";
            strSql += strJoin;

            // The subquery repeats strJoin, strWhere and orderBy, so the skipped start rows are
            // the first ones of the same filtered set in the same order; strWhere is then added to
            // the outer query after this clause.
            strSql += " and teststudent.studentuserid not in(select top " + start.ToString() + " teststudent.studentuserid " + strJoin +strWhere + " " + orderBy + ") ";
              
            strSql += strWhere;
            strSql += " " + orderBy + " ";
            
            IDBHelper dbHelper = DBUtil.GetInstance();

            // The count is assembled from the same join text and where fragment, so the total
            // matches the filtered set before paging.
            string strCountSql = @"select count(*) from teststudent ";
            strCountSql += "inner join userinfo u on teststudent.studentuserid=u.userid ";
            strCountSql += wherejoin + @" where teststudent.paperid=@paperid ";
            strCountSql += strWhere;
            count = Convert.ToInt32(dbHelper.ExecuteScalar(strCountSql, dbHelper.MakeInParam("paperid", paperID)));            

            System.Data.DataTable data = new System.Data.DataTable();
            dbHelper.Fill(data, strSql, dbHelper.MakeInParam("paperid", paperID));

            
            // GroupNames is built per row as in the other label queries.
            data.Columns.Add("GroupNames");
            foreach (DataRow row in data.Rows)
            {
                List<int> groups = GROUPUSERService.GetGroupsByUserID(Convert.ToInt32(row["UserID"]));
                string groupNames = "";
                if (groups.Count > 0 && groups != null)
                {
                    for (int i = 0; i < groups.Count; i++)
                    {
                        groupNames += GROUPINFOService.GetGroupByID(groups[i]).Name + ",";
                    }
                    groupNames = groupNames.Substring(0, groupNames.Length - 1);
                }
                row["GroupNames"] = groupNames;
            }

            // Only this method decrypts UserCode with USERService.DecryptUser, after turning NULL
            // into an empty string; the other label queries return UserCode as stored.
            foreach(DataRow row in data.Rows){
                row["UserCode"] = USERService.DecryptUser(Util.DBUtil.DB2Value(row["UserCode"], "").ToString());
            }
            return data;

        }

    }
}
