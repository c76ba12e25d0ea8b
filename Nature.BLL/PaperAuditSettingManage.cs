/*
 * Manages the audit setting list and the per-paper audit records. Reads of the setting list come
 * from CacheManager, while the DataTable view and all writes go to PaperAuditSettingService. After
 * the database call, every setting write removes the cache entry under the key
 * list_PaperAuditSetting. Audit record calls bypass the cache entirely.
 */
using System.Collections.Generic;
using System.Data;
using Nature.Model;

namespace Nature.BLL
{
    public class PaperAuditSettingManage
    {
        public static List<PaperAuditSetting> GetPaperAuditSettingList()
        {
            return CacheManager.GetCache_PaperAuditSettingList();
        }

        public static DataTable GetPaperAuditSettingTable()
        {
            return Nature.DAL.PaperAuditSettingService.GetPaperAuditSettingTable();
        }

        public static bool InsertPaperAuditSetting(int auditID, string name)
        {
            // The cache removal runs after the write regardless of its boolean result; an
            // exception from the service skips it.
            var succeeded=Nature.DAL.PaperAuditSettingService.InsertPaperAuditSetting(auditID, name);
            CacheManager.Remove("list_PaperAuditSetting");
            return succeeded;
        }

        public static bool ModifyPaperAuditSetting(int auditID, string name)
        {
            var succeeded=Nature.DAL.PaperAuditSettingService.ModifyPaperAuditSetting(auditID, name);
            CacheManager.Remove("list_PaperAuditSetting");
            return succeeded;
        }

        public static bool DeletePaperAuditSetting()
        {
            var succeeded=Nature.DAL.PaperAuditSettingService.DeletePaperAuditSetting();
            CacheManager.Remove("list_PaperAuditSetting");
            return succeeded;
        }

        public static bool InsertpaperAuditRecord(int paperID, int AuditUserID, int beforeauditid, int auditID, string reason)
        {
            return Nature.DAL.PaperAuditSettingService.InsertpaperAuditRecord(paperID, AuditUserID, beforeauditid, auditID, reason);
        }
        /// <summary>
        /// Same as the five-argument overload, with an empty reason string.
        /// </summary>
        public static bool InsertpaperAuditRecord(int paperID, int AuditUserID,int beforeauditid, int auditID)
        {
            return Nature.DAL.PaperAuditSettingService.InsertpaperAuditRecord(paperID, AuditUserID,beforeauditid, auditID, "");
        }

        public static DataTable GetPaperAuditRecord(int paperID)
        {
            return Nature.DAL.PaperAuditSettingService.GetPaperAuditRecord(paperID);
        }
    }
}
