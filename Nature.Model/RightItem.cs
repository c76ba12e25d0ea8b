namespace Nature.Model
{
    /// <summary>
    /// 权限项
    /// </summary>
    public class RightItem
    {
        /// <summary>
        /// 用户管理（系统管理员）
        /// </summary>
        public const int 系统管理员 = 1;

        /// <summary>
        /// 用户管理，可导出用户
        /// </summary>
        public const int AssistManagerUser = 1;

        /// <summary>
        /// 编辑用户基本信息
        /// </summary>
        public const int EditUser = 2;

        /// <summary>
        /// 用户课程管理
        /// </summary>
        public const int CoursesUserArea = 3;

        /// <summary>
        /// 组织（分公司）管理
        /// </summary>
        public const int BranchAdmin = 5;

        /// <summary>
        /// 试卷管理
        /// </summary>
        public const int 试卷管理员 = 60;

        /// <summary>
        /// 练习的试题增加、修改
        /// </summary>
        public const int Practice_TestItem_Add_Edit = 75;

        /// <summary>
        /// 学生组管理员（SJZZYPlugin）
        /// </summary>
        public const int SJZZStudentGroupAdmin = 160;

        /// <summary>
        /// 权限ID
        /// </summary>
        public int RightID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 级别
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 上级权限ID
        /// </summary>
        public int ParentItemID { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
    }
}
