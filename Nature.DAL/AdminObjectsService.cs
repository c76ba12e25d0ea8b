/*
 * Reads and deletes rows of UserAdminObjects, which link a user to an administered object
 * identified by ObjectID and a Category string. One method lists what a user administers, one
 * lists the users for an object, and one removes a set of those links, each taking its own
 * IDBHelper from DBUtil.GetInstance.
 */
using System.Data;
using Nature.Model;
using Nature.DAL.Util;
using System.Data.Common;

namespace Nature.DAL
{
    public class AdminObjectsService
    {
        /// <summary>
        /// 获得管理的对象(资源组，模板类型,主题模板,皮肤模板,空间模板)
        /// </summary>
        public static DataTable GetAdminObjects(int userID)
        {
            IDBHelper db = DBUtil.GetInstance();
            DataTable table = new DataTable();
            // The inner join drops link rows whose user is absent from userinfo.
            string strSql = "select uao.ObjectID,uao.Category,uao.Settings from UserAdminObjects uao inner join userinfo u on uao.userid=u.userid where u.userid=@userid";
            db.Fill(table, strSql, new DbParameter[] { db.MakeInParam("userid", userID) });
            return table;
        }

        /// <summary>
        /// 得到管理员名称
        /// </summary>
        public static DataTable GetAdminUsers(int _objectid, string category)
        {
            IDBHelper db = DBUtil.GetInstance();
            DataTable table = new DataTable();
            string strSql = "select u.userid,u.name,u.chinesename from UserAdminObjects uao inner join userinfo u on uao.userid=u.userid where category=@category and objectid=@objectid";
            db.Fill(table, strSql, new DbParameter[] { db.MakeInParam("objectid", _objectid), db.MakeInParam("category", category) });
            return table;
        }

        /// <summary>
        /// 删除资源组管理员
        /// </summary>
        public static bool DeleteAdminUsers(int objectid, string category, string userids)
        {
            IDBHelper db = DBUtil.GetInstance();
            // A null or empty id list deletes nothing and returns false; otherwise the
            // comma-separated ids pass through DALUtil.CheckIntArray into the IN list, and true is
            // returned whatever number of rows was deleted.
            if (!string.IsNullOrEmpty(userids))
            {
                string strSql = "delete from UserAdminObjects where category=@category and objectid=@objectid and userid in (" + DALUtil.CheckIntArray(userids) + ")";
                db.ExecuteNonQuery(strSql, new DbParameter[] { db.MakeInParam("objectid", objectid), db.MakeInParam("category", category) });
                return true;
            }
            return false;
        }
    }
}
