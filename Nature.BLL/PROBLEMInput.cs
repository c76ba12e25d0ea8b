/*
 * Copies subjects, courses, contents, features, feature partitions and problems from an Access
 * .mdb file, read through dbSrc, into the main database, which is reached through
 * DBUtil.GetInstance() and the *Manager classes. Each Sync step merges a caller map of source ID
 * to target ID into its own map, creates every entry whose value is ≤ 0 from the source row, and
 * writes the new ID back. Later steps look up earlier maps. Courses need SubjectMap; contents and
 * the course–partition links need CourseMap; partitions need FeatureMap; SyncProblems needs
 * ContentMap, FeatureMap, SubjectMap and CourseMap. So subjects, then courses and contents, then
 * features and partitions must be synced before SyncProblems. The maps are filled with Add, so a
 * source ID already present throws.
 */
namespace Nature.BLL
{
    using Nature.DAL;
    using Nature.DAL.Util;
    using Nature.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Xml;
    using System.Data.OleDb;
    using System.Data.Odbc;

    public class PROBLEMInput
    {
        /// <summary>
        /// Every read from the Access source goes through this helper. Every write goes to the main
        /// database instead.
        /// </summary>
        private OleDbHelper dbSrc;
        /// <summary>
        /// Source SubjectID to target SubjectID. A value ≤ 0 means the subject still has to be
        /// created.
        /// </summary>
        private Dictionary<int, int> subjectMap;
        private Dictionary<int, int> courseMap;
        private Dictionary<int, int> featureMap;
        /// <summary>
        /// Keyed by source FeatureID. Each inner map holds source FeaturePartitionID to target ID
        /// for that feature.
        /// </summary>
        private Dictionary<int, Dictionary<int, int>> featurePartitionMap;
        private Dictionary<int, int> contentMap;
        /// <summary>
        /// These two maps are filled only by SyncProblems, with Add, so a second SyncProblems call
        /// on the same instance throws on the first group ID.
        /// </summary>
        private Dictionary<int, int> prolemGroupMap;
        private Dictionary<int, int> problemMap;

        /// <summary>
        /// The properties hand out the same dictionary objects as the fields, so SubjectMap.Add and
        /// subjectMap[...] change one map. Replacing a map through a setter changes what later
        /// steps look up.
        /// </summary>
        public Dictionary<int, int> SubjectMap
        {
            get
            {
                return subjectMap;
            }
            set
            {
                subjectMap = value;
            }
        }

        public Dictionary<int, int> CourseMap
        {
            get
            {
                return courseMap;
            }
            set
            {
                courseMap = value;
            }
        }

        public Dictionary<int, int> FeatureMap
        {
            get
            {
                return featureMap;
            }
            set
            {
                featureMap = value;
            }
        }

        public Dictionary<int, Dictionary<int, int>> FeaturePartitionMap
        {
            get
            {
                return featurePartitionMap;
            }
            set
            {
                featurePartitionMap = value;
            }
        }

        public Dictionary<int, int> ContentMap
        {
            get
            {
                return contentMap;
            }
            set
            {
                contentMap = value;
            }
        }
        private OdbcConnection conn_MDB = new OdbcConnection();
        /// <summary>
        /// 数据同步
        /// </summary>
        /// <param name="mdbFile">源MDB文件路径</param>
        public PROBLEMInput(string mdbFile)
        {
            // The Jet 4.0 OLE DB provider opens the .mdb file, using the admin user and an empty
            // password. The file path is appended as the Data Source.
            string connString = @"Provider=Microsoft.Jet.OLEDB.4.0;Password=;User ID=admin;Data Source=" + mdbFile + ";Persist Security Info=False";
            dbSrc = new OleDbHelper(DataBaseType.ACCESS, connString);
            subjectMap = new Dictionary<int, int>();
            courseMap = new Dictionary<int, int>();
            // This goes through the ContentMap setter, which fills the same contentMap field as
            // the other assignments.
            ContentMap = new Dictionary<int, int>();
            featureMap = new Dictionary<int, int>();
            featurePartitionMap = new Dictionary<int, Dictionary<int, int>>();
            prolemGroupMap = new Dictionary<int, int>();
            problemMap = new Dictionary<int, int>();
        }

