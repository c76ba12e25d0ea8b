/*
 * Static business layer for per-user problem records. Every method forwards its arguments
 * unchanged to the same-named static method on USERPROBLEMService and returns its result as is,
 * holding no state and doing no validation. Parameter order differs between methods: userID comes
 * first in most, but favoriteID comes first in GetproblemCountByMarkID and CencelFavoriteType, so
 * callers must follow each signature.
 */
namespace Nature.BLL
{
    using Nature.DAL;
    using Nature.Model;
    using System.Collections.Generic;

    public class USERPROBLEMManager
    {
        public static List<USERPROBLEM> GetAllUserProblems()
        {
            return USERPROBLEMService.GetAllUserProblems();
        }

        public static List<USERPROBLEM> GetUserProblemsByuserID(int userID)
        {
            return USERPROBLEMService.GetUserProblemsByuserID(userID);
        }

        public static USERPROBLEM GetAnswerByID(int userid, int problemid)
        {
            return USERPROBLEMService.GetAnswerByID(userid, problemid);
        }

        public static List<int> GetUserProblemIDs(int userID, int FavoriteID)
        {
            return USERPROBLEMService.GetUserProblemIDs(userID, FavoriteID);
        }

        public static int GetproblemCountByMarkID(int favoriteID, int userID)
        {
            return USERPROBLEMService.GetproblemCountByMarkID(favoriteID, userID);
        }

        public static bool SetFavoriteType(int userID, int problemID, int favoriteID)
        {
            return USERPROBLEMService.SetFavoriteType(userID, problemID, favoriteID);
        }

        public static bool SetDescription(int userID, int problemID, int point, string description)
        {
            return USERPROBLEMService.SetDescription(userID, problemID, point, description);
        }

        /// <summary>
        /// Returns a string straight from the service, unlike the bool results of the other update
        /// methods.
        /// </summary>
        public static string ProblemUnMarked(int userid, int problemid)
        {
            return USERPROBLEMService.ProblemUnMarked(userid, problemid);
        }

        public static bool DelUserPermission(int userID, int problemid)
        {
            return USERPROBLEMService.DelUserPermission(userID, problemid);
        }

        public static bool CencelFavoriteType(int favoriteID, int userID, List<int> problemList)
        {
            return USERPROBLEMService.CencelFavoriteType(favoriteID, userID, problemList);
        }

        /// <summary>
        /// Takes two favorite-type IDs and no user ID; both reach the service unchanged.
        /// </summary>
        public static bool DelFavoriteType(int oldFavoriteID, int newFavoriteID)
        {
            return USERPROBLEMService.DelFavoriteType(oldFavoriteID, newFavoriteID);
        }
    }
}
