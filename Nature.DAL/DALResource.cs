/*
 * Exposes the SQL scripts embedded in the assembly as strings. Each property reads its resource
 * again through Read on every access; nothing is cached.
 */
using System.IO;
using System.Text;

namespace Nature.DAL
{
    /// <summary>
    /// 数据库脚本资源：Resources 下的 T-SQL 脚本，按 GO 分批，由 DBUpdater 执行
    /// </summary>
    internal static class DALResource
    {
        /// <summary>
        /// 库结构（表、视图、存储过程）
        /// </summary>
        internal static string N5SQL_small
        {
            get { return Read("N5SQL_small.sql"); }
        }

        /// <summary>
        /// 初始化数据1：权限项、角色、管理员
        /// </summary>
        internal static string N5Data
        {
            get { return Read("N5Data.sql"); }
        }

        /// <summary>
        /// 更新表结构
        /// </summary>
        internal static string N5Update
        {
            get { return Read("N5Update.sql"); }
        }

        /// <summary>
        /// 初始化数据2：系统配置
        /// </summary>
        internal static string N5Data2
        {
            get { return Read("N5Data2.sql"); }
        }

        private static string Read(string fileName)
        {
            // The manifest name is "Nature.DAL.Resources." plus the file name. A missing resource
            // yields a null stream, which the StreamReader constructor rejects with
            // ArgumentNullException.
            using (Stream stream = typeof(DALResource).Assembly.GetManifestResourceStream("Nature.DAL.Resources." + fileName))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
