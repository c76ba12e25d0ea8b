/*
 * Finds the course problem whose outline is closest to a given problem's: the search index
 * proposes candidates, and each of the first 20 is scored by edit distance divided by the longer
 * outline's length.
 */
using System;
using System.Collections.Generic;
using Nature.Common;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 相似试题检测
    /// </summary>
    public partial class SimilarityScanUtility
    {
        /// <summary>
        /// 在课程的试题索引中找与 details 最相近的试题，返回两者提纲的编辑距离占较长提纲的比例（0 为相同，1 为完全不同），
        /// matched 得到该试题的内容；没有相近试题时返回 1
        /// </summary>
        public static double GetSimilarity(string details, int courseID, ref string matched)
        {
            double min = 1.0;
            string outline = PROBLEMLoader.GetProblemHtmlOutLine(details);
            // With no outline there is nothing to compare, so the result is 1 and matched is left
            // untouched.
            if (string.IsNullOrEmpty(outline))
            {
                return min;
            }
            List<int> problemIDs;
            try
            {
                problemIDs = ProblemIndexManager.SearchSimilar(ProblemIndexManager.GetIndexesPath(), courseID, outline);
            }
            catch (Exception e)
            {
                //索引尚未建立
                Logger.Log(Logger.LEVEL.WARN, "SimilarityScanUtility.GetSimilarity", e.Message);
                // Any search failure is logged as a warning and treated as no match.
                return min;
            }
            //检索结果按相关度排列，只比较前 20 个
            for (int i = 0; i < problemIDs.Count && i < 20; i++)
            {
                PROBLEM problem = PROBLEMManager.GetProblem(problemIDs[i]);
                if (problem == null || string.IsNullOrEmpty(problem.Details))
                {
                    continue;
                }
                string outline2 = PROBLEMLoader.GetProblemHtmlOutLine(problem.Details);
                // The outline is non-empty here, so the divisor is at least 1; e.g. outlines of
                // length 8 and 10 at distance 2 give 0.2.
                double rate = Convert.ToDouble(EditDistance(outline, outline2)) / Math.Max(outline.Length, outline2.Length);
                // Strictly less than, so matched changes only for a score under 1 and a tie keeps
                // the earlier, higher-ranked candidate.
                if (rate < min)
                {
                    min = rate;
                    matched = problem.Details;
                }
            }
            return min;
        }
    }
}
