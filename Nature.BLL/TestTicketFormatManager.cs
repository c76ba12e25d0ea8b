using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;
using Nature.Common;
namespace Nature.BLL
{
    /// <summary>
    /// 准考证格式管理类
    /// </summary>
    public class TestTicketFormatManager
    {
        /// <summary>
        /// 获得某答卷的准考证格式
        /// </summary>
        /// <param name="paperid">试卷编号</param>
        /// <returns>试卷形如“姓名X编号X考场号”</returns>
        public static Nature.Model.TestTicketFormat GetTestTicketFormat(int paperid)
        {
            // The result holds the label layout for one paper's tickets, such as name, number and
            // exam room joined by a separator.
            return TestTicketFormatService.GetTestTicketFormat(paperid);
        }

        /// <summary>
        /// 保存准考证格式
        /// </summary>
        /// <param name="paperid">试卷编号</param>
        /// <param name="ticketFormat">准考证格式, 形如“姓名X编号X考场号”</param>
        /// <param name="printCount">打印次数</param>
        /// <returns>保存成功与否</returns>
        public static bool SaveTestTicketFormat(int paperid, string ticketFormat, int printCount)
        {
            // printCount is saved with the layout and records how many copies are printed.
            return TestTicketFormatService.SaveTestTicketFormat(paperid, ticketFormat, printCount);
        }

        /// <summary>
        /// 查询所有模板名称信息
        /// </summary>
        /// <returns></returns>
        public static List<TestTicketFormat> GetTemplateList()
        {
            return TestTicketFormatService.GetTemplateList();
        }

        /// <summary>
        /// 添加模板
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ticketFormat"></param>
        /// <param name="printCount"></param>
        /// <returns></returns>
        public static int AddTemplate(string name, string ticketFormat, int printCount)
        {
            // Templates are formats saved under a name. IsOnlyName can be used to check the name
            // is free before adding.
            return TestTicketFormatService.AddTemplate(name, ticketFormat, printCount);
        }

        /// <summary>
        /// 更新模板名称
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="templateName"></param>
        /// <returns></returns>
        public static bool UpdateTemplate(int paperid, string templateName, string strTicketFormat, int iPrintCount)
        {
            // Despite the paperid name, the first argument identifies which stored format or
            // template record is updated.
            return TestTicketFormatService.UpdateTemplate(paperid, templateName, strTicketFormat, iPrintCount);
        }

        /// <summary>
        /// 删除准考证
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static bool DeleteTicketFormat(int paperid)
        {
            return TestTicketFormatService.DeleteTicketFormat(paperid);
        }

        /// <summary>
        /// 判断名称是否可用
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsOnlyName(string name)
        {
            return TestTicketFormatService.IsOnlyName(name);
        }

        /// <summary>
        /// 根据试卷编号查询试卷及个人信息
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static DataTable GetTestTicketPaperLabelValues(int paperID)
        {
            return TestTicketFormatService.GetTestTicketPaperLabelValues(paperID);
        }

        /// <summary>
        /// 查询考试安排人员个人信息
        /// </summary>
        /// <param name="arrangeIDs"></param>
        /// <returns></returns>
        public static DataTable GetTestTicketUserLabelValues(string arrangeIDs)
        {
            // arrangeIDs is one string holding several IDs, passed through as given.
            return TestTicketFormatService.GetTestTicketUserLabelValues(arrangeIDs);
        }

        /// <summary>
        /// 通过考试安排查询试卷，考试人员基本信息
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="arrangeIDs"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetLabelValuesByArrangeIDs(int paperID, string arrangeIDs, int start, int limit, out int count)
        {
            // Paged query: rows from start, at most limit rows, with count giving the full total
            // for the pager.
            return TestTicketFormatService.GetLabelValuesByArrangeIDs(paperID, arrangeIDs, start, limit, out count);
        }

        /// <summary>
        /// 通过分组查询试卷人员基本信息
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="groupIDs"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetLabelValuesByGroupIDs(int paperID, string groupIDs, int start, int limit, out int count)
        {
            // Same paging contract as the arrange-based query, but students are chosen by group
            // IDs instead.
            return TestTicketFormatService.GetLabelValuesByGroupIDs(paperID, groupIDs, start, limit, out count);
        }

        /// <summary>
        /// 通过试卷编号查询某试卷下所有用户信息
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="dicParams"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetLabelValuesByUserParams(int paperID, Dictionary<string, string> dicParams, int start, int limit, out int count)
        {
            // Filters in dicParams are handed to the data layer unchanged; which keys apply is
            // decided there.
            return TestTicketFormatService.GetLabelValuesByUserParams(paperID, dicParams, start, limit, out count);
        }

    }
}
