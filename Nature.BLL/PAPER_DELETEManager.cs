using System.Collections.Generic;

namespace Nature.BLL
{
    /// <summary>
    /// Recycle bin for deleted papers and paper packages. Every member forwards straight to
    /// DAL.PAPER_DELETEService.
    /// </summary>
    public class PAPER_DELETEManager
    {

        /// <summary>
        /// 获取单份试卷/试卷包列表
        /// </summary>
        /// <param name="start">开始</param>
        /// <param name="limit">限制</param>
        /// <param name="createid">创建者ID</param>
        /// <param name="paperCourse">试卷科目</param>
        /// <param name="branchGroupID">分支教科书版本ID</param>
        /// <param name="paperName">试卷/试卷包名称</param>
        /// <param name="count">总数</param>
        /// <returns></returns>
        public static List<Nature.Model.PAPER_DELETE> GetPAPER_DELETEList(int start, int limit, int createid, string paperCourse, int branchGroupID, string paperName, out int count)
        {
            // Argument order is start, then limit. count is returned through out, alongside the
            // requested page.
            return DAL.PAPER_DELETEService.GetPAPER_DELETEList(start, limit, createid, paperCourse, branchGroupID, paperName, out count);
        }

        /// <summary>
        /// 删除试卷
        /// </summary>
        /// <param name="paperID">id</param>
        /// <returns></returns>
        public static bool DelPAPER_DELETE(int paperID)
        {
            // RecoverPaper below is the way back into normal use, so the two actions are kept
            // apart.
            return DAL.PAPER_DELETEService.DelPAPER_DELETE(paperID);
        }

        /// <summary>
        /// 获取试卷列表
        /// </summary>
        /// <param name="paperIDs"></param>
        /// <returns></returns>
        public static List<Nature.Model.PAPER_DELETE> GetPAPER_DELETEList(string paperIDs)
        {
            // paperIDs is one string handed on unchanged; its format is whatever
            // DAL.PAPER_DELETEService parses.
            return DAL.PAPER_DELETEService.GetPAPER_DELETEList(paperIDs);
        }

        /// <summary>
        /// 恢复试卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static bool RecoverPaper(int paperID)
        {
            return DAL.PAPER_DELETEService.RecoverPaper(paperID);
        }
    }
}
