/*
 * Keeps Lucene full-text indexes of problem text and searches them for problem IDs.
 * BuildCourseIndexes reads a course's problems from the database in pages ordered by ProblemID.
 * Each row becomes a document with analyzed Details text (group preamble first, via
 * GetGroupProblemContent) and exact-match COURSEID, CONTENTID, PROBLEMID and HASH fields, stored
 * under a "Course_<id>" folder below the index root. SearchProblem and SearchProblemByCourseID
 * open such a folder and keep only problems that match every space-separated word; a failed course
 * search starts a background rebuild of that course. SearchSimilar tokenizes a text and keeps
 * documents that match a set share of its terms.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Data;
using System.Data.Common;
using System.Xml;
using System.Data.SqlClient;

using System.Web;
using System.Threading;

using Nature.Common;
using Nature.Model;
using Nature.DAL;
using Nature.DAL.Util;
using Nature.Core;

using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;

using Lucene.Net.Analysis.Standard;

using Lucene.Net.QueryParsers.Classic;

namespace Nature.BLL
{
    /// <summary>
    /// Every member is static except QueryParser2. The static isBuildIndexs flag is shared by all
    /// callers and threads: BuildAllIndexes2 and BuildAllIndexes_old set it to true, and
    /// BuildCourseIndexes and BuildAllIndexes_old set it back to false when they finish.
    /// </summary>
    public class ProblemIndexManager
    {
        //是否正在生成索引

        public static bool isBuildIndexs = false;


        /// <summary>
        /// Indexes one course incrementally, or from scratch when rebuild is true. It returns false
        /// only for courseID 0. Any other call returns true, even when indexing stopped on an
        /// exception, because that exception is only logged.
        /// </summary>
        public static bool BuildCourseIndexes(string dataPath,int courseID,bool rebuild)
        {
            // Course 0 has no "Course_0" folder to build. SearchProblem's background rebuild
            // reaches this line when a search with courseID 0 fails.
            if (courseID == 0)
            {
                return false;
            }

            bool createnew = false;

            // Every per-course index sits in a sibling folder named "Course_" plus the ID, for
            // example Course_12 under dataPath. The search methods rebuild the same path, so the
            // two names must stay in step.
            string CoursePath = Path.Combine(dataPath, "Course_" + courseID);
            if (!Directory.Exists(CoursePath))
            {
                Directory.CreateDirectory(CoursePath);
                createnew = true;
            }
            else
            {
                // A rebuild deletes the whole folder and creates it again empty. Because the
                // folder then holds no files, lastCreated below stays at its 2000-1-1 start, and
                // every problem of the course gets indexed.
                if (rebuild)
                {
                    try
                    {
                        // A failed delete, for example when index files are still open, is
                        // swallowed. In that case the folder is kept, and CREATE mode below still
                        // starts an empty index in it.
                        Directory.Delete(CoursePath, true);
                    }
                    catch(Exception ex) 
                    { 

                    }
                    //先删除，防止文件被占用
                    if (!Directory.Exists(CoursePath))
                    {
                        Directory.CreateDirectory(CoursePath);
                    }
                    createnew = true;
                }
            }
           
            
            //检查索引是否比库里题目最后修改时间还要早

            DateTime lastCreated = Convert.ToDateTime("2000-1-1");
            // The newest write time among the index files marks when this course was last indexed.
            // Only problems with lastupdated after it are read below. For example, files last
            // written at 10:00 make a problem edited at 10:05 come again, while one edited at
            // 09:00 is skipped.
            string[] indexFiles = Directory.GetFiles(CoursePath);
            if (indexFiles.Length == 0)
            {
                createnew = true;
            }

            // When the folder is empty, the loop leaves lastCreated at 2000-1-1, so the query
            // takes every problem updated after that date.
            foreach (string file in indexFiles)
            {
                DateTime lastwrite = File.GetLastWriteTime(file);
                if (lastwrite > lastCreated)
                {
                    lastCreated = lastwrite;
                }
            }

         
            

            // curProblemID is the paging cursor. Each page asks for ProblemIDs above it, and it
            // then advances to the last ProblemID read.
            int curProblemID = 0;

            Logger.Log(Logger.LEVEL.SUPER, "BuildCourseIndexes", "createnew:" + createnew + ",CoursePath:" + CoursePath + ",curProblemID:" + curProblemID);

            // The same StandardAnalyzer and LUCENE_48 version are used for indexing and in
            // SearchSimilar's tokenizing. The queries in this class are built from the terms this
            // analyzer produces.
            StandardAnalyzer analyzer = new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);
            // Passing createnew as true makes Lucene start an empty index in CoursePath. Passing
            // false appends to the existing one, so only problems changed since lastCreated get
            // indexed again, in place of their earlier documents.
            IndexWriter writer = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(CoursePath), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, analyzer) { OpenMode = (createnew) ? OpenMode.CREATE : OpenMode.APPEND });

            IDBHelper dbh = DBUtil.GetInstance();
            // A page holds up to 500 joined rows, not 500 problems. A problem linked to several
            // contents uses one row per content.
            int fetchSize = 500;//每次取多少
            try
            {
                // The loop ends only on an empty page or when an exception escapes to the catch
                // below. Example: with ProblemIDs 1 to 1200 all updated, the pages end at IDs 500,
                // 1000 and 1200, and the fourth query returns nothing.
                while (true)
                {
                    // The NOT IN excludes contents that are some other content's parent, so
                    // problems are indexed only under leaf contents. ORDER BY ProblemID together
                    // with "problemid > @curProblemID" gives keyset paging, where each page starts
                    // after the last ID of the one before.
                    string sql = @" select top " + fetchSize + @" p.ProblemID,p.PROBLEMGROUPID,p.Details,p.Data , pc.CONTENTID ,ct.COURSEID,p.[ProblemHash] 
 from Problem p 
 inner join PROBLEMSCONTENTS pc on pc.PROBLEMID = p.PROBLEMID and pc.CONTENTID not in (select parentcontentID from CONTENT where PARENTCONTENTID > 0) 
 inner join CONTENT ct on ct.CONTENTID = pc.CONTENTID 
 where 1 = 1 and ct.CourseID=@courseID and p.lastupdated>@lastupdated and p.problemid >@curProblemID order by p.ProblemID asc";

                    Logger.Log(Logger.LEVEL.NORMAL, "调试BuildCourseIndexes", "sql:" + sql);
                       
                  DataTable problemRows = new DataTable();

                  // The course, time and cursor are bound as parameters. Only the integer
                  // fetchSize is joined into the SQL text.
                  dbh.Fill(problemRows, sql, new DbParameter[] { 
                               dbh.MakeInParam("CourseID",courseID),
                               dbh.MakeInParam("lastupdated",lastCreated),
                               dbh.MakeInParam("curProblemID",curProblemID)
                  });

                  // An empty page means no problem above the cursor was updated after lastCreated,
                  // so paging stops.
                  if (problemRows.Rows.Count == 0)
                  {
                      break;
                  }

                  for (int i = 0; i < problemRows.Rows.Count; i++)
                  {
                    Document doc = new Document();
                    int problemid = System.Convert.ToInt32(problemRows.Rows[i]["ProblemID"].ToString());
                    int problemgroupid = Convert.ToInt32(DBUtil.DB2Value(problemRows.Rows[i]["PROBLEMGROUPID"], 0));
                    int courseid = System.Convert.ToInt32(problemRows.Rows[i]["CourseID"].ToString());
                    int contentid = System.Convert.ToInt32(problemRows.Rows[i]["ContentID"].ToString());
                    string problemContent = string.Empty;
                    // The Data column takes precedence. Plain DETAILS text is used only when Data
                    // is NULL; otherwise the bytes are turned back into text by
                    // BanksGrantHandler.Decode.
                    if (DBNull.Value.Equals(problemRows.Rows[i]["Data"]))
                    {
                        problemContent = problemRows.Rows[i]["DETAILS"].ToString();
                    }
                    else
                    {
                        problemContent = BanksGrantHandler.Decode(((byte[])problemRows.Rows[i]["data"]));
                    }
                    string pContent = "";try
                    {
                        // Only the outline that GetProblemOutLine extracts from the problem text
                        // goes into Details. Building from scratch, by contrast, uses
                        // GetProblemHtmlOutLine.
                        pContent = PROBLEMLoader.GetProblemOutLine(problemContent); 
                    }
                    catch(Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.NORMAL, "BuildAllIndexes", "题目异常,problemID:" + problemid + " ,details:" + problemContent + "," + ex.Message);
                        // Rethrowing sends control to the outer catch, which stops paging for this
                        // course. The documents added so far are still merged and committed by the
                        // ForceMerge and Dispose calls after the catch.
                        throw ex;
                    }
                    

                    //添加大题内容
                    if (problemgroupid > 0)
                    {
                        //查大题信息
                        PROBLEMGROUP problemGroup = PROBLEMGROUPManager.GetProblemGroup(problemgroupid);
                        if (problemGroup != null)
                        {
                            // For a problem in a group, the group's preamble and lettered
                            // sub-items come first in Details, so searches also hit the group's
                            // shared text.
                            pContent = GetGroupProblemContent(problemid, problemgroupid, problemGroup.Preamble, problemGroup.Problemhierarchy) + pContent;
                        }
                    }

                    // A NULL ProblemHash is stored as an empty HASH value, not left out.
                    string hash = System.Convert.ToString(DBUtil.DB2Value(problemRows.Rows[i]["ProblemHash"], ""));
                    // Details is stored and analyzed, so it can be searched by words. The ID
                    // fields are NOT_ANALYZED, so they stay single exact terms that TermQuery
                    // filters and DeleteDocuments can match as whole values.
                    doc.Add(new Field("Details", pContent, Field.Store.YES, Field.Index.ANALYZED));
                    doc.Add(new Field("COURSEID", courseid.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                    doc.Add(new Field("CONTENTID", contentid.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                    doc.Add(new Field("PROBLEMID", problemRows.Rows[i]["ProblemID"].ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                    doc.Add(new Field("HASH", hash, Field.Store.YES, Field.Index.NOT_ANALYZED));
                    // On the problem's first row, drop the documents an earlier build indexed for it
                    // (an edited problem comes again), keeping its other contents' rows of this build.
                    if (problemid != curProblemID)
                    {
                        writer.DeleteDocuments(new Term("PROBLEMID", problemid.ToString()));
                    }
                    writer.AddDocument(doc);

                    // The cursor takes this row's ProblemID. A following row with the same ID is
                    // then known to be another content of the same problem, which keeps the check
                    // above from deleting that problem's documents again.
                    curProblemID = System.Convert.ToInt32(problemRows.Rows[i]["ProblemID"].ToString());
                }

                Logger.Log(Logger.LEVEL.NORMAL, "ProblemIndexManager.BuildCoursesIndexes", "正在创建索引中.....！CurProblemID:"+curProblemID);
                
            }
                }
            catch (Exception ex)
            {
                
                Logger.Log(Logger.LEVEL.NORMAL, "ProblemIndexManager.BuildCoursesIndexes", "创建索引过程中发生异常！" + ex.Message + ex.StackTrace);
            }

            // Merging down to one segment happens before Dispose, which commits the added and
            // deleted documents and releases the folder's write lock. This runs after a caught
            // exception too, so a partial build is still saved.
            writer.ForceMerge(1);
            writer.Dispose();
            // This resets the shared flag however the build ended, including when an exception was
            // caught above.
            isBuildIndexs = false;

            Logger.Log(Logger.LEVEL.NORMAL, "ProblemIndexManager.BuildCoursesIndexes", "结束索引创建进程！CourseID:"+courseID+",CurProblemID:"+curProblemID);


            return true;
        }

        /// <summary>
        /// 全盘重建所有课
        /// </summary>
        [Obsolete]
        public static bool BuildAllIndexes2(string dataPath)

        {

            // Rebuilds per-course folders with no time filter. It resumes from the ProblemID saved
            // in config under "Indexes_Finished_ProblemID".
            isBuildIndexs = true;

            // createnew here means the saved cursor may be used. It turns false when dataPath did
            // not exist, so a missing root starts again from ProblemID 0 whatever the config
            // holds.
            bool createnew = true;

            //判断是否有建立索引，如建立过，则取出建立到的最大题目ID，启用增量索引
            
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
                createnew = false;
            }
            //取得基于ProblemID的索引
           
            string lastIndexed = ConfigService.GetConfig("Indexes_Finished_ProblemID");
            int curProblemID = 0;
            if (createnew && (!string.IsNullOrEmpty(lastIndexed)))
            {
                curProblemID = Convert.ToInt32(lastIndexed);
            }
            IDBHelper dbh = DBUtil.GetInstance();
            // The page count comes from this count of problems, while each page can hold up to 500
            // joined rows. Example: 1200 problems above the cursor gives pages at offsets 0, 500
            // and 1000.
            object count = dbh.ExecuteScalar("select count(*) FROM problem where problemid>@curProblemID", new DbParameter[] {
                dbh.MakeInParam("curProblemID",curProblemID)
            });


            int fetchSize = 500;//每次取多少
            try
            {
                int offset = 0;
                // Offsets only count pages, and the SQL never uses them. Each page starts after
                // curProblemID instead.
                while (offset < Convert.ToInt32(count))
                {
                    string sql = @" select top " + fetchSize + @" p.ProblemID,p.PROBLEMGROUPID,p.Details,p.Data , pc.CONTENTID ,ct.COURSEID,p.[ProblemHash]  
 from Problem p 
 inner join PROBLEMSCONTENTS pc on pc.PROBLEMID = p.PROBLEMID and pc.CONTENTID not in (select parentcontentID from CONTENT where PARENTCONTENTID > 0) 
 inner join CONTENT ct on ct.CONTENTID = pc.CONTENTID 
 where 1 = 1  and p.problemid >@curProblemID order by p.ProblemID asc";
                    DataTable problemRows = new DataTable();
                    
                    dbh.Fill(problemRows, sql, new DbParameter[] { 
                               dbh.MakeInParam("curProblemID",curProblemID)
                    });

                    for (int i = 0; i < problemRows.Rows.Count; i++)
                    {
                        int courseid = System.Convert.ToInt32(problemRows.Rows[i]["CourseID"].ToString());
                        // Each row goes to the folder of its own course, so one page can write
                        // into many course folders.
                        string courseIndexPath = Path.Combine(dataPath,"Course_"+courseid);

                        bool createNewForCourse = false;
                        if (!Directory.Exists(courseIndexPath))
                        {
                            Directory.CreateDirectory(courseIndexPath);
                            createNewForCourse = true;
                        }
                        Logger.Log(Logger.LEVEL.SUPER, "BuildAllINdexes", "hasIndex:" + createnew + ",Path:" + dataPath + ",curProblemID:" + curProblemID);
                        StandardAnalyzer analyzer = new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);
                        // A writer is opened for every single row. It uses CREATE only when the
                        // course folder was created a moment ago, and APPEND otherwise.
                        IndexWriter writer = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(courseIndexPath), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, analyzer) { OpenMode = (createNewForCourse) ? OpenMode.CREATE : OpenMode.APPEND });

                        Document doc = new Document();
                        int problemid = System.Convert.ToInt32(problemRows.Rows[i]["ProblemID"].ToString());
                        int problemgroupid = Convert.ToInt32(DBUtil.DB2Value(problemRows.Rows[i]["PROBLEMGROUPID"],0));
                        
                        int contentid = System.Convert.ToInt32(problemRows.Rows[i]["ContentID"].ToString());
                        string hash = System.Convert.ToString(DBUtil.DB2Value(problemRows.Rows[i]["ProblemHash"], ""));
                        string problemContent = string.Empty;
                        if (DBNull.Value.Equals(problemRows.Rows[i]["Data"]))
                        {
                            problemContent = problemRows.Rows[i]["DETAILS"].ToString();
                        }
                        else
                        {
                            problemContent = BanksGrantHandler.Decode(((byte[])problemRows.Rows[i]["data"]));
                        }
                        string pContent = "";
                        try
                        {
                            // GetProblemHtmlOutLine is used here, whereas BuildCourseIndexes uses
                            // GetProblemOutLine.
                            pContent = PROBLEMLoader.GetProblemHtmlOutLine(problemContent);
                        }catch(Exception ex)
                        {
                            Logger.Log(Logger.LEVEL.NORMAL, "BuildAllIndexes", "题目异常,problemID:" + problemid + " ,details:" + problemContent + "," + ex.Message);
                            throw ex;
                        }

                        //添加大题内容
                        if (problemgroupid > 0)
                        {
                            //查大题信息
                            PROBLEMGROUP problemGroup = PROBLEMGROUPManager.GetProblemGroup(problemgroupid);
                            if (problemGroup != null)
                            {
                                pContent = GetGroupProblemContent(problemid, problemgroupid, problemGroup.Preamble, problemGroup.Problemhierarchy) + pContent;
                            }
                        }

                        doc.Add(new Field("Details", pContent, Field.Store.YES, Field.Index.ANALYZED));
                        doc.Add(new Field("COURSEID", courseid.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                        doc.Add(new Field("CONTENTID", contentid.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                        doc.Add(new Field("PROBLEMID", problemRows.Rows[i]["ProblemID"].ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                        doc.Add(new Field("HASH", hash, Field.Store.YES, Field.Index.NOT_ANALYZED));
                        try
                        {
                            // The cursor advances only after AddDocument succeeds. The merge and
                            // Dispose then commit this one document and free the course folder for
                            // the next row's writer.
                            writer.AddDocument(doc);
                            curProblemID = System.Convert.ToInt32(problemRows.Rows[i]["ProblemID"].ToString());
                            Logger.Log(Logger.LEVEL.DEBUG, "创建索引：" + courseid + "|" + problemid + "|", pContent);

                            writer.ForceMerge(1);//优化后关掉
                            writer.Dispose();

                        }catch(Exception ex)
                        {
                            // A failure while writing one row is only logged, and the loop goes on
                            // with the next row.
                            Logger.Log(Logger.LEVEL.NORMAL, "BuildAllIndexes2", ex.Message + ex.StackTrace);
                        }
                    }

                    // The cursor is saved after every page. A later run with dataPath present
                    // therefore resumes after the last ProblemID indexed, instead of starting
                    // over.
                    ConfigService.SaveConfig("Indexes_Finished_ProblemID", Convert.ToString(curProblemID));
                    Logger.Log(Logger.LEVEL.NORMAL, "ProblemIndexManager.BuildAllIndexes", "正在创建索引中.....！CurProblemID:" + curProblemID);
                    offset += fetchSize;
                }
            }
            catch (Exception ex)
            {

                Logger.Log(Logger.LEVEL.NORMAL, "ProblemIndexManager.BuildAllIndexes", "创建索引过程中发生异常！" + ex.Message + ex.StackTrace);
            }

            Logger.Log(Logger.LEVEL.NORMAL, "ProblemIndexManager.BuildAllIndexes2", "结束索引创建进程！CurProblemID:" + curProblemID);
            
            return true;
        }

        /// <summary>
        /// 遍历各课，建立单课索引
        /// </summary>
        /// <param name="dataPath"></param>
        /// <returns></returns>
        public static bool BuildAllIndexes(string dataPath)
        {
            // Brings every course's index up to date in turn. rebuild is false, so each course is
            // only topped up with problems changed since its index files were last written, and a
            // course's result is not checked.
            List<COURSE> allcourses = COURSEManager.GetAllCourses();
            foreach (COURSE course in allcourses)
            {
                BuildCourseIndexes(dataPath, course.CourseID, false);
            }
            return true;
        }


        /// <summary>
        /// 弃用。
        /// 全盘重建
        /// </summary>
        /// <param name="dataPath"></param>
        /// <returns></returns>
        public static bool BuildAllIndexes_old(string dataPath)

        {

            // Builds one index for all courses directly in dataPath, with no per-course folders.
            // The search methods open Course_ folders unless courseID is 0 in SearchSimilar.
            isBuildIndexs = true;

            bool createnew = true;

            //判断是否有建立索引，如建立过，则取出建立到的最大题目ID，启用增量索引
            
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
                // A missing root means no index exists. Leaving createnew false keeps curProblemID
                // at 0, which selects CREATE mode below.
                createnew = false;
            }
            //取得基于ProblemID的索引
           
            string lastIndexed = ConfigService.GetConfig("Indexes_Finished_ProblemID");
            int curProblemID = 0;
            if (createnew && (!string.IsNullOrEmpty(lastIndexed)))
            {
                curProblemID = Convert.ToInt32(lastIndexed);
            }
            Logger.Log(Logger.LEVEL.SUPER, "BuildAllINdexes", "hasIndex:" + createnew + ",Path:" + dataPath + ",curProblemID:" + curProblemID);
            // The root used here is saved as "IndexPath".
            ConfigService.SaveConfig("IndexPath", dataPath);
            StandardAnalyzer analyzer = new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);
            // A cursor of 0 starts a fresh index. A saved cursor appends to the existing one, so
            // problems indexed earlier are kept and not added twice.
            IndexWriter writer = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(dataPath), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, analyzer) { OpenMode = (curProblemID == 0) ? OpenMode.CREATE : OpenMode.APPEND });

            IDBHelper dbh = DBUtil.GetInstance();
            object count = dbh.ExecuteScalar("select count(*) FROM problem where problemid>@curProblemID", new DbParameter[] {
                dbh.MakeInParam("curProblemID",curProblemID)
            });


            int fetchSize = 500;//每次取多少
            try
            {
                int offset = 0;
                while (offset < Convert.ToInt32(count))
                {
                    // This query reads no Data or ProblemHash, so only DETAILS is indexed and
                    // documents get no HASH field.
                    string sql = @" select top " + fetchSize + @" p.ProblemID,p.PROBLEMGROUPID,p.Details , pc.CONTENTID ,ct.COURSEID 
 from Problem p 
 inner join PROBLEMSCONTENTS pc on pc.PROBLEMID = p.PROBLEMID and pc.CONTENTID not in (select parentcontentID from CONTENT where PARENTCONTENTID > 0) 
 inner join CONTENT ct on ct.CONTENTID = pc.CONTENTID 
 where 1 = 1  and p.problemid >@curProblemID order by p.ProblemID asc";
                    DataTable problemRows = new DataTable();
                    
                    dbh.Fill(problemRows, sql, new DbParameter[] { 
                               dbh.MakeInParam("curProblemID",curProblemID)
                    });

                    for (int i = 0; i < problemRows.Rows.Count; i++)
                    {

                        Document doc = new Document();
                        int problemid = System.Convert.ToInt32(problemRows.Rows[i]["ProblemID"].ToString());
                        int problemgroupid = Convert.ToInt32(DBUtil.DB2Value(problemRows.Rows[i]["PROBLEMGROUPID"],0));
                        int courseid = System.Convert.ToInt32(problemRows.Rows[i]["CourseID"].ToString());
                        int contentid = System.Convert.ToInt32(problemRows.Rows[i]["ContentID"].ToString());
                        string problemContent = problemRows.Rows[i]["Details"].ToString();
                        string pContent = "";
                        try
                        {
                            pContent = PROBLEMLoader.GetProblemHtmlOutLine(problemContent);
                        }catch(Exception ex)
                        {
                            Logger.Log(Logger.LEVEL.NORMAL, "BuildAllIndexes", "题目异常,problemID:" + problemid + " ,details:" + problemContent + "," + ex.Message);
                            throw ex;
                        }

                        //添加大题内容
                        if (problemgroupid > 0)
                        {
                            //查大题信息
                            PROBLEMGROUP problemGroup = PROBLEMGROUPManager.GetProblemGroup(problemgroupid);
                            if (problemGroup != null)
                            {
                                pContent = GetGroupProblemContent(problemid, problemgroupid, problemGroup.Preamble, problemGroup.Problemhierarchy) + pContent;
                            }
                        }

                        doc.Add(new Field("Details", pContent, Field.Store.YES, Field.Index.ANALYZED));
                        doc.Add(new Field("COURSEID", courseid.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                        doc.Add(new Field("CONTENTID", contentid.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                        doc.Add(new Field("PROBLEMID", problemRows.Rows[i]["ProblemID"].ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                        // Unlike BuildCourseIndexes, nothing is deleted first. Documents are only
                        // added, one per problem and content row.
                        writer.AddDocument(doc);
                        curProblemID = System.Convert.ToInt32(problemRows.Rows[i]["ProblemID"].ToString());
                        Logger.Log(Logger.LEVEL.DEBUG, "创建索引：" + courseid + "|" + problemid + "|", pContent);
                    }

                    // The cursor is saved after each page, so an interrupted run resumes after the
                    // last problem indexed.
                    ConfigService.SaveConfig("Indexes_Finished_ProblemID", Convert.ToString(curProblemID));
                    Logger.Log(Logger.LEVEL.NORMAL, "ProblemIndexManager.BuildAllIndexes", "正在创建索引中.....！CurProblemID:" + curProblemID);
                    offset += fetchSize;
                }
            }
            catch (Exception ex)
            {

                Logger.Log(Logger.LEVEL.NORMAL, "ProblemIndexManager.BuildAllIndexes", "创建索引过程中发生异常！" + ex.Message + ex.StackTrace);
            }


            // One writer serves the whole run. It is merged and committed once at the end, also
            // after a caught exception.
            writer.ForceMerge(1);
            writer.Dispose();
            isBuildIndexs = false;

            Logger.Log(Logger.LEVEL.NORMAL, "ProblemIndexManager.BuildAllIndexes_old", "结束索引创建进程！CurProblemID:" + curProblemID);
            
            return true;
        }

        /// <summary>
        /// Returns a group's searchable text: the MAIN text followed by each SUBS child, lettered
        /// from A. A groupid of 0 or less gives an empty string. groupPreamble must not be null.
        /// </summary>
        public static string GetGroupProblemContent(int problemid,int groupid,string groupPreamble,string groupHierarchy)
        {
            System.Xml.XmlElement ele = null;
            string strHTML = "";

            // A preamble that does not start with "<" is taken as source text and converted to XML
            // first, so the parse below always receives XML.
            if (!groupPreamble.StartsWith("<"))
            {
                groupPreamble = PROBLEMBuilder.GetProblemXML(groupPreamble);
            }
            if (groupid > 0)
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

                doc.LoadXml(groupPreamble);
                // The XML must have a QUESTION child under its root, with MAIN and SUBS children
                // under QUESTION.
                System.Xml.XmlElement docElement = (System.Xml.XmlElement)doc.DocumentElement.SelectSingleNode("QUESTION");

                ele = (System.Xml.XmlElement)docElement.SelectSingleNode("MAIN");
                System.Xml.XmlElement eleSub = (System.Xml.XmlElement)docElement.SelectSingleNode("SUBS");

                strHTML = ele.InnerText;
                string subContents = "";
                int i = 0;
                foreach (System.Xml.XmlNode subEle in eleSub.ChildNodes)
                {
                    // Letters come from character code 65 plus the index. Example: sub-items "x"
                    // and "y" give " A.x B.y" after the MAIN text, and a 27th item would get the
                    // code after Z, "[".
                    subContents += " " + Convert.ToChar(65 + i) + "." + subEle.InnerText;
                    i++;

                }
                strHTML += subContents;
            }
            return strHTML;
        }

        /// <summary>
        /// Adds one problem to the root index from GetIndexesPath, with only Details and PROBLEMID
        /// fields. It then saves the ID as the bulk builders' resume cursor.
        /// </summary>
        [Obsolete]

        public static void AddProblemIndex(int problemID, string problemDetails)
        {

            string PhysicalPath = GetIndexesPath();
            if (!Directory.Exists(PhysicalPath))
                Directory.CreateDirectory(PhysicalPath);

            StandardAnalyzer analyzer = new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);
            // The condition is a constant false, so the mode is always APPEND, which expects an
            // index to exist in that folder already.
            IndexWriter writer = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(PhysicalPath), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, analyzer) { OpenMode = (false) ? OpenMode.CREATE : OpenMode.APPEND });
            Document doc = new Document();
            string pContent = PROBLEMLoader.GetProblemHtmlOutLine(problemDetails);

            doc.Add(new Field("Details", pContent, Field.Store.YES, Field.Index.ANALYZED));

            doc.Add(new Field("PROBLEMID", System.Convert.ToString(problemID), Field.Store.YES, Field.Index.NOT_ANALYZED));
            writer.AddDocument(doc);

            writer.ForceMerge(1);
            writer.Dispose();

            ConfigService.SaveConfig("Indexes_Finished_ProblemID", Convert.ToString(problemID));

            
        }

        /// <summary>
        /// Replaces a problem's documents in the root index from GetIndexesPath, not in a course
        /// folder. The new document carries only Details and PROBLEMID.
        /// </summary>
        public static void UpdateProblemIndex(int problemID, string problemDetails)
        {

            string PhysicalPath = GetIndexesPath();
            if (!Directory.Exists(PhysicalPath))
                Directory.CreateDirectory(PhysicalPath);
            // A folder with no files has no index for APPEND to open, so the method returns
            // without indexing.
            string[] indexFiles = Directory.GetFiles(PhysicalPath);
            if (indexFiles.Length == 0)
            {
                return;
            }

            StandardAnalyzer analyzer = new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);
            IndexWriter writer = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(PhysicalPath), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, analyzer) { OpenMode = (false) ? OpenMode.CREATE : OpenMode.APPEND });

            Document doc = new Document();
            string pContent = PROBLEMLoader.GetProblemHtmlOutLine(problemDetails);

            doc.Add(new Field("Details", pContent, Field.Store.YES, Field.Index.ANALYZED));

            doc.Add(new Field("PROBLEMID", System.Convert.ToString(problemID), Field.Store.YES, Field.Index.NOT_ANALYZED));

                // UpdateDocument deletes every document whose PROBLEMID term equals this ID, then
                // adds the new one, as one step. A problem indexed under several contents is left
                // with this single document.
                writer.UpdateDocument(new Term("PROBLEMID", System.Convert.ToString(problemID)), doc);


            writer.ForceMerge(1);
            writer.Dispose();
        }

        /// <summary>
        /// Resolves the index root. It uses the configured "IndexPath" when that folder exists.
        /// Otherwise it uses a Data\Indexes folder next to the base folder.
        /// </summary>
        public static string GetIndexesPath()
        {
            string physicalPath = ConfigManager.GetConfig("IndexPath");
            
            if (String.IsNullOrEmpty(physicalPath))
            {
               
                // This needs a live web request, because it maps the site root through
                // HttpContext.Current.
                physicalPath = HttpContext.Current.Server.MapPath("~/");
                //去掉上级目录
                physicalPath = physicalPath.TrimEnd(new char[] { '\\' });
                // The trailing backslash is trimmed so that GetParent steps up one real level.
                // Example: a site root of D:\sites\web\ becomes D:\sites\web, its parent D:\sites,
                // and the result D:\sites\Data\Indexes.
                return Path.Combine(Directory.GetParent(physicalPath).ToString(), "Data\\Indexes");
            }
            else
            {
                // A configured folder that does not exist is replaced by the Data\Indexes folder
                // beside it, and that folder is saved back to config. The folder itself is not
                // created here.
                if (!Directory.Exists(physicalPath))
                {

                    physicalPath = physicalPath = physicalPath.TrimEnd(new char[] { '\\' });
                    physicalPath = Path.Combine(Directory.GetParent(physicalPath).ToString(), "Data\\Indexes");
                    ConfigManager.SaveConfig("IndexPath", physicalPath);
                }
            }
            return physicalPath;

        }

       

        /// <summary>
        /// Searches one course below the default index root. A courseID of 0 searches the courses
        /// of the logged-in administrator.
        /// </summary>
        public static List<int> SearchProblem(int courseID, string text)
        {
            return SearchProblem(GetIndexesPath(), courseID, text);
        }

        public static List<int> SearchProblem(string text)
        {
            return SearchProblem(GetIndexesPath(),0, text);
        }


        /// <summary>
        /// With courseID 0, this reaches the branch that reads the web session, so it needs a
        /// request context.
        /// </summary>
        public static List<int> SearchProblem(string indexPath, string text)
        {
            return SearchProblem(indexPath, 0, text);
        }
        /// <summary>
        /// Dispatches on courseID. A positive ID searches that course only, and it must have a
        /// Course_ folder. Zero or less merges the results of every course that the session's
        /// LoginUserID administers.
        /// </summary>
        public static List<int> SearchProblem(string indexPath,int courseID, string text)
        {

            try {
                if (courseID > 0)
                {
                    return SearchProblemByCourseID(indexPath, courseID, text);
                }
                else { //课程ID为空的情况

                    List<int> resultList = new List<int>();
                    // The user comes from the "LoginUserID" session value, so this branch works
                    // only inside a web request that has a session.
                    List<COURSE> courses = COURSEManager.GetCoursesByUserID_Admin(Convert.ToInt32(HttpContext.Current.Session["LoginUserID"]));
                    List<int> err_courses = new List<int>();
                    foreach (COURSE course in courses)
                    {
                        try
                        {
                            List<int> searchResult = SearchProblemByCourseID(indexPath, course.CourseID, text);
                            // Results of several courses are appended in course order without
                            // removing repeats, so a problem found in two courses appears twice.
                            resultList.AddRange(searchResult);
                        }
                        catch (Exception ex)
                        {
                            // A course whose search throws, for example because its index folder
                            // is missing, adds nothing to the results and is queued for
                            // rebuilding.
                            err_courses.Add(course.CourseID);
                            
                        }
                    }

                    Nature.Common.Logger.Log(Logger.LEVEL.NORMAL, "SearchProblem", "尝试修复CourseIndexes,err_courses.Count:" + err_courses.Count);
                    //生成未生成的索引
                    if (err_courses.Count > 0)
                    {
                        // The rebuild runs on its own thread, so this search returns at once with
                        // the results of the courses that worked. Each failed course is rebuilt
                        // from scratch.
                        Thread listThread = new Thread(new ThreadStart(
                            
                            delegate()
                               {
                                   try
                                   {
                                       foreach (int err_courseid in err_courses)
                                       {
                                           BuildCourseIndexes(indexPath, err_courseid, true);
                                       }
                                       
                                   }catch(Exception ex)
                                   {
                                       Nature.Common.Logger.Log(Logger.LEVEL.NORMAL, "SearchProblemByCourseID>BuildCourseIndexes", ex.Message + ex.StackTrace);
                                   }
                               
                               })
                            );
                        listThread.Start();
                    }                    

                    return resultList;
                
                }
            }

            catch (System.Exception e)
            {
                //尝试生成索引 防止出现无法搜索到
                Thread listThread = new Thread(new ThreadStart(
                    delegate()
                    {
                        try
                        {
                            // A failed search of one course rebuilds that course from scratch in
                            // the background, then the exception goes on to the caller. When
                            // courseID is 0, BuildCourseIndexes returns false without doing
                            // anything.
                            BuildCourseIndexes(indexPath, courseID, true);
                        }
                        catch (Exception ex)
                        {
                            Nature.Common.Logger.Log(Logger.LEVEL.NORMAL, "SearchProblemByCourseID>BuildCourseIndexes", ex.Message + ex.StackTrace);
                        }

                    }));
                listThread.Start();
                Nature.Common.Logger.Log(Logger.LEVEL.NORMAL, "SearchProblem异常", e.Message + e.StackTrace);
                throw e;
            }
        }

        /// <summary>
        /// 专用于同一题多题
        /// </summary>
        /// <param name="indexPath"></param>
        /// <param name="courseID"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static List<int> SearchProblemByCourseID(string indexPath, int courseID, string text)
        {



            // Returns the IDs of problems in one course whose Details match every space-separated
            // word of text. Earlier words' hit order is kept, and a problem can appear once per
            // matching document.
            try
            {
                //分词
                String[] searchWords = text.Trim().Split(' ');
                List<int> result = new List<int>();

                // A courseID of 0 or less throws the exception below, which the catch rethrows.
                if (courseID > 0)
                {
                    // DirectoryReader.Open throws when the Course_ folder holds no index.
                    // SearchProblem catches that and starts a rebuild.
                    IndexSearcher searcher = new IndexSearcher(DirectoryReader.Open(Lucene.Net.Store.FSDirectory.Open(Path.Combine(indexPath, "Course_" + courseID))));
                    for (int i = 0; i < searchWords.Length; i++)
                    {

                        List<int> tempResult = new List<int>();//记录子搜索结果

                        Query query = null;
                        PhraseQuery phraseQuery = new PhraseQuery();

                        //判断是否为英文词语
                        bool isEnglish = true;
                        // Lowercased as StandardAnalyzer lowercased the indexed Details.
                        string word = searchWords[i].ToLowerInvariant();
                        // An all-ASCII word is searched as one term. Any other
                        // word becomes an exact phrase of its single characters with slop 0, so
                        // the characters must appear next to each other and in order.
                        foreach (char c in word)
                        {
                            // A character counts as English only when its code is below 127. One
                            // character at or above that turns the whole word into a phrase
                            // search.
                            isEnglish = isEnglish && (c < 127);

                            phraseQuery.Add(new Term("Details", c.ToString()));

                        }
                        phraseQuery.Slop = 0;

                        if (isEnglish)
                        {
                            // An ASCII word must match one indexed term exactly. Example: "Cell"
                            // becomes the term "cell", which matches documents whose analyzed
                            // Details contain the token "cell".
                            query = new TermQuery(new Term("Details", word));
                        }
                        else
                        {
                            // StandardAnalyzer indexes CJK text one character at a time, so a
                            // phrase of adjacent single characters finds a multi-character word.
                            query = phraseQuery;
                        }

                        TopDocs topDocs;

                        if (courseID > 0)
                        {
                            // The COURSEID filter keeps only documents stored for this course, in
                            // addition to the course's own folder.
                            Filter filter = new QueryWrapperFilter(new TermQuery(new Term("COURSEID", courseID.ToString())));

                            topDocs = searcher.Search(query, filter, 5000000);
                        }
                        else
                        {
                            topDocs = searcher.Search(query, 5000000);
                        }
                        ScoreDoc[] scoreDocs = topDocs.ScoreDocs;
                        for (int cd = 0; cd < scoreDocs.Length; cd++)
                        {
                            string problemID = searcher.Doc(scoreDocs[cd].Doc).Get("PROBLEMID");



                            tempResult.Add(Convert.ToInt32(problemID));
                            // The first word's hits seed the result list. Every later word only
                            // narrows it.
                            if (i == 0)
                            {
                                result.Add(Convert.ToInt32(problemID));
                            }
                        }
                        if (i > 0)
                        {
                            // Removing entries from the end keeps the indexes of entries not yet
                            // visited valid. Example: with "a b", if a hits {3,7,9} and b hits
                            // {7,9,12}, the result is {7,9}.
                            for (int ka = result.Count - 1; ka >= 0; ka--)
                            {
                                if (!tempResult.Contains(result[ka]))
                                {
                                    result.RemoveAt(ka);
                                }
                            }
                        }
                    }

                    return result;

                }
                else
                {
                    throw new Exception("没有CourseID");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Runs a similarity search against the index root itself. With courseID 0 no Course_
        /// folder is used.
        /// </summary>
        public static List<int> SearchSimilar(string text)
        {
            return SearchSimilar(GetIndexesPath(), 0, text);
        }
        public static List<int> SearchSimilar(string indexPath, string text)
        {
            return SearchSimilar(indexPath, 0, text);
        }

        /// <summary>
        /// 相似性搜索
        /// </summary>
        /// <param name="indexPath"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static List<int> SearchSimilar(string indexPath,int courseID, string text)
        {
            // Splits text into terms the same way the index did, so tokens line up with indexed
            // Details terms.
            StandardAnalyzer analyzer = new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);
            System.IO.StringReader textReader = new System.IO.StringReader(text);
            TokenStream tokenStream = analyzer.GetTokenStream("Details", textReader);
            Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute t = tokenStream.AddAttribute<Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute>(); tokenStream.Reset();
            List<string> searchToken = new List<string>();
            while (tokenStream.IncrementToken())
            {
                searchToken.Add(t.ToString());
            }

            List<int> result = new List<int>();

            Dictionary<string, int> tempResult = new Dictionary<string, int>();

            Dictionary<string, int> allResult = new Dictionary<string, int>();


            // A positive courseID searches that course's folder. Otherwise the folder given is
            // searched as it is.
            string tempIndexesPath = indexPath;

            if (courseID > 0)
            {
                tempIndexesPath = Path.Combine(indexPath, "Course_" + courseID);
            }
            IndexSearcher searcher = new IndexSearcher(DirectoryReader.Open(Lucene.Net.Store.FSDirectory.Open(tempIndexesPath)));

            DataTable dt = new DataTable();
            dt.Columns.Add("ProblemID");
            dt.Columns.Add("Details");
            dt.Columns.Add("Score",typeof(int));
            
            BooleanQuery booleanquery = new BooleanQuery();

            // The required COURSEID clause counts in Clauses.Count, so it raises the number of
            // word clauses that must match below.
            if (courseID > 0)
            {
                Query rq = new TermQuery(new Term("COURSEID", courseID.ToString()));
                booleanquery.Add(rq, Occur.MUST);
            }

            foreach (string token in searchToken)
            {
                bool isEnglish = true;


                Query query = null;
                PhraseQuery phraseQuery = new PhraseQuery();

                foreach (char c in token)
                {
                    //判断是否为英文词语
                    isEnglish = isEnglish && (c < 127);



                    phraseQuery.Add(new Term("Details", c.ToString()));

                }


                // An ASCII token adds one optional term clause. Any other token adds an optional
                // clause for each of its characters, with no phrase order.
                if (isEnglish)
                {
                    query = new TermQuery(new Term("Details", token));
                    booleanquery.Add(query, Occur.SHOULD);
                }
                else
                {

                    foreach (char c in token)
                    {
                        booleanquery.Add(new TermQuery(new Term("Details", c.ToString())), Occur.SHOULD);
                    }
                }

            }


            // Example: with a course and three tokens, Clauses.Count is 4, and ceil(4 × 0.75) = 3,
            // so all three optional clauses must match. Without a course, four tokens give
            // ceil(3.0) = 3 of 4.
            booleanquery.MinimumNumberShouldMatch = Convert.ToInt32(Math.Ceiling(booleanquery.Clauses.Count * 0.75));//75%相符合


            List<int> problemIDList = new List<int>();


            TopDocs topDocs = null; 
            if (courseID > 0)
            {
                Filter filter = new QueryWrapperFilter(new TermQuery(new Term("COURSEID", courseID.ToString())));

                topDocs = searcher.Search(booleanquery, filter, 500000);
            }
            else
            {
                topDocs = searcher.Search(booleanquery, 500000);
            }
            ScoreDoc[] queryScoreDoc = topDocs.ScoreDocs;

            foreach (ScoreDoc sd in queryScoreDoc)
            {
                int problemID = Convert.ToInt32(searcher.Doc(sd.Doc).Get("PROBLEMID"));

                // A problem indexed under several contents is listed once, at its best-scoring
                // position.
                if (!problemIDList.Contains(problemID))
                {
                    problemIDList.Add(problemID);
                }

            }
            return problemIDList;
        }

        /// <summary>
        /// Runs a similarity search within one content. courseID only chooses the folder, and
        /// contentID becomes a required CONTENTID clause and a filter. It needs a stricter 80% of
        /// the clauses to match, and repeats are kept.
        /// </summary>
        public static List<int> SearchSimilar(string indexPath, int courseID,int contentID, string text)
        {

            StandardAnalyzer analyzer = new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);
            System.IO.StringReader textReader = new System.IO.StringReader(text);
            TokenStream tokenStream = analyzer.GetTokenStream("Details", textReader);
            Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute t = tokenStream.AddAttribute<Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute>(); tokenStream.Reset();
            List<string> searchToken = new List<string>();
            while (tokenStream.IncrementToken())
            {
                searchToken.Add(t.ToString());
            }

            List<int> result = new List<int>();

            Dictionary<string, int> tempResult = new Dictionary<string, int>();

            Dictionary<string, int> allResult = new Dictionary<string, int>();

            string tempIndexesPath = indexPath;

            if (courseID > 0)
            {
                tempIndexesPath = Path.Combine(indexPath, "Course_" + courseID);
            }
            IndexSearcher searcher = new IndexSearcher(DirectoryReader.Open(Lucene.Net.Store.FSDirectory.Open(tempIndexesPath)));

            DataTable dt = new DataTable();
            dt.Columns.Add("ProblemID");
            dt.Columns.Add("Details");
            dt.Columns.Add("Score",typeof(int));

            BooleanQuery booleanquery = new BooleanQuery();


            // Like the COURSEID clause above, this required clause counts toward the 80%
            // threshold.
            if (contentID > 0)
            {
                Query rq = new TermQuery(new Term("CONTENTID", contentID.ToString()));
                booleanquery.Add(rq, Occur.MUST);
            }

            foreach (string token in searchToken)
            {
                bool isEnglish = true;


                Query query = null;
                PhraseQuery phraseQuery = new PhraseQuery();

                foreach (char c in token)
                {
                    //判断是否为英文词语
                    isEnglish = isEnglish && (c < 127);



                    phraseQuery.Add(new Term("Details", c.ToString()));

                }


                if (isEnglish)
                {
                    query = new TermQuery(new Term("Details", token));
                    booleanquery.Add(query, Occur.SHOULD);
                }
                else
                {
                    
                    foreach (char c in token)
                    {
                        booleanquery.Add(new TermQuery(new Term("Details", c.ToString())), Occur.SHOULD);
                    }
                }
            }


            // Example: contentID set and five one-character tokens give 6 clauses, and ceil(6 ×
            // 0.8) = 5, so all five optional clauses must match.
            booleanquery.MinimumNumberShouldMatch = Convert.ToInt32(Math.Ceiling(booleanquery.Clauses.Count * 0.8));//80%相符合

            List<int> problemIDList = new List<int>();


            TopDocs topDocs = null;
            if (contentID > 0)
            {
                Filter filter = new QueryWrapperFilter(new TermQuery(new Term("CONTENTID", contentID.ToString())));

                topDocs = searcher.Search(booleanquery, filter, 500000);
            }
            else
            {
                // Without a content filter, up to 5,000,000 hits are read, ten times the filtered
                // limit.
                topDocs = searcher.Search(booleanquery, 5000000);
            }
            ScoreDoc[] queryScoreDoc = topDocs.ScoreDocs;

            foreach (ScoreDoc sd in queryScoreDoc)
            {
                // Hits are listed in score order with no check for repeats, unlike the
                // three-argument version.
                problemIDList.Add(Convert.ToInt32(searcher.Doc(sd.Doc).Get("PROBLEMID")));
            }
            return problemIDList;
        }

        /// <summary>
        /// This is the only instance method. It builds a parser whose second argument, the default
        /// field name, is a fixed text, and returns nothing.
        /// </summary>
        public void QueryParser2()
        {
            QueryParser q = new QueryParser(Lucene.Net.Util.LuceneVersion.LUCENE_48, "糖皮质激素的生理作用", new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48));
        }
        

    }
}
