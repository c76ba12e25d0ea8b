/*
 * Stores and reads which markers (teachers) may mark a paper and what each one covers, in three
 * tables: PAPERTEACHER lists the teacher on the paper, PaperTeacherProblem lists the problems
 * assigned to them, and PaperTeacherStudent lists the students assigned to them. A problem or
 * student id of -1 is a marker row meaning "all problems" or "all students": SaveTeacher writes
 * both markers, IsAllProblems and IsAllStudents detect them, and DeleteProblemsByTeacher and
 * DeleteStudentByTeacher remove them. The teacher-removal methods delete problem and student rows
 * before the PAPERTEACHER row. Every method is static, gets a helper from DBUtil.GetInstance and
 * runs its own SQL, so no state is shared between calls. GetPaperStateInfo gathers per-paper exam
 * counts and can overlay counts from archive tables held in another database.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL.Util;
using Nature.Common;

namespace Nature.DAL
{
    ///<summary>
    ///类BatchVolumeSetService。
    ///所属模块： BatchVolum
    ///任务：多人评阅题量设置 单人或多人评阅设置
    ///说明：单人评阅是老师对试卷中所有题目进行评阅 多人评阅是两个老师同时对一套试卷中某一部分题进行评阅
    ///</summary>
    public class BatchVolumeSetService
    {
        #region 与老师相关的函数 
        //根据用户权限获取老师
        /// <summary>
        /// 根据用户权限获取老师
        /// </summary>
        /// <param name="rightID">权限ID</param>
        /// <returns></returns>
        public static List<USERINFO> GetSingleTeachBatchSet(int rightID, int paperID, Dictionary<string, string> searchParams)
        {
            //修改为有该权限的人员
            string sqlWhere = string.Empty;
            // fromTable comes back from USERService.GetSQLSearchUserWhere as an out value. It is
            // spliced in right after "userinfo u", so any extra join that the search needs sits
            // between the base table and the where clause.
            string fromTable = string.Empty;
            string sqlStr = @" select u.UserID,u.Name,u.ChineseName from userinfo u ";
            // A user qualifies if the right reaches them either directly through one of their
            // roles or through a role of a group they belong to. Users already in paperTeacher for
            // this paper are excluded, so the result is the set of candidates that can still be
            // added to the paper.
            sqlWhere = @" and( userid in (select userid from userrole ur inner join rolesrights rr1 on ur.RoleID = rr1.RoleID where rr1.rightid = @rightid)
   or userid in (select userid from groupuser gu inner join grouprole gr on gu.GroupID = gr.GroupID inner join RolesRights rr2 on gr.RoleID = rr2.RoleID where rr2.RightID = @rightid)
 )
and userid not in (select teacheruserid from paperTeacher where paperid = @paperid) 
";
            // The search fragment is appended after the fixed filters. It is joined onto "where
            // 1=1" below, so it has to begin with "and" to combine correctly.
            sqlWhere += USERService.GetSQLSearchUserWhere(searchParams, out fromTable);
            // "where 1=1" lets every filter, including the first one, be written with a leading
            // "and".
            sqlStr = sqlStr + fromTable + " where 1=1 " + sqlWhere;
            IDBHelper _dbHelper = DBUtil.GetInstance();
            DataTable _dt = new DataTable();
            // Only rightid and paperid travel as parameters. Any search values are already inside
            // the SQL text produced by GetSQLSearchUserWhere.
            _dbHelper.Fill(_dt, sqlStr, _dbHelper.MakeInParam("rightid", rightID), _dbHelper.MakeInParam("paperid", paperID));
            List<USERINFO> _userList = new List<USERINFO>();
            // Only UserID, Name and ChineseName are set on each USERINFO. A query with no matches
            // returns an empty list, not null.
            foreach (DataRow row in _dt.Rows)
            {
                USERINFO _user = new USERINFO();
                _user.UserID = Convert.ToInt32(row["UserID"]);
                _user.Name = row["Name"].ToString();
                _user.ChineseName = row["ChineseName"].ToString();
                _userList.Add(_user);
            }
            return _userList;
        }

        /// <summary>
        /// 该方法是为分组学生评阅试卷写的
        /// </summary>
        /// <param name="right"></param>
        /// <param name="paperID"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<USERINFO> GetSingleTeachBatchSet(int right, int paperID, Dictionary<string, string> searchParams, int limit, int start, out int count)
        {
            // Paged variant of the candidate search. It returns up to limit users after skipping
            // the first start users, and reports the unpaged total through count.
            string sqlWhere = string.Empty;
            string fromTable = string.Empty;

            string sqlTable = string.Empty;
            string sqlWhere1 = string.Empty;
            string fromTable1 = string.Empty;
            // Search-screen fragments are built first, against the alias u of the role-based
            // branch.
            sqlWhere += USERService.GetSQLSearchUserWhere(searchParams, out fromTable);


            // The userNameOrTrueName key adds a fuzzy match on either the Chinese name or the
            // login name. The loop stops at the first pair with that key.
            if (searchParams.ContainsKey("userNameOrTrueName"))
            {
                foreach (KeyValuePair<string, string> pair in searchParams)
                {
                    if (pair.Key == "userNameOrTrueName")
                    {
                        string nameValue = pair.Value;
                        // Doubling single quotes keeps the value inside the quoted LIKE literal.
                        // For example, ab'c becomes ab''c, which SQL reads back as ab'c.
                        nameValue = nameValue.Replace("'", "''");
                        sqlWhere += " and (u.chinesename like '%" + nameValue + "%' or u.name like '%" + nameValue + "%') ";
                        sqlWhere1 += " and (u1.chinesename like '%" + nameValue + "%' or u1.name like '%" + nameValue + "%') ";
                        break;
                    }
                }
            }
            // The group-based branch of the union aliases userinfo as u1, so the join text and
            // filters written for u are rewritten by whole-word regex. The values used below are
            // the u-to-u1 replacements of fromTable and sqlWhere; for example, " and u.name like"
            // becomes " and u1.name like". The \b anchors leave tokens such as ur or userid
            // untouched.
            fromTable1 = new System.Text.RegularExpressions.Regex(@"\bu\.\b").Replace(fromTable, "u1.");
            fromTable1 = new System.Text.RegularExpressions.Regex(@"\bu\b").Replace(fromTable, "u1");
            sqlWhere1 = new System.Text.RegularExpressions.Regex(@"\bu\.\b").Replace(sqlWhere, "u1.");
            sqlWhere1 = new System.Text.RegularExpressions.Regex(@"\bu\b").Replace(sqlWhere, "u1");


            // Paging uses the TOP / NOT IN pattern. The outer query takes the first limit
            // candidates, ordered by userid, whose id is not among the first start ids of the same
            // candidate set in the same order. For example, limit 20 and start 40 return
            // candidates 41 to 60. With start 0 the inner "top 0" excludes nothing. The union
            // merges role-granted and group-granted users and drops duplicates.
            sqlTable = " select top " + limit + " * from (  select distinct u.UserID,u.Name,u.ChineseName from userinfo u";
            sqlTable += " inner join userrole ur on u.userid=ur.userid ";
            sqlTable = sqlTable + " inner join rolesrights rr on rr.roleid=ur.roleid " + fromTable;
            sqlTable = sqlTable + " where rr.rightid=@rightid " + sqlWhere + " union select distinct u1.UserID,u1.Name,u1.ChineseName from userinfo u1 ";
            sqlTable += " inner join groupuser gu on gu.userid=u1.userid inner join grouprole gr on gr.groupid=gu.groupid ";
            sqlTable = sqlTable + " inner join rolesrights rr2 on gr.roleid=rr2.roleid " + fromTable1 + " where rr2.rightid=@rightid " + sqlWhere1 + ") as newteacher ";
            // The skipped-id subquery repeats the same union but selects only UserID. It also
            // applies the paperTeacher exclusion and orders by userid, so the ids it skips match
            // the positions of the filtered outer list.
            sqlTable += " where newteacher.userid not in(select top " + start + " teacher.userid from( select distinct u.UserID from userinfo u ";
            sqlTable += " inner join userrole ur on u.userid=ur.userid ";
            sqlTable = sqlTable + " inner join rolesrights rr on rr.roleid=ur.roleid " + fromTable;
            sqlTable = sqlTable + "  where rr.rightid=@rightid " + sqlWhere + "  union select distinct u1.UserID from userinfo u1 ";
            sqlTable += " inner join groupuser gu on gu.userid=u1.userid inner join grouprole gr on gr.groupid=gu.groupid ";
            sqlTable = sqlTable + " inner join rolesrights rr2 on gr.roleid=rr2.roleid " + fromTable1 + " where rr2.rightid=@rightid " + sqlWhere1 + ") teacher ";
            sqlTable = sqlTable + " where teacher.userid not in(select teacheruserid from paperTeacher where paperid=@paperid) order by teacher.userid) ";//此处是一句sql一段
            // The outer query applies the paperTeacher exclusion again, so teachers already on the
            // paper never appear in a page.
            sqlTable += " and newteacher.userid not in(select teacheruserid from paperTeacher where paperid=@paperid) ";
            sqlTable += " order by newteacher.userid";


            // The count query repeats the union and the exclusion without TOP, so count is the
            // total across all pages and is used to size the pager.
            string sqlCount = " select count(*) number from (  select distinct u.UserID,u.Name,u.ChineseName from userinfo u";
            sqlCount += " inner join userrole ur on u.userid=ur.userid ";
            sqlCount = sqlCount + " inner join rolesrights rr on rr.roleid=ur.roleid " + fromTable;
            sqlCount = sqlCount + " where rr.rightid=@rightid " + sqlWhere + "" +
                    "  union select distinct u1.UserID,u1.Name,u1.ChineseName from userinfo u1 ";
            sqlCount += " inner join groupuser gu on gu.userid=u1.userid inner join grouprole gr on gr.groupid=gu.groupid ";
            sqlCount = sqlCount + " inner join rolesrights rr2 on gr.roleid=rr2.roleid " + fromTable1 + " where rr2.rightid=@rightid " + sqlWhere1 + ") as newteacher where newteacher.userid not in(select teacheruserid from paperTeacher where paperid=@paperid) ";

            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbhelper.Fill(dt, sqlTable, dbhelper.MakeInParam("rightid", right), dbhelper.MakeInParam("paperid", paperID));
            // count(*) returns one row even when nothing matches, so count is 0 rather than null
            // for an empty result.
            count = Convert.ToInt32(dbhelper.ExecuteScalar(sqlCount, dbhelper.MakeInParam("rightid", right), dbhelper.MakeInParam("paperid", paperID)));//总个数
            List<USERINFO> list = new List<USERINFO>();
            foreach (DataRow row in dt.Rows)
            {
                USERINFO user = new USERINFO();
                user.UserID = Convert.ToInt32(row["UserID"]);
                user.Name = row["Name"].ToString();
                user.ChineseName = row["ChineseName"].ToString();
                list.Add(user);
            }
            return list;

        }
        /// <summary>
        /// 添加评阅老师
        /// </summary>
        /// <param name="paperid">试卷ID</param>
        /// <param name="teacherID">老师ID</param>
        /// <returns></returns>
        public static bool SaveTeacher(int paperid, int teacherID)
        {
            // The whole batch is one SQL text and runs delete-then-insert. It first clears any
            // earlier problem, student and PAPERTEACHER rows for the pair, with the child tables
            // cleared before PAPERTEACHER. It then re-adds the teacher with a null ScoreRule plus
            // the -1 marker rows for all problems and all students. Calling it twice for the same
            // pair leaves the same three rows.
            string sqlStr = " delete PaperTeacherProblem where paperid=@paperid and teacherUserid=@teacherUserid" +
                            " delete PaperTeacherStudent where paperid=@paperid and teacherUserid=@teacherUserid";
            sqlStr = sqlStr + " delete PAPERTEACHER where paperid=@paperid and teacherUserid=@teacherUserid";
            sqlStr = sqlStr + " insert into PAPERTEACHER(paperid,teacherUserid,ScoreRule)" +
                     " values(@paperid,@teacherUserid,Null)" +
                     " insert into PaperTeacherProblem(paperid,teacherUserid,ProblemID) values(@paperid,@teacherUserid,-1)";
            sqlStr = sqlStr + " insert into PaperTeacherStudent(paperid,teacherUserid,studentUserid) values(@paperid,@teacherUserid,-1)";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                 dbhelper.MakeInParam("teacherUserid",teacherID)
                                 };
            // The result is true when the helper reports a positive affected-row count for the
            // batch.
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }

        /// <summary>
        /// Same reset as SaveTeacher, but only the PAPERTEACHER row is re-added; no -1 marker rows
        /// are written and existing problem and student rows are left in place. If that teacher has
        /// no problem or student rows and lacks the paper-admin right, IsTeacherRole then returns
        /// "UserAdmin" for them.
        /// </summary>
        public static bool SaveScoreAdminTeacher(int paperid, int teacherID)
        {
            string sqlStr = " delete PAPERTEACHER where paperid=@paperid and teacherUserid=@teacherUserid";
            sqlStr = sqlStr + " insert into PAPERTEACHER(paperid,teacherUserid,ScoreRule)" +
                     " values(@paperid,@teacherUserid,Null)";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                 dbhelper.MakeInParam("teacherUserid",teacherID)
                                 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }
        /// <summary>
        /// 评阅员角色标志(ExamAdmin试卷管理员、MarkPaper阅卷员、UserAdmin系统管理员，非评阅员返回空串)
        /// </summary>
        /// <param name="paperid">试卷ID</param>
        /// <param name="teacherUserID">老师ID</param>
        /// <returns></returns>
        public static string IsTeacherRole(int paperid, int teacherUserID)
        {
            // These three strings and the empty string are the only values IsTeacherRole returns.
            string scoreAmin = "ExamAdmin";//阅卷统分员
            string teacher = "MarkPaper";//阅卷员
            string userAdmin = "UserAdmin"; //系统管理员
            // The right check runs before any table lookup. A holder of RightItem.试卷管理员 gets
            // "ExamAdmin" even without a PAPERTEACHER row for this paper.
            if (RightItemService.GetRightItem(teacherUserID, RightItem.试卷管理员))
            {
                return scoreAmin;
            }
            IDBHelper dbhelper = DBUtil.GetInstance();
            // A count(*) with no GROUP BY always yields exactly one row, so Rows[0] below exists
            // even when the teacher is not on the paper; the three counts are then 0.
            string sqlStr = "select count(*) as IsTeacher,(select count(*) from PaperTeacherStudent where paperid=@paperid and teacheruserid=@teacheruserid) as StudentCount,(select count(*) from PaperTeacherProblem where paperid=@paperid and teacheruserid=@teacheruserid) as ProblemCount " +
                            " from PAPERTEACHER  where PaperID=@paperid and TeacherUserID=@teacheruserid";

            DataTable dtSource = new DataTable();
            dbhelper.Fill(dtSource, sqlStr, dbhelper.MakeInParam("paperid", paperid), dbhelper.MakeInParam("teacheruserid", teacherUserID));
            DataRow row = dtSource.Rows[0];
            // Listed on the paper with at least one problem or student row gives "MarkPaper".
            // Listed with neither gives "UserAdmin". Not listed but holding RightItem.系统管理员 also
            // gives "UserAdmin". Anything else gives "".
            if (Convert.ToInt32(row["IsTeacher"]) > 0)
            {
                if (Convert.ToInt32(row["StudentCount"]) > 0 || Convert.ToInt32(row["ProblemCount"]) > 0)
                {
                    return teacher;
                }
                else
                {
                    return userAdmin;
                }
            }
            else if (RightItemService.GetRightItem(teacherUserID, RightItem.系统管理员))
            {
                return userAdmin;
            }
            return "";
        }
        /// <summary>
        /// 根据试卷ID老师ID，得到该老师下的所有分派的学生
        /// </summary>
        /// <param name="paperid">试卷ID</param>
        /// <param name="teacheruserid">老师ID</param>
        /// <returns></returns>
        public static List<PaperTeacherStudent> GetTeacherAreStu(int paperid, int teacheruserid)
        {
            // "select *" is read by position, so the mapping relies on the table's column order
            // being PaperID, TeacherUserID, StudentUserID. A -1 "all students" marker row comes
            // back as a normal entry.
            string sqlStr = " select * from paperteacherstudent where paperid=@paperid and teacheruserid=@teacheruserid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            List<PaperTeacherStudent> listStucts = new List<PaperTeacherStudent>();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                 dbhelper.MakeInParam("teacheruserid",teacheruserid)
                                 };
            dbhelper.Fill(dtSource, sqlStr, parms);

            foreach (DataRow row in dtSource.Rows)
            {
                PaperTeacherStudent teacherStr = new PaperTeacherStudent();
                teacherStr.PaperID = Convert.ToInt32(row[0]);
                teacherStr.TeacherUserID = Convert.ToInt32(row[1]);
                teacherStr.StudentUserID = Convert.ToInt32(row[2]);
                listStucts.Add(teacherStr);
            }
            return listStucts;

        }

        /// <summary>
        /// 根据试卷ID老师ID，得到该老师下的所有分派的题目
        /// </summary>
        /// <param name="teacheruserid">老师ID</param>
        /// <param name="paperid">试卷ID</param>
        /// <returns></returns>
        public static List<PaperTeacherProblem> GetTeacherAreProblem(int teacheruserid, int paperid)
        {
            // Unlike GetTeacherAreStu, the teacher id comes first in the parameter list. Rows are
            // mapped by position, in the order PaperID, TeacherUserID, ProblemID, and a -1 marker
            // row is included.
            string sqlStr = " select * from paperteacherproblem  where teacheruserid=@teacheruserid and paperid=@paperid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            List<PaperTeacherProblem> listStucts = new List<PaperTeacherProblem>();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("teacheruserid",teacheruserid),
                                 dbhelper.MakeInParam("paperid",paperid)
                                 };
            dbhelper.Fill(dtSource, sqlStr, parms);

            foreach (DataRow row in dtSource.Rows)
            {
                PaperTeacherProblem teacherStr = new PaperTeacherProblem();
                teacherStr.PaperID = Convert.ToInt32(row[0]);
                teacherStr.TeacherUserID = Convert.ToInt32(row[1]);
                teacherStr.ProblemID = Convert.ToInt32(row[2]);
                listStucts.Add(teacherStr);
            }
            return listStucts;

        }

        //根据试卷ID,老师ID得题目ID
        /// <summary>
        /// 根据试卷ID,老师ID得题目ID
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static List<int> GetTeacherProblemIDlist(int teacheruserid, int paperid)
        {
            // The problem id is read by column name, not position. The list contains -1 when the
            // teacher holds the "all problems" marker, so callers must treat -1 as "every problem"
            // rather than as a real id.
            string sqlStr = " select * from paperteacherproblem  where teacheruserid=@teacheruserid and paperid=@paperid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("teacheruserid",teacheruserid),
                                 dbhelper.MakeInParam("paperid",paperid)
                                 };
            dbhelper.Fill(dtSource, sqlStr, parms);
            List<int> problemIDlist = new List<int>();
            foreach (DataRow row in dtSource.Rows)
            {
                problemIDlist.Add(Convert.ToInt32(row["problemid"]));
            }

            return problemIDlist;

        }
        /// <summary>
        /// 根据试卷ID  获得有关系的教师
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static List<PaperTeacherStudent> GetPaperAreTeacher(int paperid)
        {
            // Only teachers with at least one PaperTeacherStudent row for the paper are returned;
            // a teacher listed only in PAPERTEACHER is not. Each item carries just TeacherUserID,
            // and PaperID keeps its default.
            string sqlStr = " select distinct teacheruserid from paperteacherstudent where paperid=@paperid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            List<PaperTeacherStudent> listStucts = new List<PaperTeacherStudent>();
            dbhelper.Fill(dtSource, sqlStr, dbhelper.MakeInParam("paperid", paperid));

            foreach (DataRow row in dtSource.Rows)
            {
                PaperTeacherStudent teacherStr = new PaperTeacherStudent();

                teacherStr.TeacherUserID = Convert.ToInt32(row[0]);
                listStucts.Add(teacherStr);
            }
            return listStucts;

        }
        /// <summary>
        /// 根据ID查找到对应用户
        /// </summary>
        /// <param name="testarrangeid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static List<USERINFO> GetUserinfoBytestArrange(int paperid, int testarrangeid, int limit, int start, out int count)
        {
            // Lists the students enrolled in one test arrangement of the paper, paged with the
            // same TOP / NOT IN pattern as the teacher search: limit rows, after skipping the
            // first start rows that the skip subquery returns.
            string sqlStr = " select top " + limit + " uf.userid,uf.name,uf.chinesename from userinfo uf inner join teststudent ts on uf.userid=ts.studentuserid " +
                            " where ts.testarrangeid=@testarrangeid and ts.paperid=@paperid";
            sqlStr = sqlStr + " and uf.userid not in(select top " + start + " uf.userid from userinfo uf inner join teststudent ts on uf.userid=ts.studentuserid " +
                            " where ts.testarrangeid=@testarrangeid and ts.paperid=@paperid)";
            string sqlCount = "select count(*) number from userinfo uf inner join teststudent ts on uf.userid=ts.studentuserid " +
                            " where ts.testarrangeid=@testarrangeid and ts.paperid=@paperid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            List<USERINFO> listStucts = new List<USERINFO>();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                 dbhelper.MakeInParam("testarrangeid",testarrangeid)
                                 };
            dbhelper.Fill(dtSource, sqlStr, parms);
            // The same parameter array is passed to both the page query and the count query. count
            // is the number of enrolled rows for the arrangement, ignoring paging.
            count = Convert.ToInt32(dbhelper.ExecuteScalar(sqlCount, parms));
            foreach (DataRow row in dtSource.Rows)
            {
                USERINFO user = new USERINFO();
                user.UserID = Convert.ToInt32(row[0]);
                user.Name = row[1].ToString();
                user.ChineseName = row[2].ToString();
                listStucts.Add(user);
            }
            return listStucts;
        }
        /// <summary>
        /// 删除试卷中指定老师，这里删除的是在试卷中的老师，而不是某个老师的权限
        /// </summary>
        /// <param name="teacherid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static bool DeleteBatcTeachers(int teacherid, int paperid)
        {
            // The statements are separated by newlines and run as one batch. Problem and student
            // rows go before the PAPERTEACHER row, and the teacher's rights are not touched. The
            // result is true if the helper reports any affected rows.
            string sqlStr = "delete paperteacherproblem where TeacherUserID=@TeacherUserID and paperid=@paperid " +
                            "\n delete paperteacherstudent where TeacherUserID=@TeacherUserID and paperid=@paperid"
                            + "\n delete from paperteacher where TeacherUserID=@TeacherUserID and paperid=@paperid";
            IDBHelper _dbHelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                  _dbHelper.MakeInParam("TeacherUserID",teacherid),
                                  _dbHelper.MakeInParam("paperid",paperid)

                                 };
            if (_dbHelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }

        /// <summary>
        /// 根据试卷ID返回老师题目分配记录
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static List<PaperTeacherProblem> GetTeacherProblemByProblemID(int paperid)
        {
            // Despite the method name, the query filters by paperid alone. It returns every
            // problem assignment on the paper, for all teachers, including -1 marker rows.
            string sqlStr = " select * from paperteacherproblem where paperid=@paperid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            List<PaperTeacherProblem> listStucts = new List<PaperTeacherProblem>();
            dbhelper.Fill(dtSource, sqlStr, dbhelper.MakeInParam("paperid", paperid));

            foreach (DataRow row in dtSource.Rows)
            {
                PaperTeacherProblem teacherStr = new PaperTeacherProblem();
                teacherStr.PaperID = Convert.ToInt32(row[0]);
                teacherStr.TeacherUserID = Convert.ToInt32(row[1]);
                teacherStr.ProblemID = Convert.ToInt32(row[2]);
                listStucts.Add(teacherStr);
            }
            return listStucts;
        }
        /// <summary>
        /// 根据试卷ID返回老师学生分配记录
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static List<PaperTeacherStudent> GetTeacherStudentByStudentUserID(int paperid)
        {
            // Filters by paperid alone and returns every student assignment on the paper for all
            // teachers, mapped by column position, including -1 marker rows.
            string sqlStr = " select * from paperteacherstudent where paperid=@paperid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            List<PaperTeacherStudent> listStucts = new List<PaperTeacherStudent>();
            dbhelper.Fill(dtSource, sqlStr, dbhelper.MakeInParam("paperid", paperid));

            foreach (DataRow row in dtSource.Rows)
            {
                PaperTeacherStudent teacherStr = new PaperTeacherStudent();
                teacherStr.PaperID = Convert.ToInt32(row[0]);
                teacherStr.TeacherUserID = Convert.ToInt32(row[1]);
                teacherStr.StudentUserID = Convert.ToInt32(row[2]);
                listStucts.Add(teacherStr);
            }
            return listStucts;
        }

        /// <summary>
        /// 得到执行该试卷的老师
        /// </summary>
        /// <param name="paperid">试卷id</param>
        /// <returns></returns>
        public static List<PaperTeacher> GetTeacher(int paperid)
        {
            // Naming the two columns fixes their positions, so row[0] and row[1] are PaperID and
            // TeacherUserID whatever the table layout is.
            string sqlStr = "select Paperid,teacheruserid from paperteacher where paperid=@paperid";
            List<PaperTeacher> listStucts = new List<PaperTeacher>();
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            dbhelper.Fill(dtSource, sqlStr, dbhelper.MakeInParam("paperid", paperid));

            foreach (DataRow row in dtSource.Rows)
            {
                PaperTeacher teacherStr = new PaperTeacher();
                teacherStr.PaperID = Convert.ToInt32(row[0]);
                teacherStr.TeacherUserID = Convert.ToInt32(row[1]);
                listStucts.Add(teacherStr);
            }
            return listStucts;
        }
        /// <summary>
        /// 根据ID查找到对应老师
        /// </summary>
        /// <param name="teacherid">老师id</param>
        /// <returns></returns>
        public static USERINFO GetTeacherName(int teacherid)
        {
            // Rows[0] is read without checking the row count, so an id with no userinfo row
            // throws. Callers must pass an existing user id.
            string sqlStr = "select userid,name,chinesename from userinfo where userid=@userid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            USERINFO user = new USERINFO();
            dbhelper.Fill(dtSource, sqlStr, dbhelper.MakeInParam("userid", teacherid));
            user.UserID = Convert.ToInt32(dtSource.Rows[0][0]);
            user.Name = dtSource.Rows[0][1].ToString();
            user.ChineseName = dtSource.Rows[0][2].ToString();
            return user;
        }
        /// <summary>
        /// 根据ID查找到对应学生
        /// </summary>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static USERINFO GetStudentName(int studentid)
        {
            // Same query and the same precondition as GetTeacherName: the id must exist in
            // userinfo or Rows[0] throws.
            string sqlStr = "select userid,name,chinesename from userinfo where userid=@userid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            USERINFO user = new USERINFO();
            dbhelper.Fill(dtSource, sqlStr, dbhelper.MakeInParam("userid", studentid));
            user.UserID = Convert.ToInt32(dtSource.Rows[0][0]);
            user.Name = dtSource.Rows[0][1].ToString();
            user.ChineseName = dtSource.Rows[0][2].ToString();
            return user;
        }
        /// <summary>
        /// 该试卷考试学生个数
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int GetStudentNumber(int paperid)
        {
            // Counts testStudent rows for the paper across all arrangements. A student enrolled in
            // two arrangements is counted twice, and rows with a null studentuserid are not
            // counted.
            string sqlStr = "select count(studentuserid) from testStudent where paperid=@paperid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            using (IDataReader dr = dbhelper.ExecuteReader(sqlStr,
               dbhelper.MakeInParam("paperid", paperid)))
            {
                // An aggregate query always returns a row, so the else branch is only a fallback
                // that returns 0.
                if (dr.Read())
                {
                    int result = Convert.ToInt32(dr[0]);
                    dr.Close();
                    dr.Dispose();
                    return result;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
            }
        }
        /// <summary>
        /// 根据试卷id 和 老师的id获得 执行该老师下的学生人数
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int GetStudentByTeacheruserid(int teacheruserid, int paperid)
        {
            // The -1 "all students" marker is a row too, so a teacher saved through SaveTeacher
            // with no other student rows gets a count of 1, not the class size.
            string sqlStr = "select count(studentuserid) from paperteacherstudent where teacherUserid=@teacherUserid and paperid=@paperid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("teacherUserid",teacheruserid),
                                 dbhelper.MakeInParam("paperid",paperid)
                                 };
            using (IDataReader dr = dbhelper.ExecuteReader(sqlStr, parms))
            {
                if (dr.Read())
                {
                    int result = Convert.ToInt32(dr[0]);
                    dr.Close();
                    dr.Dispose();
                    return result;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
            }
        }
        /// <summary>
        ///  根据试卷id 和 老师的id获得 执行该老师下的题目数
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int GetProblemByTeacheruserid(int teacheruserid, int paperid)
        {
            // As with students, the -1 "all problems" marker counts as one row. A teacher whose
            // only row is that marker gets 1.
            string sqlStr = "select count(problemid) from paperteacherproblem where teacherUserid=@teacherUserid and paperid=@paperid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("teacherUserid",teacheruserid),
                                 dbhelper.MakeInParam("paperid",paperid)
                                 };
            using (IDataReader dr = dbhelper.ExecuteReader(sqlStr, parms))
            {
                if (dr.Read())
                {
                    int result = Convert.ToInt32(dr[0]);
                    dr.Close();
                    dr.Dispose();
                    return result;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
            }
        }
        /// <summary>
        /// 根据试卷id 和 老师的id 判断是否全部学生
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int IsAllStudents(int teacheruserid, int paperid)
        {
            // Returns the studentuserid of the marker row, which is -1 when the teacher covers all
            // students of the paper, and 0 when no marker row exists. Callers therefore test for
            // -1 or non-zero, not for a positive value.
            string sqlStr = "select studentuserid from paperteacherstudent where paperid=@paperid and teacherUserid=@teacherUserid and studentuserid=-1";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("teacherUserid",teacheruserid),
                                 dbhelper.MakeInParam("paperid",paperid)
                                 };
            using (IDataReader dr = dbhelper.ExecuteReader(sqlStr, parms))
            {
                if (dr.Read())
                {
                    int result = Convert.ToInt32(dr[0]);
                    dr.Close();
                    dr.Dispose();
                    return result;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
            }
        }

        /// <summary>
        /// 根据试卷id和老师的id判断是否全部题目
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int IsAllProblems(int teacheruserid, int paperid)
        {
            // Returns -1 when the "all problems" marker exists for this teacher on this paper, and
            // 0 otherwise.
            string sqlStr = "select Problemid from paperteacherproblem where paperid=@paperid and teacherUserid=@teacherUserid and problemid=-1";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("teacherUserid",teacheruserid),
                                 dbhelper.MakeInParam("paperid",paperid)
                                 };
            using (IDataReader dr = dbhelper.ExecuteReader(sqlStr, parms))
            {
                if (dr.Read())
                {
                    int result = Convert.ToInt32(dr[0]);
                    dr.Close();
                    dr.Dispose();
                    return result;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
            }
        }

        /// <summary>
        /// Without a paper id, this overload returns -1 if the teacher holds an "all problems"
        /// marker on any paper, and 0 otherwise.
        /// </summary>
        public static int IsAllProblems(int teacheruserid)
        {
            string sqlStr = "select problemid from paperteacherproblem where teacherUserid=@teacherUserid and problemid=-1";
            IDBHelper dbhelper = DBUtil.GetInstance();
            using (IDataReader dr = dbhelper.ExecuteReader(sqlStr,
               dbhelper.MakeInParam("teacherUserid", teacheruserid)))
            {
                if (dr.Read())
                {
                    int result = Convert.ToInt32(dr[0]);
                    dr.Close();
                    dr.Dispose();
                    return result;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
            }
        }
        /// <summary>
        /// 插入一条评阅老师
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="teacherid"></param>
        /// <returns></returns>
        public static bool InsertIntoPaperTeacher(int paperid, int teacherid)
        {
            // Plain insert with no existence check and no cleanup of child rows. ScoreRule is not
            // listed, so it gets whatever the table supplies for it.
            string sqlStr = "insert into paperteacher(paperid,teacheruserid) values(@paperid,@teacherid)";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                 dbhelper.MakeInParam("teacherid",teacherid)
                                 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }
        /// <summary>
        /// 插入一条学生老师分配表
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="teacherid"></param>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static bool AddBatcTeacher(int paperid, int teacherid, int studentid)
        {
            // The insert has no column list, so the values land by table column order: paper,
            // teacher, student. Unlike AddTeacherStudent, there is no duplicate check.
            string sqlStr = "insert into paperteacherstudent values(@paperid,@teacherid,@studentid)";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                 dbhelper.MakeInParam("teacherid",teacherid),
                                 dbhelper.MakeInParam("studentid",studentid)
                                 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }

        /// <summary>
        /// 先判断是否存在，如果已经存在就不再插入
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="teacherid"></param>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static bool AddTeacherStudent(int paperid, int teacherid, int studentid)
        {
            // The "if not exists" guard makes repeated calls harmless. When the pair is already
            // present the insert is skipped and no rows are affected, so false means either
            // "already assigned" or "not written".
            string sqlStr = " if not exists (select TeacherUserID from paperteacherstudent where PaperID=@paperid and TeacherUserID=@teacherid and StudentUserID=@studentid)  ";
            sqlStr += " insert into paperteacherstudent(PaperID,TeacherUserID,StudentUserID) values(@paperid,@teacherid,@studentid)";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                 dbhelper.MakeInParam("teacherid",teacherid),
                                 dbhelper.MakeInParam("studentid",studentid)
                                 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }
        /// <summary>
        /// 添加一条老师题目分配表
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="teacherid"></param>
        /// <param name="problemid"></param>
        /// <returns></returns>
        public static bool AddProblemBatcTeacher(int paperid, int teacherid, int problemid)
        {
            // Positional insert into paper, teacher and problem columns. Passing -1 as problemid
            // creates the "all problems" marker.
            string sqlStr = "insert into paperteacherproblem values(@paperid,@teacherid,@problemid)";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                 dbhelper.MakeInParam("teacherid",teacherid),
                                 dbhelper.MakeInParam("problemid",problemid)
                                 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }
        /// <summary>
        /// 根据试卷ID、学生ID删除对应评阅表中的数据(指标试卷中某个学生)
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static bool DeleteBystudentid(int paperid, int studentid)
        {
            // Removes the student from every teacher on the paper. Returns false when the student
            // had no assignment there.
            string sqlStr = "delete paperteacherstudent where paperid=@paperid and studentuserid=@studentid ";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                  dbhelper.MakeInParam("studentid",studentid)
                                 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }
        /// <summary>
        /// 删除老师评阅全部学生的标记记录
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="teacherid"></param>
        /// <returns></returns>
        public static bool DeleteStudentByTeacher(int paperid, int teacherid)
        {
            // Deletes only the -1 marker row. Explicit student rows for the teacher stay, and
            // IsAllStudents returns 0 for the pair afterwards.
            string sqlStr = "delete paperteacherstudent where paperid=@paperid and teacherUserid=@teacherUserid and studentuserid=-1 ";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                 dbhelper.MakeInParam("teacherUserid",teacherid)
                                 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }


        public static bool DeleteProblemsByTeacher(int paperid, int teacherid)
        {
            // Deletes only the -1 "all problems" marker. Explicit problem rows stay, and
            // IsAllProblems returns 0 for the pair afterwards.
            string sqlStr = "delete paperteacherproblem where paperid=@paperid and teacherUserid=@teacherUserid and problemid=-1 ";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
                                 dbhelper.MakeInParam("teacherUserid",teacherid)
                                 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }


        /// <summary>
        /// 根据题目的id删除
        /// </summary>
        /// <param name="problemid"></param>
        /// <returns></returns>
        public static bool DeleteByProblemid(int problemid)
        {
            // There is no paper or teacher filter, so this removes the problem's assignments on
            // every paper and from every teacher.
            string sqlStr = "delete paperteacherproblem where problemid=@problemid ";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("problemid",problemid)
                                 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;

        }
        /// <summary>
        /// 根据试卷ID、学生ID、老师ID删除record
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentid"></param>
        /// <param name="teacherid"></param>
        /// <returns></returns>
        public static bool DeleteBystudentid(int paperid, int studentid, int teacherid)
        {
            // Narrowest delete: removes a single teacher-student pair on one paper and leaves the
            // student's other teachers alone.
            string sqlStr = "delete paperteacherstudent where paperid=@paperid and studentuserid=@studentid and teacheruserid=@teacheruserid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid),
								 dbhelper.MakeInParam("studentid",studentid),
								 dbhelper.MakeInParam("teacheruserid",teacherid)
                                 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;

        }
        /// <summary>
        /// 根据试卷周ID，删除导关系表（但不删老师）
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static bool DeleteTeacherByPaperId(int paperid)
        {
            // Removes all student assignments on the paper, including -1 markers. PAPERTEACHER and
            // PaperTeacherProblem rows are kept.
            string sqlStr = "delete paperteacherstudent where paperid=@paperid ";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid)
								 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }
        /// <summary>
        /// 根据试卷id删除临盘等避免无法删除老师
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static bool DeleteProblemisTeacherPaperId(int paperid)
        {
            // Clears every problem assignment on the paper, including markers. Together with
            // DeleteTeacherByPaperId, this leaves no child rows for the paper's PAPERTEACHER
            // entries.
            string sqlStr = "delete paperteacherproblem where paperid=@paperid ";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                 dbhelper.MakeInParam("paperid",paperid)
								 };
            if (dbhelper.ExecuteNonQuery(sqlStr, parms) > 0) { return true; }
            return false;
        }

        /// <summary>
        /// 通过userid得到该学生所在的记录
        /// </summary>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static List<PaperTeacherStudent> GetStudentList(int studentid)
        {
            // Returns the student's assignments across all papers and teachers, read by column
            // position.
            string sqlStr = " select * from paperteacherstudent where studentuserid=@studentuserid";
            IDBHelper dbhelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            List<PaperTeacherStudent> listStucts = new List<PaperTeacherStudent>();
            dbhelper.Fill(dtSource, sqlStr, dbhelper.MakeInParam("studentuserid", studentid));

            foreach (DataRow row in dtSource.Rows)
            {
                PaperTeacherStudent teacherStr = new PaperTeacherStudent();
                teacherStr.PaperID = Convert.ToInt32(row[0]);
                teacherStr.TeacherUserID = Convert.ToInt32(row[1]);
                teacherStr.StudentUserID = Convert.ToInt32(row[2]);
                listStucts.Add(teacherStr);
            }
            return listStucts;
        }
        #endregion

        /// <summary>
        /// 获取问题的老师
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="problemID"></param>
        /// <returns></returns>
        public static List<Nature.Model.USERINFO> GetTeacherByProblemID(int paperID, int problemID)
        {
            // Matches teachers by the exact problemid. A teacher covered only by the -1 "all
            // problems" marker is not returned unless problemID itself is -1.
            string sqlSentence = "select userid,[name],chinesename from userinfo u inner join PaperTeacherProblem ptp on ptp.TeacherUserID=u.UserID where ptp.paperid=@paperid and ptp.problemid=@problemid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            List<Nature.Model.USERINFO> list = new List<Nature.Model.USERINFO>();
            dbHelper.Fill(dt, sqlSentence,
                         dbHelper.MakeInParam("paperid", paperID),
                         dbHelper.MakeInParam("problemid", problemID)
                         );
            foreach (DataRow row in dt.Rows)
            {
                USERINFO teacher = new USERINFO();
                teacher.UserID = Convert.ToInt32(row["userid"]);
                teacher.Name = Convert.ToString(row["name"]);
                // A null Chinese name becomes "" through DB2Value, while a null login name becomes
                // "" through Convert.ToString.
                teacher.ChineseName = Convert.ToString(DBUtil.DB2Value(row["chinesename"], ""));
                list.Add(teacher);
            }
            return list;
        }

        public static DataTable GetPaperStateInfo(List<int> paperIDs)
        {
            // An empty id list returns null, not an empty table, so callers must check for null
            // before reading rows.
            if (paperIDs.Count == 0)
            {
                return null;
            }
            // Builds one row per paper with: the number of arrangements; enrolled students;
            // distinct students with an answer sheet in either the live or the history table (the
            // union removes duplicates, so a student present in both counts once); the same for
            // scored sheets; fields of the latest-ending arrangement; test settings; and the
            // creator's names.
            string sqlStr = @"select p.PaperID,(select count(1) from TestArrange where paperid = p.paperid) as testCount " + Environment.NewLine +
                " ,(select count(1) from TestStudent where paperid = p.paperid )as studentCount" + Environment.NewLine +
                " ,(select count(1) from " + Environment.NewLine +
                "(" + Environment.NewLine +
                "    select STUDENTID from answersheet where paperid =p.paperid" + Environment.NewLine +
                "    union" + Environment.NewLine +
                "    select studentid from ANSWERSHEET_HISTORY where PAPERID = p.paperid" + Environment.NewLine +
                ") as TotalStudent  )as answerCount" + Environment.NewLine +
                " ,(select count(1) from " + Environment.NewLine +
                "(" + Environment.NewLine +
                "    select STUDENTID from answersheet where paperid =p.paperid and scored=1" + Environment.NewLine +
                "    union" + Environment.NewLine +
                "    select studentid from ANSWERSHEET_HISTORY where PAPERID = p.paperid and scored=1" + Environment.NewLine +
                ") as TotalStudent  )as markCount" + Environment.NewLine +
                " ,ta.TestBeginTime,ta.TestEndTime,ta.BeginTestFlag,ta.AlreadyTest,ts.TestMode,ts.Category" + Environment.NewLine +
                " ,u.name as userName,u.chinesename   from paper p left join testsetting ts on p.paperid = ts.paperid" + Environment.NewLine +
                " left join userinfo u on u.userid=p.createid " + Environment.NewLine +
                "  left join testarrange ta on ta.paperid = p.paperid and ta.testendtime = (select max(testendtime) from testarrange where paperid = p.paperid)" + Environment.NewLine +
                " where  1 = 1 " + Environment.NewLine;
            // The ids are ints joined into an IN list, so no parameters are needed for them.
            sqlStr = sqlStr + " and p.PaperID in (" + Common.Util.Join(paperIDs) + ")";
            // DBName_Filed names the database that holds the archive tables. When it is set, a
            // trailing dot is added, so "{0}dbo.answersheet_Filed" becomes
            // "<name>.dbo.answersheet_Filed". When it is empty the prefix stays empty and the
            // tables resolve in the current database.
            string filedDBName = ConfigService.GetConfig("DBName_Filed");
            if (!string.IsNullOrEmpty(filedDBName))//附表的数据库
            {
                filedDBName += ".";
            }
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sqlStr);
            // The archive overlay runs inside try. If it fails the error is logged and the live
            // counts are returned unchanged, so a missing archive database does not break the
            // caller.
            try
            {
                string sqlFiled = @"select p.PaperID,(select count(1) from TestArrange where paperid = p.paperid) as testCount " + Environment.NewLine +
                " ,(select count(1) from " + filedDBName + "dbo.TestStudent_filed where paperid = p.paperid )as studentCount" + Environment.NewLine +
                " ,(select count(1) from " + Environment.NewLine +
                "(" + Environment.NewLine +
                "    select STUDENTID from {0}dbo.answersheet_Filed where paperid =p.paperid" + Environment.NewLine +
                "    union" + Environment.NewLine +
                "    select studentid from {0}dbo.ANSWERSHEET_HISTORY_Filed where PAPERID = p.paperid" + Environment.NewLine +
                ") as TotalStudent  )as answerCount" + Environment.NewLine +
                " ,(select count(1) from " + Environment.NewLine +
                "(" + Environment.NewLine +
                "    select STUDENTID from {0}dbo.answersheet_Filed where paperid =p.paperid and scored=1" + Environment.NewLine +
                "    union" + Environment.NewLine +
                "    select studentid from {0}dbo.ANSWERSHEET_HISTORY_Filed where PAPERID = p.paperid and scored=1" + Environment.NewLine +
                ") as TotalStudent  )as markCount" + Environment.NewLine +
                " ,ta.TestBeginTime,ta.TestEndTime,ta.BeginTestFlag,ta.AlreadyTest,ts.TestMode,ts.Category" + Environment.NewLine +
                " ,u.name as userName,u.chinesename   from paper p left join testsetting ts on p.paperid = ts.paperid" + Environment.NewLine +
                " left join userinfo u on u.userid=p.createid " + Environment.NewLine +
                "  left join testarrange ta on ta.paperid = p.paperid and ta.testendtime = (select max(testendtime) from testarrange where paperid = p.paperid)" + Environment.NewLine +
                " where  1 = 1 " + Environment.NewLine;
                // Only papers with no rows in the live teststudent table are read from the
                // archive, so a paper still in use keeps its live counts.
                sqlFiled = sqlFiled + " and p.PaperID not in (select paperid from teststudent)";//是否在主表，决定是否左连接
                sqlFiled = sqlFiled + " and p.PaperID in (" + Common.Util.Join(paperIDs) + ")";
                // string.Format fills the {0} placeholders in the answer-sheet subqueries. The
                // studentCount table already had the prefix concatenated in directly.
                sqlFiled = string.Format(sqlFiled, filedDBName);
                DataTable dtFiled = new DataTable();
                dbHelper.Fill(dtFiled, sqlFiled);
                // For each live row, a matching archive row replaces only the four counts; times,
                // settings and creator come from the live query. For example, paper 7 with no live
                // teststudent rows and 30 archived enrolments ends with studentCount 30. testCount
                // in the archive query is still read from the live TestArrange table.
                foreach (DataRow row in dt.Rows)
                {
                    DataRow[] rows = dtFiled.Select("PaperID=" + Convert.ToInt32(row["PaperID"]));
                    if (rows.Length > 0)
                    {
                        row["testCount"] = rows[0]["testCount"];
                        row["studentCount"] = rows[0]["studentCount"];
                        row["answerCount"] = rows[0]["answerCount"];
                        row["markCount"] = rows[0]["markCount"];
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LEVEL.ERROR, "BatchVolumeSetService.GetPaperStateInfo", e.Message + e.StackTrace);
            }
            return dt;
        }

        /// <summary>
        /// Single-paper version that returns a dictionary and accepts optional comma-separated
        /// group and arrangement id filters. It has no archive overlay.
        /// </summary>
        [Obsolete]
        public static Dictionary<String, object> GetPaperStateInfo(int paperid, string arrangeIDs, string groupIDs)
        {
            Dictionary<String, object> dt = new Dictionary<String, object>();
            string sqlWhere = string.Empty;
            string answerSqlWhere = string.Empty;
            if (!string.IsNullOrEmpty(groupIDs))
            {
                // The group filter limits studentCount by user id, but limits answerCount by
                // matching the answer sheet's studentid against userinfo.name, because answer
                // sheets key students by login name here.
                sqlWhere = " and studentuserid in (select userid from groupuser where groupid in (" + DALUtil.CheckIntArray(groupIDs) + "))";
                answerSqlWhere = "and studentid in (select name from userinfo where 1=1  and userid in (select userid from groupuser where groupid in (" + DALUtil.CheckIntArray(groupIDs) + ")))";
            }
            if (!string.IsNullOrEmpty(arrangeIDs))
            {
                // The arrangement filter is appended with "and", so it combines with any group
                // filter rather than replacing it.
                sqlWhere = sqlWhere + " and testarrangeID in (" + DALUtil.CheckIntArray(arrangeIDs) + ")";
                // For answers, the arrangement filter looks up the login names of students
                // enrolled in those arrangements of the same paper, through the correlated
                // p.paperid.
                answerSqlWhere = answerSqlWhere + " and studentid  in (select name from userinfo u2 inner join teststudent ts2 on u2.userid=ts2.studentuserid and ts2.paperid=p.paperid and ts2.testarrangeid in (" + DALUtil.CheckIntArray(arrangeIDs) + "))";
            }
            // markCount counts scored rows of Answersheet alone, without the history table and
            // without the group or arrangement filters that the other counts use.
            string sqlStr = @"select p.PaperID,(select count(1) from TestArrange where paperid=p.paperid)as testCount
,(select count(1) from TestStudent where paperid=p.paperid " + sqlWhere + @")as studentCount
 ,(select count(1) from " + Environment.NewLine +
"(" + Environment.NewLine +
"    select STUDENTID from answersheet where paperid =p.paperid" + Environment.NewLine +
"    union" + Environment.NewLine +
"    select studentid from ANSWERSHEET_HISTORY where PAPERID = p.paperid" + Environment.NewLine +
") as TotalStudent  where 1=1" + answerSqlWhere + " )as answerCount" + Environment.NewLine +
@",(select count(1) from Answersheet where paperid=p.paperid and scored=1) as markCount
,ta.TestBeginTime,ta.TestEndTime,ta.BeginTestFlag,ta.AlreadyTest
 from paper p left join testsetting ts on p.paperid=ts.paperid
 left join testarrange ta on  ta.paperid=p.paperid and ta.testendtime=(select max(testendtime) from testarrange where paperid=p.paperid)
 where p.PaperID=@paperid ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dtSource = new DataTable();
            dbHelper.Fill(dtSource, sqlStr,
                         dbHelper.MakeInParam("paperid", paperid)
                         );
            // An unknown paper id leaves the dictionary empty, so callers must check for a key
            // before reading it.
            if (dtSource.Rows.Count >= 1)
            {
                DataRow row = dtSource.Rows[0];
                dt.Add("PaperID", Convert.ToInt32(row["PaperID"]));
                // The keys use "TestCount" and similar names while the SQL aliases are testCount
                // and similar; DataRow column lookup by name ignores case here, so they resolve.
                dt.Add("TestCount", Convert.ToInt32(row["TestCount"]));
                dt.Add("StudentCount", Convert.ToInt32(row["StudentCount"]));
                dt.Add("AnswerCount", Convert.ToInt32(row["AnswerCount"]));
                dt.Add("MarkCount", Convert.ToInt32(row["MarkCount"]));
                // A null time becomes new DateTime(0), equal to DateTime.MinValue, and null flags
                // become 0, so every key exists whenever the paper row exists.
                dt.Add("TestBeginTime", Convert.ToDateTime(DBUtil.DB2Value(row["TestBeginTime"], new DateTime(0))));
                dt.Add("TestEndTime", Convert.ToDateTime(DBUtil.DB2Value(row["TestEndTime"], new DateTime(0))));
                dt.Add("BeginTestFlag", Convert.ToInt32(DBUtil.DB2Value(row["BeginTestFlag"], 0)));
                dt.Add("AlreadyTest", Convert.ToInt32(DBUtil.DB2Value(row["AlreadyTest"], 0)));
            }
            return dt;
        }
    }
}
