using System;

namespace Nature.Model
{
    /// <summary>
    /// 考试签到码
    /// </summary>
    public class SignCode
    {
        /// <summary>
        /// 生成时间
        /// </summary>
        public DateTime CreateTime { get; set; }
    }
}
