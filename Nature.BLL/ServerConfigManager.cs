/*
 * Maintains the server configuration records and validates incoming server tokens. Add, modify,
 * delete, max-ID and table reads forward to ServerConfigService, while the server list is read
 * from the cache. CheckMasterServerTOKEN decides which expected serial number and token to compare
 * by looking at the configured ServerMode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nature.Model;
using Nature.DAL;
using Nature.Common;

namespace Nature.BLL
{
    /// <summary>
    /// 服务器配置管理类
    /// </summary>
    public class ServerConfigManager
    {
        /// <summary>
        /// 增加服务器配置
        /// </summary>
        /// <param name="id">服务器编码</param>
        /// <param name="url">SOAP服务器地址</param>
        /// <param name="capacity">容量</param>
        /// <param name="enabled">1启用/0禁用</param>
        /// <returns></returns>
        public static bool AddServerConfig(string id, string url, int capacity, int enabled)
        {
            return ServerConfigService.AddServerConfig(id, url, capacity, enabled);
        }

        /// <summary>
        /// 增加服务器配置
        /// </summary>
        /// <param name="id">服务器编码</param>
        /// <param name="url">SOAP服务器地址</param>
        /// <param name="capacity">容量</param>
        /// <param name="enabled">1启用/0禁用</param>
        /// <returns></returns>
        public static bool AddServerConfig(string id, string url, int capacity, int enabled,int status,string type)
        {
            // This overload also stores a status and a type, which the four-argument version does
            // not pass.
            return ServerConfigService.AddServerConfig(id, url, capacity, enabled, status, type);
        }

        /// <summary>
        /// 修改服务器配置
        /// </summary>
        /// <param name="id">服务器编码</param>
        /// <param name="url">SOAP服务器地址</param>
        /// <param name="capacity">容量</param>
        /// <param name="enabled">1启用/0禁用</param>
        public static bool ModifyServerConfig(string id, string url, int capacity, int enabled)
        {
            return ServerConfigService.ModifyServerConfig(id, url, capacity, enabled);
        }

        /// <summary>
        /// 修改服务器配置状态
        /// </summary>
        /// <param name="id">服务器编码</param>
        /// <param name="status">服务器使用状态(online,offline)</param>
        public static bool ModifyServerConfigStatus(string id, string status)
        {
            return ServerConfigService.ModifyServerConfigStatus(id, status);
        }

        
        /// <summary>
        /// 获取最大ID值
        /// </summary>
        /// <returns></returns>
        public static int GetMaxID()
        {
            return ServerConfigService.GetMaxID();
        }

        /// <summary>
        /// 获取服务器配置
        /// </summary>
        /// <returns></returns>
        public static List<ServerConfig> GetServerConfig()
        {
            // The list comes from CacheManager rather than the service, so it reflects whatever
            // the cache currently holds.
            return CacheManager.GetCache_ServerList();
        }
        
        /// <summary>
        /// 删除服务器配置信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool DeleteServerConfig(int id)
        {
            return ServerConfigService.DeleteServerConfig(id);
        }

        /// <summary>
        /// 获取服务器配置表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetServerConfigTable()
        {
            return ServerConfigService.GetServerConfigTable();
        }
        /// <summary>
        /// 检察主服务器的Token
        /// </summary>
        /// <param name="remote_serversn">主服务器的SN</param>
        /// <param name="token">主服务器的Token值</param>
        /// <returns></returns>
        public static bool CheckMasterServerTOKEN(string remote_serversn, string token)
        {
            string serverMode = ConfigManager.GetConfig("ServerMode");
            // The literal is placed first so a missing ServerMode does not throw. The comparison
            // is case-sensitive, so "Mirror" falls through to the final branch and is rejected.
            if ("mirror".Equals(serverMode))
            {
                //镜像服务器
               string mirrorSN = ConfigManager.GetConfig("MasterServerSN");
               string mirrorToken = ConfigManager.GetConfig("MasterServerTOKEN");
               // In mirror mode MasterServerSN must be configured, otherwise this call throws. A
               // serial number that does not match fails before the token is looked at.
               if (mirrorSN.Equals(remote_serversn))
               {
                   Logger.Log(Logger.LEVEL.DEBUG, "CheckMasterServerTOKEN", "调试：remote_serverSN:"+ remote_serversn +",mirrorSN:"+ mirrorSN);
                  // The caller's token is compared with the configured master token, so a null
                  // token with a matching serial number throws rather than returning false.
                  return token.Equals(mirrorToken);
               }
               else
               {
                   return false;
               }
            }
            else if ("slave".Equals(serverMode) || "master".Equals(serverMode) || string.IsNullOrEmpty(serverMode))
            {
                String mySN = BLLUtil.GetServerSN();
                String currentToken = ConfigManager.GetConfig("ServerTOKEN");
                // Both values must match. Example: a correct serial number with a wrong token
                // gives false and is logged.
                bool b = remote_serversn.Equals(mySN) && token.Equals(currentToken);
                if (!b)
                {
                    // On a mismatch the remote and local serial numbers are written at warning
                    // level. The token is not logged.
                    Logger.Log(Logger.LEVEL.WARNING, "CheckMasterServerTOKEN", "调试：remote_serverSN:" + remote_serversn + ",mirrorSN:" + mySN);
                }
                return b;
            }
            else
            {
                // Any other ServerMode value rejects every request.
                return false;
            }
        }

    }
}
