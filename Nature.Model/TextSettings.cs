namespace Nature.Model
{
    /// <summary>
    /// 文本导入试题时用来识别各部分的正则表达式和开关
    /// </summary>
    public class TextSettings
    {
        /// <summary>
        /// 题型（大题）的开始
        /// </summary>
        public string PartitionStart { get; set; }

        /// <summary>
        /// 组题的开始
        /// </summary>
        public string GroupStart { get; set; }

        /// <summary>
        /// 题目的开始
        /// </summary>
        public string ProblemStart { get; set; }

        /// <summary>
        /// 选项的开始
        /// </summary>
        public string OptionStart { get; set; }

        /// <summary>
        /// 选项个数
        /// </summary>
        public int OptionCount { get; set; }

        /// <summary>
        /// 答案的开始
        /// </summary>
        public string AnswerStart { get; set; }

        /// <summary>
        /// 填空题答案的分隔
        /// </summary>
        public string AnswerFB { get; set; }

        /// <summary>
        /// 判断题答案：对
        /// </summary>
        public string AnswerYN_Y { get; set; }

        /// <summary>
        /// 判断题答案：错
        /// </summary>
        public string AnswerYN_N { get; set; }

        /// <summary>
        /// 是非判断题答案：对
        /// </summary>
        public string AnswerYNR_Y { get; set; }

        /// <summary>
        /// 是非判断题答案：错
        /// </summary>
        public string AnswerYNR_N { get; set; }

        /// <summary>
        /// 是非判断题答案与理由的分隔
        /// </summary>
        public string AnswerYNR_SPLIT { get; set; }

        /// <summary>
        /// 解析的开始
        /// </summary>
        public string DescriptionStart { get; set; }

        /// <summary>
        /// 答案区域的开始，空表示没有答案区域
        /// </summary>
        public string AnswerAREA_SPLIT { get; set; }

        /// <summary>
        /// 忽略换行
        /// </summary>
        public bool IgnoreWrap { get; set; }

        /// <summary>
        /// 有属性行
        /// </summary>
        public bool HasFeatureLine { get; set; }

        /// <summary>
        /// 检查重复题
        /// </summary>
        public bool CheckRepeatPro { get; set; }

        /// <summary>
        /// 忽略答案
        /// </summary>
        public bool IgnoreAnswers { get; set; }

        /// <summary>
        /// 默认设置：一、 1、 组题: A、 答案: 解析:，填空以 ; 分隔，判断用 对|√ 和 错|×
        /// </summary>
        public static TextSettings GetDefaultTextSettings()
        {
            TextSettings setting = new TextSettings();
            setting.PartitionStart = @"^[\s]*[一二三四五六七八九十百零]{1,5}、";
            setting.GroupStart = @"^[\s]*组题[：:]";
            setting.ProblemStart = @"^[\s]*[1-9][0-9]{0,4}[、]";
            setting.AnswerStart = @"^[\s]*答案[：:]";
            setting.OptionStart = @"\b[A][、]";
            setting.AnswerFB = @"[;]+";
            setting.AnswerYN_Y = @"^(\s)*(对|√)";
            setting.AnswerYN_N = @"^(\s)*(错|×)";
            setting.AnswerYNR_Y = @"^(\s)*(对|√)";
            setting.AnswerYNR_N = @"^(\s)*(错|×)";
            setting.AnswerYNR_SPLIT = "[;]";
            setting.DescriptionStart = @"\n[\s\t]*解析[：:]";
            setting.AnswerAREA_SPLIT = string.Empty;
            return setting;
        }
    }
}
