/*
 * Reads and writes knowledge points, stored as CONTENT rows that form a per-course tree through
 * PARENTCONTENTID and LEVEL, and their links to problems in PROBLEMSCONTENTS. Every method is
 * static, takes a helper from DBUtil.GetInstance and runs one query or batch, so no fields are
 * shared and calls may come in any order. Read methods map rows into CONTENT objects, ID lists,
 * joined strings or raw DataTables. Write methods bind single values as parameters, while ID lists
 * go through DALUtil.CheckIntArray and are spliced into IN clauses.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using System.Data.Common;
using Nature.DAL.Util;
using System.Data;

namespace Nature.DAL
{
    public class CONTENTService
    {

        /// <summary>
        /// 获取所有课程知识点
        /// </summary>
        /// <returns></returns>
        public static List<CONTENT> GetAllContents()
        {
            // Reads the whole table with no course filter and no ORDER BY, so rows come back in
            // whatever order the database returns them.
            string sql = @"select CONTENTID,NAME,DESCRIPTION, LASTUPDATED,PARENTCONTENTID,LEVEL,COURSEID from CONTENT";

            IDBHelper helper = DBUtil.GetInstance();
            List<CONTENT> Contents = new List<CONTENT>();
          

            DataTable dt = new DataTable();

            // Fill loads every row into memory before mapping; the loop below reads columns by
            // position, so the select list order must match indexes 0 to 6.
            helper.Fill(dt, sql);

            foreach (DataRow dr in dt.Rows)
            {
                CONTENT content = new CONTENT();
                content.ContentID = Convert.ToInt32(dr[0]);
                content.Name = dr[1].ToString();
                // DESCRIPTION and PARENTCONTENTID go through DB2Value with a fallback, so a null
                // description becomes an empty string and a null parent becomes 0; LASTUPDATED,
                // LEVEL and COURSEID have no fallback, and Convert throws on a DBNull in those
                // columns.
                content.Description = DBUtil.DB2Value(dr[2], "").ToString();
                content.Lastupdated = Convert.ToDateTime(dr[3]);
                content.ParentContentId = Convert.ToInt32(DBUtil.DB2Value(dr[4], 0));
                content.Level = Convert.ToInt32(dr[5]);
                content.CourseID = Convert.ToInt32(dr[6]);
                Contents.Add(content);
            }
            return Contents;
        }

        /// <summary>
        /// 获取课程下指定上级节点的子节点
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static List<CONTENT> GetChildrenContents(int courseID,int parentID)
        {
            // The parent is matched by equality, so a parentID of 0 finds only children stored
            // with 0, not rows whose PARENTCONTENTID is null.
            string sql = @"select CONTENTID,NAME,DESCRIPTION, LASTUPDATED,PARENTCONTENTID,LEVEL,COURSEID from CONTENT where COURSEID=@COURSEID and PARENTCONTENTID=@PARENTCONTENTID ";

            IDBHelper helper = DBUtil.GetInstance();
            List<CONTENT> Contents = new List<CONTENT>();
            DbParameter[] dbpar = new DbParameter[] { 
                helper.MakeInParam("COURSEID",courseID),
                helper.MakeInParam("PARENTCONTENTID",parentID)
            };

            DataTable dt = new DataTable();
            helper.Fill(dt, sql, dbpar);

            // Same positional mapping as GetAllContents; Sort and IsLeaf keep their defaults
            // because this query selects neither SORT nor a child count.
            foreach (DataRow dr in dt.Rows)
            {
                CONTENT content = new CONTENT();
                content.ContentID = Convert.ToInt32(dr[0]);
                content.Name = dr[1].ToString();
                content.Description = DBUtil.DB2Value(dr[2], "").ToString();
                content.Lastupdated = Convert.ToDateTime(dr[3]);
                content.ParentContentId = Convert.ToInt32(DBUtil.DB2Value(dr[4], 0));
                content.Level = Convert.ToInt32(dr[5]);
                content.CourseID = Convert.ToInt32(dr[6]);
                Contents.Add(content);
            }
            return Contents;
        }

        public static CONTENT GetContentByID(int contentid)
        {
            // SORT is selected here as well, and the columns are read by name below, so their
            // order in the select list does not matter.
            string strSql = @"select CONTENTID,NAME,DESCRIPTION,LASTUPDATED,SORT, LEVEL,COURSEID,PARENTCONTENTID from CONTENT where CONTENTID=@CONTENTID";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader dr = helper.ExecuteReader(strSql, helper.MakeParameters("CONTENTID", contentid)))
            {
                // Only the first row is read, since CONTENTID is matched exactly; when no row
                // matches the method returns null, so callers must check for it.
                if (dr.Read())
                {
                    CONTENT content = new CONTENT();
                    content.ContentID = Convert.ToInt32(dr["CONTENTID"]);
                    content.Name = dr["NAME"].ToString();
                    content.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                    content.Lastupdated = Convert.ToDateTime(dr["LASTUPDATED"]);
                    // SORT, LEVEL and PARENTCONTENTID fall back to 0 when null here, while
                    // COURSEID and LASTUPDATED must be present.
                    content.Sort = Convert.ToInt32(DBUtil.DB2Value(dr["SORT"], 0));
                    content.Level = Convert.ToInt32(DBUtil.DB2Value(dr["LEVEL"], 0));
                    content.ParentContentId = Convert.ToInt32(DBUtil.DB2Value(dr["PARENTCONTENTID"],0));
                    content.CourseID = Convert.ToInt32(dr["COURSEID"]);
                    dr.Close();
                    dr.Dispose();
                    return content;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }
        //获取知识点及上级知识点名称
        [Obsolete]
        public static string GetConIdNameByproID(int problemid)
        {
            string strSql = @"select COURSEID,NAME from content where contentid in ";
            // Finds every knowledge point linked to the problem, shallowest LEVEL first, so the
            // names read from the top of the tree downward.
            strSql =strSql+" (select distinct contentid from problemscontents where problemid = @problemid) ORDER BY LEVEL ASC";
            IDBHelper helper = DBUtil.GetInstance();
            string result = "";
            int courseID=0;
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql, helper.MakeParameters("problemid",problemid));
            // Each name is followed by a single backslash, and courseID keeps the value from the
            // last row read. Example: Algebra (level 1) and Equations (level 2) in course 5 build
            // Algebra\Equations\, which becomes CourseName\Algebra\Equations\ after the prefix
            // below.
            foreach (DataRow dr in dt.Rows)
            {
                //输出 课程名-知识点名
                result = result + dr[1].ToString() + @"\";
                courseID = Convert.ToInt32(dr[0]);
            }
            // With no linked points both checks fail and an empty string is returned without a
            // course lookup.
            if(courseID!=0&&result!="")
            {
                result = COURSEService.GetCourseName(courseID)+@"\" + result;
            }
            return result;
        }
        //获取知识点ID和上级知识点ID
        public static string GetContentIDByproID(int problemid)
        {
            // Same lookup as GetConIdNameByproID, but collects the point IDs instead of their
            // names.
            string strSql = @"select ContentID,COURSEID,NAME from content where contentid in ";
            strSql =strSql+" (select distinct contentid from problemscontents where problemid = @problemid) ORDER BY LEVEL ASC";
            IDBHelper helper = DBUtil.GetInstance();
            string result = "";
            int courseID = 0;
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql, helper.MakeParameters("problemid", problemid));
            // Builds a pipe-separated list with a trailing pipe, then prefixes the course ID taken
            // from the last row. Example: course 5 with points 12 (level 1) and 30 (level 2) gives
            // 5|12|30|.
            foreach (DataRow dr in dt.Rows)
            {
                //输出 知识点ID
                result = result + dr["ContentID"].ToString() + @"|";
                courseID = Convert.ToInt32(dr[1]);
            }
            if (courseID != 0 && result != "")
            {
                // The prefix is the CourseID of the object COURSEService.GetCourseById returns,
                // not the local courseID itself.
                result = COURSEService.GetCourseById(courseID).CourseID + @"|" + result;
            }
            return result;
        }
        /// <summary>
        /// 根据知识点ID 获取 知识点所属课程ID
        /// </summary>
        /// <param name="contentid"></param>
        /// <returns></returns>
        public static int GetCourseID(int contentid)
        {
            string strSql = "select COURSEID from CONTENT where contentid = @contentid";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader dr = helper.ExecuteReader(strSql, helper.MakeParameters("CONTENTID",contentid)))
            {
                // A found COURSEID is turned into a string and back to int; -1 signals that no row
                // has that content ID.
                if (dr.Read())
                {
                    int result = Convert.ToInt32(dr[0].ToString());
                    dr.Close();
                    dr.Dispose();
                    return result;
                }
                dr.Close();
                dr.Dispose();

                return -1;
            }
        }

        /// <summary>
        /// 修正在“必做列表”和“选做列表”中误把更上级的知识点关联的题目。
        /// </summary>
        /// <param name="contentID"></param>
        /// <param name="path">当前知识点的路径值</param>
        /// <returns></returns>
        public static bool FixProblemsContents(int contentID, string path)
        {
            // One batch with two statements. For every problem linked to contentID, the insert
            // adds a link to each ID in path that the problem still lacks; the delete then drops
            // that problem's links to any ID outside path. Example: contentID 30, path 1,12,30,
            // problem 7 linked to 30 and 5: the insert adds (7,1) and (7,12), and the delete
            // removes (7,5).
            string sql =
            "insert into PROBLEMSCONTENTS(ProblemID, ContentID)\n" +
            "select p.ProblemID, ct.ContentID from PROBLEM p, Content ct\n" +
            "where p.PROBLEMID in (select PROBLEMID from PROBLEMSCONTENTS where CONTENTID = @contentID)\n" +
            "and ct.contentID in (" + DALUtil.CheckIntArray(path) + ")\n" +
            "and not exists(select * from PROBLEMSCONTENTS pc where pc.PROBLEMID = p.PROBLEMID and pc.CONTENTID = ct.CONTENTID)\n" +
            "delete from PROBLEMSCONTENTS\n" +
            "where PROBLEMID in (select PROBLEMID from PROBLEMSCONTENTS where CONTENTID = @contentid)\n" +
            "and CONTENTID not in (" + DALUtil.CheckIntArray(path) + ")"
;

            IDBHelper helper = DBUtil.GetInstance();

            // The insert must come first: if path omits contentID, the delete removes the
            // contentID links themselves, and an insert run after it would find no problems to
            // copy.
            helper.ExecuteNonQuery(sql, new DbParameter[] { helper.MakeInParam("contentID",contentID) });

            // Returns true whatever the row counts were.
            return true;
        }

        /// <summary>
        /// 根据课程ID 获取该课程下所有的 知识点ID列表
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static List<int> GetIDsByCouID(int courseid)
        {
            string strSql = "select CONTENTID from CONTENT where COURSEID=@COURSEID";
            IDBHelper helper = DBUtil.GetInstance();
            List<int> contentIDs = new List<int>();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql, helper.MakeParameters("COURSEID",courseid));
            foreach (DataRow row in dt.Rows)
            {
                contentIDs.Add(Convert.ToInt32(row[0]));
            }
            return contentIDs;
        }

        public static List<int> GetFirstContentIDsByCourseIDs(string courseIDs)
        {
            // A top-level point is one whose parent is 0 or null, which covers both ways a root
            // can be stored; courseIDs passes through DALUtil.CheckIntArray and is spliced into
            // the IN clause rather than bound.
            string strSql = "select CONTENTID from CONTENT where courseid  in (" + DALUtil.CheckIntArray(courseIDs) + ") and (parentcontentid = 0 or parentcontentid is null )";
            IDBHelper helper = DBUtil.GetInstance();
            List<int> contentIDs = new List<int>();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql);
            foreach (DataRow row in dt.Rows)
            {
                contentIDs.Add(Convert.ToInt32(row["CONTENTID"]));
            }
            return contentIDs;
        }

        public static string GetContentName(int contentid,int courseid)
        {
            // Also requires the point to belong to the given course, so a point from another
            // course yields null, the same as a missing one.
            const string strSQL = "select [name] from CONTENT Where CONTENTID=@CONTENTID and COURSEID=@COURSEID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbparms = new DbParameter[] { helper.MakeInParam("COURSEID",courseid),helper.MakeInParam("CONTENTID",contentid) };
            using (IDataReader dr = helper.ExecuteReader(strSQL, dbparms))
            {
                if (dr.Read())
                {
                    string name = dr[0].ToString();
                    dr.Close();
                    dr.Dispose();
                    return name;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }
        public static string GetContentName(int contentid)
        {
            // Matches on CONTENTID alone, without the course check of the overload above.
            const string strSQL = "select [name] from CONTENT Where CONTENTID=@contentid";
            IDBHelper helper = DBUtil.GetInstance();
            return helper.ExecuteScalar(strSQL, new DbParameter[] { helper.MakeInParam("contentid", contentid) }).ToString();
        }

        public static string GetContentPath()
        {
            // Always returns an empty string; no query is run.
            return string.Empty;
        }

        /// <summary>
        /// 向表中插入一条记录，并获得增加记录的ID，获得的这个ID是Identity类型。
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static int AddContent(CONTENT content)
        {
            // LASTUPDATED is not in the column list, so this insert does not set it.
            string strSql = @"insert into CONTENT (COURSEID,NAME,DESCRIPTION,PARENTCONTENTID,SORT,LEVEL) values (@COURSEID,@NAME,@DESCRIPTION,@PARENTCONTENTID,@sort,@level)";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbpar = new DbParameter[] 
                { helper.MakeInParam("COURSEID",content.CourseID),
                    helper.MakeInParam("NAME",content.Name),
                    helper.MakeInParam("DESCRIPTION",DBUtil.GetNull(content.Description)),
                    helper.MakeInParam("PARENTCONTENTID",DBUtil.GetNull(content.ParentContentId)),
                    helper.MakeInParam("sort",DBUtil.GetNull(content.Sort)),
                    helper.MakeInParam("level",content.Level)};
            // SELECT @@IDENTITY runs in the same batch, so ExecuteScalar returns the last identity
            // value generated in this session, converted to int as the new CONTENTID.
            strSql = strSql + " SELECT @@IDENTITY";
            return Convert.ToInt32( helper.ExecuteScalar(strSql, dbpar));
            
        }

        /// <summary>
        /// 增加知识点，同时写入“NAME2”字段，并获得增加记录的ID。
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static int customization_AddContent(CONTENT content)
        {
            // Unlike AddContent, it writes NAME2 but sets neither SORT nor LEVEL.
            string strSql = @"insert into CONTENT (COURSEID,NAME,NAME2,DESCRIPTION,PARENTCONTENTID) values (@COURSEID,@NAME,@NAME2,@DESCRIPTION,@PARENTCONTENTID)";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbpar = new DbParameter[] 
                { helper.MakeInParam("COURSEID",content.CourseID),
                    helper.MakeInParam("NAME",content.Name),
                    helper.MakeInParam("NAME2",content.Name2),
                    helper.MakeInParam("DESCRIPTION",DBUtil.GetNull(content.Description)),
                    helper.MakeInParam("PARENTCONTENTID",DBUtil.GetNull(content.ParentContentId))};
            // The new ID is read the same way as in AddContent.
            strSql = strSql + " SELECT @@IDENTITY";
            return Convert.ToInt32(helper.ExecuteScalar(strSql, dbpar));

        }

        /// <summary>
        /// 删除知识点
        /// </summary>
        /// <param name="contentid"></param>
        /// <returns></returns>
        public static bool DelContent(int contentid)
        {
            // All deletion work happens in the stored procedure sp_drop_content; this method only
            // passes the ID and closes the helper afterwards.
            string strSql = @"sp_drop_content"; //删除知识点存储过程。
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbpar = new DbParameter[] { helper.MakeInParam("contentid", contentid) };
            helper.ExecuteProcedure(strSql, dbpar);
            helper.Close();

            // Returns true without checking whether anything was deleted.
            return true;

        }

        /// <summary>
        /// 禁止删除知识点，使用非存储过程的一般方式来删除知识点，为了解决知识点与问题关联的删除.
        /// </summary>
        /// <param name="contentid"></param>
        /// <returns></returns>
        public static bool DeleteCONTENT(int contentid)
        {
            // Three statements in one batch: drop the point's problem links, turn its direct
            // children into roots by setting their parent to null (GetFirstContentIDsByCourseIDs
            // treats a null parent as top level), then delete the row itself. Only direct children
            // are changed; grandchildren keep their own parents.
            string strSql = ""+
                    " delete from problemscontents where contentid=@contentid"
                +" update content set parentcontentid=null where parentcontentid=@contentid"
                +" delete from content where contentid=@contentid";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbpar = new DbParameter[] { helper.MakeInParam("contentid", contentid) };
            helper.ExecuteNonQuery(strSql, dbpar);
            helper.Close();

            return true;
        }

        public static bool ModifyContent(CONTENT content)
        {
            // Updates name, parent, sort and level and stamps LASTUPDATED with the server clock;
            // DESCRIPTION and COURSEID are left as they are.
            string strSql = @"update CONTENT set NAME=@NAME,parentContentID=@parentContentID,Sort=@sort,level=@level,LASTUPDATED=getdate() where CONTENTID=@CONTENTID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbpar = new DbParameter[] 
          {helper.MakeInParam("CONTENTID",content.ContentID),
           helper.MakeInParam("NAME",content.Name),
           helper.MakeInParam("parentContentID",DBUtil.GetNull(content.ParentContentId)),
           helper.MakeInParam("sort",content.Sort),
           helper.MakeInParam("level",content.Level)

          };

            // False means no row had that CONTENTID.
            if (helper.ExecuteNonQuery(strSql, dbpar) > 0)
            {
                return true;
            }
            return false;
        }

        public static DataTable GetCourseIDsByContentIDs(string contentIDs)
        {
            // Returns raw CourseID and ContentID pairs for the given IDs; IDs with no row are
            // simply absent from the table.
            string strSql = "select CourseID,ContentID from CONTENT where contentID in (" + DALUtil.CheckIntArray(contentIDs) + ")";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql);
            return dt;
        }

        [Obsolete]
        public static DataTable GetAllContent()
        {
            // Passing 0 skips the course filter, so every course's points are returned.
            return CONTENTService.GetAllContent(0);
        }

        public static DataTable GetAllContent(int courseID)
        {
            string strSql = "select CourseID,ContentID,Name,LEVEL,ParentContentID,Sort from CONTENT ";
            // A courseID of 0 or below leaves out the WHERE clause and loads the whole table.
            if (courseID > 0)
            {
                strSql = strSql + " where courseID=@courseID";
            }
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql, new DbParameter[] {helper.MakeInParam("courseID",courseID) });
            return dt;
        }

        /// <summary>
        /// 按课程ID获取知识点列表，返回一个哈希表
        /// </summary>
        /// <param name="courseID">课程ID</param>
        /// <returns></returns>
        public static Dictionary<int, CONTENT> GetContentsByCourseID(int courseID)
        {
            // The correlated subquery counts each point's direct children; IsLeaf is set below
            // when that count is 0.
            string strSql = "select CONTENTID,NAME,DESCRIPTION, LASTUPDATED,PARENTCONTENTID,LEVEL,COURSEID,(select COUNT(*) from CONTENT ct2 where ct2.PARENTCONTENTID = CONTENT.CONTENTID) as ChildCount,Sort" +
                                         " from CONTENT where CourseID=@courseid";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql, new DbParameter[] { helper.MakeInParam("courseid", courseID) });

            Dictionary<int, CONTENT> result = new Dictionary<int, CONTENT>();
            foreach (DataRow dr in dt.Rows)
            {
                CONTENT content = new CONTENT();
                content.ContentID = Convert.ToInt32(dr["CONTENTID"]);
                content.Name = dr["NAME"].ToString();
                content.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                content.Lastupdated = Convert.ToDateTime(dr["LASTUPDATED"]);
                content.ParentContentId = Convert.ToInt32(DBUtil.DB2Value(dr["PARENTCONTENTID"], 0));
                content.Level = Convert.ToInt32(dr["LEVEL"]);
                content.CourseID = Convert.ToInt32(dr["COURSEID"]);
                content.IsLeaf = (Convert.ToInt32(dr["ChildCount"]) == 0);
                content.Sort = Convert.ToInt32(DBUtil.DB2Value(dr["Sort"], 0));
                // Keyed by CONTENTID; Dictionary.Add throws if the same key appears twice.
                result.Add(content.ContentID, content);
            }
            return result;
        }

        /// <summary>
        /// 按课程ID获取知识点列表，返回知识点对象的列表
        /// </summary>
        /// <param name="courseID">课程ID</param>
        /// <returns></returns>
        public static List<CONTENT> GetContents(int courseID)
        {
            // Ordered by LEVEL then Sort, so the list is grouped by depth: every level-1 point
            // comes before every level-2 point, and within a level a lower Sort comes first.
            string strSql = "select CONTENTID,NAME,DESCRIPTION, LASTUPDATED,PARENTCONTENTID,LEVEL,COURSEID,(select COUNT(*) from CONTENT ct2 where ct2.PARENTCONTENTID = CONTENT.CONTENTID) as ChildCount,Sort" +
                                         " from CONTENT where CourseID=@courseid order by level,sort";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql, new DbParameter[] { helper.MakeInParam("courseid", courseID) });

            List<CONTENT> result = new List<CONTENT>();
            foreach (DataRow dr in dt.Rows)
            {
                CONTENT content = new CONTENT();
                content.ContentID = Convert.ToInt32(dr["CONTENTID"]);
                content.Name = dr["NAME"].ToString();
                content.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                content.Lastupdated = Convert.ToDateTime(dr["LASTUPDATED"]);
                content.ParentContentId = Convert.ToInt32(DBUtil.DB2Value(dr["PARENTCONTENTID"], 0));
                content.Level = Convert.ToInt32(dr["LEVEL"]);
                content.CourseID = Convert.ToInt32(dr["COURSEID"]);
                content.IsLeaf = (Convert.ToInt32(dr["ChildCount"]) == 0);
                content.Sort = Convert.ToInt32(DBUtil.DB2Value(dr["Sort"], 0));
                result.Add(content);
            }
            return result;
        }

        public static Dictionary<int, CONTENT> GetContentsByCourseID(int courseID, bool isStatProblemCount)
        {
            // The ProblemCount column is added only when isStatProblemCount is true; it counts the
            // point's own links in ProblemsContents, not those of its descendants.
            string strSql = "select CONTENTID,NAME,DESCRIPTION, LASTUPDATED,PARENTCONTENTID,LEVEL,SORT,COURSEID "
                + (isStatProblemCount ? ",(SELECT COUNT(1) from ProblemsContents pc where pc.ContentID=CONTENT.ContentID) as ProblemCount" : "")
                + " from CONTENT where CourseID=@courseid";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, strSql, new DbParameter[] { helper.MakeInParam("courseid", courseID) });

            Dictionary<int, CONTENT> result = new Dictionary<int, CONTENT>();
            foreach (DataRow dr in dt.Rows)
            {
                CONTENT content = new CONTENT();
                content.ContentID = Convert.ToInt32(dr["CONTENTID"]);
                content.Name = dr["NAME"].ToString();
                content.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                content.Lastupdated = Convert.ToDateTime(dr["LASTUPDATED"]);
                content.ParentContentId = Convert.ToInt32(DBUtil.DB2Value(dr["PARENTCONTENTID"], 0));
                content.Level = Convert.ToInt32(dr["LEVEL"]);
                content.Sort = Convert.ToInt32(DBUtil.DB2Value(dr["SORT"], 0));
                content.CourseID = Convert.ToInt32(dr["COURSEID"]);
                // The column exists only with the flag, so it is read only then; otherwise
                // ProblemCount keeps its default. IsLeaf is not filled by this overload.
                if (isStatProblemCount)
                {
                    content.ProblemCount = Convert.ToInt32(dr["ProblemCount"]);
                }
                result.Add(content.ContentID, content);
            }
            return result;
        }

        /// <summary>
        /// 按照课程编号查询该课程的知识点树最大的层级
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static int GetMaxLevelByCourseID(int courseID)
        {
            // Returns 0 for a course with no points, because MAX gives NULL and DB2Value
            // turns DBNull into 0.
            string strSql = "select MAX( LEVEL) Level from CONTENT where CourseID=@courseid";
            IDBHelper helper = DBUtil.GetInstance();
            return Convert.ToInt32(DBUtil.DB2Value(helper.ExecuteScalar(strSql,
                new DbParameter[] { helper.MakeInParam("CourseID",courseID) }), 0));
        }
    }
}
