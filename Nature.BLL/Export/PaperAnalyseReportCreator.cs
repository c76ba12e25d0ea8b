/*
 * Declares an internal class, PaperAnalyseReportCreator, that holds no members.
 */
using Nature.DAL.Util;
using Nature.DAL;
using Nature.Common;
using HtmlAgilityPack;

namespace Nature.BLL.Export
{
    class PaperAnalyseReportCreator
    {
    }
}
