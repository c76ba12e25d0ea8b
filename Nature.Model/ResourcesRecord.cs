using System;

namespace Nature.Model
{
    /// <summary>
    /// 资源文件
    /// </summary>
    public class ResourcesRecord
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        public int Fileid { get; set; }

        /// <summary>
        /// 父ID
        /// </summary>
        public int Parentid { get; set; }

        /// <summary>
        /// 分类ID
        /// </summary>
        public int Categoryid { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// 扩展名
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public int Filetype { get; set; }

        /// <summary>
        /// 大小
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// 时长
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// 存储路径
        /// </summary>
        public string Fspath { get; set; }

        /// <summary>
        /// 哈希值
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string Sn { get; set; }

        /// <summary>
        /// 作者
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// 下载次数
        /// </summary>
        public int Downloads { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public string Points { get; set; }

        /// <summary>
        /// 是否允许下载
        /// </summary>
        public bool IsDownload { get; set; }

        /// <summary>
        /// 是否显示进度
        /// </summary>
        public bool IsShowProgress { get; set; }

        /// <summary>
        /// 外部链接
        /// </summary>
        public string OuterLink { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int SortIndex { get; set; }

        /// <summary>
        /// 学习时长
        /// </summary>
        public int StudyDuration { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime Modifydatetime { get; set; }
    }
}
