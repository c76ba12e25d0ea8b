/*
 * Grants course enrolments to users based on their paid orders in a separate sales database. DoJob
 * is the entry point: it loads the "Plugin" connection into the static fields and dispatches by
 * job name. SyncCourseFromOrder reads the users, queries each one's orders through a helper built
 * from the "Sale" connection, and matches order item names to course codes. It then reports
 * unmatched items either through the HTTP response and session or through the console.
 */
using System;
using System.Data;
using Nature.DAL.Util;
using System.Collections.Generic;
using Nature.Common;
using Nature.Model;
using Nature.BLL;

namespace Nature.Plugin
{
    public class ValleVelPlugin : IExamPlugin
    {
        /// <summary>
        /// Static, so these values are shared by all instances. DoJob and SyncCourseFromOrder both
        /// overwrite ProviderName.
        /// </summary>
        public static string ConnectionString = string.Empty;
        public static string ProviderName = string.Empty;

        /// <summary>
        /// Returns false for any job name other than "SyncCourseFromOrder".
        /// </summary>
        public bool DoJob(string jobName, params object[] args)
        {
            var pluginConnection = System.Configuration.ConfigurationManager.ConnectionStrings["Plugin"];
            if (pluginConnection != null)
            {
                ConnectionString = pluginConnection.ConnectionString;
                ProviderName = pluginConnection.ProviderName;
            }
            switch (jobName)
            {
                case "SyncCourseFromOrder":
                    return SyncCourseFromOrder(args);
                default:
                    return false;
            }

        }
        /// <summary>
        /// Uses type 0, which writes unmatched items to the HTTP response as they are found.
        /// </summary>
        [Obsolete]
        public bool SyncCourseFromOrder(params object[] args)
        {

            return SyncCourseFromOrder(0, args);
        }
        /// <summary>
        /// When args has at least one item, only the user whose code equals args[0] is processed.
        /// Otherwise, the method processes every unlocked user whose code matches the fixed
        /// ten-character pattern and who holds a positive role directly or through a group.
        /// </summary>
        [Obsolete]
        public bool SyncCourseFromOrder(int type, params object[] args)
        {
            try
            {

                IDBHelper curTypedDB = DBUtil.GetInstance();
                string queryUserOrderSql = "select USERID,UserCode,name,CHINESENAME from USERINFO";
                if (args.Length != 0)
                {
                    queryUserOrderSql = queryUserOrderSql + " where usercode=@usercode";
                }
                else
                {
                    queryUserOrderSql += " where usercode like '[0-9][0-9][0-1][0-9][0][0-9][0-9][0-9][0-9][0-9]'  and locked=0   and( userid in (select userid from userrole where roleid > 0) or userid in (select userid from groupuser gu inner join grouprole gr on gu.groupid=gr.groupid where gr.roleid>0)   )";
                }
                DataTable dt = new DataTable();
                if (args.Length != 0)
                {
                    string usercode = args[0].ToString();
                    curTypedDB.Fill(dt, queryUserOrderSql, curTypedDB.MakeInParam("usercode", usercode));
                }
                else
                {
                    curTypedDB.Fill(dt, queryUserOrderSql);
                }
                List<COURSE> allCourses = Nature.BLL.COURSEManager.GetAllCourses();
                List<string> missingNames = new List<string>();

                foreach (DataRow dr in dt.Rows)
                {
                    // The sales connection is read again for each user row. If "Sale" is not
                    // configured, the helper gets an empty connection string and the provider left
                    // by DoJob.
                    string connectionString = "";
                    var saleConnection = System.Configuration.ConfigurationManager.ConnectionStrings["Sale"];
                    if (saleConnection != null)
                    {
                        connectionString = saleConnection.ConnectionString;
                        ProviderName = saleConnection.ProviderName;
                    }

                    IDBHelper saleTypedDB = DBUtil.CreateInstance(ProviderName, connectionString);
                    // Only orders with status 1 or higher and active commodities are returned. The
                    // commodity name must begin with four characters: a letter or digit, then
                    // three digits.
                    string sql = "select c.CUSTOMERNUMBER,cm.COMMODITYNAME from customer c inner join [ORDER] o on c.CUSTOMERID =o.CUSTOMERID inner join ORDERDETAIL od on o.ORDERID=od.ORDERID inner join COMMODITY cm on cm.COMMODITYID =od.COMMODITYID where 1=1 and o.status>=1 and c.CUSTOMERNUMBER=@customernumber and cm.status=1 and substring(cm.COMMODITYNAME,1,4) like '[0-9A-Z][0-9][0-9][0-9]'";
                    DataTable orderTable = new DataTable();
                    saleTypedDB.Fill(orderTable, sql, saleTypedDB.MakeInParam("customernumber", dr["usercode"].ToString()));
                    foreach (DataRow orderRow in orderTable.Rows)
                    {
                        bool matched = false;
                        foreach (COURSE c in allCourses)
                        {
                            // The SQL guarantees that every commodity name has at least four
                            // characters, so Substring(0, 4) on it is in range. A course matches
                            // when its code has the same first four characters and its CreateID is
                            // 0. An order can match, and grant, several courses.
                            if (c.CourseCode.Length >= 4 && c.CourseCode.Substring(0, 4) == orderRow["COMMODITYNAME"].ToString().Substring(0, 4) && c.CreateID == 0)
                            {
                                matched = true;
                                CoursesUserManager.AddCourseUser_Admin(Convert.ToInt32(dr["userid"]), c.CourseID);
                                Logger.Log(Logger.LEVEL.Debug, "SyncCourseFromOrder", ("为" + dr["usercode"].ToString() + "授权课程" + c.CourseCode + ",courseID:" + c.CourseID));
                            }
                        }

                        if (!matched)
                        {
                            if (type == 0)
                            {
                                System.Web.HttpContext.Current.Response.Write("没有找到" + orderRow["COMMODITYNAME"] + "课程，无法授权!</br>");
                            }
                            else if (type == 1)//console
                            {
                                missingNames.Add(orderRow["COMMODITYNAME"].ToString());
                            }
                        }

                    }

                    foreach (COURSE c in allCourses)
                    {

                        // Every processed user is also enrolled in each course whose code starts
                        // with "0000" and whose CreateID is 0, whatever they ordered.
                        if (c.CourseCode.StartsWith("0000") && c.CreateID == 0)
                        {
                            CoursesUserManager.AddCourseUser_Admin(Convert.ToInt32(dr["userid"]), c.CourseID);

                        }

                    }
                }


                // The unmatched names for all users are stored together in the session when an
                // HTTP context exists; otherwise they are written to the console.
                if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Session != null)
                {
                    System.Web.HttpContext.Current.Session["COMMODITYNAME"] = missingNames;
                }
                else
                {
                    foreach (string missingName in missingNames)
                    {
                        Console.WriteLine("没有找到" + missingName + "课程，无法授权!");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop early and is only logged. The method still returns
                // true, so callers cannot detect a failed sync.
                Logger.Log(Logger.LEVEL.Error, "", ex.Message + ex.StackTrace);

            }
            return true;
        }
    }
}
