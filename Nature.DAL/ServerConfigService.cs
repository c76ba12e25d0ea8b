/*
 * Manages rows of the serverconfig table, where each server is keyed by its name column; the id
 * arguments of these methods are written to and matched against that column. Adds, edits and
 * deletes are single parameterized statements. The readers load the table and map rows into
 * ServerConfig objects, by default only those with Enabled equal to 1. GetMaxID reads every stored
 * name as an integer and returns the largest.
 */
namespace Nature.DAL
{
    using Nature.DAL.Util;
    using Nature.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    public class ServerConfigService
    {
        /// <summary>
        /// Shorter overload that registers a server with status 1 and type "mirror".
        /// </summary>
        public static bool AddServerConfig(string id, string url, int capacity, int enabled)
        {
            return AddServerConfig(id, url, capacity, enabled, 1, "mirror");
        }

        /// <summary>
        /// Writes all six columns in one insert and returns true when at least one row was
        /// affected.
        /// </summary>
        public static bool AddServerConfig(string id, string url, int capacity, int enabled, int status, string type)
        {
            string cmdText = "insert into serverconfig(name,url,capacity,enabled,status,[type]) values(@name,@url,@capacity,@enabled,@status,@type)";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[] { instance.MakeInParam("name", id), instance.MakeInParam("url", url), instance.MakeInParam("capacity", capacity), instance.MakeInParam("enabled", enabled), instance.MakeInParam("status", status), instance.MakeInParam("type", type) };
            if (instance.ExecuteNonQuery(cmdText, dbParameters) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool ModifyServerConfig(string id, string url, int capacity, int enabled)
        {
            string cmdText = "update serverconfig set url=@url,capacity=@capacity,enabled=@enabled where name=@name";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] parameteres = new DbParameter[] { instance.MakeInParam("name", id), instance.MakeInParam("url", url), instance.MakeInParam("capacity", capacity), instance.MakeInParam("enabled", enabled) };
            DataTable dt = new DataTable();
            instance.Fill(dt, cmdText, parameteres);
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Changes only the status column of the named server, leaving url, capacity and enabled
        /// untouched; false means no server had that name.
        /// </summary>
        public static bool ModifyServerConfigStatus(string id, string status)
        {
            string cmdText = "update serverconfig set status=@status where name=@name";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] parameteres = new DbParameter[] { instance.MakeInParam("name", id), instance.MakeInParam("status", status) };
            DataTable dt = new DataTable();
            if (instance.ExecuteNonQuery(cmdText, parameteres) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts each name to int and returns the largest, or 0 when the table is empty; a name
        /// that is not numeric makes Convert.ToInt32 throw. Example: names "3", "10" and "7" become
        /// 3, 10 and 7, sort to 3, 7, 10, and 10 is returned, whereas a text sort would have put
        /// "7" last.
        /// </summary>
        public static int GetMaxID()
        {
            string sqlStr = "select name from serverconfig ";
            List<int> maxIDS = new List<int>();
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlStr);
            foreach (DataRow row in dt.Rows)
            {
                int maxID = Convert.ToInt32(row["name"]);
                maxIDS.Add(maxID);
            }
            if (maxIDS.Count > 0)
            {
                // Sorting ascending puts the largest value at the last index, which is the element
                // read next.
                maxIDS.Sort();
                return maxIDS[maxIDS.Count - 1];
            }
            return 0;
        }

        /// <summary>
        /// With loadAll false the query gets where Enabled=1, so disabled servers are left out;
        /// with true every row is returned. InnerURL may be null and is given an empty-string
        /// fallback.
        /// </summary>
        public static List<ServerConfig> GetServerConfig(bool loadAll)
        {
            string sqlStr = " select * from serverconfig ";
            if (!loadAll)
            {
                sqlStr += " where Enabled=1";
            }
            IDBHelper helper = DBUtil.GetInstance();
            List<ServerConfig> listConfig = new List<ServerConfig>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlStr);
            foreach (DataRow row in dt.Rows)
            {
                ServerConfig server = new ServerConfig();
                server.Name = row["name"].ToString();
                server.Url = row["url"].ToString();
                server.InnerUrl = DBUtil.DB2Value(row["InnerURL"], "").ToString();
                server.CapaCity = Convert.ToInt32(row["capacity"]);
                server.Enabled = Convert.ToInt32(row["enabled"]);
                server.Status = row["Status"].ToString();
                server.Type = row["type"].ToString();
                listConfig.Add(server);
            }
            return listConfig;
        }

        /// <summary>
        /// The parameterless form returns only enabled servers.
        /// </summary>
        public static List<ServerConfig> GetServerConfig()
        {
            return GetServerConfig(false);
        }

        /// <summary>
        /// Returns all columns of every server, enabled or not, as an unmapped DataTable.
        /// </summary>
        public static DataTable GetServerConfigTable()
        {
            string sqlStr = " select *  from serverconfig ";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlStr);
            return dt;
        }

        /// <summary>
        /// Deletes by matching the integer id against the name column; true only when a row was
        /// removed.
        /// </summary>
        public static bool DeleteServerConfig(int id)
        {
            string cmdText = "delete serverconfig where name=@name";
            IDBHelper instance = DBUtil.GetInstance();
            if (instance.ExecuteNonQuery(cmdText, new DbParameter[] { instance.MakeInParam("name", id) }) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
