/*
 * Serves text question import by finding a course chapter from a backslash-separated path, handing
 * the whole lookup to ExcelLoad.FindContentFromCourse.
 */
namespace Nature.BLL
{
    /// <summary>
    /// 文本试题导入
    /// </summary>
    public partial class TextLoader
    {
        /// <summary>
        /// 在课程的章节结构中按路径（以 \ 分隔）查找章节，isAutoCreate 时缺少的章节随即创建
        /// </summary>
        public static bool FindContentFromCourse(int courseID, string strContent, out int contentID, out string contentName, bool isAutoCreate)
        {
            // The return value and both out values come straight from ExcelLoad, unchanged.
            return ExcelLoad.FindContentFromCourse(courseID, strContent, out contentID, out contentName, isAutoCreate);
        }
    }
}
