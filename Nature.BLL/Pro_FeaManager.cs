using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using Nature.DAL;
using Nature.Model;
using Nature.Common;

namespace Nature.BLL
{
    /// <summary>
    /// 题目多属性管理类
    /// </summary>
    public class Pro_FeaManager
    {
        /// <summary>
        /// 启用敏感判定的特征，检测题目属性值是否与课程类型敏感相匹配
        /// </summary>
        /// <param name="subID"></param>
        /// <param name="problemID"></param>
        /// <returns></returns>
        public static bool checkProblemSensitive(int subID, int problemID)
        {
            // Returns whether the problem's attribute values match the sensitive features of the
            // given subject.
            return Pro_FeaService.checkProblemSensitive(subID, problemID);
        }

        /// <summary>
        /// 获取指定题目在指定学科下的值，一次获取。最小数值为0，不存在数值为-1.0
        /// </summary>
        /// <param name="subid"></param>
        /// <param name="problemID"></param>
        /// <returns></returns>
        public static Dictionary<int, double> GetProblemFeatures(int subid, int problemID)
        {
            // Per the contract, a missing value is reported as -1.0 and the smallest real value is
            // 0, so callers must test for -1.0 rather than for 0.
            return Pro_FeaService.GetProblemFeatures(subid, problemID);
        }


        /// <summary>
        /// 非按学科属性，一次获取题目的属性。最小数值为0，不存在数值为-1.0
        /// </summary>
        /// <param name="problemID"></param>
        /// <returns></returns>
        public static Dictionary<int, List<double>> GetProblemFeatures_multi(int problemID)
        {
            // Keys are feature IDs, each with one value per subject; the same -1.0 marker stands
            // for an absent value.
            return Pro_FeaService.GetProblemFeatures_multi(problemID);
        }



        /// <summary>
        /// 获得题目属性实体。与上不同，不存在的题目属性，本实体返回null。用于关联判断题目属性是否已存在特定学科下。
        /// </summary>
        /// <param name="subid"></param>
        /// <param name="proid"></param>
        /// <param name="feaid"></param>
        /// <returns></returns>
        public static PROBLEMSFEATURES GetProblemFeatures(int subid, int proid, int feaid)
        {
            // Unlike the dictionary overload, an absent attribute comes back as null here, which
            // lets callers tell "not set" apart from a stored value.
            return Pro_FeaService.GetProblemFeatures(subid, proid, feaid);
        }




        /// <summary>
        /// 非按学科获取指定题目特征的数值
        /// </summary>
        /// <param name="proid"></param>
        /// <param name="feaid"></param>
        /// <returns></returns>
        public static float GetValue(int proid, int feaid)
        {
            // Reads the value without a subject filter; it returns float, while the other getters
            // return double.
            return Pro_FeaService.GetValue(proid, feaid);
        }


        /// <summary>
        /// 按学科特征，保存题目特征
        /// </summary>
        /// <param name="problemid"></param>
        /// <param name="featureid"></param>
        /// <param name="subjectid"></param>
        /// <param name="value"></param>
        public static bool SaveProblemFeature(int problemid, int featureid, int subjectid, double value)
        {
            return Pro_FeaService.SaveProblemFeature(problemid, featureid, subjectid, value);
        }

        /// <summary>
        /// 修改题目属性。
        /// </summary>
        /// <param name="featureid"></param>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        /// <returns></returns>
        public static bool ModifyProblemFeature(int featureid, double newValue, double oldValue)
        {
            // The old value is passed along with the new one, so the data layer can match the row
            // by its current value.
            return Pro_FeaService.ModifyProblemFeature(featureid, newValue, oldValue);
        }

        /// <summary>
        /// 删除题目属性
        /// </summary>
        /// <param name="problemid"></param>
        /// <param name="featureid"></param>
        /// <param name="subjectid"></param>
        public static bool DelProblemFeature(int problemid, int featureid, int subjectid)
        {
            return Pro_FeaService.DelProblemFeature(problemid, featureid, subjectid);
        }



