/*
 * Reads and writes per-problem feature values kept in problemsfeatures and in the multi-valued
 * ProblemsFeatures_Multi table, and builds statistics that place each value into a
 * featurepartition range and then count problems or sum feature 2 values by partition, content,
 * course or creator. Every method is static and fetches its own helper from DBUtil.GetInstance(),
 * so no state is shared between calls and they can be made in any order. Across the queries, a row
 * with subjectid -1 applies to every subject, while a row with a positive subjectid applies to
 * that subject only; most reads accept both. Id lists arrive as comma-separated strings that go
 * through DALUtil.CheckIntArray and are spliced into the SQL text, while single ids are passed as
 * parameters. Many readers catch exceptions and return 0 (or -1) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Nature.Common;
using Nature.DAL.Util;
using Nature.Model;

namespace Nature.DAL
{
    /// <summary>
    /// Has no fields, so its methods share nothing except the database they query.
    /// </summary>
    public class Pro_FeaService
    {

        /// <summary>
        /// 检查试题是否涉密
        /// </summary>
        /// <param name="subID">学科</param>
        /// <param name="problemID">试题ID</param>
        /// <returns></returns>
        public static bool checkProblemSensitive(int subID, int problemID)
        {
            // 试题涉密，并且学科是这堂课涉密的学科或者课程所有学科都涉密
            string sql = @"select count(*) from problemsfeatures where featureid =3 and (subjectid =-1 or subjectid = @subID)" +
                         "and problemid = @proID";

            IDBHelper helper = DBUtil.GetInstance();
            var args = new[]
            {
                helper.MakeInParam("subID", subID),
                helper.MakeInParam("proID", problemID)
            };
            // Any feature 3 row for the problem counts, whether it is the subject-wide -1 row or
            // the row for subID. For example, a problem with only a row for another subject gives
            // a count of 0 and the method returns false.
            if (Convert.ToInt32(helper.ExecuteScalar(sql, args)) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取试题属性
        /// </summary>
        /// <param name="subid"></param>
        /// <param name="problemID"></param>
        /// <returns></returns>
        public static Dictionary<int, double> GetProblemFeatures(int subid, int problemID)
        {
            string sqlstr = string.Empty;
            IDBHelper helper = DBUtil.GetInstance();
            // When there is no positive subject, it is resolved through a chain: the problem's
            // first content link, then that content's course, then the course's keysubjectid. That
            // value becomes the subject used by the main query below.
            if (subid <= 0) //学科id为0时候；试题库试题属性获取
            {
                sqlstr = "select keysubjectid from course where courseid=(select distinct courseid from content where contentid =(select top 1 contentid from problemscontents where problemid=@problemid))";
                // The result is cast directly to int. If the problem has no content link, the
                // scalar is null and the cast throws, so the caller gets an exception instead of a
                // fallback subject.
                subid = (int)helper.ExecuteScalar(sqlstr, helper.MakeInParam("problemid", problemID));
            }

            sqlstr =
                "select featureid,value  from PROBLEMSFEATURES where PROBLEMID=@problemid and (subjectid=-1 or subjectid=@subjectid)";
            // Ordering by subjectid puts the -1 row of each feature ahead of the subject's own
            // row, because resolved subjects are positive. In the loop, the later specific row
            // then overwrites the generic one. Example: rows (3, -1, 0.5) and (3, 7, 0.8) with
            // subid 7 give pro_fea[3] = 0.8.
            sqlstr += " order by featureid, subjectid";
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr, helper.MakeInParam("problemid", problemID), helper.MakeInParam("subjectid", subid));
            Dictionary<int, double> pro_fea = new Dictionary<int, double>();
            // The loop uses indexer assignment rather than Add, so a repeated featureid replaces
            // the earlier value instead of throwing.
            foreach (DataRow dr in dt.Rows)
            {
                //按索引赋值，学科专属值覆盖通用值
                pro_fea[Convert.ToInt32(dr["featureid"])] = Convert.ToDouble(dr["value"]);
            }
            return pro_fea;
        }

        /// <summary>
        /// Groups ProblemsFeatures_Multi rows into one list of values per FeatureID. Example: rows
        /// (5, 1), (5, 3), (6, 2) give {5: [1, 3], 6: [2]}. A problem with no rows gets an empty
        /// dictionary. The order of values within one feature is whatever the database returns,
        /// because the query orders only by FeatureID.
        /// </summary>
        public static Dictionary<int, List<double>> GetProblemFeatures_multi(int problemID)
        {
            string sqlstr = string.Empty;
            IDBHelper helper = DBUtil.GetInstance();

            sqlstr = "select FeatureID,Value  from ProblemsFeatures_Multi where ProblemID=@problemid order by FeatureID";
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr, helper.MakeInParam("problemid", problemID));
            Dictionary<int, List<double>> pro_feas = new Dictionary<int, List<double>>();
            List<double> feaMulitList = new List<double>();
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    //使用通用的Add方法
                    if (pro_feas.ContainsKey(Convert.ToInt32(dr["FeatureID"])))
                    {
                        // The list already stored in the dictionary is appended to in place, so it
                        // does not have to be stored again.
                        feaMulitList = pro_feas[Convert.ToInt32(dr["FeatureID"])];
                        feaMulitList.Add(Convert.ToDouble(dr["value"]));
                    }
                    else
                    {
                        feaMulitList = new List<double>();
                        feaMulitList.Add(Convert.ToDouble(dr["value"]));
                        pro_feas.Add(Convert.ToInt32(dr["FeatureID"]), feaMulitList);
                    }
                }
            }
            else
            {
                return pro_feas;
            }
            return pro_feas;
        }

        /// <summary>
        /// Returns the first row found for the problem and feature, whatever its subjectid. There
        /// is no ORDER BY, so when both a -1 row and a subject row exist, either one may come back.
        /// Returns null when no row exists. Both the value and the subject are parsed from their
        /// string form.
        /// </summary>
        public static PROBLEMSFEATURES GetProblemFeatures(int subid, int proid, int feaid)
        {
            string sqlstr = "select value ,SUBJECTID from PROBLEMSFEATURES where PROBLEMID=@proid and FEATUREID=@feaid";
            IDBHelper helper = DBUtil.GetInstance();
            PROBLEMSFEATURES feaValue = new PROBLEMSFEATURES();
            using (IDataReader reader = helper.ExecuteReader(sqlstr, helper.MakeInParam("proid", proid), helper.MakeInParam("feaid", feaid)))
            {
                if (reader.Read())
                {
                    feaValue.Value = float.Parse(reader[0].ToString());
                    feaValue.SubjectID = int.Parse(reader[1].ToString());
                    reader.Close();
                    reader.Dispose();
                    return feaValue;
                }
                else
                {
                    reader.Close();
                    reader.Dispose();
                    return null;
                }

            }
        }

        /// <summary>
        /// 获取试题属性统计集合
        /// </summary>
        /// <param name="searchParam"></param>
        public static DataTable GetContentsTotal(Dictionary<string, string> searchParam)
        {
            // For feature 1 rows whose value lies in a partition's inclusive range [minimum,
            // maximum], counts the problems and sums their feature 2 values, grouped by partition
            // and linked content. Each matching feature 2 row and each content link multiplies the
            // joined rows. A problem with two feature 2 rows is therefore counted twice, and its
            // score is added twice.
            StringBuilder sqlstr = new StringBuilder();
            sqlstr.AppendLine(@" select fp.featurepartitionid,fp.[name],pc.CONTENTID,count(pf.problemid) as TotalCount ,sum(pfMark.value) as TotalSum");
            sqlstr.AppendLine(@" from problemsfeatures as pf");
            sqlstr.AppendLine(@" inner join problemsfeatures as pfMark on pfMark.featureid = 2 and pfMark.problemid = pf.problemid");
            sqlstr.AppendLine(@" inner join PROBLEMSCONTENTS pc on pc.PROBLEMID = pf.PROBLEMID");
            sqlstr.AppendLine("inner join featurepartition as fp on pf.featureid = fp.featureid");
            sqlstr.AppendLine(@" where pf.featureid = 1");
            sqlstr.AppendLine(@" and pf.value >= fp.minimum and pf.value <= fp.maximum");
            sqlstr.AppendLine(@" and(pf.subjectid = -1 or pf.subjectid = -1)");
            #region 过滤查询条件
            // Only the key "filter_ContentIDs" has an effect; every other key in searchParam is
            // ignored. An empty value is replaced by "0", so the IN list is never empty and the
            // filter keeps only problems linked to content id 0.
            foreach (KeyValuePair<string, string> paraPair in searchParam)
            {
                if (paraPair.Key.Equals("filter_ContentIDs"))
                {
                    string currentValue = paraPair.Value;
                    if (string.IsNullOrEmpty(currentValue))
                    {
                        currentValue = "0";
                    }
                    sqlstr.AppendLine(@" and pf.problemid in (select problemid from problemscontents where contentid  in(" +
                             DALUtil.CheckIntArray(currentValue) + @" ) )");
                }
            }
            #endregion
            sqlstr.AppendLine(@" group by fp.featurepartitionid,fp.[name],pc.CONTENTID order by fp.featurepartitionid");
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr.ToString());
            return dt;
        }

        /// <summary>
        /// 获取课程目录下 试题总分值
        /// </summary>
        /// <param name="contentid">教材目录ID</param>
        /// <returns></returns>
        public static double GetTotalValues(int contentid)
        {
            string sqlstr = "select sum(value) from problemsfeatures as pfs inner join problemscontents pcs on pfs.problemid = pcs.problemid  ";
            sqlstr += "where pcs.contentid = @contentid and pfs.featureid = 2 group by pcs.contentid";
            IDBHelper helper = DBUtil.GetInstance();
            try
            {
                return Convert.ToDouble(helper.ExecuteScalar(sqlstr, helper.MakeInParam("contentid", contentid)));
            }
            catch
            {
                // Other failures, such as a database error or a value that cannot be converted,
                // also end up as 0. The caller cannot tell them apart from a real total of 0.
                return 0d;
            }
        }

        /// <summary>
        /// 根据课程ID返回这门课下某知识点下的试题总分
        /// </summary>
        /// <param name="courseid">课程ID</param>
        /// <returns></returns>
        public static double GetTotalValuesByCourseID(int courseid)
        {
            string sqlstr = "select sum(value) from problemsfeatures as pfs inner join problemscontents as pcs on pfs.problemid = pcs.problemid";
            sqlstr += " where pcs.contentid in (select contentid from content where courseid = @courseid and parentcontentid = 0) and pfs.featureid = 2";
            IDBHelper helper = DBUtil.GetInstance();
            try
            {
                return Convert.ToDouble(helper.ExecuteScalar(sqlstr, helper.MakeInParam("courseid", courseid)));
            }
            catch
            {
                return 0d;
            }
        }



        /// <summary>
        /// 属性取值
        /// </summary>
        /// <param name="proid">试题id</param>
        /// <param name="feaid">属性id</param>
        /// <returns>属性值</returns>
        public static float GetValue(int proid, int feaid)
        {
            // Takes the first row for the problem and feature, with no subject filter and no
            // ordering. If several subject rows exist, any one of them may be returned. Returns 0
            // when no row exists, which looks the same as a stored 0.
            string sqlstr = "select [value] from PROBLEMSFEATURES where PROBLEMID=@proid and FEATUREID=@feaid";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader reader = helper.ExecuteReader(sqlstr, helper.MakeInParam("proid", proid), helper.MakeInParam("feaid", feaid)))
            {
                if (reader.Read())
                {
                    float returnValue = float.Parse(reader[0].ToString());
                    reader.Close();
                    reader.Dispose();
                    return returnValue;
                }
                else
                {
                    reader.Close();
                    reader.Dispose();
                    return 0;
                }

            }
        }


        /// <summary>
        /// 保存试题属性
        /// </summary>
        /// <param name="problemid">试题id</param>
        /// <param name="featureid">属性id</param>
        /// <param name="subjectid">学科id</param>
        /// <param name="value">属性值</param>
        /// <returns></returns>
        public static bool SaveProblemFeature(int problemid, int featureid, int subjectid, double value)
        {
            // Upserts one row in a single batch, keyed by (problemid, featureid, subjectid). If
            // the row exists its value is updated, otherwise a new row is inserted. The -1 row and
            // each subject row are separate keys, so saving for subject 7 never touches the -1
            // row.
            string sqlstr = "if exists(select problemid from problemsfeatures where problemid=@problemid and featureid=@featureid and subjectid=@subjectid)\n\r" + //update
                                   "   update problemsfeatures set value=@value where problemid=@problemid and featureid=@featureid and subjectid=@subjectid\n\r" +
                                   "else\n\r" + //insert
                                   "insert into problemsfeatures (problemid,featureid,subjectid,value) values(@problemid,@featureid,@subjectid,@value)";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("PROBLEMID", problemid),
                helper.MakeInParam("FEATUREID", featureid),
                helper.MakeInParam("SUBJECTID", subjectid),
                helper.MakeInParam("VALUE", value)
            };
            // The affected-row count comes from whichever branch ran, update or insert, so a
            // successful save reports at least 1.
            if (helper.ExecuteNonQuery(sqlstr, pams) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 修改试题某个属性的最大值
        /// </summary>
        /// <param name="featureid">属性id</param>
        /// <param name="newValue">新属性值</param>
        /// <param name="oldValue">原属性值</param>
        /// <returns></returns>
        public static bool ModifyProblemFeature(int featureid, double newValue, double oldValue)
        {
            // Rewrites every row of the feature, across all problems and subjects, whose value
            // exactly equals oldValue. Example: featureid 1, oldValue 5, newValue 4 changes every
            // 5 to 4. Returns false when no row held oldValue.
            string sqlstr =
                "update problemsfeatures set value=@value where value=@Maxvalue and featureid=@featureid";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("FEATUREID", featureid),
                helper.MakeInParam("VALUE", newValue),
                helper.MakeInParam("Maxvalue",oldValue)
            };
            if (helper.ExecuteNonQuery(sqlstr, pams) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 保存一道试题属性（多选属性）
        /// </summary>
        /// <param name="problemid">试题ID</param>
        /// <param name="featureid">属性ID</param>
        /// <param name="values">属性值</param>
        /// <returns></returns>
        public static bool SaveProblemFeaturesMulti(int problemid, int featureid, double[] values)
        {
            // Replaces the whole value set in one batch. The existing rows for the problem and
            // feature are deleted first, then one insert is appended per element of values. The
            // numbers are written into the SQL as literal text, while the ids stay as parameters.
            string sqlstr = "delete from ProblemsFeatures_Multi where problemid=@problemid and featureid=@featureid\n";
            foreach (var key in values)
            {
                sqlstr += @"insert into ProblemsFeatures_Multi (PROBLEMID,FEATUREID,VALUE,LastUpdated) values (@problemid,@featureid," + key + ",getdate())" + '\n';
            }
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("problemid", problemid),
                helper.MakeInParam("featureid", featureid)
            };
            // The result is true if any delete or insert affected rows. An empty values array runs
            // only the delete, so clearing a feature that had no rows returns false.
            if (helper.ExecuteNonQuery(sqlstr, pams) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 通过多个试题ID获取同一属性下的属性值
        /// </summary>
        /// <param name="featureID">属性ID</param>
        /// <param name="problemIDs">试题IDs</param>
        /// <returns></returns>
        public static DataTable GetFeatureValuesByProblemIDs(int featureID, string problemIDs)
        {
            // For each listed problem, returns the partition that contains its value for featureID
            // (inclusive on both ends), one of its level-0 contents, and its feature 1, 2 and 3
            // values as value1 to value3. The feature 4 join only filters. A problem missing any
            // of features 1 to 4, or missing a level-0 content, is dropped. Several subject rows
            // or content links give several result rows.
            string sqlstr = @"select pf.problemid,pf.value,fp.FEATUREPARTITIONID,fp.NAME,ct.contentid,pf1.value as value1,pf2.value as value2,pf3.value as value3 from problemsfeatures pf " +
                            "\ninner join featurepartition fp on pf.FEATUREID = fp.FEATUREID " +
                            " and pf.value <= fp.maximum and pf.value >= fp.minimum" +
                            "\ninner join problemscontents pc on pc.problemid = pf.problemid " +
                            "\ninner join content ct on ct.contentid = pc.contentid and ct.level=0 " +//只查询章节点
                            "\ninner join problemsfeatures pf1 on pf1.problemid=pf.problemid and pf1.featureid=1" +
                            "\ninner join problemsfeatures pf2 on pf2.problemid=pf.problemid and pf2.featureid=2" +
                            "\ninner join problemsfeatures pf3 on pf3.problemid=pf.problemid and pf3.featureid=3" +
                            "\ninner join problemsfeatures pf4 on pf4.problemid=pf.problemid and pf4.featureid=4" +
                            "\nwhere fp.featureid = " + featureID +
                            " and pf.problemid in(" + DALUtil.CheckIntArray(problemIDs) + ")";

            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr);
            return dt;
        }

        /// <summary>
        /// 修改试题属性
        /// </summary>
        /// <param name="featureid">属性id</param>
        /// <param name="problemID">试题ID</param>
        /// <param name="Value">属性要修改的值</param>
        /// <returns></returns>
        public static bool ModifyPro_fea_value(int featureid, int problemID, double Value)
        {
            // Updates every subject row of the problem and feature, the -1 row included. It never
            // inserts, so it returns false when the problem has no row for the feature.
            string sqlstr =
                "update problemsfeatures set value=@value where problemID=@problemID and featureid=@featureid";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("FEATUREID", featureid),
                helper.MakeInParam("VALUE", Value),
                helper.MakeInParam("problemID",problemID)
            };
            if (helper.ExecuteNonQuery(sqlstr, pams) > 0)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// 删除试题属性
        /// </summary>
        /// <param name="problemid">试题id</param>
        /// <param name="featureid">属性id</param>
        /// <param name="subjectid">学科id</param>
        /// <returns></returns>
        public static bool DelProblemFeature(int problemid, int featureid, int subjectid)
        {
            // Deletes only the row for exactly this subjectid. To remove the subject-wide row,
            // pass -1.
            string sqlstr = "delete from PROBLEMSFEATURES where PROBLEMID=@PROBLEMID and FEATUREID=@FEATUREID and SUBJECTID=@SUBJECTID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("PROBLEMID", problemid),
                helper.MakeInParam("FEATUREID", featureid),
                helper.MakeInParam("SUBJECTID", subjectid)
            };
            if (helper.ExecuteNonQuery(sqlstr, pams) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 通过选择的资源ID数量和属性查询试题分值
        /// </summary>
        /// <param name="featureid">属性id</param>
        /// <param name="conIDs">资源ID</param>
        /// <returns></returns>
        public static DataTable GetTotalByFeatureID(int featureid, string conIDs, int subID)
        {
            // A subject of 0 is turned into -1, so the subject condition becomes (subjectid = -1
            // or subjectid = -1) and only subject-wide rows are counted. Any other value, positive
            // or negative, is used as given.
            if (subID == 0)
            {
                subID = -1;
            }
            // For each partition of the feature, counts problems whose value falls in [minimum,
            // maximum] and sums their feature 2 values. Only problems linked to one of the given
            // contents are included. Partitions that match nothing do not appear in the result.
            string sqlstr = "select fp.featurepartitionid,fp.[name],count(pf.problemid) as TotalCount ,sum(pfMark.value) as TotalSum from problemsfeatures as pf";
            sqlstr += " inner join problemsfeatures as pfMark on pfMark.featureid = 2 and pfMark.problemid = pf.problemid";
            sqlstr += " inner join featurepartition as fp on pf.featureid = fp.featureid";
            sqlstr += " where pf.featureid = @featureid ";
            sqlstr += " and pf.value>=fp.minimum and pf.value <=fp.maximum";
            sqlstr += " and (pf.subjectid =-1 or pf.subjectid = @subjectid)";
            sqlstr += " and pf.problemid in (select problemid from problemscontents where contentid in(" + DALUtil.CheckIntArray(conIDs) + "))";
            sqlstr += " group by fp.featurepartitionid,fp.[name] order by fp.featurepartitionid";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("featureid",featureid),
                helper.MakeInParam("subjectid",subID)
            };
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr, pams);
            return dt;
        }

        /// <summary>
        /// 通过试题ID和属性分区ID得到属性值
        /// </summary>
        /// <param name="featureid">属性ID</param>
        /// <param name="featurepartitionid">试题属性分区ID</param>
        /// <param name="conIDs">资源ID</param>
        /// <param name="subID">学科ID</param>
        /// <returns></returns>
        public static double GetValuesByFeaID(int featureid, int featurepartitionid, string conIDs, int subID)
        {
            // Uses three branches so that each value is placed in exactly one partition. For a
            // type 0 feature, the value must equal both bounds, which suits single-value
            // partitions. If the partition's minimum equals the feature's minimum, it is the first
            // partition and the range [min, max] is closed. Otherwise the range (min, max] is
            // half-open. Example with partitions [0, 0.3], (0.3, 0.7], (0.7, 1]: 0.3 falls only in
            // the first and 0.7 only in the second. An unknown featureid makes the type test NULL,
            // so the else path runs.
            string sqlstr = "if (select type from feature where featureid = @featureid)=0";
            sqlstr += " select sum(pfs2.value) from problemsfeatures as pfs ";
            sqlstr += " inner join problemscontents as pc on pc.problemid = pfs.problemid";
            sqlstr += " inner join problemsfeatures as pfs2 on pfs2.featureid = 2 and pfs2.problemid = pfs.problemid";
            sqlstr += " inner join featurepartition as fp";
            sqlstr += " on pfs.featureid = fp.featureid where pfs.featureid = @featureid and";
            sqlstr += " pfs.value=fp.minimum and pfs.value =fp.maximum and fp.featurepartitionid = @featurepartitionid";
            sqlstr += " and pc.contentid in(" + DALUtil.CheckIntArray(conIDs) + ") and (pfs.subjectid =-1 or pfs.subjectid = @subjectid)";
            sqlstr += " else";
            sqlstr += " if exists(select * from feature as f inner join featurepartition as fp on f.minimum = fp.minimum and fp.featureid = f.featureid  and fp.featurepartitionid = @featurepartitionid)";
            sqlstr += " select sum(pfs2.value) from problemsfeatures as pfs ";
            sqlstr += " inner join problemscontents as pc on pc.problemid = pfs.problemid";
            sqlstr += " inner join problemsfeatures as pfs2 on pfs2.featureid = 2 and pfs2.problemid = pfs.problemid";
            sqlstr += " inner join featurepartition as fp";
            sqlstr += " on pfs.featureid = fp.featureid where pfs.featureid = @featureid and";
            sqlstr += " pfs.value>=fp.minimum and pfs.value <=fp.maximum and fp.featurepartitionid = @featurepartitionid ";
            sqlstr += " and pc.contentid in(" + DALUtil.CheckIntArray(conIDs) + ") and (pfs.subjectid =-1 or pfs.subjectid = @subjectid)";
            sqlstr += " else";
            sqlstr += " select sum(pfs2.value) from problemsfeatures as pfs";
            sqlstr += " inner join problemscontents as pc on pc.problemid = pfs.problemid";
            sqlstr += " inner join problemsfeatures as pfs2 on pfs2.featureid = 2 and pfs2.problemid = pfs.problemid";
            sqlstr += " inner join featurepartition as fp";
            sqlstr += " on pfs.featureid = fp.featureid where pfs.featureid = @featureid and";
            sqlstr += " pfs.value>fp.minimum and pfs.value <=fp.maximum and fp.featurepartitionid = @featurepartitionid";
            sqlstr += " and pc.contentid in(" + DALUtil.CheckIntArray(conIDs) + ") and (pfs.subjectid =-1 or pfs.subjectid = @subjectid)";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("featureid",featureid),
                helper.MakeInParam("featurepartitionid",featurepartitionid),
                helper.MakeInParam("subjectid",subID)
            };
            try
            {
                return Convert.ToDouble(helper.ExecuteScalar(sqlstr, pams));
            }
            catch
            {
                return 0d;
            }
        }

        /// <summary>
        /// 通过试题ID和属性分区ID得到试题数量
        /// </summary>
        /// <param name="featureid">属性ID</param>
        /// <param name="featurepartitionid">试题属性分区ID</param>
        /// <param name="conIDs">资源ID</param>
        /// <param name="subID">学科ID</param>
        /// <returns></returns>
        public static int GetProblemsCount(int featureid, int featurepartitionid, string conIDs, int subID)
        {
            // Uses the same three-branch partition matching as GetValuesByFeaID but counts the
            // joined rows instead of summing scores. A problem linked to two of the given
            // contents, or with two feature 2 rows, is counted more than once. A problem without
            // any feature 2 row is not counted.
            string sqlstr = "if (select type from feature where featureid = @featureid)=0";
            sqlstr += " select count(*) from problemsfeatures as pfs ";
            sqlstr += " inner join problemscontents as pc on pc.problemid = pfs.problemid";
            sqlstr += " inner join problemsfeatures as pfs2 on pfs2.featureid = 2 and pfs2.problemid = pfs.problemid";
            sqlstr += " inner join featurepartition as fp";
            sqlstr += " on pfs.featureid = fp.featureid where pfs.featureid = @featureid and";
            sqlstr += " pfs.value=fp.minimum and pfs.value =fp.maximum and fp.featurepartitionid = @featurepartitionid";
            sqlstr += " and pc.contentid in(" + DALUtil.CheckIntArray(conIDs) + ") and (pfs.subjectid =-1 or pfs.subjectid = @subjectid)";
            sqlstr += " else";
            sqlstr += " if exists(select * from feature as f inner join featurepartition as fp on f.minimum = fp.minimum and fp.featureid = f.featureid  and fp.featurepartitionid = @featurepartitionid)";
            sqlstr += " select count(*) from problemsfeatures as pfs ";
            sqlstr += " inner join problemscontents as pc on pc.problemid = pfs.problemid";
            sqlstr += " inner join problemsfeatures as pfs2 on pfs2.featureid = 2 and pfs2.problemid = pfs.problemid";
            sqlstr += " inner join featurepartition as fp";
            sqlstr += " on pfs.featureid = fp.featureid where pfs.featureid = @featureid and";
            sqlstr += " pfs.value>=fp.minimum and pfs.value <=fp.maximum and fp.featurepartitionid = @featurepartitionid ";
            sqlstr += " and pc.contentid in(" + DALUtil.CheckIntArray(conIDs) + ") and (pfs.subjectid =-1 or pfs.subjectid = @subjectid)";
            sqlstr += " else";
            sqlstr += " select count(*) from problemsfeatures as pfs";
            sqlstr += " inner join problemscontents as pc on pc.problemid = pfs.problemid";
            sqlstr += " inner join problemsfeatures as pfs2 on pfs2.featureid = 2 and pfs2.problemid = pfs.problemid";
            sqlstr += " inner join featurepartition as fp";
            sqlstr += " on pfs.featureid = fp.featureid where pfs.featureid = @featureid and";
            sqlstr += " pfs.value>fp.minimum and pfs.value <=fp.maximum and fp.featurepartitionid = @featurepartitionid";
            sqlstr += " and pc.contentid in(" + DALUtil.CheckIntArray(conIDs) + ") and (pfs.subjectid =-1 or pfs.subjectid = @subjectid)";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("featureid",featureid),
                helper.MakeInParam("featurepartitionid",featurepartitionid),
                helper.MakeInParam("subjectid",subID)
            };
            try
            {
                return Convert.ToInt32(helper.ExecuteScalar(sqlstr, pams));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 零安装SMART 试题库数量统计
        /// </summary>
        /// <param name="featureid"></param>
        /// <param name="featurepartitionid"></param>
        /// <param name="couIDs"></param>
        /// <returns></returns>
        public static int GetProblemsCount(int featureid, int featurepartitionid, string couIDs)
        {
            // Takes course ids instead of content ids. Each problem's subject is the keysubjectid
            // of the course its content belongs to, so no subject parameter is needed. Partitions
            // use the same three-branch matching as above. count(distinct pc.problemid) counts a
            // problem once even when it appears in several contents or subject rows.
            string sqlstr = "if (select type from feature where featureid = @featureid)=0";
            sqlstr += " select count(distinct pc.problemid) from problemsfeatures as pfs ";
            sqlstr += " inner join problemscontents as pc on pc.problemid = pfs.problemid";
            sqlstr += "  inner join content as c on c.contentid = pc.contentid";
            sqlstr += " inner join course as s on s.courseid = c.courseid";
            sqlstr += " inner join problemsfeatures as pfs2 on pfs2.featureid = 2 and pfs2.problemid = pfs.problemid";
            sqlstr += " inner join featurepartition as fp";
            sqlstr += " on pfs.featureid = fp.featureid where pfs.featureid = @featureid and";
            sqlstr += " pfs.value=fp.minimum and pfs.value =fp.maximum and fp.featurepartitionid = @featurepartitionid";
            sqlstr += " and s.courseid in(" + DALUtil.CheckIntArray(couIDs) + ") and (pfs.subjectid =-1 or pfs.subjectid = s.keysubjectid)";
            sqlstr += " else";
            sqlstr += " if exists(select * from feature as f inner join featurepartition as fp on f.minimum = fp.minimum and fp.featureid = f.featureid  and fp.featurepartitionid = @featurepartitionid)";
            sqlstr += " select count(distinct pc.problemid) from problemsfeatures as pfs ";
            sqlstr += " inner join problemscontents as pc on pc.problemid = pfs.problemid";
            sqlstr += " inner join content as c on c.contentid = pc.contentid";
            sqlstr += " inner join course as s on s.courseid = c.courseid";
            sqlstr += " inner join problemsfeatures as pfs2 on pfs2.featureid = 2 and pfs2.problemid = pfs.problemid";
            sqlstr += " inner join featurepartition as fp";
            sqlstr += " on pfs.featureid = fp.featureid where pfs.featureid = @featureid and";
            sqlstr += " pfs.value>=fp.minimum and pfs.value <=fp.maximum and fp.featurepartitionid = @featurepartitionid ";
            sqlstr += " and s.courseid in(" + DALUtil.CheckIntArray(couIDs) + ") and (pfs.subjectid =-1 or pfs.subjectid = s.keysubjectid)";
            sqlstr += " else";
            sqlstr += " select count(distinct pc.problemid) from problemsfeatures as pfs";
            sqlstr += " inner join problemscontents as pc on pc.problemid = pfs.problemid";
            sqlstr += " inner join content as c on c.contentid = pc.contentid";
            sqlstr += " inner join course as s on s.courseid = c.courseid";
            sqlstr += " inner join problemsfeatures as pfs2 on pfs2.featureid = 2 and pfs2.problemid = pfs.problemid";
            sqlstr += " inner join featurepartition as fp";
            sqlstr += " on pfs.featureid = fp.featureid where pfs.featureid = @featureid and";
            sqlstr += " pfs.value>fp.minimum and pfs.value <=fp.maximum and fp.featurepartitionid = @featurepartitionid";
            sqlstr += " and s.courseid in(" + DALUtil.CheckIntArray(couIDs) + ") and (pfs.subjectid =-1 or pfs.subjectid = s.keysubjectid)";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("featureid",featureid),
                helper.MakeInParam("featurepartitionid",featurepartitionid)
            };
            try
            {
                return Convert.ToInt32(helper.ExecuteScalar(sqlstr, pams));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 通过试题ID和属性ID得到属性分区ID
        /// </summary>
        /// <param name="subID">学科ID</param>
        /// <param name="problemIDs">试题IDs</param>
        /// <param name="feaID">属性ID</param>
        /// <returns></returns>
        public static System.Collections.Specialized.NameValueCollection GetProblemsDic(string problemIDs, int subID, int feaID)
        {
            // Maps partition ids to the listed problems whose value for feaID falls in them. Type
            // 0 features need an exact match on both bounds. Otherwise a partition takes (min,
            // max], or [min, max] when its minimum equals the feature's minimum, so boundary
            // values land in one partition only.
            string sqlstr = "if (select type from feature where featureid =@feaID)=0 ";
            sqlstr += " Select fp.FeaturePartitionID,p.ProblemID from FeaturePartition fp, PROBLEMSFEATURES p";
            sqlstr += " where (p.SubjectID= @subID OR p.SUBJECTID=-1) and";
            sqlstr += " (p.value = fp.MINIMUM AND p.value = fp.MAXIMUM) and fp.FeatureID = p.FeatureID and";
            sqlstr += " p.FeatureID in (Select FeatureID From Feature Where FeatureID=@feaID) and";
            sqlstr += " p.PROBLEMID IN (" + DALUtil.CheckIntArray(problemIDs) + ")";
            sqlstr += " else";
            sqlstr += " Select fp.FeaturePartitionID,p.ProblemID from FeaturePartition fp, PROBLEMSFEATURES p,Feature f";
            sqlstr += " where (p.SubjectID= @subID OR p.SUBJECTID=-1) and";
            sqlstr += " ((p.value > fp.MINIMUM AND p.value <= fp.MAXIMUM) or (p.value >= fp.MINIMUM AND p.value <= fp.MAXIMUM and fp.MINIMUM=f.MINIMUM))";
            sqlstr += " AND fp.FeatureID = p.FeatureID and f.FeatureID=fp.FeatureID";
            sqlstr += " AND p.FeatureID in (Select FeatureID From Feature Where FeatureID=@feaID) and";
            sqlstr += " p.PROBLEMID IN (" + DALUtil.CheckIntArray(problemIDs) + ")";
            IDBHelper helper = DBUtil.GetInstance();
            System.Collections.Specialized.NameValueCollection problemsByPartition = new System.Collections.Specialized.NameValueCollection();
            DataTable problists = new DataTable();
            helper.Fill(problists, sqlstr, helper.MakeInParam("subID", subID), helper.MakeInParam("feaID", feaID));
            // A NameValueCollection keeps every value added under a key. GetValues(partitionId)
            // returns all problem ids in that partition, and Get returns them joined with commas.
            // A problem matching through both its -1 row and its subject row is added twice.
            foreach (DataRow row in problists.Rows)
            {
                problemsByPartition.Add(row[0].ToString(), row[1].ToString());
            }
            return problemsByPartition;
        }

        /// <summary>
        /// 统计单元中知识点下的属性分值
        /// </summary>
        /// <param name="featureID">属性ID</param>
        /// <param name="featurepartitionID">属性分区ID</param>
        /// <param name="subjectID">学科ID</param>
        /// <param name="problemIDs">试题IDs</param>
        /// <param name="contentID">单元目录ID</param>
        /// <returns></returns>
        public static System.Collections.Specialized.NameValueCollection StatResContentProblemFeaturePartCount(int featureID, int featurepartitionID, int subjectID,
            string problemIDs, int contentID)
        {
            // Uses the same branch matching as GetProblemsDic, restricted to one partition and one
            // content. The GROUP BY collapses duplicate rows that come from a -1 row and a subject
            // row of the same problem.
            string sqlstr = "if (select type from feature where featureid =@featureID)=0 ";
            sqlstr += " Select pf.ProblemID,pc.ContentID,fp.FEATUREPARTITIONID From PROBLEMSCONTENTS pc, PROBLEMSFEATURES pf,FEATUREPARTITION fp";
            sqlstr += " WHERE (pf.SUBJECTID=@subjectID OR pf.SUBJECTID=-1)";
            sqlstr += " AND (pf.value = fp.Minimum AND pf.value =fp.Maximum) AND pc.ProblemID = pf.ProblemID AND pf.FeatureID =@featureID";
            sqlstr += " AND fp.FeaturePartitionID = @partitionID";
            sqlstr += " AND pc.ProblemID In (" + DALUtil.CheckIntArray(problemIDs) + ")";
            sqlstr += " and pc.ContentID = @contentID GROUP BY fp.FEATUREPARTITIONID,pc.ContentID,pf.ProblemID";
            sqlstr += " else ";
            sqlstr += " Select pf.ProblemID,pc.ContentID,fp.FEATUREPARTITIONID From PROBLEMSCONTENTS pc, PROBLEMSFEATURES pf,FEATUREPARTITION fp,Feature f";
            sqlstr += " WHERE (pf.SUBJECTID=@subjectID OR pf.SUBJECTID=-1)";
            sqlstr += " AND ((pf.value > fp.Minimum AND pf.value <=fp.Maximum) or (pf.value >= fp.Minimum AND pf.value <=fp.Maximum and fp.minimum = f.minimum))";
            sqlstr += " AND (pf.featureid = f.featureid) AND pc.ProblemID = pf.ProblemID AND pf.FeatureID =@featureID";
            sqlstr += " AND fp.FeaturePartitionID = @partitionID ";
            sqlstr += " AND pc.ProblemID In (" + DALUtil.CheckIntArray(problemIDs) + ")";
            sqlstr += " and pc.ContentID = @contentID GROUP BY fp.FEATUREPARTITIONID,pc.ContentID,pf.ProblemID";
            IDBHelper helper = DBUtil.GetInstance();
            System.Collections.Specialized.NameValueCollection problemsByPartition = new System.Collections.Specialized.NameValueCollection();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("featureID",featureID),
                helper.MakeInParam("partitionID",featurepartitionID),
                helper.MakeInParam("subjectID",subjectID),
                helper.MakeInParam("contentID",contentID)
            };
            DataTable counts = new DataTable();
            helper.Fill(counts, sqlstr, pams);
            // Because the partition is fixed by @partitionID, every problem id ends up under the
            // same key, which is that partition id as a string.
            foreach (DataRow row in counts.Rows)
            {
                //每个单元+每个部分+不同难度属性分区的试题集
                problemsByPartition.Add(row[2].ToString(), row[0].ToString());
            }
            return problemsByPartition;
        }


        /// <summary>
        /// 查询试题难度区分度
        /// </summary>
        /// <param name="problemIDs"></param>
        /// <returns></returns>
        public static DataTable GetDiffi(string problemIDs)
        {
            // Returns each listed problem with its feature 3 and feature 4 values, in columns
            // named by the Chinese aliases in the SQL, so callers must read them by those names. A
            // problem lacking either feature is left out, and multiple subject rows multiply the
            // rows.
            string sqlstr = "select p.problemid ,pf1.value as 难度, pf2.value as 区分度 from problem p";
            sqlstr += " inner join problemsfeatures pf1 on p.problemid=pf1.problemid and pf1.featureid=3";
            sqlstr += " inner join problemsfeatures pf2 on p.problemid=pf2.problemid and pf2.featureid=4";
            sqlstr += " where p.problemid in (" + DALUtil.CheckIntArray(problemIDs) + ")";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr);
            return dt;

        }

        /// <summary>
        /// 判断此知识点下是否存在试题
        /// </summary>
        /// <param name="partitionID">知识点ID</param>
        /// <returns></returns>
        public static int HasProblemByPartitionID(int partitionID, params int[] courseid)
        {
            // Counts distinct problems whose value equals both bounds of the partition, so a
            // problem only matches a partition whose minimum equals its maximum. When course ids
            // are passed, only courseid[0] is used as a filter and any further elements are
            // ignored.
            string sqlstr = "";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams;
            if (courseid.Length != 0)
            {
                sqlstr += "select count(distinct pfs.problemid) from problemsfeatures as pfs ,problemscontents as pc,featurepartition as fp,content as c ";
                sqlstr += " where pfs.featureid = fp.featureid and pc.problemid = pfs.problemid and pc.contentid = c.contentid and  ";
                sqlstr += " c.courseid = @courseID and pfs.value=fp.minimum and pfs.value =fp.maximum and fp.featurepartitionid = @partitionID";
                pams = new DbParameter[] { helper.MakeInParam("partitionID", partitionID), helper.MakeInParam("courseID", courseid[0]) };
            }
            else
            {
                sqlstr += "select count(distinct pfs.problemid) from problemsfeatures as pfs ,featurepartition as fp where pfs.featureid = fp.featureid and ";
                sqlstr += "pfs.value=fp.minimum and pfs.value =fp.maximum and fp.featurepartitionid = @partitionID";
                pams = new DbParameter[] { helper.MakeInParam("partitionID", partitionID) };
            }
            try
            {
                return Convert.ToInt32(helper.ExecuteScalar(sqlstr, pams));
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "HasProblemByPartitionID", ex.Message);
                // Returns -1 after logging, so an error stays distinct from 0, which means no
                // problems.
                return -1;
            }
        }

        /// <summary>
        /// 判断课程下属性下属性分区下是否有试题
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static Dictionary<int, int> HasProblemByCourseid(int courseid)
        {
            IDBHelper helper = DBUtil.GetInstance();
            Dictionary<int, int> problemCounts = new Dictionary<int, int>();
            // Counts, per partition, the problems in the course's level-0 contents whose value
            // equals both bounds of the partition. The count is not distinct, so a problem in two
            // such contents counts twice. Partitions without problems are missing from the
            // dictionary rather than mapped to 0. GROUP BY keeps the keys unique, so Add cannot
            // hit a duplicate.
            string sqlstr = "select fp.featurepartitionid,count(pfs.problemid) as proCount from problemsfeatures as pfs ,problemscontents as pc,featurepartition as fp,content as c ";
            sqlstr += " where pfs.featureid = fp.featureid and pc.problemid = pfs.problemid and pc.contentid = c.contentid and c.level=0 and  ";
            sqlstr += " c.courseid = @courseID and pfs.value=fp.minimum and pfs.value =fp.maximum  ";
            sqlstr += " group by fp.featurepartitionid";
            DataTable partitionPros = new DataTable();
            helper.Fill(partitionPros, sqlstr, helper.MakeInParam("courseID", courseid));
            foreach (DataRow dr in partitionPros.Rows)
            {
                int featurepartitionid = Convert.ToInt32(dr["featurepartitionid"]);
                int proCount = Convert.ToInt32(dr["proCount"]);
                problemCounts.Add(featurepartitionid, proCount);
            }
            return problemCounts;
        }

        #region 获取难度分支值以及试题数
        /// <summary>
        /// 获取某个属性下最小的值
        /// </summary>
        /// <param name="featureID">属性ID</param>
        /// <returns></returns>
        public static float GetProblemMinValue(int featureID)
        {
            // The subquery returns the featureid only when the feature has type 1. For any other
            // type or an unknown id, MIN is taken over no rows and yields NULL. Its string form
            // cannot be parsed, so the error is logged and 0 is returned. That looks the same as a
            // real minimum of 0.
            string sqlstr = "select min(value) from problemsfeatures where featureid = (select featureID from Feature where type = 1 and featureid = @featureID)";
            IDBHelper helper = DBUtil.GetInstance();
            try
            {
                return float.Parse(helper.ExecuteScalar(sqlstr, helper.MakeInParam("featureID", featureID)).ToString());
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "GetProblemMinValue", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// 获取某个属性下最大的值
        /// </summary>
        /// <param name="featureID">属性ID</param>
        /// <returns></returns>
        public static float GetProblemMaxValue(int featureID)
        {
            // Follows the same type 1 rule as GetProblemMinValue. A non-type-1 or unknown feature,
            // or one with no values, logs an error and returns 0.
            string sqlstr = "select max(value) from problemsfeatures where featureid = (select featureID from Feature where type = 1 and featureid = @featureID)";
            IDBHelper helper = DBUtil.GetInstance();
            try
            {
                return float.Parse(helper.ExecuteScalar(sqlstr, helper.MakeInParam("featureID", featureID)).ToString());
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "GetProblemMaxValue", ex.Message);
                return 0;
            }
        }


        /// <summary>
        /// 获取某个属性下的试题数
        /// </summary>
        /// <param name="featureID">属性ID</param>
        /// <returns></returns>
        public static int GetproblemsByfeatureID(int featureID)
        {
            // Counts rows, not distinct problems, so a problem with a -1 row and a subject row for
            // the feature counts twice.
            string sqlstr = "select count(*) from problemsfeatures where featureid = @featureID";
            IDBHelper helper = DBUtil.GetInstance();
            try
            {
                return Convert.ToInt32(helper.ExecuteScalar(sqlstr, helper.MakeInParam("featureID", featureID)));
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "Pro_FeaService", ex.Message);
                return 0;
            }
        }
        #endregion 获取难度分支值以及试题数
        #region 通过资源id集批量试题属性插入
        /// <summary>
        /// 试题属性插入
        /// </summary>
        /// <param name="subid">学科id</param>
        /// <param name="problemIDs">试题ids</param>
        /// <param name="featureID">属性id</param>
        /// <param name="value">属性取值</param>
        public static bool SaveProblemsFeature(int subid, string problemIDs, int featureID, double value)
        {
            // Works in two phases. The insert creates rows for listed problems that have no row at
            // all for the feature. The update then sets the value on existing rows. The insert
            // comes first so that problems lacking the feature are added, while problems that
            // already had it are corrected by the update. Always returns true, and database errors
            // propagate.
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> dbParameters = new List<DbParameter>();
            string sqlstr = string.Empty;
            //insert
            sqlstr = "insert into problemsfeatures(problemid,subjectid,featureid,value)" +
                     "\n select problemid,subjectid,@featureid,@value from problem ,subject where problemid in (" + DALUtil.CheckIntArray(problemIDs) + ") " +
                     "\n and subjectid in" +
                     "\n(select subjectid from coursessubjects cs" +
                     "\nwhere cs.courseid=(select distinct courseid from content ct inner join problemscontents pc on ct.contentid=pc.contentid where pc.problemid=problem.problemid)" +
                     "\nand exists (select courseid from course c where c.courseid=cs.courseid and c.subjectsensitive=1) " +
                     "\nand exists (select featureid from feature f where f.subjectsensitive=1 and f.featureid=@featureid)" +
                     "\nunion" +
                     "\nselect -1 from course c,feature f" +
                     "\nwhere (c.courseid=(select distinct courseid from content ct inner join problemscontents pc on ct.contentid=pc.contentid where pc.problemid=problem.problemid)" +
                     "\n and c.subjectsensitive=0) or ( f.subjectsensitive=0 and f.featureid=@featureid)" +
                     "\n)" +
                     "\n and (select count(*) from problemsfeatures where featureid=@featureid and problemid=problem.problemid  )=0";
            dbParameters.Add(helper.MakeInParam("featureid", featureID));
            dbParameters.Add(helper.MakeInParam("value", value));
            helper.ExecuteNonQuery(sqlstr, dbParameters.ToArray());
            //update
            sqlstr = "update problemsfeatures set value=@value where featureid=@featureid";
            dbParameters.Clear();
            dbParameters.Add(helper.MakeInParam("featureid", featureID));
            dbParameters.Add(helper.MakeInParam("value", value));
            // With a positive subid, only the -1 row and that subject's row are updated. Otherwise
            // every subject row of the feature for the listed problems takes the value.
            if (subid > 0)
            {
                sqlstr += " and (subjectid=-1 or subjectid=@subid)";
                dbParameters.Add(helper.MakeInParam("subid", subid));
            }
            // An empty list becomes "0", so the update has a non-empty IN list and targets only
            // problem id 0. The insert above has already used the original string.
            if (string.IsNullOrEmpty(problemIDs))
            {
                problemIDs = "0";
            }
            sqlstr += " and problemid in (" + DALUtil.CheckIntArray(problemIDs) + ")";
            helper.ExecuteNonQuery(sqlstr, dbParameters.ToArray());
            return true;
        }
        #endregion 通过资源id集批量试题属性插入

        #region 统计试题
        /// <summary>
        /// 统计课程下各属性分区下的试题数
        /// </summary>
        /// <param name="courseIDs">课程IDs</param>
        /// <param name="subID">学科ID</param>
        /// <param name="filter_ContentIDs">单元目录</param>
        /// <returns></returns>
        public static DataTable StatProblemCountByCourseIDs(string courseIDs, int subID, string filter_ContentIDs)
        {
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> dbParameters = new List<DbParameter>();
            string sqlstr = string.Empty;
            string filterSql = string.Empty;
            // Counts problems per course, feature and partition over the courses' level-0
            // contents. The ranges are inclusive on both ends, so, unlike the three-branch
            // methods, a value on a shared boundary is counted in both neighbouring partitions.
            sqlstr =
                @"Select c.CourseID,f.FeatureID,fp.FeaturePartitionID , COUNT(pf.PROBLEMID) as [Count] From COURSE c " +
                " inner join CONTENT ct on c.courseid=ct.courseid and ct.level=0 " +
                " inner join PROBLEMSCONTENTS pc on pc.CONTENTID=ct.CONTENTID" +
                " inner join PROBLEMSFEATURES pf on pf.problemid=pc.problemid" +
                " inner join FEATUREPARTITION fp on pf.FEATUREID=fp.FEATUREID" +
                " inner join Feature f on f.FEATUREID= fp.FEATUREID" +
                " Where pf.Value >= fp.MINIMUM And pf.Value <= fp.MAXIMUM";
            // An empty courseIDs string adds no course filter, so every course is counted.
            if (!string.IsNullOrEmpty(courseIDs))
            {
                sqlstr += " and c.courseid in (" + DALUtil.CheckIntArray(courseIDs) + ")";
            }

            // With a positive subID, rows for that subject plus -1 rows are counted. Otherwise
            // each course's own keysubjectid is used. @subID is always passed, even when the SQL
            // does not reference it.
            if (subID > 0)
            {
                filterSql += " and (pf.SUBJECTID= @subID OR pf.SUBJECTID=-1) ";
            }
            else
            {
                filterSql += " and (pf.SUBJECTID=c.keysubjectid OR pf.SUBJECTID=-1) ";
            }
            if (!string.IsNullOrEmpty(filter_ContentIDs))
            {
                filterSql += " and pc.problemid in (select problemid from problemscontents where contentid  in (" +
                        DALUtil.CheckIntArray(filter_ContentIDs) + ")) ";
            }
            sqlstr += filterSql + "\n GROUP BY c.CourseID,f.featureid,fp.FEATUREPARTITIONID " +
                      "\n order by f.featureid,fp.FEATUREPARTITIONID,c.courseid";
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr, helper.MakeInParam("subID", subID));
            return dt;
        }
        /// <summary>
        /// 统计课程下各属性分区下的试题数
        /// </summary>
        /// <param name="courseIDs">课程IDs</param>
        /// <param name="subjectID">学科ID</param>
        /// <returns></returns>
        public static DataTable StatFPProblemCountByCourseIDs(string courseIDs, int subjectID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> dbParameters = new List<DbParameter>();
            string sqlstr = string.Empty;
            if (subjectID > 0) //已经指定学科
            {
                // Same count as StatProblemCountByCourseIDs, but summed over all listed courses
                // instead of split per course. Here courseIDs is always spliced in with no
                // empty-string check.
                sqlstr = @"Select f.FeatureID,fp.FeaturePartitionID , COUNT(pf.PROBLEMID) as [Count] From COURSE c " +
                 " inner join CONTENT ct on c.courseid=ct.courseid and ct.level=0 " +
                 " inner join PROBLEMSCONTENTS pc on pc.CONTENTID=ct.CONTENTID" +
                 " inner join PROBLEMSFEATURES pf on pf.problemid=pc.problemid" +
                 " inner join FEATUREPARTITION fp on pf.FEATUREID=fp.FEATUREID" +
                 " inner join Feature f on f.FEATUREID= fp.FEATUREID" +
                 " Where pf.Value >= fp.MINIMUM And pf.Value <= fp.MAXIMUM" +
                 " and c.courseid in (" + DALUtil.CheckIntArray(courseIDs) + ") and (pf.SUBJECTID= @subID OR pf.SUBJECTID=-1) " +
                 @" GROUP BY f.featureid,fp.FEATUREPARTITIONID  order by f.featureid,fp.FEATUREPARTITIONID";
            }
            else
            {
                sqlstr = @"Select f.FeatureID,fp.FeaturePartitionID , COUNT(pf.PROBLEMID) as [Count] From COURSE c " +
                 " inner join CONTENT ct on c.courseid=ct.courseid and ct.level=0 " +
                 " inner join PROBLEMSCONTENTS pc on pc.CONTENTID=ct.CONTENTID" +
                 " inner join PROBLEMSFEATURES pf on pf.problemid=pc.problemid" +
                 " inner join FEATUREPARTITION fp on pf.FEATUREID=fp.FEATUREID" +
                 " inner join Feature f on f.FEATUREID= fp.FEATUREID" +
                 " Where pf.Value >= fp.MINIMUM And pf.Value <= fp.MAXIMUM" +
                  " and c.courseid in (" + DALUtil.CheckIntArray(courseIDs) + ") and (pf.SUBJECTID= c.KeySubjectID OR pf.SUBJECTID=-1) " +
                  " GROUP BY f.featureid,fp.FEATUREPARTITIONID  order by f.featureid,fp.FEATUREPARTITIONID";
            }
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr, helper.MakeInParam("subID", subjectID));
            return dt;
        }
        /// <summary>
        /// 统计课程下各属性分区下中各单元下的试题数
        /// </summary>
        /// <param name="courseID">课程ID</param>
        /// <param name="subjectID">学科ID</param>
        /// <returns></returns>
        public static DataTable DoubleStatProblemCountByCourseID(int courseID, int subjectID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> dbParameters = new List<DbParameter>();
            string sqlstr = string.Empty;
            if (subjectID > 0)
            {
                // Splits the counts further by content. Unlike the level-0 statistics above, this
                // query joins every content level of the course, so problems linked at deeper
                // levels are counted as well.
                sqlstr = @"Select c.CourseID,f.FeatureID,fp.FeaturePartitionID ,pc.CONTENTID, COUNT(pc.PROBLEMID) as [Count] From COURSE c " +
                 " inner join CONTENT ct on c.courseid=ct.courseid" +
                 " inner join PROBLEMSCONTENTS pc on pc.CONTENTID=ct.CONTENTID" +
                 " inner join PROBLEMSFEATURES pf on pf.problemid=pc.problemid" +
                 " inner join FEATUREPARTITION fp on pf.FEATUREID=fp.FEATUREID" +
                 " inner join Feature f on f.FEATUREID= fp.FEATUREID" +
                 " Where pf.Value >= fp.MINIMUM And pf.Value <= fp.MAXIMUM" +
                 " and c.courseid = @courseID  and (pf.SUBJECTID= @subID OR pf.SUBJECTID=-1) " +
                 " GROUP BY c.CourseID,f.featureid,fp.FEATUREPARTITIONID,pc.CONTENTID " +
                 " order by f.featureid,fp.FEATUREPARTITIONID,c.courseid,pc.ContentID";
            }
            else
            {
                sqlstr = @"Select c.CourseID,f.FeatureID,fp.FeaturePartitionID ,pc.CONTENTID, COUNT(pc.PROBLEMID) as [Count] From COURSE c " +
                 " inner join CONTENT ct on c.courseid=ct.courseid" +
                 " inner join PROBLEMSCONTENTS pc on pc.CONTENTID=ct.CONTENTID" +
                 " inner join PROBLEMSFEATURES pf on pf.problemid=pc.problemid" +
                 " inner join FEATUREPARTITION fp on pf.FEATUREID=fp.FEATUREID" +
                 " inner join Feature f on f.FEATUREID= fp.FEATUREID" +
                 " Where pf.Value >= fp.MINIMUM And pf.Value <= fp.MAXIMUM" +
                 " and c.courseid = @courseID  and (pf.SUBJECTID=c.keysubjectid OR pf.SUBJECTID=-1) " +
                 " GROUP BY c.CourseID,f.featureid,fp.FEATUREPARTITIONID,pc.CONTENTID " +
                 " order by f.featureid,fp.FEATUREPARTITIONID,c.courseid,pc.contentID";
            }
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr, helper.MakeInParam("subID", subjectID), helper.MakeInParam("courseID", courseID));
            return dt;
        }
        /// <summary>
        /// 统计作者数
        /// </summary>
        /// <param name="courseID">课程ID</param>
        /// <returns></returns>
        public static DataTable DoubleStatAuthorProblemCountByCourseID(string courseID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> dbParameters = new List<DbParameter>();
            string sqlstr = string.Empty;
            string sqlcon = "";
            string selsql = " ";
            string groupCon = ",pc.CONTENTID ";
            // A comma in the string means several courses. The result then groups by course and
            // creator and has a COURSEID column. A single id groups by content and creator and has
            // a CONTENTID column instead. Example: "3,5" gives COURSEID, FeatureID,
            // FeaturepartitionID, Count, while "3" gives FeatureID, FeaturepartitionID, CONTENTID,
            // Count.
            if (courseID.Contains(","))
            {
                sqlcon += @"  GROUP BY c.COURSEID,p.CreateID ";
                selsql = "c.COURSEID,";
                groupCon = "";
            }
            else
            {
                sqlcon += @"  GROUP BY pc.CONTENTID,p.CreateID ";
            }
            // The constant FeatureID -2 and the creator id placed in the FeaturepartitionID column
            // give these rows the same column names as the partition statistics. Only problems
            // with CreateID > 0 that are linked to level-0 contents are counted.
            sqlstr = "select "+selsql+" 'FeatureID'=-2, p.CreateID as FeaturepartitionID "+groupCon+",COUNT(p.PROBLEMID) as [Count] from COURSE c " +
               " inner join CONTENT ct on c.courseid=ct.courseid" +
               " inner join PROBLEMSCONTENTS pc on pc.CONTENTID=ct.CONTENTID" +
               " inner join problem p on p.PROBLEMID = pc.PROBLEMID " +
               "where c.COURSEID in(" + DALUtil.CheckIntArray(courseID) + ") and p.CreateID>0 and ct.LEVEL=0 ";
            sqlstr +=sqlcon;
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr);
            return dt;
        }
        /// <summary>
        /// 统计作者命题数
        /// </summary>
        /// <param name="courseIDs"></param>
        /// <returns></returns>
        public static DataTable StatAuthorProblemCountByCourseID(string courseIDs)
        {
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> dbParameters = new List<DbParameter>();
            string sqlstr = string.Empty;
            // Counts, per creator, the link rows of problems in the listed courses' level-0
            // contents. A problem linked to two such contents counts twice. The inner join on
            // userinfo drops problems whose CreateID has no user row.
            sqlstr = "select u.USERID,u.NAME,u.CHINESENAME ,count(*) as ProblemCount from problem p" +
                     " inner join problemscontents pc on p.problemid=pc.problemid" +
                     " inner join content ct on ct.CONTENTID = pc.CONTENTID and ct.LEVEL = 0" +
                     " inner join userinfo u on u.USERID = p.CreateID" +
                     " where 1 = 1  and ct.COURSEID in (" + DALUtil.CheckIntArray(courseIDs) + ")" +
                @" group by u.USERID,u.NAME,u.CHINESENAME ";
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr);
            return dt;
        }

        /// <summary>
        /// 统计
        /// </summary>
        /// <param name="subjectID"></param>
        /// <param name="strProblems"></param>
        /// <returns></returns>
        public static DataTable GetProblemsFeatures(int subjectID, string strProblems)
        {
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> dbParameters = new List<DbParameter>();
            string sqlstr = string.Empty;
            // Chooses the subject rule. A positive subjectID takes that subject's rows or -1 rows
            // for all four features. Otherwise each problem's subject comes from the keysubjectid
            // of the course of its level-0 content. In both cases a problem lacking any of
            // features 1 to 4 is dropped.
            if (subjectID > 0)
            {
                // The feature 1 partition is chosen by exact equality between the partition's
                // minimum and the problem's feature 1 value, and its name is returned as
                // Feature_1_value. A value that does not equal any partition minimum drops the
                // problem.
                sqlstr = "select p.problemID,fp.FeaturepartitionID,fp.name as Feature_1_value,pf2.value as Feature_2_value,pf3.value as Feature_3_value,pf4.value as Feature_4_value from Problem p " +
                         "\n inner join ProblemsFeatures pf1 on pf1.problemid=p.problemid and pf1.FeatureID=1 and (pf1.subjectid =-1 or pf1.subjectid=@subid)" +
                         "\n inner join ProblemsFeatures pf2 on pf2.problemid=p.problemid and pf2.FeatureID=2 and (pf2.subjectid =-1 or pf2.subjectid=@subid)" +
                         "\n inner join ProblemsFeatures pf3 on pf3.problemid=p.problemid and pf3.FeatureID=3 and (pf3.subjectid =-1 or pf3.subjectid=@subid)" +
                         "\n inner join ProblemsFeatures pf4 on pf4.problemid=p.problemid and pf4.FeatureID=4 and (pf4.subjectid =-1 or pf4.subjectid=@subid)" +
                         "\n inner join FeaturePartition fp on fp.minimum=pf1.value and fp.featureid=1where p.problemid in(" + DALUtil.CheckIntArray(strProblems) + ")";
            }
            else
            {
                sqlstr = "select p.problemID, fp.FeaturepartitionID,fp.name as Feature_1_value,pf2.value as Feature_2_value,pf3.value as Feature_3_value,pf4.value as Feature_4_value from Problem p  " +
                         "\n inner join problemscontents pcs on p.problemid=pcs.problemid  " +
                         "\n inner join content ct on pcs.contentid=ct.contentid and ct.level=0  " +
                         "\n inner join course c on ct.courseid=c.courseid  " +
                         "\n inner join ProblemsFeatures pf1 on pf1.problemid=p.problemid and pf1.FeatureID=1 and (pf1.subjectid =-1 or pf1.subjectid=c.keysubjectid)  " +
                         "\n inner join ProblemsFeatures pf2 on pf2.problemid=p.problemid and pf2.FeatureID=2 and (pf2.subjectid =-1 or pf2.subjectid=c.keysubjectid)  " +
                         "\n inner join ProblemsFeatures pf3 on pf3.problemid=p.problemid and pf3.FeatureID=3 and (pf3.subjectid =-1 or pf3.subjectid=c.keysubjectid) " +
                         "\n inner join ProblemsFeatures pf4 on pf4.problemid=p.problemid and pf4.FeatureID=4 and (pf4.subjectid =-1 or pf4.subjectid=c.keysubjectid) " +
                         "\n inner join FeaturePartition fp on fp.minimum=pf1.value and fp.featureid=1 where p.problemid  in(" + DALUtil.CheckIntArray(strProblems) + ")";
            }
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr, helper.MakeInParam("subid", subjectID));
            return dt;
        }

        /// <summary>
        /// 通过选择的资源ID数量和属性查询试题分值-零安装试题库
        /// </summary>
        /// <param name="featureid">属性id</param>
        /// <param name="conIDs">资源ID</param>
        /// <returns></returns>
        public static DataTable GetTotalByFeatureID(int featureid, string conIDs, int subID,string featureID1_partitions)
        {
            // Works like the three-argument GetTotalByFeatureID, but subID is used exactly as
            // given: 0 is not turned into -1, so subID 0 matches only -1 rows plus rows stored
            // under subject 0.
            string sqlstr = "select fp.featurepartitionid,fp.[name],count(pf.problemid) as TotalCount ,sum(pfMark.value) as TotalSum from problemsfeatures as pf" + Environment.NewLine;
            sqlstr += " inner join problemsfeatures as pfMark on pfMark.featureid = 2 and pfMark.problemid = pf.problemid" + Environment.NewLine;
            sqlstr += " inner join featurepartition as fp on pf.featureid = fp.featureid";
            // The extra feature 1 filter applies only when featureid is above 1 and
            // featureID1_partitions is non-empty. It keeps problems whose feature 1 value equals
            // the minimum of one of the listed partitions. Example: featureid 3 with partitions
            // "10,11" having minima 1 and 2 keeps only problems whose feature 1 value is 1 or 2. A
            // null featureID1_partitions throws here when featureid is above 1.
            if (featureid > 1 && featureID1_partitions.Length > 0)
            {
                sqlstr += " inner join problemsfeatures as pfType on pfType.featureid =1 and pfType.problemid=pf.problemid " + Environment.NewLine;
            }
            sqlstr += " where pf.featureid = @featureid " + Environment.NewLine;
            sqlstr += " and pf.value>=fp.minimum and pf.value <=fp.maximum" + Environment.NewLine;
            sqlstr += " and (pf.subjectid =-1 or pf.subjectid = @subjectid)" + Environment.NewLine;
            sqlstr += " and pf.problemid in (select problemid from problemscontents where contentid in(" + DALUtil.CheckIntArray(conIDs) + "))" + Environment.NewLine;
            if (featureid > 1 && featureID1_partitions.Length > 0)
            {
                sqlstr += " and pfType.value in (select minimum from featurepartition where featurepartitionid in (" + DALUtil.CheckIntArray(featureID1_partitions) + ") )" + Environment.NewLine;
            }
            sqlstr += " group by fp.featurepartitionid,fp.[name] order by fp.featurepartitionid";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] pams = new DbParameter[]
            {
                helper.MakeInParam("featureid",featureid),
                helper.MakeInParam("subjectid",subID)
            };
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlstr, pams);
            return dt;
        }
        #endregion 统计试题
    }
}
