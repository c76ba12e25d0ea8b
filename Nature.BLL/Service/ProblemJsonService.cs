/*
 * Saves one problem from the problem editor. It creates or updates the problem row, links it to a
 * content item, records a value for each feature the content's course allows, logs the action, and
 * optionally creates or extends the problem's group. The feature values arrive in a small XML
 * document; the course found through the content decides which features are read and whether
 * values are stored per subject. Every step sits in one try block, so any failure is logged and
 * reported as success=false with the message instead of being thrown.
 */
using System;
using System.Collections.Generic;
using Nature.Common;
using System.Xml;
using Nature.Model;
using Nature.Common.Json;


namespace Nature.BLL.Service
{
    /// <summary>
    /// 试题编辑器服务
    /// </summary>
    public class ProblemJsonService
    {
        /// <summary>
        /// 保存一个试题
        /// </summary>
        /// <param name="problemID">试题ID</param>
        /// <param name="details">小题html串</param>
        /// <param name="groupdetails">大题XML串</param>
        /// <param name="featuresXml">指标Xml<![CDATA[<FeaturesXML><problemgroupid></problemgroupid><contentid></contentid><feature_1></feature_1><subjectid></subjectid></FeaturesXML>]]></param>
        /// <returns></returns>
        public static JsonObject ProblemSave(int userID, int problemID, string details, string groupdetails, string featuresXml)
        {

            try
            {
                //获取传入的指标数据
                XmlDocument featureDom = new XmlDocument();
                // External resources are not resolved while loading the caller-supplied XML.
                featureDom.XmlResolver = null;
                featureDom.LoadXml(featuresXml);
                // problemgroupid, contentid, feature_1 and subjectid must all be present and
                // numeric; a missing node throws NullReferenceException, which the catch turns
                // into a failure result.
                int _problemgroupid = Convert.ToInt32(featureDom.DocumentElement.SelectSingleNode("problemgroupid").InnerText);
                int _contentid = Convert.ToInt32(featureDom.DocumentElement.SelectSingleNode("contentid").InnerText);
                Convert.ToDouble(featureDom.DocumentElement.SelectSingleNode("feature_1").InnerText);
                int subjectID = Convert.ToInt32(featureDom.DocumentElement.SelectSingleNode("subjectid").InnerText);
                

                //获取课程
                COURSE course = COURSEManager.GetCourseById(CONTENTManager.GetCourseID(_contentid));
                bool bFeaSenSitive=Convert.ToBoolean(course.Subjectsensitive);//学科是否敏感

                int courseID = course.CourseID;
                //通过课程获取本课程可用的指标
                var ls_FEATURE = Course_FeaManager.GetFeaturesByCouID(courseID);
                Dictionary<int, double> _bubbleRightList = new Dictionary<int, double>();
                foreach (var fea in ls_FEATURE)
                {
                    double value = Convert.ToDouble(featureDom.DocumentElement.SelectSingleNode("feature_" + fea.FeatureID).InnerText);
                    
                    // Dictionary.Add throws on a repeated FeatureID, which ends the save with a
                    // failure result.
                    _bubbleRightList.Add(fea.FeatureID, value);
                    
				}
                
                // A problemID of 0 means create; any other value edits that existing problem.
                if (problemID == 0)//新建试题
                {
                    

                    PROBLEM newpro = new PROBLEM();
                    newpro.Details = details;
                    newpro.Scripts = string.Empty;
                    newpro.Problemgroupid = _problemgroupid;
                    newpro.CreateID = userID;
                    // AddProblem returns the new ID, which replaces the 0, so later steps and the
                    // result use the real ID.
                    problemID = PROBLEMManager.AddProblem(newpro);
                    Pro_ConManager.AddProblemContents(problemID, _contentid);

                    // The list stays null unless the course is subject-sensitive; the loop below
                    // iterates it only under that same condition.
                    List<int> subjectIDList = null;
                    if (bFeaSenSitive)
                    {
                        subjectIDList = Cour_SubManager.GetSubjectIDs(Convert.ToInt32(courseID));
                    }
                    foreach (KeyValuePair<int, double> item in _bubbleRightList)
                    {
                        int _featureID = item.Key;
                        double _featureValue = item.Value; 
                        // A value is written for every subject of the course only when both the
                        // course and the feature are subject-sensitive, so 3 subjects give 3 rows
                        // with the same value; otherwise one row is written with subject -1.
                        if (bFeaSenSitive && Convert.ToBoolean(FEATUREManager.GetFeature(_featureID).SubjectSensitive))
                        {
                            foreach (int _subjectID in subjectIDList)
                            {
                                Pro_FeaManager.SaveProblemFeature(problemID, Convert.ToInt32(_featureID), _subjectID, _featureValue);
                            }
                        }
                        else
                        {
                            Pro_FeaManager.SaveProblemFeature(problemID, Convert.ToInt32(_featureID), -1, _featureValue); 
                        }
                       
                    }


                    ActionParams ap = new ActionParams(1);
                    ap.AddParam(new ActionParam(ParamType.Problem, newpro.Problemid, newpro.Problemid.ToString()));
                    USERLOGManager.InsertUserLog(userID, DateTime.Now, "题编辑器", UserLogAction.Problem_Insert, ap);
                }
                else//修改问题
                {
                    //跟新大题ID
                    PROBLEM _pro = PROBLEMManager.GetProblem(problemID);
                    _pro.Problemgroupid = _problemgroupid;
                    _pro.Details = details;
                    _pro.Scripts = string.Empty;
                    PROBLEMManager.ModifyProblem(_pro);

                    Pro_ConManager.AddProblemContents(problemID, _contentid);

                    foreach (KeyValuePair<int, double> item in _bubbleRightList)
                    {
                        int _featureID = item.Key;
                        double _featureValue = item.Value;
                        // When editing, a sensitive feature is stored only for the subjectid from
                        // the XML, not for all of the course's subjects.
                        int _subjectID = -1;
                        if (bFeaSenSitive && Convert.ToBoolean(FEATUREManager.GetFeature(_featureID).SubjectSensitive))
                        {
                            _subjectID = subjectID;
                        }
                        // A false save aborts with an exception; steps already done, such as
                        // ModifyProblem, are not undone by this method.
                        if (!Pro_FeaManager.SaveProblemFeature(problemID, Convert.ToInt32(_featureID), _subjectID, _featureValue))
                        {
                            throw (new Exception("指标保存失败!"));
                        }
                    }

                    ActionParams ap = new ActionParams(1);
                    ap.AddParam(new ActionParam(ParamType.Problem, _pro.Problemid, _pro.Problemid.ToString()));
                    USERLOGManager.InsertUserLog(userID, DateTime.Now, "题编辑器", UserLogAction.Problem_Update, ap);
                }



                //保存大题信息
                if (!string.IsNullOrEmpty(groupdetails))
                {
                    // Group work happens only when groupdetails is non-empty; otherwise the
                    // problem keeps whatever group ID it was given, possibly 0.
                    PROBLEMGROUP pg = new PROBLEMGROUP();
                    pg.Preamble = groupdetails;//传过来的时XML格式的，因为有多个部分
                    //如过是新建的大班
                    if (_problemgroupid == 0)
                    {
                        // A new group starts with only this problem; for example, problemID 57
                        // gives <PROBLEMS><PROBLEM ID="57" /></PROBLEMS>.
                        pg.Problemhierarchy = "<PROBLEMS><PROBLEM ID=\"" + problemID + "\" /></PROBLEMS>";
                        pg.Scripts = null;
                        int _newProblemGroupID = PROBLEMGROUPManager.AddProblemGroup(pg);

                        // The problem was saved with group 0, so it is reloaded and repointed at
                        // the new group; _problemgroupid is updated so the result reports the new
                        // ID.
                        PROBLEM _pro = PROBLEMManager.GetProblem(problemID);
                        _pro.Problemgroupid = _newProblemGroupID;
                        PROBLEMManager.ModifyProblem(_pro);
                        _problemgroupid = _newProblemGroupID;
                    }
                    else//旧大题
                    {
                        int pgID = Convert.ToInt32(_problemgroupid);
                        pg.Problemid = pgID;
                        //看看XML中是否有这个问题，没有就加上
                        PROBLEMGROUP oldGroup = PROBLEMGROUPManager.GetProblemGroup(pgID);
                        XmlDocument olgGroupXml = new XmlDocument();
                        olgGroupXml.LoadXml(oldGroup.Problemhierarchy);
                        // The XPath matches the ID attribute exactly, so re-saving problem 57
                        // finds PROBLEM[@ID='57'] and does not append a duplicate.
                        XmlElement problemE = (XmlElement)olgGroupXml.DocumentElement.SelectSingleNode("PROBLEM[@ID='" + problemID + "']");
                        if (problemE == null)
                        {
                            problemE = olgGroupXml.CreateElement("PROBLEM");
                            problemE.SetAttribute("ID", Convert.ToString(problemID));
                            olgGroupXml.DocumentElement.AppendChild(problemE);
                        }
                        //完成问题匹配大题的XML实例装配，更新大题
                        pg.Problemhierarchy = olgGroupXml.OuterXml;
                        pg.Scripts = null;
                        PROBLEMGROUPManager.ModifyProblemGroup(pg);
                    }
                }

                JsonObject result = new JsonObject();
                result.setAttribute("success", true);
                // Both IDs are sent as numbers through the double overload of setAttribute.
                result.setAttribute("problemID", problemID);
                result.setAttribute("problemGroupID", _problemgroupid);
                return result;
            }
            catch (Exception ex)
            {
                // The catch also covers XML, conversion and manager failures; it logs the message
                // and stack trace and returns success=false with errorinfo.
                Logger.Log(Logger.LEVEL.ERROR,
                                      "ProblemJsonService.ProblemSave",
                                      ex.Message + "\n\r" +
                                      ex.StackTrace);
                JsonObject result = new JsonObject();
                result.setAttribute("success", false);
                result.setAttribute("errorinfo", ex.Message);
                return result;
            }
        }
    }
}
