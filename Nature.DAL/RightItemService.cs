/*
 * Maps rows of the RightItem table to RightItem models and answers which rights a user holds, all
 * through the IDBHelper from DBUtil.GetInstance. Rights form a two-level tree: Level 0 rows are
 * parents, and Level 1 rows point at a parent through ParentID. A user's rights are the union of
 * three sources: rights of roles held directly, rights of roles reached through the user's groups,
 * and rights in UsersRights. IsExistModuleRights, GetRightItem and GetRights each run that same
 * union with a different filter.
 */
using System;
using System.Data;
using Nature.Model;
using System.Data.Common;
using System.Collections.Generic;
using Nature.DAL.Util;

namespace Nature.DAL
{
	public class RightItemService
	{
		/// <summary>
		/// Columns are read by position. A null ParentID maps to 0 and a null Description to an
		/// empty string. Level and Type must not be null, since Convert.ToInt32 throws on DBNull.
		/// </summary>
		public static List<RightItem> GetAllPermissions()
		{
			string sql = "select RightID,Name,Level, ParentID,Type,Description from RightItem";
			
			IDBHelper helper = DBUtil.GetInstance();
			List<RightItem> rightitems=new List<RightItem>();
			DataTable dt = new DataTable();
			helper.Fill(dt,sql); 
			foreach (DataRow dr in dt.Rows)
			{
				RightItem item = new RightItem();
				item.RightID = Convert.ToInt32(dr[0]);
				item.Name = dr[1].ToString();
				item.Level = Convert.ToInt32(dr[2]);
				item.ParentItemID = Convert.ToInt32(DBUtil.DB2Value(dr[3], 0));
				item.Type=Convert.ToInt32(dr[4]);
				item.Description=DBUtil.DB2Value(dr[5],"").ToString();
				rightitems.Add(item);
			}
			return rightitems;
		}

        /// <summary>
        /// Returns only top-level (Level 0) items of the given Type; their children are not
        /// included.
        /// </summary>
        public static List<RightItem> GetAllPermissionsByType(int type)
        {
            string sql = "select RightID,Name,Level, ParentID,Type,Description from RightItem where LEVEL = 0 and Type = @type";

            IDBHelper helper = DBUtil.GetInstance();
            List<RightItem> rightitems = new List<RightItem>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("type", type)); 
            foreach (DataRow dr in dt.Rows)
            {
                RightItem item = new RightItem();
                item.RightID = Convert.ToInt32(dr[0]);
                item.Name = dr[1].ToString();
                item.Level = Convert.ToInt32(dr[2]);
                item.ParentItemID = Convert.ToInt32(DBUtil.DB2Value(dr[3], 0));
                item.Type = Convert.ToInt32(dr[4]);
                item.Description = DBUtil.DB2Value(dr[5], "").ToString();
                rightitems.Add(item);
            }
            return rightitems;
        }

		/// <summary>
		/// 获得所有父级权限
		/// </summary>
		public static List<RightItem> GetParentRightItem()
		{
			string sql = "select RightID,Name,Level, ParentID,Type,Description from RightItem where LEVEL = 0";
			
			IDBHelper helper = DBUtil.GetInstance();
			List<RightItem> rightitems=new List<RightItem>();
			DataTable dt = new DataTable();
			helper.Fill(dt,sql); 
			foreach (DataRow dr in dt.Rows)
			{
				RightItem item = new RightItem();
				item.RightID = Convert.ToInt32(dr[0]);
				item.Name = dr[1].ToString();
				item.Level = Convert.ToInt32(dr[2]);
				item.ParentItemID = Convert.ToInt32(DBUtil.DB2Value(dr[3], 0));
                item.Type = Convert.ToInt32(dr[4]);
                item.Description = DBUtil.DB2Value(dr[5], "").ToString();
				rightitems.Add(item);
			}
			return rightitems;
		}

		public static List<RightItem> GetAllPermissionByParent(int parentItemid)
		{
			// Returns the Level 1 children of the given parent, or an empty list when it has none.
			string sql = "select RightID,Name,Level, ParentID,Type,Description from RightItem where LEVEL = 1 and ParentID = @ParentItemID";
			
			IDBHelper helper = DBUtil.GetInstance();
			List<RightItem> rightitems=new List<RightItem>();
			DataTable dt = new DataTable();
			helper.Fill(dt,sql,helper.MakeInParam("ParentItemID",parentItemid)); 
			foreach (DataRow dr in dt.Rows)
			{
				RightItem item = new RightItem();
				item.RightID = Convert.ToInt32(dr[0]);
				item.Name = dr[1].ToString();
				item.Level = Convert.ToInt32(dr[2]);
				item.ParentItemID = Convert.ToInt32(DBUtil.DB2Value(dr[3], 0));
                item.Type = Convert.ToInt32(dr[4]);
                item.Description = DBUtil.DB2Value(dr[5], "").ToString();
				rightitems.Add(item);
			}
			return rightitems;
		}
      

