/*
 * Passes account requests straight to AccountService, holding no state and adding no logic. It
 * covers one user's account, creating an account from an AccountChange, and a user's balance and
 * history as string pairs. It also covers a balance report filtered by search parameters, either
 * paged or in full.
 */
using System.Collections.Generic;
using System.Data;
using Nature.DAL;
using Nature.Model;


namespace Nature.BLL
{
    ///<summary>
    ///账户
    ///</summary>
    public class AccountManager
    {
        ///<summary>
        ///获取某用户信息
        ///</summary>
        public static Account GetAccount(int userID)
        {
            return AccountService.GetAccount(userID);
        }       
        /// <summary>
        /// 创建新用户的账户
        /// </summary>
        public static bool AddAccount(AccountChange ac)
        {
            return AccountService.AddAccount(ac);
        }
        /// <summary>
        /// 获取用户余额和全部经历
        /// </summary>
        public static Dictionary<string, string> GetAccountBalance(int userID)
        {
            return AccountService.GetAccountBalance(userID);
        }

        /// <summary>
        /// 获取账户余额统计
        /// </summary>
        public static DataTable GetAccountBalanceTable(int start, int limit, Dictionary<string, string> searchParams, out int count)
        {
            // start, limit and searchParams go to the service unchanged, and count receives the
            // total it reports. ExportAccountBalanceTable uses the same kind of filters without
            // paging.
            return AccountService.GetAccountBalanceTable(start, limit, searchParams, out count);
        }

        
        /// <summary>
        /// 导出账户余额明细
        /// </summary>
        public static DataTable ExportAccountBalanceTable(Dictionary<string, string> searchParams)
        {
            return AccountService.ExportAccountBalanceTable(searchParams);
        }
    }
}
