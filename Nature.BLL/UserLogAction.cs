using System;
using System.Collections.Generic;
using System.Text;
using Nature.DAL;
using Nature.Model;
using Nature.Common;


namespace Nature.BLL
{
    /// <summary>
    /// 用户日志的操作基类
    /// </summary>
    public class UserLogAction
    {
        /// <summary>
        /// 操作的字段
        /// </summary>
        protected Dictionary<string, string> logactiondics;
        /// <summary>
        /// 操作的字段
        /// </summary>
        public Dictionary<string, string> logActionDics
        {
            // Returns the live dictionary, not a copy, so callers that add or remove keys change
            // this instance's table.
            get
            {
                return logactiondics;
            }
            set
            {
                // Replaces the whole table for this instance only; the static Action fields below
                // are unaffected.
                logactiondics = value;
            }
        }

        /// <summary>
        /// Fixed at 3, so both gated blocks below always run. Lowering it to 2 drops the courseware
        /// and folder keys; lowering it below 2 also drops the card, cash-pay and face-value keys.
        /// </summary>
        int ProductType = 3;//产品类型

        /// <summary>
        /// 构造函数
        /// </summary>
        public UserLogAction()
        {
            // Each instance builds its own table, so one instance's changes never reach another.
            // Every Add below throws ArgumentException if the key is already present, so a
            // repeated key makes the constructor itself fail.
            logactiondics = new Dictionary<string, string>();

            #region "用户操作"
            //登陆退出
            logactiondics.Add("User_Login", "用户登录");
            // Keys here are the action names used in log records. Their values are short labels,
            // separate from the per-action templates in the static fields.
            logactiondics.Add("User_Logout", "用户登出");
            //用户操作
            logactiondics.Add("User_Insert", "新建用户");
            logactiondics.Add("User_Update", "修改用户");
            logactiondics.Add("User_Delete", "删除用户");
            //修改密码
            logactiondics.Add("User_UpdatePwd", "修改用户密码");
            //导入用户
            logactiondics.Add("User_Import", "批量导入用户");
            //批量新建
            logactiondics.Add("User_InsertBulk", "批量新建用户");
            //用户组
            logactiondics.Add("User_AddGroup", "将用户添加到用户组");
            // Values stay unique per key, even where two actions read alike, as here and in the
            // line above.
            logactiondics.Add("User_MoveGroup", "将用户移动到用户组");
            //批量修改默认专业
            logactiondics.Add("User_DefaultSubject", "批量修改用户的默认专业");
            // Role and course grants for a single user are grouped with user actions, not with
            // role management.
            logactiondics.Add("User_Role", "设置用户的角色");
            logactiondics.Add("User_Course", "设置用户的课程授权");

            // Role keys sit in the user region. Moving them elsewhere is fine, as long as no key
            // is added twice.
            logactiondics.Add("Role_Insert", "新建角色");
            logactiondics.Add("Role_Update", "修改角色");
            logactiondics.Add("Role_Delete", "删除角色");
            #endregion

            #region "用户组管理"

            // User-group keys parallel the user keys above. A group-level grant uses its own key,
            // so it stays distinguishable from a user-level grant.
            logactiondics.Add("UserGroup_Insert", "新建用户组");
            logactiondics.Add("UserGroup_Update", "修改用户组");
            logactiondics.Add("UserGroup_Delete", "删除用户组");
            //权限
            logactiondics.Add("UserGroup_Role", "设置用户组的角色");
            logactiondics.Add("UserGroup_Course", "设置用户组的课程授权");
            #endregion

            #region "指标管理"
            // Feature and feature-partition actions are separate keys, so their entries can be
            // told apart.
            logactiondics.Add("Feature_Insert", "新建指标");
            logactiondics.Add("Feature_Update", "修改指标");
            logactiondics.Add("Feature_Delete", "删除指标");
            logactiondics.Add("FeaturePartition_Insert", "新建指标分区");
            logactiondics.Add("FeaturePartition_Update", "修改指标分区");
            logactiondics.Add("FeaturePartition_Delete", "删除指标分区");
            #endregion

            #region "课程管理"
            //专业
            logactiondics.Add("Subject_Insert", "新建专业");
            logactiondics.Add("Subject_Update", "修改专业");
            logactiondics.Add("Subject_Delete", "删除专业");
            //课程
            logactiondics.Add("Course_Insert", "新建课程");
            logactiondics.Add("Course_Update", "修改课程");
            logactiondics.Add("Course_Delete", "删除课程");
            // Permission, content and feature changes to a course each get their own key, rather
            // than all being logged as a course update.
            logactiondics.Add("Course_Permission", "修改课程的授权");
            logactiondics.Add("Course_Content", "修改课程的内容章节");
            logactiondics.Add("Course_Feature", "修改课程的指标项目");
            #endregion

            #region "试题管理"
            logactiondics.Add("Problem_Insert", "新建试题");
            logactiondics.Add("Problem_Update", "修改试题");
            logactiondics.Add("Problem_Delete", "删除试题");
            logactiondics.Add("Problem_Statistics", "统计试题");
            // The import key is separate from Problem_Insert, so a bulk import stays
            // distinguishable from single inserts.
            logactiondics.Add("Problem_Import", "从文件中导入试题到课程中");
            #endregion

            #region "课程资源管理"
            logactiondics.Add("File_Permission", "修改文件的授权");
            #endregion

            #region "试卷管理"
            // Export, print and copy are logged as distinct actions, not as Paper_Update.
            logactiondics.Add("Paper_Insert", "新建试卷");
            logactiondics.Add("Paper_Update", "修改试卷");
            logactiondics.Add("Paper_Delete", "删除试卷");
            logactiondics.Add("Paper_Copy", "复制试卷");
            // Template deletion has its own key, separate from Paper_Delete.
            logactiondics.Add("Paper_TemplateDelete", "删除试卷模板");
            logactiondics.Add("Paper_ExportWord", "导出试卷为Word");
            logactiondics.Add("Paper_ExportHtml", "导出试卷为Html");
            logactiondics.Add("Paper_Print", "打印试卷");
            #endregion 

            #region "考试安排"
            // Keys for test arrangement actions. Adding or removing a student uses keys distinct
            // from batch changes.
            logactiondics.Add("TestArrange_Insert", "添加批次");
            logactiondics.Add("TestArrange_Update", "修改批次");
            logactiondics.Add("TestArrange_Delete", "删除批次");
            logactiondics.Add("TestArrange_ExamApply", "考试报名");
            logactiondics.Add("TestArrange_DeleteStudent", "删除考生");
            #endregion

            #region "成绩查询"
            // Both export keys are listed here; the static Action fields further down may carry
            // different names for the same exports.
            logactiondics.Add("ScoreQuery_ExportScore", "导出成绩单");
            logactiondics.Add("ScoreQuery_ExportAllStudentPaper", "导出考生试卷");
            #endregion

            #region "考试监控"
            // A single key with no sub-action covers all monitoring.
            logactiondics.Add("TestMonitor", "考试监控");
            #endregion

            #region "成绩批改"
            // Marking by problem and marking by student are separate keys, so either marking path
            // can be tracked.
            logactiondics.Add("Mark_Pro", "按题目批改试卷成绩");
            logactiondics.Add("Mark_Stu", "按考生批改试卷成绩");
            #endregion

            // Included only when ProductType is at least 2; with the current value of 3 this block
            // always runs.
            if (ProductType >= 2)
            {
                #region "充值卡管理"
                // The spelling of these keys must match the names stored with existing log rows,
                // or lookups by key stop matching.
                logactiondics.Add("RechareableCard_Insert", "制作充值卡");
                logactiondics.Add("RechareableCard_Delet", "删除充值卡");
                #endregion

                #region 充值管理
                // Cash and card top-ups are separate keys.
                logactiondics.Add("Cash_Pay", "现金充值");
                logactiondics.Add("Card_Pay", "充值卡充值");
                #endregion

                #region "面值管理"
                // Face-value keys are present under the same ProductType condition as the card
                // keys.
                logactiondics.Add("MoneyPoint_Insert", "新增积分金额面值");
                logactiondics.Add("MoneyPoint_Update", "修改积分金额面值");
                logactiondics.Add("MoneyPoint_Delete", "删除积分金额面值");
                #endregion
            }

            // Included only when ProductType is at least 3; with the current value this block
            // always runs.
            if (ProductType >= 3)
            {
                #region "课件管理"
                // Category keys for courseware resources.
                logactiondics.Add("SourceCategory_Insert", "添加课件资源类别");
                logactiondics.Add("SourceCategory_Update", "修改课件资源类别");
                logactiondics.Add("SourceCategory_Delete", "删除课件资源类别");

                // Folder creation has its own key, while rename and delete share the FolderOrFile
                // prefix for both files and folders.
                logactiondics.Add("Folder_Create", "新建文件夹");
                logactiondics.Add("FolderOrFile_Update", "重命名文件名");
                logactiondics.Add("FolderOrFile_Delete", "删除文件");
                #endregion
            }

            #region 卷库测验
            // Added unconditionally, whatever the ProductType.
            logactiondics.Add("Exam_Insert", "添加卷库考试");
            logactiondics.Add("Exam_Delete", "删除卷库考试");
            #endregion

            #region 线下成绩上传
            // The key prefix starts lower-case, unlike the others. Lookups are case-sensitive, so
            // it must be matched exactly.
            logactiondics.Add("offlineScore_Upload", "线下成绩上传");
            logactiondics.Add("offlineScore_Update", "成绩修改");
            logactiondics.Add("offlineScore_DeleteCourseScore", "删除课程成绩");
            logactiondics.Add("offlineScore_DeleteStudentScore", "删除学员成绩");
            logactiondics.Add("offlineScore_ModifyStudentScore", "修改学员成绩");
            #endregion

            #region 安全性
            // The lock key is recorded for a user whose password attempts ran out, separate from
            // an admin's bulk lock below.
            logactiondics.Add("Password_CheckLocked", "密码超过次数锁定");

            // Bulk lock and unlock are separate keys.
            logactiondics.Add("UserManager_Locked", "批量锁定用户");
            logactiondics.Add("UserManager_UNLocked", "批量解锁用户");
            #endregion
            // The table is complete at this point; callers can rely on every key above being
            // present after construction.
            StringBuilder sb = new StringBuilder();
        }

