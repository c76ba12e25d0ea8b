/*
 * The values start at 1, so a Status of 0 matches none of the three members.
 */
namespace Nature.Model
{
    /// <summary>
    /// 课程使用权限状态（CourseConsumeStatus.Status）
    /// </summary>
    public enum CourseAuthStatus
    {
        课程有效 = 1,
        余额不足 = 2,
        课程已到期 = 3
    }
}
