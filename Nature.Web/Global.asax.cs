/*
 * At application start, creates the database through a DBUtil connection that is closed even if
 * creation throws, then upgrades the schema once that connection is closed.
 */
using System;
using System.Web;
using Nature.DAL;
using Nature.DAL.Util;

namespace ASP
{
    /// <summary>
    /// Global.asax 的应用程序类：程序的启动。首次请求前建库、升级库结构。
    /// </summary>
    public class global_asax : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            IDBHelper db = DBUtil.GetInstance();
            try
            {
                DBUpdater.CreateDatabase(db);
            }
            finally
            {
                db.Close();
            }
            DBUpdater.UpgradeDatabase();
        }
    }
}
