/*
 * Reads and writes rows of the FEATUREPARTITION table through the IDBHelper from
 * DBUtil.GetInstance, and copies each row into a FEATUREPARTITION model by column name or ordinal.
 * Most lookups attach the owning FEATURE with a further FEATUREService.GetFeature call. List
 * methods make that call once per row unless they fetch the feature once up front, and single-row
 * readers are closed before it runs. Feature ID 1 and feature ID -1 have dedicated queries.
 * Problems are tied to partitions by matching a stored feature value against MINIMUM, or against
 * the MINIMUM–MAXIMUM range. The insert, update and delete methods other than AddFeaturePartition
 * and DelFeaturePartition return whether ExecuteNonQuery touched at least one row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;
using Nature.Model;
using System.Data.SqlClient;
using Nature.Common;

namespace Nature.DAL
{
	/// <summary>
	/// 数据访问类:FEATUREPARTITION
	/// </summary>
    public class FEATUREPARTITIONService
    {		

        #region  获取属性数据的方法

        //获取所有特性属性
        public static List<FEATUREPARTITION> GetAllFeaturePartitions()
        {
            #region SQLCODE

            // Columns are read back by ordinal below, so this SELECT order must stay in step with
            // the row[...] indexes, with FEATUREID at index 8.
            string sqlCode="select FEATUREPARTITIONID,FEATUREPARTITIONNUMBER,MINIMUM, MAXIMUM,EXTPROPERTIES,NAME,DESCRIPTION,LASTUPDATED,FEATUREID from FEATUREPARTITION";
            // Sort appears only in ORDER BY and not in the column list, so every returned item
            // keeps Sort at its default 0, while the list is still grouped by feature and ordered
            // by Sort within each feature.
            sqlCode = sqlCode + " Order by FeatureID,Sort,FeaturePartitionID";
            #endregion

            int featureID = 0;
            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            List<FEATUREPARTITION> featurepartition_list = new List<FEATUREPARTITION>();
            DataTable table = new DataTable();
            // The whole table is loaded into memory at once; an empty FEATUREPARTITION table gives
            // an empty list.
            helper.Fill(table, sqlCode);
            foreach (DataRow row in table.Rows)
            {
                FEATUREPARTITION featurepartition = new FEATUREPARTITION();
                featurepartition.FeaturepartitionID = Convert.ToInt32(row[0]);
                featurepartition.FeaturepartitionNumber = Convert.ToInt32(row[1]);
                // MINIMUM and MAXIMUM are parsed from their string form as float and then stored
                // in double properties, so they carry float precision. A NULL column turns into an
                // empty string, and float.Parse then throws FormatException.
                featurepartition.Minimum = float.Parse(row[2].ToString());
                featurepartition.Maximum = float.Parse(row[3].ToString());
                featurepartition.ExtProperties = DBUtil.DB2Value(row[4], "").ToString();
                featurepartition.Name = row[5].ToString();
                featurepartition.Description = DBUtil.DB2Value(row[6], "").ToString();
                featurepartition.Lastupdated = Convert.ToDateTime(row[7]);
                featureID = Convert.ToInt32(row[8]);
                // Each row triggers its own GetFeature lookup, even when many rows share a feature
                // ID.
                featurepartition.Feature = FEATUREService.GetFeature(featureID);
                featurepartition_list.Add(featurepartition);
            }
            return featurepartition_list;
        }

        public static List<int> GetFPIDs()
        {
            // Passing -1 switches the system filter off, so this returns the partition IDs of all
            // features.
            return GetFPIDs(-1);
        }
        public static List<int> GetFPIDs(int isSystem)
        {
            string where = "";
            // Any negative isSystem leaves the filter off. Zero or above is appended as a literal:
            // isSystem 1 gives the subquery "select featureid from feature  where [system]=1".
            if (isSystem >= 0) where = " where [system]=" + isSystem;
            // Even without a filter, the subquery limits results to partitions whose FEATUREID
            // exists in the feature table.
            string sql = "select featurepartitionid from featurepartition where featureid in (select featureid from feature " + where + ")";
            List<int> partitionIDs = new List<int>();
            IDBHelper helper = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow r in dt.Rows)
            {
                partitionIDs.Add(Convert.ToInt32(r[0]));
            }

            return partitionIDs;
        }


        //获取指定特性的属性列表
        public static List<FEATUREPARTITION> GetFeaturePartitionsByFeatureID(int featureid, bool bExtProperties)
        {
            // The feature is looked up once, and the same FEATURE instance is assigned to every
            // returned item.
            FEATURE feature = FEATUREService.GetFeature(featureid);

           #region SQLCODE

            // EXTPROPERTIES joins the column list only when bExtProperties is true. The reads
            // below go by column name, so the optional column does not shift the other fields.
            string sqlCode = "select FEATUREPARTITIONID,FEATUREPARTITIONNUMBER,MINIMUM ,MAXIMUM" + (bExtProperties ? ",EXTPROPERTIES" : "") + ",NAME,DESCRIPTION,LASTUPDATED,FEATUREID,Sort from FEATUREPARTITION where FEATUREID=@FEATUREID";
            sqlCode = sqlCode + " Order by Sort,FeaturePartitionID";
            #endregion

            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            List<FEATUREPARTITION> feapars = new List<FEATUREPARTITION>();
            DataTable table = new DataTable();
            helper.Fill(table, sqlCode, helper.MakeInParam("FEATUREID", featureid));
            foreach (DataRow row in table.Rows)
            {
                FEATUREPARTITION featurepartition = new FEATUREPARTITION();
                featurepartition.FeaturepartitionID = Convert.ToInt32(row["FEATUREPARTITIONID"]);
                featurepartition.FeaturepartitionNumber = Convert.ToInt32(row["FEATUREPARTITIONNUMBER"]);
                featurepartition.Minimum = float.Parse(row["MINIMUM"].ToString());
                featurepartition.Maximum = float.Parse(row["MAXIMUM"].ToString());
                // When bExtProperties is false the EXTPROPERTIES column is absent from the table
                // and reading it would throw, so ExtProperties is left at its default null.
                if (bExtProperties) {
                    featurepartition.ExtProperties = DBUtil.DB2Value(row["EXTPROPERTIES"], "").ToString();
                }
                featurepartition.Name = row["NAME"].ToString();
                featurepartition.Description = DBUtil.DB2Value(row["DESCRIPTION"], "").ToString();
                featurepartition.Lastupdated = Convert.ToDateTime(row["LASTUPDATED"]);
                featurepartition.Feature = feature;
                // Sort is selected here, so unlike GetAllFeaturePartitions these items carry their
                // stored Sort; DB2Value is given 0 as its fallback argument.
                featurepartition.Sort = Convert.ToInt32(DBUtil.DB2Value(row["Sort"], 0));                
                feapars.Add(featurepartition);
            }
            return feapars;
        }

        //获取指定ID集合的题型属性列表
        public static List<FEATUREPARTITION> GetTypePartitionsByContentIDs(string contentIDs,bool bExtProperties)
        {
            // Both the FEATURE attached to the results and the partition filter in the SQL are
            // fixed to feature ID 1.
            FEATURE feature = FEATUREService.GetFeature(1);

            #region SQLCODE

            // A partition of feature 1 matches when its MINIMUM equals any problemsfeatures value
            // of a problem that problemscontents links to one of the content IDs. For example,
            // content '4,9' whose problems hold values 2 and 5 yields the partitions with MINIMUM
            // 2 or 5. The ID list is spliced into the text after DALUtil.CheckIntArray, and with
            // no ORDER BY the row order is whatever the server returns.
            string sqlCode = "select FEATUREPARTITIONID,FEATUREPARTITIONNUMBER,MINIMUM ,MAXIMUM" + (bExtProperties ? ",EXTPROPERTIES" : "") + ",NAME,DESCRIPTION,LASTUPDATED,FEATUREID,Sort from FEATUREPARTITION  fp  where featureid=1 and MINIMUM in (select value from problemsfeatures  pf inner join problemscontents pc on pf.problemid=pc.problemid where pc.contentid in (" + DALUtil.CheckIntArray(contentIDs) + ") )";

            #endregion

            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            List<FEATUREPARTITION> feapars = new List<FEATUREPARTITION>();
            DataTable table = new DataTable();
            // No parameters are passed, because the content ID list is already part of the SQL
            // text.
            helper.Fill(table, sqlCode);
            foreach (DataRow row in table.Rows)
            {
                FEATUREPARTITION featurepartition = new FEATUREPARTITION();
                featurepartition.FeaturepartitionID = Convert.ToInt32(row["FEATUREPARTITIONID"]);
                featurepartition.FeaturepartitionNumber = Convert.ToInt32(row["FEATUREPARTITIONNUMBER"]);
                featurepartition.Minimum = float.Parse(row["MINIMUM"].ToString());
                featurepartition.Maximum = float.Parse(row["MAXIMUM"].ToString());
                if (bExtProperties)
                {
                    featurepartition.ExtProperties = DBUtil.DB2Value(row["EXTPROPERTIES"], "").ToString();
                }
                featurepartition.Name = row["NAME"].ToString();
                featurepartition.Description = DBUtil.DB2Value(row["DESCRIPTION"], "").ToString();
                featurepartition.Lastupdated = Convert.ToDateTime(row["LASTUPDATED"]);
                featurepartition.Feature = feature;
                featurepartition.Sort = Convert.ToInt32(DBUtil.DB2Value(row["Sort"], 0));
                feapars.Add(featurepartition);
            }
            return feapars;
        }

        //获取指定ID集合的题型属性列表
        public static List<FEATUREPARTITION> GetFeaturePartitionsByProIDs(string problemIDs)
        {

            #region SQLCODE

            // Only ID, number, name and EXTPROPERTIES are read, so the returned items have no
            // Feature, Minimum, Maximum, Description or Lastupdated set.
            string sqlCode = "select FEATUREPARTITIONID,FEATUREPARTITIONNUMBER,NAME ,EXTPROPERTIES from featurepartition where featureid=1 ";
            // A feature-1 partition is returned when its MINIMUM equals the feature-1, subject -1
            // value of any listed problem. Several problems sharing one value still produce that
            // partition once, because the outer query reads from featurepartition.
            sqlCode = sqlCode + " and minimum in (select value from problemsfeatures where problemid in(" + DALUtil.CheckIntArray(problemIDs) + ") and featureid = 1 and subjectid = -1)";
            #endregion

            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            List<FEATUREPARTITION> feapars = new List<FEATUREPARTITION>();
            DataTable table = new DataTable();
            helper.Fill(table, sqlCode);
            foreach (DataRow row in table.Rows)
            {
                FEATUREPARTITION featurepartition = new FEATUREPARTITION();
                featurepartition.FeaturepartitionID = Convert.ToInt32(row["FEATUREPARTITIONID"]);
                featurepartition.FeaturepartitionNumber = Convert.ToInt32(row["FEATUREPARTITIONNUMBER"]);
                featurepartition.ExtProperties = DBUtil.DB2Value(row["EXTPROPERTIES"], "").ToString();
                featurepartition.Name = row["NAME"].ToString();
                feapars.Add(featurepartition);
            }
            return feapars;
        }

        //获取指定featurepartitonID的 队形属性
        public static FEATUREPARTITION GetFeaturePartiton(int featurePartitonID)
        {
            #region SQLCODE

            string sqlCode = "select FEATUREPARTITIONID,FEATUREPARTITIONNUMBER, MINIMUM,MAXIMUM,EXTPROPERTIES,NAME,DESCRIPTION,LASTUPDATED,FEATUREID,Sort from FEATUREPARTITION where FEATUREPARTITIONID=@FEATUREPARTITIONID";

            #endregion

            int featureID = 0;

            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            using (IDataReader idr = helper.ExecuteReader(sqlCode, helper.MakeInParam("FEATUREPARTITIONID", featurePartitonID)))
            {
                if (idr.Read())
                {
                    FEATUREPARTITION featurepartition = new FEATUREPARTITION()
                    {
                        FeaturepartitionID = Convert.ToInt32(idr["FEATUREPARTITIONID"]),
                        FeaturepartitionNumber = Convert.ToInt32(idr["FEATUREPARTITIONNUMBER"]),
                        Minimum = float.Parse(idr["MINIMUM"].ToString()),
                        Maximum = float.Parse(idr["MAXIMUM"].ToString()),
                        ExtProperties = DBUtil.DB2Value(idr["EXTPROPERTIES"], "").ToString(),
                        Name = idr["NAME"].ToString(),
                        Description = DBUtil.DB2Value(idr["DESCRIPTION"], "").ToString(),
                        Lastupdated = Convert.ToDateTime(idr["LASTUPDATED"]),
                        Sort=Convert.ToInt32(DBUtil.DB2Value(idr["Sort"],0))                        
                    };
                    // Ordinal 8 is FEATUREID in the SELECT list.
                    featureID = Convert.ToInt32(idr[8]);
                    // The reader is closed before the nested GetFeature query so that no reader is
                    // held open during that lookup; the using block disposes it again on exit.
                    idr.Close();
                    idr.Dispose();
                    featurepartition.Feature = FEATUREService.GetFeature(featureID);
                    return featurepartition;

                }
                idr.Close();
                idr.Dispose();
                // An ID with no row yields null rather than an exception.
                return null;
            }
        }

        //获取指定featurepartiton名称的 队形属性
        public static FEATUREPARTITION GetFeaturePartiton(string featurePartitonName)
        {
            #region SQLCODE

            // The name lookup is limited to feature 1. If several of its partitions share the
            // name, the first row read is returned, and with no ORDER BY which row that is is not
            // fixed.
            string sqlCode = "select FEATUREPARTITIONID,FEATUREPARTITIONNUMBER, MINIMUM,MAXIMUM,EXTPROPERTIES,NAME,DESCRIPTION,LASTUPDATED,FEATUREID,Sort from FEATUREPARTITION where NAME=@NAME and Featureid=1";

            #endregion

            int featureID = 0;

            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            using (IDataReader idr = helper.ExecuteReader(sqlCode, helper.MakeInParam("NAME", featurePartitonName)))
            {
                if (idr.Read())
                {
                    FEATUREPARTITION featurepartition = new FEATUREPARTITION()
                    {
                        FeaturepartitionID = Convert.ToInt32(idr["FEATUREPARTITIONID"]),
                        FeaturepartitionNumber = Convert.ToInt32(idr["FEATUREPARTITIONNUMBER"]),
                        Minimum = float.Parse(idr["MINIMUM"].ToString()),
                        Maximum = float.Parse(idr["MAXIMUM"].ToString()),
                        ExtProperties = DBUtil.DB2Value(idr["EXTPROPERTIES"], "").ToString(),
                        Name = idr["NAME"].ToString(),
                        Description = DBUtil.DB2Value(idr["DESCRIPTION"], "").ToString(),
                        Lastupdated = Convert.ToDateTime(idr["LASTUPDATED"]),
                        Sort = Convert.ToInt32(DBUtil.DB2Value(idr["Sort"], 0))
                    };
                    featureID = Convert.ToInt32(idr[8]);
                    idr.Close();
                    idr.Dispose();
                    featurepartition.Feature = FEATUREService.GetFeature(featureID);
                    return featurepartition;

                }
                idr.Close();
                idr.Dispose();
                return null;
            }
        }

        //获取指定minimum和maximum的 队形属性
        public static FEATUREPARTITION GetFeaturePartitonByValue(int featureID, double value)
        {
            #region SQLCODE

            // Both bounds are inclusive. For feature 3 with partitions [0,5] and [5,10], value 5
            // matches both and the first row read wins, while 7.5 matches only [5,10]. Sort is not
            // selected, so the result keeps Sort 0.
            string sqlCode = "select FEATUREPARTITIONID,FEATUREPARTITIONNUMBER, MINIMUM,MAXIMUM,EXTPROPERTIES,NAME,DESCRIPTION,LASTUPDATED,FEATUREID from FEATUREPARTITION where  @value<=MAXIMUM and @value>=MINIMUM and FeatureID=@featureid";

            #endregion


            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            using (IDataReader idr = helper.ExecuteReader(sqlCode, helper.MakeInParam("value", value),helper.MakeInParam("featureid",featureID)))
            {
                if (idr.Read())
                {
                    FEATUREPARTITION featurepartition = new FEATUREPARTITION()
                    {
                        FeaturepartitionID = Convert.ToInt32(idr[0]),
                        FeaturepartitionNumber = Convert.ToInt32(idr[1]),
                        Minimum = float.Parse(idr[2].ToString()),
                        Maximum = float.Parse(idr[3].ToString()),
                        ExtProperties = DBUtil.DB2Value(idr[4], "").ToString(),
                        Name = idr[5].ToString(),
                        Description = DBUtil.DB2Value(idr[6], "").ToString(),
                        Lastupdated = Convert.ToDateTime(idr[7])
                    };
                    // Because of the WHERE clause, this reads back the same feature ID that was
                    // passed in.
                    featureID = Convert.ToInt32(idr[8]);
                    idr.Close();
                    idr.Dispose();
                    featurepartition.Feature = FEATUREService.GetFeature(featureID);
                    return featurepartition;

                }
                idr.Close();
                idr.Dispose();
                // A value outside every range of the feature returns null.
                return null;
            }
        }

        //获取第一个Featurepartition
        public static FEATUREPARTITION GetFirstFeaturepartiton()
        {
            #region SQLCODE

            // Picks the feature that sorts first by SYSTEM, then TYPE, and takes one of its
            // partitions. The partition query has no ORDER BY, so which partition comes back is
            // not fixed, and a chosen feature with no partitions returns null.
            string sqlCode = "select top 1 FEATUREPARTITIONID,FEATUREPARTITIONNUMBER,MINIMUM, MAXIMUM,EXTPROPERTIES,NAME,DESCRIPTION,LASTUPDATED,FEATUREID from featurepartition where FEATUREID=(select top 1 (FEATUREID) from feature order by SYSTEM,TYPE)";

            #endregion
            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            int featureID = 0;
            using (IDataReader idr = helper.ExecuteReader(sqlCode))
            {
                if (idr.Read())
                {
                    FEATUREPARTITION featurepartition = new FEATUREPARTITION()
                    {
                        FeaturepartitionID = Convert.ToInt32(idr[0]),
                        FeaturepartitionNumber = Convert.ToInt32(idr[1]),
                        Minimum = float.Parse(idr[2].ToString()),
                        Maximum = float.Parse(idr[3].ToString()),
                        ExtProperties = DBUtil.DB2Value(idr[4], "").ToString(),
                        Name = idr[5].ToString(),
                        Description = DBUtil.DB2Value(idr[6], "").ToString(),
                        Lastupdated = Convert.ToDateTime(idr[7])
                    };
                    featureID = Convert.ToInt32(idr[8]);
                    idr.Close();
                    idr.Dispose();
                    featurepartition.Feature = FEATUREService.GetFeature(featureID);
                    return featurepartition;

                }
                idr.Close();
                idr.Dispose();
                return null;
            }
        }

        //获取指定problemid的featurepartiton
        public static FEATUREPARTITION GetFeaturepartitionByProID(int problemid)
        {
            // Defaults to not loading EXTPROPERTIES.
            return GetFeaturepartitionByProID(problemid, false);
        }

        //获取指定problemid的featurepartiton
        public static FEATUREPARTITION GetFeaturepartitionByProID(int problemid, bool loadExt)
        {
            #region SQLCODE

            // The subquery is compared with '=', so SQL Server raises an error if a problem has
            // more than one featureid 1, subjectid -1 row. With no such row the comparison is NULL
            // and the method returns null. Only ID, number and name (plus EXTPROPERTIES when
            // loadExt is set) are filled, and Feature stays null.
            string sqlCode = "select FEATUREPARTITIONID,FEATUREPARTITIONNUMBER,NAME " + (loadExt ? ",EXTPROPERTIES" : "") + " from featurepartition where featureid=1 and minimum = (select value from problemsfeatures where problemid = @problemid and featureid = 1 and subjectid = -1)";

            #endregion

            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            using (IDataReader idr = helper.ExecuteReader(sqlCode, helper.MakeInParam("problemid", problemid)))
            {
                if (idr.Read())
                {
                    FEATUREPARTITION featurepartition = new FEATUREPARTITION()
                    {
                        FeaturepartitionID = Convert.ToInt32(idr["FEATUREPARTITIONID"]),
                        FeaturepartitionNumber = Convert.ToInt32(idr["FEATUREPARTITIONNUMBER"]),
                        Name = idr["NAME"].ToString()
                    };
                    if (loadExt) {
                        // This read skips DB2Value, so a NULL EXTPROPERTIES becomes an empty
                        // string through DBNull.ToString.
                        featurepartition.ExtProperties = idr["EXTPROPERTIES"].ToString();
                    }

                    idr.Close();
                    idr.Dispose();

                    return featurepartition;
                }
                idr.Close();
                idr.Dispose();
                return null;
            }
        }

        #endregion

        #region 检测数据的方法

        //检查是否有指定featureID的属性
        public static bool CheckFeaturepartitionByFeaID(int featureid)
        {
            #region SQLCODE

            string sqlCode = "select count(*) from FEATUREPARTITION where FEATUREID=@FEATUREID";

            #endregion

            // The parameter is built as a SqlParameter directly rather than through
            // helper.MakeInParam.
            SqlParameter[] parameters = {
					new SqlParameter("FEATUREID", featureid)};

            // True when at least one partition references the feature.
            if (Convert.ToInt32(Nature.DAL.Util.DBUtil.GetInstance().ExecuteScalar(sqlCode, parameters)) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查属性名称是否存在
        /// </summary>
        [Obsolete]
        public static bool CheckFeaturePartitionName(string Name, string ID, string featureID)
        {
            #region SQLCODE

            string sqlCode = "select * from FEATUREPARTITION where NAME=@name and FEATUREID=@FEATUREID";

            #endregion

            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // With an ID given, the row being edited is excluded. Renaming partition 5 to 'A' in
            // feature '2' reports a clash only if another partition of feature 2 is already named
            // 'A'. ID must parse as an integer, or Convert.ToInt32 throws FormatException.
            if (!string.IsNullOrEmpty(ID))
            {
                sqlCode = sqlCode + " and FEATUREPARTITIONID <>@ID";
                helper.Fill(dt, sqlCode, helper.MakeInParam("name", Name), helper.MakeInParam("ID", Convert.ToInt32(ID)),helper.MakeInParam("FEATUREID",featureID));
            }
            else {
                // Without an ID, any partition of the feature with that name counts, which fits a
                // partition that has no ID yet.
                helper.Fill(dt, sqlCode, helper.MakeInParam("name", Name), helper.MakeInParam("FEATUREID", featureID));
            }
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        //获取FEATUREPARTITION的FEATUREPARTITIONID最大值加1
        public static int GetFeaturePartitionNumber()
        {
            #region SQLCODE

            // Returns the highest existing FEATUREPARTITIONID plus one, e.g. 41 when the top ID is
            // 40. On an empty table max() is NULL, and Convert.ToInt32 of the DBNull result throws
            // InvalidCastException.
            string sqlCode = "select max(FEATUREPARTITIONID)+1 from FEATUREPARTITION";

            #endregion
            return Convert.ToInt32(Nature.DAL.Util.DBUtil.GetInstance().ExecuteScalar(sqlCode));
        }

        //获取指定featureID的FEATUREPARTITIONNUMBER最大值
        public static int GetFeaturePartitionNumber(int featureID)
        {
            #region SQLCODE

            // Gets the highest MINIMUM among the feature's partitions, and only when the feature's
            // type is 0. Other types, or a feature with no partitions, give DBNull.
            string sqlCode = "select max(fp.minimum) from featurepartition fp inner join feature f on f.featureid=fp.featureid where f.featureid=@featureid and f.type=0";

            #endregion

            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            object maxNumber = helper.ExecuteScalar(sqlCode,helper.MakeInParam("featureid",featureID));


            // Gets the highest FEATUREPARTITIONNUMBER over the whole table, regardless of feature.
            string maxNumberSql = "select max(FeaturePartitionNumber) from FEATUREPARTITION";
            object maxCommon =helper.ExecuteScalar(maxNumberSql);
            // In both branches an empty table leaves maxCommon as DBNull, and Convert.ToInt32 then
            // throws InvalidCastException.
            int max = 0;
            // With no type-0 minimum, the result is the table-wide number plus one, e.g. 13 when
            // the top number is 12.
            if(DBNull.Value.Equals(maxNumber)){
                max = Convert.ToInt32(maxCommon) + 1;
            }else{
                // Otherwise the larger of the two values is incremented: minimum 20 with number 12
                // gives 21, and minimum 7 with number 12 gives 13.
                max = Convert.ToInt32(maxNumber)  > Convert.ToInt32(maxCommon) ? Convert.ToInt32(maxNumber) : Convert.ToInt32(maxCommon);
                max++;
            }

            
            return max;
        }

        //获取featurepartition中指定featureID的最大Maximum
        public static float GetMaximumValueByFeatureID(int featureID)
        {
            #region SQLCODE

            // The IF tests whether the feature has partitions. The subquery returns one distinct
            // string length of the feature ID when rows exist (2 for ID 12) and NULL when none do.
            // NULL > 0 is not true, so the ELSE branch runs in that case.
            string sqlCode = "if (select distinct Len(ISNULL(featureID,'')) from featurepartition where featureID = @featureID) > 0 ";
            // With partitions present, the result is their largest MAXIMUM.
            sqlCode = sqlCode + " select max(maximum) from featurepartition where featureid = @featureID ";
            sqlCode = sqlCode + " else ";
            // Without partitions, the feature's own MINIMUM is returned instead: a feature with
            // minimum 0 and no partitions yields 0.
            sqlCode = sqlCode + " select minimum from feature where featureID = @featureID";
            #endregion
            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            using (IDataReader idr = helper.ExecuteReader(sqlCode, helper.MakeInParam("featureID", featureID)))
            {
                if (idr.Read())
                {
                    // float.Parse works on the string form, so a NULL result such as a NULL
                    // feature minimum becomes an empty string and throws FormatException.
                    float maxValue = float.Parse(idr[0].ToString());
                    idr.Close();
                    idr.Dispose();
                    return maxValue;

                }
                idr.Close();
                idr.Dispose();
                // -1 comes back only when no row is returned, as when the ID has neither
                // partitions nor a feature row.
                return -1;
            }
        }

        //检查是否有指定FeatureID的Partitions
        public static bool GetHaspartitions(int featureID)
        {
            #region SQLCODE

            // At most one row comes back, because every matching row has the same feature ID and
            // so the same length; any row at all means the feature has partitions.
            string sqlCode = "select distinct Len(ISNULL(featureID,'')) from featurepartition where featureID = @featureID";

            #endregion

            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            using (IDataReader idr = helper.ExecuteReader(sqlCode, helper.MakeInParam("featureID", featureID)))
            {
                if (idr.Read())
                {
                    // Returning inside the using block still disposes the reader.
                    return true;

                }
                return false;            
            }
        }

        #endregion

        #region CRUD操作
        
        //添加FEATUREPARTITION数据
		public static int AddFeaturePartition(FEATUREPARTITION featurepartition)
		{
            #region SQLCODE
            // LASTUPDATED is not in the column list, and Created comes from the server clock.
            // FeaturePartitionCode gets a fresh GUID string on each insert.
            string sqlCode = "insert into FEATUREPARTITION (FEATUREID,FEATUREPARTITIONNUMBER,MINIMUM,MAXIMUM,EXTPROPERTIES,NAME,DESCRIPTION,Created,CreateID,FeaturePartitionCode,Sort) values (@FEATUREID,@FEATUREPARTITIONNUMBER,@MINIMUM,@MAXIMUM,@EXTPROPERTIES,@NAME,@DESCRIPTION,getdate(),@createID,@FeaturePartitionCode,@Sort)";
            #endregion
            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            // featurepartition.Feature must be set, because its FeatureID is read for the
            // FEATUREID parameter.
            DbParameter[] SqlParams = {
                                      helper.MakeInParam("FEATUREID",featurepartition.Feature.FeatureID),    
                                      helper.MakeInParam("FEATUREPARTITIONNUMBER",featurepartition.FeaturepartitionNumber), 
                                      helper.MakeInParam("MINIMUM",featurepartition.Minimum),
									  helper.MakeInParam("MAXIMUM",featurepartition.Maximum),					  
									  helper.MakeInParam("EXTPROPERTIES",DBUtil.GetNull(featurepartition.ExtProperties)),
					                  helper.MakeInParam("NAME",featurepartition.Name),
                                      helper.MakeInParam("DESCRIPTION",DBUtil.GetNull(featurepartition.Description)),
                                      helper.MakeInParam("createID",DBUtil.GetNull(featurepartition.CreateID)),
                                      helper.MakeInParam("FeaturePartitionCode",Guid.NewGuid().ToString()),
                                      helper.MakeInParam("Sort",featurepartition.Sort)};
            // Appending SELECT @@IDENTITY makes the batch's scalar result the identity value
            // generated on that connection, which is returned as the new ID.
            sqlCode = sqlCode + "SELECT @@IDENTITY";
            return Convert.ToInt32(helper.ExecuteScalar(sqlCode, SqlParams));
		}

        //添加审核功能相关的FEATUREPARTITION数据
        public static bool AddAuditPartition(string Name, int value)
        {
            #region SQLCODE
            // Audit partitions are stored under feature ID -1, with number, minimum and maximum
            // all equal to value. Value 3, for example, writes a [3,3] partition numbered 3.
            string sqlCode = "insert into FEATUREPARTITION (FEATUREID,FEATUREPARTITIONNUMBER,MINIMUM,MAXIMUM,NAME,LASTUPDATED) values (-1,@FEATUREPARTITIONNUMBER,@MINIMUM,@MAXIMUM,@NAME,getdate())";             
            #endregion

            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            DbParameter[] SqlParams = {helper.MakeInParam("FEATUREPARTITIONNUMBER",value), 
                                      helper.MakeInParam("MINIMUM",value),
									  helper.MakeInParam("MAXIMUM",value),
					                  helper.MakeInParam("NAME",Name)};

            // True when the insert wrote a row.
            if (helper.ExecuteNonQuery(sqlCode, SqlParams) > 0)
            {
                return true;
            }
            return false;
        }

        //删除FEATUREPARTITION数据
        public static bool DelFeaturePartition(int featuretitionID)
        {
            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();

            try
            {
                // Deletion runs in the sp_drop_featurepartition stored procedure. Any exception is
                // logged with its stack trace and reported as false rather than rethrown.
                helper.ExecuteProcedure("sp_drop_featurepartition", helper.MakeInParam("featurepartitionid", featuretitionID));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "FEATUREPARTITIONService.DelFeaturePartition", ex.StackTrace);
                return false;
            }
        }

        //删除ANALYSIS中AUDIT的属性范围
        public static bool DelAuditPartition(int featureID)
        {
            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            #region SQLCODE

            // Removes every partition stored under feature ID -1, the ID AddAuditPartition writes,
            // and returns false when none existed.
            string sqlCode = " delete featurepartition where featureid=-1 ";
            #endregion


            if (helper.ExecuteNonQuery(sqlCode) > 0)
            {
                return true;
            }
            return false;
        }

        //修改FEATUREPARTITION数据(自定义的属性)
        public static bool ModifyFeaturePartition(FEATUREPARTITION featurepartition)
        {
            string sqlCode = "";
            DbParameter[] parameters = null;
            IDBHelper helper = DBUtil.GetInstance();

            // The first statement writes feature, EXTPROPERTIES, name and Sort, and leaves MINIMUM
            // and MAXIMUM as stored. The second also writes the range. Both stamp LASTUPDATED with
            // the server clock.
            if (string.IsNullOrEmpty(featurepartition.Minimum.ToString()) && string.IsNullOrEmpty(featurepartition.Maximum.ToString()))
            {
                sqlCode = "update FEATUREPARTITION set FEATUREID=@FEATUREID,EXTPROPERTIES=@EXTPROPERTIES,NAME=@NAME,Sort=@Sort,LASTUPDATED=getdate() where FEATUREPARTITIONID=@FEATUREPARTITIONID";
                parameters = new DbParameter[] {
					helper.MakeInParam("FEATUREPARTITIONID",featurepartition.FeaturepartitionID), 
					helper.MakeInParam("FEATUREID",featurepartition.Feature.FeatureID), 
					helper.MakeInParam("EXTPROPERTIES",DBUtil.GetNull(featurepartition.ExtProperties)), 
					helper.MakeInParam("NAME",featurepartition.Name),
                    helper.MakeInParam("Sort",featurepartition.Sort)};
            }
            else {
                // Neither statement writes DESCRIPTION, so a changed Description on the model is
                // not saved by this method.
                sqlCode = "update FEATUREPARTITION set FEATUREID=@FEATUREID,MINIMUM=@MINIMUM,MAXIMUM=@MAXIMUM,EXTPROPERTIES=@EXTPROPERTIES,NAME=@NAME,Sort=@Sort,LASTUPDATED=getdate() where FEATUREPARTITIONID=@FEATUREPARTITIONID";
                parameters = new DbParameter[] {
						helper.MakeInParam("FEATUREPARTITIONID",featurepartition.FeaturepartitionID), 
						helper.MakeInParam("FEATUREID",featurepartition.Feature.FeatureID),
                        helper.MakeInParam("MINIMUM",featurepartition.Minimum),
                        helper.MakeInParam("MAXIMUM",featurepartition.Maximum), 
						helper.MakeInParam("EXTPROPERTIES",DBUtil.GetNull(featurepartition.ExtProperties)), 
						helper.MakeInParam("NAME",featurepartition.Name),
                        helper.MakeInParam("Sort",featurepartition.Sort)};
            }

            // False means no row has that FEATUREPARTITIONID.
            if (helper.ExecuteNonQuery(sqlCode, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        //修改FEATUREPARTITION数据(系统默认的属性)--没改sort
        public static bool ModifyPartition(FEATUREPARTITION featurepartition)
        {
            #region SQLCODE
            // MINIMUM, MAXIMUM, Sort and DESCRIPTION are left as stored. LASTUPDATED comes from
            // the model rather than the server clock, so the caller must set Lastupdated.
            string sqlCode = "update FEATUREPARTITION set FEATUREID=@FEATUREID,EXTPROPERTIES=@EXTPROPERTIES,NAME=@NAME,LASTUPDATED=@LASTUPDATED where FEATUREPARTITIONID=@FEATUREPARTITIONID";
            #endregion
            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            DbParameter[] parameters = {
						helper.MakeInParam("FEATUREPARTITIONID",featurepartition.FeaturepartitionID), 
						helper.MakeInParam("FEATUREID",featurepartition.Feature.FeatureID), 
                        helper.MakeInParam("EXTPROPERTIES",DBUtil.GetNull(featurepartition.ExtProperties)), 
						helper.MakeInParam("NAME",featurepartition.Name),
                        helper.MakeInParam("LASTUPDATED",featurepartition.Lastupdated)};

            if (helper.ExecuteNonQuery(sqlCode, parameters) > 0)
            {
                return true;
            }
            return false;
        }



        #endregion

        #region 其他

        //获取指定课程集合公共属性集合(本方法只是向题库审核提供特殊支持)
        public static List<FEATUREPARTITION> GetCommonFeaturePartiton(int featureid, string courseIDs)
        {
            //入数据库
            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            //只支持sqlserver
            if (DBUtil.ProviderName.Equals("System.Data.SqlClient"))
            {
                // A temp table exists only for the session that created it, so the create, the
                // bulk copy and the query all have to run on the helper's connection inside this
                // transaction.
                IDbTransaction tran = helper.BeginTransaction();
                //建临时表
                helper.ExecuteNonQuery("create table #CourseIDs(CourseID int not null)");
                // The helper's own connection, together with the transaction, is handed to
                // SqlBulkCopy, so the copied rows land in this session's #CourseIDs.
                IDbConnection conn = helper.GetDbConnection();
                //constIDS转化为DataTable
                string[] ids = courseIDs.Split(',');
                DataTable dt = new DataTable();
                dt.Columns.Add("CourseID", typeof(int));
                foreach (string id in ids)
                {
                    // Each comma-separated piece must parse as an integer: '3,7,9' gives three
                    // rows, while an empty string or a non-numeric piece makes Convert.ToInt32
                    // throw FormatException.
                    dt.Rows.Add(Convert.ToInt32(id));
                }
                SqlBulkCopy bulkCopy = new SqlBulkCopy(conn as SqlConnection, SqlBulkCopyOptions.Default, tran as SqlTransaction);
                bulkCopy.DestinationTableName = "#CourseIDs"; //目标表
                bulkCopy.BatchSize = 100; //每批次的行数            
                SqlBulkCopyColumnMapping colum = new SqlBulkCopyColumnMapping("CourseID", "CourseID");
                bulkCopy.ColumnMappings.Add(colum);
                bulkCopy.WriteToServer(dt);

                //取出ids
                string sql = "select courseID from #courseIDs";
                //获取对应课程特有的属性列表
                #region SQLCODE
                int feaID = 0;
                // Returns the partitions of the given feature that are linked to at least one of
                // the listed courses. A partition shared by several courses appears only once,
                // because it is selected from FEATUREPARTITION through IN.
                string sqlCode = "select FEATUREPARTITIONID,[NAME],MINIMUM,MAXIMUM,FeatureID,EXTPROPERTIES from FEATUREPARTITION where FEATUREID =@featureid AND FeaturePartitionID In ";
                sqlCode = sqlCode + "( Select DISTINCT FeaturePartitionID From COURSESFEATUREPARTITIONS  Where CourseID In (" + sql + "))";
                sqlCode = sqlCode + " Order by FeatureID,Sort,FeaturePartitionID";
 
                #endregion

                List<Nature.Model.FEATUREPARTITION> feapar_list = new List<FEATUREPARTITION>();
                DataTable table = new DataTable();
                helper.Fill(table, sqlCode, helper.MakeInParam("featureid", featureid));
                foreach (DataRow row in table.Rows)
                {
                    Nature.Model.FEATUREPARTITION item = new Nature.Model.FEATUREPARTITION();
                    item.FeaturepartitionID = Convert.ToInt32(row[0]);
                    item.Name = row[1].ToString();
                    item.Minimum = float.Parse(row[2].ToString());
                    item.Maximum = float.Parse(row[3].ToString());
                    item.ExtProperties = DBUtil.DB2Value(row["EXTPROPERTIES"], "").ToString();
                    // Ordinal 4 is FeatureID in this SELECT list, and each row triggers its own
                    // GetFeature lookup.
                    feaID = Convert.ToInt32(row[4]);
                    item.Feature = FEATUREService.GetFeature(feaID);
                    feapar_list.Add(item);
                }
                // The temp table is dropped and the transaction committed only after the query has
                // run.
                helper.ExecuteNonQuery("drop table #CourseIDs");
                helper.CommitTransaction();
                return feapar_list;
            }
            // Providers other than SqlClient get null, not an empty list.
            return null;
        }

        //获取指定课程的课程属性和公共属性map(用于海量数据的更新)
        public static List<FEATUREPARTITION> GetFeaturePartitionInfos(int courseid, int featureid)
        {
            // Selects the partitions of feature featureid that COURSESFEATUREPARTITIONS links to
            // courseid, ordered by feature, Sort and ID. The reads below index columns 0–5 in this
            // order.
            string sqlcode = "SELECT FEATUREPARTITIONID,MINIMUM,MAXIMUM,EXTPROPERTIES,NAME,FEATUREID FROM FEATUREPARTITION WHERE FEATUREPARTITIONID IN";
            sqlcode = sqlcode + " (SELECT FEATUREPARTITIONID FROM COURSESFEATUREPARTITIONS WHERE featurepartitionid in (select featurepartitionid from featurepartition where featureid = @feaid) and courseid =@courid)";
            sqlcode = sqlcode + " Order by FeatureID,Sort,FeaturePartitionID";
            IDBHelper helper = DBUtil.GetInstance();
            int featid = 0;
            List<FEATUREPARTITION> fmap_list = new List<FEATUREPARTITION>();
            DataTable table = new DataTable();
            helper.Fill(table, sqlcode, helper.MakeInParam("courid", courseid), helper.MakeInParam("feaid", featureid));
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    Nature.Model.FEATUREPARTITION f = new Nature.Model.FEATUREPARTITION();
                    f.FeaturepartitionID = Convert.ToInt32(row[0]);
                    f.Minimum = float.Parse(row[1].ToString());
                    f.Maximum = float.Parse(row[2].ToString());
                    f.ExtProperties = DBUtil.DB2Value(row[3], "").ToString();
                    f.Name = row[4].ToString();
                    featid = Convert.ToInt32(row[5]);
                    // Each row triggers its own GetFeature lookup, even though all rows share the
                    // same feature.
                    f.Feature = FEATUREService.GetFeature(featid);
                    fmap_list.Add(f);
                }
                return fmap_list;
            }
            return null;
        }

        //获取FeaturePartitionTable
        public static DataTable GetFeaturePartitionTable()
        {
            // No ordering and no conversion are applied, so callers see database types and NULLs
            // as stored, and reordering this column list changes what their indexes read.
            string sqlcode = "SELECT FEATUREPARTITIONID,MINIMUM,MAXIMUM,EXTPROPERTIES,NAME,FEATUREID FROM FEATUREPARTITION";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable table = new DataTable();
            helper.Fill(table, sqlcode);
            return table;
        }

        /// <summary>
        /// 获取题型属性的featurepartitonID与EXT属性
        /// </summary>
        public static Dictionary<int, string> GetExtByFeaID()
        {
            #region SQLCODE

            string sqlCode = "Select FEATUREPARTITIONID,EXTPROPERTIES FROM FEATUREPARTITION Where FeatureID IN ";
            // The subquery reduces to FeatureID = 1, so only partitions of feature 1 are returned.
            sqlCode = sqlCode + " (Select FeatureID From Feature Where FeatureID=1)";
            #endregion

            IDBHelper helper = DBUtil.GetInstance();
            Dictionary<int, string> rsDic = new Dictionary<int, string>();
            DataTable table = new DataTable();
            helper.Fill(table, sqlCode);
            foreach (DataRow row in table.Rows)
            {
                // A NULL EXTPROPERTIES is stored as an empty string. Dictionary.Add throws
                // ArgumentException if an ID repeats.
                rsDic.Add(Convert.ToInt32(row[0]), row[1].ToString());
            }
            return rsDic;
        }

        /// <summary>
        /// 获取问题集合的类别属性/分部下属作业,章节,知识点,题型属性集合(结合具体科目)
        /// </summary>
        public static Dictionary<int, int> GetFeaIDProID(int subID, string problemIDs)
        {
            #region SQLCODE

            string sqlCode = "Select a.FeaturePartitionID, b.ProblemID from FeaturePartition a, PROBLEMSFEATURES b where";
            // A value matches a partition when it lies inside that partition's inclusive
            // MINIMUM–MAXIMUM range for the same feature, and only values for subID or for subject
            // -1 are considered.
            sqlCode = sqlCode + " (b.SubjectID= @subID OR b.SUBJECTID=-1) AND b.value >= a.MINIMUM AND b.value <= a.MAXIMUM AND ";
            // The problem ID filter sits inside the feature subquery but refers to b, so it still
            // restricts the outer rows. The IDs are spliced in after DALUtil.CheckIntArray.
            sqlCode = sqlCode + " a.FeatureID = b.FeatureID AND b.FeatureID in ( Select FeatureID From Feature Where FeatureID=1 AND b.PROBLEMID IN (" + DALUtil.CheckIntArray(problemIDs) + ")) order by b.SubjectID";
            #endregion

            IDBHelper helper = DBUtil.GetInstance();
            Dictionary<int, int> rsDic = new Dictionary<int, int>();
            DataTable table = new DataTable();
            // Example: problem 42 with a -1 value in partition 10 and a subID value in partition
            // 11 ends as 42 → 11. This holds when subID is above -1, so that its rows sort last.
            helper.Fill(table, sqlCode, helper.MakeInParam("subID", subID));
            foreach (DataRow row in table.Rows)
            {
                // The key is the problem ID. Rows come in SubjectID order, so a subject value
                // overrides a -1 value that falls in another partition.
                rsDic[Convert.ToInt32(row[1])] = Convert.ToInt32(row[0]);
            }
            return rsDic;
        }

        public static List<int> GetFPIDsByFeatureIDs(List<int> featureIDs)
        {
            // The feature IDs are joined into the IN list by Nature.Common.Util.Join.
            string sql = "select featurepartitionID from featurepartition where featureid in (" + Nature.Common.Util.Join(featureIDs) + ")";
            IDBHelper helper = DBUtil.GetInstance();
            List<int> resultDic = new List<int>();
            DataTable table = new DataTable();
            helper.Fill(table, sql);
            foreach (DataRow row in table.Rows)
            {
                resultDic.Add(Convert.ToInt32(row[0]));
            }
            return resultDic;

        }

        /// <summary>
        /// 获取数值型的属性ID。
        /// </summary>
        public static List<int> GetNumericPartID()
        {
            // Selects the partitions of every feature whose type is 1.
            string sql = "select featurepartitionid from featurepartition where featureid in (select featureid from feature where type = 1)";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable table = new DataTable();
            List<int> resultDic = new List<int>();
            helper.Fill(table, sql);
            foreach (DataRow row in table.Rows)
            {
                resultDic.Add(Convert.ToInt32(row[0]));
            }
            return resultDic;
        }

        /// <summary>
        /// 根据属性ID，获取属性的名称.
        /// </summary>
        public static List<FEATUREPARTITION> GetPartitionsByPartitionIDs(string partitionIDs)
        {
            List<FEATUREPARTITION> featurepartition_list = new List<FEATUREPARTITION>();
            // Null or empty input returns an empty list without querying.
            if (string.IsNullOrEmpty(partitionIDs))
            {
                return featurepartition_list;
            }

            #region SQLCODE

            string sqlCode = "select FEATUREPARTITIONID,FEATUREPARTITIONNUMBER,MINIMUM, MAXIMUM,EXTPROPERTIES,NAME,DESCRIPTION,LASTUPDATED,FEATUREID from FEATUREPARTITION where FEATUREPARTITIONID in (" + DALUtil.CheckIntArray(partitionIDs) + ")";
            // Sort drives the order but is not selected, so items keep Sort 0.
            sqlCode = sqlCode + " Order by FEATUREID,Sort,FeaturePartitionID asc";
            #endregion

            int featureID = 0;
            
            IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            DataTable table = new DataTable();
            helper.Fill(table, sqlCode);
            foreach (DataRow row in table.Rows)
            {
                FEATUREPARTITION featurepartition = new FEATUREPARTITION();
                featurepartition.FeaturepartitionID = Convert.ToInt32(row[0]);
                featurepartition.FeaturepartitionNumber = Convert.ToInt32(row[1]);
                featurepartition.Minimum = float.Parse(row[2].ToString());
                featurepartition.Maximum = float.Parse(row[3].ToString());
                featurepartition.ExtProperties = DBUtil.DB2Value(row[4], "").ToString();
                featurepartition.Name = row[5].ToString();
                featurepartition.Description = DBUtil.DB2Value(row[6], "").ToString();
                featurepartition.Lastupdated = Convert.ToDateTime(row[7]);
                featureID = Convert.ToInt32(row[8]);
                // Each row triggers its own GetFeature lookup.
                featurepartition.Feature = FEATUREService.GetFeature(featureID);
                featurepartition_list.Add(featurepartition);
            }
            return featurepartition_list;
        }

		#endregion

  
    }
}
