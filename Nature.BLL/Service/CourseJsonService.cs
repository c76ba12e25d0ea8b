using System;
using System.Collections.Generic;
using System.Linq;
using Nature.Common.Json;
using Nature.Model;

namespace Nature.BLL.Service
{
    /// <summary>
    /// Builds the JSON envelopes the front end reads for course features and their score
    /// partitions.
    /// </summary>
    public class CourseJsonService
    {
        /// <summary>
        /// courseids is passed through unchanged; how several IDs are written in it is left to the
        /// manager call.
        /// </summary>
        public static JsonObject GetPartitionByCourseID(int featureid,string courseids)
        {
            JsonObject Jretvalue = new JsonObject();
            List<JsonObject> jsonobjarr = new List<JsonObject>();
            List<FEATUREPARTITION> PartitionList = FEATUREPARTITIONManager.GetCommonFeaturePartiton(featureid, courseids);
            foreach (FEATUREPARTITION fp in PartitionList)
            {
                JsonObject json1 = new JsonObject();
                // IDs go in as double because setAttribute has no int overload and an int would
                // otherwise bind to the double overload anyway.
                json1.setAttribute("partitionID", Convert.ToDouble(fp.FeaturepartitionID));
                json1.setAttribute("partitionName", fp.Name);
                json1.setAttribute("Minimum", fp.Minimum);
                json1.setAttribute("Maximum", fp.Maximum);
                jsonobjarr.Add(json1);
            }
            // The key is spelled "totlalCount" here, unlike "totalCount" in the other envelopes,
            // so clients of this method read that spelling.
            Jretvalue.setAttribute("totlalCount", Convert.ToDouble(PartitionList.Count));
            Jretvalue.setAttribute("success", true);
            Jretvalue.setAttribute("singleInfo", "");
            Jretvalue.setAttribute("error", "");
            Jretvalue.setAttribute("data", jsonobjarr.ToArray());

            return Jretvalue;
        }
            

        /// <summary>
        /// Returns only totalCount and data, without the success, singleInfo and error keys the
        /// partition envelope carries.
        /// </summary>
        public static JsonObject GetFeaturesByCourseID(int courseID)
        {
            List<FEATURE> feaList = Course_FeaManager.GetFeaturesByCouID(courseID);
            JsonObject Jretvalue = new JsonObject();
            List<JsonObject> jsonobjarr = new List<JsonObject>();
            foreach (FEATURE fea in feaList)
            {
                jsonobjarr.Add(GetJsons(fea));
            }
            Jretvalue.setAttribute("totalCount", Convert.ToDouble(feaList.Count));
            Jretvalue.setAttribute("data", jsonobjarr.ToArray());   

            return Jretvalue;
        }
        private static string  GetResult(List<FEATURE> feature) 
        {
            JsonObject json = new JsonObject();
            List<JsonObject> jsonobjarr = new List<JsonObject>();

            foreach (FEATURE fea in feature)
            {
                jsonobjarr.Add(GetJsons(fea));
            }
            json.setAttribute("totalCount", Convert.ToDouble(feature.Count));   
            json.setAttribute("data", jsonobjarr.ToArray());
            return json.ToString();
        }
        /// <summary>
        /// feature.Featureformat must be loaded, or reading Format throws. Minimum and Maximum are
        /// sent as strings, not numbers.
        /// </summary>
        private static JsonObject GetJsons(FEATURE feature)
        {

            JsonObject json1 = new JsonObject();
            json1.setAttribute("featureID", Convert.ToDouble(feature. FeatureID));
            json1.setAttribute("featureName", feature.Name);
            json1.setAttribute("featureType", Convert.ToDouble(feature.Type));
            json1.setAttribute("featureFormat", feature.Featureformat.Format);
            json1.setAttribute("defaultValue", feature.DefaultValue);
            json1.setAttribute("minValue", feature.Minimum.ToString());
            json1.setAttribute("maxValue", feature.Maximum.ToString());



            return json1;
        }
    }
}
