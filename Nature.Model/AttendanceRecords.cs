/*
 * Holds one attendance check-in: the user, the reporting device's ID and model, the position as
 * longitude and latitude, the Flag, Type and Info values, and when it was created.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 考勤记录
    /// </summary>
    public class AttendanceRecords
    {
        public int AttendanceRecordID { get; set; }
        public int UserID { get; set; }
        public string DeviceID { get; set; }
        public string DeviceModel { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public int Flag { get; set; }
        public string Type { get; set; }
        public string Info { get; set; }
        public DateTime Created { get; set; }
    }
}
