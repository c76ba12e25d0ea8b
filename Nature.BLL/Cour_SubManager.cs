/*
 * Course-subject links, forwarded to Cour_SubService. It lists links by course or by subject,
 * gives the subject ids of one course, and builds a map from int keys to string lists for all
 * links. It also adds single course-subject pairs and removes links by course id.
 */
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public class Cour_SubManager
    {
        public static List<COURSESSUBJECTS> GetCourseSubjectByCourseID(int courseid)
        {
            return Cour_SubService.GetCourseSubjectByCourseID(courseid);
        }

        public static List<COURSESSUBJECTS> GetCourseSubjectBySubjectID(int subjectid)
        {
            return Cour_SubService.GetCourseSubjectBySubjectID(subjectid);
        }

        public static List<int> GetSubjectIDs(int courseid)
        {
            return Cour_SubService.GetSubjectIDs(courseid);
        }

        public static Dictionary<int, List<string>> GetCourseSubject()
        {
            return Cour_SubService.GetCourseSubject();
        }

        public static bool AddCourseSubjects(int courseid, int subjectid)
        {
            return Cour_SubService.AddCourseSubjects(courseid, subjectid);
        }

        public static bool DelCourseSubjectsByCouID(int courseid)
        {
            return Cour_SubService.DelCourseSubjectsByCouID(courseid);
        }
    }
}