		/// <summary>
		/// Returns null when no row has the id.
		/// </summary>
		public static RightItem GetPermissionByID(int itemID)
		{
			string sql = "select RightID,Name,Level, ParentID,Type,Description from RightItem where RightID = @ItemID";
			
			IDBHelper helper = DBUtil.GetInstance();
			
			using(IDataReader reader = helper.ExecuteReader(sql,helper.MakeInParam("ItemID",itemID)))
			{
				if(reader.Read())
				{
					RightItem rightitem = new RightItem();
					rightitem.RightID = Convert.ToInt32(reader[0]);
					rightitem.Name = reader[1].ToString();
					rightitem.Level = Convert.ToInt32(reader[2]);
					rightitem.ParentItemID = Convert.ToInt32(DBUtil.DB2Value(reader[3], 0));
                    rightitem.Type = Convert.ToInt32(reader[4]);
                    rightitem.Description = DBUtil.DB2Value(reader[5], "").ToString();
					reader.Close();reader.Dispose();
					return rightitem;
				}
				reader.Close();reader.Dispose();
				return null;
			}			
		}	

		public static int AddPermission(RightItem permission)
		{			
			string insertSql = "insert into RightItem (Name,Level, ParentID,Type,Description) values (@Name,@Level, @ParentID,@Type,@Description)";

			IDBHelper helper = DBUtil.GetInstance();
			DbParameter[] paras = 
			{
				helper.MakeInParam("Name",permission.Name),
				helper.MakeInParam("Level",permission.Level),
				helper.MakeInParam("ParentID",DBUtil.GetNull(permission.ParentItemID)),
                helper.MakeInParam("Type",permission.Type),
                helper.MakeInParam("Description", DBUtil.GetNull(permission.Description))
			};
			insertSql += " SELECT @@IDENTITY";
			return Convert.ToInt32(helper.ExecuteScalar(insertSql,paras));
		}

		/// <summary>
		/// 导入权限时，权限ID以xml文件中的为主
		/// </summary>
		public static int InsertPermission(RightItem permission)
		{			
			// The caller's RightID is written as given, so ParentID values of other imported items
			// that refer to it still point at the right row.
			string insertSql = "insert into RightItem (RightID,Name,Level, ParentID,Type,Description) values (@RightID,@Name,@Level, @ParentID,@Type,@Description)";

			IDBHelper helper = DBUtil.GetInstance();
			DbParameter[] paras = 
			{
				helper.MakeInParam("RightID",permission.RightID),
				helper.MakeInParam("Name",permission.Name),
				helper.MakeInParam("Level",permission.Level),
				helper.MakeInParam("ParentID",DBUtil.Zero2DB(permission.ParentItemID)),
                helper.MakeInParam("Type",permission.Type),
                helper.MakeInParam("Description", DBUtil.Null2DB(permission.Description))
			};
			return Convert.ToInt32(helper.ExecuteScalar(insertSql,paras));
		}



		/// <summary>
		/// Deletes only this item's row, and returns true when a row was deleted. Unlike
		/// DelAuditPermission, it leaves child items and rolesrights rows in place.
		/// </summary>
		public static bool DelPermission(int itemID)
		{			
			string delSql = "delete from RightItem where RightID=@ItemID";
			
			IDBHelper helper = DBUtil.GetInstance();
			if(helper.ExecuteNonQuery(delSql,helper.MakeInParam("ItemID",itemID)) > 0)
			{
				return true;
			}			
			return false;
		}

