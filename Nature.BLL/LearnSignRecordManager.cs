/*
 * Forwards sign-in record and sign project calls to LearnSignRecordService, adding only
 * convenience overloads that fill in default arguments.
 */
using System.Collections.Generic;
using System.Web.Mail;
using System.Web;
using Nature.DAL;
using Nature.Model;
using Nature.Common;
using System.Data;

namespace Nature.BLL
{
    public class LearnSignRecordManager
    {
        public static DataTable GetSignRecordList(Dictionary<string, string> dicParam,string groupID, int projectid, int limit, int start, out int count)
        {
            // Paged queries take limit before start, and count receives the service's total.
            return LearnSignRecordService.GetSignRecordList(dicParam, groupID, projectid, limit, start, out count);
        }

        public static DataTable GetSignRecordListByUser(int userID,string learnDateRange, int limit, int start, out int count)
        {
            return LearnSignRecordService.GetSignRecordListByUser(userID,learnDateRange, limit, start, out count);
        }

        public static DataTable GetSignProjectList(Dictionary<string, string> dicParam, int limit, int start, out int count)
        {
            return LearnSignRecordService.GetSignProjectList(dicParam, limit, start, out count);
        }

        public static DataTable GetSignRecordList(Dictionary<string, string> dicParam, string groupID, int projectid)
        {
            // This overload passes limit 0 and start 0 and discards count; what zero paging
            // returns is decided by the service.
            int count;
            return LearnSignRecordService.GetSignRecordList(dicParam, groupID, projectid, 0, 0, out count);
        }

        public static bool AddSignRecord(int userID,int projectID)
        {
            // Without a location, the record is saved with longitude and latitude both 0.
            return LearnSignRecordService.AddSignRecord(userID, projectID, 0, 0);
        }

        public static bool AddSignRecord(int userID, int projectID, float longitude, float latitude)
        {
            // The coordinates are floats passed through without range checks.
            return LearnSignRecordService.AddSignRecord(userID, projectID, longitude, latitude);
        }

        public static bool AddSignProject(string Name, string desc, int createid)
        {
            return LearnSignRecordService.AddSignProject(Name, desc, createid);
        }

        public static bool UpdateSignProject(int projectID, string name, string desc)
        {
            return LearnSignRecordService.UpdateSignProject( projectID, name, desc);
        }
        public static bool DelProject(int projectID)
        {
            return LearnSignRecordService.DelProject(projectID);
        }
    }
}
