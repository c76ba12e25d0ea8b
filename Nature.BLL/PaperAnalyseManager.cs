/*
 * Groups the read and update calls behind paper analysis as static pass-throughs to
 * PaperAnalyseService. These cover answer counts per test arrangement or per paper, answer sheets,
 * a single student's answer sheet, user lookup by display name, and per-problem features. Nothing
 * is cached or transformed here, so null, empty and error results are whatever the service
 * returns. Members marked Obsolete still forward normally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nature.Model;
using Nature.Common;

namespace Nature.BLL
{
    public class PaperAnalyseManager
    {
        public static List<TestStudent> GetAnswerCount(int testArrangeid)
        {
            return Nature.DAL.PaperAnalyseService.GetAnswerCount(testArrangeid);
        }

        /// <summary>
        /// 根据PaperID获取试卷的学生回答情况
        /// </summary>
        public static List<TestStudent> GetAnswerCountByPaperID(int PaperID)
        {
            return Nature.DAL.PaperAnalyseService.GetAnswerCountByPaperID(PaperID);
        }

        /// <summary>
        /// The three GetAnswerSheets overloads select sheets by one paper ID, by one paper ID plus
        /// an isValid filter, or by a string of several paper IDs. The string is passed through
        /// unchanged, so its format is defined by the service.
        /// </summary>
        public static List<Answersheet> GetAnswerSheets(int paperid)
        {
            return Nature.DAL.PaperAnalyseService.GetAnswerSheets(paperid);
        }

        public static List<Answersheet> GetAnswerSheets(int paperid, bool isValid)
        {
            return Nature.DAL.PaperAnalyseService.GetAnswerSheets(paperid, isValid);
        }

        public static List<Answersheet> GetAnswerSheets(string paperIDs)
        {
            return Nature.DAL.PaperAnalyseService.GetAnswerSheets(paperIDs);
        }

        [Obsolete]
        public static CONTENT GetContentName(int problemid)
        {
            return Nature.DAL.PaperAnalyseService.GetContentName(problemid);
        }

        /// <summary>
        /// 通过显示姓名获取真实姓名
        /// </summary>
        public static USERINFO GetUserName(string name)
        {
            return Nature.DAL.PaperAnalyseService.GetUserName(name);
        }

        /// <summary>
        /// 获取学生试卷答题情况，显示在试卷分析报告页面上
        /// </summary>
        /// <param name="paperid">试卷ID</param>
        /// <param name="stuName">学生真实姓名/显示名称</param>
        public static Answersheet GetAnswer(int paperid, string stuName)
        {
            return Nature.DAL.PaperAnalyseService.GetAnswer(paperid, stuName);
        }

        /// <summary>
        /// 显示某个同学的试卷情况（选择最高分）
        /// </summary>
        [Obsolete]
        public static Answersheet GetTopScoreAnswer(int paperid, string stuName)
        {
            return Nature.DAL.PaperAnalyseService.GetTopScoreAnswer(paperid, stuName);
        }

        /// <summary>
        /// Both feature lookups take the problem IDs as one string; this one returns typed
        /// PROBLEMSFEATURES objects, while GetFeaturesByProblemIDs returns a DataTable instead.
        /// </summary>
        public static List<PROBLEMSFEATURES> GetFeaturebyProblemids(string problemids)
        {
            return Nature.DAL.PaperAnalyseService.GetFeaturebyProblemids(problemids);
        }

        /// <summary>
        /// 批量取出试题的特征
        /// </summary>
        public static DataTable GetFeaturesByProblemIDs(string problemIDs)
        {
            return Nature.DAL.PaperAnalyseService.GetFeaturesByProblemIDs(problemIDs);
        }

        /// <summary>
        /// Writes the diff and disc values for one problem together with the studentCount they
        /// belong to; the bool result comes from the service.
        /// </summary>
        public static bool UpdateFeaturesByProblemID(int problemid, double diff, double disc, int studentCount)
        {
            return Nature.DAL.PaperAnalyseService.UpdateFeaturesByProblemID(problemid, diff, disc, studentCount);
        }
    }
}
