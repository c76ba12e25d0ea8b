using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL 
{
    /// <summary>
    /// Static facade over CourseOrderService; every member forwards its arguments unchanged.
    /// </summary>
    public class CourseOrderManager
    {
      
        /// <summary>
        /// 添加订课纪录
        /// </summary>
        /// <param name="order">期望订课对象</param>
        /// <returns></returns>
        public static bool AddCourseOrder(CourseOrder order)
        {
            return CourseOrderService.AddCourseOrder(order);
        }

        /// <summary>
        /// 获取指定用户的订课列表
        /// </summary>
        /// <param name="userID">用户UserID</param>
        /// <returns></returns>
        public static List<CourseOrder> GetCourseOrderList(int userID)
        {
            return CourseOrderService.GetCourseOrderList(userID);
        }

        /// <summary>
        /// 获取所有订课列表
        /// </summary>
        /// <returns></returns>
        public static List<CourseOrder> GetCourseOrderList()
        {
            return CourseOrderService.GetCourseOrderList();
        }

        /// <summary>
        /// 修改订课纪录
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="courseID"></param>
        /// <param name="status">状态 0-未阅读，1-新课程，2-不感兴趣</param>
        /// <returns></returns>
        public static bool UpdateCourseOrder(int userID,int courseID, int status)
        {
            // status follows the codes in the doc comment: 0 not read, 1 new course, 2 not
            // interested.
            return CourseOrderService.UpdateCourseOrder(userID,courseID,status);
        }
    }
}
