/*
 * Passes calls through to SoldaZaService and returns DataTables: a template list filtered by a
 * string dictionary, the check items and the subjects.
 */
using System.Collections.Generic;
using System.Data;
using Nature.DAL.ZP;

namespace Nature.BLL.ZP
{
    public class SoldaZaManager
    {
        /// <summary>
        /// The para dictionary is forwarded untouched; SoldaZaService decides what its keys mean.
        /// </summary>
        public static DataTable GetSoldaZaTemplateList(Dictionary<string, string> para)
        {
            return SoldaZaService.GetSoldaZaTemplateList(para);
        }

        public static DataTable GetCheckItems()
        {
            return SoldaZaService.GetCheckItems();
        }

        public static DataTable GetSubjects()
        {
            return SoldaZaService.GetSubjects();
        }
    }
}
