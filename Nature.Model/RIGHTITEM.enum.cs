/*
 * Names RightID values of the RightItem table that menus and the console check; each member is
 * only that stored number, so renumbering one changes which right it means.
 */
namespace Nature.Model
{
    /// <summary>
    /// 菜单和控制台用到的权限项（值为 RightItem 表的 RightID）
    /// </summary>
    public enum RIGHTITEM
    {
        USER_ADMIN = 1,
        COURSE_USERADMIN = 32,
        COURSE_ADMIN = 33,
        COURSE_RANDOMADMIN = 34,
        PROBLEM_ADMIN = 50,
        PROBLEM_IMPORT = 52,
        PROBLEM_SEARCH = 53,
        PROBLEM_STATISTICS = 54,
        PROBLEM_EXPORT = 55,
        PAPERADMIN = 60,
        PAPERCREATE = 61,
        PAPERIMPORT = 63,
        PAPEREXPORT = 65,
        TESTARRANGE_ADMIN = 72,
        TESTMANAGE = 73,
        PAPEROPTION = 74,
        SCORE_QUERY = 77,
        /// <summary>
        /// Shares 77 with SCORE_QUERY; both compare equal, and 77 may map back to either name.
        /// </summary>
        TESTSTAT = 77,
        SCORE_ADJUST = 78,
        STUDYAFFAIR_ARRANGE = 81,
        STUDYAFFAIR_QUERYRESULT = 83,
        PROBLEM_AUDIT = 100,
        WORK_ARRANGE = 111,
        LINKMENU = 170
    }
}
