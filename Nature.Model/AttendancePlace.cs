/*
 * Describes a named attendance place by its longitude and latitude, together with the creating
 * user's ID and its creation and update times.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 考勤地点
    /// </summary>
    public class AttendancePlace
    {
        public int PlaceID { get; set; }
        public string Name { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public int CreateID { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}
