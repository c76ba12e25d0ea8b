/*
 * Manages the links between courses and feature partitions, and almost every method is a one-line
 * pass-through to Course_FeaService. The exception, InitCourseFeaturePartitions, seeds a course's
 * links. It reads every partition through FEATUREPARTITIONManager and links those of features
 * other than 1, up to feature 4. It then links only those feature-1 partitions whose IDs appear in
 * the DEFAULT_COURSE_PARTITIONS_1 setting read through ConfigManager. Every link is added through
 * AddCourseFeaturePartitions with weight 0.
 */
using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;
using Nature.Common;

namespace Nature.BLL
{
    /// <summary>
    /// 该类是COURSESFEATUREPARTITIONS在BLL层中的业务逻辑类 ，所有与COURSESFEATUREPARTITIONS有关的业务逻辑均在这里实现
    /// </summary>
    public class Course_FeaManager
    {
        /// <summary>
        /// 获取所有课程和课程特征划分的关联结果
        /// </summary>
        /// <returns></returns>
        public static List<COURSESFEATUREPARTITIONS> GetAllCourseFeaturePartitions()
        {
            return Course_FeaService.GetAllCourseFeaturePartitions();
        }

        /// <summary>
        /// 通过课程ID获取课程和课程特征划分的关联结果
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static List<COURSESFEATUREPARTITIONS> GetCourseFeaturePartitionsByCouID(int courseid)
        {
            return Course_FeaService.GetCourseFeaturePartitionsByCouID(courseid);
        }

        /// <summary>
        /// 通过课程ID和特征ID获取关联的特征划分列表
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static List<FEATUREPARTITION> GetFeaturePartitionsByCouID(int courseid, int featureID)
        {
            return Course_FeaService.GetFeaturePartitionsByCouID(courseid, featureID);
        }

        /// <summary>
        /// 获取课程下有子层级的特征集合
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static List<int> GetFeatureIDsByCouID(int courseid)
        {
            return Course_FeaService.GetFeatureIDsByCouID(courseid);
        }

        /// <summary>
        /// 根据课程ID获得与课程关联的第一层级特征列表
        /// </summary>
        /// <param name="couid">课程ID</param>
        /// <returns>与课程关联的第一层级特征列表</returns>
        public static List<FEATURE> GetFeaturesByCouID(int couid)
        {
            // This overload calls the service's single-argument form, not the two-argument
            // overload below with a fixed flag.
            return Course_FeaService.GetFeaturesByCouID(couid);
        }

        public static List<FEATURE> GetFeaturesByCouID(int couid, bool positiveIDsOnly)
        {
            // positiveIDsOnly is passed straight through, and any filtering on it happens in the
            // service.
            return Course_FeaService.GetFeaturesByCouID(couid, positiveIDsOnly);
        }

        /// <summary>
        /// 根据课程ID,特征ID获得关联的特征划分ID列表
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static List<int> GetFeaturePartitionIDsByCouID(int courseid, int featureID)
        {
            return Course_FeaService.GetFeaturePartitionIDsByCouID(courseid, featureID);
        }

        #region 因从设计中排除了某些特征仢划分(如第一层级规定除了特征划分)
        /// <summary>
        /// 构建课程关联的特征划分列表，从中排除指定的关联特征划分
        /// </summary>
        /// <param name="excluded_FPIDs">是准备从课程关联的特征划分列表中排除的特征划分，如以(2,3,4)形式排除因设计中的原因排除的特征划分ID列表</param>
        /// <param name="courseid">课程ID</param>
        /// <returns>返回关联的符合排除条件的特征划分ID列表</returns>
        public static List<int> GetFeaturePartitionIDs(string excluded_FPIDs, int courseid)
        {
            // excluded_FPIDs is forwarded as one raw string, such as "2,3,4"; nothing at this
            // layer parses or checks it.
            return Course_FeaService.GetFeaturePartitionIDs(excluded_FPIDs, courseid);
        }

        /// <summary>
        /// 根据课程ID和仁层级获取特征展示的代理方法
        /// </summary>
        /// <param name="courseid">课程ID</param>
        /// <param name="featureType">层级</param>
        /// <returns>课程关联的指定层级的特征集合</returns>
        public static List<int> GetFeaturePartitionIDsByFeatureType(int courseid, int featureType)
        {
            return Course_FeaService.GetFeaturePartitionIDsByFeatureType(courseid, featureType);
        }
        #endregion

        /// <summary>
        /// 验证课程关联特征是否存在
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featurepartitionid"></param>
        /// <returns></returns>
        public static bool CheckCourseFeaturePartitionExist(int courseid,int featurepartitionid)
        {
            // This is an existence check only. AddCourseFeaturePartitions does not call it, so a
            // caller that wants to avoid a duplicate link must check first.
            return Course_FeaService.CheckCourseFeaturePartitionExist(courseid, featurepartitionid);
        }

        /// <summary>
        /// 添加一个课程和课程特征划分的关联
        /// </summary>
        /// <param name="courseID">课程ID</param>
        /// <param name="featurepartitionID">特征划分ID</param>
        /// <param name="defaultweight">统计权重,取值范围：0~1.00</param>
        public static bool AddCourseFeaturePartitions(int courseID, int featurepartitionID, float defaultweight)
        {
            // defaultweight goes through unchanged; the 0 to 1.00 range named in the doc is not
            // enforced here.
            return Course_FeaService.AddCourseFeaturePartitions(courseID, featurepartitionID, defaultweight);
        }