        /// <summary>
        /// 保存题目属性（每个学科）
        /// </summary>
        /// <param name="problemid"></param>
        /// <param name="featureid"></param>
        /// <param name="values"></param>
        public static bool SaveProblemFeaturesMulti(int problemid, int featureid, List<double> values)
        {
            // The list is copied to an array so that both overloads share one data-layer call;
            // values are ordered per subject.
            return Pro_FeaService.SaveProblemFeaturesMulti(problemid, featureid, values.ToArray());
        }


        /// <summary>
        /// 保存题目属性（每个学科）
        /// </summary>
        /// <param name="problemid"></param>
        /// <param name="featureid"></param>
        /// <param name="values"></param>
        public static bool SaveProblemFeaturesMulti(int problemid, int featureid, double[] values)
        {
            // Each element is the value for one subject, in the order the data layer assigns
            // subjects.
            return Pro_FeaService.SaveProblemFeaturesMulti(problemid, featureid, values);
        }


        /// <summary>
        /// 根据知识点获取该知识点下题目知识点的统计值
        /// </summary>
        /// <param name="contentid"></param>
        /// <returns></returns>
        public static double GetTotalValues(int contentid)
        {
            return Pro_FeaService.GetTotalValues(contentid);
        }
        /// <summary>
        /// 根据课程统计课程题目知识点的总计值
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static double GetTotalValuesByCourseID(int courseid)
        {
            return Pro_FeaService.GetTotalValuesByCourseID(courseid);
        }

        /// <summary>
        /// 根据课程集合编号,知识点查询得到对应的题目属性值
        /// </summary>
        /// <param name="featureid"></param>
        /// <param name="conIDs"></param>
        /// <returns></returns>
        public static DataTable GetTotalByFeatureID(int featureid, string conIDs, int subID, string featureID1_partitions)
        {
            // featureID1_partitions further limits the result to the given partitions of the
            // feature; the three-argument overload omits that limit.
            return Pro_FeaService.GetTotalByFeatureID(featureid, conIDs, subID, featureID1_partitions);
        }

        /// <summary>
        /// 遍历contentIDs，统计关联题目特征haveValcount：从level=1的知识点递归
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public static DataTable GetContentsTotal(Dictionary<string, string> para)
        {
            // para carries the query conditions by name; the count recurses from level-1 knowledge
            // points down.
            return Pro_FeaService.GetContentsTotal(para);
        }

        /// <summary>
        /// 根据课程集合编号,知识点查询得到对应的题目属性值
        /// </summary>
        /// <param name="featureid"></param>
        /// <param name="conIDs"></param>
        /// <returns></returns>
        public static DataTable GetTotalByFeatureID(int featureid, string conIDs, int subID)
        {
            return Pro_FeaService.GetTotalByFeatureID(featureid, conIDs, subID);
        }

        /// <summary>
        /// 根据课程集合编号、知识点,查询得到属性值之和
        /// </summary>
        /// <param name="featureid"></param>
        /// <param name="conIDs"></param>
        /// <returns></returns>
        public static double GetValuesByFeaID(int featureid, int featurepartitionid, string conIDs, int subID)
        {
            // Returns the sum of attribute values inside one feature partition for the given
            // knowledge points and subject.
            return Pro_FeaService.GetValuesByFeaID(featureid, featurepartitionid, conIDs, subID);
        }
        /// <summary>
        /// 课程集合编号、知识点ids,题目属性Id、题目属性分区Id,得到题目个数
        /// </summary>
        /// <param name="featureid"></param>
        /// <param name="conIDs"></param>
        /// <returns></returns>
        public static int GetProblemsCount(int featureid, int featurepartitionid, string conIDs, int subID)
        {
            // The subject-scoped count filters by knowledge point IDs; the overload without subID
            // takes course IDs instead.
            return Pro_FeaService.GetProblemsCount(featureid, featurepartitionid, conIDs, subID);
        }

