using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Configuration;
using System.Web;
using System.Xml;

using Nature.BLL;
using Nature.Model;
using Nature.Common;
using Nature.DAL.Util;
using Json = Nature.Common.Json;
using Nature.Plugin;


namespace Nature.Plugin
{
    /// <summary>
    /// 此类是外挂扩展的类，可根据外部的需求扩展此类，但不能修改接口IExamPlugin
    /// </summary>
    public class NJPlugin : IExamPlugin
    {
        public bool DoJob(string jobName, params object[] args)
        {
            if (jobName.Equals("PA_GetHandWritingList"))
            {
                GetHandWritingList(args[0]);
            }

            return false;
        }


        /// <summary>
        /// 获取阅卷明细
        /// </summary>        
        /// <param name="arg"></param>        
        public void GetHandWritingList(object arg)
        {

            if (typeof(HttpRequest).FullName.Equals(arg.GetType().FullName))
            {
                HttpRequest Request = arg as HttpRequest;
                String fromPaperDic = Request.Form["fromPaperDic"];
                String paperID = Request.Form["paperID"];
                String hasContentName = Request.Form["hasContentName"];
                int totalNum = Convert.ToInt32(Request.Form["totalNum"]);
                HttpContext.Current.Session["totaNum"] = totalNum;

                if (!String.IsNullOrEmpty(paperID))
                {
                    string perTitle = string.Empty;
                    PaperDictionary paperDic_ = Nature.BLL.PaperUsedManager.GetPaperDictionaryByPaperID(Convert.ToInt32(paperID));
                    string problemXml = string.Empty;
                    List<Json.JsonObject> list_json_pageSize = new List<Json.JsonObject>();
                    if (paperDic_ != null)
                    {
                        problemXml = paperDic_.Problems;
                    }
                    if (!string.IsNullOrEmpty(problemXml))
                    {
                        Json.JsonObject json_dataObj1 = new Json.JsonObject();
                        json_dataObj1.setAttribute("guidWord", "所属章节");
                        json_dataObj1.setAttribute("userID", "");
                        json_dataObj1.setAttribute("userName", "");
                        json_dataObj1.setAttribute("isLeaf", false);//叶子节点 
                        json_dataObj1.setAttribute("isContent", true);//知识点



                        Json.JsonObject json_dataObj2 = new Json.JsonObject();
                        json_dataObj2.setAttribute("guidWord", "题型");
                        json_dataObj2.setAttribute("userID", "");
                        json_dataObj2.setAttribute("userName", "");
                        json_dataObj2.setAttribute("isLeaf", false);//叶子节点 
                        json_dataObj2.setAttribute("isType", true);//题型

                        Json.JsonObject json_dataObj3 = new Json.JsonObject();
                        json_dataObj3.setAttribute("guidWord", "正确答案");
                        json_dataObj3.setAttribute("userID", "");
                        json_dataObj3.setAttribute("userName", "");
                        json_dataObj3.setAttribute("isLeaf", false);//叶子节点 
                        json_dataObj3.setAttribute("isAnswer", true); //答案

                        Json.JsonObject json_dataObj4 = new Json.JsonObject();
                        json_dataObj4.setAttribute("guidWord", "满分");
                        json_dataObj4.setAttribute("userID", "");
                        json_dataObj4.setAttribute("userName", "");
                        json_dataObj4.setAttribute("isLeaf", false); //叶子节点 
                        json_dataObj4.setAttribute("isFullScore", true); //满分值

                        Json.JsonObject json_data3 = new Json.JsonObject();

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(paperDic_.Problems);
                        DataTable dt = Nature.BLL.CONTENTManager.GetAllContent();
                        XmlNodeList nodes = xmlDoc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");
                        int forNum_ = 0;
                        foreach (XmlElement subNode in nodes)
                        {
                            string key = subNode.SelectSingleNode("./KEY").InnerText;
                            string mark = subNode.GetAttribute("MARK");
                            string contentIds = subNode.GetAttribute("CONTENTIDS");
                            string problemType = subNode.SelectSingleNode("./TYPE").InnerText;
                            FEATUREPARTITION gs = Nature.BLL.FEATUREPARTITIONManager.GetFeaturePartitons(Convert.ToInt32(subNode.GetAttribute("FEATUREPARTITIONID")));
                            string contentNames = string.Empty;
                            DataRow[] dr_ = dt.Select("ContentID in(" + contentIds + ")");
                            Json.JsonObject lbj_item_ = new Json.JsonObject();
                            lbj_item_.setAttribute("QuestionNo", forNum_.ToString());
                            lbj_item_.setAttribute("QuestionType", gs.Name);
                            foreach (DataRow dr in dr_)
                            {
                                contentNames = contentNames + dr["Name"].ToString() + ",";
                            }
                            json_dataObj1.setAttribute("problemNum_" + Convert.ToString(forNum_ + 1), contentNames);
                            json_dataObj2.setAttribute("problemNum_" + Convert.ToString(forNum_ + 1), gs.Name);
                            #region 设置正常答案
                            string keyTemp = "";
                            if (problemType == "2")
                            {
                                if (key.Trim() == "0")
                                {
                                    keyTemp = "B";
                                }
                                else
                                {
                                    keyTemp = "A";
                                }
                            }
                            else if (problemType.Trim() != "3")
                            {
                                if (problemType.Trim() == "4")
                                {
                                    keyTemp = Convert.ToString(Convert.ToChar(65 + int.Parse(key)));
                                }
                                else if (problemType.Trim() == "5")
                                {
                                    string s = string.Empty;
                                    string[] keys = key.Trim().Split(',');
                                    for (int i = 0; i < keys.Length; i++)
                                    {
                                        if (!string.IsNullOrEmpty(keys[i]))
                                        {
                                            s += Convert.ToString(Convert.ToChar(65 + int.Parse(keys[i])));
                                        }
                                    }
                                    keyTemp = s;
                                }
                            }

                            json_dataObj3.setAttribute("problemNum_" + Convert.ToString(forNum_ + 1), keyTemp);
                            #endregion
                            json_dataObj4.setAttribute("problemNum_" + Convert.ToString(forNum_ + 1), Convert.ToDouble(mark));
                            forNum_++;
                        }

                        list_json_pageSize.Add(json_dataObj1);
                        list_json_pageSize.Add(json_dataObj2);
                        list_json_pageSize.Add(json_dataObj3);
                        list_json_pageSize.Add(json_dataObj4);
                    }
                    else
                    {
                        string problemXml1 = Nature.BLL.PaperManager.GetPaper(Convert.ToInt32(paperID)).Problems;
                        if (!string.IsNullOrEmpty(problemXml1))
                        {
                            Json.JsonObject json_dataObj1 = new Json.JsonObject();
                            json_dataObj1.setAttribute("guidWord", "所属章节");
                            json_dataObj1.setAttribute("userID", "");
                            json_dataObj1.setAttribute("userName", "");
                            json_dataObj1.setAttribute("isLeaf", false);//叶子节点 
                            json_dataObj1.setAttribute("isContent", true);//知识点

                            Json.JsonObject json_dataObj2 = new Json.JsonObject();
                            json_dataObj2.setAttribute("guidWord", "题型");
                            json_dataObj2.setAttribute("userID", "");
                            json_dataObj2.setAttribute("userName", "");
                            json_dataObj2.setAttribute("isLeaf", false);//叶子节点 
                            json_dataObj2.setAttribute("isType", true);//题型

                            Json.JsonObject json_dataObj3 = new Json.JsonObject();
                            json_dataObj3.setAttribute("guidWord", "正确答案");
                            json_dataObj3.setAttribute("userID", "");
                            json_dataObj3.setAttribute("userName", "");
                            json_dataObj3.setAttribute("isLeaf", false);//叶子节点 
                            json_dataObj3.setAttribute("isAnswer", true); //答案

                            Json.JsonObject json_dataObj4 = new Json.JsonObject();
                            json_dataObj4.setAttribute("guidWord", "满分");
                            json_dataObj4.setAttribute("userID", "");
                            json_dataObj4.setAttribute("userName", "");
                            json_dataObj4.setAttribute("isLeaf", false); //叶子节点 
                            json_dataObj4.setAttribute("isFullScore", true); //满分值
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(problemXml1);
                            XmlNodeList nodes1 = xmlDoc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");
                            int forNum__ = 0;
                            foreach (XmlNode subNode in nodes1)
                            {
                                string contentNames = subNode.Attributes.GetNamedItem("ContentName").Value;
                                string featurePartitionName = subNode.Attributes.GetNamedItem("FeaturePartitionName").Value;
                                string fullScore = subNode.Attributes.GetNamedItem("MARK").Value;
                                string answer = subNode.SelectSingleNode("KEY").InnerText;
                                json_dataObj1.setAttribute("problemNum_" + Convert.ToString(forNum__ + 1), contentNames);
                                json_dataObj2.setAttribute("problemNum_" + Convert.ToString(forNum__ + 1), featurePartitionName);
                                json_dataObj3.setAttribute("problemNum_" + Convert.ToString(forNum__ + 1), answer);
                                json_dataObj4.setAttribute("problemNum_" + Convert.ToString(forNum__ + 1), fullScore);
                                forNum__++;
                            }
                            list_json_pageSize.Add(json_dataObj1);
                            list_json_pageSize.Add(json_dataObj2);
                            list_json_pageSize.Add(json_dataObj3);
                            list_json_pageSize.Add(json_dataObj4);
                        }
                        else 
                        {
                            int myTotalProblem = paperDic_ != null ? paperDic_.Totalproblems : totalNum;
                            perTitle = string.Empty;
                            for (int tProblemC_=1;tProblemC_<=myTotalProblem;tProblemC_++){
                            perTitle = perTitle + tProblemC_ + ",";
                            }
                            HttpContext.Current.Session["TableHandTitle"]=perTitle.Substring(0, perTitle.Length - 1);
                            if (hasContentName.Trim() == "true")
                            {//做为列显示
                                Json.JsonObject json_dataObj1 = new Json.JsonObject();
                                json_dataObj1.setAttribute("guidWord", "所属章节");
                                json_dataObj1.setAttribute("userID", "");
                                json_dataObj1.setAttribute("userName", "");
                                json_dataObj1.setAttribute("isLeaf", false);//叶子节点 
                                json_dataObj1.setAttribute("isType", false);
                                for (int i = 1; i <= totalNum; i++)
                                {
                                    json_dataObj1.setAttribute("problemNum_" + i, "");
                                }
                                list_json_pageSize.Add(json_dataObj1);
                            }
                            Json.JsonObject json_dataObj2 = new Json.JsonObject();
                            json_dataObj2.setAttribute("guidWord", "题型");
                            json_dataObj2.setAttribute("userID", "");
                            json_dataObj2.setAttribute("userName", "");
                            json_dataObj2.setAttribute("isLeaf", false);//叶子节点 
                            json_dataObj2.setAttribute("isType", true);//题型
                            for (int i = 1; i <= totalNum; i++)
                            {
                                json_dataObj2.setAttribute("problemNum_" + i, "");
                            }

                            Json.JsonObject json_dataObj3 = new Json.JsonObject();
                            json_dataObj3.setAttribute("guidWord", "正确答案");
                            json_dataObj3.setAttribute("userID", "");
                            json_dataObj3.setAttribute("userName", "");
                            json_dataObj3.setAttribute("isLeaf", false);//叶子节点 
                            json_dataObj3.setAttribute("isAnswer", true); //答案
                            for (int i = 1; i <= totalNum; i++)
                            {
                                json_dataObj3.setAttribute("problemNum_" + i, "");
                            }

                            Json.JsonObject json_dataObj4 = new Json.JsonObject();
                            json_dataObj4.setAttribute("guidWord", "满分");
                            json_dataObj4.setAttribute("userID", "");
                            json_dataObj4.setAttribute("userName", "");
                            json_dataObj4.setAttribute("isLeaf", false); //叶子节点 
                            json_dataObj4.setAttribute("isFullScore", true); //满分值
                            for (int i = 1; i <= totalNum; i++)
                            {
                                json_dataObj4.setAttribute("problemNum_" + i, "");
                            }
                            list_json_pageSize.Add(json_dataObj2);
                            list_json_pageSize.Add(json_dataObj3);
                            list_json_pageSize.Add(json_dataObj4);
                        }
                    }
                    List<Nature.Model.Answersheet> answersheet = Nature.BLL.PaperAnalyseManager.GetAnswerSheets(Convert.ToInt32(paperID));
                    if (answersheet.Count > 0)
                    {
                        int num = 1;
                        foreach (Nature.Model.Answersheet sheet in answersheet)
                        {
                            if (!string.IsNullOrEmpty(sheet.Results) && sheet.Results.StartsWith("["))
                            {
                                Json.JsonObject json_dataObj = new Json.JsonObject();
                                json_dataObj.setAttribute("guidWord", num.ToString());
                                num++;
                                json_dataObj.setAttribute("userID", sheet.StudentId);
                                json_dataObj.setAttribute("userName", sheet.StudentName);
                                json_dataObj.setAttribute("isLeaf", true);

                                Json.JsonArray jsonArr = Json.JsonTextParser.ParseText(sheet.Results) as Json.JsonArray;
                                int forNum = 0;
                                foreach (object item in jsonArr.Items)
                                {
                                    forNum++;
                                    string answer = string.Empty;
                                    Json.JsonObject subItem = item as Json.JsonObject;
                                    object ans = subItem.getAttribute("answer");
                                    if (ans != null)
                                    {
                                        Json.JsonArray jsonAns = ans as Json.JsonArray;
                                        if (jsonAns.Count > 0)
                                        {
                                            answer = jsonAns.Items[0].ToString().Trim();
                                        }
                                    }
                                    if (string.IsNullOrEmpty(answer))
                                    {
                                        Json.JsonObject jResult = subItem.getAttribute("result") as Json.JsonObject;
                                        answer = jResult.getAttribute("score").ToString();
                                    }

                                    json_dataObj.setAttribute("problemNum_" + forNum, answer);
                                }
                                list_json_pageSize.Add(json_dataObj);
                            }
                        }
                    }
                    else
                    {
                        Json.JsonObject json_dataObj = new Json.JsonObject();
                        json_dataObj.setAttribute("guidWord", "1");
                        json_dataObj.setAttribute("userID", "");
                        json_dataObj.setAttribute("userName", "");
                        json_dataObj.setAttribute("isLeaf", true);
                        for (int j = 1; j <= totalNum; j++)
                        {
                            json_dataObj.setAttribute("problemNum_" + j, "");
                        }
                        list_json_pageSize.Add(json_dataObj);
                    }
                    Json.JsonObject json_data2 = new Json.JsonObject();
                    json_data2.setAttribute("totalCount", list_json_pageSize.Count);
                    json_data2.setAttribute("data", list_json_pageSize.ToArray());
                    HttpContext.Current.Response.Write(json_data2);
                }
            }
        }

