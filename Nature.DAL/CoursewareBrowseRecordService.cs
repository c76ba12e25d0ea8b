/*
 * Records how users browse courseware and builds reports over those records. On the write side,
 * updateCoursewareBrowses and updateCoursewareBrowseDuring upsert one CoursewareBrowseRecord row
 * per user and file, raising its browse count or adding to its duration. StartResourceLearning
 * inserts a ResourcesLearningRecord session that UpdateResourceLearning later extends, so a start
 * call must come before any update for that user and resource. On the read side, a paged list with
 * total count, per-group averages, group detail, per-course usage statistics and a name search
 * each return a raw DataTable. Where user filters apply, USERService.GetSQLSearchUserWhere returns
 * both WHERE text and join text, and the two must be appended together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;
using Nature.Model;
namespace Nature.DAL
{
    public class CoursewareBrowseRecordService
    {
        /// <summary>
        /// 获取课件浏览记录，分页用
        /// </summary>
        /// <param name="para"></param>
        /// <param name="limit"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetCoursewareBrowseRecordList(Dictionary<string, string> para, int limit, int start, out int count)
        {
            // para may hold courseID, fromTime and toTime plus the user filter keys handled by
            // USERService; limit is the page size, start the number of rows skipped, and count
            // receives the unpaged total.
            IDBHelper DBHelper = DBUtil.GetInstance();
            List<DbParameter> Parameters = new List<DbParameter>();

            string where = String.Empty;

            string joinfortable = String.Empty;
            // The join text returned here goes right after "from USERINFO u" in every query built
            // below, so the joins it adds can refer to u and the user filter can refer to them.
            string userWhere = USERService.GetSQLSearchUserWhere(para, out joinfortable);
            where += " and rr.DeleteFlag=0";
            #region
            if (para.ContainsKey("courseID"))
            {
                // Convert.ToInt32 throws FormatException when courseID is not a number.
                int courseid = Convert.ToInt32(para["courseID"]);

                // A courseID of zero or less leaves the list unfiltered by course.
                if (courseid > 0)//指定课程下课程
                {
                    where += " and c.CourseID=@courseID";
                    Parameters.Add(DBHelper.MakeInParam("courseID", courseid));
                }
            }
            // toTime is looked at only when the fromTime key is present. fromTime is compared with
            // LastUpdate and toTime with created, so a record matches when it was last updated on
            // or after fromTime and first created before toTime.
            if (para.ContainsKey("fromTime"))//按时间段指定
            {
                if (!string.IsNullOrEmpty(para["fromTime"]))
                {
                    where += " and cbr.LastUpdate>=@fromTime";
                    Parameters.Add(DBHelper.MakeInParam("fromTime", Convert.ToDateTime(para["fromTime"])));
                }
                if (para.ContainsKey("toTime") && !string.IsNullOrEmpty(para["toTime"]))
                {
                    where += " and cbr.created<@toTime";
                    Parameters.Add(DBHelper.MakeInParam("toTime", Convert.ToDateTime(para["toTime"])));
                }
            }
            #endregion
            where += userWhere;
            String selectfordata = " SELECT ";
            {
                // A limit of zero or less drops TOP, returning every row left after the skip.
                String limitstr = limit > 0 ? " top " + limit : "";//对mssql的优化
                selectfordata += limitstr + " cbr.FileID, Browses ,rr.StudyDuration,During,LastUpdate,u.UserID,u.NAME as userName,u.UserCode,u.CHINESENAME,rr.FILENAME,rr.EXTENSION  ,c.Name as CourseName,cbr.created as studyFirstTime  from USERINFO u ";
            }
            selectfordata += joinfortable;
            String linkforall = @"  inner join CoursewareBrowseRecord cbr on cbr.UserID=u.USERID  ";
            linkforall += @" inner join ResourcesRecord rr on cbr.FileID=rr.FILEID "
                + " inner join Content ct on ct.CONTENTID=rr.CategoryID " 
                + " inner join Course c on ct.CourseID=c.CourseID ";                
            selectfordata += linkforall;


            selectfordata += " where 1=1 " + where;
            string sort = " order by u.userid,c.courseid desc,cbr.fileid desc";
          
            if (start > 0)//对mssql的优化
            {
                // Paging skips the first "start" rows of the same filtered, sorted query by
                // excluding their keys. Each row is keyed as "UserID_FILEID", falling back to
                // UserID when the concatenation is null. For example, start=20 and limit=10
                // returns rows 21 to 30. The key casts to varchar(11), so the inner query must keep
                // the same joins, filter and sort as the outer one for the skipped set to line up.
                selectfordata += " and isnull(cast(u.UserID as varchar(11))+'_'+cast(rr.FILEID  as varchar(11)) ,u.USERID) not in( ";//跳过多少
                selectfordata += " select top " + start + " isnull(cast(u.UserID as varchar(11))+'_'+cast(rr.FILEID as varchar(11)),u.USERID) from USERINFO u ";
                // The inner query reuses joinfortable and linkforall, so the user filter in
                // "where" can refer to the same tables as in the outer query.
                selectfordata += joinfortable;
                selectfordata += linkforall;
                selectfordata += " where 1=1 " + where;
                selectfordata += sort;
                selectfordata += " ) ";
            }
            selectfordata += sort;
            // The count reuses the same joins and filter but has no TOP and no skip, so it reports
            // every matching row, not just the current page.
            string forcount = @"SELECT count(*) from  USERINFO u " + joinfortable + linkforall + " where 1=1 " + where ;
            DataTable dt = new DataTable();
            DBHelper.Fill(dt, selectfordata, Parameters.ToArray());
            // The count runs as a second query after the page is filled, with the same bound
            // values.
            count = Convert.ToInt32(DBHelper.ExecuteScalar(forcount, Parameters.ToArray()));
            return dt;
        }
        /// <summary>
        /// 获取课件浏览记录按学科分组下载
        /// </summary>
        /// <returns></returns>
        public static DataTable GetCoursewareBrowseRecordsGroup()
        {
            // Produces one row per group with the average duration, average browse count, number
            // of browse rows and average score, then adds the group name from GroupInfo.
            string sql = "select study.*,g.Name from ( ";
            sql += "select AVG(cbr.During) avgDuring,AVG(Browses) avgBrowses,COUNT(cbr.UserID) usercount,GroupID,AVG(pr.score) score  from CoursewareBrowseRecord cbr  ";
            sql += "inner join ContentResourcesRecord crr on crr.FileID=cbr.FileID  ";
            // Each content item is scored by its newest practice only, the one with the highest
            // PracticeID.
            sql += "inner join Practice p on p.ContentID=crr.ContentID and p.PracticeID=(select MAX( PracticeID) from Practice where ContentID=crr.ContentID) ";
            // A practice's score is the sum of every PracticeResult score for that practice, so
            // the average is taken over these sums.
            sql += "inner join (select PracticeID,SUM(Score) score from PracticeResult  group by PracticeID) pr on pr.PracticeID=p.PracticeID  ";
            // This matches GroupUser rows of the browsing user, so a user in two groups adds each
            // browse row to both groups' figures.
            sql += "inner join GroupUser gu on gu.UserID in (select UserID from GroupUser where UserID=cbr.UserID)  ";
            sql += "group by GroupID  ";
            sql += ") as study   ";
            sql += " inner join GroupInfo g on g.GroupID=study.GroupID ";
            DataTable dt = new DataTable();
            DBUtil.GetInstance().Fill(dt, sql);
            return dt;
        }
        /// <summary>
        /// 获取按分组查询的课件浏览记录详细信息
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static DataTable GetCoursewareBrowseRecordsDetail(int groupID, Dictionary<string, string> searchParams)
        {
            string where = " where 1=1 ";
            // Lists browse rows for members of one group, with the same newest-practice score sum
            // used by GetCoursewareBrowseRecordsGroup.
            string sql = "select cbr.During, Browses ,cbr.UserID,pr.score,u.UserCode,u.NAME,u.CHINESENAME  from CoursewareBrowseRecord cbr ";
            sql += "inner join ContentResourcesRecord crr on crr.FileID=cbr.FileID  ";
            sql += "inner join Practice p on p.ContentID=crr.ContentID and p.PracticeID=(select MAX( PracticeID) from Practice where ContentID=crr.ContentID)  ";
            sql += "inner join (select PracticeID,SUM(Score) score from PracticeResult  group by PracticeID) pr on pr.PracticeID=p.PracticeID ";
            sql += "inner join GroupUser gu on cbr.UserID=gu.UserID and gu.GroupID=@GroupID  ";
            sql += "inner join USERINFO u on u.USERID=cbr.UserID  ";

            IDBHelper DBHelper = DBUtil.GetInstance();
            List<DbParameter> Parameters = new List<DbParameter>();
            Parameters.Add(DBHelper.MakeInParam("GroupID", groupID));

            // Only userName, trueName and score filter the result; other keys and empty values are
            // ignored.
            foreach (KeyValuePair<string, string> item in searchParams)
            {
                if (item.Key == "userName" && !string.IsNullOrEmpty(item.Value))
                {
                    where += " and u.NAME like @Name ";
                    // Names match anywhere in the text because the value is wrapped in %
                    // wildcards.
                    Parameters.Add(DBHelper.MakeInParam("Name", "%" + item.Value + "%"));
                }
                else if (item.Key == "trueName" && !string.IsNullOrEmpty(item.Value))
                {
                    where += " and u.CHINESENAME like @trueName ";
                    Parameters.Add(DBHelper.MakeInParam("trueName", "%" + item.Value + "%"));
                }
                else if (item.Key == "score" && !string.IsNullOrEmpty(item.Value))
                {
                    where += "  and pr.score = @score ";
                    // The score filter is an exact match against the summed practice score, with
                    // the value bound as text.
                    Parameters.Add(DBHelper.MakeInParam("score", item.Value));
                }
            }

            sql += where;
            DataTable dt = new DataTable();
            DBHelper.Fill(dt, sql, Parameters.ToArray());
            return dt;
        }
        /// <summary>
        /// 统计课程浏览次数
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public static DataTable StatCoursewareBrowseRecord(Dictionary<string, string> para)
        {
            DataTable dt = new DataTable();
            IDBHelper DBHelper = DBUtil.GetInstance();

            string sql = string.Empty;
            string where = string.Empty;

            string SQLjoinTable = "";//关联——课件浏览
            string userWhere = USERService.GetSQLSearchUserWhere(para, out SQLjoinTable);
            // Gives one row per course and user: resourcecount is the number of browse records,
            // during the sum of their durations.
            sql = "select ct.courseid,cbr.UserID,count(1) as resourcecount,SUM(During) as during from resourcesRecord rr "
                + " inner join CoursewareBrowseRecord cbr on rr.FILEID = cbr.FileID "
                + " inner join content ct on ct.contentid = rr.CategoryID " 
                + " inner join userinfo u on u.userid=cbr.userid ";
            #region
            // Recognised keys are userID, userids (any letter case), subjectID and courseID; their
            // values are put into the SQL text, not bound. Single IDs go through Convert.ToInt32,
            // which throws FormatException on non-numeric input, and the userids list goes through
            // DALUtil.CheckIntArray.
            foreach (KeyValuePair<String, String> item in para)
            {
                if (item.Key == "userID")
                {
                    where = where + "and u.userID=" + Convert.ToInt32(item.Value);
                }
                else if ("userids".Equals(item.Key.ToLower()))
                {
                    where = where + " and u.userid in(" + DALUtil.CheckIntArray(item.Value) + ")";
                }
                else if (item.Key.Equals("subjectID"))
                {
                    where = where + " and ct.courseID in (select courseID from course where keysubjectid="+ Convert.ToInt32(item.Value) + ")";
                }
                else if (item.Key.Equals("courseID"))
                {
                    where = where + "and ct.courseID=" + Convert.ToInt32(item.Value) ;
                }
            }
            #endregion
            // The user join text is placed after the fixed joins and before WHERE, and the user
            // filter is appended after this method's own conditions.
            sql = sql + SQLjoinTable+" where 1 = 1 and rr.DeleteFlag=0 " + where + userWhere;
            sql +=" group by  ct.courseid,cbr.userid"
            ;
            // No parameters are passed because every value is already in the SQL text.
            DBHelper.Fill(dt, sql);
            return dt;
        }
        /// <summary>
        /// 显示查询显示
        /// </summary>
        /// <param name="searchname"></param>
        /// <returns></returns>
        public static DataTable GetCoursewareBrowseRecordList(string searchname)
        {
            IDBHelper DBHelper = DBUtil.GetInstance();
            List<DbParameter> Parameters = new List<DbParameter>();
            string where = string.Empty;
            // One search term is matched anywhere in either the login name or the Chinese name; an
            // empty term returns every browse record.
            if (!string.IsNullOrEmpty(searchname))
            {
                where = "  and (u.NAME like @NAME or u.CHINESENAME like @CHINESENAME) ";
                Parameters.Add(DBHelper.MakeInParam("NAME", "%" + searchname + "%"));
                Parameters.Add(DBHelper.MakeInParam("CHINESENAME", "%" + searchname + "%"));
            }

            string sql = " SELECT cbr.UserID,cbr.FileID, Browses ,During,LastUpdate,u.NAME as userName,u.UserCode,u.CHINESENAME,rr.FILENAME,rr.EXTENSION from CoursewareBrowseRecord cbr ";
            string link = " inner join USERINFO u on cbr.UserID=u.USERID ";
            link += " inner join ResourcesRecord rr on cbr.FileID=rr.FILEID ";
            sql += link;
            sql += " where 1=1 " + where;
            // The sort key is text, so rows are ordered lexically by "UserID_FILEID": descending,
            // "9_3" comes before "10_3".
            string sort = " order by cast(cbr.UserID as varchar(4))+'_'+cast(rr.FILEID  as varchar(4)) desc ";
            sql += sort;
            
            DataTable dt = new DataTable();
            DBHelper.Fill(dt, sql, Parameters.ToArray());
            return dt;
        }
        /// <summary>
        /// 开始资源学习
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="resourceID"></param>
        /// <returns></returns>
        public static bool StartResourceLearning(int userid, int resourceID)
        {
            // A session starts with During 0 and StartTime and EndTime both at the server's
            // current time; the 'Resource' type is what UpdateResourceLearning matches on.
            string sql = " insert into ResourcesLearningRecord(ResourceID,ResourceType,UserID,StartTime,During,EndTime) values(@resourceID,'Resource',@userid,getdate(),0,getdate())";
            IDBHelper DBHelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                DBHelper.MakeInParam("userid",userid),
                DBHelper.MakeInParam("resourceID",resourceID)
            };
            if (DBHelper.ExecuteNonQuery(sql, parms) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 更新资源记录
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="resourceID"></param>
        /// <param name="during"></param>
        /// <returns></returns>
        public static bool UpdateResourceLearning(int userid, int resourceID, int during)
        {
            // Only the newest session (highest RecordID) for this user and resource is extended:
            // during is added to its total and EndTime is moved to now. Example: start, then
            // updates of 30 and 15, leaves During at 45. Without an earlier start the subquery
            // finds nothing, no row changes and the method returns false.
            string sql = " update ResourcesLearningRecord set during+=@during,EndTime=getdate()\n where RecordID=(select max(RecordID) from ResourcesLearningRecord where ResourceID=@resourceID and ResourceType='Resource' and UserID=@userid)";
            IDBHelper DBHelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                DBHelper.MakeInParam("userid",userid),
                DBHelper.MakeInParam("resourceID",resourceID),
                DBHelper.MakeInParam("during",during)
            };
            if (DBHelper.ExecuteNonQuery(sql, parms) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 更新课件的浏览次数
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="fileid"></param>
        /// <returns></returns>
        public static bool updateCoursewareBrowses(int userid, int fileid)
        {
            // The first browse of a file by a user creates the row with Browses 1; later browses
            // add 1 and stamp lastupdate with the server time.
            string sql = " if not exists (select userid from CoursewareBrowseRecord where userid=@userid and fileid=@fileid)  ";
            sql += " insert into CoursewareBrowseRecord(UserID,FileID,Browses) values(@userid,@fileid,1)";
            sql += " else update CoursewareBrowseRecord set Browses=Browses+1,lastupdate=getdate() where userid=@userid and fileid=@fileid";
            IDBHelper DBHelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                DBHelper.MakeInParam("userid",userid),
                DBHelper.MakeInParam("fileid",fileid)
            };
            if (DBHelper.ExecuteNonQuery(sql, parms) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 更新课件的浏览记录
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="fileid"></param>
        /// <returns></returns>
        public static bool updateCoursewareBrowseDuring(int userid, int fileid, int during)
        {
            // Creates the row with the given duration or adds the duration to the existing one; it
            // changes neither Browses nor lastupdate, so browse counting stays with
            // updateCoursewareBrowses.
            string sql = " if not exists (select userid from CoursewareBrowseRecord where userid=@userid and fileid=@fileid)  ";
            sql += " insert into CoursewareBrowseRecord(UserID,FileID,during) values(@userid,@fileid,@during) ";
            sql += " else update CoursewareBrowseRecord set during=during+@during where userid=@userid and fileid=@fileid ";
            IDBHelper DBHelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                DBHelper.MakeInParam("userid",userid),
                DBHelper.MakeInParam("fileid",fileid),
                DBHelper.MakeInParam("during",during)
            };
            if (DBHelper.ExecuteNonQuery(sql, parms) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
