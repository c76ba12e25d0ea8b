/*
 * Reads branch module settings from a cached list of all branches and falls back to
 * BranchModulesService on a miss, while the write path clears that cache.
 */
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public class BranchModulesManager
    {
        /// <summary>
        /// 返回分公司点点通配置
        /// </summary>
        /// <param name="BranchGroupID">分公司 groupID</param>
        /// <returns></returns>
        public static Branch_Modules GetBranchModules(int BranchGroupID)
        {
            // List.Find returns null when no branch has the given BranchGroupID.
            Branch_Modules bm = CacheManager.GetCache_ALLBranchs().Find(temp => temp.BranchGroupID ==BranchGroupID);
            if (null == bm)
            {
                // A miss clears the ALLBranchs entry, then this call answers from the service
                // directly without caching that answer here.
                CacheManager.Remove("ALLBranchs");
                return BranchModulesService.GetBranchModules(BranchGroupID);
            }
            return bm;
        }
        public static List<Branch_Modules> GetALLBranch()
        {
            // This read goes to the service and bypasses the cache.
            return BranchModulesService.GetALLBranch();

        }
        /// <summary>
        /// 修改分公司点点通配置
        /// </summary>
        /// <param name="BranchGroupID">分公司groupID</param>
        /// <param name="field">需修改名</param>
        /// <param name="enabled">是否开启</param>
        /// <returns></returns>
        public static bool ModifyBranchModules(int BranchGroupID, string field, int enabled)
        {
            // The cache is cleared before the write, so it is cleared even if the write fails.
            CacheManager.Remove("ALLBranchs");
            return BranchModulesService.ModifyBranchModules(BranchGroupID, field, enabled);
        }
    }
}