        #region 行为-1

        /// <summary>
        /// 用户登录
        /// 参数1：用户名
        /// 模式1
        /// </summary>
        public static Action User_Login = new Action("User_Login", "用户{0}登陆", 1);
        /// <summary>
        /// 用户登出
        /// 参数1：用户名
        /// 模式1
        /// </summary>
        public static Action User_Logout = new Action("User_Logout", "用户{0}登出", 1);
        /// <summary>
        /// 新建用户
        /// 参数1：用户名
        /// 模式1
        /// </summary>
        public static Action User_Insert = new Action("User_Insert", "新建用户{0}", 1);
        /// <summary>
        /// 修改用户
        /// 参数1：用户名
        /// 模式1
        /// </summary>
        public static Action User_Update = new Action("User_Update", "修改用户{0}", 1);
        /// <summary>
        /// 删除用户
        /// 参数1：删除的用户名
        /// 参数2：批量或者单个删除
        /// 模式1
        /// </summary>
        public static Action User_Delete = new Action("User_Delete", "删除{0}用户{1}", 2);
        /// <summary>
        /// 修改用户密码
        /// 参数1：用户名
        /// 模式1
        /// </summary>
        public static Action User_UpdatePwd = new Action("User_UpdatePwd", "修改用户密码{0}改为{1}", 2);