        /// <summary>
        /// 课程集合编号、知识点ids,题目属性Id、题目属性分区Id,得到题目个数
        /// </summary>
        /// <param name="featureid"></param>
        /// <param name="couIDs"></param>
        /// <returns></returns>
        public static int GetProblemsCount(int featureid, int featurepartitionid, string couIDs)
        {
            return Pro_FeaService.GetProblemsCount(featureid, featurepartitionid, couIDs);
        }

        /// <summary>
        /// 根据题目编号串，按学科获取题目知识点和属性顺序集合[V,V,C,C,D]。
        /// </summary>
        /// <param name="problems"></param>
        /// <param name="subID"></param>
        /// <returns></returns>
        public static NameValueCollection GetProblemsDic(string problems, int subID, int feaID)
        {
            // The result keeps the per-problem order of knowledge point and attribute entries,
            // e.g. [V,V,C,C,D].
            return Pro_FeaService.GetProblemsDic(problems, subID, feaID);
        }

        /// <summary>
        /// 统计特征区间,关联判断  
        /// </summary>
        /// <returns></returns>
        public static NameValueCollection StatResContentProblemFeaturePartCount(int featureID, int featurepartitionID, int subjectID, string problems, int contentID)
        {
            return Pro_FeaService.StatResContentProblemFeaturePartCount(featureID, featurepartitionID, subjectID, problems, contentID);
        }


        /// <summary>
        /// 根据题目编号，获取难度1~5。
        /// </summary>
        /// <param name="problems"></param>
        /// <returns></returns>
        public static DataTable GetDiffi(string problems)
        {
            // Difficulty is reported on a 1 to 5 scale.
            return Pro_FeaService.GetDiffi(problems);
        }

        /// <summary>
        /// 根据课程编号和属性值分区ID，判断是否存在某个值的题目，若存在返回1， 否则返回0
        /// </summary>
        /// <param name="partitionID"></param>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static int HasProblemByPartitionID(int partitionID, params int[] courseid)
        {
            // The result is 1 if any problem in the given courses has a value in the partition and
            // 0 otherwise; courseid may be any number of IDs.
            return Pro_FeaService.HasProblemByPartitionID(partitionID, courseid);
        }

        /// <summary>
        /// 根据课程编号，统计课程下的题目属性及其题量
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static Dictionary<int, int> HasProblemByCourseid(int courseid)
        {
            // Maps each attribute to its problem count within the course.
            return Pro_FeaService.HasProblemByCourseid(courseid);
        }


        /// <summary>
        /// 获取属性值中的预修检查所用的属性最小值，选择所有题目中的最小值
        /// </summary>
        /// <returns>根据featureID获取最小的属性值</returns>
        public static float GetProblemMinValue(int featureID)
        {
            // Minimum over all problems, used for the prerequisite check; GetProblemMaxValue is
            // its upper counterpart.
            return Pro_FeaService.GetProblemMinValue(featureID);
        }

        /// <summary>
        /// 获取属性值中的预修检查所用的属性最大值
        /// </summary>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static float GetProblemMaxValue(int featureID)
        {
            return Pro_FeaService.GetProblemMaxValue(featureID);
        }

        /// <summary>
        /// 根据属性编号获取题目数
        /// </summary>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public static int GetproblemsByfeatureID(int featureID)
        {
            return Pro_FeaService.GetproblemsByfeatureID(featureID);
        }

        /// <summary>
        /// 根据题目编号设置题目属性，用于批量操作更改题目属性
        /// </summary>
        /// <param name="subid"></param>
        /// <param name="problemIDs"></param>
        /// <param name="featureID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SaveProblemsFeature(int subid, string problemIDs, int featureID, double value)
        {
            // problemIDs is a batch; the same value is written for every listed problem under the
            // one subject.
            return Pro_FeaService.SaveProblemsFeature(subid, problemIDs, featureID, value);
        }
        #region 用于第六批需求获取题量和题型的分布表
        /// <summary>
        /// 传递CourseID,返回题型ID，题目个数和该类型下的DIFFMARK求和
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="subID"></param>
        /// <returns></returns>
        public static DataTable DoubleStatProblemCountByCourseID(int courseID, int subID)
        {
            // Each row holds a problem type ID, its problem count and the sum of DIFFMARK for that
            // type.
            return Pro_FeaService.DoubleStatProblemCountByCourseID(courseID, subID);
        }
        #endregion

