/*
 * Static layer over FEATUREPARTITIONService for querying and editing feature partitions. Almost
 * every method forwards its arguments and returns the service result unchanged. The exceptions are
 * GetFeaturePartitionsByFeatureID's one-argument overload, which fixes the ext-properties flag to
 * false, and the list overload of GetPartitionsByPartitionIDs, which joins its IDs with Util.Join
 * first. AddFeaturePartition is the only method that touches CacheManager, and it does so only for
 * feature ID 1.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Nature.Model;
using Nature.DAL;
using Nature.Common;

namespace Nature.BLL
{
    public class FEATUREPARTITIONManager
    {
        /// <summary>
        /// 获取所有分区范围
        /// </summary>
        public static List<FEATUREPARTITION> GetAllFeaturePartitions()
        {
            return FEATUREPARTITIONService.GetAllFeaturePartitions();
        }

        /// <summary>
        /// Returns the service's ID list as is.
        /// </summary>
        public static List<int> GetFPIDs()
        {
            return FEATUREPARTITIONService.GetFPIDs();
        }
        /// <summary>
        /// 根据课程及属性ID查找所有的分区值
        /// </summary>
        public static List<FEATUREPARTITION> GetFeaturePartitionInfos(int courseid, int featureid)
        {
            // Both IDs go to the service unchecked, with the course ID first.
            return FEATUREPARTITIONService.GetFeaturePartitionInfos(courseid, featureid);
        }
        /// <summary>
        /// 根据试题属性ID获取该属性的分区范围集合
        /// </summary>
        /// <param name="featureid">试题属性ID</param>
        /// <returns>分区范围集合</returns>
        public static List<FEATUREPARTITION> GetFeaturePartitionsByFeatureID(int featureid)
        {
            // Calls the two-argument service overload with bExtProperties set to false.
            return FEATUREPARTITIONService.GetFeaturePartitionsByFeatureID(featureid, false);
        }
        /// <summary>
        /// 根据试题属性ID获取该属性的分区范围集合
        /// </summary>
        /// <param name="featureid">试题属性ID</param>
        /// <returns>分区范围集合</returns>
        public static List<FEATUREPARTITION> GetFeaturePartitionsByFeatureID(int featureid, bool bExtProperties)
        {
            // The flag is passed through unchanged.
            return FEATUREPARTITIONService.GetFeaturePartitionsByFeatureID(featureid, bExtProperties);
        }

        /// <summary>
        /// 根据分区范围ID获取分区范围
        /// </summary>
        /// <param name="featurepartitonID">范围ID</param>
        /// <returns>范围</returns>
        public static FEATUREPARTITION GetFeaturePartitons(int featurepartitonID)
        {
            // This overload and the string one below both reach a service method named
            // GetFeaturePartiton, and they differ only in the key type.
            return FEATUREPARTITIONService.GetFeaturePartiton(featurepartitonID);
        }
        /// <summary>
        /// 根据分区范围Name获取分区范围
        /// </summary>
        /// <param name="featurePartitonName">范围Name</param>
        /// <returns>范围</returns>
        public static FEATUREPARTITION GetFeaturePartitons(string featurePartitonName)
        {
            return FEATUREPARTITIONService.GetFeaturePartiton(featurePartitonName);
        }
        /// <summary>
        /// 根据属性及属性值获取分区对象
        /// </summary>
        /// <param name="featureid"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static FEATUREPARTITION GetFeaturePartitonByValue(int featureid,double value)
        {
            // The double value is forwarded as given. Any matching against partition bounds
            // happens in the service.
            return FEATUREPARTITIONService.GetFeaturePartitonByValue(featureid, value);
        }
        /// <summary>
        /// 获取分区数据集
        /// </summary>
        /// <returns></returns>
        public static DataTable GetFeaturePartitionTable()
        {
            return FEATUREPARTITIONService.GetFeaturePartitionTable();
        }
        /// <summary>
        /// 获取第一个分区对象
        /// </summary>
        /// <returns></returns>
        public static Nature.Model.FEATUREPARTITION GetFirstFeaturepartiton()
        {
            return FEATUREPARTITIONService.GetFirstFeaturepartiton();
        }
        /// <summary>
        /// 获取题目对应得属性分区
        /// </summary>
        /// <param name="problemid"></param>
        /// <returns></returns>
        public static Nature.Model.FEATUREPARTITION GetFeaturepartitionByProID(int problemid)
        {
            // Calls the service's one-argument overload rather than the loadExt overload, so this
            // path does no extension loading of its own.
            return FEATUREPARTITIONService.GetFeaturepartitionByProID(problemid);
        }
        public static Nature.Model.FEATUREPARTITION GetFeaturepartitionByProID(int problemid,bool loadExt)
        {
            // The loadExt choice is passed straight through.
            return FEATUREPARTITIONService.GetFeaturepartitionByProID(problemid, loadExt);
        }
        /// <summary>
        /// 获取属性
        /// </summary>
        /// <param name="problemIDs"></param>
        /// <returns></returns>
        public static List<Nature.Model.FEATUREPARTITION> GetFeaturePartitionsByProIDs(string problemIDs)
        {
            // The problem IDs are forwarded as one string and not parsed here.
            return FEATUREPARTITIONService.GetFeaturePartitionsByProIDs(problemIDs);
        }
        /// <summary>
        /// 根据试题属性ID获取该属性的范围存不存在
        /// </summary>
        /// <param name="featureid"></param>
        /// <returns></returns>
        public static bool CheckFeaturepartitionByFeaID(int featureid)
        {
            return FEATUREPARTITIONService.CheckFeaturepartitionByFeaID(featureid);
        }
        /// <summary>
        /// 查找重复的属性范围名称
        /// </summary>
        /// <param name="Name">属性范围名</param>
        /// <param name="ID">属性范围Sequence</param>
        /// <returns>是否存在</returns>
        public static bool CheckFeaturePartitionName(string Name, string ID, string featureID)
        {
            // All three arguments are strings and are forwarded without conversion.
            return FEATUREPARTITIONService.CheckFeaturePartitionName(Name, ID, featureID);
        }
        /// <summary>
        /// 获取属性分区数目
        /// </summary>
        /// <returns></returns>
        public static int GetFeaturePartitionNumber()
        {
            // Takes no argument, unlike the featureID overload below, and calls a different
            // service overload.
            return FEATUREPARTITIONService.GetFeaturePartitionNumber();
        }
        /// <summary>
        /// 根据试题属性ID获取该属性的范围数目
        /// </summary>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static int GetFeaturePartitionNumber(int featureID)
        {
            return FEATUREPARTITIONService.GetFeaturePartitionNumber(featureID);
        }
        /// <summary>
        /// 获取当前属性分区值最大值
        /// </summary>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static float GetMaximumValueByFeatureID(int featureID)
        {
            // The float result is passed through without rounding.
            return FEATUREPARTITIONService.GetMaximumValueByFeatureID(featureID);
        }
        /// <summary>
        /// 根据试题属性ID判断该属性是否含有范围
        /// </summary>
        /// <param name="featureID">试题属性ID</param>
        /// <returns>是否含有范围</returns>
        public static bool GetHaspartitions(int featureID)
        {
            return FEATUREPARTITIONService.GetHaspartitions(featureID);
        }

        /// <summary>
        /// 添加属性分区
        /// </summary>
        /// <param name="featurepartition">属性分区</param>
        /// <returns>是否添加成功</returns>
        public static int AddFeaturePartition(FEATUREPARTITION featurepartition)
        {
            // The service insert runs first, so its result is already committed before the cache
            // step below.
            int result= FEATUREPARTITIONService.AddFeaturePartition(featurepartition);
            
            //如果添加的是试题类型属性属性，则更新试题类型分区所有属性
            if(featurepartition.Feature.FeatureID == 1)
            {
                // Runs after the insert, so the next cached read sees the new partition.
                CacheManager.Remove_Type_Partitions();
            }
            // The int from the service is returned as is and is not written back onto
            // featurepartition.
            return result;
        }
        /// <summary>
        /// 添加知识结构分区的分区信息
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool AddAuditPartition(string Name, int value)
        {
            return FEATUREPARTITIONService.AddAuditPartition(Name, value);
        }
        /// <summary>
        /// 删除属性分区
        /// </summary>
        /// <param name="featurePartitionID">属性ID</param>
        /// <returns>是否删除成功</returns>
        public static bool DelFeaturePartition(int featurePartitionID)
        { 
            // Returns the service result directly without touching CacheManager.
            return FEATUREPARTITIONService.DelFeaturePartition(featurePartitionID);
        }
        /// <summary>
        /// 删除知识结构分区值
        /// </summary>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static bool DelAuditPartition(int featureID)
        {
            return FEATUREPARTITIONService.DelAuditPartition(featureID);
        }
        /// <summary>
        /// 修改试题属性分区
        /// </summary>
        /// <param name="featurepartition">课程属性范围</param>
        /// <returns>是否修改成功</returns>
        public static bool ModifyFeaturePartition(FEATUREPARTITION featurepartition)
        {
            // Returns the service result directly, with no cache step for any feature ID.
            return FEATUREPARTITIONService.ModifyFeaturePartition(featurepartition);
        }
        /// <summary>
        /// 修改分区值
        /// </summary>
        /// <param name="featurepartition"></param>
        /// <returns></returns>
        public static bool ModifyPartition(FEATUREPARTITION featurepartition)
        {
            // Calls a different service method from ModifyFeaturePartition, although both take the
            // same entity.
            return FEATUREPARTITIONService.ModifyPartition(featurepartition);
        }
        /// <summary>
        /// 获取公共属性分区
        /// </summary>
        /// <param name="featureid"></param>
        /// <param name="courseIDs"></param>
        /// <returns></returns>
        public static List<FEATUREPARTITION> GetCommonFeaturePartiton(int featureid, string courseIDs)
        {
            // The feature ID and the course ID string are forwarded unchanged.
            return FEATUREPARTITIONService.GetCommonFeaturePartiton(featureid, courseIDs);
        }
        public static Dictionary<int, string> GetExtByFeaID()
        {
            // Returns the service's dictionary unchanged.
            return FEATUREPARTITIONService.GetExtByFeaID();
        }

        public static Dictionary<int, int> GetFeaIDProID(int subID, string problemIDs)
        {
            // Both arguments are forwarded. The keys and values of the returned dictionary are
            // whatever the service fills in.
            return FEATUREPARTITIONService.GetFeaIDProID(subID, problemIDs);
        }

        /// <summary>
        /// 根据试题分类属性获取对应的分区ID集合
        /// </summary>
        /// <param name="featureIDs">属性集合</param>
        /// <returns></returns>
        public static List<int> GetFPIDsByFeatureIDs(List<int> featureIDs)
        {
            // The list is forwarded without copying it or removing duplicates.
            return FEATUREPARTITIONService.GetFPIDsByFeatureIDs(featureIDs);
        }

        /// <summary>
        /// 根据试题分区ID获取对应的分区
        /// </summary>
        /// <param name="partitionIDs"></param>
        /// <returns></returns>
        public static List<FEATUREPARTITION> GetPartitionsByPartitionIDs(List<int> partitionIDs)
        {
            // Util.Join turns the ID list into the single string that the string overload below
            // also sends to the same service method.
            return FEATUREPARTITIONService.GetPartitionsByPartitionIDs(Util.Join(partitionIDs));
        }
        /// <summary>
        /// 根据试题分区ID获取对应的分区
        /// </summary>
        /// <param name="partitionIDs"></param>
        /// <returns></returns>
        public static List<FEATUREPARTITION> GetPartitionsByPartitionIDs(string partitionIDs)
        {
            // The ID string goes to the service unvalidated.
            return FEATUREPARTITIONService.GetPartitionsByPartitionIDs(partitionIDs);
        }
    }
   
}
