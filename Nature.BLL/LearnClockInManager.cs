/*
 * Forwards a user's learn clock-in reads and writes to LearnClockInService unchanged.
 */
using System.Collections.Generic;
using System.Web.Mail;
using System.Web;
using Nature.DAL;
using Nature.Model;
using Nature.Common;

namespace Nature.BLL
{
    public class LearnClockInManager
    {
        public static List<LearnClockIn> GetLearnClockInList(int userID)
        {
            return LearnClockInService.GetLearnClockInList(userID);
        }

        public static bool AddLearnClockIn(LearnClockIn clockIn)
        {
            return LearnClockInService.AddLearnClockIn(clockIn);
        }

        /// <summary>
        /// The date is given as separate year, month and day numbers rather than a DateTime.
        /// </summary>
        public static bool IsExists(int userID, int year,int month,int day)
        {
            return LearnClockInService.IsExists(userID, year, month, day);
        }

        public static int GetTotalDuring(int userID)
        {
            return LearnClockInService.GetTotalDuring(userID);
        }
    }
}
