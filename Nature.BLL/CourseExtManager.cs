/*
 * Passes a course's price and end time, both as strings, to CourseExtService to add or modify
 * them.
 */
using Nature.DAL;

namespace Nature.BLL
{
    public class CourseExtManager
    {
        public CourseExtManager()
        {
        }

        public static bool AddorModifyCourseExt(int courseID, string price, string endtime)
        {
            return CourseExtService.AddorModifyCourseExt(courseID, price, endtime);
        }
    }
}
