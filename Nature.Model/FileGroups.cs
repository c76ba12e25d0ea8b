/*
 * Holds only the ID of a user group linked to resource files.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 资源文件与用户组
    /// </summary>
    public class FileGroups
    {
        public int Groupid { get; set; }
    }
}