        /// <summary>
        /// Entries the caller passes with a positive value are kept as given. Only entries with a
        /// value ≤ 0 are read from the source and inserted.
        /// </summary>
        public void SyncSubject(Dictionary<int, int> subMap)
        {
            #region 添加同步映射表的学科信息，进行数据库同步SYN_SUBJECTMAP
            foreach (KeyValuePair<int, int> map in subMap)
            {
                SubjectMap.Add(map.Key, map.Value);
            }
            #endregion

            // The loop walks a snapshot list, so writing subjectMap[msSubjectID] in the body does
            // not change the collection being enumerated. Example: {3:7, 4:-1} keeps 3→7. Subject
            // 4 is read and inserted, and if AddSubject returns 12 the map becomes {3:7, 4:12}.
            foreach (KeyValuePair<int, int> map in new List<KeyValuePair<int, int>>(SubjectMap))
            {
                int msSubjectID = map.Key;
                if (map.Value <= 0) //映射ID小于等于0 则说明映射表里没有该学科
                {
                    SUBJECT subject = new SUBJECT();
                    string sqlStr = "select Name,Description from SUBJECT where SUBJECTID=@subjectid";
                    IDataReader mdbReader = dbSrc.ExecuteReader(sqlStr, dbSrc.MakeInParam("subjectid", msSubjectID));
                    // A subject missing from the source is skipped and stays unmapped. A NULL Name
                    // or Description is read as an empty string.
                    if (!mdbReader.Read())
                        continue;
                    subject.Name = mdbReader["Name"].ToString();
                    subject.Description = mdbReader["Description"].ToString();
                    // The int returned by AddSubject is stored as the subject's target ID. Course
                    // creation later reads it back through subjectMap.
                    int sql_SubjectID = SUBJECTManager.AddSubject(subject); //在mysql库里插入学科
                    subjectMap[msSubjectID] = sql_SubjectID;
                }
            }

        }

        /// <summary>
        /// 自动匹配学科
        /// </summary>
        public void AutoSyncSubject()
        {
            Dictionary<int, int> dictSubject = new Dictionary<int, int>();

            string strSql = "";

            //从MS ACCESS数据库里查询学科信息ID
            strSql = "select SubjectID,[Name] from Subject";
            DataTable dtSubject_Src = new DataTable();
            // This query runs against the Access source. The lookup below runs against the main
            // database.
            dbSrc.Fill(dtSubject_Src, strSql);
           
            foreach (DataRow row in dtSubject_Src.Rows)
            {
                //取到数据库记录里学科ID和学科名称字段
                int subjectID = Convert.ToInt32(row["SubjectID"].ToString());
                string subjectName = row["Name"].ToString();
                strSql = "select SubjectID from Subject where [Name]=@name";
                IDBHelper helper = DBUtil.GetInstance();
                object objID = helper.ExecuteScalar(strSql, helper.MakeInParam("name", subjectName));
                // If objID is null rather than DBNull, Convert.ToInt32 gives 0, which SyncSubject
                // also treats as unmapped because it tests ≤ 0.
                if (!Convert.IsDBNull(objID)) //如果存在
                {
                    int sub_Id = Convert.ToInt32(objID);
                    dictSubject.Add(subjectID, sub_Id);
                }
                else //若不存在
                {
                    dictSubject.Add(subjectID, -1);
                }
            }
            SyncSubject(dictSubject);

        }

