/*
 * Reads and writes rows of the FEATURE table, joined to FEATUREFORMAT, and turns them into FEATURE
 * objects with an attached FEATUREFORMAT. Every query gets a helper from DBUtil.GetInstance() and
 * either fills a DataTable or reads with a data reader. Most list queries extend the shared
 * SQL_QUERY text with a WHERE or ORDER BY clause and pass the result to Fill2ListFEATURE, so its
 * column list and that mapper must change together. Rows with non-positive FEATUREID, such as the
 * -1 row created by AddProblemAuditFeature, are filtered out by the "featureID>0" clauses that
 * many of the queries append.
 */
using System;
using System.Transactions;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using Nature.Model;
using Nature.DAL.Util;
using Nature.Common;

namespace Nature.DAL
{
    public class FEATUREService
    {

        /// <summary>
        /// 查出所有试题类，知识点,能力，审核状态
        /// </summary>
        /// <returns></returns>
        public static List<FEATURE> GetAllFeatures()
        {
            // Passing false adds no filter, so the non-positive rows are returned as well.
            return GetAllFeatures(false);
        }

        /// <summary>
        /// 查出所有试题类，知识点,能力，审核状态
        /// </summary>
        /// <returns></returns>
        public static List<FEATURE> GetAllFeatures(bool AuditFeature)
        {
            // SQL_QUERY has no WHERE clause of its own, so the filter below can start with
            // "where".
            string sql = SQL_QUERY;
            if (AuditFeature)
            {
                // Drops rows with ID 0 or below, such as the -1 audit-status row inserted by
                // AddProblemAuditFeature.
                sql += " where  f.FEATUREID>0";
            }
                IDBHelper dbHelper = DBUtil.GetInstance();
                DataTable dt = new DataTable();
                dbHelper.Fill(dt, sql);

                return Fill2ListFEATURE(dt);
      
        }

        /// <summary>
        /// Shared base query. It ends after the join and has no WHERE or ORDER BY, so callers
        /// append either one. Its column names and the FormatName and FormatDescription aliases are
        /// the keys that Fill2ListFEATURE reads, so renaming a column here breaks the mapper.
        /// </summary>
        private static string SQL_QUERY = "select f.FEATUREID,f.FEATURENUMBER,f.TYPE,f.SUBJECTSENSITIVE,f.MINIMUM,f.MAXIMUM,f.VALUEINCREMENT,f.DEFAULTVALUE,f.[SYSTEM],f.[NAME],f.FEATUREFORMATID,f.CreateID"
          + " ,ff.FORMAT,ff.NAME as FormatName,ff.DESCRIPTION as FormatDescription from FEATURE f inner join FEATUREFORMAT ff on f.FEATUREFORMATID =ff.FEATUREFORMATID ";

        /// <summary>
        /// Maps each joined row to a FEATURE with a nested FEATUREFORMAT. The numeric columns go
        /// through Convert.ToInt32 or double.Parse with no null handling, so a NULL in any of them
        /// throws. Only Name and CreateID fall back to the defaults given to DB2Value. Description
        /// is never read, because SQL_QUERY does not select it.
        /// </summary>
        private static List<FEATURE> Fill2ListFEATURE(DataTable dt)
        {
            List<FEATURE> features = new List<FEATURE>();
            foreach (DataRow dr in dt.Rows)
            {
                FEATURE feature = new FEATURE();

                feature.FeatureID = Convert.ToInt32(dr["FeatureID"]);
                feature.FeatureNumber = Convert.ToInt32(dr["FeatureNumber"]);
                feature.Type = Convert.ToInt32(dr["Type"]);
                feature.SubjectSensitive = Convert.ToInt32(dr["SubjectSensitive"]);
                // double.Parse on the ToString() text depends on the current culture's decimal
                // separator, because the value makes a round trip through a string.
                feature.Minimum = double.Parse(dr["Minimum"].ToString());
                feature.Maximum = double.Parse(dr["Maximum"].ToString());
                feature.ValueIncrement = double.Parse(dr["ValueIncrement"].ToString());
                feature.DefaultValue = double.Parse(dr["DefaultValue"].ToString());
                feature.System = Convert.ToInt32(dr["System"]);
                feature.Name = Nature.DAL.Util.DBUtil.DB2Value(dr["Name"], "").ToString();
                feature.CreateID = Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(dr["CreateID"], 0));

                FEATUREFORMAT ff = new FEATUREFORMAT();
                ff.FeatureformatID = Convert.ToInt32(dr["FeatureformatID"]);
                ff.Format = DBUtil.DB2Value(dr["Format"], "").ToString();
                // DataRow lookup by name also matches case-insensitively, so "FORMATNAME" finds
                // the FormatName alias from SQL_QUERY.
                ff.Name = DBUtil.DB2Value(dr["FORMATNAME"], "").ToString();
                ff.Description= DBUtil.DB2Value(dr["FORMATDESCRIPTION"], "").ToString();
                feature.Featureformat = ff;
              
                features.Add(feature);
            }

