/*
 * Static pass-through layer for a user's favorite types. Each method forwards its arguments
 * unchanged to the matching static method on USERFAVORITETYPEService and returns that result as
 * is. It holds no state and does no checking, so any validation or error handling lives in the
 * service.
 */
namespace Nature.BLL
{
    using Nature.DAL;
    using Nature.Model;
    using System.Collections.Generic;

    public class USERFAVORITETYPEManager
    {
        public static List<USERFAVORITETYPE> GetFavoriteTypes(int userID)
        {
            return USERFAVORITETYPEService.GetFavoriteTypes(userID);
        }

        public static USERFAVORITETYPE GetFavoriteTypeByID(int favoriteID)
        {
            return USERFAVORITETYPEService.GetFavoriteTypeByID(favoriteID);
        }

        public static int AddType(string name, string color, int userID)
        {
            return USERFAVORITETYPEService.AddType(name, color, userID);
        }

        public static bool ModifyType(int typeID, string typeName, string color)
        {
            return USERFAVORITETYPEService.ModifyType(typeID, typeName, color);
        }

        /// <summary>
        /// ID is taken as a string, unlike the int IDs used by the other methods here, and is
        /// passed on without conversion.
        /// </summary>
        public static bool CheckMarkName(string typeName, string ID, int userID)
        {
            return USERFAVORITETYPEService.CheckMarkName(typeName, ID, userID);
        }

        public static bool DelType(int favoriteID)
        {
            return USERFAVORITETYPEService.DelType(favoriteID);
        }
    }
}
