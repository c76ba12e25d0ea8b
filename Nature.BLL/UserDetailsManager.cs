/*
 * Handles user extended attributes in the business layer. Every method passes its arguments
 * unchanged to the matching UserDetailsService method and returns that method's result.
 */
using System.Collections.Generic;
using System.Data;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 用户扩展属性业务逻辑类
    /// </summary>
    public partial class UserDetailsManager
    {
        /// <summary>
        /// Returns the field definitions that belong to one branch group.
        /// </summary>
        public static List<UserDetailFields> GetUserDetailFieldsByBranchGroupID(int branchGroupID)
        {
            return UserDetailsService.GetUserDetailFieldsByBranchGroupID(branchGroupID);
        }

        public static DataTable GetUserDetail(int userID)
        {
            return UserDetailsService.GetUserDetail(userID);
        }

        /// <summary>
        /// Returns details keyed by int, the same shape that SaveUserDetails accepts, so a read,
        /// edit and save round trip needs no conversion.
        /// </summary>
        public static Dictionary<int, string> GetUserDetails(int userID)
        {
            return UserDetailsService.GetUserDetails(userID);
        }

        public static bool SaveUserDetails(int userID, Dictionary<int, string> details)
        {
            return UserDetailsService.SaveUserDetails(userID, details);
        }

        /// <summary>
        /// The two overloads save a single value, found either by field name or by field ID; the
        /// boolean comes from the service.
        /// </summary>
        public static bool SaveUserDetail(int userID, string name, string value)
        {
            return UserDetailsService.SaveUserDetail(userID, name, value);
        }

        public static bool SaveUserDetail(int userID, int fieldID, string value)
        {
            return UserDetailsService.SaveUserDetail(userID, fieldID, value);
        }
    }
}
