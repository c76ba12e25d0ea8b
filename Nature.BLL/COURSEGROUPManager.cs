/*
 * Links course groups to courses by forwarding to CourseGroupService. The AddCourseGroup overloads
 * fill in what callers leave out: the two-argument forms pass isPractice as false. The admin forms
 * send CourseRole.管理员 and the student forms send CourseRole.学生, cast to int. Lookups work in both
 * directions, courses by group and groups by course. Deletes can target one pair, a whole group or
 * a whole course.
 */
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public class COURSEGROUPManager
    {

        public static List<COURSEGROUP> GetAllCourseGroups()
        {
            return CourseGroupService.GetAllCourseGroups();
        }

        /// <summary>
        /// Both admin overloads call the same service method and differ only in isPractice.
        /// </summary>
        public static bool AddCourseGroup_Admin(int groupID, int coureseID)
        {
            return CourseGroupService.AddCourseGroup_Admin(groupID, coureseID, false, (int)CourseRole.管理员);
        }
        public static bool AddCourseGroup_Admin(int groupID, int coureseID, bool isPractice)
        {
            return CourseGroupService.AddCourseGroup_Admin(groupID, coureseID, isPractice, (int)CourseRole.管理员);
        }
        /// <summary>
        /// The student counterpart of the admin pair, calling AddCourseGroup_Student on the
        /// service.
        /// </summary>
        public static bool AddCourseGroup_Student(int groupID, int coureseID)
        {
            return CourseGroupService.AddCourseGroup_Student(groupID, coureseID, false,(int)CourseRole.学生);
        }
        public static bool AddCourseGroup_Student(int groupID, int coureseID, bool isPractice)
        {
            return CourseGroupService.AddCourseGroup_Student(groupID, coureseID, isPractice, (int)CourseRole.学生);
        }

        /// <summary>
        /// 根据课程分组Id返回关联的课程Id
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public static List<int> GetCoursesByGroupID(int groupID)
        {
            return CourseGroupService.GetCoursesByGroupID(groupID);
        }

        /// <summary>
        /// 根据课程id返回所属的课程分组
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static List<int> GetGroupsByCourseID(int courseID)
        {
            return CourseGroupService.GetGroupsByCourseID(courseID);
        }

        /// <summary>
        /// flag is passed to the service unchanged.
        /// </summary>
        public static List<COURSEGROUP> GetCourseGroupsByCourseIDs(string CourseIDs, int flag)
        {
            return CourseGroupService.GetCourseGroupsByCourseIDs(CourseIDs, flag);
        }
        public static bool DelCourseGroup(int groupID, int courseID)
        {
            return CourseGroupService.DelCourseGroup(groupID, courseID);
        }
        public static bool DelCourseGroupByGroupID(int groupID)
        {
            return CourseGroupService.DelCourseGroupByGroupID(groupID);
        }
        public static List<COURSE> GetCourseByGroupID(int groupID)
        {
            return CourseGroupService.GetCourseByGroupID(groupID);
        }

        public static bool DelCourseGroupByCourseID(int courseID)
        {
            return CourseGroupService.DelCourseGroupByCourseID(courseID);
        }
        /// <summary>
        /// Removes one course-group pair like DelCourseGroup, but takes the arguments in
        /// course-then-group order.
        /// </summary>
        public static bool DelCourseGroupByCourseID(int courseID, int groupID)
        {
            return CourseGroupService.DelCourseGroupByCourseID(courseID,groupID);
        }
        public static bool ModifyCourseGroupByCourseID(int courseID,int groupID,int flag)
        {
            return CourseGroupService.ModifyCourseGroupByCourseID(courseID,groupID,flag);
        }
    }
}
