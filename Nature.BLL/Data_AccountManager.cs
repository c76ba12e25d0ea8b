using Nature.DAL.Util;
using System;

namespace Nature.BLL
{
    /// <summary>
    /// 资源分类类型
    /// </summary>
    public enum ParamType
    {
        /// <summary>
        /// 用户
        /// </summary>
        User,
        /// <summary>
        /// 用户组
        /// </summary>
        UserGroup,
        /// <summary>
        /// 用户角色
        /// </summary>
        Role,
        /// <summary>
        /// 学科
        /// </summary>
        Subject,
        /// <summary>
        /// 课程
        /// </summary>
        Course,
        /// <summary>
        /// 课程内容
        /// </summary>
        Content,
        /// <summary>
        /// 功能
        /// </summary>
        Feature,
        /// <summary>
        /// 功能包
        /// </summary>
        FeaturePartition,
        /// <summary>
        /// 试卷
        /// </summary>
        Paper,
        /// <summary>
        /// 题目
        /// </summary>
        Problem,
        /// <summary>
        /// 文件
        /// </summary>
        File,
        /// <summary>
        /// 考试批次
        /// </summary>
        TestArrange,
        /// <summary>
        /// 监考
        /// </summary>
        TestMonitor,

        /// <summary>
        /// 批阅任务相关
        /// </summary>
        MarkByPro,
        /// <summary>
        /// Like MarkByPro, this kind covers marking tasks.
        /// </summary>
        MarkByStu,

        /// <summary>
        /// 20141216新增，资源分类
        /// </summary>
        ResourceCategory,
        /// <summary>
        /// 20150121 考试成绩分析
        /// </summary>
        Point,
        /// <summary>
        /// 20150122 题库卷库的支持
        /// </summary>
        PaperLibrary,

        /// <summary>
        /// 考试申请的支持
        /// </summary>
        ExamApply,

        /// <summary>
        /// 以下是多参数模式
        /// </summary>
        SubjectIDs,
        /// <summary>
        /// Each "IDs" kind after SubjectIDs is the multi-value form of the single kind with the
        /// same stem.
        /// </summary>
        CourseIDs,
        ContentIDs,
        UserIDs,
        UserGroupIDs,
        RoleIDs,
        FeatureIDs,
        FeaturePartitionIDs,
        PaperIDs,
        ProblemIDs,
        FileIDs,
        /// <summary>
        /// Members have no explicit values. Inserting a member shifts the numeric value of every
        /// later one, including _String and _Count.
        /// </summary>
        TestArrangeIDs,


        /// <summary>
        /// 20150205 增加以字符串形式传递的参数
        /// </summary>
        _String,
        /// <summary>
        /// 20151204 计数
        /// </summary>
        _Count,
        Param, UserID, UserCount, GroupID, UserGroupID, UserGroupRole_New, SubjectID, SubjectId, Paper_ID, Paper_Name, Table_Counts, ParamType_ProblemId, PAPERPROBLEM, TESTUSER, N_PROBLEM, P_ARRAY, P_COURSE, P_FILE
    }

    /// <summary>
    /// 权限列表
    /// </summary>
    public enum Rights
    {
        /// <summary>
        /// 用户管理权限,读写，包含用户组
        /// </summary>
        User_Admin = 1,
        /// <summary>
        /// 用户增加修改删除
        /// </summary>
        User_AddModDel = 2,
        /// <summary>
        /// 用户课程管理
        /// </summary>
        User_Course = 3,
        /// <summary>
        /// 角色管理
        /// </summary>
        Role_Admin = 4,
        /// <summary>
        /// 组织管理权限
        /// </summary>
        Branch_Admin = 5,

        /// <summary>
        /// 功能管理权限
        /// </summary>
        Feature_Admin = 10,
        /// <summary>
        /// 功能增加修改删除
        /// </summary>
        Feature_AddModDel = 11,
        /// <summary>
        /// 功能包增加修改删除
        /// </summary>
        FeaturePart_AddModDel = 12,

        /// <summary>
        /// 学科管理权限
        /// </summary>
        Subject_Admin = 20,

        /// <summary>
        /// 课程管理权限
        /// </summary>
        Course_Admin = 30,
        /// <summary>
        /// 课程增加、修改、删除
        /// </summary>
        Course_AddModDel = 31,
        /// <summary>
        /// 课程用户管理
        /// </summary>
        Course_User = 32,
        /// <summary>
        /// 课程章节管理
        /// </summary>
        Course_Content = 33,
        /// <summary>
        /// 课程功能管理
        /// </summary>
        Course_Feature = 34,
        /// <summary>
        /// 课程的导入导出功能
        /// </summary>
        Course_IO = 35,

