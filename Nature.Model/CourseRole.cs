namespace Nature.Model
{
    /// <summary>
    /// 课程角色：大于 0 为管理，否则为学习
    /// </summary>
    public enum CourseRole
    {
        学生 = 0,
        管理员 = 1
    }
}
