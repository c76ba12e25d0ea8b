/*
 * Forwards paper dictionary operations to PaperDictionaryService without caching or checks.
 * Entries are keyed by a Guid SN, which AddPaper returns and which the modify, status, delete and
 * origin-text calls take. Get can also look an entry up by integer paper ID. List queries page
 * their results and fill a count through an out parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public class PaperDictionaryManager
    {
        public static Guid AddPaper(PaperDictionary paperDic)
        {
            return  PaperDictionaryService.AddPaper(paperDic);
        }

        public static bool ModifyPaper(PaperDictionary paperDic)
        {
            return PaperDictionaryService.ModifyPaper(paperDic);
        }

        /// <summary>
        /// Sends only the problems string for the entry with this SN, whereas the other overload
        /// sends the whole PaperDictionary object.
        /// </summary>
        public static bool ModifyPaper(Guid sn, string problems)
        {
            return PaperDictionaryService.ModifyPaper( sn,   problems);
        }

        public static bool ModifyPaperStatus(Guid sn, int status)
        {
            return PaperDictionaryService.ModifyPaperStatus(  sn, status);
        }

        public static bool DeletePaper(Guid sn)
        {
            return PaperDictionaryService.DeletePaper(sn);
        }

        public static bool SaveOriginText(Guid sn, string strText)
        {
            return PaperDictionaryService.SaveOriginText(sn, strText);
        }

        /// <summary>
        /// The paging arguments come as limit then start here, but as start then limit in
        /// QueryOffLinePaper; swapping them still compiles because both are int. count is filled by
        /// the service.
        /// </summary>
        public static List<PaperDictionary> GetPaperDicationary(int courseID, Dictionary<string, string> searchParams, int limit, int start, out int count)
        { 
             return PaperDictionaryService.GetPaperDicationary(courseID, searchParams, limit, start, out  count);
        }

        /// <summary>
        /// 通过SN 获取 数据item
        /// </summary>
        public static PaperDictionary Get(Guid g)
        {
            return Nature.DAL.PaperDictionaryService.Get( g);
        }

        public static PaperDictionary Get(int paperid)
        {
            return Nature.DAL.PaperDictionaryService.Get( paperid);
        }

        public static System.Data.DataTable QueryOffLinePaper(int testModel, int start, int limit, out int count)
        {
            return Nature.DAL.PaperDictionaryService.QueryOffLinePaper(testModel, start, limit, out count);
        }

        public static int getPaperTotalProblems(int paperID)
        {
            return Nature.DAL.PaperDictionaryService.getPaperTotalProblems(paperID);
        }

        [Obsolete]
        public static System.Data.DataTable QueryOffLinePaper(int courseID, int userID, int testmodel, int start, int limit, out int count)
        {
            return Nature.DAL.PaperDictionaryService.QueryOffLinePaper(courseID, userID, testmodel, start, limit, out count);
        }
    }
}
