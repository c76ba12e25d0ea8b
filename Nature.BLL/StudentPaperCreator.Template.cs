/*
 * Turns a paper design into paper XML: PAPERCreator draws problem IDs with their points, and
 * BuildPaperFromProblemDic renders that map.
 */
using Nature.BLL.TestGen;
using Nature.Common;
using Nature.Model;

namespace Nature.BLL
{
    public partial class StudentPaperCreator
    {
        /// <summary>
        /// 按试卷设计（模板）抽题，返回试卷 XML
        /// </summary>
        public static string CreatePaperByTemplate(PAPERDESIGN pd)
        {
            return StudentPaperCreator.BuildPaperFromProblemDic(PAPERCreator.CreatePaperByTemplate(pd));
        }

        /// <summary>
        /// 为一名考生按试卷设计单独抽一份试卷，返回试卷 XML
        /// </summary>
        public static string CreateRandomPaperByUserID(int studentUserID, PAPERDESIGN pd)
        {
            // The student ID only appears in the trace log; the draw itself is the same call as
            // CreatePaperByTemplate.
            Logger.Log(Logger.LEVEL.TRACE, "StudentPaperCreator.CreateRandomPaperByUserID",
                string.Format("按试卷设计{0}为考生{1}抽题", pd.PaperDesignID, studentUserID));
            return StudentPaperCreator.CreatePaperByTemplate(pd);
        }
    }
}