        /// <summary>
        /// 快速导入用户
        /// 1.用户名
        /// 模式1
        /// </summary>
        public static Action User_Import = new Action("User_Import", "批量导入{0}用户", 1);
        /// <summary>
        /// 批量新建用户
        /// 1.删除类型
        /// 2.新建的用户名
        /// 模式2
        /// </summary>
        public static Action User_InsertBulk = new Action("User_InsertBulk", "批量新建{0}用户{1}", 2);

        /// <summary>
        /// 添加到用户组
        /// 参数1：用户组名
        /// 参数2：批量或者单个删除
        /// 参数3：被添加的用户
        /// 模式3
        /// </summary>
        public static Action User_AddGroup = new Action("User_AddGroup", "将{1}用户{2}添加到用户组{0}", 3);
        /// <summary>
        /// 添加到用户组
        /// 参数1：用户组名
        /// 参数2：批量或者单个删除
        /// 参数3：被添加的用户
        /// 模式3
        /// </summary>
        public static Action User_MoveGroup = new Action("User_MoveGroup", "将{1}用户{2}移动到用户组{0}", 3);
		
        /// <summary>
        /// 用户角色授权
        /// 参数1：用户名
        /// 参数2：角色名称
        /// 模式2
        /// </summary>
        public static Action User_Role = new Action("User_Role", "设置用户{0}的角色{1}", 2);
        /// <summary>
        /// 用户课程授权
        /// 参数1：用户名
        /// 参数2：课程名
        /// 模式2
        /// </summary>
        public static Action User_Course = new Action("User_Course", "设置用户{0}的课程授权{1}", 2);