        /// <summary>
        /// 添加课程映射关系
        /// </summary>
        /// <param name="courseMap"></param>
        public void SyncCourse(Dictionary<int, int> courseMap)
        {
            #region 添加课程映射表
            foreach (KeyValuePair<int, int> cMap in courseMap)
            {
                CourseMap.Add(cMap.Key, cMap.Value);
            }
            #endregion


            #region 进行自动同步
            // The loop walks a snapshot for the same reason as in SyncSubject, because
            // this.courseMap is written inside the loop.
            foreach (KeyValuePair<int, int> cMap in new List<KeyValuePair<int, int>>(CourseMap))
            {
                int msCourseId = cMap.Key;
                if (cMap.Value <= 0)  //映射课程不存在
                {
                    string strSql = "select KeySubjectID,Name,Description,ContentHierarchy from Course where CourseID=@courseid";
                    IDataReader mdbReader = dbSrc.ExecuteReader(strSql, dbSrc.MakeInParam("courseid", msCourseId));
                    if (mdbReader.Read())
                    {
                        COURSE course = new COURSE();
                        course.Name = mdbReader["NAME"].ToString();
                        // The source KeySubjectID is translated through subjectMap. A subject not
                        // yet in the map throws KeyNotFoundException, so subjects must be synced
                        // first.
                        course.KeySubjectID = subjectMap[Convert.ToInt32(mdbReader["KEYSUBJECTID"])];
                        course.Description = mdbReader["DESCRIPTION"].ToString();
                        // Imported courses always get Subjectsensitive and Multisubject set to 0,
                        // whatever the source holds.
                        course.Subjectsensitive = 0;
                        course.Multisubject = 0;
                        // New courses start with an empty content tree. SyncContents later
                        // overwrites it with the remapped source tree.
                        course.Contenthieyarchy = "<CONTENTS />";
                        // Every field is copied out before the reader is closed. The insert into
                        // the main database runs only after that.
                        mdbReader.Close();
                        mdbReader.Dispose();
                        int sql_CourseId = COURSEManager.AddCourse(course);
                        this.courseMap[msCourseId] = sql_CourseId;
                    }
                    else
                    {
                        mdbReader.Close();
                        mdbReader.Dispose();
                    }
                }
            }
            #endregion

        }

        /// <summary>
        /// 自动匹配课程
        /// </summary>
        public void AutoSyncCourse()
        {
            Dictionary<int, int> dictCourse = new Dictionary<int, int>();

            string strSql = "";

            //从MS ACCESS数据库里查询课程信息ID
            strSql = "select CourseID,[Name] from Course";
            DataTable dtSubject_Src = new DataTable();
            dbSrc.Fill(dtSubject_Src, strSql);
            
            foreach (DataRow row in dtSubject_Src.Rows)
            {
                //取到数据库记录里课程ID和课程名称字段
                int subjectID = Convert.ToInt32(row["CourseID"].ToString());
                string subjectName = row["Name"].ToString();
                strSql = "select CourseID from Course where [Name]=@name";
                IDBHelper helper = DBUtil.GetInstance();
                object objID = helper.ExecuteScalar(strSql, helper.MakeInParam("name", subjectName));
                if (!Convert.IsDBNull(objID)) //如果存在
                {
                    int courID = Convert.ToInt32(objID);
                    dictCourse.Add(subjectID, courID);
                }
                else //若不存在
                {
                    dictCourse.Add(subjectID, -1);
                }
            }
            SyncCourse(dictCourse);
        }

