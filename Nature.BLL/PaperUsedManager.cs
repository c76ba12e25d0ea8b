using System;
using System.Collections.Generic;

namespace Nature.BLL
{
    /// <summary>
    /// Marked Obsolete, so every caller compiles with a warning. All members only forward to
    /// DAL.PaperUsedService without checks.
    /// </summary>
    [Obsolete]
    public class PaperUsedManager
    {
        /// <summary>
        /// 添加试卷使用记录
        /// </summary>
        /// <param name="pused"></param>
        /// <returns></returns>
        public static bool AddPaperUsed(Nature.Model.PaperUsed pused)
        {
            return DAL.PaperUsedService.AddPaperUsed(pused);
        }

        /// <summary>
        /// 获取试卷
        /// </summary>
        /// <param name="papersn"></param>
        /// <param name="limit"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<Nature.Model.PaperUsed> GetPaperUsed(Guid papersn, int limit, int start, out int count)
        {
            // The argument order is limit, then start, the reverse of PAPER_DELETEManager. count
            // is set through out, whatever the page size.
            return DAL.PaperUsedService.GetPaperUsed(papersn, limit, start, out count);
        }

        /// <summary>
        /// 获取试卷使用记录表
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataTable GetPaperUsedTable()
        {
            return DAL.PaperUsedService.GetPaperUsedTable();
        }

        /// <summary>
        /// 查询记录
        /// </summary>
        /// <param name="papersn"></param>
        /// <returns></returns>
        public static Nature.Model.PaperUsed GetPaperusedByPaperSn(Guid papersn)
        {
            return DAL.PaperUsedService.GetPaperusedByPaperSn(papersn);
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="pused"></param>
        /// <returns></returns>
        public static bool ModifyPaperused(Nature.Model.PaperUsed pused)
        {
            return DAL.PaperUsedService.ModifyPaperused(pused);
        }

        /// <summary>
        /// 删除试卷使用记录
        /// </summary>
        /// <param name="usedID"></param>
        /// <returns></returns>
        public static bool DeletePaperUsed(int usedID)
        {
            return DAL.PaperUsedService.DeletePaperUsed(usedID);
        }

        /// <summary>
        /// 按考试安排删除试卷使用记录
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <returns></returns>
        public static bool DeletePaperUsedByArrangeID(int testArrangeID)
        {
            // Removes records by exam arrangement rather than by a single record ID.
            return DAL.PaperUsedService.DeletePaperUsedByArrangeID(testArrangeID);
        }

        /// <summary>
        /// 获取试卷字典
        /// </summary>
        /// <param name="usedID"></param>
        /// <returns></returns>
        public static Nature.Model.PaperDictionary GetPaperDictionaryByPaperID(int usedID)
        {
            // The method name says paper ID, but the parameter is named usedID. It is passed
            // through unchanged.
            return DAL.PaperUsedService.GetPaperDictionaryByPaperID(usedID);
        }
    }
}