        /// <summary>
        /// 批量修改用户默认专业
        /// 1.用户名
        /// 模式1
        /// </summary>
        public static Action User_DefaultSubject = new Action("User_DefaultSubject", "批量修改{1}用户{2}的默认专业为{0}", 1);

        //角色
        /// <summary>
        /// 新建角色
        /// 参数1：角色名称
        /// 模式1
        /// </summary>
        public static Action Role_Insert = new Action("Role_Insert", "新建角色{0}", 1);
        /// <summary>
        /// 修改角色
        /// 参数1：角色名称
        /// 模式1
        /// </summary>
        public static Action Role_Update = new Action("Role_Update", "修改角色{0}", 1);
        /// <summary>
        /// 删除角色
        /// 参数1：角色名称
        /// 模式1
        /// </summary>
        public static Action Role_Delete = new Action("Role_Delete", "删除{0}角色{1}", 2);

        //用户组
        /// <summary>
        /// 新建用户组
        /// 参数1：用户组名
        /// 模式1
        /// </summary>
        public static Action UserGroup_Insert = new Action("UserGroup_Insert", "新建用户组{0}", 1);
        /// <summary>
        /// 修改用户组
        /// 参数1：用户组名
        /// 模式1
        /// </summary>
        public static Action UserGroup_Update = new Action("UserGroup_Update", "修改用户组{0}", 1);
        /// <summary>
        /// 删除用户组
        /// 参数1：用户组名
        /// 模式1
        /// </summary>
        public static Action UserGroup_Delete = new Action("UserGroup_Delete", "删除用户组{0}", 1);
        /// <summary>
        /// 修改用户组角色
        /// 参数1：用户组名
        /// 参数2：对应的角色名
        /// 模式2
        /// </summary>
        public static Action UserGroup_Role = new Action("UserGroup_Role", "设置用户组{0}的角色{1}", 2);
        /// <summary>
        /// 修改用户组授权
        /// 参数1：用户组名
        /// 参数2：对应的角色名
        /// 模式2
        /// </summary>
        public static Action UserGroup_Course = new Action("UserGroup_Course", "设置用户组{0}的课程授权{1}", 2);

        #endregion

        #region 行为-20+
        /// <summary>
        /// 新建指标
        /// 参数1：指标名称
        /// 模式1
        /// </summary>
        public static Action Feature_Insert = new Action("Feature_Insert", "新建指标{0}", 1);
        /// <summary>
        /// 修改指标
        /// 参数1：指标名称
        /// 模式1
        /// </summary>
        public static Action Feature_Update = new Action("Feature_Update", "修改指标{0}", 1);
        /// <summary>
        /// 删除指标
        /// 参数1：指标名称
        /// 参数2：删除的数量
        /// 模式2
        /// </summary>
        public static Action Feature_Delete = new Action("Feature_Delete", "删除{0}指标{1}", 2);

        /// <summary>
        /// 新建指标分区
        /// 参数1：指标名称
        /// 模式1
        /// </summary>
        public static Action FeaturePartition_Insert = new Action("FeaturePartition_Insert", "新建指标分区{0}", 1);
        /// <summary>
        /// 修改指标分区
        /// 参数1：指标名称
        /// 模式1
        /// </summary>
        public static Action FeaturePartition_Update = new Action("FeaturePartition_Update", "修改指标分区{0}", 1);
        /// <summary>
        /// 删除指标分区
        /// 参数1：指标名称
        /// 模式1
        /// </summary>
        public static Action FeaturePartition_Delete = new Action("FeaturePartition_Delete", "删除指标分区{0}", 1);
        #endregion

        #region 行为-30+
        //专业
        /// <summary>
        /// 新建专业
        /// 参数1：专业名称
        /// 模式1
        /// </summary>
        public static Action Subject_Insert = new Action("Subject_Insert", "新建专业{0}", 1);
        /// <summary>
        /// 修改专业
        /// 参数1：专业名称
        /// 模式1
        /// </summary>
        public static Action Subject_Update = new Action("Subject_Update", "修改专业{0}", 1);
        /// <summary>
        /// 删除专业
        /// 参数1：专业名称
        /// 模式1
        /// </summary>
        public static Action Subject_Delete = new Action("Subject_Delete", "删除专业{0}", 1);