        /// <summary>
        /// Removes role grants, a parent right and all of its children in one batch. Each
        /// comma-separated entry in rightIDs is trimmed, kept only if it parses as an int, and
        /// rewritten from the parsed value. For example, ' 3, x,5' becomes '3,5' inside the IN
        /// list. With no valid ids, the rolesrights delete is left out.
        /// </summary>
        public static bool DelAuditPermission(string rightIDs,int parentID)
        {
          
            string sql = string.Empty;
            if (!string.IsNullOrEmpty(rightIDs)){
                List<string> ids = new List<string>();
                foreach (string id in rightIDs.Split(','))
                {
                    int value;
                    if (int.TryParse(id.Trim(), out value)) ids.Add(value.ToString());
                }
                if (ids.Count > 0)
                    sql += " DELETE rolesrights where rightid in(" + string.Join(",", ids) + ")  ";
            }
            
            // Deletes the parent row and every row whose ParentID equals it. The result is true
            // when the whole batch affected any row.
            sql += " delete RightItem where RightID =" + parentID + " or ParentID=" + parentID + " ";
            IDBHelper helper = DBUtil.GetInstance();
            if (helper.ExecuteNonQuery(sql) > 0)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Overwrites every column of the item found by RightID, and returns true only if a row
		/// matched.
		/// </summary>
		public static bool ModifyPermission(RightItem permission)
		{
			
			string updSql = "update RightItem set Name=@Name,Level=@Level, ParentID=@ParentID,Type=@Type,Description=@Description" +
			"  where RightID = @ItemID";
			
			IDBHelper helper = DBUtil.GetInstance();
			DbParameter[] paras = 
			{
				helper.MakeInParam("ItemID",permission.RightID),
				helper.MakeInParam("Name",permission.Name),
				helper.MakeInParam("Level",permission.Level),
				helper.MakeInParam("ParentID",DBUtil.Null2DB(permission.ParentItemID)),
                helper.MakeInParam("Type",permission.Type), 
                helper.MakeInParam("Description", DBUtil.Null2DB(permission.Description))
			};
			
			if(helper.ExecuteNonQuery(updSql,paras) > 0)
			{
				return true;
			}
			return false;
		}
        /// <summary>
        /// 判断用户是否拥有某个父级权限下的权限
        /// </summary>
        public static bool IsExistModuleRights(int userID, int parentRightID)
        {
            // Role ids come from userrole and from grouprole through the user's groupuser
            // memberships. The rights of those roles are combined with the user's direct
            // UsersRights, and UNION removes duplicates. The join to RightItem then keeps only
            // rights whose ParentID is the given parent.
            string sql = @"select rights.rightid from 
( select distinct rightid from Rolesrights where roleid in 
   ( select roleid from userrole ur where ur.userid= @userid 
    union select roleid from grouprole gr inner join groupuser gu on gr.groupid=gu.groupid where gu.userid=@userid 
   ) 
 union
 select rightid from UsersRights where userid=@userid
) as rights inner join RightItem as ri on rights.RightID=ri.RightID
where ri.ParentID=@rightid";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] paras = 
            {
                helper.MakeInParam("userid",userID),
                helper.MakeInParam("rightid",parentRightID),
                
            };
            helper.Fill(dt, sql, paras); 
            // Any matching row means the user holds at least one child right of that parent.
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取用户是否拥有某个权限
        /// </summary>
        public static bool GetRightItem(int userID,   int rightID)
        {
            // Uses the same union of role, group and direct rights, filtered to one right id. A
            // right held through several paths still yields a single row because UNION removes
            // duplicates.
            string sql = @"select rightid from 
( select distinct rightid from Rolesrights where roleid in 
   ( select roleid from userrole ur where ur.userid= @userid 
    union select roleid from grouprole gr inner join groupuser gu on gr.groupid=gu.groupid where gu.userid=@userid 
   ) 
 union
 select rightid from UsersRights where userid=@userid
) as rights 
where rightid=@rightid";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] paras = 
            {
                helper.MakeInParam("userid",userID),
                helper.MakeInParam("rightid",rightID)
            };

            helper.Fill(dt, sql, paras);
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        public static  List<int> GetRights(int userID)
        {
            // Returns every right id the user holds, each once, in no guaranteed order, since the
            // query has no ORDER BY.
            string sql = @"select rights.rightid from 
( select distinct rightid from Rolesrights where roleid in 
   ( select roleid from userrole ur where ur.userid= @userid 
    union select roleid from grouprole gr inner join groupuser gu on gr.groupid=gu.groupid where gu.userid=@userid 
   ) 
 union
 select rightid from UsersRights where userid=@userid
) as rights";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] paras = 
            {
                helper.MakeInParam("userid",userID),
                
            };
            helper.Fill(dt, sql, paras);
            List<int> ids = new List<int>();
            foreach(DataRow row in dt.Rows)
            {
                ids.Add(Convert.ToInt32(row[0]));
            }
            return ids;
        }
        
	}
}
