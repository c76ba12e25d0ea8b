/*
 * Routes problem-comment reads, inserts and deletions to ProblemCommentService with one call per
 * method, and returns the service's lists, tables, flags and out count untouched. The class keeps
 * no state, so its methods can be called independently and in any order.
 */
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;

using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public  class ProblemCommentManager
	{
        /// <summary>
        /// 获取试题评论
        /// </summary>
        /// <param name="problemID">试题ID</param>
        /// <param name="userType">1：兼职老师；2：学生；3：专职老师</param>
        /// <returns></returns>
        public static List<ProblemComment> GetProblemComment(int problemID, int userType, int limit, int start, out int count)
        { 
            // Takes limit before start, the reverse of the paged PracticeResultManager methods;
            // both are passed to the service in this order, so swapping them at a call site
            // changes the page without any error.
            return ProblemCommentService.GetProblemComment(problemID, userType, limit, start, out count);
        }
        /// <summary>
        /// 添加试题评论
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        public static bool AddProblemComment(ProblemComment pc)
        {
            return ProblemCommentService.AddProblemComment(pc);
        }
        /// <summary>
        /// 删除试题评论/批注/批改
        /// </summary>
        /// <param name="Commentids"></param>
        public static bool DelProblemComment(string Commentids, int type)
        {
            // Commentids is passed as a single string and type as an int; neither is parsed or
            // checked here.
            return ProblemCommentService.DelProblemComment(Commentids, type);
        }
        /// <summary>
        /// 获取试题的评价
        /// </summary>
        /// <param name="problemIDs"></param>
        /// <returns></returns>
        public static DataTable GetProblemAppraise(string problemIDs)
        {
            // problemIDs is likewise one string that is passed on without being split or checked.
            return ProblemCommentService.GetProblemAppraise(problemIDs);
        }

        /// <summary>
        /// 获取本次考试的试卷批注部分和改错笔记部分
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static List<ProblemComment> GetProblemExamComment(int paperid,int studentuserid)
        {
            // Both IDs are forwarded as given, and the comment list comes back from the service
            // unfiltered.
            return ProblemCommentService.GetProblemExamComment(paperid,studentuserid);
        }

        /// <summary>
        /// 获取本次考试的评价列表
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static DataTable GetProblemCommentsByPaperID(int paperid)
        {
            return ProblemCommentService.GetProblemCommentsByPaperID(paperid);
        }
       
		
	}
}
