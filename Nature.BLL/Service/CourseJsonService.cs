using System;
using System.Collections.Generic;
using System.Linq;
using Nature.Common.Json;
using Nature.Model;

namespace Nature.BLL.Service
{
    public class CourseJsonService
    {
        public static JsonObject GetPartitionByCourseID(int featureid,string courseids)
        {
            JsonObject envelope = new JsonObject();
            List<JsonObject> partitions = new List<JsonObject>();
            // Fetches the partitions common to the given feature and the course ID string; an
            // empty list still yields a success envelope with count 0 and an empty data array.
            List<FEATUREPARTITION> PartitionList = FEATUREPARTITIONManager.GetCommonFeaturePartiton(featureid, courseids);
            foreach (FEATUREPARTITION fp in PartitionList)
            {
                JsonObject partitionJson = new JsonObject();
                partitionJson.setAttribute("partitionID", Convert.ToDouble(fp.FeaturepartitionID));
                partitionJson.setAttribute("partitionName", fp.Name);
                partitionJson.setAttribute("Minimum", fp.Minimum);
                partitionJson.setAttribute("Maximum", fp.Maximum);
                partitions.Add(partitionJson);
            }
            // Alongside the count, the envelope carries success, singleInfo and error, the same
            // keys JsonExtGrid presets, so a grid-style client can read it.
            envelope.setAttribute("totlalCount", Convert.ToDouble(PartitionList.Count));
            envelope.setAttribute("success", true);
            envelope.setAttribute("singleInfo", "");
            envelope.setAttribute("error", "");
            envelope.setAttribute("data", partitions.ToArray());

            return envelope;
        }
            

        public static JsonObject GetFeaturesByCourseID(int courseID)
        {
            List<FEATURE> feaList = Course_FeaManager.GetFeaturesByCouID(courseID);
            JsonObject envelope = new JsonObject();
            List<JsonObject> features = new List<JsonObject>();
            foreach (FEATURE fea in feaList)
            {
                features.Add(GetJsons(fea));
            }
            envelope.setAttribute("totalCount", Convert.ToDouble(feaList.Count));
            envelope.setAttribute("data", features.ToArray());   

            return envelope;
        }
        private static string  GetResult(List<FEATURE> feature) 
        {
            JsonObject json = new JsonObject();
            List<JsonObject> features = new List<JsonObject>();

            foreach (FEATURE fea in feature)
            {
                features.Add(GetJsons(fea));
            }
            json.setAttribute("totalCount", Convert.ToDouble(feature.Count));   
            json.setAttribute("data", features.ToArray());
            return json.ToString();
        }
        private static JsonObject GetJsons(FEATURE feature)
        {

            JsonObject featureJson = new JsonObject();
            featureJson.setAttribute("featureID", Convert.ToDouble(feature. FeatureID));
            featureJson.setAttribute("featureName", feature.Name);
            featureJson.setAttribute("featureType", Convert.ToDouble(feature.Type));
            // Featureformat must be non-null here; otherwise the NullReferenceException escapes to
            // the caller.
            featureJson.setAttribute("featureFormat", feature.Featureformat.Format);
            featureJson.setAttribute("defaultValue", feature.DefaultValue);
            // The bounds are sent as text via ToString, unlike the ID and type, which are sent as
            // numbers.
            featureJson.setAttribute("minValue", feature.Minimum.ToString());
            featureJson.setAttribute("maxValue", feature.Maximum.ToString());



            return featureJson;
        }
    }
}
