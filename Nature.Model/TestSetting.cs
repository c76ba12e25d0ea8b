using System;

namespace Nature.Model
{
    /// <summary>
    /// 考试设置
    /// </summary>
    [Serializable]
    public class TestSetting
    {
        /// <summary>
        /// 作业（任务）模式
        /// </summary>
        public const int MODE_TASK = -1;

        /// <summary>
        /// 问卷调查模式
        /// </summary>
        public const int MODE_QUESTIONNAIRE = -2;

        private string _settings;
        private TestSettingObject _settingObject;

        /// <summary>
        /// 试卷ID
        /// </summary>
        public int PaperID { get; set; }

        /// <summary>
        /// 试卷名称
        /// </summary>
        public string PaperName { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 考试模式：0 普通考试，大于 0 随机试卷，MODE_TASK、MODE_QUESTIONNAIRE
        /// </summary>
        public int TestMode { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        public int Category { get; set; }

        /// <summary>
        /// 是否在随机组中
        /// </summary>
        public bool IsInRandomGroup { get; set; }

        /// <summary>
        /// 大试卷的试卷ID列表
        /// </summary>
        public string PaperIDs { get; set; }

        /// <summary>
        /// 固定每题用时
        /// </summary>
        public bool FixedTime { get; set; }

        /// <summary>
        /// 自动换题
        /// </summary>
        public bool AutoChange { get; set; }

        /// <summary>
        /// 是否用密码登录
        /// </summary>
        public bool IsPasswordLogin { get; set; }

        /// <summary>
        /// 是否开放报名
        /// </summary>
        public bool OpenReg { get; set; }

        /// <summary>
        /// 报名是否需要审核
        /// </summary>
        public bool IsRegCheck { get; set; }

        /// <summary>
        /// 报名费
        /// </summary>
        public decimal RegFee { get; set; }

        /// <summary>
        /// 报名开始时间
        /// </summary>
        public DateTime RegStartTime { get; set; }

        /// <summary>
        /// 报名结束时间
        /// </summary>
        public DateTime RegEndTime { get; set; }

        /// <summary>
        /// 考试安排名称
        /// </summary>
        public string ArrangeName { get; set; }

        /// <summary>
        /// 考试开始时间
        /// </summary>
        public DateTime ArrangeBeginTime { get; set; }

        /// <summary>
        /// 考试结束时间
        /// </summary>
        public DateTime ArrangeEndTime { get; set; }

        /// <summary>
        /// 考试时长（分钟）
        /// </summary>
        public int TimealLocated { get; set; }

        /// <summary>
        /// 考试规则（XML）
        /// </summary>
        public string settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                _settingObject = null;
            }
        }

        /// <summary>
        /// 解析后的考试规则，随 settings 更新
        /// </summary>
        public TestSettingObject SettingObject
        {
            get
            {
                if (_settingObject == null)
                {
                    _settingObject = new TestSettingObject(_settings);
                }
                return _settingObject;
            }
        }
    }
}