        /// <summary>
        /// 初始化设置课程关联特征。系统中需要的特征如：班级，学氢处性，专业，课程特定的课程考核点。只有课程管理员在自已是课程管理员的所属课程有管理特征划分的权限，章分特征默认是最权限约束
        /// </summary>
        public static bool InitCourseFeaturePartitions(int courseID)
        {
            // The list is loaded once and reused by both passes below.
            List<FEATUREPARTITION> fp_list = FEATUREPARTITIONManager.GetAllFeaturePartitions();
            foreach (FEATUREPARTITION partition in fp_list)
            {
                // Partitions of feature IDs up to 4, other than 1, are linked wholesale. A
                // partition of feature 3 is always added here, while one of feature 1 or feature 5
                // is skipped.
                if (partition.Feature.FeatureID != 1 && partition.Feature.FeatureID <= 4)
                {
                    // The add result is ignored, and each link starts with weight 0.0.
                    AddCourseFeaturePartitions(courseID, partition.FeaturepartitionID, 0.0f);
                }
            }
            // Feature-1 partitions are added only when listed in this setting, a comma-separated
            // list of partition IDs.
            string strConfig = ConfigManager.GetConfig("DEFAULT_COURSE_PARTITIONS_1");
            if (string.IsNullOrEmpty(strConfig))
            {
                // This fallback applies when the setting is missing or empty; it has the same list
                // format expected from configuration.
                strConfig = "1, 2, 3, 5, 13, 15, 16, 17";
            }
            // Splitting "1, 2, 3" on commas gives "1", " 2" and " 3". Convert.ToInt32 accepts the
            // leading spaces, so the entries need no trimming.
            string[] fpidTexts = strConfig.Split(',');
            foreach (string fpid in fpidTexts)
            {
                // A match needs both feature ID 1 and an equal partition ID. Because &&
                // short-circuits, an entry is parsed only against feature-1 partitions. A
                // non-numeric entry then throws FormatException, and it is not caught here.
                FEATUREPARTITION fp_item = fp_list.Find(
                    delegate(FEATUREPARTITION fp_temp) { return fp_temp.Feature.FeatureID == 1 && fp_temp.FeaturepartitionID == System.Convert.ToInt32(fpid); });
                // An ID with no matching feature-1 partition is skipped without notice. An ID
                // listed twice leads to a second add call for the same pair.
                if (fp_item != null)
                {
                    AddCourseFeaturePartitions(courseID, fp_item.FeaturepartitionID, 0.0f);
                }
            }
            // The method returns true whatever the individual add calls report.
            return true;
        }

        /// <summary>
        /// 删除某个课程所有的课程特征划分项
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static bool DelCourseFeaturePartitionByCouID(int courseid)
        {
            // There are three delete forms, by course, by partition or by the pair, and each one
            // forwards only its key.
            return Course_FeaService.DelCourseFeaturePartitionByCouID(courseid);
        }

        /// <summary>
        /// 删除特征划分项对应的所有的课程特征划分项
        /// </summary>
        /// <param name="featurepartitionid"></param>
        /// <returns></returns>
        public static bool DelCourseFeaturePartitionByFeaID(int featurepartitionid)
        {
            return Course_FeaService.DelCourseFeaturePartitionByFeaID(featurepartitionid);
        }

        /// <summary>
        /// 通过课程ID和特征划分ID删除关联关系
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="partitionID"></param>
        /// <returns></returns>
        public static bool DelCourseFeaturePartitions(int courseID, int partitionID)
        {
            return Course_FeaService.DelCourseFeaturePartitions(courseID, partitionID);
        }

        /// <summary>
        ///  获取某课程特征对应的所有子级的课程特征划分ID的集合
        /// </summary>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static List<int> GetCourseDic(int featureID)
        {
            // Takes only a feature ID; no course ID reaches the service.
            return Course_FeaService.GetCourseDic(featureID);
        }

        #region 删除课程关联的指定类型的特征列表
        /// <summary>
        /// 删除课程关联的指定类型的特征列表表达层
        /// </summary>
        /// <param name="courseID">课程ID</param>
        /// <param name="typeID">指定的类型</param>
        /// <returns>课程关联的指定类型的特征列表表达层</returns>
        public static bool DelCou_ParByCouID(int courseID, int typeID)
        {
            // typeID is forwarded as given; which types exist is decided by the service and the
            // data.
            return Course_FeaService.DelCou_ParByCouID(courseID, typeID);
        }
        #endregion

        /// <summary>
        /// 判断课程下是否包含某层级
        /// </summary>
        /// <param name="courseID">课程ID</param>
        /// <param name="type">层级代号</param>
        /// <returns>课程下包含某层级的特征时候就为真，否则为否</returns>
        public static bool checkPartitionByCouID(int courseID, int type)
        {
            return Course_FeaService.checkPartitionByCouID(courseID, type);
        }

        /// <summary>
        /// Marked obsolete, so call sites get a build warning; the call still reaches the service.
        /// </summary>
        [System.Obsolete]
        public static bool DelProblemsFeaturesByFP(int courseid, int featurePartionID)
        {
            return Course_FeaService.DelProblemsFeaturesByFP(courseid, featurePartionID);
        }
    }
}
