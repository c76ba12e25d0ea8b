/*
 * A user group record with an ID, name, parent group ID, sort order, description, type text, group
 * code and creator ID.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 用户组
    /// </summary>
    public class GROUPINFO
    {
        public int GroupID { get; set; }
        public string Name { get; set; }
        public int ParentGroupID { get; set; }
        public int Sort { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string GroupCode { get; set; }
        public int CreateID { get; set; }
    }
}
