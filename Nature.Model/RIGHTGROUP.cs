namespace Nature.Model
{
    /// <summary>
    /// 课程管理用到的权限项（值为 RightItem 表的 RightID）
    /// </summary>
    public enum RIGHTGROUP
    {
        /// <summary>
        /// 课程管理
        /// </summary>
        AllAdmin = 30,
        /// <summary>
        /// 课程增加、修改、删除
        /// </summary>
        CourseUserEditDelete = 31,
        /// <summary>
        /// 课程用户管理
        /// </summary>
        CourseUserAuthen = 32,
        /// <summary>
        /// 课程章节管理
        /// </summary>
        AdminCourseContent = 33,
        /// <summary>
        /// 课程功能管理
        /// </summary>
        AdminCourseFeature = 34,
        /// <summary>
        /// 课程的导入导出
        /// </summary>
        CourseAllOption = 35
    }
}
