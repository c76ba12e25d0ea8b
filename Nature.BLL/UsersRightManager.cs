/*
 * Gives the business layer entry points for per-user permission grants. Every method hands its
 * arguments unchanged to the matching UsersRightsService call and returns that result, adding no
 * caching, validation or logging.
 */
using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
    public class UsersRightManager
    {
        public static List<Nature.Model.UsersRights> GetAllUserPermission()
        {
            return Nature.DAL.UsersRightsService.GetAllUserPermission();
        }

        public static List<int> GetPermissionIDsByuserID(int userID)
        {
            return Nature.DAL.UsersRightsService.GetPermissionIDsByuserID(userID);
        }

        /// <summary>
        /// The meaning of the returned flag is set entirely by UsersRightsService.checkUserRights.
        /// </summary>
        public static bool checkUserRights(int userID)
        {
            return Nature.DAL.UsersRightsService.checkUserRights(userID);
        }

        public static Nature.Model.UsersRights GetUserPermission(int userID,int permissionID)
        {
            return Nature.DAL.UsersRightsService.GetUserPermission(userID,permissionID);
        }

        /// <summary>
        /// rightID is passed through as the permission ID; success or failure comes straight from
        /// the data layer.
        /// </summary>
        public static bool AddUserPermission(int userID,int rightID)
        {
            return Nature.DAL.UsersRightsService.AddUserPermission(userID,rightID);
        }

        public static bool DelUserPermission(int userID,int rightID)
        {
            return Nature.DAL.UsersRightsService.DelUserPermission(userID, rightID);
        }
    }
}
