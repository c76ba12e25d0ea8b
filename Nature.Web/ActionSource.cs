/// <summary>
/// 用户日志参数的来源（存入日志参数的class），0-3已由其他调用方使用
/// </summary>
public class ActionSource
{
    /// <summary>
    /// 管理中心-课程列表
    /// </summary>
    public const int AdminCenter_CourseList = 4;
    /// <summary>
    /// 管理中心-课程信息
    /// </summary>
    public const int AdminCenter_CourseInfo = 5;
}
