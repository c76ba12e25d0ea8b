/*
 * Reads and changes rows of the RolesRights table, which pairs role IDs with right IDs. Each
 * static method gets a helper from DBUtil.GetInstance() and runs one SQL statement. Reads either
 * fill a DataTable or use a data reader, and they map columns by position. Writes turn the
 * affected-row count into a bool. The class keeps no fields, so the calls do not depend on each
 * other or on their order.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

using Nature.DAL.Util;
using Nature.Model;

namespace Nature.DAL
{
	public class RolesRightsService
	{
        /// <summary>
        /// Returns every role-right pair, or an empty list when the table has no rows.
        /// </summary>
        public static List<RolesRights> GetAllRolePermission()
        {
            string strSql = "select RoleID,RightID from RolesRights";
           
            List<RolesRights> roleRightList = new List<RolesRights>();

            IDBHelper db = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            
            db.Fill(dt, strSql);

            foreach (DataRow dr in dt.Rows)
            {
                RolesRights rr = new RolesRights();
                // Columns are read by position in select order: index 0 is RoleID and index 1 is
                // RightID, which is stored in RightItemID.
                rr.RoleID = Convert.ToInt32(dr[0]);
                rr.RightItemID = Convert.ToInt32(dr[1]);

                roleRightList.Add(rr);
            }

            return roleRightList;
        }

        public static List<int> GetPermissionIDsByroleIDs(string roleIDs)
        {
            // roleIDs is a list of role IDs that goes through DALUtil.CheckIntArray before being
            // joined into the IN clause. Because of distinct, a right held by several roles
            // appears once: with roles 1 and 2 both holding right 5, the result contains 5 a
            // single time.
            string strSql = "select distinct RightID from RolesRights where RoleID in (" + DALUtil.CheckIntArray(roleIDs) + ")";

            List<int> rightIDs = new List<int>();

            IDBHelper db = DBUtil.GetInstance();

            DataTable dt = new DataTable();

            db.Fill(dt, strSql);

            foreach (DataRow dr in dt.Rows)
            {
                rightIDs.Add(Convert.ToInt32(dr[0]));
            }

            return rightIDs;
        }

        /// <summary>
        /// Returns the pair only if that exact role and right are linked, otherwise null. Only the
        /// first row read is used.
        /// </summary>
        public static RolesRights GetRolePermission(int roleID,int permissionID)
        {
            string strSql = "select RoleID,RightID from RolesRights where RoleID = @RoleID and RightID = @RightID";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] dbParams = new DbParameter[]
            {
                db.MakeInParam("RoleID",roleID),
                db.MakeInParam("RightID",permissionID)
            };
            using (IDataReader idr = db.ExecuteReader(strSql, dbParams))
            {
                if (idr.Read())
                {
                    RolesRights rr = new RolesRights();

                    rr.RoleID = Convert.ToInt32(idr[0]);
                    rr.RightItemID = Convert.ToInt32(idr[1]);

                    idr.Close();
                    idr.Dispose();

                    return rr;
                }
                else
                {
                    idr.Close();
                    idr.Dispose();
                    return null;
                }
            }
        }

        public static bool AddRolePermission(int roleID, int rightID)
        {
            string strSql = "insert into RolesRights (RoleID,RightID) values (@RoleID,@RightID)";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] dbParams = new DbParameter[]
            {
                db.MakeInParam("RoleID",roleID),
                db.MakeInParam("RightID",rightID)
            };
            // True when at least one row was inserted.
            if (db.ExecuteNonQuery(strSql, dbParams) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool DelRolePermission(int roleID, int rightID)
        {
            // The parameter is named "roleID" to match @roleID in this statement.
            string strSql = "delete from RolesRights where RoleID = @roleID and RightID = @RightID";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] dbParams = new DbParameter[]
            {
                db.MakeInParam("roleID",roleID),
                db.MakeInParam("RightID",rightID)
            };
            if (db.ExecuteNonQuery(strSql, dbParams) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes every right linked to the role. It returns false both when nothing matched and
        /// when no row was deleted, so a role that had no rights also gives false.
        /// </summary>
        public static bool DelRolePermissionByRoleID(int roleID)
        {
            string strSql = "delete from RolesRights where RoleID = @roleID";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] dbParams = new DbParameter[]
            {
                db.MakeInParam("roleID",roleID)
            };
            if (db.ExecuteNonQuery(strSql, dbParams) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