        /// <summary>
        /// 同步课程章节信息
        /// </summary>
        /// <param name="contentMap">课程下的章节映射表</param>
        public void SyncContents(Dictionary<int, int> contentMap)
        {
            string strSql;

            #region 添加课程章节映射表
            foreach (KeyValuePair<int, int> contMap in contentMap)
            {
                this.contentMap.Add(contMap.Key, contMap.Value);
            }
            #endregion

            // After this loop orgCourseId holds the Access ID (key) of the last entry in CourseMap.
            // This only stands for "the" course when the map holds exactly one course.
            int orgCourseId = 0;
            foreach (KeyValuePair<int, int> cMap in CourseMap)
            {
                orgCourseId = cMap.Key;
            }

            #region 章节同步
            //CONTENT id循环
            foreach (KeyValuePair<int, int> contMap in new List<KeyValuePair<int, int>>(this.contentMap))
            {
                int msContentId = contMap.Key;
                if (contMap.Value <= 0) //说明映射表里还没有该章节
                {
                    CONTENT content = new CONTENT();
                    strSql = "select CourseID,Name,Description from Content where ContentID=@contentid";
                    IDataReader mdbReader = dbSrc.ExecuteReader(strSql, dbSrc.MakeInParam("contentid", msContentId));
                    // A content ID missing from the source is skipped and stays unmapped, as in
                    // SyncSubject. A NULL Name or Description is read as an empty string.
                    if (!mdbReader.Read())
                        continue;

                    content.Name = mdbReader["Name"].ToString();
                    content.Description = mdbReader["Description"].ToString();
                    // The owning course comes from the source row and is translated through
                    // courseMap. It throws KeyNotFoundException if that course was not synced.
                    content.CourseID = courseMap[Convert.ToInt32(mdbReader["CourseID"].ToString())];

                    int sql_ContentId = CONTENTManager.AddContent(content);
                    this.contentMap[msContentId] = sql_ContentId;
                }
            }
            #endregion

            #region 更新课程章节树
            // The source tree of course orgCourseId is loaded as XML. A NULL or empty
            // ContentHierarchy makes LoadXml throw, and no update is made.
            strSql = "select ContentHierarchy from Course where courseid=" + orgCourseId;
            string strHie = dbSrc.ExecuteScalar(strSql).ToString();

            //Xml重写章节树， 先提取栏目树Xml
            XmlDocument docXml = new XmlDocument();
            docXml.LoadXml(strHie);

            // The //CONTENT path selects CONTENT elements at any depth, so nested chapters are
            // remapped too.
            XmlNodeList xmlNode = docXml.DocumentElement.SelectNodes("//CONTENT");

            for (int i = 0; i < xmlNode.Count; i++)
            {
                // Example: <CONTENT ID="15"><CONTENT ID="16"/></CONTENT> with contentMap {15:101,
                // 16:102} becomes IDs 101 and 102. Every ID in the tree must be a key in
                // contentMap, or KeyNotFoundException aborts the update.
                int oldContentID = Convert.ToInt32(xmlNode.Item(i).Attributes.GetNamedItem("ID").Value);
                xmlNode.Item(i).Attributes["ID"].Value = this.contentMap[oldContentID].ToString();
            }

            IDBHelper helper = DBUtil.GetInstance();
            // The remapped tree is written to the target course that orgCourseId maps to. The XML
            // goes in as a parameter; the ID is appended as an int.
            strSql = "update Course set ContentHierarchy=@value where CourseID = " + CourseMap[orgCourseId].ToString();
            helper.ExecuteNonQuery(strSql, helper.MakeInParam("value", docXml.OuterXml));
            #endregion
        }

