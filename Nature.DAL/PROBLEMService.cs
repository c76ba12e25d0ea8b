/*
 * Reads, searches and writes exam problems in the PROBLEM table and its chapter, feature, media
 * and favorite relation tables. Queries are built as SQL text and run through the IDBHelper from
 * DBUtil.GetInstance. Searches work in two steps: GetSearchWhere and GetIDs produce an ordered
 * list of problem IDs, Page trims it, and GetProblemsByIDs loads full rows in that order. Feature
 * values are then copied into dictionaries the caller supplies. Problem text is stored either as
 * XML in DETAILS or as a header plus compressed blob in DATA; GetProblemParams chooses the form on
 * write and GetDetails undoes it on read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Nature.Common;
using Nature.Common.Json;
using Nature.Core;
using Nature.DAL.Util;
using Nature.Model;

namespace Nature.DAL
{
    /// <summary>
    /// 试题服务:PROBLEM 表,以及试题的章节(PROBLEMSCONTENTS)、指标(PROBLEMSFEATURES)、
    /// 媒体(ProblemMediaUsed)关系。JSON 格式的题目存于 DATA(2 字节前导、16 字节课程 SN、压缩数据,
    /// 与 PROBLEMGROUPService 相同),旧的 XML 格式(以 '<' 开头)存于 DETAILS。
    /// </summary>
    public class PROBLEMService
    {
        /// <summary>
        /// Full column list for when problem text is wanted; only rows read with this list get
        /// Details filled by ReadProblem.
        /// </summary>
        private static string COLUMNS_ALL = "p.PROBLEMID,p.PROBLEMGROUPID,p.COURSEID,p.DETAILS,p.DATA,p.SCRIPTS,p.SORT,p.CREATEID,p.LASTUPDATED";
        /// <summary>
        /// Same columns without DETAILS and DATA, so problems loaded with this list keep Details
        /// unset.
        /// </summary>
        private static string COLUMNS_SIMPLE = "p.PROBLEMID,p.PROBLEMGROUPID,p.COURSEID,p.SCRIPTS,p.SORT,p.CREATEID,p.LASTUPDATED";

        #region 读取

        /// <summary>
        /// Maps one result row to a PROBLEM. Nullable columns fall back to 0, an empty string or
        /// DateTime.MinValue through DBUtil.DB2Value, while PROBLEMID is converted directly and
        /// must not be null.
        /// </summary>
        private static PROBLEM ReadProblem(DataRow dr)
        {
            PROBLEM problem = new PROBLEM();
            problem.Problemid = Convert.ToInt32(dr["PROBLEMID"]);
            problem.Problemgroupid = Convert.ToInt32(DBUtil.DB2Value(dr["PROBLEMGROUPID"], 0));
            problem.CourseID = Convert.ToInt32(DBUtil.DB2Value(dr["COURSEID"], 0));
            // The DATA column exists only in COLUMNS_ALL results; reading dr["DATA"] or
            // dr["DETAILS"] on a COLUMNS_SIMPLE row would throw.
            if (dr.Table.Columns.Contains("DATA"))
            {
                problem.Details = GetDetails(dr);
            }
            problem.Scripts = DBUtil.DB2Value(dr["SCRIPTS"], "").ToString();
            problem.Sort = Convert.ToInt32(DBUtil.DB2Value(dr["SORT"], 0));
            problem.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CREATEID"], 0));
            problem.Lastupdated = Convert.ToDateTime(DBUtil.DB2Value(dr["LASTUPDATED"], DateTime.MinValue));
            return problem;
        }

        /// <summary>
        /// DATA 不为空时取 DATA 解出的 JSON,否则取 DETAILS
        /// </summary>
        private static string GetDetails(DataRow dr)
        {
            // DATA takes precedence over DETAILS. AddProblem writes only one of the two, and
            // ModifyProblem sets the unused one to null.
            if (DBNull.Value.Equals(dr["DATA"]))
            {
                return DBUtil.DB2Value(dr["DETAILS"], "").ToString();
            }
            // The 18-byte header written by GetProblemData is stripped by BanksGrantHandler.Decode
            // before the text is decompressed.
            return BanksGrantHandler.Decode((byte[])dr["DATA"]);
        }

        /// <summary>
        /// The select ends in "PROBLEM p " with a trailing space, so sqlWhere can begin directly
        /// with "where" or "order by", or be empty.
        /// </summary>
        private static List<PROBLEM> GetProblems(string sqlWhere, bool loadDetails, params DbParameter[] paras)
        {
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, "select " + (loadDetails ? COLUMNS_ALL : COLUMNS_SIMPLE) + " from PROBLEM p " + sqlWhere, paras);
            List<PROBLEM> list = new List<PROBLEM>();
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(ReadProblem(dr));
            }
            return list;
        }

        /// <summary>
        /// 按ID取试题,保持ids的顺序
        /// </summary>
        private static List<PROBLEM> GetProblemsByIDs(List<int> ids, string sqlWhere)
        {
            // An empty ID list returns before any query is run, since "in ()" is not valid SQL.
            List<PROBLEM> list = new List<PROBLEM>();
            if (ids.Count == 0)
            {
                return list;
            }
            Dictionary<int, PROBLEM> problems = new Dictionary<int, PROBLEM>();
            // sqlWhere is appended after the in list, so it must begin with " and" or be empty;
            // rows it excludes simply do not appear in the result.
            foreach (PROBLEM problem in GetProblems("where p.PROBLEMID in (" + Nature.Common.Util.Join(ids) + ")" + sqlWhere, true))
            {
                problems[problem.Problemid] = problem;
            }
            // Rows come back in database order, so they are keyed by ID and emitted in the order
            // of ids. IDs with no row are skipped, and an ID repeated in ids adds the same PROBLEM
            // object again.
            foreach (int id in ids)
            {
                if (problems.ContainsKey(id))
                {
                    list.Add(problems[id]);
                }
            }
            return list;
        }

        /// <summary>
        /// Reads column 0 of each row as an int and keeps only its first occurrence, so the SQL
        /// order survives deduplication; e.g. rows 5, 3, 5, 7 give [5, 3, 7]. List.Contains makes
        /// this quadratic in the number of rows.
        /// </summary>
        private static List<int> GetIDs(string sql, params DbParameter[] paras)
        {
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, paras);
            List<int> list = new List<int>();
            foreach (DataRow dr in dt.Rows)
            {
                int id = Convert.ToInt32(dr[0]);
                if (!list.Contains(id))
                {
                    list.Add(id);
                }
            }
            return list;
        }

        /// <summary>
        /// Null or empty input gives an empty list. Otherwise each comma piece returned by
        /// DALUtil.CheckIntArray is converted with no deduplication, so a repeated ID stays
        /// repeated.
        /// </summary>
        private static List<int> ToIDs(string ids)
        {
            List<int> list = new List<int>();
            if (!string.IsNullOrEmpty(ids))
            {
                foreach (string id in DALUtil.CheckIntArray(ids).Split(','))
                {
                    list.Add(Convert.ToInt32(id));
                }
            }
            return list;
        }

        /// <summary>
        /// 取分页:从start起limit条,limit小于等于0时取到末尾
        /// </summary>
        private static List<int> Page(List<int> ids, int start, int limit)
        {
            if (start < 0) start = 0;
            if (start >= ids.Count) return new List<int>();
            // Example: with 10 IDs, start 8 and limit 5, 8+5 exceeds 10, so count is 2 and
            // positions 8 and 9 are returned. A start of 10 or more returns an empty list, and a
            // negative start has already been moved to 0.
            int count = (limit <= 0 || start + limit > ids.Count) ? ids.Count - start : limit;
            return ids.GetRange(start, count);
        }

        /// <summary>
        /// 试题某指标的值,无值的试题为0;有多个学科的值时取通用(SUBJECTID=-1)的值
        /// </summary>
        private static Dictionary<int, double> GetFeatureValues(List<int> problemIDs, int featureID)
        {
            // Every requested ID is seeded with 0 first, so problems without this feature still
            // appear in the result.
            Dictionary<int, double> values = new Dictionary<int, double>();
            foreach (int id in problemIDs)
            {
                values[id] = 0;
            }
            if (problemIDs.Count == 0)
            {
                return values;
            }
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // Rows arrive in descending SUBJECTID order and later rows overwrite earlier ones, so
            // the lowest SUBJECTID wins. For example, subject 5 with value 3 followed by subject
            // -1 with value 4 leaves 4.
            string sql = "select PROBLEMID,VALUE from PROBLEMSFEATURES where FEATUREID=@featureid and PROBLEMID in (" + Nature.Common.Util.Join(problemIDs) + ") order by SUBJECTID desc";
            helper.Fill(dt, sql, helper.MakeInParam("featureid", featureID));
            foreach (DataRow dr in dt.Rows)
            {
                values[Convert.ToInt32(dr["PROBLEMID"])] = Convert.ToDouble(DBUtil.DB2Value(dr["VALUE"], 0));
            }
            return values;
        }

        /// <summary>
        /// Overwrites matching keys in the caller's dictionary and keeps its other entries. A null
        /// dictionary means the values are not wanted, and no query is made.
        /// </summary>
        private static void FillFeatureValues(List<PROBLEM> problems, int featureID, Dictionary<int, double> values)
        {
            if (values == null) return;
            List<int> ids = new List<int>();
            foreach (PROBLEM problem in problems) ids.Add(problem.Problemid);
            foreach (KeyValuePair<int, double> pair in GetFeatureValues(ids, featureID))
            {
                values[pair.Key] = pair.Value;
            }
        }

        public static List<PROBLEM> GetAllProblems(bool loadDetails)
        {
            // loadDetails: 是否读取题目内容
            return GetProblems("order by p.PROBLEMID", loadDetails);
        }

        /// <summary>
        /// Returns null when no row has this ID.
        /// </summary>
        public static PROBLEM GetProblem(int id)
        {
            List<PROBLEM> list = GetProblems("where p.PROBLEMID=@problemid", true, DBUtil.GetInstance().MakeInParam("problemid", id));
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// 试题所属课程:题目所在章节的课程,无章节时取题目的COURSEID
        /// </summary>
        public static int GetCourseByProblemID(int problemID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            // top 1 with ascending LEVEL picks the course of the shallowest chapter when the
            // problem sits in several chapters.
            string sql = "select top 1 ct.COURSEID from PROBLEMSCONTENTS pc inner join CONTENT ct on ct.CONTENTID=pc.CONTENTID where pc.PROBLEMID=@problemid order by ct.[LEVEL]";
            object courseID = helper.ExecuteScalar(sql, helper.MakeInParam("problemid", problemID));
            // ExecuteScalar gives null when no chapter row matched and DBNull for a null column.
            // In either case the problem's own COURSEID is used, and a missing value there also
            // ends as 0.
            if (courseID == null || DBNull.Value.Equals(courseID))
            {
                courseID = helper.ExecuteScalar("select COURSEID from PROBLEM where PROBLEMID=@problemid", helper.MakeInParam("problemid", problemID));
            }
            return Convert.ToInt32(DBUtil.DB2Value(courseID, 0));
        }

        public static string GetCourseIDsByProblemIDs(string problemIDsStr)
        {
            // Returns the distinct course IDs of the problems' chapters as a comma string.
            // Problems without chapters contribute nothing, and an empty result gives an empty
            // string.
            string sql = "select distinct ct.COURSEID from PROBLEMSCONTENTS pc inner join CONTENT ct on ct.CONTENTID=pc.CONTENTID where pc.PROBLEMID in (" + DALUtil.CheckIntArray(problemIDsStr) + ")";
            return Nature.Common.Util.Join(GetIDs(sql));
        }

        public static List<PROBLEM> GetProblemByFavoriteID(int favoriteID)
        {
            // Returns every problem saved under this favorite, for any user, in ascending ID order
            // with details loaded.
            return GetProblems("where p.PROBLEMID in (select PROBLEMID from UserProblem where FAVORITEID=@favoriteid) order by p.PROBLEMID", true, DBUtil.GetInstance().MakeInParam("favoriteid", favoriteID));
        }

        /// <summary>
        /// 从试题组中随机取一道当前试题以外的试题
        /// </summary>
        public static PROBLEM GetGroupProblemRandom(string groupids, int ProblemID)
        {
            // order by newid() shuffles the rows, so list[0] is a random problem, but the whole
            // matching set is still loaded with details. Returns null when the groups contain no
            // other problem.
            List<PROBLEM> list = GetProblems("where p.PROBLEMGROUPID in (" + DALUtil.CheckIntArray(groupids) + ") and p.PROBLEMID<>@problemid order by newid()", true, DBUtil.GetInstance().MakeInParam("problemid", ProblemID));
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// 试题组中不在problemids里的第一道试题(按组内顺序)
        /// </summary>
        public static PROBLEM GetGroupProblem(int groupID, string problemids)
        {
            // With no problemids, this returns the group's first problem by SORT and then
            // PROBLEMID; it returns null once every problem has been excluded.
            string sqlWhere = "where p.PROBLEMGROUPID=@groupid";
            if (!string.IsNullOrEmpty(problemids))
            {
                sqlWhere += " and p.PROBLEMID not in (" + DALUtil.CheckIntArray(problemids) + ")";
            }
            List<PROBLEM> list = GetProblems(sqlWhere + " order by p.SORT,p.PROBLEMID", true, DBUtil.GetInstance().MakeInParam("groupid", groupID));
            return list.Count > 0 ? list[0] : null;
        }

        public static List<PROBLEM> GetProblemByGroupIDs(string groupIDs)
        {
            // Ordered by group, then by in-group SORT, then by ID, so each group's problems come
            // out together.
            return GetProblems("where p.PROBLEMGROUPID in (" + DALUtil.CheckIntArray(groupIDs) + ") order by p.PROBLEMGROUPID,p.SORT,p.PROBLEMID", true);
        }

        [Obsolete("请使用方法：GetProblemDetails")]
        public static List<PROBLEM> GetProblemList(string keyword)
        {
            // Searches only by text, with reviseState -1 meaning no revision filter, and loads the
            // hits in search order, newest ID first.
            return GetProblemsByIDs(GetSearchedProblemIDs(keyword, "", "", 0, "", null, null, -1, ""), "");
        }

        public static List<PROBLEM> GetProblemDetails(string problemIDs)
        {
            return GetProblemDetails(problemIDs, false);
        }

        /// <summary>
        /// isAudit: 只取审核通过的试题(审核指标-1的值为最高一级审核分区的值)
        /// </summary>
        public static List<PROBLEM> GetProblemDetails(string problemIDs, bool isAudit)
        {
            // The audit clause starts with " and" because GetProblemsByIDs appends it after its
            // own where clause.
            string sqlWhere = isAudit ? " and p.PROBLEMID in (select PROBLEMID from PROBLEMSFEATURES where FEATUREID=-1 and VALUE=(select max(MINIMUM) from FEATUREPARTITION where FEATUREID=-1))" : "";
            return GetProblemsByIDs(ToIDs(problemIDs), sqlWhere);
        }

        /// <summary>
        /// Returns the same result as GetProblemDetails with the same arguments.
        /// </summary>
        public static List<PROBLEM> GetProblemDetailsByPluginName(string problemIDs, bool isAudit)
        {
            return GetProblemDetails(problemIDs, isAudit);
        }

        public static List<PROBLEM> GetProblemsByContentID(int contentID)
        {
            // The IDs are joined and parsed again so that the chapter's ascending ID order is kept
            // in the loaded list.
            return GetProblemsByProblemIDs(Nature.Common.Util.Join(GetProblemIDsByContentID(contentID)));
        }

        /// <summary>
        /// feature1、feature2:返回各试题指标1(题型)、指标2(分值)的值
        /// </summary>
        public static List<PROBLEM> GetProblemsByContentID(int contentID, Dictionary<int, double> feature1, Dictionary<int, double> feature2)
        {
            return GetProblemsByProblemIDs(Nature.Common.Util.Join(GetProblemIDsByContentID(contentID)), feature1, feature2);
        }

        public static List<PROBLEM> GetProblemsBySearch(string contentIDs, string partitionIDs, Dictionary<int, double> feature1, Dictionary<int, double> feature2)
        {
            return GetProblemsByProblemIDs(Nature.Common.Util.Join(GetProblemIDsBySearch(contentIDs, partitionIDs)), feature1, feature2);
        }

        public static List<PROBLEM> GetProblemsByProblemIDs(string problemIDs)
        {
            return GetProblemsByIDs(ToIDs(problemIDs), "");
        }

        public static List<PROBLEM> GetProblemsByProblemIDs(string problemIDs, Dictionary<int, double> feature1, Dictionary<int, double> feature2)
        {
            // Feature dictionaries are filled only for problems that were actually found; a null
            // dictionary is skipped.
            List<PROBLEM> problems = GetProblemsByProblemIDs(problemIDs);
            FillFeatureValues(problems, 1, feature1);
            FillFeatureValues(problems, 2, feature2);
            return problems;
        }

        public static List<int> GetProblemIDsByContentID(int contentID)
        {
            // A single chapter ID is passed as the content list, with no partition and no filter.
            return GetProblemIDsBySearch(contentID.ToString(), "", "");
        }

        public static List<int> GetProblemIDsByContentID(int contentID, string filterSetting)
        {
            return GetProblemIDsBySearch(contentID.ToString(), "", filterSetting);
        }

        public static List<int> GetProblemIDsByCourseID(int courseID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            // distinct is needed because a problem can sit in several chapters of the same course.
            string sql = "select distinct pc.PROBLEMID from PROBLEMSCONTENTS pc inner join CONTENT ct on ct.CONTENTID=pc.CONTENTID where ct.COURSEID=@courseid order by pc.PROBLEMID";
            return GetIDs(sql, helper.MakeInParam("courseid", courseID));
        }

        public static int GetTotalCount(string contentid, string courseid)
        {
            IDBHelper helper = DBUtil.GetInstance();
            int id;
            // Precedence: a non-empty contentid wins, then a positive numeric courseid, and
            // otherwise all problems are counted. For example, contentid "" with courseid "abc"
            // counts the whole table.
            if (!string.IsNullOrEmpty(contentid))
            {
                return Convert.ToInt32(helper.ExecuteScalar("select count(distinct PROBLEMID) from PROBLEMSCONTENTS where CONTENTID in (" + DALUtil.CheckIntArray(contentid) + ")"));
            }
            if (int.TryParse(courseid, out id) && id > 0)
            {
                string sql = "select count(distinct pc.PROBLEMID) from PROBLEMSCONTENTS pc inner join CONTENT ct on ct.CONTENTID=pc.CONTENTID where ct.COURSEID=@courseid";
                return Convert.ToInt32(helper.ExecuteScalar(sql, helper.MakeInParam("courseid", id)));
            }
            return Convert.ToInt32(helper.ExecuteScalar("select count(*) from PROBLEM"));
        }

        #endregion

        #region 按条件查找

        /// <summary>
        /// 查找条件:contentIDs、partitionIDs 为逗号分隔的ID串(空串不限);filter 为练习安排的XML
        /// (COURSE 下各章节的 ID),或条件JSON {courseID, contentID, features:[{featureid, values 或 min、max}]}。
        /// values 中的数可以是指标值,也可以是该指标的分区ID(值落在分区内)。条件JSON的值作为参数加入 paras。
        /// </summary>
        private static string GetSearchWhere(string contentIDs, string partitionIDs, string filter, List<DbParameter> paras)
        {
            // Starting with "where 1=1" lets every condition here, and the clauses callers append
            // afterwards, be added uniformly as " and ...".
            StringBuilder sqlWhere = new StringBuilder(" where 1=1");
            if (!string.IsNullOrEmpty(contentIDs))
            {
                sqlWhere.Append(" and p.PROBLEMID in (select PROBLEMID from PROBLEMSCONTENTS where CONTENTID in (" + DALUtil.CheckIntArray(contentIDs) + "))");
            }
            if (!string.IsNullOrEmpty(partitionIDs))
            {
                sqlWhere.Append(" and p.PROBLEMID in (select pf.PROBLEMID from PROBLEMSFEATURES pf inner join FEATUREPARTITION fp on fp.FEATUREID=pf.FEATUREID and pf.VALUE>=fp.MINIMUM and pf.VALUE<=fp.MAXIMUM where fp.FEATUREPARTITIONID in (" + DALUtil.CheckIntArray(partitionIDs) + "))");
            }
            // An empty, blank or "NULL" filter returns before paras is touched. That is why
            // callers passing no filter may pass null for paras; a non-empty JSON filter with null
            // paras would throw.
            if (string.IsNullOrEmpty(filter) || filter.Trim().Length == 0 || filter == "NULL")
            {
                return sqlWhere.ToString();
            }
            filter = filter.Trim();
            // A leading '<' selects the XML form. Anything else is parsed as JSON and cast to
            // JsonObject, so a non-object filter throws.
            if (filter.StartsWith("<"))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(filter);
                // //COURSE finds the first COURSE element anywhere in the document, and only its
                // direct element children are read. A child without an ID attribute gives an empty
                // string, which Convert.ToInt32 rejects.
                XmlNode courseNode = doc.DocumentElement.SelectSingleNode("//COURSE");
                List<int> ids = new List<int>();
                if (courseNode != null)
                {
                    foreach (XmlNode node in courseNode.ChildNodes)
                    {
                        if (node is XmlElement)
                        {
                            ids.Add(Convert.ToInt32(((XmlElement)node).GetAttribute("ID")));
                        }
                    }
                }
                // If no chapter IDs were found, the XML filter adds no condition at all instead of
                // excluding every problem.
                if (ids.Count > 0)
                {
                    sqlWhere.Append(" and p.PROBLEMID in (select PROBLEMID from PROBLEMSCONTENTS where CONTENTID in (" + Nature.Common.Util.Join(ids) + "))");
                }
                return sqlWhere.ToString();
            }
            IDBHelper helper = DBUtil.GetInstance();
            JsonObject json = (JsonObject)JsonTextParser.ParseText(filter);
            if (json.ContainsKey("courseID"))
            {
                sqlWhere.Append(" and p.PROBLEMID in (select pc.PROBLEMID from PROBLEMSCONTENTS pc inner join CONTENT ct on ct.CONTENTID=pc.CONTENTID where ct.COURSEID=@search_courseid)");
                // JSON values are bound as parameters named with a search_ prefix instead of being
                // spliced into the SQL text.
                paras.Add(helper.MakeInParam("search_courseid", Convert.ToInt32(json.getAttribute("courseID"))));
            }
            if (json.ContainsKey("contentID"))
            {
                sqlWhere.Append(" and p.PROBLEMID in (select PROBLEMID from PROBLEMSCONTENTS where CONTENTID=@search_contentid)");
                paras.Add(helper.MakeInParam("search_contentid", Convert.ToInt32(json.getAttribute("contentID"))));
            }
            JsonArray features = json.getAttribute("features") as JsonArray;
            if (features != null)
            {
                foreach (object item in features.Items)
                {
                    JsonObject feature = (JsonObject)item;
                    // The suffix is the current parameter count, which grows with every feature,
                    // so each feature gets unique parameter names. For example, with courseID set,
                    // the first range feature uses suffix 1 and adds three parameters, so the next
                    // feature uses suffix 4.
                    string paramSuffix = paras.Count.ToString();
                    paras.Add(helper.MakeInParam("search_feature" + paramSuffix, Convert.ToInt32(feature.getAttribute("featureid"))));
                    string condition;
                    if (feature.ContainsKey("values"))
                    {
                        List<string> values = new List<string>();
                        foreach (string value in Convert.ToString(feature.getAttribute("values")).Split(','))
                        {
                            if (value.Trim().Length > 0)
                            {
                                // Each entry is parsed as a double with invariant culture and
                                // written back the same way, so the list holds only numbers with
                                // '.' as the decimal mark. Empty entries are skipped ("3,,5" gives
                                // 3 and 5), and a non-numeric entry throws.
                                values.Add(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                            }
                        }
                        // 空的 values 表示没有允许的值
                        if (values.Count == 0)
                        {
                            condition = "1=0";
                        }
                        else
                        {
                            string valueList = string.Join(",", values.ToArray());
                            // A value passes if it equals the stored VALUE, or if it is the ID of
                            // a partition of this feature whose MINIMUM..MAXIMUM range contains
                            // the stored VALUE. For example, values "2" matches VALUE 2 or any
                            // value inside partition 2.
                            condition = "(pf.VALUE in (" + valueList + ") or exists (select * from FEATUREPARTITION fp where fp.FEATUREID=pf.FEATUREID and fp.FEATUREPARTITIONID in (" + valueList + ") and pf.VALUE>=fp.MINIMUM and pf.VALUE<=fp.MAXIMUM))";
                        }
                    }
                    else
                    {
                        // Without values, both min and max are read and bound inclusively.
                        condition = "pf.VALUE>=@search_min" + paramSuffix + " and pf.VALUE<=@search_max" + paramSuffix;
                        paras.Add(helper.MakeInParam("search_min" + paramSuffix, Convert.ToDouble(feature.getAttribute("min"), CultureInfo.InvariantCulture)));
                        paras.Add(helper.MakeInParam("search_max" + paramSuffix, Convert.ToDouble(feature.getAttribute("max"), CultureInfo.InvariantCulture)));
                    }
                    // Each feature adds its own in-subquery, so all feature conditions must hold
                    // at once.
                    sqlWhere.Append(" and p.PROBLEMID in (select pf.PROBLEMID from PROBLEMSFEATURES pf where pf.FEATUREID=@search_feature" + paramSuffix + " and " + condition + ")");
                }
            }
            return sqlWhere.ToString();
        }

        public static List<int> GetProblemIDsBySearch(string contentIDs, string partitionIDs)
        {
            return GetProblemIDsBySearch(contentIDs, partitionIDs, "");
        }

        public static List<int> GetProblemIDsBySearch(string contentIDs, string partitionIDs, string filterSetting)
        {
            List<DbParameter> paras = new List<DbParameter>();
            string sqlWhere = GetSearchWhere(contentIDs, partitionIDs, filterSetting, paras);
            // Returns IDs in ascending order, with duplicates removed by GetIDs.
            return GetIDs("select p.PROBLEMID from PROBLEM p" + sqlWhere + " order by p.PROBLEMID", paras.ToArray());
        }

        public static List<int> GetProblemGroupIDsBySearch(string contentIDs, string partitionIDs)
        {
            // Passing null for paras works only because the filter is empty. PROBLEMGROUPID>0
            // leaves out problems whose group is null or not positive.
            return GetIDs("select distinct p.PROBLEMGROUPID from PROBLEM p" + GetSearchWhere(contentIDs, partitionIDs, "", null) + " and p.PROBLEMGROUPID>0 order by p.PROBLEMGROUPID");
        }

        /// <summary>
        /// 组卷用的试题信息表:problemID、problemGroupID、courseID、contentID(最深一级章节)、
        /// contentIDs(所在全部章节,逗号分隔)、featurePartitionID(题型,指标1的分区),
        /// 以及指标1、2和featureIDs中各指标的值 featurevalue{指标ID}
        /// </summary>
        public static DataTable GetProblemInfoBySearch(string contentIDs, string partitionIDs, string SearchStr, List<int> featureIDs)
        {
            List<DbParameter> paras = new List<DbParameter>();
            string sqlWhere = GetSearchWhere(contentIDs, partitionIDs, SearchStr, paras);
            // Features 1 and 2 are always included, and extra IDs are added once each, so each
            // feature gets exactly one featurevalue column.
            List<int> features = new List<int>() { 1, 2 };
            if (featureIDs != null)
            {
                foreach (int featureID in featureIDs)
                {
                    if (!features.Contains(featureID)) features.Add(featureID);
                }
            }
            DataTable result = new DataTable();
            result.Columns.Add("problemID", typeof(int));
            result.Columns.Add("problemGroupID", typeof(int));
            result.Columns.Add("courseID", typeof(int));
            result.Columns.Add("contentID", typeof(int));
            result.Columns.Add("contentIDs", typeof(string));
            result.Columns.Add("featurePartitionID", typeof(int));
            foreach (int featureID in features)
            {
                result.Columns.Add("featurevalue" + featureID, typeof(double));
            }

            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // The left joins give one row per problem and chapter, or a single row with a null
            // chapter. The order puts each problem's deepest chapter first.
            helper.Fill(dt, "select p.PROBLEMID,p.PROBLEMGROUPID,p.COURSEID,pc.CONTENTID,ct.COURSEID as CONTENTCOURSEID from PROBLEM p left join PROBLEMSCONTENTS pc on pc.PROBLEMID=p.PROBLEMID left join CONTENT ct on ct.CONTENTID=pc.CONTENTID"
                + sqlWhere + " order by p.PROBLEMID,ct.[LEVEL] desc", paras.ToArray());
            Dictionary<int, DataRow> rows = new Dictionary<int, DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                int problemID = Convert.ToInt32(dr["PROBLEMID"]);
                DataRow row;
                // The first row for a problem creates its result row. Because of the LEVEL desc
                // order, contentID is the deepest chapter, and courseID falls back to that
                // chapter's course when PROBLEM.COURSEID is null.
                if (!rows.TryGetValue(problemID, out row))
                {
                    row = result.NewRow();
                    row["problemID"] = problemID;
                    row["problemGroupID"] = DBUtil.DB2Value(dr["PROBLEMGROUPID"], 0);
                    row["courseID"] = DBNull.Value.Equals(dr["COURSEID"]) ? DBUtil.DB2Value(dr["CONTENTCOURSEID"], 0) : dr["COURSEID"];
                    row["contentID"] = DBUtil.DB2Value(dr["CONTENTID"], 0);
                    row["contentIDs"] = "";
                    result.Rows.Add(row);
                    rows.Add(problemID, row);
                }
                // contentIDs grows by one entry for each joined chapter, deepest first. For
                // example, chapter 12 at level 3 and chapter 4 at level 1 give "12,4".
                if (!DBNull.Value.Equals(dr["CONTENTID"]))
                {
                    string ids = row["contentIDs"].ToString();
                    row["contentIDs"] = (ids.Length == 0 ? "" : ids + ",") + dr["CONTENTID"];
                }
            }

            DataTable dtValues = new DataTable();
            // The same where text and parameters are reused inside the sub-select, so the value
            // query covers exactly the searched problems.
            helper.Fill(dtValues, "select pf.PROBLEMID,pf.FEATUREID,pf.VALUE from PROBLEMSFEATURES pf where pf.FEATUREID in (" + Nature.Common.Util.Join(features)
                + ") and pf.PROBLEMID in (select p.PROBLEMID from PROBLEM p" + sqlWhere + ") order by pf.SUBJECTID desc", paras.ToArray());
            foreach (DataRow dr in dtValues.Rows)
            {
                DataRow row;
                // Values overwrite in descending SUBJECTID order, so the lowest SUBJECTID's value
                // remains, as in GetFeatureValues. A feature with no row stays DBNull in its
                // column.
                if (rows.TryGetValue(Convert.ToInt32(dr["PROBLEMID"]), out row))
                {
                    row["featurevalue" + dr["FEATUREID"]] = dr["VALUE"];
                }
            }

            DataTable dtPartitions = new DataTable();
            helper.Fill(dtPartitions, "select FEATUREPARTITIONID,MINIMUM,MAXIMUM from FEATUREPARTITION where FEATUREID=1");
            foreach (DataRow row in result.Rows)
            {
                // Problems without a feature 1 value keep featurePartitionID null. Otherwise the
                // first feature 1 partition, in query order, whose inclusive range holds the value
                // is used, with null bounds read as 0.
                if (DBNull.Value.Equals(row["featurevalue1"])) continue;
                double value = Convert.ToDouble(row["featurevalue1"]);
                foreach (DataRow fp in dtPartitions.Rows)
                {
                    if (value >= Convert.ToDouble(DBUtil.DB2Value(fp["MINIMUM"], 0)) && value <= Convert.ToDouble(DBUtil.DB2Value(fp["MAXIMUM"], 0)))
                    {
                        row["featurePartitionID"] = fp["FEATUREPARTITIONID"];
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// contentText:题目内容包含的文字;subid:学科;author:创建人的用户名或姓名;startTime、lastTime:修改时间范围;
        /// reviseState:-1 不限,0 未修订过,其他 修订过;problemkeywords:关键字
        /// </summary>
        public static List<int> GetSearchedProblemIDs(string contentText, string contentIDs, string courseid, int subid, string author, DateTime? startTime, DateTime? lastTime, int reviseState, string problemkeywords)
        {
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> paras = new List<DbParameter>();
            bool searchText = !string.IsNullOrEmpty(contentText);
            // DETAILS and DATA are selected only when text must be matched, because that match
            // runs in memory. GetSearchWhere receives no filter, so null paras is fine, and the
            // later clauses bind into the local paras list.
            string sql = "select p.PROBLEMID" + (searchText ? ",p.DETAILS,p.DATA" : "") + " from PROBLEM p" + GetSearchWhere(contentIDs, "", "", null);
            int courseID;
            if (int.TryParse(courseid, out courseID) && courseID > 0)
            {
                sql += " and p.PROBLEMID in (select pc.PROBLEMID from PROBLEMSCONTENTS pc inner join CONTENT ct on ct.CONTENTID=pc.CONTENTID where ct.COURSEID=@courseid)";
                paras.Add(helper.MakeInParam("courseid", courseID));
            }
            if (subid > 0)
            {
                sql += " and p.PROBLEMID in (select PROBLEMID from PROBLEMSFEATURES where SUBJECTID=@subid)";
                paras.Add(helper.MakeInParam("subid", subid));
            }
            if (!string.IsNullOrEmpty(author))
            {
                sql += " and p.CREATEID in (select USERID from USERINFO where NAME=@author or CHINESENAME=@author)";
                paras.Add(helper.MakeInParam("author", author));
            }
            if (startTime.HasValue)
            {
                sql += " and p.LASTUPDATED>=@startTime";
                paras.Add(helper.MakeInParam("startTime", startTime.Value));
            }
            if (lastTime.HasValue)
            {
                sql += " and p.LASTUPDATED<=@lastTime";
                paras.Add(helper.MakeInParam("lastTime", lastTime.Value));
            }
            if (reviseState == 0)
            {
                sql += " and p.PROBLEMID not in (select PROBLEMID from ProblemHistory)";
            }
            else if (reviseState > 0)
            {
                sql += " and p.PROBLEMID in (select PROBLEMID from ProblemHistory)";
            }
            if (!string.IsNullOrEmpty(problemkeywords))
            {
                sql += " and p.PROBLEMID in (select PROBLEMID from ProblemExt where KEYWORDS like @keywords)";
                // The keyword is wrapped in % for a substring LIKE match; any % or _ inside it
                // also act as wildcards.
                paras.Add(helper.MakeInParam("keywords", "%" + problemkeywords + "%"));
            }
            DataTable dt = new DataTable();
            // Newest IDs come first, and GetSearchInfo pages in this order.
            helper.Fill(dt, sql + " order by p.PROBLEMID desc", paras.ToArray());
            List<int> list = new List<int>();
            foreach (DataRow dr in dt.Rows)
            {
                // 题目内容多为压缩存储,文字在解出后比较
                if (!searchText || GetDetails(dr).Contains(contentText))
                {
                    // A row is kept when no text was given, or when its decoded text contains
                    // contentText in a case-sensitive ordinal match.
                    list.Add(Convert.ToInt32(dr["PROBLEMID"]));
                }
            }
            return list;
        }

        public static List<int> GetSearchedProblemIDs(string contentText, string contentIDs, string courseid, int subid, string author, DateTime? startTime, DateTime? lastTime, int reviseState, string problemkeywords, string PluginName)
        {
            // The extra last argument is not used.
            return GetSearchedProblemIDs(contentText, contentIDs, courseid, subid, author, startTime, lastTime, reviseState, problemkeywords);
        }

        public static List<PROBLEM> GetSearchInfo(string contentText, string contentid, string courseid, int limit, int start, int subid, string author, DateTime? startTime, DateTime? lastTime)
        {
            // Paging runs on the full ID list in memory, and only the problems of the requested
            // page are then loaded.
            List<int> ids = GetSearchedProblemIDs(contentText, contentid, courseid, subid, author, startTime, lastTime, -1, "");
            return GetProblemsByIDs(Page(ids, start, limit), "");
        }

        /// <summary>
        /// 符合查找条件的试题数
        /// </summary>
        public static int GetPageCount(string contentText, string contentid, string courseid, string problemkeywords)
        {
            // Counts by running the full search, including in-memory text matching, and then
            // discarding the IDs.
            return GetSearchedProblemIDs(contentText, contentid, courseid, 0, "", null, null, -1, problemkeywords).Count;
        }

        #endregion

        #region 错题、收藏

        /// <summary>
        /// 用户练习中答错的试题;greaterThan、lessThan 为答题时间的范围(可为空)
        /// </summary>
        private static List<int> GetErrorProblemIDs(int userID, string contentIDs, string partitionIDs, string greaterThan, string lessThan)
        {
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> paras = new List<DbParameter>();
            paras.Add(helper.MakeInParam("userid", userID));
            // The sub-select opened here stays open so the optional time bounds can be added
            // inside it; the final ") order by" closes it. pr.[Right]=0 selects wrong answers from
            // any of the user's practices.
            string sql = "select p.PROBLEMID from PROBLEM p" + GetSearchWhere(contentIDs, partitionIDs, "", null)
                + " and p.PROBLEMID in (select pr.PROBLEMID from PracticeResult pr inner join Practice pt on pt.PRACTICEID=pr.PRACTICEID where pt.USERID=@userid and pr.[Right]=0";
            DateTime time;
            // Strings that DateTime.TryParse rejects, including empty ones, leave that end of the
            // range unbounded.
            if (DateTime.TryParse(greaterThan, out time))
            {
                sql += " and pr.LASTUPDATED>=@greaterThan";
                paras.Add(helper.MakeInParam("greaterThan", time));
            }
            if (DateTime.TryParse(lessThan, out time))
            {
                sql += " and pr.LASTUPDATED<=@lessThan";
                paras.Add(helper.MakeInParam("lessThan", time));
            }
            return GetIDs(sql + ") order by p.PROBLEMID", paras.ToArray());
        }

        public static List<int> GetErrorProblemIDs(int userID)
        {
            return GetErrorProblemIDs(userID, "", "", "", "");
        }

        public static List<int> GetErrorProblemIDs(int userID, string contentIDs)
        {
            return GetErrorProblemIDs(userID, contentIDs, "", "", "");
        }

        public static int GetErrorCount(int userID, string contentIDs, string partitionIDs, string greaterThan, string lessThan)
        {
            // Counts by loading the full matching ID list.
            return GetErrorProblemIDs(userID, contentIDs, partitionIDs, greaterThan, lessThan).Count;
        }

        /// <summary>
        /// feature1、feature2:返回各试题指标1(题型)、指标2(分值)的值
        /// </summary>
        public static List<PROBLEM> GetErrorProblems(int userID, string contentIDs, string partitionIDs, int start, int limit, string greaterThan, string lessThan, Dictionary<int, int> feature1, Dictionary<int, double> feature2)
        {
            List<PROBLEM> problems = GetProblemsByIDs(Page(GetErrorProblemIDs(userID, contentIDs, partitionIDs, greaterThan, lessThan), start, limit), "");
            if (feature1 != null)
            {
                // feature1 holds ints, so the double values are gathered in a temporary dictionary
                // and converted. Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5
                // becomes 4.
                Dictionary<int, double> values = new Dictionary<int, double>();
                FillFeatureValues(problems, 1, values);
                foreach (KeyValuePair<int, double> pair in values)
                {
                    feature1[pair.Key] = Convert.ToInt32(pair.Value);
                }
            }
            FillFeatureValues(problems, 2, feature2);
            return problems;
        }

        /// <summary>
        /// 用户收藏的试题,favoriteID 小于等于0时取全部收藏
        /// </summary>
        public static List<PROBLEM> GetMarkProblems(int favoriteID, int userID, string partitionIDs, string contentIDs, int limit, int start, Dictionary<int, double> feature1)
        {
            IDBHelper helper = DBUtil.GetInstance();
            string sql = "select p.PROBLEMID from PROBLEM p" + GetSearchWhere(contentIDs, partitionIDs, "", null)
                + " and p.PROBLEMID in (select PROBLEMID from UserProblem where USERID=@userid" + (favoriteID > 0 ? " and FAVORITEID=@favoriteid" : "") + ") order by p.PROBLEMID";
            // The favoriteid parameter is supplied only when the SQL refers to it.
            List<int> ids = favoriteID > 0 ? GetIDs(sql, helper.MakeInParam("userid", userID), helper.MakeInParam("favoriteid", favoriteID)) : GetIDs(sql, helper.MakeInParam("userid", userID));
            List<PROBLEM> problems = GetProblemsByIDs(Page(ids, start, limit), "");
            FillFeatureValues(problems, 1, feature1);
            return problems;
        }

        #endregion

        #region 统计

        /// <summary>
        /// 试题被试卷使用的次数:PROBLEMID、UsedCount
        /// </summary>
        public static DataTable GetProblemUseCount(int courseID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            // Counts only problems in the course's chapters; a problem never used in a paper has
            // no row.
            string sql = "select pu.PROBLEMID,count(*) as UsedCount from PaperProblemUsed pu where pu.PROBLEMID in "
                + "(select pc.PROBLEMID from PROBLEMSCONTENTS pc inner join CONTENT ct on ct.CONTENTID=pc.CONTENTID where ct.COURSEID=@courseid) group by pu.PROBLEMID";
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("courseid", courseID));
            return dt;
        }

        public static DataTable GetProblemUseCount()
        {
            DataTable dt = new DataTable();
            DBUtil.GetInstance().Fill(dt, "select PROBLEMID,count(*) as UsedCount from PaperProblemUsed group by PROBLEMID");
            return dt;
        }

        /// <summary>
        /// 云题库统计:各课程的试题数及作答统计(ProblemUsedTotal)
        /// </summary>
        public static DataTable GetCloudProblemStat()
        {
            // The left join keeps problems with no ProblemUsedTotal row and counts them with zero
            // users and zero right answers, grouped by the problem's own COURSEID.
            string sql = "select p.COURSEID,count(*) as ProblemCount,sum(isnull(pu.TotalUserCount,0)) as TotalUserCount,sum(isnull(pu.RightCount,0)) as RightCount "
                + "from PROBLEM p left join ProblemUsedTotal pu on pu.PROBLEMID=p.PROBLEMID group by p.COURSEID";
            DataTable dt = new DataTable();
            DBUtil.GetInstance().Fill(dt, sql);
            return dt;
        }

        #endregion

        #region 增删改

        /// <summary>
        /// DATA 列的内容:2 字节前导(0 表示压缩、随机数)、课程 SN(无课程时为新的 GUID)、压缩的题目
        /// </summary>
        private static byte[] GetProblemData(string details, int courseID)
        {
            // Util.Compress produces GZip over UTF-16, which is the format that
            // BanksGrantHandler.Decode reads when the first header byte is not 2.
            byte[] data = Nature.Common.Util.Compress(details);
            byte[] head = new byte[2];
            Guid guid = Guid.NewGuid();
            if (courseID > 0)
            {
                // The course SN must parse as a GUID, otherwise the Guid constructor throws.
                guid = new Guid(COURSEService.GetCourseById(courseID).SN);
            }
            // ToByteArray always gives 16 bytes, so the header plus the SN is 18 bytes, the length
            // Decode skips.
            byte[] bin = guid.ToByteArray();
            head[0] = 0;
            // The second byte is random in 0..126; Decode reads only the first byte.
            head[1] = (byte)new Random().Next(127);

            byte[] hf = new byte[head.Length + bin.Length + data.Length];
            head.CopyTo(hf, 0);
            bin.CopyTo(hf, head.Length);
            data.CopyTo(hf, head.Length + bin.Length);
            return hf;
        }

        /// <summary>
        /// 题目内容的参数:XML 存 DETAILS,JSON 存 DATA;HASH 为散列的字节,PROBLEMHASH 为其十六进制串
        /// </summary>
        private static List<DbParameter> GetProblemParams(IDBHelper helper, PROBLEM problem, out bool isXml)
        {
            // Null text is treated as empty, so it is hashed as empty text and, not starting with
            // '<', is stored in DATA.
            string details = problem.Details ?? "";
            // The hash covers the text before compression, so identical text always gives the same
            // HASH despite the random header byte.
            byte[] hash = GetProblemHash(details);
            isXml = details.StartsWith("<");
            List<DbParameter> paras = new List<DbParameter>();
            paras.Add(helper.MakeInParam("PROBLEMGROUPID", DBUtil.GetNull(problem.Problemgroupid)));
            paras.Add(helper.MakeInParam("COURSEID", DBUtil.GetNull(problem.CourseID)));
            paras.Add(helper.MakeInParam("SCRIPTS", DBUtil.GetNull(problem.Scripts)));
            paras.Add(helper.MakeInParam("SORT", problem.Sort));
            paras.Add(helper.MakeInParam("HASH", hash));
            paras.Add(helper.MakeInParam("PROBLEMHASH", Nature.Common.Util.Convert2Hexstring(hash)));
            // Only one content parameter is created; callers use isXml to name the matching column
            // in their SQL.
            paras.Add(isXml ? helper.MakeInParam("DETAILS", details) : helper.MakeInParam("DATA", GetProblemData(details, problem.CourseID)));
            return paras;
        }

        public static int AddProblem(PROBLEM problem)
        {
            IDBHelper helper = DBUtil.GetInstance();
            bool isXml;
            List<DbParameter> paras = GetProblemParams(helper, problem, out isXml);
            paras.Add(helper.MakeInParam("CREATEID", DBUtil.GetNull(problem.CreateID)));
            string column = isXml ? "DETAILS" : "DATA";
            // The column name chosen from isXml must match the parameter name GetProblemParams
            // created.
            string sql = "insert into PROBLEM (PROBLEMGROUPID,COURSEID,SCRIPTS,SORT,HASH,PROBLEMHASH," + column + ",CREATEID,CREATED,LASTUPDATED,SN) "
                + "values (@PROBLEMGROUPID,@COURSEID,@SCRIPTS,@SORT,@HASH,@PROBLEMHASH,@" + column + ",@CREATEID,getdate(),getdate(),newid())";
            // The appended SELECT @@IDENTITY makes ExecuteScalar return the new PROBLEMID.
            sql += " SELECT @@IDENTITY";
            return Convert.ToInt32(helper.ExecuteScalar(sql, paras.ToArray()));
        }

        /// <summary>
        /// 修改试题;modifyUserID 大于0时把修改前的内容记入 ProblemHistory
        /// </summary>
        public static bool ModifyProblem(PROBLEM problem, int modifyUserID, string modifyReason)
        {
            IDBHelper helper = DBUtil.GetInstance();
            if (modifyUserID > 0)
            {
                // The old text must be read before the update below, or BEFOREDETAILS would
                // receive the new content. REVISION is one more than the problem's existing
                // history rows, so two earlier revisions give 3.
                PROBLEM before = GetProblem(problem.Problemid);
                string historySql = "insert into ProblemHistory (PROBLEMID,REVISION,DETAILS,BEFOREDETAILS,MODIFYUSERID,MODIFYDATE,MODIFYREASON) "
                    + "select @PROBLEMID,count(*)+1,@DETAILS,@BEFOREDETAILS,@MODIFYUSERID,getdate(),@MODIFYREASON from ProblemHistory where PROBLEMID=@PROBLEMID";
                helper.ExecuteNonQuery(historySql,
                    helper.MakeInParam("PROBLEMID", problem.Problemid),
                    helper.MakeInParam("DETAILS", DBUtil.GetNull(problem.Details)),
                    helper.MakeInParam("BEFOREDETAILS", DBUtil.GetNull(before == null ? null : before.Details)),
                    helper.MakeInParam("MODIFYUSERID", modifyUserID),
                    helper.MakeInParam("MODIFYREASON", DBUtil.GetNull(modifyReason)));
            }
            bool isXml;
            List<DbParameter> paras = GetProblemParams(helper, problem, out isXml);
            paras.Add(helper.MakeInParam("PROBLEMID", problem.Problemid));
            // The content column that is not written is set to null, so GetDetails cannot read
            // stale DATA after the text switches to XML.
            string sql = "update PROBLEM set PROBLEMGROUPID=@PROBLEMGROUPID,COURSEID=@COURSEID,SCRIPTS=@SCRIPTS,SORT=@SORT,HASH=@HASH,PROBLEMHASH=@PROBLEMHASH,"
                + (isXml ? "DETAILS=@DETAILS,DATA=null" : "DATA=@DATA,DETAILS=null") + ",LASTUPDATED=getdate() where PROBLEMID=@PROBLEMID";
            return helper.ExecuteNonQuery(sql, paras.ToArray()) > 0;
        }

        [Obsolete("请使用ModifyProblem方法")]
        public static bool ModifyDetails(string Details, string ProblemCode)
        {
            IDBHelper helper = DBUtil.GetInstance();
            // Matches by PROBLEMCODE and writes DETAILS only; DATA is left as it is, and
            // GetDetails reads DATA first whenever it is set.
            string sql = "update PROBLEM set DETAILS=@DETAILS,LASTUPDATED=getdate() where PROBLEMCODE=@PROBLEMCODE";
            return helper.ExecuteNonQuery(sql, helper.MakeInParam("DETAILS", Details), helper.MakeInParam("PROBLEMCODE", ProblemCode)) > 0;
        }

        public static bool ModifyData(byte[] Data, int ProblemID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            // Data must already carry the 18-byte header that Decode expects; HASH is not changed
            // here.
            string sql = "update PROBLEM set DATA=@DATA,LASTUPDATED=getdate() where PROBLEMID=@PROBLEMID";
            return helper.ExecuteNonQuery(sql, helper.MakeInParam("DATA", Data), helper.MakeInParam("PROBLEMID", ProblemID)) > 0;
        }

        public static bool ModifyHash(byte[] Hash, int ProblemID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            string sql = "update PROBLEM set HASH=@HASH,PROBLEMHASH=@PROBLEMHASH where PROBLEMID=@PROBLEMID";
            // Stores the raw hash bytes and their lowercase hex form together, so the two columns
            // stay in step.
            return helper.ExecuteNonQuery(sql, helper.MakeInParam("HASH", Hash), helper.MakeInParam("PROBLEMHASH", Nature.Common.Util.Convert2Hexstring(Hash)),
                helper.MakeInParam("PROBLEMID", ProblemID)) > 0;
        }

        /// <summary>
        /// 设置试题所在的试题组及组内顺序
        /// </summary>
        public static bool ModifyProblemGroup(int problemID, int problemGroupID, int sort)
        {
            IDBHelper helper = DBUtil.GetInstance();
            string sql = "update PROBLEM set PROBLEMGROUPID=@PROBLEMGROUPID,SORT=@SORT where PROBLEMID=@PROBLEMID";
            return helper.ExecuteNonQuery(sql, helper.MakeInParam("PROBLEMGROUPID", DBUtil.GetNull(problemGroupID)), helper.MakeInParam("SORT", sort),
                helper.MakeInParam("PROBLEMID", problemID)) > 0;
        }

        /// <summary>
        /// 保存试题用到的媒体(试题组用负的组ID)
        /// </summary>
        public static bool SaveProblemsMedia(int problemid, List<string> image_list)
        {
            IDBHelper helper = DBUtil.GetInstance();
            // Existing links are deleted first, so the list replaces the old set. Empty and
            // repeated hashes are skipped, and true is returned whatever was inserted.
            helper.ExecuteNonQuery("delete from ProblemMediaUsed where PROBLEMID=@PROBLEMID", helper.MakeInParam("PROBLEMID", problemid));
            List<string> saved = new List<string>();
            if (image_list != null)
            {
                foreach (string hash in image_list)
                {
                    if (string.IsNullOrEmpty(hash) || saved.Contains(hash)) continue;
                    helper.ExecuteNonQuery("insert into ProblemMediaUsed (PROBLEMID,MEDIAHASH) values (@PROBLEMID,@MEDIAHASH)",
                        helper.MakeInParam("PROBLEMID", problemid), helper.MakeInParam("MEDIAHASH", hash));
                    saved.Add(hash);
                }
            }
            return true;
        }

        /// <summary>
        /// 删除试题及其章节、指标、媒体、收藏记录
        /// </summary>
        public static bool DelProblems(string problemIds)
        {
            // Null or empty input returns false without running any query.
            if (string.IsNullOrEmpty(problemIds))
            {
                return false;
            }
            string ids = DALUtil.CheckIntArray(problemIds);
            StringBuilder sql = new StringBuilder();
            // Relation rows are deleted first in one batch, then the PROBLEM rows. The result
            // reflects only whether any PROBLEM row was deleted.
            foreach (string table in new string[] { "PROBLEMSCONTENTS", "PROBLEMSFEATURES", "ProblemsFeatures_Multi", "ProblemMediaUsed", "UserProblem" })
            {
                sql.AppendLine("delete from " + table + " where PROBLEMID in (" + ids + ")");
            }
            IDBHelper helper = DBUtil.GetInstance();
            helper.ExecuteNonQuery(sql.ToString());
            return helper.ExecuteNonQuery("delete from PROBLEM where PROBLEMID in (" + ids + ")") > 0;
        }

        public static bool DelProblems(String[] problemIDs)
        {
            // Joins the array with commas and takes the string path, where DALUtil.CheckIntArray
            // processes the IDs.
            return DelProblems(string.Join(",", problemIDs));
        }

        public static bool DelProblem(int problemId)
        {
            return DelProblems(problemId.ToString());
        }

        /// <summary>
        /// 复制试题(连同指标、媒体)到章节
        /// </summary>
        public static bool CopyProblems(string problemIDs, int contentID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            foreach (int problemID in ToIDs(problemIDs))
            {
                // The copy takes the target chapter's course and gets new CREATED, LASTUPDATED and
                // SN values. All other listed columns, including DATA and HASH, are copied as
                // stored.
                string sql = "insert into PROBLEM (PROBLEMGROUPID,COURSEID,DETAILS,SCRIPTS,DIRECTIVE,PROBLEMHIERARCHY,DATA,HASH,PROBLEMHASH,SORT,CREATEID,CREATED,LASTUPDATED,SN) "
                    + "select PROBLEMGROUPID,(select COURSEID from CONTENT where CONTENTID=@CONTENTID),DETAILS,SCRIPTS,DIRECTIVE,PROBLEMHIERARCHY,DATA,HASH,PROBLEMHASH,SORT,CREATEID,getdate(),getdate(),newid() "
                    + "from PROBLEM where PROBLEMID=@PROBLEMID SELECT @@IDENTITY";
                object newID = helper.ExecuteScalar(sql, helper.MakeInParam("CONTENTID", contentID), helper.MakeInParam("PROBLEMID", problemID));
                // When the insert yields no ID, the relation copy for that problem is skipped and
                // the loop moves on.
                if (newID == null || DBNull.Value.Equals(newID)) continue;
                // Features, multi-value features and media links are copied from the source
                // problem, but only the target chapter is linked, not the source's chapters.
                sql = "insert into PROBLEMSFEATURES (PROBLEMID,FEATUREID,SUBJECTID,VALUE) select @NEWID,FEATUREID,SUBJECTID,VALUE from PROBLEMSFEATURES where PROBLEMID=@PROBLEMID\n"
                    + "insert into ProblemsFeatures_Multi (PROBLEMID,FEATUREID,VALUE) select @NEWID,FEATUREID,VALUE from ProblemsFeatures_Multi where PROBLEMID=@PROBLEMID\n"
                    + "insert into ProblemMediaUsed (PROBLEMID,MEDIAHASH) select @NEWID,MEDIAHASH from ProblemMediaUsed where PROBLEMID=@PROBLEMID\n"
                    + "insert into PROBLEMSCONTENTS (PROBLEMID,CONTENTID) values (@NEWID,@CONTENTID)";
                helper.ExecuteNonQuery(sql, helper.MakeInParam("NEWID", Convert.ToInt32(newID)), helper.MakeInParam("PROBLEMID", problemID), helper.MakeInParam("CONTENTID", contentID));
            }
            return true;
        }

        /// <summary>
        /// 把试题移到章节:去掉原来的章节,课程改为章节的课程
        /// </summary>
        public static bool MoveProblems(string strProblemIDs, int contentID)
        {
            if (string.IsNullOrEmpty(strProblemIDs))
            {
                return false;
            }
            string ids = DALUtil.CheckIntArray(strProblemIDs);
            // All chapter links of the problems are replaced by a single link to the target, and
            // only IDs present in PROBLEM get the new link.
            string sql = "delete from PROBLEMSCONTENTS where PROBLEMID in (" + ids + ")\n"
                + "insert into PROBLEMSCONTENTS (PROBLEMID,CONTENTID) select PROBLEMID,@CONTENTID from PROBLEM where PROBLEMID in (" + ids + ")\n"
                + "update PROBLEM set COURSEID=(select COURSEID from CONTENT where CONTENTID=@CONTENTID) where PROBLEMID in (" + ids + ")";
            IDBHelper helper = DBUtil.GetInstance();
            return helper.ExecuteNonQuery(sql, helper.MakeInParam("CONTENTID", contentID)) > 0;
        }

        /// <summary>
        /// 把一个章节的试题全部移到另一个章节
        /// </summary>
        public static bool MoveProblems(int sourceContentID, int targetContentID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            List<int> inTarget = GetProblemIDsByContentID(targetContentID);
            string sql = string.Empty;
            if (inTarget.Count > 0)
            {
                // 目标章节已有的试题只去掉原章节的关系
                sql = "delete from PROBLEMSCONTENTS where CONTENTID=@SOURCE and PROBLEMID in (" + Nature.Common.Util.Join(inTarget) + ")\n";
            }
            // Without the delete above, problems already in the target would end up with two
            // identical (problem, target) links after this update.
            sql += "update PROBLEMSCONTENTS set CONTENTID=@TARGET where CONTENTID=@SOURCE";
            helper.ExecuteNonQuery(sql, helper.MakeInParam("SOURCE", sourceContentID), helper.MakeInParam("TARGET", targetContentID));
            return true;
        }

        /// <summary>
        /// 锁定试题:在lockToDate之前该学科不再使用此题(ProblemLock)
        /// </summary>
        public static bool LockProblem(int problemID, int subjectID, DateTime lockToDate)
        {
            IDBHelper helper = DBUtil.GetInstance();
            // Deleting before inserting keeps one lock row per problem and subject, so a later
            // call replaces the date.
            string sql = "delete from ProblemLock where PROBLEMID=@PROBLEMID and SUBJECTID=@SUBJECTID\n"
                + "insert into ProblemLock (PROBLEMID,SUBJECTID,LOCKTODATE) values (@PROBLEMID,@SUBJECTID,@LOCKTODATE)";
            return helper.ExecuteNonQuery(sql, helper.MakeInParam("PROBLEMID", problemID), helper.MakeInParam("SUBJECTID", subjectID), helper.MakeInParam("LOCKTODATE", lockToDate)) > 0;
        }

        #endregion

        #region 题目数据

        /// <summary>
        /// 题目的散列:题目文本(UTF-8)的 MD5
        /// </summary>
        public static byte[] GetProblemHash(string problem)
        {
            // Null is hashed as empty text. The result is the 16 raw MD5 bytes that
            // GetProblemParams stores in HASH and, as hex, in PROBLEMHASH.
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(problem ?? ""));
            }
        }

        /// <summary>
        /// 把旧的题目XML转换为JSON,题目中的图片存入媒体池,arrProblemMedia 返回其散列;无法转换时返回空串
        /// </summary>
        public static string GetProblemJsonData(string details, out List<string> arrProblemMedia)
        {
            return DBUpdater.GetProblemJsonData(details, out arrProblemMedia);
        }

        #endregion
    }
}
