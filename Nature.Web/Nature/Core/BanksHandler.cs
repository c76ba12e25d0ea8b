/*
 * Builds the JSON the bank server hands out for one course: the course with its contents and
 * feature partitions, the problem groups tied to it, and its problems in pages. Each public
 * builder takes a DBUtil connection, fills DataTables with parameterised queries, may drop rows
 * through FilterRows, and maps columns to JsonObject attributes through the Text, Time, Hash and
 * Data helpers. Both problem builders hand their rows to BuildProblems, which attaches each
 * problem's content ids and feature values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nature.Common.Json;
using Nature.DAL.Util;

namespace Nature.Core
{
    /// <summary>
    /// 题库服务器（plugin/BankServer.aspx）下发课程数据：课程结构、题目组、题目，均为JSON
    /// </summary>
    public class BanksHandler
    {
        /// <summary>
        /// 课程信息及其章节、指标分区
        /// </summary>
        public JsonObject BuildCouseJson(int courseID)
        {
            // An unknown courseID yields an empty object rather than null, with no contents or
            // features keys.
            IDBHelper db = DBUtil.GetInstance();
            DataTable dtCourse = new DataTable();
            db.Fill(dtCourse, "select * from course where courseid=@courseid", db.MakeInParam("courseid", courseID));
            JsonObject course = new JsonObject();
            if (dtCourse.Rows.Count == 0)
            {
                return course;
            }
            DataRow row = dtCourse.Rows[0];
            // courseid comes from the argument, not the row, so it always matches the request.
            course.setAttribute("courseid", courseID);
            course.setAttribute("name", Text(row["Name"]));
            course.setAttribute("coursecode", Text(row["CourseCode"]));
            course.setAttribute("sn", Text(row["SN"]));
            course.setAttribute("revision", Convert.ToInt32(DBUtil.DB2Value(row["Revision"], 0)));
            course.setAttribute("author", Text(row["Author"]));
            course.setAttribute("description", Text(row["Description"]));
            course.setAttribute("contenthierarchy", Text(row["ContentHierarchy"]));
            course.setAttribute("lastupdated", Time(row["LastUpdated"]));

            DataTable dtContent = new DataTable();
            // Contents are ordered by level, then sort, with contentid breaking ties, and the list
            // keeps that order; each entry carries parentid so the client can rebuild the tree.
            db.Fill(dtContent, "select * from content where courseid=@courseid order by level,sort,contentid", db.MakeInParam("courseid", courseID));
            List<JsonObject> contents = new List<JsonObject>();
            foreach (DataRow r in dtContent.Rows)
            {
                JsonObject c = new JsonObject();
                c.setAttribute("contentid", Convert.ToInt32(r["ContentID"]));
                c.setAttribute("parentid", Convert.ToInt32(DBUtil.DB2Value(r["ParentContentID"], 0)));
                c.setAttribute("name", Text(r["Name"]));
                c.setAttribute("level", Convert.ToInt32(DBUtil.DB2Value(r["Level"], 0)));
                c.setAttribute("sort", Convert.ToInt32(DBUtil.DB2Value(r["Sort"], 0)));
                c.setAttribute("sn", Text(r["SN"]));
                contents.Add(c);
            }
            course.setAttribute("contents", contents);

            DataTable dtFeature = new DataTable();
            // Only partitions linked to this course through COURSESFEATUREPARTITIONS are listed,
            // one entry per partition with its feature's name repeated, ordered by feature then
            // partition; DefaultWeight comes from that link table.
            db.Fill(dtFeature, @"select f.FeatureID,f.Name as FeatureName,fp.FeaturePartitionID,fp.Name as PartitionName,fp.Minimum,fp.Maximum,cfp.DefaultWeight
                from COURSESFEATUREPARTITIONS cfp inner join FEATUREPARTITION fp on fp.FeaturePartitionID=cfp.FeaturePartitionID
                inner join FEATURE f on f.FeatureID=fp.FeatureID where cfp.CourseID=@courseid order by f.FeatureID,fp.FeaturePartitionID", db.MakeInParam("courseid", courseID));
            List<JsonObject> features = new List<JsonObject>();
            foreach (DataRow r in dtFeature.Rows)
            {
                JsonObject f = new JsonObject();
                f.setAttribute("featureid", Convert.ToInt32(r["FeatureID"]));
                f.setAttribute("featurename", Text(r["FeatureName"]));
                f.setAttribute("featurepartitionid", Convert.ToInt32(r["FeaturePartitionID"]));
                f.setAttribute("partitionname", Text(r["PartitionName"]));
                f.setAttribute("minimum", Convert.ToDouble(DBUtil.DB2Value(r["Minimum"], 0)));
                f.setAttribute("maximum", Convert.ToDouble(DBUtil.DB2Value(r["Maximum"], 0)));
                f.setAttribute("defaultweight", Convert.ToDouble(DBUtil.DB2Value(r["DefaultWeight"], 0)));
                features.Add(f);
            }
            course.setAttribute("features", features);
            return course;
        }

        /// <summary>
        /// 课程的全部题目组
        /// </summary>
        public List<JsonObject> BuildProblemGroupsJson(int courseID, string fieldFilters)
        {
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // A group is taken if it belongs to the course, if a problem of the course points at
            // it, or if a problem attached to one of the course's contents points at it; ids not
            // above zero are excluded, and each group appears once however many problems share it.
            db.Fill(dt, "select * from problemgroup where (courseid=@courseid or problemgroupid in (select problemgroupid from problem where courseid=@courseid or problemid in (select pc.problemid from problemscontents pc inner join content ct on ct.contentid=pc.contentid where ct.courseid=@courseid))) and problemgroupid>0 order by problemgroupid", db.MakeInParam("courseid", courseID));
            // Filtering runs in memory after the query, so the SQL is the same whatever filters
            // are sent.
            FilterRows(dt, fieldFilters);
            List<JsonObject> list = new List<JsonObject>();
            foreach (DataRow row in dt.Rows)
            {
                JsonObject g = new JsonObject();
                g.setAttribute("id", Convert.ToInt32(row["ProblemGroupID"]));
                g.setAttribute("preamble", Text(row["Preamble"]));
                g.setAttribute("problemhierarchy", Text(row["ProblemHierarchy"]));
                g.setAttribute("scripts", Text(row["Scripts"]));
                g.setAttribute("data", Data(row["Data"]));
                g.setAttribute("hash", Hash(row["Hash"]));
                g.setAttribute("problemhash", Text(row["ProblemHash"]));
                g.setAttribute("sn", Text(row["SN"]));
                g.setAttribute("revision", Convert.ToInt32(DBUtil.DB2Value(row["Revision"], 0)));
                g.setAttribute("lastupdated", Time(row["LastUpdated"]));
                list.Add(g);
            }
            return list;
        }

        /// <summary>
        /// 按题目顺序分页：从第start题起取limit题
        /// </summary>
        public List<JsonObject> BuildProblemsJson(int courseID, int start, int limit, string fieldFilters)
        {
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // Offset paging: the query returns the first start+limit problems by id and the loop
            // below skips the first start, e.g. start 20 and limit 10 fetch 30 rows and keep rows
            // 20 to 29. FilterRows runs before the skip, so start counts only rows that pass the
            // filter.
            db.Fill(dt, "select top (@top) * from problem where (courseid=@courseid or problemid in (select pc.problemid from problemscontents pc inner join content ct on ct.contentid=pc.contentid where ct.courseid=@courseid)) order by problemid",
                db.MakeInParam("top", start + limit), db.MakeInParam("courseid", courseID));
            FilterRows(dt, fieldFilters);
            List<DataRow> rows = new List<DataRow>();
            // When start is at or past the row count the loop does nothing and an empty list comes
            // back.
            for (int i = start; i < dt.Rows.Count; i++)
            {
                rows.Add(dt.Rows[i]);
            }
            return BuildProblems(db, rows);
        }

        /// <summary>
        /// 按题目编号分页：取编号大于lastID的limit题，下一页以本页最后一题的id为起点
        /// </summary>
        public List<JsonObject> BuildProblemsJson_v2(int courseID, int lastID, int limit, string fieldFilters)
        {
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // Keyset paging: only ids above lastID are read, up to limit of them, e.g. lastID 150
            // and limit 50 give the next 50 ids after 150, and the caller passes the last returned
            // id for the next page. Filtering follows the top clause, so a page may hold fewer
            // than limit rows.
            db.Fill(dt, "select top (@top) * from problem where (courseid=@courseid or problemid in (select pc.problemid from problemscontents pc inner join content ct on ct.contentid=pc.contentid where ct.courseid=@courseid)) and problemid>@lastid order by problemid",
                db.MakeInParam("top", limit), db.MakeInParam("courseid", courseID), db.MakeInParam("lastid", lastID));
            FilterRows(dt, fieldFilters);
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in dt.Rows)
            {
                rows.Add(row);
            }
            return BuildProblems(db, rows);
        }

        /// <summary>
        /// 题库授权由发行方制作，本服务器不生成授权
        /// </summary>
        public string CreateLicenseTable(string customernumber)
        {
            // Every call throws NotSupportedException; the customer number is only echoed in the
            // message.
            throw new NotSupportedException("本服务器不生成授权信息，客户编号：" + customernumber);
        }

        private List<JsonObject> BuildProblems(IDBHelper db, List<DataRow> rows)
        {
            List<JsonObject> list = new List<JsonObject>();
            // Returning early keeps the two queries below from being built with an empty IN list.
            if (rows.Count == 0)
            {
                return list;
            }
            List<int> ids = new List<int>();
            foreach (DataRow row in rows)
            {
                ids.Add(Convert.ToInt32(row["ProblemID"]));
            }
            // All page ids go into one IN clause, so content and feature links are read in two
            // queries for the whole page instead of two per problem.
            string idList = Nature.Common.Util.Join(ids);
            DataTable dtContents = new DataTable();
            db.Fill(dtContents, "select ProblemID,ContentID from PROBLEMSCONTENTS where ProblemID in (" + idList + ")");
            DataTable dtFeatures = new DataTable();
            db.Fill(dtFeatures, "select ProblemID,FeatureID,Value from PROBLEMSFEATURES where ProblemID in (" + idList + ")");
            foreach (DataRow row in rows)
            {
                int problemID = Convert.ToInt32(row["ProblemID"]);
                JsonObject p = new JsonObject();
                p.setAttribute("id", problemID);
                p.setAttribute("groupid", Convert.ToInt32(DBUtil.DB2Value(row["ProblemGroupID"], 0)));
                p.setAttribute("details", Text(row["Details"]));
                p.setAttribute("scripts", Text(row["Scripts"]));
                p.setAttribute("directive", Text(row["Directive"]));
                p.setAttribute("problemhierarchy", Text(row["ProblemHierarchy"]));
                p.setAttribute("problemcode", Text(row["ProblemCode"]));
                p.setAttribute("data", Data(row["Data"]));
                p.setAttribute("hash", Hash(row["Hash"]));
                p.setAttribute("problemhash", Text(row["ProblemHash"]));
                p.setAttribute("sn", Text(row["SN"]));
                p.setAttribute("revision", Convert.ToInt32(DBUtil.DB2Value(row["Revision"], 0)));
                p.setAttribute("sort", Convert.ToInt32(DBUtil.DB2Value(row["Sort"], 0)));
                p.setAttribute("lastupdated", Time(row["LastUpdated"]));
                JsonArray contentIDs = new JsonArray();
                // DataTable.Select picks this problem's rows from the batch already loaded; a
                // problem with no links gets an empty contentids array and an empty features list.
                foreach (DataRow r in dtContents.Select("ProblemID=" + problemID))
                {
                    contentIDs.Add(Convert.ToInt32(DBUtil.DB2Value(r["ContentID"], 0)));
                }
                p.setAttribute("contentids", contentIDs);
                List<JsonObject> features = new List<JsonObject>();
                foreach (DataRow r in dtFeatures.Select("ProblemID=" + problemID))
                {
                    JsonObject f = new JsonObject();
                    f.setAttribute("featureid", Convert.ToInt32(DBUtil.DB2Value(r["FeatureID"], 0)));
                    f.setAttribute("value", Convert.ToDouble(DBUtil.DB2Value(r["Value"], 0)));
                    features.Add(f);
                }
                p.setAttribute("features", features);
                list.Add(p);
            }
            return list;
        }

        /// <summary>
        /// 按调用方传入的字段条件（如 {customernumber:"…"}）筛选：数据中有该列的，只留该列值相同的行
        /// </summary>
        private static void FilterRows(DataTable dt, string fieldFilters)
        {
            // A null or empty filter string leaves the table unchanged.
            if (string.IsNullOrEmpty(fieldFilters))
            {
                return;
            }
            // The text must parse to a JSON object; any other JSON value fails the cast.
            JsonObject filters = (JsonObject)JsonTextParser.ParseText(fieldFilters);
            foreach (string field in filters.Keys)
            {
                // dt.Select() returns an array copy of the rows, which lets rows be removed from
                // the table while looping.
                foreach (DataRow row in dt.Select())
                {
                    // Keys naming no column are ignored. Values are compared as strings, so with
                    // {customernumber:"A01"} a row holding A02 is removed and one holding A01
                    // stays.
                    if (dt.Columns.Contains(field) && Text(row[field]) != Convert.ToString(filters.getAttribute(field)))
                    {
                        dt.Rows.Remove(row);
                    }
                }
            }
        }

        private static string Text(object value)
        {
            return Convert.ToString(DBUtil.DB2Value(value, ""));
        }

        private static string Time(object value)
        {
            // DBNull gives an empty string; any other value is written in 24-hour time to the
            // second, without a time zone.
            return value == DBNull.Value ? "" : Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss");
        }

        private static string Hash(object value)
        {
            // Anything that is not a byte array, DBNull included, gives an empty string; bytes
            // become hex text through Convert2Hexstring.
            byte[] bytes = value as byte[];
            return bytes == null ? "" : Nature.Common.Util.Convert2Hexstring(bytes);
        }

        private static string Data(object value)
        {
            byte[] bytes = value as byte[];
            // Binary data is sent as Base64, e.g. bytes 1, 2, 3 become AQID; non-byte values give
            // an empty string.
            return bytes == null ? "" : Convert.ToBase64String(bytes);
        }
    }
}
