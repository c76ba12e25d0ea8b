/*
 * Static business layer for user action logs. Queries and deletion pass their arguments unchanged
 * to USERLOGService. The InsertUserLog overloads build the stored description and parameter string
 * before calling WriteUserLog. The overload taking ActionParams fills the {0}, {1} slots of
 * action.Description, as declared in UserLogAction's templates, from ps.GetParams().
 */
namespace Nature.BLL
{
    using Nature.Common;
    using Nature.DAL;
    using Nature.Model;
    using System;
    using System.Collections.Generic;

    public class USERLOGManager
    {
        public static List<USERLOG> ReadUserLogs()
        {
            return USERLOGService.GetUserLogs();
        }

        public static USERLOG GetUserLoginLog(int userID)
        {
            return USERLOGService.GetUserLoginLog(userID);
        }

        public static List<USERLOG> GetUserLogsByIDs(string logIDs)
        {
            return USERLOGService.GetUserLogsByIDs(logIDs);
        }

        public static List<USERLOG> GetUserLogsByIDs(int[] logIDs)
        {
            return USERLOGService.GetUserLogsByIDs(logIDs);
        }

        public static List<int> GetLogIDs()
        {
            return USERLOGService.GetLogIDs();
        }

        public static List<int> GetLogIDs(int userID, DateTime? actionTimeBegin, DateTime? actionTimeEnd)
        {
            return USERLOGService.GetLogIDs(userID, actionTimeBegin, actionTimeEnd);
        }

        public static List<int> GetLogIDs(string iGroupIDs, int iUserID, string action, DateTime? startTime, DateTime? endTime, Dictionary<string, string> dicParam)
        {
            return USERLOGService.GetLogIDs(iGroupIDs, iUserID, action, startTime, endTime, dicParam);
        }

        public static bool InsertUserLog(int userID, DateTime actionTime, string IP, Action action, ActionParams ps)
        {
            // Stays empty when ps is null, so the log row then gets an empty parameter string.
            string paramStr = string.Empty;
            string description = action.Name;
            if (ps != null)
            {
                try
                {
                    // If a template's slot numbers exceed the supplied arguments, string.Format
                    // throws. The catch then logs the stack trace as a warning and keeps the raw
                    // template, so the entry is still written.
                    description = string.Format(action.Description, ps.GetParams());
                }
                catch (Exception exception)
                {
                    Logger.Log(Logger.LEVEL.WARNING, "UserLOGManager", exception.StackTrace);
                    description = action.Description;
                }
                paramStr = ps.ToString();
            }
            else
            {
                // Formats with a single empty string, so {0} becomes empty. A template using {1}
                // or higher, such as User_Delete's, throws here instead, and with no catch in this
                // branch the exception reaches the caller.
                description = string.Format(action.Description, "");
            }
            return USERLOGService.WriteUserLog(userID, actionTime, IP, action.Name, description, paramStr);
        }

        public static bool InsertUserLog(int userID, DateTime actionTime, string IP, Action action, string description)
        {
            // Stores the caller's description as given with an empty parameter string; only
            // action.Name is taken from action.
            return USERLOGService.WriteUserLog(userID, actionTime, IP, action.Name, description, "");
        }

        public static bool InsertUserLog(int userID, DateTime actionTime, string IP, Action action, string description, string paramStr)
        {
            return USERLOGService.WriteUserLog(userID, actionTime, IP, action.Name, description, paramStr);
        }

        public static bool DeleteUserLogs(string groupIDs, int userID, string action, DateTime? startDate, DateTime? endDate)
        {
            return USERLOGService.DeleteUserLogs(groupIDs, userID, action, startDate, endDate);
        }
    }
}
