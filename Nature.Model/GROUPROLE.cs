/*
 * Each instance pairs one group ID with one role ID.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 用户组与角色
    /// </summary>
    public class GROUPROLE
    {
        public int GroupID { get; set; }
        public int RoleID { get; set; }
    }
}
