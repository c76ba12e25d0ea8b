/*
 * A plain record of an indicator format, holding its ID, format string, name, description and last
 * update time.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 指标格式
    /// </summary>
    public class FEATUREFORMAT
    {
        public int FeatureformatID { get; set; }
        public string Format { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Lastupdated { get; set; }
    }
}
