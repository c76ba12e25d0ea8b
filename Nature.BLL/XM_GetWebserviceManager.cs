/*
 * Hands records to XM_GetWebservice, one xm_ model object per call, each to the method of the same
 * name, and can also clear a table by name. No method returns a value or checks its argument, so a
 * failure shows up only as an exception from the data layer. The record types cover courses,
 * course phases and instances, departments, instructors, active staff, program-to-course maps,
 * earmark-group staff maps, and course and student lists for initial exams and re-exams.
 */
using Nature.DAL;
using Nature.Model.WELLENIX;

namespace Nature.BLL
{
    public class XM_GetWebserviceManager
    {
        public static void AddCourseInformation(xm_CourseInformation couserinfo)
        {
            XM_GetWebservice.AddCourseInformation(couserinfo);
        }

        public static void AddCoursePhaseInformation(xm_CoursePhaseInformation coursephaseinfo)
        {
            XM_GetWebservice.AddCoursePhaseInformation(coursephaseinfo);
        }

        public static void AddCourseInstanceInformation(xm_CourseInstanceInformation courseinstanceinfo)
        {
            XM_GetWebservice.AddCourseInstanceInformation(courseinstanceinfo);
        }

        public static void AddDeptList(xm_DeptList deptlist)
        {
            XM_GetWebservice.AddDeptList(deptlist);
        }

        public static void AddCourseInstructor(xm_CourseInstructor courseinstructor)
        {
            XM_GetWebservice.AddCourseInstructor(courseinstructor);
        }

        public static void AddAllActiveStaff(xm_AllActiveStaff allactivestaff)
        {
            XM_GetWebservice.AddAllActiveStaff(allactivestaff);
        }

        public static void AddProgramMapCourse(xm_ProgramMapCourse programmapcourse)
        {
            XM_GetWebservice.AddProgramMapCourse(programmapcourse);
        }

        public static void AddEarmarkGroupMapStaff(xm_EarmarkGroupMapStaff earmark)
        {
            XM_GetWebservice.AddEarmarkGroupMapStaff(earmark);
        }

        public static void AddAllCourseListforInitialExam(xm_AllCourseListforInitialExam allcourselist)
        {
            XM_GetWebservice.AddAllCourseListforInitialExam(allcourselist);
        }

        public static void AddAllStudentListforInitialExam(xm_AllStudentListforInitialExam allstudentlist)
        {
            XM_GetWebservice.AddAllStudentListforInitialExam(allstudentlist);
        }

        public static void AddAllCourseInfoforReexam(xm_AllCourseInfoforReexam allcoursereexam)
        {
            XM_GetWebservice.AddAllCourseInfoforReexam(allcoursereexam);
        }

        /// <summary>
        /// The table is chosen by name and passed through unchanged, so which table is cleared
        /// depends entirely on the caller's string.
        /// </summary>
        public static void DeleteData(string tableName)
        {
            XM_GetWebservice.DeleteData(tableName);
        }
    }
}
