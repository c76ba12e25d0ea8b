/*
 * Stores and reads ratings and comments on problems in the problemcomments table, and reads exam
 * remarks kept in testresults. Comments for one problem are paged newest first and filtered on the
 * Type column, which GetProblemComment takes from its userType argument. Exam comments are found
 * through a FromJob text key built from the paper id. AddProblemComment writes one comment stamped
 * with the server's current time, DelProblemComment removes a batch of ids limited to one type,
 * and GetProblemAppraise picks the latest comment for each of several problems. Every method gets
 * its own database helper and keeps no state.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL.Util;

namespace Nature.DAL
{
    /// <summary>
    /// 题目评价
    /// </summary>
    public class ProblemCommentService
    {
        #region 查询题库题目评价

        /// <summary>
        /// 获取题目评价
        /// </summary>
        /// <param name="problemID"></param>
        /// <param name="userType"></param>
        /// <param name="limit"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<ProblemComment> GetProblemComment(int problemID, int userType, int limit, int start, out int count)
        {
            // A page holds at most limit rows. When start is above 0, the "not in" clause excludes
            // the ids of the first start rows in the same order; for example, start 10 and limit
            // 10 yield comments 11 to 20, newest first. With start 0 the clause is skipped and the
            // first page is returned.
            string sql = "select top " + limit + " CommentID,ProblemID,CommentDate,userID,Point,Comments,Type from problemcomments  where problemID=@problemID and Type=@Type ";
            if (start > 0)
            {
                sql += " and commentid not in (select top " + start + " commentid from problemcomments where problemID=@problemID and Type=@Type order by CommentDate desc) ";
            }
            sql += "order by CommentDate desc";
            //获取总记录数
            string sSqlCount = "select count(*) from problemcomments where problemID=@problemID and Type=@Type";

            IDBHelper impl = DBUtil.GetInstance();
            DbParameter[] dbParam = new DbParameter[]{impl.MakeInParam("problemID",problemID)
                                                    ,impl.MakeInParam("Type",userType)};
            // count is the total for this problem and type regardless of paging. The same
            // two-parameter array serves both the count query and the page query.
            count = Convert.ToInt32(impl.ExecuteScalar(sSqlCount, dbParam));

            DataTable dt = new DataTable();
            impl.Fill(dt, sql, dbParam);

            List<ProblemComment> listPa = new List<ProblemComment>();
            foreach (DataRow dr in dt.Rows)
            {
                ProblemComment pc = new ProblemComment();
                pc.CommentID = Convert.ToInt32(dr["CommentID"]);
                pc.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                pc.CommentDate = Convert.ToDateTime(dr["CommentDate"]);
                pc.UserID = Convert.ToInt32(dr["userID"]);
                pc.Point = Convert.ToInt32(dr["Point"]);
                pc.Comments = Convert.ToString(dr["Comments"]);
                pc.Type = Convert.ToInt32(dr["Type"]);

                listPa.Add(pc);
            }
            return listPa;
        }


        /// <summary>
        /// 获取考试题目评价（试卷——评语）
        /// </summary>
        /// <param name="paperid">考试Id</param>
        /// <returns></returns>
        public static DataTable GetProblemCommentsByPaperID(int paperid)
        {
            IDBHelper impl = DBUtil.GetInstance();
            // Returns the raw table with problemid, userid, comments, name and chinesename. Rows
            // whose comments are NULL are dropped, and the inner join also drops results whose
            // student has no userinfo row.
            string sql = "select tr.problemid,u.userid,tr.comments,u.name,u.chinesename from testresults tr inner join userinfo u on u.userid=tr.studentuserid ";
            sql += " where paperID=@paperID and comments is not null";

            DataTable dt = new DataTable();
            impl.Fill(dt, sql, impl.MakeInParam("paperID", paperid));
            return dt;
        }


        /// <summary>
        /// 获取试卷的评语、评分列表
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentuserid"></param>
        /// <returns></returns>
        public static List<ProblemComment> GetProblemExamComment(int paperid, int studentuserid)
        {
            // Comments for an exam are matched on the FromJob text "paper_" plus the paper id,
            // together with the student's user id. For example, paper 42 gives "paper_42".
            string sql = "select * from ProblemComments where FromJob=@FromJob and userID=@userID";

            IDBHelper impl = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            impl.Fill(dt, sql, impl.MakeInParam("FromJob", "paper_" + paperid), impl.MakeInParam("userID", studentuserid));

            List<ProblemComment> listPa = new List<ProblemComment>();
            foreach (DataRow dr in dt.Rows)
            {
                ProblemComment pc = new ProblemComment();
                pc.CommentID = Convert.ToInt32(dr["CommentID"]);
                pc.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                pc.CommentDate = Convert.ToDateTime(dr["CommentDate"]);
                pc.UserID = Convert.ToInt32(dr["userID"]);
                pc.Point = Convert.ToInt32(dr["Point"]);
                pc.Comments = Convert.ToString(dr["Comments"]);
                pc.Type = Convert.ToInt32(dr["Type"]);

                listPa.Add(pc);
            }
            return listPa;
        }

        /// <summary>
        /// 添加题目评价
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        public static bool AddProblemComment(ProblemComment pc)
        {
            // CommentDate comes from the server's getdate(), so any date in the model is ignored.
            // FromJob and Comments pass through DBUtil.GetNull before they are bound.
            string sql = "insert into problemcomments(ProblemID,FromJob,CommentDate,userID,Point,Comments,Type) values(@ProblemID,@FromJob,getdate(),@userID,@Point,@Comments,@Type)";

            IDBHelper impl = DBUtil.GetInstance();
            DbParameter[] dbParam = new DbParameter[]{
                impl.MakeInParam("ProblemID",pc.ProblemID),
                impl.MakeInParam("FromJob", DBUtil.GetNull(pc.FromJob)),
                impl.MakeInParam("userID",pc.UserID),
                impl.MakeInParam("Point",pc.Point),
                impl.MakeInParam("Comments",DBUtil.GetNull(pc.Comments)),
                impl.MakeInParam("Type",pc.Type)
            };
            // True when a row was inserted.
            if (impl.ExecuteNonQuery(sql, dbParam) > 0)
            {
                return true;
            }
            return false;
        }



        #endregion

        #region 资源管理花名册

        /// <summary>
        /// 根据id批量删除评论
        /// </summary>
        /// <param name="Commentids"></param>
        /// <returns></returns>
        public static bool DelProblemComment(string Commentids, int type)
        {
            // Only comments whose id is in the checked list and whose type equals the given type
            // are deleted, so ids of another type stay. True when at least one row was removed.
            string SqlStr = "Delete problemcomments where Commentid in (" + DALUtil.CheckIntArray(Commentids) + ") and type=@type ";
            IDBHelper impl = DBUtil.GetInstance();
            if (impl.ExecuteNonQuery(SqlStr, impl.MakeInParam("type", type)) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 评价
        /// <summary>
        /// 获取评论(获取一条返回最新的一条)
        /// </summary>
        /// <param name="problemIDs"></param>
        /// <returns></returns>
        public static DataTable GetProblemAppraise(string problemIDs)
        {
            // Returns one latest comment per requested problem; on equal dates the higher comment id
            // is taken.
            string sql = "select * from problemcomments p where p.problemid in(" + DALUtil.CheckIntArray(problemIDs) + ") and p.commentid = ( ";
            // The correlated subquery runs for each outer row using that row's problemid, so a
            // requested problem with no comments produces no row. The table is filled without
            // parameters because the ids are written into the SQL text.
            sql += "select top 1 commentid from problemcomments where problemid=p.problemid order by commentdate desc, commentid desc) ";

            IDBHelper impl = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            impl.Fill(dt, sql);

            return dt;
        }

        #endregion
    }
}
