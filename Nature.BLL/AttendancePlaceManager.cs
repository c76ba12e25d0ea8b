/*
 * Adds, updates and deletes attendance places through AttendancePlaceService and reads the place
 * list from CacheManager. Each write removes the "list_attendance_place" cache entry after its
 * service call, whatever the result, and then returns that result.
 */
using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL 
{
    public class AttendancePlaceManager
    {
        /// <summary>
        /// 添加签到区域
        /// </summary>
        /// <param name="place">签到区域对象</param>
        /// <returns></returns>
        public static bool AddAttendancePlace(AttendancePlace place)
        {
            bool added = AttendancePlaceService.AddAttendancePlace(place);
            // Removal comes after the write so that any list cached while the write ran is dropped
            // as well.
            CacheManager.Remove("list_attendance_place");
            return added;
        }
        /// <summary>
        /// 获取签到区域列表
        /// </summary>
        /// <returns></returns>
        public static List<AttendancePlace> GetAttendancePlaceList()
        {
            // The list is never read from the service here; how current it is depends on the
            // writes above removing the cache entry.
            return CacheManager.GetCache_AttendancePlace();
        }
        /// <summary>
        /// 更新签到区域
        /// </summary>
        /// <param name="place">签到区域对象</param>
        /// <returns></returns>
        public static bool UpdateAttendancePlace(AttendancePlace place)
        {
            bool updated = AttendancePlaceService.UpdateAttendancePlace(place);
            CacheManager.Remove("list_attendance_place");
            return updated;
        }
        /// <summary>
        /// 删除签到区域
        /// </summary>
        /// <param name="placeID">签到区域ID</param>
        /// <returns></returns>
        public static bool DelAttendancePlace(int placeID)
        {
            bool deleted = AttendancePlaceService.DelAttendancePlace(placeID);
            CacheManager.Remove("list_attendance_place");
            return deleted;
        }

   
    }
}
