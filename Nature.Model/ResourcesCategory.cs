using System;

namespace Nature.Model
{
    /// <summary>
    /// 资源分类
    /// </summary>
    public class ResourcesCategory
    {
        /// <summary>
        /// 分类ID
        /// </summary>
        public int Categoryid { get; set; }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string Categoryname { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Descript { get; set; }

        /// <summary>
        /// 文件数
        /// </summary>
        public int Filecount { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime Modifydatetime { get; set; }
    }
}
