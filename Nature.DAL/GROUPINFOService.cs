/*
 * Reads and writes rows of the GroupInfo table, which holds a tree of groups linked by
 * ParentGroupID, where a null or 0 parent marks a top-level group. Each method gets an IDBHelper
 * from DBUtil.GetInstance, runs one query or batch, and maps columns into GROUPINFO objects,
 * mostly through DBUtil.DB2Value with a fallback value. Sibling order lives in the Sort column:
 * AddGroup places a new group after its siblings, and ModifyGroupPosition shifts siblings to open
 * a slot. DelGroupByID walks the tree depth-first, can remove member users through
 * GROUPUSERService, USERROLEService and USERService, and then calls the private DelGroup, which
 * runs a stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using Nature.Model;
using Nature.DAL.Util;
namespace Nature.DAL
{
    /// <summary>
    /// Has no fields; every member is static and gets its own accessor from DBUtil.GetInstance on
    /// each call.
    /// </summary>
    public class GROUPINFOService
    {
        /// <summary>
        /// 读开所有用户组
        /// </summary>
        /// <returns></returns>
        public static List<GROUPINFO> GetAllGroups()
        {
            // Columns 0 to 3 are read by position below, so this select must keep GroupID, NAME,
            // ParentGroupID and Sort first in that order; the remaining columns are read by name.
            string strSQL = @"select GroupID,[NAME],ParentGroupID,Sort,[Description],[Type],CreateID,GroupCode from GroupInfo";
            IDBHelper accessor = DBUtil.GetInstance();
            List<GROUPINFO> GROUPINFOList = new List<GROUPINFO>();
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL);
            foreach (DataRow row in dt.Rows)
            {
                GROUPINFO groupInfo = new GROUPINFO();
                groupInfo.GroupID = Convert.ToInt32(row[0]);
                groupInfo.Name = DBUtil.DB2Value(row[1], string.Empty).ToString();
                // With a fallback of 0, a null parent and a parent of 0 both read back as 0, which
                // matches the top-level test used in GetGroupParents.
                groupInfo.ParentGroupID = Convert.ToInt32(DBUtil.DB2Value(row[2],0));
                groupInfo.Sort = Convert.ToInt32(DBUtil.DB2Value(row[3], 0));
                groupInfo.Description = DBUtil.DB2Value(row["Description"], string.Empty).ToString();
                // The column was selected as [Type]; looking it up as "TYPE" still works because
                // DataTable column names match case-insensitively.
                groupInfo.Type = DBUtil.DB2Value(row["TYPE"], string.Empty).ToString();
                groupInfo.CreateID = Convert.ToInt32(DBUtil.DB2Value(row["CreateID"], 0));
                groupInfo.GroupCode = DBUtil.DB2Value(row["GroupCode"], string.Empty).ToString();
                GROUPINFOList.Add(groupInfo);
            }
            return GROUPINFOList;
        }

        /// <summary>
        /// 读取父组信息
        /// </summary>
        /// <returns></returns>
        public static List<GROUPINFO> GetGroupParents()
        {
            // Top-level groups are those whose parent is null or 0. Type, CreateID and GroupCode
            // are not selected, so those properties are left unset on the results.
            string strSQL = @"select GroupID,[NAME],ParentGroupID, Sort,Description  from GroupInfo where (ParentGroupID is null or ParentGroupID = 0)";
            IDBHelper accessor = DBUtil.GetInstance();
            List<GROUPINFO> GROUPINFOList = new List<GROUPINFO>();
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL);
            foreach (DataRow row in dt.Rows)
            {
                GROUPINFO groupInfo = new GROUPINFO();
                groupInfo.GroupID = Convert.ToInt32(row[0]);
                groupInfo.Name = DBUtil.DB2Value(row[1], string.Empty).ToString();
                groupInfo.ParentGroupID = Convert.ToInt32(DBUtil.DB2Value(row[2], 0));
                groupInfo.Sort = Convert.ToInt32(DBUtil.DB2Value(row[3], 0));
                // Description is converted with ToString rather than DB2Value; a database null
                // still becomes an empty string, because DBNull.ToString returns one.
                groupInfo.Description = row[4].ToString();
                GROUPINFOList.Add(groupInfo);
            }
            return GROUPINFOList;
        }
        /// <summary>
        /// 读取子组信息
        /// </summary>
        /// <returns></returns>
        public static List<GROUPINFO> GetGroupChildren(int parentID)
        {
            // Returns only direct children. A parentID of 0 matches children stored with parent 0
            // but not those with a null parent; GetGroupParents covers both forms.
            string strSQL = @"select GroupID,[NAME],ParentGroupID, Sort,Description,Type,CreateID from GroupInfo where ParentGroupID = @parentID";
            IDBHelper accessor = DBUtil.GetInstance();
            List<GROUPINFO> GROUPINFOList = new List<GROUPINFO>();
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL,accessor.MakeParameters("parentID",parentID));
            foreach (DataRow row in dt.Rows)
            {
                GROUPINFO groupInfo = new GROUPINFO();
                groupInfo.GroupID = Convert.ToInt32(row[0]);
                groupInfo.Name = DBUtil.DB2Value(row[1], string.Empty).ToString();
                groupInfo.ParentGroupID = Convert.ToInt32(DBUtil.DB2Value(row[2], 0));
                groupInfo.Sort = Convert.ToInt32(DBUtil.DB2Value(row[3], 0));
                groupInfo.Description = row[4].ToString();
                groupInfo.Type = DBUtil.DB2Value(row["TYPE"], string.Empty).ToString();
                groupInfo.CreateID = Convert.ToInt32(DBUtil.DB2Value(row["CreateID"], 0));
                GROUPINFOList.Add(groupInfo);
            }
            return GROUPINFOList;
        }

        /// <summary>
        /// 根据ID读取用户组
        /// </summary>
        /// <param name="groupid"></param>
        /// <returns></returns>
        public static GROUPINFO GetGroupByID(int groupid)
        {
            string strSQL = @"select GroupID,[NAME],ParentGroupID, Sort,Description,Type,CreateID from GroupInfo where GroupID=@GroupID";
            IDBHelper accessor = DBUtil.GetInstance();
            // The reader is closed and disposed explicitly before each return, and the using block
            // disposes it again on exit.
            using (IDataReader dr = accessor.ExecuteReader(strSQL,accessor.MakeInParam("GroupID", groupid)))
            {
                // Only the first matching row is mapped. When no row matches, null is returned, so
                // callers must check for it.
                if (dr.Read())
                {
                    GROUPINFO groupInfo = new GROUPINFO();
                    groupInfo.GroupID = Convert.ToInt32(dr[0]);
                    groupInfo.Name = DBUtil.DB2Value(dr[1], string.Empty).ToString();
                    groupInfo.ParentGroupID = Convert.ToInt32(DBUtil.DB2Value(dr[2], 0));
                    groupInfo.Sort = Convert.ToInt32(DBUtil.DB2Value(dr[3], 0));
                    groupInfo.Description = dr[4].ToString();
                    groupInfo.Type = DBUtil.DB2Value(dr["TYPE"], string.Empty).ToString();
                    groupInfo.CreateID =  Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"] ,0));
                    dr.Close();
                    dr.Dispose();
                    return groupInfo;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 新增用户组
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public static int AddGroup(GROUPINFO group)
        {
            // GroupID is not inserted; the new key comes back from the SELECT appended below.
            string strSQL = @"insert into GROUPINFO (NAME,GroupCode,ParentGroupID, Sort,Description,Type,CreateID) values (@NAME,@GroupCode,@ParentGroupID,@Sort,@Description,@type,@CreateID)";
            IDBHelper accessor = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                accessor.MakeInParam("NAME",DBUtil.GetNull(group.Name)),
                accessor.MakeInParam("ParentGroupID", DBUtil.GetNull(group.ParentGroupID)),
                accessor.MakeInParam("GroupCode",DBUtil.GetNull(group.GroupCode)),
                accessor.MakeInParam("Sort",DBUtil.GetNull(group.Sort)),
                accessor.MakeInParam("Description",DBUtil.GetNull(group.Description)),
                accessor.MakeInParam("type",DBUtil.GetNull(group.Type)),
                accessor.MakeInParam("CreateID",DBUtil.GetNull(group.CreateID)),


            };
            // Appending SELECT @@IDENTITY makes the same batch return the identity value of the
            // inserted row, which ExecuteScalar hands back and is converted into the new GroupID.
            strSQL += " SELECT @@IDENTITY";
            int groupid = Convert.ToInt32(accessor.ExecuteScalar(strSQL, parameters));

            // Resets the new group's Sort to one more than the largest Sort among its siblings,
            // counting the value it was just inserted with. Example: siblings at 1, 2 and 5 with
            // the new row inserted at 0 gives max 5, so the new Sort is 6; inserted at 9 instead,
            // it becomes 10. isnull makes null and 0 parents compare as the same level.
            strSQL = @"update g set g.sort=(select max(sort) from groupinfo g1 where isnull(g1.parentgroupid,0)=isnull(g.parentgroupid,0))+1  from GroupInfo g where g.GroupID =@groupid";
            accessor.ExecuteNonQuery(strSQL,accessor.MakeInParam("groupid", groupid));
            // The id returned is the one from the insert; the sort update does not change it.
            return groupid;
        }

        /// <summary>
        /// 删除用户组及该组下用户
        /// </summary>
        /// <param name="groupid"></param>
        /// <param name="check"></param>
        /// <param name="userid">需要判断删除的是不是下属创建的用户组，如果删除的是下属创建的则创建者不用删除掉</param>
        /// <returns></returns>
        public static bool DelGroupByID(int groupid, bool check,int userid)
        {
            IDBHelper accessor = DBUtil.GetInstance();
            // Finds the direct children so that each can be deleted by a recursive call before
            // this group. Passing the same check and userid through removes the whole subtree,
            // deepest groups first.
            string strSQL = @"select groupid from GroupInfo where ParentGroupid = @groupid";
            DataTable number = new DataTable();
            accessor.Fill(number, strSQL, accessor.MakeInParam("groupid", groupid));
            if (number.Rows.Count > 0)
            {
                foreach (DataRow dr in number.Rows)
                {
                    DelGroupByID(Convert.ToInt32(dr[0]), check,userid);
                }
            }
            // When check is true, the members of this group are deleted as users, not only
            // unlinked from the group.
            if (check)
            {
                // A locked argument of -1 skips the lock filter, so both locked and unlocked
                // members are returned.
                List<int> users = GROUPUSERService.GetUsersByGroupID(groupid,-1);
                for (int i = 0; i < users.Count; i++)//删除指定用户组下所有用户
                {
                    //需要判断删除的是不是下属创建的用户组，如果删除的是下属创建的则创建者不用删除掉
                    if (!USERROLEService.GetRoles(Convert.ToInt32(users[i])).Contains((int)ROLEINFO.ROLE.Admin) && userid != Convert.ToInt32(users[i]))
                    {
                        USERService.DelUser(Convert.ToInt32(users[i]));
                    }
                }
            }
            // The result reflects only this group's DelGroup call; the results of the recursive
            // child deletions are not combined into it.
            return DelGroup(groupid);
        }

        /// <summary>
        /// 删除用户组及该组内用户关系
        /// </summary>
        /// <param name="groupid"></param>
        /// <returns></returns>
        private static bool DelGroup(int groupid)
        {
            // Any exception from the procedure is logged at SYSTEM level with its message and
            // reported as false instead of being thrown.
            try
            {
                IDBHelper accessor = DBUtil.GetInstance();
                // The deletion itself is done by the stored procedure sp_drop_group, which takes
                // the group id as its only parameter.
                string strSQL = @"sp_drop_group";
                DbParameter[] parameters = 
                new DbParameter[]{
                    accessor.MakeInParam("groupid", groupid), 

                };
                accessor.ExecuteProcedure(strSQL, parameters);
                return true;
            }
            catch (Exception ex)
            {
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.SYSTEM, "GroupInfoService", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 更改用户组的排序
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="parentID"></param>
        /// <param name="preID"></param>
        /// <returns></returns>
        public static bool ModifyGroupPosition(int groupID, int parentID, int preID)
        {
            IDBHelper accessor = DBUtil.GetInstance();
            string strSQL;
            // Moves the group under its new parent first, so the sibling queries in the batch
            // below, which compare ParentGroupID, already count it among its new siblings.
            strSQL = @"update GROUPINFO set parentGroupID=@parentID where GroupID=@groupID";
            DbParameter[] parameters2 = new DbParameter[]{
                accessor.MakeInParam("parentID", parentID),
                accessor.MakeInParam("groupID", groupID)

            };
            accessor.ExecuteNonQuery(strSQL, parameters2);

            StringBuilder sb = new StringBuilder();
            // A preID above 0 places the group right after group preID; any other value puts it
            // first among its siblings.
            sb.AppendLine("if @preID >0");
            sb.AppendLine("begin ");
            // Every sibling ordered after preID, meaning a greater Sort or an equal Sort with a
            // greater GroupID, moves up by 2, and then the moved group takes preID's Sort plus 1.
            // Example: A at 1, P at 2, B at 3, moving G after P gives B 5 and G 3, so the order is
            // A 1, P 2, G 3, B 5.
            sb.AppendLine("    update g1 set g1.Sort =g1.Sort +2  from groupinfo g1,GroupInfo g2 ");
            sb.AppendLine("    where  isnull(g1.ParentGroupID,0) =isnull(g2.ParentGroupID,0) and (g1.Sort >g2.Sort or (g1.Sort =g2.Sort and g1.GroupID>g2.GroupID   ))  and g2.GroupID =@preID");
            sb.AppendLine("    update g1 set Sort=pr.Sort+1  from GroupInfo g1 ,GroupInfo pr where pr.GroupID =@preID and g1.GroupID =@groupID ");
            sb.AppendLine("end ");
            sb.AppendLine("else");
            sb.AppendLine("begin");
            // Gives the group Sort 0 and adds 1 to every other sibling, with a null Sort counted
            // as 0. Example: siblings at 0, 1 and 2 become 1, 2 and 3, leaving the group alone at
            // 0.
            sb.AppendLine("    update GroupInfo set Sort=0 where GroupID=@groupID ");
            sb.AppendLine("    update g1 set g1.Sort =isnull(g1.Sort,0) +1 from groupinfo g1,GroupInfo g2 ");
            sb.AppendLine("    where isnull(g1.ParentGroupID,0) =isnull(g2.ParentGroupID,0) and g1.GroupID <>@groupID and g2.GroupID =@groupID ");
            sb.AppendLine("end");

            DbParameter[] parameters = new DbParameter[]{
                accessor.MakeInParam("parentID", parentID),
                accessor.MakeInParam("groupID", groupID),
                accessor.MakeInParam("preID", preID)
            };
            // Both branches run as one batch, and only the branch chosen by preID is executed.
            accessor.ExecuteNonQuery(sb.ToString(), parameters);
            // Reaches true whenever both statements finish without throwing; there is no catch
            // here, so database errors reach the caller.
            return true;
        }

        /// <summary>
        /// /修改用户组内容/
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public static bool ModifyContent(GROUPINFO group)
        {
            // Only NAME, ParentGroupID, Sort and Description are written; Type, CreateID and
            // GroupCode keep their stored values. The sibling order is not recomputed here, unlike
            // in AddGroup and ModifyGroupPosition.
            string strSQL = @"update GROUPINFO set NAME=@NAME,ParentGroupID=@ParentGroupID,Sort=@Sort,Description = @Description where GroupID=@GroupID";
            IDBHelper accessor = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                accessor.MakeInParam("GroupID",group.GroupID),
                accessor.MakeInParam("NAME",DBUtil.GetNull(group.Name)),
                accessor.MakeInParam("ParentGroupID",DBUtil.GetNull(group.ParentGroupID)),
                accessor.MakeInParam("Sort",DBUtil.GetNull(group.Sort)),
                accessor.MakeInParam("Description",DBUtil.GetNull(group.Description))
            };
            // Returns false when no row has the given GroupID.
            if (accessor.ExecuteNonQuery(strSQL, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据用户ID获取所在用户组名称
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static string GetGroupNamesByUserID(int userID)
        {
            // Collects the names of every group the user belongs to and joins them with the "、"
            // separator.
            string sql = @"select [name] from groupinfo where groupid in (select groupid from groupuser where userid = @userID)";
            string name = string.Empty;
            IDBHelper accessor = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            accessor.Fill(dt, sql, accessor.MakeInParam("userID", userID));
            foreach (DataRow dr in dt.Rows)
            {
                name = name + dr[0].ToString() + "、";
            }
            // Drops the trailing separator left by the loop. Example: groups A and B build "A、B、",
            // which becomes "A、B". With no groups the string stays empty and is returned as it is.
            if (name.Contains("、"))
            {
                name = name.Substring(0, name.Length - 1);
            }
            return name;
        }

        /// <summary>
        /// 根据用户组名称获取用户组
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public static List<GROUPINFO> GetGroupByName(string groupName)
        {
            // Matches the name exactly and can return several groups with the same name. Type,
            // CreateID and GroupCode are not selected, so they stay unset on the results.
            string strSQL = @"select GroupID,[NAME],ParentGroupID, Sort,Description from GroupInfo where [NAME]=@name";
            IDBHelper accessor = DBUtil.GetInstance();
            List<GROUPINFO> groupList = new List<GROUPINFO>();
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL, accessor.MakeParameters("name", groupName));
            foreach (DataRow row in dt.Rows)
            {
                GROUPINFO groupInfo = new GROUPINFO();
                groupInfo.GroupID = Convert.ToInt32(row["GroupID"]);
                groupInfo.Name = DBUtil.DB2Value(row["NAME"], string.Empty).ToString();
                groupInfo.ParentGroupID = Convert.ToInt32(DBUtil.DB2Value(row["ParentGroupID"],0));
                groupInfo.Sort = Convert.ToInt32(DBUtil.DB2Value(row["Sort"], 0));
                groupInfo.Description = row["Description"].ToString();
                groupList.Add(groupInfo);
            }
            return groupList;
        }

        /// <summary>
        /// 根据用户ID获取用户组信息
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<GROUPINFO> GetGroupByUserID(int userID)
        {
            // Uses select *, so columns are read by name and the GroupInfo table must keep the
            // columns named below.
            string sql = "select * from groupinfo where groupid in (select groupid from groupuser where userid = @userID)";
            IDBHelper accessor = DBUtil.GetInstance();
            List<GROUPINFO> group = new List<GROUPINFO>();
            DataTable dt = new DataTable();
            accessor.Fill(dt, sql, accessor.MakeParameters("userID",userID));
            foreach (DataRow row in dt.Rows)
            {
                GROUPINFO groupInfo = new GROUPINFO();
                groupInfo.GroupID = Convert.ToInt32(row["GroupID"]);
                groupInfo.Name = DBUtil.DB2Value(row["NAME"], string.Empty).ToString();
                groupInfo.ParentGroupID = Convert.ToInt32(DBUtil.DB2Value(row["ParentGroupID"], 0));
                groupInfo.Sort = Convert.ToInt32(DBUtil.DB2Value(row["Sort"], 0));
                groupInfo.Description = row["Description"].ToString();
                groupInfo.Type = DBUtil.DB2Value(row["TYPE"], string.Empty).ToString();
                groupInfo.CreateID = Convert.ToInt32(DBUtil.DB2Value(row["CreateID"], 0));
                group.Add(groupInfo);
            }
            return group;
        }

        /// <summary>
        /// 根据用户组编码获取用户组信息
        /// </summary>
        /// <param name="groupCode"></param>
        /// <returns></returns>
        public static GROUPINFO GetGroupByGroupCode(string groupCode)
        {
            // Only the first row with this GroupCode is mapped. When none matches, null is
            // returned, following the same reader pattern as GetGroupByID.
            string strSQL = @"select GroupID,[NAME],GroupCode,ParentGroupID, Sort,Description,Type,CreateID from GroupInfo where GroupCode=@groupCode";
            IDBHelper accessor = DBUtil.GetInstance();
            using (IDataReader dr = accessor.ExecuteReader(strSQL, 
                accessor.MakeInParam("groupCode", groupCode)))
            {
                if (dr.Read())
                {
                    GROUPINFO groupInfo = new GROUPINFO();
                    groupInfo.GroupID = Convert.ToInt32(dr["GroupID"]);
                    groupInfo.Name = DBUtil.DB2Value(dr["NAME"], string.Empty).ToString();
                    groupInfo.ParentGroupID = Convert.ToInt32(DBUtil.DB2Value(dr["ParentGroupID"], 0));
                    groupInfo.Sort = Convert.ToInt32(DBUtil.DB2Value(dr["Sort"], 0));
                    groupInfo.Description = dr["Description"].ToString();
                    groupInfo.Type = DBUtil.DB2Value(dr["TYPE"], string.Empty).ToString();
                    groupInfo.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                    groupInfo.GroupCode = DBUtil.DB2Value(dr["GroupCode"], string.Empty).ToString();
                    dr.Close();
                    dr.Dispose();
                    return groupInfo;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }
    }
}