        /// <summary>
        /// 答案的验证
        /// </summary>
        /// <param name="AsubNode"></param>
        /// <param name="key"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private string AnswerValiDate(XmlElement AsubNode, string key, string type)
        {
            int UNICODE = 65;
            string key_string_ = string.Empty;
            string perAnswer = string.Empty;
            if (type.Equals("4"))//选择题
            {
                if (key.Trim() == "")
                {
                    key_string_ = "";
                }
                else
                {
                    key_string_ = Convert.ToString(Convert.ToChar(UNICODE + int.Parse(key)));
                }
            }
            else if (type.Equals("5"))//多选
            {
                if (string.IsNullOrEmpty(key))
                {
                    key_string_ = "";
                }
                else
                {
                    string[] keys = key.Trim().Split(',');
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(keys[i]))
                        {
                            key_string_ += Convert.ToString(Convert.ToChar(UNICODE + int.Parse(keys[i])));
                        }
                    }
                }
            }
            else if (type.Equals("6"))//判断
            {
                if (key.Contains(","))
                {
                    string[] keys = key.Trim().Split(',');
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(keys[i]))
                        {
                            key_string_ += Convert.ToString(Convert.ToChar(UNICODE + int.Parse(keys[i])));
                        }
                    }
                }
                else if (key.Trim() == "")
                {
                    key_string_ = "";
                }//预防空值
                else
                {//单值情况
                    key_string_ = Convert.ToString(Convert.ToChar(UNICODE + int.Parse(key)));
                }
            }
            else if (type.Trim() == "8" || type.Trim() == "9")
            {
                XmlNode result = AsubNode.SelectSingleNode("./RESULT");
                if (result != null)
                {
                    key_string_ = result.Attributes["SCORE"].Value;
                }
            }
            else
            {
                XmlNode result = AsubNode.SelectSingleNode("./RESULT");
                if (result != null)
                {
                    key_string_ = result.Attributes["SCORE"].Value;
                }
            }
            return key_string_;
        }

        /// <summary>
        /// 获取功能菜单JSON对象
        /// </summary>
        public void GetDesktopJson()
        {
            int LoginUserID = Convert.ToInt32(HttpContext.Current.Session["LoginUserID"]);
            List<int> userRoles = BLL.USERROLEManager.GetRoles(LoginUserID);

            List<Json.JsonObject> functionTreeJsonList = new List<Json.JsonObject>();
            //用户管理功能菜单
            List<Json.JsonObject> functionTreeJsonSubList = new List<Json.JsonObject>();
            Json.JsonObject functionTreeJson = new Json.JsonObject();
            Json.JsonObject functionTreeActionJson = new Json.JsonObject();

            if (Right.GetRightItem(LoginUserID, 4))
            {
                functionTreeActionJson = new Json.JsonObject();
                functionTreeActionJson.setAttribute("id", "21");
                functionTreeActionJson.setAttribute("text", "角色管理");
                functionTreeActionJson.setAttribute("iconCls", "roleAdminIcon");
                functionTreeActionJson.setAttribute("imgUrl", "OnlineTest.gif");
                functionTreeJsonSubList.Add(functionTreeActionJson);
            }
            if (Right.GetRightItem(LoginUserID, 1))
            {
                functionTreeActionJson = new Json.JsonObject();
                functionTreeActionJson.setAttribute("id", "22");
                functionTreeActionJson.setAttribute("text", "用户组管理");
                functionTreeActionJson.setAttribute("iconCls", "userGroupIcon");
                functionTreeActionJson.setAttribute("imgUrl", "OnlineTest.gif");
                functionTreeJsonSubList.Add(functionTreeActionJson);
            }
            if (Right.GetRightItem(LoginUserID, 2) || Right.GetRightItem(LoginUserID, 3))
            {
                functionTreeActionJson = new Json.JsonObject();
                functionTreeActionJson.setAttribute("id", "23");
                functionTreeActionJson.setAttribute("text", "用户管理");
                functionTreeActionJson.setAttribute("iconCls", "userAdminIcon");
                functionTreeActionJson.setAttribute("imgUrl", "OnlineTest.gif");
                functionTreeJsonSubList.Add(functionTreeActionJson);
            }
            functionTreeJson = new Json.JsonObject();
            functionTreeJson.setAttribute("text", "用户管理流程");
            functionTreeJson.setAttribute("children", functionTreeJsonSubList.ToArray());
            functionTreeJsonList.Add(functionTreeJson);
            
            functionTreeJsonSubList = new List<Json.JsonObject>();
            //试卷管理功能菜单
            functionTreeActionJson = new Json.JsonObject();
            functionTreeActionJson.setAttribute("id", "12");
            functionTreeActionJson.setAttribute("text", "专业课程设置");
            functionTreeActionJson.setAttribute("iconCls", "subjectCourseIcon");
            functionTreeActionJson.setAttribute("imgUrl", "SubjictCourse.gif");
            functionTreeJsonSubList.Add(functionTreeActionJson);

            functionTreeActionJson = new Json.JsonObject();
            functionTreeActionJson.setAttribute("id", "111");
            functionTreeActionJson.setAttribute("text", "试卷管理");
            functionTreeActionJson.setAttribute("iconCls", "");
            functionTreeActionJson.setAttribute("href", "JuanKu/PaperAdmin.aspx");
            functionTreeActionJson.setAttribute("imgUrl", "Setting.gif");
            functionTreeJsonSubList.Add(functionTreeActionJson);

            functionTreeJson = new Json.JsonObject();
            functionTreeJson.setAttribute("text", "试卷管理流程");
            functionTreeJson.setAttribute("children", functionTreeJsonSubList.ToArray());
            functionTreeJsonList.Add(functionTreeJson);
            HttpContext.Current.Response.Write(Json.JsonUtil.JsonObjectArrayToString(functionTreeJsonList.ToArray()));
        }

        //获取班级数据
        public static List<GROUPINFO> GetAllGroupByAdminUser()
        {
            string SQL = "select * from groupinfo where exists (select groupid from coursesgroups where groupid = groupinfo.groupid)";
            IDBHelper dbHelper = DBUtil.GetInstance();

            List<GROUPINFO> list = new List<GROUPINFO>();
            DataTable dtable = new DataTable();
            dbHelper.Fill(dtable, SQL);
            foreach (DataRow dr in dtable.Rows)
            {
                GROUPINFO group = new GROUPINFO();
                group.GroupID = Convert.ToInt32(dr["GroupID"]);
                group.Name = DBUtil.DB2Value(dr["NAME"], "").ToString();
                group.ParentGroupID = Convert.ToInt32(DBUtil.DB2Value(dr["ParentGroupID"], 0));
                group.Sort = Convert.ToInt32(DBUtil.DB2Value(dr["Sort"], 0));
                group.Description = dr["Description"].ToString();
                list.Add(group);
            }
            return list;
        }
    }

    /// <summary>
    /// 此类是同步数据用到的类
    /// </summary>
    public class PRIVERIXPlugin
    {
        public static string ConnectionString = "";

        public PRIVERIXPlugin()
        {
            ConnectionStringSettings cssplugin = ConfigurationManager.ConnectionStrings["Plugin"];
            if (cssplugin != null)
            {
                ConnectionString = cssplugin.ConnectionString;
            }
        }
    }

}
