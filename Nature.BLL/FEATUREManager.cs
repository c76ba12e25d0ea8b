using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    /// <summary>
    /// Static wrappers over FEATUREService; add, delete and modify clear the cache.
    /// </summary>
    public class FEATUREManager
    {
        /// <summary>
        /// 获取所有试题属性及所属课程
        /// </summary>
        public static List<FEATURE> GetAllFeatures()
        {
           return FEATUREService.GetAllFeatures();
        }
        /// <summary>
        /// 获取所有试题属性及所属课程
        /// </summary>
        public static List<FEATURE> GetAllFeatures(bool isAuditFeature)
        {
            return CacheManager.GetCache_Features();
        }
        /// <summary>
        /// 根据题目标记获取该题属性及所属课程集合
        /// </summary>
        /// <param name="problemID">试题标记</param>
        public static List<FEATURE> GetFeatureByProblem(int problemID)
        {
            return FEATUREService.GetFeatureByProblem(problemID);
        }

        /// <summary>
        /// 根据题目id获取属性（包括属性值）
        /// </summary>
        /// <param name="problemID"></param>
        /// <param name="positiveIDsOnly"></param>
        /// <returns></returns>
        public static List<FEATURE> GetFeatureByProblem(int problemID, bool positiveIDsOnly)
        {
            return FEATUREService.GetFeatureByProblem(problemID, positiveIDsOnly);
        }

        /// <summary>
        /// 获取属性
        /// </summary>
        /// <param name="type">答案属性</param>
        /// <returns></returns>
        public static List<FEATURE> GetFeatureByType(int type)
        {
            return FEATUREService.GetFeatureByType(type);
        }
        /// <summary>
        /// 根据课程ID获取该课程属性
        /// </summary>
        /// <param name="courseID">课程ID</param>
        /// <returns>该课程属性</returns>
        public static List<FEATURE> GetFeatureBycourseID(int courseID, int typeID)
        {
            return FEATUREService.GetFeatureBycourseID(courseID, typeID);
        }
        /// <summary>
        /// 按升序获取所有试题属性
        /// </summary>
        /// <returns>试题属性</returns>
        public static List<FEATURE> GetAllFeatureASC()
        {
            return FEATUREService.GetAllFeatureASC();
        }
        /// <summary>
        /// 获取试题标记
        /// </summary>
        public static List<int> GetFeatureIDs()
        {
            return FEATUREService.GetFeatureIDs();
        }

        /// <summary>
        /// 根据试题属性ID获取试题属性
        /// </summary>
        /// <param name="featureID">试题属性ID</param>
        /// <returns>试题属性</returns>
        public static FEATURE GetFeature(int featureID)
        {
            return FEATUREService.GetFeature(featureID);
        }
        /// <summary>
        /// 判断属性存不存在
        /// </summary>
        /// <param name="featureid"></param>
        /// <returns></returns>
        public static bool CheckFeatureExist(int featureid)
        {
            return FEATUREService.CheckFeatureExist(featureid);
        }
        /// <summary>
        /// 根据试题属性别名ID获取试题属性
        /// </summary>
        /// <param name="featureformatID">试题属性别名ID</param>
        /// <returns>获取试题属性</returns>
        public static List<FEATURE> GetFeatureByFeatureformatID(int featureformatID)
        {
            return FEATUREService.GetFeatureByFeatureformatID(featureformatID);
        }

        /// <summary>
        /// 查找重复的试题属性名称
        /// </summary>
        /// <param name="Name">试题属性名</param>
        /// <param name="ID">试题属性ID</param>
        /// <returns>是否查找成功</returns>
        public static bool CheckFeatureName(string Name, string ID)
        {
            return FEATUREService.CheckFeatureName(Name, ID);
        }
        /// <summary>
        /// 获取名称
        /// </summary>
        /// <param name="featureid">试题属性ID</param>
        /// <returns>试题属性名</returns>
        public static string GetFatureName(int featureid)
        {
            return FEATUREService.GetFatureName(featureid);
        }
        /// <summary>
        /// 获取试题属性的数目
        /// </summary>
        /// <returns></returns>
        public static int GetFeatureNumber()
        {
            return FEATUREService.GetFeatureNumber();
        }
        /// <summary>
        /// 添加试题属性
        /// </summary>
        /// <param name="feature">试题属性</param>
        /// <returns>是否添加成功</returns>
        public static int AddFeature(FEATURE feature)
        {
            int result= FEATUREService.AddFeature(feature);
            feature.FeatureID = result;

            // Clears this cache entry so later reads rebuild it. Delete and modify clear it too.
            System.Web.HttpRuntime.Cache.Remove("all_feature_list");

            return result;
        }

        public static bool AddProblemAuditFeature()
        {
            return FEATUREService.AddProblemAuditFeature();
        }

        /// <summary>
        /// 删除试题属性
        /// </summary>
        /// <param name="featureID">试题属性ID</param>
        /// <returns>是否删除成功</returns>
        public static bool DelFeature(int featureID)
        {
            bool result = FEATUREService.DelFeature(featureID);
            System.Web.HttpRuntime.Cache.Remove("all_feature_list");
            return result;
        }

        /// <summary>
        /// 修改试题属性
        /// </summary>
        /// <param name="feature">试题属性</param>
        /// <returns>是否修改成功</returns>
        public static bool ModifyFeature(FEATURE feature)
        {
            bool result = FEATUREService.ModifyFeature(feature);
            System.Web.HttpRuntime.Cache.Remove("all_feature_list");
            return result;
        }

        /// <summary>
        /// 根据课程获取课程属性
        /// </summary>
        /// <param name="courseIDs">课程ID</param>
        /// <returns>课程属性</returns>
        public static List<FEATURE> GetFeaturesByCouID(string courseIDs)
        {
            return FEATUREService.GetFeaturesByCouID(courseIDs);
        }

        /// <summary>
        /// Like the single-argument overload, but with a flag the service decides how to use.
        /// </summary>
        public static List<FEATURE> GetFeaturesByCouID(string courseIDs, bool positiveIDsOnly)
        {
            return FEATUREService.GetFeaturesByCouID(courseIDs, positiveIDsOnly);
        }

        /// <summary>
        /// 根据筛选条件，获取对应属性
        /// </summary>
        /// <param name="courseIDs"></param>
        /// <returns></returns>
        public static List<FEATURE> GetFeaturesByCouIDs(string courseIDs)
        {
            return FEATUREService.GetFeaturesByCouIDs(courseIDs);
        }

        /// <summary>
        /// 判断当前课程数是否设置属性
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static bool isValidFeaturesByCourseID(int courseID)
        {
            return FEATUREService.isValidFeaturesByCourseID(courseID);
        }
       
    }
}
