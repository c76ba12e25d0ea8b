/*
 * Reads and saves a paper's PaperAnalyze record by forwarding to PaperAnalyzeService; saving
 * inserts or updates in one call.
 */
using Nature.DAL;
using Nature.Model;
namespace Nature.BLL
{
    public class PaperAnalyzeManager
    {
        public static PaperAnalyze GetPaperAnalyze(int paperid)
        {
            return PaperAnalyzeService.GetPaperAnalyze(paperid);
        }

        public static bool InsertOrModifyPaperAnalyze(PaperAnalyze Analyze)
        {
            return PaperAnalyzeService.InsertOrModifyPaperAnalyze(Analyze);
        }
    }
}
