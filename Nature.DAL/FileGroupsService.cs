/*
 * Reads and changes the FileGroups rows that link files to groups, and each method runs its SQL
 * through the helper returned by DBUtil.GetInstance. The single-file read and all the writes pass
 * their values as named parameters. The writes return true when the affected-row count is above
 * zero. GetFileGroupsByfileIDs builds its query text from a comma-separated ID list instead,
 * joining FileGroups once per file so that only groups shared by all listed files come back. The
 * add method inserts only when the file-group pair is absent, so a repeated add returns false
 * instead of creating a second link.
 */
using Nature.Model;
using Nature.DAL.Util;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using Nature.Common;
namespace Nature.DAL
{
    /// <summary>
    /// Holds static methods only and keeps no state between calls.
    /// </summary>
    public  class FileGroupsService
    {
        /// <summary>
        /// 获取一个或者多个文件共有的组ID
        /// </summary>
        /// <param name="fileIDs">fileID之间用逗号隔开</param>
        /// <returns></returns>
        public static List<FileGroups> GetFileGroupsByfileIDs(string fileIDs)
        {
            // The split does no trimming and does not drop empty entries, and each piece is parsed
            // by Convert.ToInt32 further down. Surrounding spaces are accepted, but an empty piece
            // such as the one after a trailing comma throws FormatException before any SQL runs.
            string[] fileIDArray= fileIDs.Split(',');
            string sql = "select gi.groupID from groupinfo gi ";
            for (int i = 0; i < fileIDArray.Length; i++)
            {
                // Each file gets its own alias fg<id>, and the inner joins demand a FileGroups row
                // for every file against the same group. For "3,7" this adds joins fg3 and fg7.
                // Each value is converted to int before it is appended, so only digits reach the
                // text. A repeated ID produces the same alias twice in one statement.
                sql += " inner join FileGroups fg" + Convert.ToInt32(fileIDArray[i]) + " on gi.groupid=fg" + Convert.ToInt32(fileIDArray[i]) + ".groupid ";
            }
            sql += "where ";
            // Joins the per-file conditions with "and". The first element adds a trailing "and"
            // only when more elements follow, middle elements always add one, and the last never
            // does. For "3,7" the clause becomes "fg3.fileID=3 and  fg7.fileID=7", and for a
            // single "3" it is just "fg3.fileID=3".
            for (int i = 0; i < fileIDArray.Length; i++)
            {
                int fileID = Convert.ToInt32(fileIDArray[i]);
                if (i == 0)
                {
                    if(fileIDArray.Length>1)
                        sql += " fg" + fileID + ".fileID=" + fileID + " and ";
                    else
                        sql += " fg" + fileID + ".fileID=" + fileID + "";
                    continue;
                }
                if (i == fileIDArray.Length - 1)
                {
                    sql += " fg" + fileID + ".fileID=" + fileID + "";
                    continue;
                }
                sql += " fg" + fileID + ".fileID=" + fileID + " and ";
            }
            IDBHelper dBHelper = DBUtil.GetInstance();
            List<FileGroups> filegroupList = new List<FileGroups>();
            DataTable dt = new DataTable();
            // The text carries no parameters, because every value in it was already converted to
            // int above.
            dBHelper.Fill(dt, sql);

            // Only Groupid is set on each FileGroups object, and its other properties keep their
            // defaults. When no group is common to all the files, the result is an empty list.
            foreach (DataRow dr in dt.Rows)
            {
                FileGroups filegroup = new FileGroups();
                filegroup.Groupid = Convert.ToInt32(dr[0]);
                filegroupList.Add(filegroup);
            }
            return filegroupList;
        }
        /// <summary>
        /// 根据文件ID获取文件相关组列表
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public static List<int> GetGroupsByFileID(int fileID) 
        {
            // An unknown file gives an empty list, and the group IDs come back in the order the
            // database returns them.
            string sql = "select GroupID from FileGroups where FileID = @fileID";
            IDBHelper dBHelper = DBUtil.GetInstance();
            List<int> List = new List<int>();
            DataTable dt = new DataTable();
            dBHelper.Fill(dt, sql, dBHelper.MakeParameters("fileID", fileID));
            foreach (DataRow dr in dt.Rows)
            {
                List.Add(Convert.ToInt32(dr[0]));
            }

            return List;
        }


        /// <summary>
        /// 添加组织权限
        /// </summary>
        /// <param name="groupID">群组ID</param>
        /// <param name="fileID">文件ID</param>
        /// <param name="categoryID">权限类别,0:自主创建群组,1:授权群组</param>
        /// <returns></returns>
        public static bool AddFileGroup(int groupID,int fileID,int categoryID)
        {
            string sql = string.Empty;
            // The existence check and the insert run as one batch. When the pair already exists,
            // nothing is inserted, the count is not above zero, and the method returns false.
            // categoryID is written only on a new row and plays no part in the duplicate check.
            sql = "if not exists (select fileID from FileGroups where fileID=@fileID and GroupID=@GroupID) ";
            sql += " insert into FileGroups (GroupID,fileID,CategoryID) values (@GroupID,@fileID,@CategoryID) ";
            IDBHelper dBHelper = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[]{
                                            dBHelper.MakeInParam("GroupID", groupID),
                                            dBHelper.MakeInParam("fileID", fileID),
                                            dBHelper.MakeInParam("CategoryID",categoryID)
            };
            if (dBHelper.ExecuteNonQuery(sql, dbParameters) > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 删除组织
        /// </summary>
        /// <param name="fileID"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public static bool DelFileGroupByFileID(int fileID, int groupID)
        {
            // Removes one file-group link, and it returns false when that link did not exist.
            string sql = " delete from FileGroups  where fileID = @fileID and GroupID=@GroupID";
            IDBHelper dBHelper = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[]{
                                                dBHelper.MakeInParam("fileID", fileID),
                                                dBHelper.MakeInParam("GroupID", groupID)
                                            };

            if (dBHelper.ExecuteNonQuery(sql, dbParameters) > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 根据文件ID删除文件相关组
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public static bool DelFileGroupByFileID(int fileID) 
        {
            // Removes every group link of the file. A file with no links also returns false, so
            // false here does not by itself signal an error.
            string sql = "delete from FileGroups  where fileID = @fileID";
            IDBHelper dBHelper = DBUtil.GetInstance();
            if (dBHelper.ExecuteNonQuery(sql, dBHelper.MakeParameters("fileID", fileID)) > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 按父目录ID，删除文件相关组
        /// </summary>
        /// <param name="categoryID"></param>
        /// <returns></returns>
        public static bool DelFileGroupByCategoryID(int categoryID)
        {
            // Removes the group links of every file filed in the directory categoryID
            // (ResourcesRecord.CategoryID). FileGroups.CategoryID is the permission category, not a
            // directory.
            string sql = "delete from FileGroups  where FileID in (select FileID from ResourcesRecord where CategoryID = @CategoryID)";
            IDBHelper dBHelper = DBUtil.GetInstance();
            if (dBHelper.ExecuteNonQuery(sql, dBHelper.MakeParameters("CategoryID", categoryID)) > 0)
                return true;
            else
                return false;
        }
    }
}
