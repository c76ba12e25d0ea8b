/*
 * Reads and writes role rows in the RoleAdmin table and maps them to ROLEADMIN objects. Every
 * method is static and fetches its own IDBHelper from DBUtil.GetInstance, so no state is kept
 * between calls and the methods can be called in any order. Reads send nullable columns through
 * DBUtil.DB2Value with a default value, writes send optional values through DBUtil.GetNull, and
 * deletion is handed to the sp_drop_role stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using Nature.Model;
using Nature.Common;
using Nature.DAL.Util;

/*
 * 创建内容：角色权限类数据库操作
 */
namespace Nature.DAL {
    public class ROLEADMINService {

        /// <summary>
        /// 读取ROLE数据表中的值，
        /// </summary>
        /// <returns></returns>
        public static List<ROLEADMIN> GetAllRoles() 
        { 
            List<ROLEADMIN>  roles = new List<ROLEADMIN>();
            IDBHelper db = DBUtil.GetInstance();
            string sql = "select RoleID,RoleName,Permission,Description,BranchGroupID,CreateID,Created from RoleAdmin";
            DataTable dt = new DataTable();

            // Loads the whole table into memory and then builds one ROLEADMIN per row, so an empty
            // table gives an empty list rather than null. Only RoleID, RoleName, Description and
            // BranchGroupID are copied onto each object.
            db.Fill(dt, sql);
            foreach(DataRow dr in dt.Rows)
            {
                ROLEADMIN role = new ROLEADMIN();
                role.RoleID = Convert.ToInt32(dr["RoleID"]);
                role.RoleName=dr["RoleName"].ToString();
                
              
                // DataTable looks up column names without regard to case, so "description" finds
                // the Description column. A NULL description becomes an empty string, and a NULL
                // BranchGroupID becomes 0.
                role.Description=DBUtil.DB2Value(dr["description"],"").ToString();
				role.BranchGroupID=Convert.ToInt32(DBUtil.DB2Value(dr["BranchGroupID"],0));
                roles.Add(role);
            }
            return roles;
        }



        /// <summary>
        /// 根据角色id得到是角色表中一行数据，转化为一个role对象
        /// </summary>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public static ROLEADMIN GetRoleByID(int roleID)
        {
            string sql = "select  RoleID,RoleName,Permission,Description from RoleAdmin where RoleID = @roleID";
            IDBHelper db = DBUtil.GetInstance();
            // Columns are read by position, so their order must match the select list. The method
            // returns null when no row has this ID. A NULL Permission makes Convert.ToInt32 throw,
            // while a NULL Description becomes an empty string.
            using (IDataReader drPower = db.ExecuteReader(sql, db.MakeParameters("roleID", roleID)))
            {
                if (drPower.Read())
                {
                    ROLEADMIN role = new ROLEADMIN();
                    role.RoleID = Convert.ToInt32(drPower[0]);
                    role.RoleName = drPower[1].ToString();
                    role.Permission= Convert.ToInt32(drPower[2]);
                    role.Description = DBUtil.DB2Value(drPower[3], "").ToString();
                    drPower.Close();
                    drPower.Dispose();
                    return role;
                }
                else
                {
                    drPower.Close();
                    drPower.Dispose();
                    return null;
                   
                }
            }
        }
       
        /// <summary>
        /// 增加角色信息
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public static int AddRole(ROLEADMIN role)
        {
           
            string sql = "insert into ROLEADMIN " +
                "(RoleID,RoleName,Permission,Description,Created,CreateID,BranchGroupID) " +
                "values (@RoleID,@RoleName,@Permission,@Description,getdate(),@createID,@branchGroupID)";
            IDBHelper db = DBUtil.GetInstance();
             // The new ID is one more than the current largest RoleID, so a largest ID of 7 gives
             // 8. This value is inserted as RoleID and also returned to the caller, because the
             // result of the insert below is not used.
             int id=Convert.ToInt32(db.ExecuteScalar("select max(RoleID) from RoleAdmin"))+1;
            DbParameter[] dbps = { 
                                     db.MakeInParam("RoleID",id),
                                     db.MakeInParam("RoleName",role.RoleName),
                                     db.MakeInParam("Permission",role.Permission),
                                     db.MakeInParam("Description",DBUtil.GetNull(role.Description)),
                                     db.MakeInParam("createID",DBUtil.GetNull(role.CreateID)),
                                     db.MakeInParam("branchGroupID",DBUtil.GetNull(role.BranchGroupID))
                                 };
            db = DBUtil.GetInstance();
             db.ExecuteNonQuery(sql, dbps);
            return id;
        }

        /// <summary>
        /// 根据角色id删除角色信息，及角色关联信息
        /// </summary>
        /// <param name="roleID"></param> 
        /// <returns></returns>
        public static bool DelRole(int roleID)
        {

            // All of the removal work is done in sp_drop_role. This method turns any exception
            // into a logged error message and a false result, so callers get false rather than an
            // exception.
            try
            {
                string spName = "sp_drop_role";
                IDBHelper db = DBUtil.GetInstance();
                db.ExecuteProcedure(spName, db.MakeInParam("roleid", roleID));
                return true;
            }
            catch (Exception e)
            { 
                Logger.Log(Logger.LEVEL.ERROR, "COURSEService", e.Message);
                return false;
            }
            
        }

        /// <summary>
        /// 更新角色信息，
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public static bool ModifyRole(ROLEADMIN role)
        {
             //更新角色权限
            string sql = "";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] dbps;

            // For the Admin role and the role with ID -1, only Permission is changed. Their name
            // and description stay as stored, even if the object carries other values.
            if (role.RoleID == (int)ROLEINFO.ROLE.Admin||role.RoleID == -1) {

                sql = "update ROLEADMIN set Permission = @Permission where RoleID = @RoleID";
                dbps = new DbParameter[] { 	db.MakeInParam("RoleID", role.RoleID),
					                    db.MakeInParam("Permission", role.Permission)};
            }
            else {

                sql = "update ROLEADMIN set RoleName=@RoleName,Permission = @Permission,Description=@Description where RoleID = @RoleID";
                 dbps = new DbParameter[] { 	db.MakeInParam("RoleID", role.RoleID),
					                    db.MakeInParam("RoleName", role.RoleName),
					                    db.MakeInParam("Permission", role.Permission),
					                    db.MakeInParam("Description", DBUtil.GetNull(role.Description))};
			
            }
            // Returns true when at least one row matched RoleID, and false when none did, such as
            // for an unknown ID.
            int i = db.ExecuteNonQuery(sql, dbps);

            if (i > 0)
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