        //课程
        /// <summary>
        /// 新建课程
        /// 参数1：课程名称
        /// 模式1
        /// </summary>
        public static Action Course_Insert = new Action("Course_Insert", "新建课程{0}", 1);
        /// <summary>
        /// 修改课程
        /// 参数1：课程名称
        /// 模式1
        /// </summary>
        public static Action Course_Update = new Action("Course_Update", "修改课程{0}", 1);
        /// <summary>
        /// 删除课程
        /// 参数1：课程名称
        /// 参数2：删除的数量
        /// 模式2
        /// </summary>
        public static Action Course_Delete = new Action("Course_Delete", "删除{0}课程{1}", 2);
        /// <summary>
        /// 修改课程授权
        /// 参数1：课程名称
        /// 模式1 
        /// </summary>
        public static Action Course_Permission = new Action("Course_Permission", "修改课程{0}的授权", 1);
        /// <summary>
        /// 修改课程章节
        /// 参数1：课程名称
        /// 模式1
        /// </summary>
        public static Action Course_Content = new Action("Course_Content", "修改课程{0}的内容章节", 1);
        /// <summary>
        /// 修改课程指标
        /// 参数1：课程名称
        /// 模式1
        /// </summary>
        public static Action Course_Feature = new Action("Course_Feature", "修改课程{0}的指标项目", 1);

        /// <summary>
        /// 导入课程列表
        /// </summary>
        public static Action Course_InsertBulk = new Action("Course_InsertBulk", "导入课程列表", 0);

        /// <summary>
        /// 导入课程内容
        /// </summary>
        public static Action Course_ImportContents = new Action("Course_ImportContents", "导入课程列表", 0);

        #endregion

        #region 行为40+
        /// <summary>
        /// 修改文件授权
        /// 参数1：文件名称
        /// </summary>
        public static Action File_Permission = new Action("File_Permission", "修改文件{0}的授权", 1);
        #endregion

        #region 行为50+
        /// <summary>
        /// 新建试题
        /// 参数1：试题类型
        /// 参数2：所属课程
        /// 参数3：试题序号
        /// 模式3
        /// </summary>
        public static Action Problem_Insert = new Action("Problem_Insert", "新建试题{0}", 1);
        /// <summary>
        /// 修改试题
        /// 参数1：试题序号
        /// 模式1
        /// </summary>
        public static Action Problem_Update = new Action("Problem_Update", "修改试题{0}", 1);
        /// <summary>
        /// 删除试题
        /// 参数1：删除的试题数量
        /// 参数2：试题序号
        /// 模式2
        /// </summary>
        public static Action Problem_Delete = new Action("Problem_Delete", "删除{0}试题{1}", 2);
        /// <summary>
        /// 统计试题
        /// 参数1：课程
        /// 模式1
        /// </summary>
        public static Action Problem_Statistics = new Action("Problem_Statistics", "统计试题", 0);


        /// <summary>
        /// 导入试题
        /// 参数1：题型
        /// 参数2：课程名称
        /// 参数4：目标文件
        /// 参数3：序号或范围
        /// 模式4
        /// </summary>
        public static Action Problem_Import = new Action("Problem_Import", "从文件{2}中导入{0}试题{3}，到课程{1}中", 3);


        #endregion

        #region 行为60+
        /// <summary>
        /// 新建试卷
        /// 参数1：试卷名称
        /// </summary>
        public static Action Paper_Insert = new Action("Paper_Insert", "新建试卷{0}", 1);
        /// <summary>
        /// 修改试卷
        /// 参数1：试卷名称
        /// </summary>
        public static Action Paper_Update = new Action("Paper_Update", "修改试卷{0}", 1);
        /// <summary>
        /// 删除试卷
        /// 参数1：删除数量
        /// 参数2：试卷名称
        /// </summary>
        public static Action Paper_Delete = new Action("Paper_Delete", "删除{0}试卷{1}", 2);
        /// <summary>
        /// 复制试卷
        /// 参数1：试卷名称
        /// </summary>
        public static Action Paper_Copy = new Action("Paper_Copy", "复制试卷{0}", 1);
        /// <summary>
        /// 删除试卷模板
        /// 参数1：试卷模板数量
        /// 参数2：试卷模板名称
        /// </summary>
        public static Action Paper_TemplateDelete = new Action("Paper_TemplateDelete", "删除{0}试卷模板{1}", 1);
        /// <summary>
        /// 导出试卷为Word
        /// 参数1：试卷名称
        /// </summary>
        public static Action Paper_Export_Word = new Action("Paper_ExportWord", "导出试卷{0}为Word", 1);
        /// <summary>
        /// 导出试卷为html
        /// 参数1：试卷名称
        /// </summary>
        public static Action Paper_Export_Html = new Action("Paper_ExportHtml", "导出试卷{0}为Html", 1);
        /// <summary>
        /// 打印试卷
        /// 参数1：试卷名称
        /// </summary>
        public static Action Paper_Print = new Action("Paper_Print", "打印试卷{0}", 1);