        /// <summary>
        /// 题目管理权限
        /// </summary>
        Problem_Admin = 50,
        /// <summary>
        /// 题目增加修改删除
        /// </summary>
        Problem_AddModDel = 51,
        /// <summary>
        /// 题目的导入，将题库导入到题目
        /// </summary>
        Problem_Import = 52,
        /// <summary>
        /// 题目查找权限
        /// </summary>
        Problem_Search = 53,
        /// <summary>
        /// 题目统计权限
        /// </summary>
        Problem_Static = 54,
        /// <summary>
        /// 题目导出权限
        /// </summary>
        Problem_Export = 55,

        /// <summary>
        /// 试卷管理权限
        /// </summary>
        Paper_Admin = 60,
        /// <summary>
        /// 试卷增加、修改、删除
        /// </summary>
        Paper_AddModDel = 61,
        /// <summary>
        /// 试卷打印试卷
        /// </summary>
        Paper_Print = 62,
        /// <summary>
        /// 试卷导入
        /// </summary>
        Paper_Import = 63,
        /// <summary>
        /// 试卷导出权限
        /// </summary>
        Paper_Export = 65,
        /// <summary>
        /// 试卷分析权限
        /// </summary>
        Paper_Analyze = 64,
        /// <summary>
        /// 试卷比较权限
        /// </summary>
        Paper_Compare = 66,

        /// <summary>
        /// 考试管理权限
        /// </summary>
        Exam_Admin = 70,
        /// <summary>
        /// 考试在线报名
        /// </summary>
        Exam_Online = 71,
        /// <summary>
        /// 考试安排
        /// </summary>
        Exam_Arrange = 72,
        /// <summary>
        /// 考试管理
        /// </summary>
        Exam_Manage = 73,
        /// <summary>
        /// 考试批阅
        /// </summary>
        Exam_Score = 74,
        /// <summary>
        /// 练习
        /// </summary>
        Exam_Practice = 75,
        /// <summary>
        /// 考试设置
        /// </summary>
        Exam_Setting = 76,
        /// <summary>
        /// 考试成绩查询
        /// </summary>
        Exam_QueryScore = 77,
        /// <summary>
        /// 考试成绩调分的权限
        /// </summary>
        Exam_AdjustScore = 78,
        /// <summary>
        /// 考试成绩确认的权限
        /// </summary>
        Exam_ScoreConfirm = 79,

        /// <summary>
        /// 学习管理权限
        /// </summary>
        Study_Admin = 80,
        /// <summary>
        /// 学习安排
        /// </summary>
        Study_Arrange = 81,
        /// <summary>
        /// 学习内容
        /// </summary>
        Study_Content = 82,
        /// <summary>
        /// 学习统计
        /// </summary>
        Study_Stat = 83,
        /// <summary>
        /// 考勤管理
        /// </summary>
        Attendance_Manage = 84,

        /// <summary>
        /// 成绩管理权限
        /// </summary>
        Score_Admin = 200,
        /// <summary>
        /// 成绩导入
        /// </summary>
        Score_Import = 201,
        /// <summary>
        /// 成绩发布
        /// </summary>
        Score_Publish = 202,
        /// <summary>
        /// 成绩查询
        /// </summary>
        Score_Query = 203,
        /// <summary>
        /// 成绩设置
        /// </summary>
        Score_Help = 204,
        /// <summary>
        /// 成绩确认
        /// </summary>
        Score_Confirm = 205,

        /// <summary>
        /// 审核试卷
        /// </summary>
        Paper_Audit = 90,

        /// <summary>
        /// 审核试题
        /// </summary>
        Problem_Audit = 100,

        /// <summary>
        /// 作业安排权限
        /// </summary>
        Work_arrange = 111,

        /// <summary>
        /// 作业批改权限
        /// </summary>
        Work_correction = 112,

        /// <summary>
        /// 作业成绩权限
        /// </summary>
        Work_score = 113,

        /// <summary>
        /// 资源管理权限
        /// </summary>
        Resources_Manage = 120,

        /// <summary>
        /// 资源目录管理权限
        /// </summary>
        Resources_Category = 121,

        /// <summary>
        /// 课件管理权限
        /// </summary>
        Resources_CoursewareManage = 122,
        /// <summary>
        /// 课件库管理权限
        /// </summary>
        Resources_LibarayManage = 123,
        /// <summary>
        /// 课件统计权限
        /// </summary>
        Resources_CoursewareStatistics = 124,
        /// <summary>
        /// 课件库统计权限
        /// </summary>
        Resources_LibarayStatistics = 125,
        /// <summary>
        /// 课程学习权限
        /// </summary>
        Resources_StudyStatistics = 126,


        /// <summary>
        /// 调查问卷管理权限
        /// </summary>
        Questionnaire_Manage = 130,

        /// <summary>
        /// 调查问卷统计权限
        /// </summary>
        Questionnaire_Statistics = 131,


        /// <summary>
        /// 培训积分管理权限
        /// </summary>
        StudyPoints_Manage = 140,
        /// <summary>
        /// 培训积分统计权限
        /// </summary>
        StudyPoints_Statistics = 141,

