/*
 * Stores a print-settings string per paper ID in PaperPrintSetting and uses the same table for
 * named templates marked IsTemplate=1. AddTemplate gives each new template the PaperID one below
 * the smallest existing template ID, starting at -1. Template lists combine shared templates from
 * the user's branch group with the user's own templates. Writers catch exceptions, log them
 * through Logger and return false instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Nature.DAL.Util;
using System.Data.Common;
using Nature.Common;
namespace Nature.DAL
{
    public class PaperPrintSettingService
    {
        /// <summary>
        /// 返回指定试卷的打印样式
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static string GetPaperPrintSetting(int paperid)
        {
            string sql = "select settings from PaperPrintSetting where PaperID=@paperid";
            IDBHelper helper = DBUtil.GetInstance();
            object result = helper.ExecuteScalar(sql, helper.MakeInParam("paperid", paperid));
            string settings = string.Empty;
            // A null result means no row exists. A DBNull value also converts to an empty string,
            // so both cases return "".
            if (result != null)
            {
                settings = Convert.ToString(result);
            }
            return settings;
        }

        /// <summary>
        /// 保存指定试卷的打印样式
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool SavePaperPrintSetting(int paperid,string settings)
        {
            // Runs as one batch: the row is updated if it exists and inserted otherwise, so
            // repeated saves keep a single row per PaperID.
            string sql = "if exists(select PaperID from PaperPrintSetting where PaperID=@paperid) \n   update PaperPrintSetting set Settings=@settings where PaperID=@paperid\nelse \n   insert into PaperPrintSetting(PaperID,Settings) values (@paperid,@settings)";
            IDBHelper helper = DBUtil.GetInstance();
            try
            {
                helper.ExecuteNonQuery(sql, helper.MakeInParam("paperid", paperid),helper.MakeInParam("settings",settings));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "PaperPrintSettingService:SavePaperPrintSetting", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 取得当前用户可用的样式集
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static Dictionary<int, string> GetTemplateList(int userID)
        {
            // The result is built in two passes: shared templates first, then the user's own
            // templates. On a PaperID clash the shared entry is kept.
            Dictionary<int, string> result = new Dictionary<int, string>();
            // Shared templates have no CreateID. Wrapping both sides in isnull(...,0) means a user
            // with no branch group sees the shared templates that also have none.
            string sql = "select PaperID,TemplateName from PaperPrintSetting where IsTemplate=1 and createid is null and  isnull(branchgroupid ,0)=(select isnull(branchgroupid,0) from userinfo where userid=" + userID + ")";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                result.Add(Convert.ToInt32(dr["PaperID"]), Convert.ToString(dr["TemplateName"]));
            }
            sql = @"select PaperID,TemplateName from PaperPrintSetting where IsTemplate=1 and CreateID=" + userID;
            helper = DBUtil.GetInstance();
            dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                int paperID = Convert.ToInt32(dr["PaperID"]);
                // Skips own templates whose PaperID the shared pass already added, so Add does not
                // meet a duplicate key.
                if (!result.ContainsKey(paperID))
                {
                    result.Add(paperID, Convert.ToString(dr["TemplateName"]));
                }
            }
            return result;
        }

        /// <summary>
        /// 添加样式
        /// </summary>
        /// <param name="name"></param>
        /// <param name="settings"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool AddTemplate(string name, string settings,int userID)
        {
            // The smallest template ID decides the next one. With templates at -1 and -3, the new
            // template gets -4.
            string sql = @"select min(PaperID) from PaperPrintSetting where IsTemplate=1";
            IDBHelper helper = DBUtil.GetInstance();
            object result = helper.ExecuteScalar(sql);
            int paperid = 0;
            // MIN over zero rows returns NULL, which arrives as DBNull, so the first template gets
            // -1.
            if (result == DBNull.Value)
            {
                paperid = -1;
            }
            else
            {
                paperid = Convert.ToInt32(result) - 1;
            }
            // CreateID is set to the creating user, so the template appears in that user's
            // own-template pass of GetTemplateList.
            sql = @"insert into PaperPrintSetting (PaperID,IsTemplate,TemplateName,settings,CreateID) values(@paperid,1,@name,@settings,@CreateID)";
            try
            {
                DbParameter[] para ={
                                        helper.MakeInParam("paperid",paperid),
                                        helper.MakeInParam("name",name),
                                        helper.MakeInParam("settings",settings),
                                        helper.MakeInParam("createid",userID)
                                    };
                helper.ExecuteNonQuery(sql, para);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "PaperPrintSettingService:AddTemplate", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 修改样式
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="name"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool UpdateTemplate(int paperid, string name, string settings)
        {
            // Matches by PaperID alone without checking IsTemplate, so any row with this ID is
            // renamed and overwritten.
            string sql = @"Update PaperPrintSetting set TemplateName=@name ,Settings=@settings where PaperID=@paperid";
            IDBHelper helper = DBUtil.GetInstance();
            try
            {
                helper.ExecuteNonQuery(sql, helper.MakeInParam("paperid", paperid), helper.MakeInParam("name", name), helper.MakeInParam("settings", settings));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "PaperPrintSettingService:UpdateTemplate", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 删除样式
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static bool DeletePaperPrintSettings(int paperid)
        {
            // Deletes the row whether or not it is a template, so this serves both paper settings
            // and templates.
            string sql = @"Delete from PaperPrintSetting where PaperID=@paperid";
            IDBHelper helper = DBUtil.GetInstance();
            try
            {
                helper.ExecuteNonQuery(sql, helper.MakeInParam("paperid", paperid));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "PaperPrintSettingService:DeletePaperPrintSettings", ex.Message);
                return false;
            }

        }

        /// <summary>
        /// 判断样式名称是否唯一
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsOnlyName(string name)
        {
            // Names are counted across all rows of the table, not only the current user's
            // templates.
            string sql = @"select count(*) from PaperPrintSetting where TemplateName=@name";
            IDBHelper helper = DBUtil.GetInstance();
            try
            {
                return Convert.ToInt32(helper.ExecuteScalar(sql, helper.MakeInParam("name", name)))<=0;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "PaperPrintSettingService:DeletePaperPrintSettings", ex.Message);
                // On a query error the name is reported as unique.
                return true;
            }
        }

    }
}