        /// <summary>
        /// 查看试卷
        /// 参数1：试卷名称
        /// </summary>
        public static Action Paper_View = new Action("Paper_View", "查看试卷{0}", 1);

        #endregion

        #region 行为70+
        /// <summary>
        /// 添加批次
        /// 参数1：批次名称
        /// </summary>
        public static Action TestArrange_Insert = new Action("TestArrange_Insert", "添加批次{0}", 1);
        /// <summary>
        /// 修改批次
        /// 参数1：批次名称
        /// </summary>
        public static Action TestArrange_Update = new Action("TestArrange_Update", "修改批次{0}", 1);
        /// <summary>
        /// 删除批次
        /// 参数1：批次名称
        /// </summary>
        public static Action TestArrange_Delete = new Action("TestArrange_Delete", "删除批次{0}", 1);

        /// <summary>
        /// 为考试添加考生
        /// 参数1：考试名称
        /// 参数2：考生名称
        /// </summary>
        public static Action TestArrange_AddStudent = new Action("TestArrange_AddStudent", "为考试{0}添加{1}考生", 2);
        /// <summary>
        /// 为考试添加组
        /// 参数1：考试名称
        /// 参数2：组名
        /// </summary>
        public static Action TestArrange_AddGroup = new Action("TestArrange_AddGroup", "为考试{0}添加{1}组", 2);
        /// <summary>
        /// 为考试删除考生
        /// 参数1：考试名称
        /// 参数2：考生
        /// 模式2
        /// </summary>
        public static Action TestArrange_DeleteStudent = new Action("TestArrange_DeleteStudent", "为考试{0}删除{1}考生", 2);
        /// <summary>
        /// 为考试导入考生
        /// 参数1：考试名称
        /// 参数2：考生名称
        /// </summary>
        public static Action TestArrange_ImportStudent = new Action("TestArrange_ImportStudent", "为考试{0}导入{1}考生", 2);

        /// <summary>
        /// 考生报名
        /// 参数1：学生
        /// 参数2：考试名称
        /// 模式2
        /// </summary>
        public static Action TestArrange_ExamApply = new Action("TestArrange_ExamApply", "考生{0}报名了{1}考试", 2);

        /// <summary>
        /// 导出考试安排
        /// 参数1：考试名称
        /// 模式1
        /// </summary>
        public static Action TestArrange_ExportExamData = new Action("TestArrange_ExportExamData", "导出{0}考试安排信息", 1);

        /// <summary>
        /// 导入考试安排
        /// 参数1：考试名称
        /// 模式1
        /// </summary>
        public static Action TestArrange_ImportExamData = new Action("TestArrange_ImportExamData", "导入{1}考试安排信息", 1);
        /// <summary>
        /// 试卷成绩查询
        /// </summary>
        public static Action ScoreQuery_PaperQuery = new Action("ScoreQuery_Query", "查询了试卷的成绩!", 0);
        /// <summary>
        /// 考生成绩查询
        /// </summary>
        public static Action ScoreQuery_StudentQuery = new Action("ScoreQuery_Query", "查询了考生的成绩!", 0);
        /// <summary>
        /// 成绩高级查询
        /// </summary>
        public static Action ScoreQuery_AdvanceQuery = new Action("ScoreQuery_Query", "执行高级查询!", 0);
        /// <summary>
        /// 导出成绩单
        /// 参数1：试卷名称
        /// </summary>
        public static Action ScoreQuery_ExportScore = new Action("ScoreQuery_ImportScore", "导出{0}的试卷成绩", 1);

        /// <summary>
        /// 导出考生试卷
        /// 参数1：试卷名称
        /// </summary>
        public static Action ScoreQuery_ExportAllStudentPaper = new Action("ScoreQuery_ImportAllStudentPaper", "导出{0}所有考生的试卷", 1);
        /// <summary>
        /// 导出成绩单
        /// 参数1：试卷名称
        /// </summary>
        [Obsolete]
        public static Action ScoreQuery_ImportScore = new Action("ScoreQuery_ImportScore", "导出{0}的试卷成绩", 1);

