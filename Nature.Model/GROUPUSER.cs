/*
 * Each instance pairs one group ID with one user ID.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 用户组与用户
    /// </summary>
    public class GROUPUSER
    {
        public int GroupID { get; set; }
        public int UserID { get; set; }
    }
}