        #region 用于第六批需求获取作者及其对应的题量
        /// <summary>
        /// 传递CourseID,返回题型ID，题目个数和该类型下的DIFFMARK求和
        /// </summary>
        /// <param name="courseIDs"></param>
        /// <returns></returns>
        public static DataTable DoubleStatAuthorProblemCountByCourseID(string courseIDs)
        {
            return Pro_FeaService.DoubleStatAuthorProblemCountByCourseID(courseIDs);
        }
        #endregion

        #region 学科属性二次开发
        /// <summary>
        /// 获取指定课程IDs数组下的“叶子”知识点及题目数 GROUP BY 知识点。
        /// 过滤条件为该题目类型关联的知识点ID
        /// </summary>
        /// <param name="courseIDs"></param>
        /// <returns></returns>
        public static DataTable StatAuthorProblemCountByCourseID(string courseIDs)
        {
            return Pro_FeaService.StatAuthorProblemCountByCourseID(courseIDs);
        }
         #endregion

        /// <summary>
        /// 获取指定课程IDs数组下的“叶子”知识点及题目数 GROUP BY 知识点。
        /// 过滤条件为该题目类型关联的知识点ID
        /// </summary>
        /// <param name="courseIDs">课程编号串，逗号分隔</param>
        /// <param name="subID">学科</param>
        /// <returns></returns>
        public static DataTable StatProblemCountByCourseIDs(string courseIDs,int subID)
        {
            // An empty content filter means only the course IDs and the subject restrict the
            // count.
            return Pro_FeaService.StatProblemCountByCourseIDs(courseIDs, subID, "");
        }

        /// <summary>
        /// 获取指定课程IDs数组下的“叶子”知识点及题目数 GROUP BY 知识点。
        /// 过滤条件为该知识点ID
        /// </summary>
        /// <param name="courseIDs">课程编号串，逗号分隔</param>
        /// <param name="subID">学科</param>
        /// <returns></returns>
        public static DataTable StatProblemCountByCourseIDs(string courseIDs, int subID,string filter_ContentIDs)
        {
            // courseIDs is a comma-separated string; filter_ContentIDs restricts the count to
            // those knowledge points.
            return Pro_FeaService.StatProblemCountByCourseIDs(courseIDs, subID, filter_ContentIDs);
        }

        #region 根据面分划统计/查询题量
        /// <summary>
        /// 按面分划及题型查询并统计题目数量。以逗号分隔，样式如：101,2,1020,5  即101面分划的2号题型以及1020面分划的5号题型的题目数量之和
        /// </summary>
        /// <param name="courseIDs"></param>
        /// <param name="subID"></param>
        /// <returns></returns>
        public static DataTable StatFPProblemCountByCourseIDs(string courseIDs, int subID)
        {
            // Counts follow the face-partition format, e.g. "101,2,1020,5" sums partition 101 type
            // 2 and partition 1020 type 5.
            return Pro_FeaService.StatFPProblemCountByCourseIDs(courseIDs, subID);
        }
        #endregion

        /// <summary>
        /// 根据学科ID和题目编号获取达到的题目属性集合
        /// </summary>
        /// <param name="subjectID"></param>
        /// <param name="strProblems"></param>
        /// <returns></returns>
        public static DataTable GetProblemsFeatures(int subjectID, string strProblems)
        {
            return Pro_FeaService.GetProblemsFeatures(subjectID, strProblems);
        }



        /// <summary>
        /// 根据属性编号和题目编号获取题目属性值
        /// </summary>
        /// <param name="featureID"></param>
        /// <param name="problemIDs"></param>
        /// <returns></returns>
        public static DataTable GetFeatureValuesByProblemIDs(int featureID, string problemIDs)
        {
            // Returns the value of a single feature for each listed problem.
            return Pro_FeaService.GetFeatureValuesByProblemIDs(featureID, problemIDs);
        }
    }
}
