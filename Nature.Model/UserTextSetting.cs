namespace Nature.Model
{
    /// <summary>
    /// 用户的文本导入设置
    /// </summary>
    public class UserTextSetting
    {
        /// <summary>
        /// 设置ID
        /// </summary>
        public int Settingid { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int Userid { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 设置（XML）
        /// </summary>
        public string Settings { get; set; }
    }
}