        /// <summary>
        /// 同步特征
        /// </summary>
        /// <param name="featureMap"></param>
        public void SyncFeature(Dictionary<int, int> featureMap)
        {
            #region 添加特征映射表
            foreach (KeyValuePair<int, int> feaMap in featureMap)
            {
                FeatureMap.Add(feaMap.Key, feaMap.Value);
            }
            #endregion

            foreach (KeyValuePair<int, int> myFeature in new List<KeyValuePair<int, int>>(FeatureMap))
            {
                int msFeatureId = myFeature.Key;
                if (myFeature.Value <= 0)
                {
                    FEATURE feature = new FEATURE();
                    // The brackets quote the system, name and description column names for Access.
                    string strSql = "select featurenumber,type,subjectsensitive,usepartitions,minimum,maximum,valueincrement,defaultvalue,[system],significance,extpropertiesmeta,[name],[description],scripts from feature where featureid=@featureid";

                    IDataReader mdbReader = dbSrc.ExecuteReader(strSql, dbSrc.MakeInParam("featureid", msFeatureId));
                    if (mdbReader.Read())
                    {
                        feature.FeatureNumber = Convert.ToInt32(mdbReader["featurenumber"]);
                        feature.Type = Convert.ToInt32(mdbReader["type"]);
                        feature.SubjectSensitive = Convert.ToInt32(mdbReader["subjectsensitive"]);
                        feature.UsePartitions = Convert.ToInt32(mdbReader["usepartitions"]);
                        feature.Minimum = Convert.ToDouble(mdbReader["minimum"]);
                        feature.Maximum = Convert.ToDouble(mdbReader["maximum"]);
                        feature.ValueIncrement = Convert.ToDouble(mdbReader["valueincrement"]);
                        feature.DefaultValue = Convert.ToDouble(mdbReader["defaultvalue"]);
                        feature.System = Convert.ToInt32(mdbReader["system"]);
                        feature.Significance = Convert.ToDouble(mdbReader["significance"]);
                        feature.ExtPropertiesmeta = mdbReader["extpropertiesmeta"].ToString();
                        feature.Name = mdbReader["name"].ToString();
                        feature.Description = mdbReader["description"].ToString();
                        feature.Scripts = mdbReader["scripts"].ToString();
                        mdbReader.Close();
                        mdbReader.Dispose();
                        int sql_FeatureId = FEATUREManager.AddFeature(feature);
                        this.featureMap[msFeatureId] = sql_FeatureId;
                    }
                    else
                    {
                        mdbReader.Close();
                        mdbReader.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 同步特征分区
        /// </summary>
        /// <param name="featurePartitionMap">featureId, (featurePartitionId, Map_featurePartitionId)</param>
        public void SyncFeaturePartitions(Dictionary<int, Dictionary<int, int>> featurePartitionMap)
        {
            string strSql = "";


            #region 添加特征分区映射表
            foreach (KeyValuePair<int, Dictionary<int, int>> features in featurePartitionMap)
            {
                FeaturePartitionMap.Add(features.Key, features.Value);
            }
            #endregion

            // The outer map is enumerated directly because only the inner dictionaries change.
            // Those are walked through snapshot lists.
            foreach (KeyValuePair<int, Dictionary<int, int>> features in FeaturePartitionMap)
            {
                int msFeatureId = features.Key;
                Dictionary<int, int> dictPartition = features.Value;
                foreach (KeyValuePair<int, int> paritions in new List<KeyValuePair<int, int>>(dictPartition))
                {
                    int msPartitionId = paritions.Key;
                    if (paritions.Value <= 0)
                    {
                        FEATUREPARTITION partition = new FEATUREPARTITION();
                        strSql = "select featureid,featurepartitionnumber,minimum,maximum,extproperties,name,description from FEATUREPARTITION where FeaturePartitionID=@featurepartitionid";
                        IDataReader mdbReader = dbSrc.ExecuteReader(strSql, dbSrc.MakeInParam("featurepartitionid", msPartitionId));
                        if (mdbReader.Read())
                        {
                            // The feature is taken from the outer map key translated through
                            // featureMap. Features must therefore be synced first, or
                            // KeyNotFoundException is thrown.
                            partition.Feature = new FEATURE() { FeatureID = this.featureMap[msFeatureId] };
                            partition.FeaturepartitionNumber = Convert.ToInt32(mdbReader["featurepartitionnumber"]);
                            partition.Minimum = Convert.ToDouble(mdbReader["minimum"]);
                            partition.Maximum = Convert.ToDouble(mdbReader["maximum"]);
                            partition.ExtProperties = mdbReader["extproperties"].ToString();
                            partition.Name = mdbReader["name"].ToString();
                            partition.Description = mdbReader["description"].ToString();
                            mdbReader.Close();
                            mdbReader.Dispose();
                            int sql_PartitionId = FEATUREPARTITIONManager.AddFeaturePartition(partition);
                            dictPartition[msPartitionId] = sql_PartitionId;
                        }
                        else
                        {
                            mdbReader.Close();
                            mdbReader.Dispose();
                        }
                    }
                }
            }

            #region 建立分区与课程之间的联系
            // The join supplies each linked partition's feature ID, because featurePartitionMap is
            // keyed by feature first.
            strSql = "select cfp.courseid,fp.featureid,fp.featurepartitionid from coursesfeaturepartitions cfp inner join featurepartition fp on cfp.featurepartitionid=fp.featurepartitionid ";
            DataTable dt = new DataTable();
            dbSrc.Fill(dt, strSql);
            foreach (DataRow dr in dt.Rows)
            {
                int courseid = Convert.ToInt32(dr["courseid"]);
                int fpid = Convert.ToInt32(dr["featurepartitionid"]);
                int fid = Convert.ToInt32(dr["featureid"]);
                // Example: the source row (course 2, feature 5, partition 40) with courseMap
                // {2:11} and featurePartitionMap {5:{40:88}} inserts the link (11, 88). Every
                // linked course and partition must already be mapped.
                courseid = courseMap[courseid];
                fpid = this.featurePartitionMap[fid][fpid];
                IDBHelper helper = DBUtil.GetInstance();
                strSql = "insert into CoursesFeaturePartitions (courseid,featurepartitionid) values(@courseid,@featurepartitionid)";
                helper.ExecuteNonQuery(strSql, helper.MakeInParam("courseid", courseid), helper.MakeInParam("featurepartitionid", fpid));
            }
            #endregion

        }

        /// <summary>
        /// 同步试题
        /// </summary>
        public void SyncProblems()
        {
            // courseId ends as the Access ID (key) of the last entry in CourseMap. It is used
            // later as a source CourseID.
            int courseId = 0;

            foreach (KeyValuePair<int, int> cMap in CourseMap)
            {
                courseId = cMap.Key;
            }


            #region 添加试题组信息
            string strSql = "";
            DataTable dt = new DataTable();


            strSql = "select PROBLEMGROUPID,PREAMBLE,PROBLEMHIERARCHY,SCRIPTS from PROBLEMGROUP";
            dbSrc.Fill(dt, strSql);
            foreach (DataRow dr in dt.Rows)
            {
                int proGroupId = Convert.ToInt32(dr["PROBLEMGROUPID"]);
                string proGroupAircle = dr["PREAMBLE"].ToString();
                string proGroupHie = dr["PROBLEMHIERARCHY"].ToString();
                string proGroupScript = dr["SCRIPTS"].ToString();
                int sql_ProgroupId = PROBLEMGROUPManager.AddProblemGroup(new PROBLEMGROUP()
                {
                    Preamble = proGroupAircle,
                    Problemhierarchy = proGroupHie,
                    Scripts = proGroupScript
                });
                // Each source group ID is mapped to its new ID so that problems can be attached to
                // their group below.
                prolemGroupMap.Add(proGroupId, sql_ProgroupId);
            }
            #endregion
            
            #region 将MDB的Problem信息导入mysql库
            strSql = "select ProblemID,ProblemGroupID,Details,Scripts from PROBLEM";
            dt = new DataTable();
            dbSrc.Fill(dt, strSql);
            foreach (DataRow dr in dt.Rows)
            {
                int proId = Convert.ToInt32(dr["ProblemID"]);
                int proGroupId = Convert.ToInt32(dr["ProblemGroupID"]);

                int sql_ProgroupId = PROBLEMManager.AddProblem(new PROBLEM()
                {
                    Problemgroupid = prolemGroupMap[proGroupId],
                    Details = dr["Details"].ToString(),
                    Scripts = dr["Scripts"].ToString()
                });
                // The value returned by AddProblem is stored as the problem's target ID.
                problemMap.Add(proId, sql_ProgroupId);
            }
            #endregion

            #region 往ProblemsContents中插入试题、章节信息
            strSql = "select ProblemID,ContentID from ProblemsContents";
            dt = new DataTable();
            dbSrc.Fill(dt, strSql);
            foreach (DataRow dr in dt.Rows)
            {
                int proId = Convert.ToInt32(dr["ProblemID"]);
                int conId = Convert.ToInt32(dr["ContentID"]);
                // Both IDs are translated. Every content linked to an imported problem must be in
                // ContentMap.
                Pro_ConManager.AddProblemContents(problemMap[proId], ContentMap[conId]);
            }
            #endregion

            #region 特殊试题数据导入
            strSql = "select KeySubjectID from course where CourseID=@CourseID";
            // The key subject is read from source course courseId. Only feature rows with
            // subjectid -1 or that subject are imported.
            int keySubjectID = Convert.ToInt32(dbSrc.ExecuteScalar(strSql, dbSrc.MakeInParam("CourseID", courseId)));
            strSql = "select ProblemID,subjectid,featureid,value from ProblemsFeatures where subjectid=-1 or subjectid=@keysubjectid";
            dt = new DataTable();
            dbSrc.Fill(dt, strSql, dbSrc.MakeInParam("keysubjectid", keySubjectID));
            foreach (DataRow dr in dt.Rows)
            {
                int proId = Convert.ToInt32(dr["ProblemID"]);
                int subId = Convert.ToInt32(dr["subjectid"]);
                // Example: the row (problem 7, subject -1, feature 3, value 0.5) with problemMap
                // {7:70} and FeatureMap {3:30} saves (70, 30, -1, 0.5). Subject -1 is passed on
                // unchanged; any other subject is translated through SubjectMap.
                Pro_FeaManager.SaveProblemFeature(problemMap[proId], FeatureMap[Convert.ToInt32(dr["featureid"])], subId == -1 ? -1 : SubjectMap[subId], Convert.ToDouble(dr["value"]));
            }
            #endregion
        }

        public void ProblemFromMDB2DB()
        {
        }

    }
}
