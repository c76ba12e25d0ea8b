/*
 * Links a course to a feature partition, with a default weight and the time of the last update.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 课程的指标分区
    /// </summary>
    public class COURSESFEATUREPARTITIONS
    {
        public int CourseID { get; set; }
        public int FeaturepartitionID { get; set; }
        public float Defaultweight { get; set; }
        public DateTime Lastupdated { get; set; }
    }
}