        /// <summary>
        /// 导出考生试卷
        /// 参数1：试卷名称
        /// </summary>
        [Obsolete]
        public static Action ScoreQuery_ImportAllStudentPaper = new Action("ScoreQuery_ImportAllStudentPaper", "导出{0}所有考生的试卷", 1);



        /// <summary>
        /// 调整成绩分数
        /// 参数1：学生
        /// 参数2：考试
        /// </summary>
        public static Action ScoreAdmin_AdjustScore = new Action("ScoreAdmin_AdjustScore", "调整学员{0}的{1}考试得分，{2}分", 3);


        /// <summary>
        /// 确认成绩修改
        /// 参数1：学生
        /// 参数2：考试
        /// 参数3：得分
        /// </summary>
        public static Action ScoreAdmin_ApplyAdjustScore = new Action("ScoreAdmin_ApplyAdjustScore", "审核确认：将学员{0}的{1}考试分数调整为{2}分", 3);

        /// <summary>
        /// 上传考试成绩
        /// 参数1：考试名称，参数2：课程名称,3:人数
        /// </summary>
        public static Action ScoreAdmin_XM_SubmitResults = new Action("ScoreAdmin_XM_SubmitResults", "向HAECO上传了{0}考试的{1}等{2}个学员的成绩！", 3);
        #endregion

        #region 行为80+
        /// <summary>
        /// 考试监控
        /// </summary>
        public static Action TestMonitor = new Action("TestMonitor", "考试监控{0}", 1);
        #endregion

        #region 行为90+
        /// <summary>
        /// 按题目批改试卷
        /// 参数1：试卷名称
        /// 参数2：题目数量
        /// 模式2
        /// </summary>
        public static Action Mark_Pro = new Action("Mark_Pro", "按题目批改试卷{0}{1}题的成绩", 2);
        /// <summary>
        /// 按考生批改试卷
        /// 参数1：考试名称
        /// 参数2：考生名称
        /// 模式2
        /// </summary>
        public static Action Mark_Stu = new Action("Mark_Stu", "按考生批改试卷{0}{1}学员的成绩", 2);
        #endregion

        #region 行为100+
        /// <summary>
        /// 制作充值卡
        /// 参数1：充值卡张数
        /// 参数1：价格
        /// 模式2
        /// </summary>
        public static Action RechareableCard_Insert = new Action("RechareableCard_Insert", "制作{0}张{1}元充值卡", 2);
        /// <summary>
        /// 删除充值卡
        /// 参数1：充值卡张数
        /// 模式1
        /// </summary>
        public static Action RechareableCard_Delet = new Action("RechareableCard_Delet", "删除充值卡{0}张", 1);
        #endregion

        #region 行为110+
        /// <summary>
        /// 现金充值
        /// 参数1：学员
        /// 参数2：价格
        /// </summary>
        public static Action Cash_Pay = new Action("Cash_Pay", "给{0}学员进行了一次{1}元现金充值", 2);
        /// <summary>
        /// 使用充值卡充值
        /// 参数1：学员
        /// 参数2：充值卡
        /// </summary>
        public static Action Card_Pay = new Action("Card_Pay", "给{0}学员使用了一张充值卡{1}", 2);
        #endregion

        #region 行为120+
        /// <summary>
        /// 新增积分面值数量
        /// 参数1：金额
        /// 参数1：积分
        /// </summary>
        public static Action MoneyPoint_Insert = new Action("MoneyPoint_Insert", "新增一种金额为{0}积分为{1}的面值", 2);

        /// <summary>
        /// 修改积分面值数量
        /// 参数1：金额
        /// 参数1：积分
        /// </summary>
        public static Action MoneyPoint_Update = new Action("MoneyPoint_Update", "修改一种金额为{0}积分为{1}的面值", 2);

        /// <summary>
        /// 修改积分面值数量
        /// 参数1：金额
        /// 参数1：积分
        /// </summary>
        public static Action MoneyPoint_Delete = new Action("MoneyPoint_Delete", "删除了{0}种金额面值", 1);
        #endregion

