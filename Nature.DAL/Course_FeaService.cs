/*
 * Links courses to feature partitions through the COURSESFEATUREPARTITIONS table, reads the
 * FEATURE, FEATUREPARTITION and FeatureFormat rows reached through those links, and adds or
 * removes links. The methods are static and keep no state between calls: a query method gets a
 * helper from DBUtil.GetInstance(), builds SQL text, binds values with MakeInParam, fills a
 * DataTable and maps it row by row into model objects or ID lists. Write and check methods turn an
 * affected-row count or a COUNT(*) into a bool. A feature is reached from a course by joining
 * FEATURE.FEATUREID to FEATUREPARTITION.FEATUREID and FEATUREPARTITION.FeaturePartitionID to the
 * link table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.Model;
using Nature.DAL.Util;
namespace Nature.DAL
{
    public class Course_FeaService
    {
        /// <summary>
        /// 获取所有课程分区
        /// </summary>
        /// <returns></returns>
        public static List<COURSESFEATUREPARTITIONS> GetAllCourseFeaturePartitions()
        {
            // Columns are read by position below (0 weight, 1 last updated, 2 course, 3
            // partition), so reordering this select list changes which property gets which value.
            String sql = "select DEFAULTWEIGHT,LASTUPDATED, COURSEID,FEATUREPARTITIONID from COURSESFEATUREPARTITIONS";

            List<COURSESFEATUREPARTITIONS> coursePartitions = new List<COURSESFEATUREPARTITIONS>();
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, sql);
            foreach (DataRow row in dataTable.Rows)
            {
                COURSESFEATUREPARTITIONS course = new COURSESFEATUREPARTITIONS();
                // The weight is parsed from its text form under the current culture; a DBNull
                // becomes an empty string and float.Parse then throws FormatException.
                course.Defaultweight = float.Parse(row[0].ToString());
                // Convert.ToDateTime and Convert.ToInt32 throw InvalidCastException when the
                // column holds DBNull, so each link row must have these columns filled.
                course.Lastupdated = Convert.ToDateTime(row[1]);
                course.CourseID = Convert.ToInt32(row[2]);
                course.FeaturepartitionID = Convert.ToInt32(row[3]);
                coursePartitions.Add(course);
            }
            return coursePartitions;
        }
        /// <summary>
        /// 根据课程ID获取课程下所有分区
        /// </summary>
        /// <param name="couid"></param>
        /// <returns></returns>
        public static List<COURSESFEATUREPARTITIONS> GetCourseFeaturePartitionsByCouID(int couid)
        {
            // Same mapping as GetAllCourseFeaturePartitions, limited to one course; an unknown
            // course ID gives an empty list, not null.
            String sql = "select DEFAULTWEIGHT,LASTUPDATED,COURSEID,FEATUREPARTITIONID from COURSESFEATUREPARTITIONS where COURSEID=@COURSEID";

            List<COURSESFEATUREPARTITIONS> coursePartitions = new List<COURSESFEATUREPARTITIONS>();
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, sql, new DbParameter[] { helper.MakeInParam("COURSEID", couid) });
            foreach (DataRow row in dataTable.Rows)
            {
                COURSESFEATUREPARTITIONS course = new COURSESFEATUREPARTITIONS();
                course.Defaultweight = float.Parse(row[0].ToString());
                course.Lastupdated = Convert.ToDateTime(row[1]);
                course.CourseID = Convert.ToInt32(row[2]);
                course.FeaturepartitionID = Convert.ToInt32(row[3]);
                coursePartitions.Add(course);
            }
            return coursePartitions;
        }
        /// <summary>
        /// 根据课程 获取维度ID
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static List<int> GetFeatureIDsByCouID(int courseid)
        {
            // DISTINCT is needed because a course linked to several partitions of one feature
            // would otherwise yield that FeatureID once per linked partition.
            String sql = "SELECT DISTINCT a.FeatureID FROM FEATURE a, FEATUREPARTITION b,COURSESFEATUREPARTITIONS c WHERE a.FEATUREID=b.FEATUREID AND b.FeaturePartitionID=c.Featurepartitionid AND c.CourseID=@courseid";
            IDBHelper helper = DBUtil.GetInstance();
            List<int> featureList = new List<int>();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, sql, new DbParameter[] { helper.MakeInParam("courseid", courseid) });
            foreach (DataRow row in dataTable.Rows)
            {
                // The direct (int) unbox only works when the column comes back as a 32-bit
                // integer; any other numeric type throws InvalidCastException, unlike the
                // Convert.ToInt32 used in GetCourseDic.
                featureList.Add((int)row[0]);
            }
            return featureList;
        }
        /// <summary>
        /// 取得课程维度
        /// </summary>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static List<int> GetCourseDic(int featureID)
        {
            // Runs the same join in reverse: it lists each course that has at least one partition
            // belonging to the given feature, once per course.
            String sql = "SELECT DISTINCT c.CourseID FROM FEATURE a, FEATUREPARTITION b,COURSESFEATUREPARTITIONS c WHERE ";
            sql += " a.FEATUREID=b.FEATUREID AND b.FeaturePartitionID=c.Featurepartitionid AND a.FeatureID = @featureID";
            IDBHelper helper = DBUtil.GetInstance();
            List<int> featureList = new List<int>();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, sql, new DbParameter[] { helper.MakeInParam("featureID", featureID) });
            foreach (DataRow row in dataTable.Rows)
            {
                featureList.Add(Convert.ToInt32(row[0]));
            }
            return featureList;
        }
        /// <summary>
        /// 根据课程查询其维度
        /// </summary>
        /// <param name="couid"></param>
        /// <returns></returns>
        public static List<FEATURE> GetFeaturesByCouID(int couid, Boolean onlyPositiveIDs)
        {
            // The format's name is aliased to FeatureFormatName so it does not clash with the
            // feature's own NAME column; both are read by name further down.
            String sql = "SELECT distinct a.FeatureID,a.[NAME],a.Type,a.FEATUREFORMATID,a.MINIMUM,a.MAXIMUM,a.DEFAULTVALUE,"
                            + "d.[Name] as FeatureFormatName,d.Format,d.FeatureFormatID ";
            sql += " FROM FEATURE a, FEATUREPARTITION b,COURSESFEATUREPARTITIONS c,FeatureFormat d";
            sql += " WHERE a.FEATUREID=b.FEATUREID AND b.FeaturePartitionID=c.Featurepartitionid And a.FeatureFormatID=d.FeatureFormatID AND c.CourseID=@courseid ";
            // With onlyPositiveIDs set, features whose ID is zero or negative are left out; the
            // list is then sorted by feature type, ascending.
            if (onlyPositiveIDs) { sql += " AND a.featureid>0 "; }
            sql += "order by a.type asc";
            IDBHelper helper = DBUtil.GetInstance();
            List<FEATURE> featureList = new List<FEATURE>();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, sql, new DbParameter[] { helper.MakeInParam("courseid", couid) });
            foreach (DataRow row in dataTable.Rows)
            {
                FEATURE feature = new FEATURE();
                feature.FeatureID = Convert.ToInt32(row[0]);
                feature.Name = row[1].ToString();
                feature.Type = Convert.ToInt32(row[2]);
                // Minimum, Maximum and DefaultValue go through their text form, so a DBNull in any
                // of them throws FormatException for the whole call.
                feature.Minimum = float.Parse(row[4].ToString());
                feature.Maximum = float.Parse(row[5].ToString());
                feature.DefaultValue = float.Parse(row[6].ToString());
                int.Parse(row[3].ToString());

                Nature.Model.FEATUREFORMAT featureformat = new FEATUREFORMAT();
                // The join requires a.FeatureFormatID to equal d.FeatureFormatID, so both
                // format-ID columns hold the same value in every row.
                featureformat.FeatureformatID = Convert.ToInt32(row["FeatureFormatID"]);
                featureformat.Name = row["FeatureFormatName"].ToString();
                featureformat.Format = row["Format"].ToString();
                feature.Featureformat = featureformat;

                featureList.Add(feature);
            }
            return featureList;
        }
        /// <summary>
        /// 根据课程查询其维度
        /// </summary>
        /// <param name="couid"></param>
        /// <returns></returns>
        public static List<FEATURE> GetFeaturesByCouID(int couid)
        {
          // Returns every linked feature, including those with zero or negative IDs.
          return  GetFeaturesByCouID(couid,false);
        }
        /// <summary>
        /// 根据课程和维度ID查询分区Id集合
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static List<int> GetFeaturePartitionIDsByCouID(int courseid, int featureID)
        {
            // Gives only the IDs of the same partitions that GetFeaturePartitionsByCouID returns:
            // partitions of the feature that are also linked to the course.
            String sql = "SELECT featurepartitionid FROM FEATUREPARTITION WHERE FEATUREPARTITIONID IN (SELECT FEATUREPARTITIONID FROM COURSESFEATUREPARTITIONS WHERE COURSEID = @courseid) AND FEATUREID = @featureID";
            IDBHelper helper = DBUtil.GetInstance();
            List<int> FPIDs = new List<int>();
            DataTable dataTable = new DataTable();
            DbParameter[] dbParameter = new DbParameter[] { 
                helper.MakeInParam("courseid", courseid),
                helper.MakeInParam("featureID",featureID)
            };
            helper.Fill(dataTable, sql, dbParameter);
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // The same strict (int) unbox as in GetFeatureIDsByCouID applies to the
                    // partition ID column.
                    FPIDs.Add((int)row[0]);
                }
                return FPIDs;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 根据课程和维度ID查询分区集合
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static List<FEATUREPARTITION> GetFeaturePartitionsByCouID(int courseid, int featureID)
        {
            // Loads the partitions without the ExtProperties column.
            return GetFeaturePartitionsByCouID(courseid, featureID, false);
        }
           /// <summary>
        /// 根据课程和维度ID查询分区集合
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static List<FEATUREPARTITION> GetFeaturePartitionsByCouID(int courseid, int featureID,bool isLoadExt)
        {
            // The feature is fetched once before the query, even when no partition matches, and
            // the same FEATURE instance is assigned to every returned partition.
            FEATURE feature = FEATUREService.GetFeature(featureID);
            // ExtProperties is added to the select list only when isLoadExt is true; reading
            // row["ExtProperties"] without it would throw ArgumentException because the column
            // would not exist.
            String sql = "SELECT FEATUREPARTITIONID,FEATUREPARTITIONNUMBER,MINIMUM "
                        + "  ,MAXIMUM,NAME,DESCRIPTION,LASTUPDATED,FEATUREID"+(isLoadExt?",ExtProperties":"")+"  FROM FEATUREPARTITION WHERE FEATUREPARTITIONID IN "
                        + "(SELECT FEATUREPARTITIONID FROM COURSESFEATUREPARTITIONS WHERE COURSEID = @courseid) AND FEATUREID = @featureID";
            IDBHelper helper = DBUtil.GetInstance();
            List<FEATUREPARTITION> fpList = new List<FEATUREPARTITION>();
            DataTable dataTable = new DataTable();
            DbParameter[] dbParameter = new DbParameter[] { 
                helper.MakeInParam("courseid", courseid),
                helper.MakeInParam("featureID",featureID)
            };
            helper.Fill(dataTable, sql, dbParameter);
            foreach (DataRow row in dataTable.Rows)
            {
                FEATUREPARTITION fp = new FEATUREPARTITION();
                // Columns are read by name; DataTable falls back to a case-insensitive match, so
                // "FeaturepartitionNumber" finds FEATUREPARTITIONNUMBER.
                fp.FeaturepartitionID = Convert.ToInt32(row["FEATUREPARTITIONID"]);
                fp.FeaturepartitionNumber = Convert.ToInt32(row["FeaturepartitionNumber"]);
                fp.Minimum = float.Parse(row["Minimum"].ToString());
                fp.Maximum = float.Parse(row["Maximum"].ToString());
                if (isLoadExt)
                {
                    // The raw column value and an empty-string fallback go through
                    // DBUtil.DB2Value, and the result is stored as text.
                    fp.ExtProperties = DBUtil.DB2Value(row["ExtProperties"], "").ToString();
                }
                fp.Name = row["Name"].ToString();
                fp.Description = row["Description"].ToString();
                fp.Lastupdated = Convert.ToDateTime(row["Lastupdated"]);
                fp.Feature = feature;
                fpList.Add(fp);
            }
            return fpList;
        }
        /// <summary>
        /// 判断某个分区是否已经存在当前课程下
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featurepartitionid"></param>
        /// <returns></returns>
        public static Boolean CheckCourseFeaturePartitionExist(int courseid, int featurepartitionid)
        {
            // Counts the rows for this course and partition pair; any count above zero gives true,
            // so one row or several both count as present.
            String sql = "select count(*) from COURSESFEATUREPARTITIONS where courseid =@courseid "
                            + " and featurepartitionid = @featurepartitionid";
            IDBHelper helper = DBUtil.GetInstance();
            if (Convert.ToInt32(helper.ExecuteScalar(sql, new DbParameter[] { 
                helper.MakeInParam("courseid", courseid),
                helper.MakeInParam("featurepartitionid", featurepartitionid)
            })) > 0)
            {
                return true;
            }
            return false;
        }
        public static List<int> GetFeaturePartitionIDs(String keptPartitionIDs, int courseid)
        {
            // keptPartitionIDs is a comma-separated ID list placed into the SQL text after
            // DALUtil.CheckIntArray, while courseid is bound as a parameter. The result is the
            // course's partitions outside that list, minus partitions of features marked
            // [system]=1 with type 1. Example: kept "3,5" on a course linked to 3, 5 and 7 returns
            // [7], unless 7 belongs to such a system feature.
            String sql = "select featurepartitionid from COURSESFEATUREPARTITIONS where featurepartitionid not in ("
                        + DALUtil.CheckIntArray(keptPartitionIDs) + ") and courseid = @courseid and featurepartitionid not in (select featurepartitionid from featurepartition";
            // Partitions of system features of type 1 are never listed, so callers never remove
            // them through this list.
            sql += " where featureid in (select featureid from feature where [system]=1 and type = 1))";
            List<int> featurePartitionIDs = new List<int>();
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, sql, new DbParameter[] { helper.MakeInParam("courseid", courseid) });
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    featurePartitionIDs.Add((int)row[0]);
                }
                return featurePartitionIDs;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 根据Course ID和Feature Type查找对应的分区
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featureType"></param>
        /// <returns></returns>
        public static List<int> GetFeaturePartitionIDsByFeatureType(int courseid, int featureType)
        {
            // The \n\r pairs are only whitespace inside the SQL. The query goes from link row to
            // partition to feature so it can filter on the feature's Type.
            String sql = "select cfp.FeaturePartitionID from CoursesFeaturePartitions cfp \n\r"
                +" inner join FeaturePartition fp on cfp.FeaturePartitionID=fp.FeaturePartitionID inner join Feature f on f.FeatureID=fp.FeatureID \n\r"
                + " where cfp.CourseID=@courseid and f.Type=@featuretype";
            List<int> featurePartitionIDs = new List<int>();
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, sql, new DbParameter[] { helper.MakeInParam("courseid", courseid),
            helper.MakeInParam("featuretype",featureType)});
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // Each link row yields one entry; AddCourseFeaturePartitions' existence check
                    // keeps a pair from being linked twice through this class.
                    featurePartitionIDs.Add((int)row[0]);
                }
                return featurePartitionIDs;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 添加课程分区信息
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="featurepartitionID"></param>
        /// <param name="defaultweight"></param>
        /// <returns></returns>
        public static Boolean AddCourseFeaturePartitions(int courseID, int featurepartitionID, float defaultweight)
        {
            // The IF NOT EXISTS guard skips the insert when the pair is already linked; nothing is
            // then affected, the count is not above zero and the method returns false rather than
            // throwing.
            string sql = " if not exists (select * from COURSESFEATUREPARTITIONS where COURSEID=@COURSEID and FEATUREPARTITIONID=@FEATUREPARTITIONID)" + Environment.NewLine;
            // Only course, partition and weight are written; LASTUPDATED is left to whatever the
            // table supplies.
            sql += " insert into COURSESFEATUREPARTITIONS (COURSEID,FEATUREPARTITIONID,DEFAULTWEIGHT) values (@COURSEID,@FEATUREPARTITIONID,@DEFAULTWEIGHT)";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbParameter ={
                helper.MakeInParam("COURSEID",courseID),
                helper.MakeInParam("FEATUREPARTITIONID",featurepartitionID),
                helper.MakeInParam("DEFAULTWEIGHT",defaultweight)
            };
            if (helper.ExecuteNonQuery(sql, dbParameter) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 根据课程ID删除当前课程及维度信息
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static Boolean DelCourseFeaturePartitionByCouID(int courseid)
        {
            // Removes every partition link of the course; returns false when the course had none.
            string sql = "delete from COURSESFEATUREPARTITIONS where COURSEID=@COURSEID";
            IDBHelper helper = DBUtil.GetInstance();
            if (helper.ExecuteNonQuery(sql, new DbParameter[] {helper.MakeInParam("COURSEID",courseid)
            }) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 根据维度ID删除课程维度信息
        /// </summary>
        /// <param name="featurepartitionid"></param>
        /// <returns></returns>
        public static Boolean DelCourseFeaturePartitionByFeaID(int featurepartitionid)
        {
            // Unlinks the partition from all courses at once; false when it was linked to none.
            string sql = "delete from COURSESFEATUREPARTITIONS where FEATUREPARTITIONID=@FEATUREPARTITIONID";
            IDBHelper helper = DBUtil.GetInstance();
            if (helper.ExecuteNonQuery(sql, new DbParameter[] {helper.MakeInParam("FEATUREPARTITIONID",featurepartitionid)
            }) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 删除当前课程中相应维度信息
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featurepartitionid"></param>
        /// <returns></returns>
        public static Boolean DelCourseFeaturePartitions(int courseid, int featurepartitionid)
        {
            // Removes the single course and partition pair; false when that pair did not exist.
            string sql = "delete from COURSESFEATUREPARTITIONS where FEATUREPARTITIONID=@FEATUREPARTITIONID and COURSEID=@COURSEID";
            IDBHelper helper = DBUtil.GetInstance();
            if (helper.ExecuteNonQuery(sql, new DbParameter[] {
                helper.MakeInParam("COURSEID",courseid),helper.MakeInParam("FEATUREPARTITIONID",featurepartitionid)
            }) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Counts the course's links excluding two groups: partitions of [system]=1 type-1 features
        /// and partitions of any feature whose type equals the type argument. Example with type=2:
        /// links to a system type-1 partition, a type-2 partition and a type-3 partition leave a
        /// count of 1, so the result is true.
        /// </summary>
        public static Boolean checkPartitionByCouID(int courseID, int type)
        {
            String sql = "select count(*) from coursesfeaturepartitions where featurepartitionid not in ";
            sql += " (select featurepartitionid from featurepartition where featureid in (select featureid from feature where ";
            sql += " [system]=1 and type = 1)  or featureid in (select featureid from feature where type = @type)) and courseid =@courseID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] { helper.MakeInParam("type", type), helper.MakeInParam("courseID", courseID) };
            if (Convert.ToInt32(helper.ExecuteScalar(sql, parameters)) > 0)
            {
                return true;
            }
            return false;
        }
        public static Boolean DelCou_ParByCouID(int courseID, int type)
        {
            // Deletes exactly the links that checkPartitionByCouID counts, using the same
            // exclusion filter, so both queries must be changed together to stay in step.
            String sql = "delete from coursesfeaturepartitions where featurepartitionid not in ";
            sql += " (select featurepartitionid from featurepartition where featureid in (select featureid from feature ";
            sql += " where [system]=1 and type = 1) or featureid in (select featureid from feature where type = @type)";
            sql += " )and courseid =@courseID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] { helper.MakeInParam("type", type), helper.MakeInParam("courseID", courseID) };
            if (helper.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 课程删除时删除自定义的维度与分区下的习题关联（已停用）
        /// </summary>
        /// <param name="courseid">课程ID</param>
        /// <param name="featurePartionID">分区集</param>
        /// <returns></returns>
        [Obsolete]
        public static Boolean DelProblemsFeaturesByFP(int courseid, int featurePartionID)
        {
            // Does nothing in the database and always returns false; the Obsolete attribute makes
            // the compiler warn at each call site.
            return false;
        }

    }
}
