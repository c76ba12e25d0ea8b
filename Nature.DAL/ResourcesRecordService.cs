/*
 * Reads and writes rows of the ResourcesRecord table, which holds courseware files filed under a
 * category (content) id, through the IDBHelper that each method fetches afresh from
 * DBUtil.GetInstance. Read methods either return a raw DataTable or map each row into a
 * ResourcesRecord object field by field. Deletion only sets DeleteFlag to 1, and most reads filter
 * on DeleteFlag=0. Lists are ordered by fileid or by sortIndex, which AddResourcesRecord seeds
 * with the new file id right after the insert. Several list methods page with a TOP plus NOT IN
 * pattern and return a total count through an out parameter, and some queries also join per-user
 * study tables.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;

namespace Nature.DAL
{
    /// <summary>
    /// Every member is static and the class has no fields, so no state is shared between calls.
    /// Each call builds its own SQL text and parameter list.
    /// </summary>
    public class ResourcesRecordService
    {
        /// <summary>
        /// Inserts one file row and reports its new id both through outFileid and by writing it
        /// back into record.Fileid. The insert stores sortIndex 0, and UpdateSortIndex then sets it
        /// to the new id. For example, a row that gets id 57 ends up with sortIndex 57, so it sorts
        /// above older files under "order by sortIndex desc". The method returns true when the id
        /// read back is greater than 0.
        /// </summary>
        public static bool AddResourcesRecord(ResourcesRecord record, out int outFileid)
        {
            // ModifyDatetime is not taken from the record. The server fills it with getdate() at
            // insert time.
            string sqlInsert = "insert into ResourcesRecord(CategoryID,PARENTID,[FILENAME],[DOWNLOADS],AUTHOR,[HASH], EXTENSION,FILETYPE,FSPATH,[SIZE],[DESCRIPTION],[Length],[StudyDuration],[IsDownload],ModifyDatetime,sortIndex) ";
            sqlInsert += "values (@CategoryID,@PARENTID,@FILENAME,@DOWNLOADS,@AUTHOR,@HASH,@EXTENSION,@FILETYPE,@FSPATH,@SIZE,@DESCRIPTION,@Length,@StudyDuration,@IsDownload,getdate(),@sortIndex)";

            IDBHelper helper = DBUtil.GetInstance();
            // IsDownload is stored as 1 or 0 from the bool. sortIndex starts at 0 only until
            // UpdateSortIndex overwrites it a few lines below.
            DbParameter[] plist = new DbParameter[]{
                helper.MakeInParam("CategoryID",record.Categoryid),
                helper.MakeInParam("PARENTID",record.Parentid),
                helper.MakeInParam("FILENAME",record.Filename),
                helper.MakeInParam("AUTHOR",record.Author),
                helper.MakeInParam("HASH",record.Hash),
                helper.MakeInParam("EXTENSION",record.Extension),
                helper.MakeInParam("FILETYPE",record.Filetype),
                helper.MakeInParam("FSPATH",record.Fspath),
                helper.MakeInParam("SIZE",record.Size),
                helper.MakeInParam("DOWNLOADS",record.Downloads),
                helper.MakeInParam("DESCRIPTION",record.Description),
                helper.MakeInParam("Length",record.Length),
                helper.MakeInParam("StudyDuration",record.StudyDuration),
                helper.MakeInParam("IsDownload",record.IsDownload?1:0),
                helper.MakeInParam("sortIndex",0)
            };

            // Appending SELECT @@IDENTITY to the same batch makes the batch return the identity
            // value just generated. ExecuteScalar can then hand back the new id without a second
            // round trip.
            sqlInsert += " SELECT @@IDENTITY";
            // The scalar is converted to int, so the new id must fit in Int32.
            int result = Convert.ToInt32(helper.ExecuteScalar(sqlInsert, plist));

            outFileid = result;
            record.Fileid = outFileid;
            // The new id is used both as the row key and as its sort position. This has to run
            // after the insert, because the id does not exist before it.
            UpdateSortIndex(outFileid, outFileid);
            if (result > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 获取该目录下最父类的文件列表
        /// </summary>
        /// <param name="categoryid">栏目ID</param>
        /// <returns></returns>
        public static List<ResourcesRecord> GetFileParents(int categoryid)
        {
            // Root entries are fileType 0 with parentid NULL or 0. Soft-deleted roots are left out,
            // as their children are. Newest ids come first.
            string sql = "select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink,[Length] from resourcesrecord where DeleteFlag=0 and categoryid=@categoryid and fileType=0 and (parentid is null or parentid = 0) order by fileid desc";
            IDBHelper helper = DBUtil.GetInstance();
            List<ResourcesRecord> list = new List<ResourcesRecord>();
            DataTable dt = new DataTable();
            // Fills the table using the single @categoryid parameter. Every matching row becomes
            // one ResourcesRecord in the same newest-first order.
            helper.Fill(dt, sql, helper.MakeParameters("categoryid", categoryid));
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesRecord record = new ResourcesRecord();
                record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                record.Fileid = Convert.ToInt32(dr["fileid"]);
                // A NULL parentid reads as 0. Only the fields wrapped in DB2Value tolerate NULL.
                record.Parentid = Convert.ToInt32(DBUtil.DB2Value(dr["parentid"], 0));
                // Convert.ToString turns a NULL text column into an empty string, so string fields
                // never throw here. Integer and date columns that are not wrapped in DB2Value do
                // throw on NULL.
                record.Filename = Convert.ToString(dr["filename"]);
                record.Downloads = Convert.ToInt32(dr["downloads"]);
                record.Author = Convert.ToString(dr["author"]);
                record.Sn = Convert.ToString(dr["sn"]);
                record.Hash = Convert.ToString(dr["hash"]);
                record.Extension = Convert.ToString(dr["extension"]);
                record.Filetype = Convert.ToInt32(dr["filetype"]);
                record.Fspath = Convert.ToString(dr["fspath"]);
                record.Data = Convert.ToString(dr["data"]);
                record.Size = Convert.ToInt32(dr["size"]);
                record.Description = Convert.ToString(dr["description"]);
                // Modifydatetime is read as written by getdate() on insert. A NULL would make
                // Convert.ToDateTime fail.
                record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                record.OuterLink = DBUtil.DB2Value(dr["outerLink"],"").ToString();
                record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                list.Add(record);
            }
            return list;
        }
        /// <summary>
        /// 课件总贡献
        /// </summary>
        /// <returns></returns>
        public static DataTable GetCoursewareTotal()
        {
            // Returns the whole view with no filter and no parameters. Its column set is whatever
            // View_CoursewareTotal defines.
            string sql = "select * from View_CoursewareTotal";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            return dt;
        }
        /// <summary>
        /// 课件已完成贡献
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static DataTable GetFinishedCoursewareTotal(int userID)
        {
            // This is the same view that GetALLFinishedCoursewareTotal reads, narrowed to the rows
            // of one userid.
            string sql = "select * from View_FinishedCoursewareTotal where userid=@userID";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeParameters("userID",userID));
            return dt;
        }
        /// <summary>
        /// 课件已完成贡献
        /// </summary>
        /// <returns></returns>
        public static DataTable GetALLFinishedCoursewareTotal()
        {
            // Returns the rows of every user, unlike GetFinishedCoursewareTotal, which filters on
            // userid.
            string sql = "select * from View_FinishedCoursewareTotal";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            return dt;
        }
        /// <summary>
        /// 根据课程获取课程对应栏目的所有课件
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static List<ResourcesRecord> GetResourcesByCourseID(int courseID)
        {
            List<ResourcesRecord> list = new List<ResourcesRecord>();
            // Unlike the category readers, this query also reads StudyDuration. It has no ORDER
            // BY, so the order of the returned list is whatever the database yields.
            string sql = "select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink,[Length],StudyDuration from resourcesrecord where deleteflag=0 ";
            // The subquery turns the course id into the set of content ids belonging to that
            // course, so files across all of the course's categories are returned together.
            sql += " and categoryid in (select contentid from content where courseID=@courseID) ";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeParameters("courseID",courseID));
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesRecord record = new ResourcesRecord();
                record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                record.Fileid = Convert.ToInt32(dr["fileid"]);
                record.Parentid = Convert.ToInt32(DBUtil.DB2Value(dr["parentid"], 0));
                record.Filename = Convert.ToString(dr["filename"]);
                record.Downloads = Convert.ToInt32(dr["downloads"]);
                record.Author = Convert.ToString(dr["author"]);
                record.Sn = Convert.ToString(dr["sn"]);
                record.Hash = Convert.ToString(dr["hash"]);
                record.Extension = Convert.ToString(dr["extension"]);
                record.Filetype = Convert.ToInt32(dr["filetype"]);
                record.Fspath = Convert.ToString(dr["fspath"]);
                record.Data = Convert.ToString(dr["data"]);
                record.Size = Convert.ToInt32(dr["size"]);
                record.Description = Convert.ToString(dr["description"]);
                // StudyDuration goes through DB2Value with fallback 0, so a NULL duration does not
                // stop the mapping.
                record.StudyDuration = Convert.ToInt32(DBUtil.DB2Value(dr["StudyDuration"], 0));
                record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                list.Add(record);
            }

            return list;
        }
        public static DataTable GetResourcesByContentIDs(string contentIDs,int studentUserID)
        {
            // An empty or null list is replaced with "0" so that the spliced IN list is never
            // empty, because "IN ()" is a T-SQL syntax error. With "0" only rows whose CategoryID
            // is 0, if any, would match.
            if (string.IsNullOrEmpty(contentIDs))
            {
                contentIDs = "0";
            }
            string sql = "SELECT [FILEID],[CategoryID],[FILENAME],[DOWNLOADS],[AUTHOR],[SN],[HASH],[EXTENSION],[FILETYPE],[FSPATH],[SIZE],[DESCRIPTION],[ModifyDatetime],[outerLink],[studyDuration],[LENGTH],[IsDownload],[showProgress],sortIndex ";
            sql += ",MirrorUrl1,MirrorUrl2 ";
            // SumDuring adds up the during column of this user's browse rows for each file. It is
            // NULL for a file the user has never opened, because SUM over no rows yields NULL.
            sql += " ,(select SUM(during) from CoursewareBrowseRecord cbr where cbr.FileID =rr.FILEID and cbr.UserID =@userid) as SumDuring";
            // Browses is read with a scalar subquery. The query expects at most one
            // CoursewareBrowseRecord row per user and file, because SQL Server raises an error
            // when such a subquery returns more than one value.
            sql += " ,(select Browses from CoursewareBrowseRecord cbr where cbr.FileID =rr.FILEID and cbr.UserID =@userid) as Browses";
            // The id list passes through DALUtil.CheckIntArray before it is concatenated into the
            // IN clause. Rows come back by sortIndex descending, the order that AddResourcesRecord
            // and ModifyFileSort maintain.
            sql += "  FROM [ResourcesRecord] rr where rr.DeleteFlag=0 and CategoryID in (" + DALUtil.CheckIntArray(contentIDs) + ") order by sortIndex desc";

            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // A single @userid parameter serves both per-user subqueries.
            helper.Fill(dt, sql,helper.MakeInParam("userid",studentUserID));
          
            return dt;
        }
        /// <summary>
        /// 获取该目录下的文件列表
        /// </summary>
        /// <param name="categoryid">栏目ID</param>
        /// <returns></returns>
        [Obsolete]
        public static List<ResourcesRecord> GetFileList(int categoryid)
        {
            // Returns every live file in the category, roots and children alike, with no ORDER BY.
            string sql = "select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink,[Length] from resourcesrecord where deleteflag=0 and categoryid=@categoryid ";
            IDBHelper helper = DBUtil.GetInstance();
            List<ResourcesRecord> list = new List<ResourcesRecord>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeParameters("categoryid", categoryid));
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesRecord record = new ResourcesRecord();
                record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                record.Fileid = Convert.ToInt32(dr["fileid"]);
                record.Parentid = Convert.ToInt32(DBUtil.DB2Value(dr["parentid"], 0));
                record.Filename = Convert.ToString(dr["filename"]);
                record.Downloads = Convert.ToInt32(dr["downloads"]);
                record.Author = Convert.ToString(dr["author"]);
                record.Sn = Convert.ToString(dr["sn"]);
                record.Hash = Convert.ToString(dr["hash"]);
                record.Extension = Convert.ToString(dr["extension"]);
                record.Filetype = Convert.ToInt32(dr["filetype"]);
                record.Fspath = Convert.ToString(dr["fspath"]);
                record.Data = Convert.ToString(dr["data"]);
                record.Size = Convert.ToInt32(dr["size"]);
                record.Description = Convert.ToString(dr["description"]);
                record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                list.Add(record);
            }
            return list;
        }

        public static DataTable GetALLFileTable()
        {
            // This query has no DeleteFlag filter and no WHERE clause, so soft-deleted rows are
            // included and the whole table is read.
            string sql = "select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink,[Length] from resourcesrecord";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// 根据文件ID获取文件
        /// </summary>
        /// <param name="fileIDs">fileIDs</param>
        /// <returns></returns>
        [Obsolete]
        public static List<ResourcesRecord> GetFileListByFileIDs(string fileIDs)
        {
            // The ids are spliced into the IN list after CheckIntArray. There is no DeleteFlag
            // filter, so ids of soft-deleted files are still returned.
            string sql = "select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink,[Length] from resourcesrecord where fileid in(" + DALUtil.CheckIntArray(fileIDs) + ") ";
            IDBHelper helper = DBUtil.GetInstance();
            List<ResourcesRecord> list = new List<ResourcesRecord>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesRecord record = new ResourcesRecord();
                record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                record.Fileid = Convert.ToInt32(dr["fileid"]);
                record.Parentid = Convert.ToInt32(DBUtil.DB2Value(dr["parentid"], 0));
                record.Filename = Convert.ToString(dr["filename"]);
                record.Downloads = Convert.ToInt32(dr["downloads"]);
                record.Author = Convert.ToString(dr["author"]);
                record.Sn = Convert.ToString(dr["sn"]);
                record.Hash = Convert.ToString(dr["hash"]);
                record.Extension = Convert.ToString(dr["extension"]);
                record.Filetype = Convert.ToInt32(dr["filetype"]);
                record.Fspath = Convert.ToString(dr["fspath"]);
                record.Data = Convert.ToString(dr["data"]);
                record.Size = Convert.ToInt32(dr["size"]);
                record.Description = Convert.ToString(dr["description"]);
                record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                list.Add(record);
            }
            return list;
        }
        /// <summary>
        /// 获取栏目下最大排序号
        /// </summary>
        /// <param name="contentID">栏目ID</param>
        /// <returns></returns>
        public static int GetMaxSortByContentID(int contentID)
        {
            // MAX runs over every row in the category, deleted ones included. A category with no
            // rows makes MAX return NULL, which is passed through DB2Value with fallback 0 before
            // the conversion.
            string sql = "select MAX(sortIndex) as MaxSort from ResourcesRecord where  categoryid=@categoryid ";

            IDBHelper helper = DBUtil.GetInstance();
            return Convert.ToInt32(DBUtil.DB2Value(helper.ExecuteScalar(sql, helper.MakeInParam("categoryid", contentID)), 0));
        }
        /// <summary>
        /// 更改课程目录文件排序
        /// </summary>
        /// <param name="fileid">文件id</param>
        /// <param name="sortIndex">课程目录文件排序</param>
        /// <returns></returns>
        public static int UpdateSortIndex(int fileid, int sortIndex)
        {
            // Matches on fileid alone, so the file's category is not checked. ModifyFileSort is
            // the variant that also requires the category to match.
            string sql = "update resourcesrecord set sortIndex=@sort  where  fileid=@fileid ";

            IDBHelper helper = DBUtil.GetInstance();
            // The UPDATE is sent through ExecuteScalar, and the scalar that comes back is
            // converted and returned to the caller.
            return Convert.ToInt32(helper.ExecuteScalar(sql
                , helper.MakeInParam("sort", sortIndex)
                , helper.MakeInParam("fileid", fileid)
                ));
        }
        /// <summary>
        /// 更改课件页数
        /// </summary>
        /// <param name="_fileID"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public static bool ModifyResourceLength(int _fileID,int pageCount)
        {
            // Stores pageCount in the [Length] column, the same column the readers map into
            // record.Length.
            string sql = "update resourcesrecord set [Length]=@Length  where  fileid=@fileid";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] plist = new DbParameter[]{
                helper.MakeInParam("fileid",_fileID),
                helper.MakeInParam("Length",pageCount),
            };
            // Returns true when at least one row was changed. A fileid with no row gives false.
            if (helper.ExecuteNonQuery(sql, plist) > 0)
                return true;
            else
                return false;
        }



        /// <summary>
        /// 修改课程目录文件排序
        /// </summary>
        /// <param name="contentID">栏目ID</param>
        /// <param name="fileID">文件ID</param>
        /// <param name="sort">课程目录文件排序</param>
        /// <returns></returns>
        public static bool ModifyFileSort(int contentID,int fileID,int sort)
        {
            // The WHERE clause requires both the category and the file id. A file id that sits in
            // a different category therefore changes nothing, and the method returns false.
            string sql = "update resourcesrecord set sortIndex=@sort  where  categoryid=@categoryid and fileid=@fileid";

            IDBHelper helper =DBUtil.GetInstance();
            DbParameter[] plist = new DbParameter[]{
                helper.MakeInParam("categoryid",contentID),
                helper.MakeInParam("fileid",fileID),
                helper.MakeInParam("sort",sort)
            };
            if (helper.ExecuteNonQuery(sql, plist) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 统计某课程下的资源数量
        /// </summary>
        /// <param name="courseID">课程栏目ID</param>
        /// <returns></returns>
        public static int StatCourseResourceCount(int courseID)
        {
            // Joins files to the Content rows of the course and counts each live fileID once,
            // because of DISTINCT. A course with no live files gives 0.
            string sql = "select count(distinct fileID) from ResourcesRecord rr  inner join Content ct on rr.categoryid=ct.contentid where rr.DeleteFlag=0 and ct.courseID=@courseID";

            IDBHelper helper = DBUtil.GetInstance();
            return Convert.ToInt32(helper.ExecuteScalar(sql
                , helper.MakeInParam("courseID",courseID)
                ));
        }
        /// <summary>
        /// 移动文件根据目录ID
        /// </summary>
        /// <param name="fileid">文件ID</param>
        /// <param name="old_contentID">原栏目ID</param>
        /// <param name="new_contentID">新栏目ID</param>
        /// <returns></returns>
        public static bool MoveResource(int fileid,int old_contentID,int new_contentID)
        {
            // Moves a file by setting its CategoryID to new_contentID. The row is located by
            // fileid.
            string sql = "update resourcesrecord set  CategoryID = @CategoryID where fileid=@fileid";
             
           IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] plist = new DbParameter[]{
                helper.MakeInParam("CategoryID",new_contentID),
                helper.MakeInParam("fileid",fileid),
            };
            // Returns true only when a row with that fileid exists and was updated.
            if (helper.ExecuteNonQuery(sql, plist) > 0)
                return true;

            return false;
        }
        /// <summary>
        /// 课件分类统计数量
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, int> GetResourceTypeCountList()
        {
            // Groups every row, soft-deleted ones included, by EXTENSION and counts each group.
            string sql = "select EXTENSION,count(*) from ResourcesRecord group by EXTENSION ";

            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            Dictionary<string, int> list = new Dictionary<string, int>();
            foreach (DataRow dr in dt.Rows)
            {
                // The count column has no alias, so both columns are read by position. A NULL
                // extension becomes the key "" through Convert.ToString, and Add throws if a key
                // comes up a second time.
                list.Add(Convert.ToString(dr[0]), Convert.ToInt32(dr[1]));
            }
            return list;
        }

        /// <summary>
        /// This parameterless overload returns one row per COURSEID, with that course's count of
        /// distinct live files in the resourceCount column. Courses without live files do not
        /// appear in the result.
        /// </summary>
        public static DataTable StatCourseResourceCount()
        {
            string sql = "select count(distinct fileID) as resourceCount,ct.COURSEID from ResourcesRecord rr inner join Content ct on rr.categoryid=ct.contentid where rr.DeleteFlag=0 group by ct.COURSEID";

            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// 根据栏目ID获取文件
        /// </summary>
        /// <param name="contentID"></param>
        /// <returns></returns>
        [Obsolete]
        public static List<ResourcesRecord> GetFileListByContentID(int contentID)
        {
            // Membership here comes from the ContentResourcesRecord link table, not from the
            // file's own categoryid. select * is used, so every column that the loop reads by name
            // must exist on ResourcesRecord.
            string sql = "select * from ResourcesRecord rr where rr.DeleteFlag=0 and rr.FILEID in(select FILEID from ContentResourcesRecord crr where ContentID=@ContentID  ) ";
            IDBHelper helper = DBUtil.GetInstance();
            List<ResourcesRecord> list = new List<ResourcesRecord>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeParameters("ContentID", contentID));
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesRecord record = new ResourcesRecord();
                record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                record.Fileid = Convert.ToInt32(dr["fileid"]);
                record.Parentid = Convert.ToInt32(DBUtil.DB2Value(dr["parentid"], 0));
                record.Filename = Convert.ToString(dr["filename"]);
                record.Downloads = Convert.ToInt32(dr["downloads"]);
                record.Author = Convert.ToString(dr["author"]);
                record.Sn = Convert.ToString(dr["sn"]);
                record.Hash = Convert.ToString(dr["hash"]);
                record.Extension = Convert.ToString(dr["extension"]);
                record.Filetype = Convert.ToInt32(dr["filetype"]);
                record.Fspath = Convert.ToString(dr["fspath"]);
                record.Data = Convert.ToString(dr["data"]);
                record.Size = Convert.ToInt32(dr["size"]);
                record.Description = Convert.ToString(dr["description"]);
                record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                list.Add(record);
            }
            return list;
        }




        /// <summary>
        /// 获取所有栏目与文件的关联记录
        /// </summary>
        /// <returns></returns>
        public static DataTable getAllContentResources()
        {
            // Returns the link table as it stands, with no filter and no ordering.
            string sql = "select * from ContentResourcesRecord";
                
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt,sql);     
            return dt;
        }

        public static int GetFileChildrenCount(int categoryid, int parentid)
        {
            // Only undeleted fileType 1 children are counted. parentid is inlined as an int.
            string sql = "select count(*) n from resourcesrecord where DeleteFlag=0 and categoryid=@categoryid and fileType=1 and parentid = " + parentid;                
            IDBHelper helper = DBUtil.GetInstance();
                  
            // Only @categoryid is bound as a parameter. The count comes back as a scalar and is
            // converted to int, giving 0 when no children match.
            return Convert.ToInt32(helper.ExecuteScalar(sql, helper.MakeParameters("categoryid", categoryid)));
        }


        
        /// <summary>
        /// 获取子文件列表
        /// </summary>
        /// <param name="parentID">父文件ID</param>
        /// <returns></returns>
        [Obsolete]
        public static List<ResourcesRecord> GetFileChildren(int parentID, int categoryid,int filetypeid)
        {
            // A negative filetypeid drops the file-type filter. For example, -1 returns children
            // of every type, while 1 appends " and fileType=1" to the WHERE clause.
            string fileTypeStr = string.Empty;
            if (filetypeid >= 0)
            {
                fileTypeStr = " and fileType="+filetypeid;
            }
            // The filter string is concatenated between the category and parent conditions. Only
            // an int can reach it, because filetypeid is typed int.
            string sql = "select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink,[Length] from resourcesrecord where DeleteFlag=0 and categoryid=@categoryid "+fileTypeStr+"  and parentid = @parentID order by fileid desc";
            IDBHelper helper = DBUtil.GetInstance();
            List<ResourcesRecord> list = new List<ResourcesRecord>();
            DataTable dt = new DataTable();
            // Parameters are passed as an array whose order differs from the order they appear in
            // the SQL text. Each one is created with its own name.
            DbParameter[] para = { helper.MakeInParam("parentID", parentID), helper.MakeInParam("categoryid", categoryid) };
            helper.Fill(dt, sql, para);
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesRecord record = new ResourcesRecord();
                record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                record.Fileid = Convert.ToInt32(dr["fileid"]);
                // Parentid is converted without DB2Value, because the WHERE clause parentid =
                // @parentID already excludes rows with a NULL parentid.
                record.Parentid = Convert.ToInt32(dr["parentid"]);
                record.Filename = Convert.ToString(dr["filename"]);
                record.Downloads = Convert.ToInt32(dr["downloads"]);
                record.Author = Convert.ToString(dr["author"]);
                record.Sn = Convert.ToString(dr["sn"]);
                record.Hash = Convert.ToString(dr["hash"]);
                record.Extension = Convert.ToString(dr["extension"]);
                record.Filetype = Convert.ToInt32(dr["filetype"]);
                record.Fspath = Convert.ToString(dr["fspath"]);
                record.Data = Convert.ToString(dr["data"]);
                record.Size = Convert.ToInt32(dr["size"]);
                record.Description = Convert.ToString(dr["description"]);
                record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                list.Add(record);
            }
            return list;
        }
        /// <summary>
        /// 获取父文件记录
        /// </summary>
        /// <param name="childID">子文件ID</param>
        /// <returns></returns>
        [Obsolete]
        public static ResourcesRecord GetFileParentRecord(int childID, int categoryid)
        {
            // The subquery reads the child's parentid regardless of the child's own category or
            // deletion state. The outer query then accepts the parent only if it is a live
            // fileType 0 row in the given category.
            string sql = "select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink,[Length] from resourcesrecord where DeleteFlag=0 and categoryid=@categoryid and fileType=0 and fileid=(select parentid from resourcesrecord where fileid=@fileid) order by fileid desc";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] para = { helper.MakeInParam("fileid", childID), helper.MakeInParam("categoryid", categoryid) };
            using (IDataReader dr = helper.ExecuteReader(sql, para))
            {
                // Only the first row is read. When there is no parent, or it fails the filters,
                // the method returns null.
                if (dr.Read())
                {
                    ResourcesRecord record = new ResourcesRecord();
                    record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                    record.Fileid = Convert.ToInt32(dr["fileid"]);
                    record.Parentid = Convert.ToInt32(DBUtil.DB2Value(dr["parentid"], 0));
                    record.Filename = Convert.ToString(dr["filename"]);
                    record.Downloads = Convert.ToInt32(dr["downloads"]);
                    record.Author = Convert.ToString(dr["author"]);
                    record.Sn = Convert.ToString(dr["sn"]);
                    record.Hash = Convert.ToString(dr["hash"]);
                    record.Extension = Convert.ToString(dr["extension"]);
                    record.Filetype = Convert.ToInt32(dr["filetype"]);

                    record.Fspath = Convert.ToString(dr["fspath"]);
                    record.Data = Convert.ToString(dr["data"]);
                    record.Size = Convert.ToInt32(dr["size"]);
                    record.Description = Convert.ToString(dr["description"]);
                    record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                    record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                    record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                    dr.Close();
                    dr.Dispose();
                    return record;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
            }
        }

        /// <summary>
        /// 获取某课件记录
        /// </summary>
        /// <param name="fileID">课件ID</param>
        /// <returns></returns>
        public static ResourcesRecord GetResourcesRecord(int fileID)
        {
            // Looks up a single file by its id alone, with no category or DeleteFlag condition,
            // and also reads StudyDuration. It returns null when no row has that id.
            string sql = "select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink,[Length],StudyDuration from resourcesrecord where fileid=@fileid";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] para = { helper.MakeInParam("fileid", fileID)};
            using (IDataReader dr = helper.ExecuteReader(sql, para))
            {
                // A file id matches at most one row, so reading only the first row loses nothing.
                if (dr.Read())
                {
                    ResourcesRecord record = new ResourcesRecord();
                    record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                    record.Fileid = Convert.ToInt32(dr["fileid"]);
                    record.Parentid = Convert.ToInt32(DBUtil.DB2Value(dr["parentid"], 0));
                    record.Filename = Convert.ToString(dr["filename"]);
                    record.Downloads = Convert.ToInt32(dr["downloads"]);
                    record.Author = Convert.ToString(dr["author"]);
                    record.Sn = Convert.ToString(dr["sn"]);
                    record.Hash = Convert.ToString(dr["hash"]);
                    record.Extension = Convert.ToString(dr["extension"]);
                    record.Filetype = Convert.ToInt32(dr["filetype"]);
                    record.Fspath = Convert.ToString(dr["fspath"]);
                    record.Data = Convert.ToString(dr["data"]);
                    record.Size = Convert.ToInt32(dr["size"]);
                    record.Description = Convert.ToString(dr["description"]);
                    record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                    record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                    record.StudyDuration = Convert.ToInt32(DBUtil.DB2Value(dr["StudyDuration"], 0));
                    record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                    dr.Close();
                    dr.Dispose();
                    return record;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
            }
        }
        /// <summary>
        /// 获取父文件列表，分页
        /// </summary>
        /// <param name="categoryid">文件目录ID</param>
        /// <param name="start">开始文件记录</param>
        /// <param name="limit">每页文件数</param>
        /// <param name="count">总文件数</param>
        /// <returns></returns>
        [Obsolete]
        public static List<ResourcesRecord> GetResourcesRecordList(int categoryid, int parentid, int start, int limit, out int count)
        {
            // TOP limit gives the page size. limit and start are ints, so only numbers are
            // concatenated into the text. For example, start 20 and limit 10 returns the 21st to
            // 30th files by fileid descending.
            string sql = " select top " + limit + " fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink ,[Length] ";
            sql += " ,sps.Points";
            sql += " from resourcesrecord rr ";
            // The left join keeps files that have no StudyPointSettings row. Their Points column
            // is NULL and is later mapped to "0".
            sql += " left join StudyPointSettings sps on rr.FILEID=sps.ID ";
            sql += "where rr.DeleteFlag=0 and categoryid=@categoryid and parentid=@parentid ";
            if (start > 0)
            {
                // The skip subquery repeats the outer filters and the same fileid descending
                // order, so it excludes exactly the files on earlier pages. When start is 0 the
                // subquery is left out.
                sql += " and fileid not in(select top " + start + " fileid from resourcesrecord where DeleteFlag=0 and categoryid=@categoryid and parentid=@parentid order by fileid desc )";
            }
            sql += " order by fileid desc";
            // The count uses the same filters without TOP or the skip, so it is the total across
            // all pages.
            string sqlCount = " select count(*) from resourcesrecord rr where rr.DeleteFlag=0 and categoryid=@categoryid and parentid=@parentid";
            IDBHelper helper = DBUtil.GetInstance();
            List<ResourcesRecord> list = new List<ResourcesRecord>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("categoryid", categoryid), helper.MakeInParam("parentid", parentid));
            count = Convert.ToInt32(helper.ExecuteScalar(sqlCount, helper.MakeInParam("categoryid", categoryid), helper.MakeInParam("parentid", parentid)));
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesRecord record = new ResourcesRecord();
                record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                record.Fileid = Convert.ToInt32(dr["fileid"]);
                // Converted directly, because parentid=@parentid leaves out rows whose parentid is
                // NULL.
                record.Parentid = Convert.ToInt32(dr["parentid"]);
                record.Filename = Convert.ToString(dr["filename"]);
                record.Downloads = Convert.ToInt32(dr["downloads"]);
                record.Author = Convert.ToString(dr["author"]);
                record.Sn = Convert.ToString(dr["sn"]);
                record.Hash = Convert.ToString(dr["hash"]);
                record.Extension = Convert.ToString(dr["extension"]);
                record.Filetype = Convert.ToInt32(dr["filetype"]);
                record.Fspath = Convert.ToString(dr["fspath"]);
                record.Data = Convert.ToString(dr["data"]);
                record.Size = Convert.ToInt32(dr["size"]);
                record.Description = Convert.ToString(dr["description"]);
                record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                // Points is stored as text. A file without a settings row gets "0" from the
                // DB2Value fallback.
                record.Points = DBUtil.DB2Value(dr["Points"], 0).ToString();
                record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                list.Add(record);
            }
            return list;
        }
        /// <summary>
        /// 获取资源列表，分页
        /// </summary>
        /// <param name="contentids">文件目录ID</param>
        /// <param name="start">开始文件记录</param>
        /// <param name="limit">每页文件数</param>
        /// <param name="count">总文件数</param>
        /// <returns></returns>
        public static List<ResourcesRecord> GetResourcesRecordList(string contentids,  int start, int limit, out int count)
        {
            // The checked id list is reused in three places: the outer filter, the skip subquery
            // and the count. All three therefore cover the same categories.
            contentids = DALUtil.CheckIntArray(contentids);

            // Pages by sortIndex descending rather than by fileid. The TOP and NOT IN skip lines
            // up with the outer query only while sortIndex values are distinct.
            string sql = " select top " + limit + " fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink ,studyDuration,[Length],isDownload,sortIndex ";
            sql += ",sps.Points";
            sql += " from resourcesrecord rr ";
            sql += " left join StudyPointSettings sps on rr.FILEID=sps.ID ";
            sql += "where DeleteFlag=0 and categoryid in (" + contentids + ") ";
            if (start > 0)
            {
                // For example, start 10 leaves out the ten files with the highest sortIndex, and
                // TOP limit then takes the next ones.
                sql += " and fileid not in(select top " + start + " fileid from resourcesrecord where deleteFlag=0 and categoryid in(" + contentids + ")  order by sortIndex desc )";
            }
            sql += " order by sortIndex desc";
            string sqlCount = " select count(*) from resourcesrecord where deleteFlag=0 and categoryid in(" + contentids + ") ";
            IDBHelper helper = DBUtil.GetInstance();
            List<ResourcesRecord> list = new List<ResourcesRecord>();
            DataTable dt = new DataTable();
            // No parameters are bound here, because every value is already in the SQL text. This
            // call and the count query below each run separately.
            helper.Fill(dt, sql);
            count = Convert.ToInt32(helper.ExecuteScalar(sqlCount));
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesRecord record = new ResourcesRecord();
                record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                record.Fileid = Convert.ToInt32(dr["fileid"]);
                record.Parentid = Convert.ToInt32(DBUtil.DB2Value(dr["parentid"], 0));
                record.Filename = Convert.ToString(dr["filename"]);
                record.Downloads = Convert.ToInt32(dr["downloads"]);
                record.Author = Convert.ToString(dr["author"]);
                record.Sn = Convert.ToString(dr["sn"]);
                record.Hash = Convert.ToString(dr["hash"]);
                record.Extension = Convert.ToString(dr["extension"]);
                record.Filetype = Convert.ToInt32(dr["filetype"]);
                record.Fspath = Convert.ToString(dr["fspath"]);
                record.Data = Convert.ToString(dr["data"]);
                record.Size = Convert.ToInt32(dr["size"]);
                record.Description = Convert.ToString(dr["description"]);
                record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                record.Points = DBUtil.DB2Value(dr["Points"], 0).ToString();
                record.StudyDuration = Convert.ToInt32(DBUtil.DB2Value(dr["studyDuration"], 0));
                record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                // A NULL isDownload reads as true, through the DB2Value fallback.
                record.IsDownload = Convert.ToBoolean(DBUtil.DB2Value(dr["isDownload"], true));
                // SortIndex is copied out so that callers can show or swap positions. It reads 0
                // when the column is NULL.
                record.SortIndex = Convert.ToInt32(DBUtil.DB2Value(dr["sortIndex"], 0));
                list.Add(record);
            }
            return list;
        }
        /// <summary>
        /// 获取资源列表
        /// </summary>
        /// <param name="contentids">文件目录ID</param>
        /// <param name="userid">学生用户ID</param>
        /// <returns></returns>
        public static DataTable GetResourcesRecordTable(string contentids, int userid)
        {
            // Unpaged and student-facing: for each file, the result adds mirror URLs, Points and
            // the given user's SumDuring and Browses alongside the file columns.
            contentids = DALUtil.CheckIntArray(contentids);

            string sql = " select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime ";
            sql += " ,outerLink ,studyDuration,[Length],isDownload,sortIndex,sps.Points ";
            sql += ",MirrorUrl1,MirrorUrl2 ";
            sql += " ,(select SUM(during) from CoursewareBrowseRecord cbr where cbr.FileID =rr.FILEID and cbr.UserID =@userid) as SumDuring";
            sql += " ,(select Browses from CoursewareBrowseRecord cbr where cbr.FileID =rr.FILEID and cbr.UserID =@userid) as Browses";
            sql += " from resourcesrecord rr ";
            sql += " left join StudyPointSettings sps on rr.FILEID=sps.ID ";
            sql += "where DeleteFlag=0 and categoryid in (" + contentids + ") ";
            // Uses the same sortIndex descending order as the paged overload, so rows line up with
            // its pages.
            sql += " order by sortIndex desc";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql,helper.MakeInParam("userid",userid));

            return dt;
        }
        /// <summary>
        /// 获取资源列表，分页
        /// </summary>
        /// <param name="courseID">课程id</param>
        /// <param name="start">开始文件记录</param>
        /// <param name="limit">每页文件数</param>
        /// <param name="count">总文件数</param>
        /// <returns></returns>
        public static List<ResourcesRecord> GetResourcesRecordList(int courseID, int start, int limit, out int count)
        {
            // Adds showProgress to the column set and selects categories through the course's
            // content ids instead of an explicit list.
            string sql = " select top " + limit + " fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink ,studyDuration,[Length],isDownload,showProgress,sortIndex   ";
            sql += ",sps.Points";
            sql += " from resourcesrecord rr ";
            sql += " left join StudyPointSettings sps on rr.FILEID=sps.ID ";
            // One WHERE fragment is shared by the page query, the skip subquery and the count, so
            // all three stay consistent. "where 1=1" lets each of them start the fragment with
            // "and".
            string where = " and DeleteFlag=0 and categoryid in (select contentid from content where courseID = @courseID) ";
            sql += " where 1=1 " + where ;
            string orderby = " order by sortIndex desc";
            if (start > 0)
            {
                // The subquery defines its own rr alias and repeats the sortIndex order, so TOP
                // start picks the rows of the earlier pages. The @courseID parameter is shared
                // with the outer query.
                sql += " and fileid not in(select top " + start + " fileid from resourcesrecord rr where 1=1 " + where + orderby + ")";
            }
            sql += orderby;
            string sqlCount = " select count(*) from resourcesrecord where 1=1 " + where;
            IDBHelper helper = DBUtil.GetInstance();
            List<ResourcesRecord> list = new List<ResourcesRecord>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("courseID", courseID));
            // Runs as a separate query with a fresh courseID parameter and returns the count of
            // all live files in the course.
            count = Convert.ToInt32(helper.ExecuteScalar(sqlCount, helper.MakeInParam("courseID", courseID)));
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesRecord record = new ResourcesRecord();
                record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                record.Fileid = Convert.ToInt32(dr["fileid"]);
                record.Parentid = Convert.ToInt32(DBUtil.DB2Value(dr["parentid"], 0));
                record.Filename = Convert.ToString(dr["filename"]);
                record.Downloads = Convert.ToInt32(dr["downloads"]);
                record.Author = Convert.ToString(dr["author"]);
                record.Sn = Convert.ToString(dr["sn"]);
                record.Hash = Convert.ToString(dr["hash"]);
                record.Extension = Convert.ToString(dr["extension"]);
                record.Filetype = Convert.ToInt32(dr["filetype"]);
                record.Fspath = Convert.ToString(dr["fspath"]);
                record.Data = Convert.ToString(dr["data"]);
                record.Size = Convert.ToInt32(dr["size"]);
                record.Description = Convert.ToString(dr["description"]);
                record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                record.StudyDuration = Convert.ToInt32(DBUtil.DB2Value(dr["studyDuration"], 0));
                record.Points = DBUtil.DB2Value(dr["Points"], 0).ToString();
                record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                record.IsDownload = Convert.ToBoolean(DBUtil.DB2Value(dr["isDownload"], true));
                // A NULL showProgress reads as true, through the DB2Value fallback.
                record.IsShowProgress = Convert.ToBoolean(DBUtil.DB2Value(dr["showProgress"], true));
                list.Add(record);
            }
            return list;
        }
       /// <summary>
        /// 获取资源列表，针对学生
       /// </summary>
       /// <param name="contentids"></param>
       /// <param name="userID"></param>
       /// <returns></returns>
        public static List<ResourcesRecord> GetResourcesRecordList(int categoryid,string contentids, int userID)
        {
            // Returns the same list as the search overload called with an empty search name, so no
            // filename filter is applied.
            return GetResourcesRecordList(contentids, string.Empty);
        }
        /// <summary>
        /// 【针对课程资源库选择界面排序】获取某些栏目的所有课件列表
        /// </summary>
        /// <param name="contentids"></param>
        /// <param name="searchName"></param>
        /// <returns></returns>
        public static List<ResourcesRecord> GetResourcesRecordList(string contentids, string searchName)
        {
            // After the check, the id list is concatenated into both WHERE variants below.
            contentids = DALUtil.CheckIntArray(contentids);

            string sql = " select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink,studyDuration,[Length],isDownload,sortIndex  ";
            sql += " from resourcesrecord rr ";
            // A null or empty searchName leaves out the LIKE clause, so every live file in the
            // categories is returned.
            if (string.IsNullOrEmpty(searchName))
            {
                sql += "where rr.DeleteFlag=0 and categoryid in(" + contentids + ")  ";
            }
            else
            {
                sql += "where rr.DeleteFlag=0 and categoryid in(" + contentids + ") and filename like @filename ";
            }
            sql += " order by sortIndex desc";
            IDBHelper helper = DBUtil.GetInstance();
            List<ResourcesRecord> list = new List<ResourcesRecord>();
            DataTable dt = new DataTable();
            // @filename is bound even when the SQL does not use it. For searchName "intro" the
            // pattern is "%intro%", and any % or _ inside searchName acts as a LIKE wildcard.
            helper.Fill(dt, sql, helper.MakeInParam("filename", "%" + searchName + "%"));
            foreach (DataRow dr in dt.Rows)
            {
                ResourcesRecord record = new ResourcesRecord();
                record.Categoryid = Convert.ToInt32(dr["categoryid"]);
                record.Fileid = Convert.ToInt32(dr["fileid"]);
                record.Parentid = Convert.ToInt32(DBUtil.DB2Value(dr["parentid"], 0));
                record.Filename = Convert.ToString(dr["filename"]);
                record.Downloads = Convert.ToInt32(dr["downloads"]);
                record.Author = Convert.ToString(dr["author"]);
                record.Sn = Convert.ToString(dr["sn"]);
                record.Hash = Convert.ToString(dr["hash"]);
                record.Extension = Convert.ToString(dr["extension"]);
                record.Filetype = Convert.ToInt32(dr["filetype"]);
                record.Fspath = Convert.ToString(dr["fspath"]);
                record.Data = Convert.ToString(dr["data"]);
                record.Size = Convert.ToInt32(dr["size"]);
                record.Description = Convert.ToString(dr["description"]);
                record.Modifydatetime = Convert.ToDateTime(dr["modifydatetime"]);
                record.OuterLink = DBUtil.DB2Value(dr["outerLink"], "").ToString();
                record.StudyDuration = Convert.ToInt32(DBUtil.DB2Value(dr["studyDuration"], 0)); ;
                record.Length = Convert.ToInt32(DBUtil.DB2Value(dr["Length"], 0));
                record.IsDownload = Convert.ToBoolean(DBUtil.DB2Value(dr["isDownload"], true));
               
                list.Add(record);
            }
            return list;
        }

        /// <summary>
        /// 获取某父文件下的文件列表
        /// </summary>
        /// <param name="categoryid">文件目录ID</param>
        /// <param name="parentid">父文件ID</param>
        /// <returns></returns>
        public static DataTable GetResourcesRecordTable(int categoryid, int parentid)
        {
            // Returns only the id, category, parent and type columns of the live direct children
            // of one parent, with no ordering.
            string sql = " select fileid,categoryid,parentid,filetype ";
            sql += " from resourcesrecord rr ";
            sql += " where rr.DeleteFlag=0 and categoryid=@categoryid and parentid=@parentid ";

            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("categoryid", categoryid), helper.MakeInParam("parentid",parentid));
        
            return dt;
        }

        public static DataTable GetDataTableByFileIDs (string fileIDs)
        {
            // Returns the rows for the listed ids as a table, soft-deleted files included, since
            // there is no DeleteFlag filter.
            string sql = " select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink from resourcesrecord  where fileid in(" + DALUtil.CheckIntArray(fileIDs) + ")";
           
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
          
            return dt;
        }


        public static DataTable GetDataTableByContentid(int contentid)
        {
            // Returns every live file in one category as a table, with no ordering and without the
            // [Length] column.
            string sql = " select fileid,categoryid,parentid,filename,downloads,author,sn,hash,extension,filetype,fspath,data,size,description,modifydatetime,outerLink from resourcesrecord  where DeleteFlag=0 and categoryid=@categoryid";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql , helper.MakeInParam("categoryid",contentid));

            return dt;
        }


        /// <summary>
        /// 修改文件记录
        /// </summary>
        /// <returns></returns>
        public static bool RenameResourceRecord(int fileid, string newName)
        {
            // Changes only the filename. The result is true when a row with that fileid exists.
            string sql = "update resourcesrecord set filename=@fileName where fileid=@fileid";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] para = { helper.MakeInParam("fileid", fileid),helper.MakeInParam("fileName",newName) };
            return (helper.ExecuteNonQuery(sql, para)) > 0;
        }

        /// <summary>
        /// 修改文件记录
        /// </summary>
        /// <returns></returns>
        public static bool ModifyResourcesRecord(ResourcesRecord record)
        {
            // Without a file system path only the name is updated. When Fspath is set, the name,
            // the category and the path are written together, so the category cannot change on its
            // own through this method.
            if(string.IsNullOrEmpty(record.Fspath))
            {
                string sql = "update resourcesrecord set filename=@fileName where fileid=@fileid";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] para = { helper.MakeInParam("fileid", record.Fileid), helper.MakeInParam("fileName", record.Filename) };
                return (helper.ExecuteNonQuery(sql, para)) > 0;
            }
            else
            {
                string sql = "update resourcesrecord set filename=@fileName, CategoryID = @CategoryID, FSPATH=@FSPATH  where fileid=@fileid";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] para = { helper.MakeInParam("CategoryID",record.Categoryid),
                                       helper.MakeInParam("fileid", record.Fileid),
                                       helper.MakeInParam("fileName", record.Filename),   
                                       helper.MakeInParam("FSPATH",record.Fspath)};
                return (helper.ExecuteNonQuery(sql, para)) > 0;
            }
           
        }

        public static bool ModifyResourcesRecordStudyDuration(int fileID, int studyDuration)
        {
            // Overwrites the study duration of one file. Per-user browse totals in
            // CoursewareBrowseRecord are not touched.
            string sql = "update resourcesrecord set studyDuration=@studyDuration  where  fileid=@fileid";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] plist = new DbParameter[]{
                helper.MakeInParam("fileid",fileID),
                helper.MakeInParam("studyDuration",studyDuration),
            };
            if (helper.ExecuteNonQuery(sql, plist) > 0)
                return true;
            else
                return false;
        }

        public static bool ModifyResourcesRecordisDownloadStatus(int fileID, bool downStatus)
        {
            string sql = "update resourcesrecord set isDownload=@isDownload  where  fileid=@fileid";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] plist = new DbParameter[]{
                helper.MakeInParam("fileid",fileID),
                helper.MakeInParam("isDownload",Convert.ToInt32(downStatus)),
            };
            if (helper.ExecuteNonQuery(sql, plist) > 0)
                return true;
            else
                return false;
        }


        public static bool ModifyResourcesRecordisShowProgress(int fileID, int Status)
        {
            // Status is stored exactly as passed. The readers turn a NULL showProgress into true.
            string sql = "update resourcesrecord set showProgress=@showProgress  where  fileid=@fileid";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] plist = new DbParameter[]{
                helper.MakeInParam("fileid",fileID),
                helper.MakeInParam("showProgress",Status),
            };
            if (helper.ExecuteNonQuery(sql, plist) > 0)
                return true;
            else
                return false;
        }


        public static bool ModifyResourcesRecordMirrorUrl(int fileID, string mirrorUrl1)
        {
            // Only MirrorUrl1 is written here. MirrorUrl2 keeps its current value.
            string sql = "update resourcesrecord set MirrorUrl1=@MirrorUrl1  where  fileid=@fileid";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] plist = new DbParameter[]{
                helper.MakeInParam("fileid",fileID),
                helper.MakeInParam("MirrorUrl1",mirrorUrl1),
            };
            if (helper.ExecuteNonQuery(sql, plist) > 0)
                return true;
            else
                return false;
        }

      


        /// <summary>
        /// 添加或更新外部链接记录
        /// </summary>
        /// <param name="record"></param>
        /// <param name="outFileid"></param>
        /// <returns></returns>
        public static bool AddOrUpdateOuterLink(ResourcesRecord record, out int outFileid)
        {

            // The batch decides on the server: if no row has @fileid it inserts one, otherwise it
            // updates the existing row. The update branch changes only the file name and
            // outerLink.
            string sqlInsert = " if not exists(select fileid from resourcesrecord where fileid = @fileid) ";
            // The insert lists only the basic columns, outerLink and ModifyDatetime. sortIndex,
            // StudyDuration and IsDownload are not set here, and UpdateSortIndex is not called
            // afterwards.
            sqlInsert += "insert into ResourcesRecord(CategoryID,PARENTID,[FILENAME],[DOWNLOADS],AUTHOR,[HASH], EXTENSION,FILETYPE,FSPATH,[SIZE],[DESCRIPTION],outerLink,ModifyDatetime) ";
            sqlInsert += "values (@CategoryID,@PARENTID,@FILENAME,@DOWNLOADS,@AUTHOR,@HASH,@EXTENSION,@FILETYPE,@FSPATH,@SIZE,@DESCRIPTION,@outerLink,getdate())";
            sqlInsert += " else update resourcesrecord set fileName=@FILENAME, outerLink=@outerLink  where fileID = @fileID";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] plist = new DbParameter[]{
                helper.MakeInParam("fileID",record.Fileid),
                helper.MakeInParam("CategoryID",record.Categoryid),
                helper.MakeInParam("PARENTID",record.Parentid),
                helper.MakeInParam("FILENAME",record.Filename),
                helper.MakeInParam("AUTHOR",record.Author),
                helper.MakeInParam("HASH",record.Hash),
                helper.MakeInParam("EXTENSION",record.Extension),
                helper.MakeInParam("FILETYPE",record.Filetype),
                helper.MakeInParam("FSPATH",record.Fspath),
                helper.MakeInParam("SIZE",record.Size),
                helper.MakeInParam("DOWNLOADS",record.Downloads),
                helper.MakeInParam("DESCRIPTION",record.Description),
                helper.MakeInParam("outerLink",record.OuterLink)
            };
            // When the record carries an id, the batch runs without reading anything back, and the
            // caller's id is echoed to outFileid.
            if (record.Fileid > 0)
            {
                helper.ExecuteNonQuery(sqlInsert, plist);
                outFileid = record.Fileid;
            }
            else
            {
                // When the record has no positive id, SELECT @@IDENTITY is appended and the
                // returned scalar becomes outFileid. This branch does not write the id back into
                // record.Fileid.
                sqlInsert += " SELECT @@IDENTITY";
                outFileid = Convert.ToInt32(helper.ExecuteScalar(sqlInsert, plist));
            }

            // Returns true on every path that completes; only an exception reports failure.
            return true;
         
        }

        public static bool DelResourcesRecord(int fileID) {

            // Forwards to the two-argument overload with contentid 0. The row is then found by
            // fileid.
            return DelResourcesRecord(0, fileID);
        }
        /// <summary>
        /// 删除文件记录
        /// </summary>
        /// <param name="fileID">文件记录ID</param>
        /// <returns></returns>
        public static bool DelResourcesRecord(int contentid, int fileID)
        {
            //伪删除，不是真正的删除
            string sql = "update resourcesrecord set deleteflag=1 where fileid=@fileid";
            // Readers that filter DeleteFlag=0 hide the file afterwards. GetResourcesRecord still
            // returns it. This returns false only when no row has the id.
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] para = { helper.MakeInParam("fileid", fileID) };
            if (helper.ExecuteNonQuery(sql, para) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 删除一批文件和它的子文件
        /// </summary>
        /// <param name="fileIDs"></param>
        /// <returns></returns>
        public static bool DelResourcesRecord(string fileIDs)
        {
            // The checked list is concatenated into both IN lists.
            fileIDs = DALUtil.CheckIntArray(fileIDs);
            // Flags the listed files and their direct children, that is, rows whose parentid is in
            // the list. Children of those children keep their DeleteFlag. The method returns false
            // when nothing matched.
            string sql = " update resourcesrecord set deleteflag=1  where fileid in(" + fileIDs + ") or parentid in(" + fileIDs + ")";
            if (DBUtil.GetInstance().ExecuteNonQuery(sql) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 累计资源下载量
        /// </summary>
        /// <param name="fileIDs"></param>
        /// <returns></returns>
        public static bool ModifyResourcesDownLoads(string fileIDs)
        {
            // Each matching row is incremented once, even if its id appears several times. For
            // example, the list "3,3,5" adds 1 to files 3 and 5. The method returns false when no
            // listed id exists.
            string sql = "update resourcesrecord set downloads=downloads+1 where fileid in(" + DALUtil.CheckIntArray(fileIDs) + ")";
            if (DBUtil.GetInstance().ExecuteNonQuery(sql) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 更新课件浏览进度
        /// </summary>
        /// <param name="userid">学生登陆用户Id</param>
        /// <param name="fileid">课件Id</param>
        /// <param name="progress">课件进度</param>
        /// <returns></returns>
        public static bool updateResourcesUserProgress(int userid, int fileid, int progress)
        {
            // Upserts one progress row per user and file: it inserts when the pair is new and
            // otherwise overwrites Progress with the new value, whether it is lower or higher.
            string sql = " if not exists (select userid from [ResourcesUser] where userid=@userid and fileid=@fileid)  ";
            sql += " insert into [ResourcesUser](FileID,UserID,progress) values(@fileid,@userid,@progress) ";
            sql += " else update [ResourcesUser] set [Progress] = @progress where userid=@userid and fileid=@fileid ";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] plist = new DbParameter[]{
                helper.MakeInParam("userid",userid),
                helper.MakeInParam("fileid",fileid),
                helper.MakeInParam("progress",progress)
            };
            // Both branches affect one row when they succeed, so true means the row was written.
            if (helper.ExecuteNonQuery(sql, plist) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 课件浏览进度
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetResourcesUserTable(int userid)
        {
            // Returns every progress row stored for the user, one per file, with no ordering.
            string sql = " select FileID,userid,Progress from [ResourcesUser] where userid=@userid";

            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("userid", userid));

            return dt;
        }
    }
}