        #region 行为130+
        /// <summary>
        /// 添加课件资源类别
        /// 参数1：资源类别名称
        /// </summary>
        public static Action SourceCategory_Insert = new Action("SourceCategory_Insert", "添加课件资源类别{0}", 1);
        /// <summary>
        /// 修改课件资源类别
        /// 参数1：资源类别名称
        /// </summary>
        public static Action SourceCategory_Update = new Action("SourceCategory_Update", "修改课件资源类别{0}", 1);
        /// <summary>
        /// 删除课件资源类别
        /// 参数1：资源类别名称
        /// </summary>
        public static Action SourceCategory_Delete = new Action("SourceCategory_Delete", "删除课件资源类别{0}", 1);

        /// <summary>
        /// 新建文件夹
        /// 参数1：文件夹名称
        /// </summary>
        public static Action Folder_Create = new Action("Folder_Create", "新建文件夹{0}", 1);
        /// <summary>
        /// 重命名文件名
        /// 参数1：原文件名
        /// 参数2：新的文件名
        /// </summary>
        public static Action FolderOrFile_Update = new Action("FolderOrFile_Update", "重命名文件名{0}为{1}", 2);
        /// <summary>
        /// 删除文件
        /// 参数1：文件名
        /// </summary>
        public static Action FolderOrFile_Delete = new Action("FolderOrFile_Delete", "删除文件{0}", 1);

        #endregion

        #region 行为140+

        /// <summary>
        /// 添加考试
        /// 1.考试名称
        /// </summary>
        public static Action Exam_Insert = new Action("Exam_Insert", "添加考试{0}", 1);

        /// <summary>
        /// 删除考试
        /// 1.考试名称
        /// </summary>
        public static Action Exam_Delete = new Action("Exam_Delete", "删除考试{0}", 1);
        #endregion

        #region 行为150+
        //线下成绩上传
        /// <summary>
        /// 线下成绩上传
        /// 1.课程名称
        /// 2.人数
        /// </summary>
        public static Action offlineScore_Upload = new Action("offlineScore_Upload", "向{0}课程里导入了{1}个人的成绩", 2);

        /// <summary>
        /// 成绩修改
        /// 1.学科名称
        /// 2.学期
        /// 3.课程名称
        /// </summary>
        public static Action offlineScore_Update = new Action("offlineScore_Update", "修改了学员{0}第{1}学期{2}课程的成绩", 3);
        /// <summary>
        /// 删除课程成绩
        /// 1.学期
        /// 2.课程名称
        /// </summary>
        public static Action offlineScore_DeleteCourseScore = new Action("offlineScore_DeleteCourseScore", "删除了第{0} {1}课程成绩", 2);
        /// <summary>
        /// 删除学员成绩
        /// 1.学科名称
        /// </summary>
        public static Action offlineScore_DeleteStudentScore = new Action("offlineScore_DeleteStudentScore", "删除了{0}的成绩", 1);
        /// <summary>
        /// 修改学员成绩
        /// 1.学科名称
        /// </summary>
        public static Action offlineScore_ModifyStudentScore = new Action("offlineScore_ModifyStudentScore", "删除了{0}的成绩", 1);
        #endregion

        #region "安全性管理"
        /// <summary>
        /// 输错密码锁定
        /// </summary>
        public static Action Password_CheckLocked = new Action("Password_CheckLocked", "输错密码{0}次，已锁定", 1);

        /// <summary>
        /// 批量锁定用户
        /// 参数1：数量
        /// 模式1
        /// </summary>
        public static Action UserManager_Locked = new Action("UserManager_Locked", "共锁定{0}个用户", 1);
        /// <summary>
        /// 批量锁定用户
        /// 参数1：数量
        /// 模式1
        /// </summary>
        public static Action UserManager_UNLocked = new Action("UserManager_UNLocked", "共解锁{0}个用户", 1);

        #endregion
        #region 行为170+
        /// <summary>
        /// 保存 课程 练习配置
        /// </summary>
        public static Action CoursePracticeSetting_Save = new Action("CoursePracticeSetting_Save", "", 2);
        /// <summary>
        /// Shared static instance, like every Action here, so all callers log through the same
        /// object.
        /// </summary>
        public static Action CancelExamSetting = new Action("CancelExamSetting", "", 3);
        /// <summary>
        /// 删除一次练习历史
        /// </summary>
        public static Action DelPracticeHistory = new Action("DelPracticeHistory", "", 1);
        /// <summary>
        /// 删除全部练习备份
        /// </summary>
        public static Action DelAllPracticeHistory = new Action("DelAllPracticeHistory", "", 1);
        #endregion
    }
}
