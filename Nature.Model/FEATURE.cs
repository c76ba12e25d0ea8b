/*
 * Describes one indicator. It holds IDs and a name, a type code, minimum and maximum bounds with a
 * step and a default value, integer flags, scripts, a description and a linked display format.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 指标
    /// </summary>
    public class FEATURE
    {
        /// <summary>
        /// 指标类型（Type）：0 分区，1 数值，2 多选
        /// </summary>
        public enum E_FEATURE_TYPE
        {
            Feature_Combobox = 2
        }

        public int FeatureID { get; set; }
        public int FeatureNumber { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The type code is stored as a plain int, so E_FEATURE_TYPE.Feature_Combobox (2) matches
        /// it only after a cast.
        /// </summary>
        public int Type { get; set; }
        public int SubjectSensitive { get; set; }
        public int UsePartitions { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double ValueIncrement { get; set; }
        public double DefaultValue { get; set; }
        public int System { get; set; }
        public double Significance { get; set; }
        public string ExtPropertiesmeta { get; set; }
        public string Scripts { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// This holds a whole FEATUREFORMAT object, not just its ID.
        /// </summary>
        public FEATUREFORMAT Featureformat { get; set; }
        public int CreateID { get; set; }
        public DateTime Lastupdated { get; set; }
    }
}
