/*
 * Holds one partition row: its ID, the owning FEATURE, a number and name, an inclusive
 * Minimum–Maximum range, extension text, description, sort order, creator ID and last-update time.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 指标分区
    /// </summary>
    public class FEATUREPARTITION
    {
        public int FeaturepartitionID { get; set; }
        public FEATURE Feature { get; set; }
        public int FeaturepartitionNumber { get; set; }
        public string Name { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public string ExtProperties { get; set; }
        public string Description { get; set; }
        public int Sort { get; set; }
        public int CreateID { get; set; }
        public DateTime Lastupdated { get; set; }
    }
}
