/*
 * Builds and runs the paper-list query for score analysis, returning rows per paper with its
 * latest test arrangement and counts of arrangements, enrolled students, answer sheets and scored
 * sheets. GetScorePaperList adds a filter for each non-empty search parameter with a recognised
 * key, then narrows the rows by the caller's access: GroupAdmin mode, the Admin role, or one of
 * three rights looked up in the database. Values go in as parameters; only parameter names are
 * concatenated into the SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nature.Model;
using Nature.BLL;
using Nature.DAL.Util;
using Nature.Common.Json;
using Nature.DAL;
using Nature.Common;

using Aspose.Words;
using System.Web;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using AppLibrary;

namespace Nature.Plugin
{
    public class CALMEVOPlugin
    {

        /// <summary>
        /// 查询试卷列表(查卷分析)
        /// </summary>
        public static DataTable GetScorePaperList(Dictionary<string, string> searchParams, int userID)
        {
            var db = DBUtil.GetInstance();
            var dt = new DataTable();
            // 开始编写SQL语句
            string sql = "select P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,p.Description ,P.CreateID,P.AuditState,P.PWD,ta.testbegintime,ta.testendtime,d.PaperDesignID,d.subjectid,d.SCORE,s.Name as SubjectName,ts.TestMode ";
            sql += ",(select COUNT(*) from TESTARRANGE where PAPERID = p.paperid) as testCount";
            sql += ",(select COUNT(*) from TESTSTUDENT where paperid = p.paperid) as studentcount ";
            sql += ",(select count(*) from ANSWERSHEET where PAPERID = p.paperid) as answerCount";
            sql += ",(select count(*) from ANSWERSHEET where PAPERID = p.paperid and SCORED = 1) as markCount ";

            // Only papers not deleted and with at least one answer sheet are listed, and the
            // TestArrange join keeps only the arrangement with the highest testarrangeid per
            // paper. The trailing "where 1 = 1" lets every later clause begin with "and".
            string strFrom = " FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID = D.PAPERDESIGNID ";
            strFrom += " left join SUBJECT s on s.subjectid = d.subjectid ";
            strFrom += " inner join TestSetting ts on P.PAPERID = ts.PAPERID ";
            strFrom += " inner join TestArrange ta on ta.PaperID = p.PaperID  and ta.testarrangeId = (select max(testarrangeid) from testarrange where paperid = p.paperid) where 1 = 1 ";
            strFrom += " and P.DeleteFlag=0 and p.paperid in (select paperid from answersheet) ";

            // Papers whose TestSetting mode lies outside 0 to 9 are always excluded.
            string strWhere = " and ts.testmode>=0 and ts.testmode<10 ";

            string strOrder = " order by ta.testbegintime desc ";
            var parameters = new List<System.Data.Common.DbParameter>();

            foreach (KeyValuePair<string, string> paramItem in searchParams)
            {

                // The loop ignores empty values and keys other than the five below, so an empty
                // fromTime adds no date bound.
                if (!String.IsNullOrEmpty(paramItem.Value))
                {
                    if (paramItem.Key == "fromTime")
                    {
                        strWhere += " AND ta.testbegintime >=@fromtime";
                        parameters.Add(db.MakeInParam("fromtime", paramItem.Value));
                    }
                    if (paramItem.Key == "toTime")
                    {
                        strWhere += " AND ta.testendtime <=@totime";
                        parameters.Add(db.MakeInParam("totime", paramItem.Value));
                    }
                    if (paramItem.Key == "author")
                    {
                        strWhere += " AND P.CreateID=@createid ";
                        parameters.Add(db.MakeInParam("createid", paramItem.Value));
                    }

                    if (paramItem.Key == "courseIDs")
                    {
                        //课程ID
                        List<string> courseParams = new List<string>();
                        // Each comma-separated id gets its own parameter: "5, 7" yields @courseid0
                        // = "5" and @courseid1 = "7" and the clause CourseID in
                        // (@courseid0,@courseid1).
                        string[] courseIDs = paramItem.Value.Split(',');
                        for (int i = 0; i < courseIDs.Length; i++)
                        {
                            courseParams.Add("@courseid" + i);
                            parameters.Add(db.MakeInParam("courseid" + i, courseIDs[i].Trim()));
                        }
                        strWhere += " and exists(select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + string.Join(",", courseParams) + ") )";
                    }
                    if (paramItem.Key == "paperName")
                    {
                        strWhere += " and p.Name like @papername ";
                        // The name matches anywhere in the paper name: "math" is bound as
                        // "%math%".
                        parameters.Add(db.MakeInParam("papername", "%" + paramItem.Value + "%"));
                    }                    

                }
            }

            List<int> roles = USERROLEService.GetRoles(userID);

           // GroupAdmin mode is checked before the Admin role, so even an administrator in this
           // mode sees only papers taken by students who share a group with the user.
           if(searchParams.ContainsKey("mode") && searchParams["mode"] == "GroupAdmin")
            {
                //处理分组查详细时的查询
                //仅可以加载本组的试卷
                strWhere += " and p.paperid in (select PAPERID from TESTSTUDENT ts" + Environment.NewLine +
                                "inner join GroupUser gu on ts.StudentUserID = gu.UserID" + Environment.NewLine +
                                "and gu.GroupID in (select GroupID from GroupUser where UserID =@userid ) )";

                parameters.Add(db.MakeInParam("userid", userID));
            }
            else if(roles.Contains((int)ROLEINFO.ROLE.Admin) == false)
            {

                //处理一般的角色权限的情况
                string sqlRightCheck = "select distinct rightid from Rolesrights where roleid in \n" +
                                    "   ( select roleid from userrole ur where ur.userid= @userid \n" +
                                    "    union select roleid from grouprole gr inner join groupuser gu on gr.groupid=gu.groupid where gu.userid=@userid \n" +
                                   "   ) \n" +
                               " union\n" +
                               " select rightid from UsersRights where userid=@userid ";

                var dtRightList = new DataTable();

                db.Fill(dtRightList, sqlRightCheck, new DbParameter[] { db.MakeInParam("userid", userID) });

                   
                // The rights are tested in the order 70, 1, 74, and only the first one held adds a
                // restriction; a user holding none of them gets no extra restriction.
                if (dtRightList.Select("Rightid=70").Length !=0)  //课程老师
                {
                    strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in" +
                        "(select CourseID from CoursesUsers where adminFlag=1 and UserID = @userid union select cg.courseid from coursesgroups cg inner join GroupUser gu on cg.groupid=gu.groupid where  cg.adminFlag=1 and gu.userid=@userid ) ) ";

                }
                else if (dtRightList.Select("RightID=1").Length != 0)  //学生组管理员
                {
                    strWhere += " and p.paperid in (select PAPERID from TESTSTUDENT ts" + Environment.NewLine +
                                "inner join GroupUser gu on ts.StudentUserID = gu.UserID" + Environment.NewLine +
                                "and gu.GroupID in (select GroupID from GroupUser where UserID =@userid ) )";

                }
                else if (dtRightList.Select("RightID=74").Length != 0)  //授课老师
                {
                    strWhere += " and p.paperid in (select paperid from paperTeacher where TeacherUserID = @userid ) ";

                }

                // userid is added once in whichever branch runs; an Admin outside GroupAdmin mode
                // gets neither a restriction nor this parameter.
                parameters.Add(db.MakeInParam("userid", userID));               
            }      


            // The pieces are joined as select list, from and fixed conditions, filters, then
            // ordering by the newest arrangement begin time first.
            sql += strFrom + strWhere + strOrder;

            db.Fill(dt,sql, parameters.ToArray());
            return dt;

        }

    }
}
