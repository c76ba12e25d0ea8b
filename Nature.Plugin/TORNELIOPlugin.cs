/*
 * Inspects a view in an external database. DoJob reloads the provider and connection string from
 * the Plugin connection string entry into static fields, keeping the earlier values when the entry
 * is missing, and runs only the SyncUsers job. SyncUsers reads every row of view_xsjbxxb but uses
 * only the column list. It logs each column's name and .NET type at ERROR level and returns true
 * even after a logged failure.
 */
using System;
using System.Data;
using Nature.DAL.Util;
using Nature.Common;
using System.Configuration;

namespace Nature.Plugin
{
    public class TORNELIOPlugin : IExamPlugin
    {
        public static string ConnectionString = string.Empty;
        public static string ProviderName = string.Empty;

        #region IExamPlugin 成员

        public bool DoJob(string jobName, params object[] args)
        {
            ConnectionStringSettings css = ConfigurationManager.ConnectionStrings["Plugin"];
            if (css != null)
            {
                ConnectionString = css.ConnectionString;
                ProviderName = css.ProviderName;
            }

            if (jobName.Equals("SyncUsers"))
            {
                return SyncUsers(args);
            }
            return false;
        }

        public bool SyncUsers(params object[] args)
        {
            try
            {
                IDBHelper helper = DBUtil.CreateInstance(ProviderName,ConnectionString);
                string sql = "select * from view_xsjbxxb";
                DataTable table = new DataTable();
                helper.Fill(table, sql);
                // Row data is loaded but not read; only the schema is written to the log.
                foreach (DataColumn col in table.Columns)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "SyncUsers", col.ColumnName + "|" + col.DataType.ToString());
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LEVEL.ERROR, "TORNELIOPlugin.SyncUsers", e.Message + e.StackTrace);
            }
            return true;
        }

        #endregion
    }
}
