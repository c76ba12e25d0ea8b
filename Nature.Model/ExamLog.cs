/*
 * Holds one exam proctoring event and maps event type names to Chinese display names. EnumType
 * gives the client commands the fixed values 1 to 10 and then lists the proctoring events.
 * EventType stores a member name as text, and GetEventTypeName looks that text up in a fixed
 * dictionary, so display depends on the name string, not the number. The class is Serializable.
 */
using System;
using System.Collections.Generic;

namespace Nature.Model
{
    /// <summary>
    /// 考试日志（监考事件）
    /// </summary>
    [Serializable]
    public class ExamLog
    {
        /// <summary>
        /// 事件类型，EventType 与 ExamMessage.Type 中存放其名称
        /// </summary>
        public enum EnumType
        {
            // 发给考生端的指令
            READ_PAPER = 1,
            ADD_TIME = 2,
            EXTEND_TIME = 3,
            PAUSE = 4,
            RESUME = 5,
            LOGIN = 6,
            FORCE_SUBMIT = 7,
            MESSAGE = 8,
            DUP_LOGIN = 9,
            ALARM = 10,
            // 监考事件
            StudentLogin,
            StudentLoginAgain,
            StudentLoginLater,
            AgainLogin,
            StudentHandUp,
            StudentGetProcess,
            StudentAddTime,
            StudentExamCheat,
            TeacherReadPaper,
            TeacherSendMsg,
            TestStart,
            TestEnd,
            TestPause,
            TestRestore,
            StartNow,
            EndNow,
            AddTime,
            AppendTime,
            PaperAddTime,
            ForceSubmit,
            ForceCommitTest,
            Message,
            Backup,
            CurProcess,
            SameTimeClient,
            IllegalEnterExam,
            IllegalPosition,
            EnterClientCountError,
            OpenTopWin,
            CutWindow,
            WindowChanged,
            FaceVerifyFail,
            FaceverifyNotified,
            ExamNameChanged,
            ArchiveSummary,
            AppConnected
        }

        /// <summary>
        /// Each EnumType member name has a key here. The default comparer is case-sensitive, so
        /// "cutwindow" is not found. Some names share a label: FORCE_SUBMIT, ForceSubmit and
        /// ForceCommitTest all map to 强制交卷.
        /// </summary>
        private static readonly Dictionary<string, string> eventTypeNames = new Dictionary<string, string>
        {
            { "READ_PAPER", "收卷" }, { "ADD_TIME", "增加答题时间" }, { "EXTEND_TIME", "延长考试时间" },
            { "PAUSE", "暂停考试" }, { "RESUME", "恢复考试" }, { "LOGIN", "考生登录" },
            { "FORCE_SUBMIT", "强制交卷" }, { "MESSAGE", "发送消息" }, { "DUP_LOGIN", "重复登录" },
            { "ALARM", "告警" }, { "StudentLogin", "考生登录" }, { "StudentLoginAgain", "考生重复登录" },
            { "StudentLoginLater", "考生迟到登录" }, { "AgainLogin", "再次登录" }, { "StudentHandUp", "考生交卷" },
            { "StudentGetProcess", "获取考生进程" }, { "StudentAddTime", "考生加时" }, { "StudentExamCheat", "考生作弊" },
            { "TeacherReadPaper", "老师收卷" }, { "TeacherSendMsg", "老师发送消息" }, { "TestStart", "考试开始" },
            { "TestEnd", "考试结束" }, { "TestPause", "暂停考试" }, { "TestRestore", "恢复考试" },
            { "StartNow", "提前开始考试" }, { "EndNow", "提前结束考试" }, { "AddTime", "延长考试时间" },
            { "AppendTime", "追加时间" }, { "PaperAddTime", "试卷加时" }, { "ForceSubmit", "强制交卷" },
            { "ForceCommitTest", "强制交卷" }, { "Message", "消息" }, { "Backup", "备份" },
            { "CurProcess", "当前进程" }, { "SameTimeClient", "同时登录多个客户端" }, { "IllegalEnterExam", "非法进入考试" },
            { "IllegalPosition", "非法位置" }, { "EnterClientCountError", "客户端进入次数异常" }, { "OpenTopWin", "打开置顶窗口" },
            { "CutWindow", "切屏" }, { "WindowChanged", "切换窗口" }, { "FaceVerifyFail", "人脸验证失败" },
            { "FaceverifyNotified", "人脸验证通知" }, { "ExamNameChanged", "考试机名称修改" }, { "ArchiveSummary", "归档汇总" },
            { "AppConnected", "APP已连接" }
        };

        /// <summary>
        /// 事件类型的中文名称；未知的类型返回 defaultName，defaultName 为空时返回类型本身
        /// </summary>
        public static string GetEventTypeName(string eventType, string defaultName)
        {
            string name;
            // A null eventType skips the lookup, because TryGetValue throws on a null key.
            if (eventType != null && eventTypeNames.TryGetValue(eventType, out name))
            {
                return name;
            }
            // Example: ("CutWindow", "x") gives 切屏, ("Unknown", "") gives Unknown, and (null,
            // null) gives null.
            return string.IsNullOrEmpty(defaultName) ? eventType : defaultName;
        }

        public int EventID { get; set; }
        public int PaperID { get; set; }
        public int TestArrangeID { get; set; }
        public int TeacherUserID { get; set; }
        public string StudentUserIDs { get; set; }
        public string Position { get; set; }
        public DateTime EventTime { get; set; }
        /// <summary>
        /// Holds an EnumType member name for GetEventTypeName. A number stored here is not found,
        /// so it comes back as is or as defaultName.
        /// </summary>
        public string EventType { get; set; }
        public string EventMessage { get; set; }
        public string EventInfo { get; set; }
        public int Responsed { get; set; }
    }
}
