/*
 * Handles syllabus operations for the business layer. Each method hands its arguments unchanged to
 * the SYSLLABUSService method of the same name and returns that result. Nothing here caches or
 * validates, and no method adds steps of its own. Records are addressed by a subject id, a content
 * id or both.
 */
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;
namespace Nature.BLL
{
    public class SYSLLABUSManager
    {
        public static List<SYSLLABUS> GetAllSyllabus()
        {
            return SYSLLABUSService.GetAllSyllabus();
        }
        public static List<SYSLLABUS> GetSyllabusByConID(int conid)
        {
            return SYSLLABUSService.GetSyllabusByConID(conid);
        }
        public static List<SYSLLABUS> GetSyllabusBySubID(int subid)
        {
            return SYSLLABUSService.GetSyllabusBySubID(subid);
        }
        public static bool AddSyllabus(SYSLLABUS sys)
        {
            return SYSLLABUSService.AddSyllabus(sys);
        }
        public static bool DelSyllabusByConID(int contentid)
        {
            return SYSLLABUSService.DelSyllabusByConID(contentid);
        }
        public static bool DelSyllabusBySubID(int subjectid)
        {
            return SYSLLABUSService.DelSyllabusBySubID(subjectid);
        }
        public static SYSLLABUS GetSyllabus(int subid, int conid)
        {
            return SYSLLABUSService.GetSyllabus(subid, conid);
        }
        /// <summary>
        /// Takes the content id together with both the old and the new subject id, so the caller
        /// must supply the current subject as well as its replacement.
        /// </summary>
        public static bool ModifySyllabus(int conid, int oldsubid, int newsubid)
        {
            return SYSLLABUSService.ModifySyllabus(conid, oldsubid, newsubid);
        }
        /// <summary>
        /// There are two GetTime overloads: this one narrows by subject and content id, the one
        /// below by content id alone.
        /// </summary>
        public static string GetTime(int subid, int conid)
        {
            return SYSLLABUSService.GetTime(subid, conid);
        }
        /// <summary>
        /// 根据内容获取对应时间
        /// </summary>
        /// <param name="conid">内容ID</param>
        /// <returns>时间</returns>
        public static string GetTime(int conid)
        {
            return SYSLLABUSService.GetTime(conid);
        }
        /// <summary>
        /// contentids is a single string passed through untouched, so its list format is whatever
        /// the service parses.
        /// </summary>
        public static bool DelSyllabus(string contentids, int subjectid)
        {
            return SYSLLABUSService.DelSyllabus(contentids, subjectid);
        }
        public static bool UpdateSyllabus(int conid, int subid, string times)
        {
            return SYSLLABUSService.UpdateSyllabus(conid, subid, times);
        }
    }
}
