/*
 * CoursePracticeSetting.ConsumeType is a string, so renaming a member changes which stored
 * settings match it, while renumbering does not.
 */
namespace Nature.Model
{
    /// <summary>
    /// 课程消费方式，CoursePracticeSetting.ConsumeType 中存放其名称
    /// </summary>
    public enum CourseConsumeType
    {
        免费 = 0,
        计时 = 1,
        时段 = 2,
        买断 = 3,
        按月购买 = 4,
        买断按分钟 = 5,
        Fee = 6,
        Integration = 7,
        ForSale = 8,
        ForBarter = 9
    }
}
