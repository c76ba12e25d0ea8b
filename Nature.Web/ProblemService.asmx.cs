/*
 * SOAP web service that reads, saves and deletes problems for clients that send a user name and
 * password with every call. Every method except HelloWorld and DownloadProblem first resolves the
 * credentials through USERManager.getUserID. Each of those throws an exception when the ID is not
 * positive, and only SaveProblem uses the resolved ID beyond that check. Results are returned as
 * strings: JSON built with JsonObject, JsonUtil constants, or a comma-separated ID list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using Nature.BLL;
using Nature.Model;
using Nature.DAL;
using Nature.Common.Json;
using Nature.Token;
using Nature.Common;
using Nature.BLL.Service;
/// <summary>
/// Summary description for ProblemService
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class ProblemService : System.Web.Services.WebService {

    /// <summary>
    /// Takes no credentials and returns a constant string, so it works as a plain connectivity
    /// check.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string HelloWorld() {
        return "Hello World";
    }

    /// <summary>
    /// 根据章节获取小题列表
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string GetProblemsByContentID(string userName, string password, int contentID)
    {
        // The reply holds success, totalCount and a data array with one object per problem, in the
        // order PROBLEMManager returns them.
        int userID = USERManager.getUserID(userName, password);//根据用户名密码验证获取用户ID  
        if (userID > 0)
        {
            List<PROBLEM> problemList = PROBLEMManager.GetProblemsByContentID(contentID);
            JsonObject resultObj = new JsonObject();
            resultObj.setAttribute("success", true);
            resultObj.setAttribute("totalCount", problemList.Count);
            List<JsonObject> problemNodes = new List<JsonObject>();
            foreach (PROBLEM problem in problemList)
            {
                JsonObject problemJson = new JsonObject();
                problemJson.setAttribute("ProblemID", problem.Problemid);
                // Both branches yield the group ID as text, so a problem with no group gets "0".
                // Clients must read the key with the spelling ProblemGroudid.
                problemJson.setAttribute("ProblemGroudid", problem.Problemgroupid.ToString() == "0" ? "0" : problem.Problemgroupid.ToString());
                problemJson.setAttribute("LastUpdated", problem.Lastupdated.ToString());
                // ProblemName is not a stored field but an outline that PROBLEMLoader derives from
                // the problem's HTML details.
                problemJson.setAttribute("ProblemName", PROBLEMLoader.GetProblemHtmlOutLine(problem.Details.ToString()));
                problemJson.setAttribute("createID", problem.CreateID);
                problemNodes.Add(problemJson);
            }
            resultObj.setAttribute("data", problemNodes.ToArray());
            return resultObj.ToString();
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
         }
    }

    [WebMethod(EnableSession = true)]
    public string GetProblemIDsByCourseID(string userName, string password, int courseID)
    {
        int userID = USERManager.getUserID(userName, password);//根据用户名密码验证获取用户ID  
        if (userID <= 0)
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
        // Builds a comma-joined list, for example IDs 3, 7 and 9 give "3,7,9" once the trailing
        // comma is trimmed. An empty list returns an empty string.
        List<int> problemList = PROBLEMManager.GetProblemIDsByCourseID(courseID);
        string strProblemIDs = string.Empty;
        foreach (int problemID in problemList)
        {
            strProblemIDs += problemID.ToString() + ","; 
        }
        if (strProblemIDs.EndsWith(","))
        {
            strProblemIDs = strProblemIDs.Substring(0, strProblemIDs.Length - 1);
        }
        return strProblemIDs;
    }

    /// <summary>
    /// 获取小题
    /// </summary>
    /// <param name="problemID"></param>
    /// <returns></returns>
    [WebMethod(EnableSession = true)]
    public string GetProblem(string userName, string password, int subjectID, int problemID)
    {
        int userID = USERManager.getUserID(userName, password);//根据用户名密码验证获取用户ID  
        if (userID > 0)
        {
            JsonObject resultObj = new JsonObject();
            PROBLEM problem = PROBLEMManager.GetProblem(problemID);
            string details =  problem.Details;
            string groupPreamble = string.Empty, groupHierarchy = string.Empty;//小题父节点重述，层次
            // Only a problem in a group (group ID above 0) gets that group's preamble and
            // hierarchy; otherwise both stay empty strings.
            if (problem.Problemgroupid > 0)
            {
                PROBLEMGROUP pg = PROBLEMGROUPManager.GetProblemGroup(problem.Problemgroupid);
                groupPreamble = pg.Preamble;
                groupHierarchy = pg.Problemhierarchy;
            }            
            resultObj.setAttribute("details", details);
            resultObj.setAttribute("groupPreamble", groupPreamble);
            resultObj.setAttribute("groupHierarchy", groupHierarchy);
            resultObj.setAttribute("problemid", problemID);
            resultObj.setAttribute("problemgroupid", problem.Problemgroupid);

            // Only one content record is read, and its ContentID becomes contentid in the reply.
            PROBLEMSCONTENTS content = Pro_ConManager.GetProblemContentsByProID(Convert.ToInt32(problemID));//获取小题的所有章节ID，将来一个小题可以属于多个章节
            resultObj.setAttribute("contentid", content.ContentID);
            //获取小题属性
            List<FEATURE> features = FEATUREManager.GetFeatureByProblem(problemID);  
            //获取题属性值
            Dictionary<int, double> ftValues = Pro_FeaManager.GetProblemFeatures(subjectID,problemID);
            // Each feature of the problem becomes a feature_<ID> attribute, and a value missing
            // for this subject is sent as an empty string rather than left out. For example, with
            // features 4 and 5 and only 4 valued, feature_4 carries the number as text and
            // feature_5 is "".
            foreach (FEATURE ft in features)
            {             
                if (ftValues.ContainsKey(ft.FeatureID))
                {
                    resultObj.setAttribute("feature_" + ft.FeatureID, ftValues[ft.FeatureID].ToString());
                }
                else
                {
                    resultObj.setAttribute("feature_" + ft.FeatureID, "");
                }
            }
            return resultObj.ToString();
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }


    /// <summary>
    /// 保存小题
    /// </summary>
    /// <param name="problemID"></param>
    /// <param name="details"></param>
    /// <param name="groupdetails"></param>
    /// <param name="features"></param>
    /// <returns></returns>
    [WebMethod(EnableSession = true)]
    public string SaveProblem(string userName, string password, int problemID, string details, string groupdetails, string features)
    {
        int userID = USERManager.getUserID(userName, password);//根据用户名密码验证获取用户ID  
        if (userID > 0)
        {
            // ProblemJsonService parses and stores the details, group details and features, and
            // receives the caller's ID. Its result is returned as text.
            return ProblemJsonService.ProblemSave(userID, problemID, details, groupdetails, features).ToString();
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }

    [WebMethod(EnableSession = true)]
    public string DownloadProblem()
    {
        // Returns an empty string without checking any credentials.
        return String.Empty;
    }


    /// <summary>
    /// 删除小题
    /// </summary>
    /// <param name="problemID"></param>
    /// <returns></returns>
    [WebMethod(EnableSession = true)]
    public string DeleteProblem(string userName, string password, int problemID)
    {
        int userID = USERManager.getUserID(userName, password);//根据用户名密码验证获取用户ID  
        if (userID > 0)
        {
            // The manager's boolean result becomes the shared JSONTRUE or JSONFALSE constant.
            bool result = PROBLEMManager.DelProblem(problemID);
            if (result)
            {
                return JsonUtil.JSONTRUE;
            }
            else
            {
                return JsonUtil.JSONFALSE;
            }
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }
}