        /// <summary>
        /// 积分管理权限
        /// </summary>
        Points_Manage = 150,

        /// <summary>
        /// 充值卡
        /// </summary>
        Points_RechargeableCardManage = 151,

        /// <summary>
        /// 积分消费统计
        /// </summary>
        Points_PointConsumeStatistics = 152,

        /// <summary>
        /// 充值消费统计
        /// </summary>
        Points_RechargeConsumeStatistics = 153,
        /// <summary>
        /// 银行账户充值管理权限
        /// </summary>
        Points_BankAccount = 154,
        /// <summary>
        /// 积分/货币的转换设置
        /// </summary>
        Points_PointMoneySetting = 155
    }

    /// <summary>
    /// 银行账户的类型
    /// </summary>
    public enum AccountType
    {
        // 充值方式
        /// <summary>
        ///  没有该项充值方式
        /// </summary>
        Recharge1 = 1,
        /// <summary>
        ///  银行转账
        /// </summary>
        Recharge2 = 2,
        /// <summary>
        ///  人工录入
        /// </summary>
        Recharge3 = 3,

        /// <summary>
        /// 网银在线充值
        /// </summary>
        BankOnline_Recharge = 4,

        // 消费支出方式
        /// <summary>
        ///  分配试题包
        /// </summary>
        Consumption1 = 1,
        /// <summary>
        ///  人工录入
        /// </summary>
        Consumption2 = 2,
        /// <summary>
        ///  人工录入
        /// </summary>
        Consumption3 = 3,

        /// <summary>
        /// 下载试题
        /// </summary>
        Consume_DownloadProblem = 4
    }

    /// <summary>
    /// 银行账户类型分类
    /// </summary>
    public enum AccountCategory
    {
        /// <summary>
        /// The categories carry only the numbers 0 and 1, with no further meaning in this code.
        /// </summary>
        Category0 = 0,
        Category1 = 1,
    }

    /// <summary>
    /// 测试类型
    /// </summary>
    public enum TestCategory
    {
        /// <summary>
        /// 一般测试
        /// </summary>
        NormalTest = 0,
        /// <summary>
        /// 期中测验
        /// </summary>
        MiddleTest = 1,
        /// <summary>
        /// 期末测验
        /// </summary>
        FinalTest = 2,
        /// <summary>
        /// 补考
        /// </summary>
        AdditionTest = 3,
        /// <summary>
        /// 结业测验
        /// </summary>
        GraduationTest = 4,
        /// <summary>
        /// 模拟、
        /// </summary>
        QT_SimulationTest = 800,
        /// <summary>
        /// 自律
        /// </summary>
        QT_FormalExam = 802,
        /// <summary>
        /// 作业
        /// </summary>
        Homework = -1,
        /// <summary>
        /// 练习
        /// </summary>
        PracticeTest = -2,
        /// <summary>
        /// 问卷调查
        /// </summary>
        Questionnaire = -3,
        /// <summary>
        /// 学估测评
        /// </summary>
        Evaluation = -4,
        /// <summary>
        /// Negative values sit with homework, practice, questionnaire and evaluation.
        /// </summary>
        SoldaZa = -5,
        /// <summary>
        /// 日常成绩
        /// </summary>
        DailyTotalScore = 10,
        /// <summary>
        /// 课程总成绩
        /// </summary>
        CourseTotalScore = 11,
        /// <summary>
        /// 运营分计算明细
        /// </summary>
        Calc_OperationScore = 12,
        /// <summary>
        /// 试卷成绩计算明细
        /// </summary>
        Calc_PaperScore = 13,
    }

    /// <summary>
    /// 20151016 考试终端枚举
    /// </summary>
    public enum ExamTerminal
    {
        /// <summary>
        /// 非强制
        /// </summary>
        NoAstrictTerminal = 1,
        /// <summary>
        /// APP 强制
        /// </summary>
        APP = 2,
        /// <summary>
        /// PC端WEB考试考试强制
        /// </summary>
        WEB = 3,
        /// <summary>
        /// PC全屏端考试客户端强制
        /// </summary>
        WinClient = 4,
        /// <summary>
        /// APP和PC全屏端强制
        /// </summary>
        APP_And_Client = 5,
        /// <summary>
        /// APP强制，兼容APP
        /// </summary>
        [Obsolete]
        APPTermina = 2,
        /// <summary>
        /// PC端WEB考试考试强制，兼容WEB
        /// </summary>
        [Obsolete]
        PCWebTermina = 3,
        /// <summary>
        /// PC全屏端考试客户端强制，兼容
        /// </summary>
        [Obsolete]
        PCFullScreenTermina = 4,
        /// <summary>
        /// APP和PC全屏端强制，兼容
        /// </summary>
        [Obsolete]
        APPAndPCFullScreenTermina = 5,
    }
}