            return features;
        }

        /// <summary>
        /// 获取所有试题类，知识点,能力，审核状态 按SYSTEM,TYPE排序
        /// </summary>
        /// <returns></returns>
        public static List<FEATURE> GetAllFeatureASC()
		{
            // Appending ORDER BY straight after SQL_QUERY works only because the base query has no
            // WHERE. For example, rows with SYSTEM 0 come before SYSTEM 1, and within each SYSTEM
            // value they are ordered by TYPE.
            string sql = SQL_QUERY + " order by f.SYSTEM,f.TYPE";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);

            return Fill2ListFEATURE(dt);
		}

        /// <summary>
        /// Follows the chain problemscontents → content → course → coursesfeaturepartitions →
        /// featurepartition → feature, so it returns every feature linked to any course that
        /// contains the problem. Only FeatureID, Type and Name are filled on each result.
        /// </summary>
        public static List<FEATURE> GetFeatureByProblem(int problemID, bool onlyPositiveIDs)
        {
            string sql = "select featureid,[type],[name] from feature where featureid in ( ";
            sql += " select distinct featureid from featurepartition where featurepartitionid in ( ";
            sql += " select distinct featurepartitionid from coursesfeaturepartitions where courseid in ( ";
            sql += " select distinct COURSEID from content where contentid in (select distinct contentid from problemscontents where problemid = @problemID))))";

            if (onlyPositiveIDs)
            {
                // Appended after all the nested subqueries close, so it narrows the outer feature
                // query and not the inner ones.
                sql += " and feature.featureid>0 ";
            }
            sql += " order by featureid";
            List<FEATURE> features = new List<FEATURE>();

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // The nested subqueries contain only the single @problemID placeholder, so this one
            // parameter is enough.
            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("problemID", problemID));

            foreach (DataRow dr in dt.Rows)
            {
                FEATURE feature = new FEATURE();

                feature.FeatureID = Convert.ToInt32(dr["FeatureID"]);
                feature.Type = Convert.ToInt32(dr["Type"]);
                feature.Name = DBUtil.DB2Value(dr["Name"], "").ToString();

                features.Add(feature);
            }
            return features;
        }

        public static List<FEATURE> GetFeatureByProblem(int problemID)
        {
            return GetFeatureByProblem(problemID, false);

        }
        /// <summary>
        /// 返回系统featureid
        /// </summary>
        /// <returns></returns>
        public static List<int> GetFeatureIDs()
        {
            // Returns only the IDs of features that have both [system]=1 and type=1, the same pair
            // of conditions that CheckFeatureExist tests.
            string sql = "select featureid from feature where [system]=1 and type=1";       
            List<int> featureIDs = new List<int>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {            
              featureIDs.Add(Convert.ToInt32(dr[0]));
            }
            return featureIDs;
        }

        /// <summary>
        /// Returns null when no row matches. Unlike SQL_QUERY, the select list here also includes
        /// f.Description, and that field is filled. CreateID is selected but not copied into the
        /// result.
        /// </summary>
        public static FEATURE GetFeature(int featureID)
        {

            string sql = "select f.FEATUREID,f.FEATURENUMBER,f.TYPE,f.SUBJECTSENSITIVE,f.MINIMUM,f.MAXIMUM,f.VALUEINCREMENT,f.DEFAULTVALUE,f.[SYSTEM],f.[NAME],f.Description,f.FEATUREFORMATID,f.CreateID"
                + " ,ff.FORMAT,ff.NAME as FormatName,ff.DESCRIPTION as FormatDescription from FEATURE f inner join FEATUREFORMAT ff on f.FEATUREFORMATID =ff.FEATUREFORMATID "
                + " where f.FEATUREID=@FEATUREID";


            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("FEATUREID", featureID)))
            {
                if (dr.Read())
                {
                    FEATURE feature = new FEATURE()
                    {
                        FeatureID = Convert.ToInt32(dr["FeatureID"]),
                        FeatureNumber = Convert.ToInt32(dr["FeatureNumber"]),
                        Type = Convert.ToInt32(dr["Type"]),
                        SubjectSensitive = Convert.ToInt32(dr["SubjectSensitive"]),
                        Minimum = Convert.ToDouble(dr["Minimum"]),
                        Maximum = Convert.ToDouble(dr["Maximum"]),
                        ValueIncrement = double.Parse(dr["ValueIncrement"].ToString()),
                        DefaultValue = double.Parse(dr["DefaultValue"].ToString()),
                        System = Convert.ToInt32(dr["System"]),
                        Name = DBUtil.DB2Value(dr["Name"], "").ToString(),
                        Description = DBUtil.DB2Value(dr["Description"], "").ToString(),
                    };

                    FEATUREFORMAT ff = new FEATUREFORMAT();
                    ff.FeatureformatID = Convert.ToInt32(dr["FeatureformatID"]);
                    ff.Format = DBUtil.DB2Value(dr["Format"], "").ToString();
                    ff.Name = DBUtil.DB2Value(dr["FORMATNAME"], "").ToString();
                    ff.Description= DBUtil.DB2Value(dr["FORMATDESCRIPTION"], "").ToString();
                    feature.Featureformat = ff;
                    // The reader is closed here before the return, and the enclosing using block
                    // disposes it again on exit.
                    dr.Close();
                    dr.Dispose();
                    return feature;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 1知识点 0 试题版本
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static List<FEATURE> GetFeatureByType(int type)
        {
            // type 1 selects features whose type equals 1. Any other argument is rewritten to 1
            // and the query becomes "type != 1". For example, calling with 0 or with 5 returns the
            // same set: every feature with a positive ID whose type is not 1.
            string sql = "";
            if (type == 1)
            {
                sql = SQL_QUERY + " where f.type = @type and f.featureID>0";
            }
            else
            {
                type = 1;
                sql = SQL_QUERY + " where f.type != @type and f.featureID>0"; 
            }


            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("type", type));
            return Fill2ListFEATURE(dt);
        }



        public static List<FEATURE> GetFeatureBycourseID(int courseID)
        {
            // -1 makes the type filter be left out of the query below, so features of every type
            // come back.
            return GetFeatureBycourseID(courseID, -1);
        }

        public static List<FEATURE> GetFeatureBycourseID(int courseID, int typeID)//get KPs and Skills who have at least one featurepartition  under this course
        {
            // The "where 1=1" prefix lets the optional type clause start with "and" in both cases.
            // A negative typeID leaves out the clause but still passes @typeID in dbParams below.
            string sql = SQL_QUERY + " where 1=1 " + (typeID >= 0 ? " and f.type = @typeID " : "")
                + " and f.featureid in (select distinct featureid from featurepartition where featurepartitionid in ";
            // A feature qualifies if at least one of its partitions is assigned to the course, and
            // its ID must be positive.
            sql += " (select featurepartitionid from COURSESFEATUREPARTITIONS where courseid = @courseID) ) and f.featureID>0 ";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] dbParams = new DbParameter[]{
                dbHelper.MakeInParam("typeID",typeID),
                dbHelper.MakeInParam("courseID",courseID)
                };
            dbHelper.Fill(dt, sql, dbParams);

            return Fill2ListFEATURE(dt);
        }

        public static bool isValidFeaturesByCourseID(int courseID)
        {
            // The result is true when the course has at least one feature with SYSTEM = 1 linked
            // through any of its partitions. The ID is not filtered here, so non-positive IDs are
            // counted as well.
            string sql = "select count(*) from feature where SYSTEM = 1 and featureid in (select distinct featureid from featurepartition where featurepartitionid in ";
            sql += " (select featurepartitionid from COURSESFEATUREPARTITIONS where courseid = @courseID) )";

            IDBHelper dbHelper = DBUtil.GetInstance();
            int result = Convert.ToInt32(dbHelper.ExecuteScalar(sql, dbHelper.MakeInParam("courseID", courseID)));
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        public static bool CheckFeatureExist(int featureid)//检查 ＫＰ是否存在
        {
            // The feature must exist and must also have system=1 and type=1. Any other feature
            // with that ID gives false.
            string sql = "select count(*) from feature where system=1 and type =1 and featureid = @featureid";

            IDBHelper dbHelper = DBUtil.GetInstance();
            int result = Convert.ToInt32(dbHelper.ExecuteScalar(sql, dbHelper.MakeInParam("featureid", featureid)));
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        [Obsolete]
        public static List<FEATURE> GetFeaturesByCouID(string courseIDs, bool onlyPositiveIDs)
        {
            // Holds the fragment that each course ID completes. It ends with "COURSEID =" so that
            // the ID and a closing parenthesis can be appended in the loop below.
            string sql = " f.FEATUREID IN (SELECT f.FEATUREID FROM FEATURE f,"
            + " FEATUREPARTITION fp,COURSESFEATUREPARTITIONS cfp WHERE cfp.FEATUREPARTITIONID = fp.FEATUREPARTITIONID AND fp.FEATUREID = f.FEATUREID AND cfp.COURSEID =";
            string courseKnownLedge = "";
            // The course IDs are concatenated straight into the SQL text below rather than passed
            // as parameters, after CheckIntArray has been applied to the string.
            courseIDs = Nature.DAL.DALUtil.CheckIntArray(courseIDs);
            string[] courseIDList = courseIDs.Split(',');
            // One IN clause is built for each ID, and the clauses are joined with "and", so a
            // feature must be linked to every listed course. For example, "3,5" gives "f.FEATUREID
            // IN (...COURSEID =3) and f.FEATUREID IN (...COURSEID =5)". GetFeaturesByCouIDs
            // instead matches features linked to any listed course.
            for (int i = 0; i < courseIDList.Length; i++)
            {
                if (!string.IsNullOrEmpty(courseKnownLedge))
                {
                    courseKnownLedge += " and ";
                }
                courseKnownLedge = courseKnownLedge + sql + courseIDList[i] + ")";
            }
            string featureQuery = SQL_QUERY + " WHERE " + courseKnownLedge;
            if (onlyPositiveIDs)
            {
                featureQuery += " and  f.featureid>0 ";
            }

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, featureQuery);
            return Fill2ListFEATURE(dt);
        }

        public static List<FEATURE> GetFeaturesByCouID(string courseIDs)
        {
            return GetFeaturesByCouID(courseIDs, false);
        }
        /// <summary>
        /// Runs only when DBUtil.ProviderName is System.Data.SqlClient and returns null for every
        /// other provider. It returns the features linked to any of the comma-separated course IDs.
        /// The IDs are loaded into a temp table and joined rather than concatenated into the SQL
        /// text.
        /// </summary>
        public static List<FEATURE> GetFeaturesByCouIDs(string courseIDs)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (Nature.DAL.Util.DBUtil.ProviderName.Equals("System.Data.SqlClient"))
            {
                // The temp table, the bulk copy, the query and the drop all run inside this one
                // transaction. A session-scoped #temp table is visible only on the connection that
                // created it.
                IDbTransaction dbTrans = dbHelper.BeginTransaction();

                dbHelper.ExecuteNonQuery("create table #CourseIDs(CourseID int not null)");

                System.Data.IDbConnection dbConnection = dbHelper.GetDbConnection();
                System.Data.DataTable dtCourseIDs = new DataTable();
                // Each entry must parse as an int. An entry with spaces or no digits makes
                // Convert.ToInt32 throw before anything is sent to the server.
                string[] courseids = courseIDs.Split(',');
                dtCourseIDs.Columns.Add("CourseID", typeof(int));

                foreach (string courseid in courseids)
                {
                    dtCourseIDs.Rows.Add(new object[]{
                            Convert.ToInt32(courseid)
                         });
                }


                // The bulk copy is handed the helper's connection and transaction so that it
                // writes into the #CourseIDs table created by the same session.
                System.Data.SqlClient.SqlBulkCopy sqlBulkCopy = new System.Data.SqlClient.SqlBulkCopy(dbConnection as System.Data.SqlClient.SqlConnection, System.Data.SqlClient.SqlBulkCopyOptions.Default, dbTrans as System.Data.SqlClient.SqlTransaction);
                sqlBulkCopy.DestinationTableName = "#CourseIDs";

                sqlBulkCopy.BatchSize = 100;

                System.Data.SqlClient.SqlBulkCopyColumnMapping sqlBulkCopyColumnMapping = new System.Data.SqlClient.SqlBulkCopyColumnMapping("CourseID", "CourseID");
                sqlBulkCopy.ColumnMappings.Add(sqlBulkCopyColumnMapping);

                sqlBulkCopy.WriteToServer(dtCourseIDs);

                // Features are matched against any course ID in the temp table, so a feature
                // linked to just one listed course qualifies. There is no featureID>0 filter here.
                string courseKnownLedge = "f.FEATUREID IN (SELECT fp.FEATUREID FROM FEATUREPARTITION fp,COURSESFEATUREPARTITIONS cfp WHERE cfp.FEATUREPARTITIONID = fp.FEATUREPARTITIONID AND cfp.COURSEID in (select courseID from #courseids) )";

                string featureQuery = SQL_QUERY + " Where " + courseKnownLedge;

                DataTable dt = new DataTable();
                dbHelper.Fill(dt, featureQuery);
                // The temp table is dropped before the commit, so it is gone once the list is
                // returned.
                dbHelper.ExecuteNonQuery("drop table #CourseIDs");
                dbHelper.CommitTransaction();

                return Fill2ListFEATURE(dt);
            }
            return null;
        }

        /// <summary>
        /// Reads its own select list instead of using SQL_QUERY, so columns are taken by position:
        /// indexes 0 to 14 must follow the column order in the text above. The format is not
        /// joined. It is fetched through FEATUREFORMATService.GetFeatureformat for each row.
        /// </summary>
        public static List<FEATURE> GetFeatureByFeatureformatID(int featureformatID)
        {
            string sql = "select  FEATUREID,FEATURENUMBER, TYPE, SUBJECTSENSITIVE, MINIMUM, MAXIMUM, VALUEINCREMENT, DEFAULTVALUE, [SYSTEM], SIGNIFICANCE, EXTPROPERTIESMETA, NAME, DESCRIPTION, LASTUPDATED, FEATUREFORMATID " +
                " from FEATURE where FEATUREFORMATID=@FEATUREFORMATID";


            List<FEATURE> features = new List<FEATURE>();
            int featureformatid = 0;
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("FEATUREFORMATID", featureformatID));
            foreach (DataRow dr in dt.Rows)
            {
                FEATURE feature = new FEATURE();
                feature.FeatureID = Convert.ToInt32(dr[0]);
                feature.FeatureNumber = Convert.ToInt32(dr[1]);
                feature.Type = Convert.ToInt32(dr[2]);
                feature.SubjectSensitive = Convert.ToInt32(dr[3]);
                // Minimum and Maximum are converted with ToDouble here, so fractional values are
                // kept, as in the other methods. SIGNIFICANCE and LASTUPDATED
                // must be non-null.
                feature.Minimum = Convert.ToDouble(dr[4]);
                feature.Maximum = Convert.ToDouble(dr[5]);
                feature.ValueIncrement = double.Parse(dr[6].ToString());
                feature.DefaultValue = double.Parse(dr[7].ToString());
                feature.System = Convert.ToInt32(dr[8]);
                // Significance, and Lastupdated further down, have no null fallback, so a NULL in
                // either column throws during the conversion.
                feature.Significance = double.Parse(dr[9].ToString());
                feature.ExtPropertiesmeta = DBUtil.DB2Value(dr[10], "").ToString();
                feature.Name = DBUtil.DB2Value(dr[11], "").ToString();
                feature.Description = DBUtil.DB2Value(dr[12], "").ToString();
                feature.Lastupdated = Convert.ToDateTime(dr[13]);
                featureformatid = Convert.ToInt32(dr[14]);
                feature.Featureformat = FEATUREFORMATService.GetFeatureformat(featureformatid);
                features.Add(feature);
            }
            return features;
        }

        //新增或修改前验证数据是否已经存在
        public static bool CheckFeatureName(string Name, string ID)
        {
            // Returns true when some feature already has this name. When an ID is given, that
            // feature is excluded, so an edit that keeps its own name passes. A non-empty ID that
            // is not an integer makes Convert.ToInt32 throw.
            string sql = "select * from FEATURE where NAME=@name";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            if (! String.IsNullOrEmpty(ID))
            {
                sql += " and FEATUREID <>@ID";
                dbHelper.Fill(dt, sql, dbHelper.MakeInParam("name", Name),
                 dbHelper.MakeInParam("ID", Convert.ToInt32(ID)));
            }
            else
            {
                dbHelper.Fill(dt, sql, dbHelper.MakeInParam("name", Name));
            }
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the ID does not exist. A NULL name on an existing row gives an empty
        /// string, because DBNull.ToString() is empty.
        /// </summary>
        public static string GetFatureName(int featureid)//通过featureid查出name
        {
            string sql = "select [NAME] from FEATURE where FEATUREID=@featureid";
          
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("featureid", featureid)))
            {
                if (dr.Read())
                {
                    string status = dr[0].ToString();
                    dr.Close();
                    dr.Dispose();
                    return status;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 获取要新增的 Feature ID
        /// </summary>
        /// <returns></returns>
        public static int GetFeatureNumber()
        {
            // Computes the next ID as the current maximum plus one. For example, a maximum of 41
            // gives 42. The value is only read here, and nothing is reserved.
            string sql = "select max(FEATUREID)+1 from FEATURE";

            IDBHelper dbHelper = DBUtil.GetInstance();
            return Convert.ToInt32(dbHelper.ExecuteScalar(sql));
        }
        public static int AddFeature(FEATURE feature)
        {
            string sql = "insert into FEATURE(FEATUREFORMATID,FEATURENUMBER,TYPE,SUBJECTSENSITIVE,MINIMUM,MAXIMUM,VALUEINCREMENT,DEFAULTVALUE,[SYSTEM],SIGNIFICANCE,EXTPROPERTIESMETA,[NAME],[DESCRIPTION],SCRIPTS,Created,CreateID,FeatureCode)";
            sql += " values(@FEATUREFORMATID,@FEATURENUMBER,@TYPE,@SUBJECTSENSITIVE,@MINIMUM,@MAXIMUM,@VALUEINCREMENT,@DEFAULTVALUE,@SYSTEM,@SIGNIFICANCE,@EXTPROPERTIESMETA,@NAME,@DESCRIPTION,@SCRIPTS,getdate(),@CreateID,@FeatureCode)";
          
            IDBHelper dbHelper = DBUtil.GetInstance();
            // With no Featureformat attached, format ID 3 is used. Otherwise the attached format's
            // ID is taken.
            int featureformatID = 3;
            if (feature.Featureformat != null)
            {
                featureformatID = feature.Featureformat.FeatureformatID;
            }
            DbParameter[] param = new DbParameter[]{
                dbHelper.MakeInParam("FEATUREFORMATID",featureformatID),
                dbHelper.MakeInParam("TYPE",feature.Type),
                dbHelper.MakeInParam("FEATURENUMBER",feature.FeatureNumber),
                dbHelper.MakeInParam("SUBJECTSENSITIVE",feature.SubjectSensitive),
                dbHelper.MakeInParam("MINIMUM",feature.Minimum),
                dbHelper.MakeInParam("MAXIMUM",feature.Maximum),
                dbHelper.MakeInParam("VALUEINCREMENT",feature.ValueIncrement),
                dbHelper.MakeInParam("DEFAULTVALUE",feature.DefaultValue),
                dbHelper.MakeInParam("SYSTEM",feature.System),
                dbHelper.MakeInParam("SIGNIFICANCE",feature.Significance),
                dbHelper.MakeInParam("EXTPROPERTIESMETA",DBUtil.GetNull(feature.ExtPropertiesmeta)),
                dbHelper.MakeInParam("NAME",DBUtil.GetNull(feature.Name)),
                dbHelper.MakeInParam("DESCRIPTION",DBUtil.GetNull(feature.Description)),
                dbHelper.MakeInParam("SCRIPTS",DBUtil.GetNull(feature.Scripts)),
                dbHelper.MakeInParam("CreateID",DBUtil.GetNull(feature.CreateID)),
                dbHelper.MakeInParam("FeatureCode",Guid.NewGuid().ToString())
            };


            // Sent in the same batch as the INSERT, so ExecuteScalar returns the identity value of
            // the new row. Created is set by getdate() on the server rather than from the object.
            sql += " SELECT @@IDENTITY";

            return Convert.ToInt32(dbHelper.ExecuteScalar(sql, param));
        }


        public static bool AddProblemAuditFeature()//新增试题的审核状态
        {

            // IDENTITY_INSERT is switched on so that the explicit FEATUREID -1 can be written. It
            // is switched off again at the end of the same batch.
            string sql = "SET IDENTITY_INSERT dbo.FEATURE ON  ";
            // The row is inserted only if ID -1 is absent. When the row already exists, nothing is
            // inserted, the affected-row count stays at 0, and the method returns false.
            sql += " if not exists(select FEATUREID from FEATURE where FEATUREID =-1) ";
            sql += " INSERT INTO FEATURE (FEATUREID,FEATUREFORMATID,FEATURENUMBER,SUBJECTSENSITIVE,USEPARTITIONS,MINIMUM,MAXIMUM,VALUEINCREMENT, NAME, DESCRIPTION,DEFAULTVALUE,SYSTEM,TYPE,SIGNIFICANCE,LASTUPDATED) VALUES (-1,3,0,0,0,0.0,0.0,0.0, '审核状态', '试题的审核状态',1.0,1,0,0.0,getdate()) ";
            sql += " SET IDENTITY_INSERT dbo.FEATURE OFF ";

            if (DBUtil.GetInstance().ExecuteNonQuery(sql) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool DelFeature(int featureID)
        {
            try
            {

                // Runs the stored procedure sp_drop_feature with the feature ID. Any exception it
                // raises is logged and turned into false, so callers never see the exception.
                string sql = "sp_drop_feature";


                IDBHelper dbHelper = DBUtil.GetInstance();

                dbHelper.ExecuteProcedure(sql, dbHelper.MakeInParam("featureid", featureID));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "FEATUREService.DelFeature", ex.Message);
                return false;
            }
        }

        public static bool ModifyFeature(FEATURE feature)
        {
            string sql = string.Empty;
            DbParameter[] param = null;
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (String.IsNullOrEmpty(feature.Minimum.ToString()) && String.IsNullOrEmpty(feature.Maximum.ToString())
                && String.IsNullOrEmpty(feature.ValueIncrement.ToString())
                && String.IsNullOrEmpty(feature.DefaultValue.ToString()))
            {
                sql = sql = "update FEATURE set SUBJECTSENSITIVE=@SUBJECTSENSITIVE,SYSTEM=@SYSTEM,NAME=@NAME,LASTUPDATED=getdate() where FEATUREID=@FEATUREID";
                param = new DbParameter[]{
                     dbHelper.MakeInParam("FEATUREID",feature.FeatureID),
                    dbHelper.MakeInParam("SUBJECTSENSITIVE",feature.SubjectSensitive),               
                    dbHelper.MakeInParam("SYSTEM",feature.System),              
                    dbHelper.MakeInParam("NAME",DBUtil.GetNull(feature.Name)) 
                };
            }
            else
            {
                // Writes the numeric range fields together with subject sensitivity, system and
                // name, and stamps LASTUPDATED on the server. Type and the format are never
                // changed by this method.
                sql = "update FEATURE set SUBJECTSENSITIVE=@SUBJECTSENSITIVE,MINIMUM=@MINIMUM,MAXIMUM=@MAXIMUM,VALUEINCREMENT=@VALUEINCREMENT,DEFAULTVALUE=@DEFAULTVALUE,SYSTEM=@SYSTEM,NAME=@NAME,LASTUPDATED=getdate() where FEATUREID=@FEATUREID";
                param = new DbParameter[]{
                     dbHelper.MakeInParam("FEATUREID",feature.FeatureID),
                    dbHelper.MakeInParam("SUBJECTSENSITIVE",feature.SubjectSensitive),
                    dbHelper.MakeInParam("MINIMUM",feature.Minimum),
                    dbHelper.MakeInParam("MAXIMUM",feature.Maximum),
                    dbHelper.MakeInParam("VALUEINCREMENT",feature.ValueIncrement),
                    dbHelper.MakeInParam("DEFAULTVALUE",feature.DefaultValue),
                    dbHelper.MakeInParam("SYSTEM",feature.System),
                    dbHelper.MakeInParam("NAME",DBUtil.GetNull(feature.Name)) 
                };
            }
            // Returns false when no row has the given FEATUREID, because the update then affects 0
            // rows.
            if (dbHelper.ExecuteNonQuery(sql, param) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
