/*
 * Builds JSON responses for an exam web front end and holds a shared connection string.
 * NJPlugin.DoJob dispatches the job "PA_GetHandWritingList" to GetHandWritingList. That method
 * reads the paper id and counts from the posted form and builds four header rows (chapter,
 * question type, correct answer, full score) from whichever problem XML is available. It then
 * appends one row per student answer sheet and writes the result to the current HTTP response.
 * GetDesktopJson writes a permission-filtered function menu the same way, GetAllGroupByAdminUser
 * loads groups linked to courses, and PRIVERIXPlugin copies the "Plugin" connection string into a
 * static field when constructed.
 */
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
        /// <summary>
        /// Only the job name "PA_GetHandWritingList" is acted on, passing the first argument
        /// through; the return value is false for every job name, so callers cannot use it to tell
        /// whether work was done.
        /// </summary>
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

            // Compares full type names, so only an object whose runtime type is exactly
            // System.Web.HttpRequest is processed; anything else returns without writing a
            // response.
            if (typeof(HttpRequest).FullName.Equals(arg.GetType().FullName))
            {
                HttpRequest request = arg as HttpRequest;
                String fromPaperDic = request.Form["fromPaperDic"];
                String paperID = request.Form["paperID"];
                String hasContentName = request.Form["hasContentName"];
                // Convert.ToInt32 turns a missing totalNum field (null) into 0, which makes every
                // placeholder loop below produce no problemNum columns; a non-numeric value throws
                // FormatException.
                int totalNum = Convert.ToInt32(request.Form["totalNum"]);
                // Stored in session under the key "totaNum"; other code reading it must use that
                // exact key.
                HttpContext.Current.Session["totaNum"] = totalNum;

                // Without a paperID nothing is written to the response at all.
                if (!String.IsNullOrEmpty(paperID))
                {
                    string perTitle = string.Empty;
                    // Two problem sources are tried in order: the paper dictionary's Problems XML,
                    // whose raw ids are resolved here, then the paper's own Problems XML, whose
                    // attributes already hold names; if neither has XML, blank headers sized by
                    // the form's totalNum are emitted.
                    PaperDictionary paperDictionary = Nature.BLL.PaperUsedManager.GetPaperDictionaryByPaperID(Convert.ToInt32(paperID));
                    string problemXml = string.Empty;
                    List<Json.JsonObject> rows = new List<Json.JsonObject>();
                    if (paperDictionary != null)
                    {
                        problemXml = paperDictionary.Problems;
                    }
                    if (!string.IsNullOrEmpty(problemXml))
                    {
                        // Each header row uses guidWord as its row label, blank userID and
                        // userName, isLeaf false to set it apart from student rows, and one flag
                        // (isContent, isType, isAnswer, isFullScore) naming its kind; per-problem
                        // values are added in the loop as problemNum_N keys.
                        Json.JsonObject contentHeader = new Json.JsonObject();
                        contentHeader.setAttribute("guidWord", "所属章节");
                        contentHeader.setAttribute("userID", "");
                        contentHeader.setAttribute("userName", "");
                        contentHeader.setAttribute("isLeaf", false);//叶子节点 
                        contentHeader.setAttribute("isContent", true);//知识点



                        Json.JsonObject typeHeader = new Json.JsonObject();
                        typeHeader.setAttribute("guidWord", "题型");
                        typeHeader.setAttribute("userID", "");
                        typeHeader.setAttribute("userName", "");
                        typeHeader.setAttribute("isLeaf", false);//叶子节点 
                        typeHeader.setAttribute("isType", true);//题型

                        Json.JsonObject answerHeader = new Json.JsonObject();
                        answerHeader.setAttribute("guidWord", "正确答案");
                        answerHeader.setAttribute("userID", "");
                        answerHeader.setAttribute("userName", "");
                        answerHeader.setAttribute("isLeaf", false);//叶子节点 
                        answerHeader.setAttribute("isAnswer", true); //答案

                        Json.JsonObject fullScoreHeader = new Json.JsonObject();
                        fullScoreHeader.setAttribute("guidWord", "满分");
                        fullScoreHeader.setAttribute("userID", "");
                        fullScoreHeader.setAttribute("userName", "");
                        fullScoreHeader.setAttribute("isLeaf", false); //叶子节点 
                        fullScoreHeader.setAttribute("isFullScore", true); //满分值

                        Json.JsonObject json_data3 = new Json.JsonObject();

                        XmlDocument xmlDoc = new XmlDocument();
                        // paperDictionary is non-null here because problemXml can only be
                        // non-empty when it was read from paperDictionary.
                        xmlDoc.LoadXml(paperDictionary.Problems);
                        // All content rows are loaded once and filtered per problem in memory
                        // rather than queried per problem.
                        DataTable dt = Nature.BLL.CONTENTManager.GetAllContent();
                        // The XPath is relative to the root element, so the XML must have
                        // PROBLEMS/PROBLEM under its root; problems are numbered in document
                        // order.
                        XmlNodeList problemNodes = xmlDoc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");
                        int problemIndex = 0;
                        foreach (XmlElement subNode in problemNodes)
                        {
                            string key = subNode.SelectSingleNode("./KEY").InnerText;
                            string mark = subNode.GetAttribute("MARK");
                            string contentIds = subNode.GetAttribute("CONTENTIDS");
                            string problemType = subNode.SelectSingleNode("./TYPE").InnerText;
                            // One feature partition lookup per problem; its Name fills both
                            // QuestionType and the type header column.
                            FEATUREPARTITION featurePartition = Nature.BLL.FEATUREPARTITIONManager.GetFeaturePartitons(Convert.ToInt32(subNode.GetAttribute("FEATUREPARTITIONID")));
                            string contentNames = string.Empty;
                            // CONTENTIDS is inserted verbatim into a DataTable filter expression,
                            // so it must be a comma-separated list of numeric ids such as "3,7".
                            DataRow[] contentRows = dt.Select("ContentID in(" + contentIds + ")");
                            Json.JsonObject questionItem = new Json.JsonObject();
                            questionItem.setAttribute("QuestionNo", problemIndex.ToString());
                            questionItem.setAttribute("QuestionType", featurePartition.Name);
                            foreach (DataRow dr in contentRows)
                            {
                                // Names are joined with a trailing comma, e.g. two matching rows
                                // give "NameA,NameB,"; no match leaves an empty string.
                                contentNames = contentNames + dr["Name"].ToString() + ",";
                            }
                            // Columns are 1-based: the first PROBLEM (problemIndex 0) fills
                            // problemNum_1, while QuestionNo above keeps the 0-based index.
                            contentHeader.setAttribute("problemNum_" + Convert.ToString(problemIndex + 1), contentNames);
                            typeHeader.setAttribute("problemNum_" + Convert.ToString(problemIndex + 1), featurePartition.Name);
                            #region 设置正常答案
                            string keyTemp = "";
                            // Type "2" maps key "0" to "B" and any other key to "A"; type "3" and
                            // any type other than 2, 4 and 5 leave the answer empty.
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
                                    // A single-choice key is a 0-based option index turned into a
                                    // letter counted from character code 65: key "2" gives
                                    // 65+2=67, "C".
                                    keyTemp = Convert.ToString(Convert.ToChar(65 + int.Parse(key)));
                                }
                                else if (problemType.Trim() == "5")
                                {
                                    string keyLetters = string.Empty;
                                    // Multiple-choice keys are comma-separated indices; empty
                                    // pieces from a trailing comma are skipped, so "0,2," gives
                                    // "AC".
                                    string[] keys = key.Trim().Split(',');
                                    for (int i = 0; i < keys.Length; i++)
                                    {
                                        if (!string.IsNullOrEmpty(keys[i]))
                                        {
                                            keyLetters += Convert.ToString(Convert.ToChar(65 + int.Parse(keys[i])));
                                        }
                                    }
                                    keyTemp = keyLetters;
                                }
                            }

                            answerHeader.setAttribute("problemNum_" + Convert.ToString(problemIndex + 1), keyTemp);
                            #endregion
                            // MARK must parse as a double; it is stored as a number here, whereas
                            // the fallback branch below stores the raw string.
                            fullScoreHeader.setAttribute("problemNum_" + Convert.ToString(problemIndex + 1), Convert.ToDouble(mark));
                            problemIndex++;
                        }

                        // Header order is chapter, type, answer, full score, and all of them come
                        // before any student row.
                        rows.Add(contentHeader);
                        rows.Add(typeHeader);
                        rows.Add(answerHeader);
                        rows.Add(fullScoreHeader);
                    }
                    else
                    {
                        // Reached when the dictionary is missing or its Problems is empty; this
                        // line assumes GetPaper returns a paper for the id.
                        string paperProblems = Nature.BLL.PaperManager.GetPaper(Convert.ToInt32(paperID)).Problems;
                        if (!string.IsNullOrEmpty(paperProblems))
                        {
                            Json.JsonObject contentHeader = new Json.JsonObject();
                            contentHeader.setAttribute("guidWord", "所属章节");
                            contentHeader.setAttribute("userID", "");
                            contentHeader.setAttribute("userName", "");
                            contentHeader.setAttribute("isLeaf", false);//叶子节点 
                            contentHeader.setAttribute("isContent", true);//知识点

                            Json.JsonObject typeHeader = new Json.JsonObject();
                            typeHeader.setAttribute("guidWord", "题型");
                            typeHeader.setAttribute("userID", "");
                            typeHeader.setAttribute("userName", "");
                            typeHeader.setAttribute("isLeaf", false);//叶子节点 
                            typeHeader.setAttribute("isType", true);//题型

                            Json.JsonObject answerHeader = new Json.JsonObject();
                            answerHeader.setAttribute("guidWord", "正确答案");
                            answerHeader.setAttribute("userID", "");
                            answerHeader.setAttribute("userName", "");
                            answerHeader.setAttribute("isLeaf", false);//叶子节点 
                            answerHeader.setAttribute("isAnswer", true); //答案

                            Json.JsonObject fullScoreHeader = new Json.JsonObject();
                            fullScoreHeader.setAttribute("guidWord", "满分");
                            fullScoreHeader.setAttribute("userID", "");
                            fullScoreHeader.setAttribute("userName", "");
                            fullScoreHeader.setAttribute("isLeaf", false); //叶子节点 
                            fullScoreHeader.setAttribute("isFullScore", true); //满分值
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(paperProblems);
                            XmlNodeList problemNodes = xmlDoc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");
                            int problemIndex = 0;
                            foreach (XmlNode subNode in problemNodes)
                            {
                                // Names, type name, mark and key are taken as stored, with no
                                // lookup or letter conversion; a missing attribute makes
                                // GetNamedItem return null and the .Value access throws.
                                string contentNames = subNode.Attributes.GetNamedItem("ContentName").Value;
                                string featurePartitionName = subNode.Attributes.GetNamedItem("FeaturePartitionName").Value;
                                string fullScore = subNode.Attributes.GetNamedItem("MARK").Value;
                                string answer = subNode.SelectSingleNode("KEY").InnerText;
                                contentHeader.setAttribute("problemNum_" + Convert.ToString(problemIndex + 1), contentNames);
                                typeHeader.setAttribute("problemNum_" + Convert.ToString(problemIndex + 1), featurePartitionName);
                                answerHeader.setAttribute("problemNum_" + Convert.ToString(problemIndex + 1), answer);
                                fullScoreHeader.setAttribute("problemNum_" + Convert.ToString(problemIndex + 1), fullScore);
                                problemIndex++;
                            }
                            rows.Add(contentHeader);
                            rows.Add(typeHeader);
                            rows.Add(answerHeader);
                            rows.Add(fullScoreHeader);
                        }
                        else 
                        {
                            // The title list length comes from the dictionary's Totalproblems when
                            // a dictionary exists, otherwise from the form's totalNum, while the
                            // column loops below always use totalNum.
                            int totalProblems = paperDictionary != null ? paperDictionary.Totalproblems : totalNum;
                            perTitle = string.Empty;
                            for (int problemNo=1;problemNo<=totalProblems;problemNo++){
                            // Builds "1,2,…,N," and the next line drops the trailing comma, e.g. 3
                            // problems give "1,2,3"; with 0 problems the string is empty and
                            // Substring(0, -1) throws, so at least one problem is expected.
                            perTitle = perTitle + problemNo + ",";
                            }
                            HttpContext.Current.Session["TableHandTitle"]=perTitle.Substring(0, perTitle.Length - 1);
                            // The chapter header is only added when the form sends hasContentName
                            // "true" after trimming, and a missing field makes Trim throw; this
                            // header carries isType false rather than isContent.
                            if (hasContentName.Trim() == "true")
                            {//做为列显示
                                Json.JsonObject contentHeader = new Json.JsonObject();
                                contentHeader.setAttribute("guidWord", "所属章节");
                                contentHeader.setAttribute("userID", "");
                                contentHeader.setAttribute("userName", "");
                                contentHeader.setAttribute("isLeaf", false);//叶子节点 
                                contentHeader.setAttribute("isType", false);
                                for (int i = 1; i <= totalNum; i++)
                                {
                                    contentHeader.setAttribute("problemNum_" + i, "");
                                }
                                rows.Add(contentHeader);
                            }
                            Json.JsonObject typeHeader = new Json.JsonObject();
                            typeHeader.setAttribute("guidWord", "题型");
                            typeHeader.setAttribute("userID", "");
                            typeHeader.setAttribute("userName", "");
                            typeHeader.setAttribute("isLeaf", false);//叶子节点 
                            typeHeader.setAttribute("isType", true);//题型
                            for (int i = 1; i <= totalNum; i++)
                            {
                                typeHeader.setAttribute("problemNum_" + i, "");
                            }

                            Json.JsonObject answerHeader = new Json.JsonObject();
                            answerHeader.setAttribute("guidWord", "正确答案");
                            answerHeader.setAttribute("userID", "");
                            answerHeader.setAttribute("userName", "");
                            answerHeader.setAttribute("isLeaf", false);//叶子节点 
                            answerHeader.setAttribute("isAnswer", true); //答案
                            for (int i = 1; i <= totalNum; i++)
                            {
                                answerHeader.setAttribute("problemNum_" + i, "");
                            }

                            Json.JsonObject fullScoreHeader = new Json.JsonObject();
                            fullScoreHeader.setAttribute("guidWord", "满分");
                            fullScoreHeader.setAttribute("userID", "");
                            fullScoreHeader.setAttribute("userName", "");
                            fullScoreHeader.setAttribute("isLeaf", false); //叶子节点 
                            fullScoreHeader.setAttribute("isFullScore", true); //满分值
                            for (int i = 1; i <= totalNum; i++)
                            {
                                fullScoreHeader.setAttribute("problemNum_" + i, "");
                            }
                            rows.Add(typeHeader);
                            rows.Add(answerHeader);
                            rows.Add(fullScoreHeader);
                        }
                    }
                    // Student rows are appended after the header rows whichever branch produced
                    // the headers.
                    List<Nature.Model.Answersheet> answersheet = Nature.BLL.PaperAnalyseManager.GetAnswerSheets(Convert.ToInt32(paperID));
                    if (answersheet.Count > 0)
                    {
                        int studentNo = 1;
                        foreach (Nature.Model.Answersheet sheet in answersheet)
                        {
                            // Only sheets whose Results text starts as a JSON array are shown;
                            // guidWord numbers only those rows, so sheets 1 and 3 being valid
                            // gives rows "1" and "2".
                            if (!string.IsNullOrEmpty(sheet.Results) && sheet.Results.StartsWith("["))
                            {
                                Json.JsonObject studentRow = new Json.JsonObject();
                                studentRow.setAttribute("guidWord", studentNo.ToString());
                                studentNo++;
                                studentRow.setAttribute("userID", sheet.StudentId);
                                studentRow.setAttribute("userName", sheet.StudentName);
                                studentRow.setAttribute("isLeaf", true);

                                // Each array element is one problem in order; answerIndex is
                                // incremented first, so element 0 fills problemNum_1 and lines up
                                // with the header columns.
                                Json.JsonArray results = Json.JsonTextParser.ParseText(sheet.Results) as Json.JsonArray;
                                int answerIndex = 0;
                                foreach (object item in results.Items)
                                {
                                    answerIndex++;
                                    string answer = string.Empty;
                                    Json.JsonObject subItem = item as Json.JsonObject;
                                    object answerValue = subItem.getAttribute("answer");
                                    // The displayed value is the first entry of the element's
                                    // answer array, trimmed; when that is absent or blank, the
                                    // element's result.score is shown instead, so such problems
                                    // show a score rather than a choice.
                                    if (answerValue != null)
                                    {
                                        Json.JsonArray answerArray = answerValue as Json.JsonArray;
                                        if (answerArray.Count > 0)
                                        {
                                            answer = answerArray.Items[0].ToString().Trim();
                                        }
                                    }
                                    if (string.IsNullOrEmpty(answer))
                                    {
                                        Json.JsonObject resultObj = subItem.getAttribute("result") as Json.JsonObject;
                                        answer = resultObj.getAttribute("score").ToString();
                                    }

                                    studentRow.setAttribute("problemNum_" + answerIndex, answer);
                                }
                                rows.Add(studentRow);
                            }
                        }
                    }
                    else
                    {
                        // With no answer sheets, a single empty row labelled "1" with totalNum
                        // blank columns is added, so at least one data row follows the headers.
                        Json.JsonObject studentRow = new Json.JsonObject();
                        studentRow.setAttribute("guidWord", "1");
                        studentRow.setAttribute("userID", "");
                        studentRow.setAttribute("userName", "");
                        studentRow.setAttribute("isLeaf", true);
                        for (int j = 1; j <= totalNum; j++)
                        {
                            studentRow.setAttribute("problemNum_" + j, "");
                        }
                        rows.Add(studentRow);
                    }
                    Json.JsonObject response = new Json.JsonObject();
                    // totalCount counts header rows as well as student rows, e.g. four headers and
                    // three students give 7.
                    response.setAttribute("totalCount", rows.Count);
                    response.setAttribute("data", rows.ToArray());
                    // Response.Write(object) writes the object's ToString, so the output is
                    // whatever JsonObject.ToString produces.
                    HttpContext.Current.Response.Write(response);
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
        private string AnswerValiDate(XmlElement problemNode, string key, string type)
        {
            // Converts a stored key to display text by problem type. Type "4" turns one 0-based
            // index into a letter, and "5" and comma-containing "6" keys turn index lists into
            // concatenated letters ("1,3" gives "BD"). Every other type, "8" and "9" included,
            // takes the SCORE attribute of the node's RESULT child, or empty text when there is
            // none.
            int letterACode = 65;
            string answerText = string.Empty;
            string perAnswer = string.Empty;
            if (type.Equals("4"))//选择题
            {
                if (key.Trim() == "")
                {
                    answerText = "";
                }
                else
                {
                    answerText = Convert.ToString(Convert.ToChar(letterACode + int.Parse(key)));
                }
            }
            else if (type.Equals("5"))//多选
            {
                if (string.IsNullOrEmpty(key))
                {
                    answerText = "";
                }
                else
                {
                    string[] keys = key.Trim().Split(',');
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(keys[i]))
                        {
                            answerText += Convert.ToString(Convert.ToChar(letterACode + int.Parse(keys[i])));
                        }
                    }
                }
            }
            else if (type.Equals("6"))//判断
            {
                // Type "6" accepts either a list or a single index: "1" alone gives "B", and a
                // blank key gives empty text.
                if (key.Contains(","))
                {
                    string[] keys = key.Trim().Split(',');
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(keys[i]))
                        {
                            answerText += Convert.ToString(Convert.ToChar(letterACode + int.Parse(keys[i])));
                        }
                    }
                }
                else if (key.Trim() == "")
                {
                    answerText = "";
                }//预防空值
                else
                {//单值情况
                    answerText = Convert.ToString(Convert.ToChar(letterACode + int.Parse(key)));
                }
            }
            else if (type.Trim() == "8" || type.Trim() == "9")
            {
                XmlNode result = problemNode.SelectSingleNode("./RESULT");
                if (result != null)
                {
                    // A RESULT node without a SCORE attribute makes the indexer return null and
                    // the .Value access throw.
                    answerText = result.Attributes["SCORE"].Value;
                }
            }
            else
            {
                XmlNode result = problemNode.SelectSingleNode("./RESULT");
                if (result != null)
                {
                    answerText = result.Attributes["SCORE"].Value;
                }
            }
            return answerText;
        }

        /// <summary>
        /// 获取功能菜单JSON对象
        /// </summary>
        public void GetDesktopJson()
        {
            // A missing LoginUserID session value converts to 0, which is then passed to every
            // right check.
            int loginUserID = Convert.ToInt32(HttpContext.Current.Session["LoginUserID"]);
            List<int> userRoles = BLL.USERROLEManager.GetRoles(loginUserID);

            List<Json.JsonObject> functionTreeJsonList = new List<Json.JsonObject>();
            //用户管理功能菜单
            List<Json.JsonObject> functionTreeJsonSubList = new List<Json.JsonObject>();
            Json.JsonObject functionTreeJson = new Json.JsonObject();
            Json.JsonObject functionTreeActionJson = new Json.JsonObject();

            // Each child of the user management group is added only when Right.GetRightItem is
            // true for its right number (4, 1, and 2 or 3); the group itself is always emitted,
            // with an empty children array when none pass.
            if (Right.GetRightItem(loginUserID, 4))
            {
                functionTreeActionJson = new Json.JsonObject();
                functionTreeActionJson.setAttribute("id", "21");
                functionTreeActionJson.setAttribute("text", "角色管理");
                functionTreeActionJson.setAttribute("iconCls", "roleAdminIcon");
                functionTreeActionJson.setAttribute("imgUrl", "OnlineTest.gif");
                functionTreeJsonSubList.Add(functionTreeActionJson);
            }
            if (Right.GetRightItem(loginUserID, 1))
            {
                functionTreeActionJson = new Json.JsonObject();
                functionTreeActionJson.setAttribute("id", "22");
                functionTreeActionJson.setAttribute("text", "用户组管理");
                functionTreeActionJson.setAttribute("iconCls", "userGroupIcon");
                functionTreeActionJson.setAttribute("imgUrl", "OnlineTest.gif");
                functionTreeJsonSubList.Add(functionTreeActionJson);
            }
            if (Right.GetRightItem(loginUserID, 2) || Right.GetRightItem(loginUserID, 3))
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
            
            // A fresh list is needed because the previous list's contents were already copied into
            // the first group by ToArray.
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
            // The output is a JSON array of two group objects, each with text and children.
            HttpContext.Current.Response.Write(Json.JsonUtil.JsonObjectArrayToString(functionTreeJsonList.ToArray()));
        }

        //获取班级数据
        public static List<GROUPINFO> GetAllGroupByAdminUser()
        {
            // Selects only groups that appear in coursesgroups, i.e. groups with at least one
            // course link; every column is read and mapped below.
            string sql = "select * from groupinfo where exists (select groupid from coursesgroups where groupid = groupinfo.groupid)";
            IDBHelper dbHelper = DBUtil.GetInstance();

            List<GROUPINFO> list = new List<GROUPINFO>();
            DataTable dtable = new DataTable();
            dbHelper.Fill(dtable, sql);
            foreach (DataRow dr in dtable.Rows)
            {
                GROUPINFO group = new GROUPINFO();
                // GroupID is converted with no fallback, while NAME, ParentGroupID and Sort go
                // through DB2Value with fallbacks "" or 0, and Description uses ToString, which
                // gives "" for DBNull.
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
        /// <summary>
        /// Static, so one value is shared by all instances; it stays "" until a constructor runs
        /// while a "Plugin" connection string is configured, and each later construction overwrites
        /// it.
        /// </summary>
        public static string ConnectionString = "";

        public PRIVERIXPlugin()
        {
            // Read on every construction; when the entry is absent the previous value is kept.
            ConnectionStringSettings cssplugin = ConfigurationManager.ConnectionStrings["Plugin"];
            if (cssplugin != null)
            {
                ConnectionString = cssplugin.ConnectionString;
            }
        }
    }

}
