/*
 * Serves POST requests that return course and chapter trees as JSON for client tree controls.
 * Page_Load checks the login timeout and then dispatches on the form field "action" to one
 * handler, which writes its result straight to Response. Trees are built in one of two ways.
 * GetContentJsonNode walks the course's Contenthieyarchy XML and looks each ID up in a chapter
 * dictionary; LoadContentNode instead links CONTENT rows through ParentContentId. In practice
 * modes the chapter IDs listed in the course practice-setting XML decide whether each leaf is
 * marked checked, disabled or dropped. Node ids use the prefixes "course-" and "content-", and
 * getCheckedContentsByCourseIDs and getContentsBySubjectID depend on that format.
 */
using System;
using Nature.BLL;
using Nature.Common;
using Nature.Common.Json;
using Nature.Model;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using System.Collections;

public partial class CommonCmp_Data_Content : System.Web.UI.Page
{
    #region Fields (1)

    string type = string.Empty;

    #endregion Fields

    #region Methods (14)

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Handlers run only when checkUserTimeOut returns true; otherwise nothing is written
            // and the response body stays empty.
            if (CheckUser.checkUserTimeOut())
            {
                // A missing or unknown action reaches the default case and writes nothing.
                switch (Request.Form["action"])
                {
                    case "getContentByCourseID":
                        GetContentsByCourseID();
                        break;
                    case "LoadContentsTree":
                        LoadContentsTree();
                        break;
                    case "getUnCheckedContentsByCourseIDs":
                        getUnCheckedContentsByCourseIDs();
                        break;
                    case "getCheckedContentsByCourseIDs":
                        getCheckedContentsByCourseIDs();
                        break;
                    case "getContentsBySubjectID":
                        getContentsBySubjectID();
                        break;
                    case "getAutoCalationStudyTimes":
                        getAutoCalationStudyTimes();
                        break;
                    case "getPracticeSettingContentsByCourseID":
                        // Uses the same handler as getUnCheckedContentsByCourseIDs, and the field
                        // is cleared again right after the call.
                        type = "praticeSetting";
                        getUnCheckedContentsByCourseIDs();
                        type = string.Empty;
                        break;
                    default:
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from a handler ends up here. The "Error" header marks the failure, and
            // the message text is written after whatever output the handler had already produced.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "_Content.aspx", ex.Message + "\n" + ex.StackTrace);
            Response.Write("错误信息：" + ex.Message);
            return;
        }
    }

    /// <summary>
    /// 根据课程ID返回章节树
    /// </summary>
    private void LoadContentsTree()
    {
        // mode is only logged and does not change the result.
        string mode = Request.Form["mode"];
        Logger.Log(Logger.LEVEL.INFO, "_Content.aspx->GetContentsByCourseID->mode:", mode);
        string subIDStr = Request.Form["subID"];
        int subID = -1;
        // int.TryParse overwrites the -1 with 0 on failure, so a missing subID gives 0 and the
        // nodes carry no studyTimes.
        int.TryParse(subIDStr, out subID);
        string courseID = Request.Form["courseID"];
        XmlDocument doc = new XmlDocument();
        List<JsonObject> list = new List<JsonObject>();
        // Convert.ToInt32 turns a null string into 0, so a missing courseID looks up course 0.
        COURSE course = COURSEManager.GetCourseById(Convert.ToInt32(courseID));
        int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        if (course != null)
        {
            // The root element's child elements are the top-level chapters, each with an ID
            // attribute, and nested elements are their sub-chapters.
            doc.LoadXml(course.Contenthieyarchy.ToString());

            Dictionary<int, CONTENT> contents = CONTENTManager.GetContentsByCourseID(Convert.ToInt32(courseID), true);
            foreach (XmlNode node in doc.DocumentElement)
            {
                int contentID = Convert.ToInt32(node.Attributes["ID"].Value);
                // Chapters named in the XML but missing from the dictionary are skipped together
                // with their whole subtree.
                if (contents.ContainsKey(contentID))
                {
                    JsonObject json = GetContentJsonNode(contents, node, subID, string.Empty, null);
                    list.Add(json);
                }
            }

            // Wraps the array as {success:true,data:[...]}, which is the only difference from
            // GetContentsByCourseID.
            JsonObject obj = new JsonObject();
            obj.setAttribute("success", true);
            obj.setAttribute("data", list);
            Response.Write(obj);
        }
        else
        {
            // A course that is not found gives this fixed empty result rather than an error.
            Response.Write("{success:true,totalCount:0,data:[]}");
        }
    }

    /// <summary>
    /// 根据课程ID返回章节树
    /// </summary>
    private void GetContentsByCourseID()
    {
        string mode = Request.Form["mode"];
        Logger.Log(Logger.LEVEL.INFO, "_Content.aspx->GetContentsByCourseID->mode:", mode);
        string subIDStr = Request.Form["subID"];
        int subID = -1;
        int.TryParse(subIDStr, out subID);
        string courseID = Request.Form["courseID"];
        XmlDocument doc = new XmlDocument();
        List<JsonObject> list = new List<JsonObject>();
        COURSE course = COURSEManager.GetCourseById(Convert.ToInt32(courseID));
        int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        if (course != null)
        {
            doc.LoadXml(course.Contenthieyarchy.ToString());

            Dictionary<int, CONTENT> contents = CONTENTManager.GetContentsByCourseID(Convert.ToInt32(courseID), true);
            foreach (XmlNode node in doc.DocumentElement)
            {
                int contentID = Convert.ToInt32(node.Attributes["ID"].Value);
                if (contents.ContainsKey(contentID))
                {
                    JsonObject json = GetContentJsonNode(contents, node, subID, string.Empty, null);
                    list.Add(json);
                }
            }

            // Writes a bare JSON array of chapter nodes, unlike the wrapped object that
            // LoadContentsTree writes.
            string jsonStr = JsonUtil.JsonObjectArrayToString(list.ToArray());
            Response.Write(jsonStr);
        }
        else
        {
            Response.Write("{success:true,totalCount:0,data:[]}");
        }
    }
    
    /// <summary>
    /// 根据课程ID返回未被选中章节树，用于试卷课程对应的章节
    /// </summary>
    private void getUnCheckedContentsByCourseIDs()
    {
        string courseIDs = string.Empty;
        courseIDs = Request.Form["courseIDs"];
        // LoadTree may already have written an error object and returned an empty list, in which
        // case "[]" is written after it.
        List<JsonObject> list = LoadTree(courseIDs);

        string jsonStr = JsonUtil.JsonObjectArrayToString(list.ToArray());
        Response.Write(jsonStr);
    }

    /// <summary>
    /// 根据课程ID返回已被选中章节树，用于试卷课程对应的章节
    /// </summary>
    private void getCheckedContentsByCourseIDs()
    {
        // Both values are read from the session rather than the form; if either is absent,
        // ToString on null throws and Page_Load's catch answers.
        string courseIDs = Session["courseIDs"].ToString();

        string motherPaperContentsXML = Session[SessionList.courseXML].ToString();
        XmlDocument doc = new XmlDocument();
        // With no resolver, the parser does not fetch external resources such as DTDs referenced
        // by the session XML.
        doc.XmlResolver = null;
        List<string> ContentIDs = new List<string>();
        List<JsonObject> list = LoadContentTree(courseIDs);

        if (!string.IsNullOrEmpty(motherPaperContentsXML))
        {
            // The XML is stored URL-encoded and must be decoded before parsing.
            string xml = HttpUtility.UrlDecode(motherPaperContentsXML);
            doc.LoadXml(xml);
            // Relative to the root element, this selects the ID attribute of every CONTENT element
            // under each direct COURSE child.
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("COURSE/CONTENT/@ID");
            for (int i = 0; i < nodes.Count; i++)
            {
                string contentID = nodes[i].Value;
                // The "content-" prefix makes the IDs match the node ids built by LoadContentNode,
                // for example ID 15 becomes "content-15".
                ContentIDs.Add("content-" + contentID);
            }
            // Each course node is walked recursively so that matching leaves at any depth get
            // checked=true.
            for (int i = 0; i < list.Count; i++)
            {
                SearchContent(list[i], ContentIDs);
            }
        }
        string jsonStr = JsonUtil.JsonObjectArrayToString(list.ToArray());
        Response.Write(jsonStr);
    }
    /// <summary>
    /// 根据科目ID返回课程树
    /// </summary>
    private void getContentsBySubjectID()
    {
        // branchGroupID selects which practice setting is read for the course in practice mode.
        int branchGroupID = USERManager.GetUserById(Convert.ToInt32(Session[SessionList.LoginUserID])).BranchGroupID;
        string type = Request.Form["type"];
        string courseIDs = "";
        string jsonStr = "";
        string node = Request.Form["node"];
        string subjectIDText = Request.Form["subjectID"];
        int subjectID = 0;
        // An unparsable subjectID stays 0, and GetContentJsonNode then adds no studyTimes.
        int.TryParse(subjectIDText,out subjectID);
        
        string userID = string.Empty;
        if (HttpContext.Current.Session["LoginUserID"] != null)
        {
            userID = HttpContext.Current.Session["LoginUserID"].ToString();
        }

        // Practice requests take the user from a separate session key, and the LoginUserID read
        // above is overwritten in both branches.
        if (Request.Form["type"] == "practice")
        {
            userID = HttpContext.Current.Session[SessionList.Practice_LoginUserID].ToString();
        }else
        {
            userID = HttpContext.Current.Session["LoginUserID"].ToString();

        }
        // "root" returns only the user's course nodes without chapters; a later request with node
        // "course-N" fills in one course.
        if (node == "root")
        {
            
            List<COURSE> courses = COURSEManager.GetCoursesByUserID(Convert.ToInt32(userID),subjectID);
            if (courses.Count > 0)
            {
                foreach (COURSE item in courses)
                {
                    courseIDs = courseIDs + item.CourseID.ToString() + ",";
                }
                // Strips the trailing comma, for example courses 3 and 7 build "3,7," and then
                // "3,7".
                courseIDs = courseIDs.Substring(0, courseIDs.Length - 1);
                List<JsonObject> nodes = LoadCourseTree(courseIDs);
                jsonStr = JsonUtil.JsonObjectArrayToString(nodes.ToArray());
            }else
            {
                jsonStr = "[]";
            }
        }
        else
        {
            // node has the form "course-12", so the part after the dash is a single course ID, not
            // a list.
            courseIDs = node.Split('-')[1];
            List<int> contentIDsUsed = null;
            string nodeType = string.Empty;
            if (type == "practice")
            {
                XmlDocument doc = new XmlDocument();
                string arrangeXML = string.Empty;
                XmlNode setNode = null;
                CoursePracticeSetting models = PracticeManager.GetCoursePracticeSetting(Convert.ToInt32(courseIDs), branchGroupID);
                // A stored PracticeArrange of the literal "NULL" counts as no setting, and
                // contentIDsUsed then stays null.
                if (models != null && models.PracticeArrange != "NULL")
                {
                    arrangeXML = models.PracticeArrange;
                    doc.LoadXml(arrangeXML);
                    // Takes the first COURSE element anywhere in the setting XML; its child
                    // elements carry the chapter IDs used for practice.
                    setNode = doc.DocumentElement.SelectSingleNode("//COURSE");
                }
                if (setNode != null)
                {
                    contentIDsUsed = new List<int>();
                    foreach (XmlNode contentNode in setNode.ChildNodes)
                    {
                        XmlElement r = (XmlElement)contentNode;
                        int contentID = Convert.ToInt32(r.GetAttribute("ID"));
                        contentIDsUsed.Add(contentID);
                    }
                }
                // With contentIDsUsed null no leaf is marked, even though the mode is "disabled".
                nodeType = "disabled";
            }
            XmlDocument doc2 = new XmlDocument();
            List<JsonObject> nodes = new List<JsonObject>();
            COURSE course = COURSEManager.GetCourseById(Convert.ToInt32(courseIDs));

            // Unlike the other handlers, this path does not check course for null before using it.
            doc2.LoadXml(course.Contenthieyarchy.ToString());

            Dictionary<int, CONTENT> contents = CONTENTManager.GetContentsByCourseID(course.CourseID);
            foreach (XmlNode ctnode in doc2.DocumentElement)
            {
                int contentID = Convert.ToInt32(ctnode.Attributes["ID"].Value);
                if (contents.ContainsKey(contentID))
                {
                    // Passes the real subjectID, so each node gets studyTimes from the syllabus
                    // entry for that subject and chapter, or "0" if none exists.
                    JsonObject nodeJson = GetContentJsonNode(contents, ctnode, subjectID, nodeType, contentIDsUsed);
                    nodes.Add(nodeJson);
                }
            }

            jsonStr = JsonUtil.JsonObjectArrayToString(nodes.ToArray());

        }
        Response.Write(jsonStr);
    }

    /// <summary>
    /// 随机考试,获取动态知识点树
    /// </summary>
    private void GetContentsTreeByCourseID()
    {
        // Accepts a tree node id, either "course-N" or "content-N"; a chapter id is resolved to
        // its course first.
        if (!string.IsNullOrEmpty(Request.Form["courseID"]))
        {
            string[] courseNode = Request.Form["courseID"].Split('-');
            int courseID = 0;
            if (courseNode[0] == "course")
            {
                courseID = Convert.ToInt32(courseNode[1]);
            }
            else if (courseNode[0] == "content")
            {
                courseID = CONTENTManager.GetCourseID(Convert.ToInt32(courseNode[1]));
            }
            // A prefix other than these two leaves courseID at 0, and LoadTree then looks up
            // course 0.
            List<JsonObject> list = LoadTree(courseID.ToString());

            string jsonStr = JsonUtil.JsonObjectArrayToString(list.ToArray());

            Response.Write(jsonStr);
        }
    }
    /// <summary>
    /// 自动组卷第二页-----重新计算学习次数
    /// </summary>
    private void getAutoCalationStudyTimes()
    {
        // Each entry in contentIDs must be an integer; a non-numeric entry throws and Page_Load
        // reports it.
        string contentIDs = Request.Form["contentIDs"];
        ArrayList doubleArray = new ArrayList();
        double scores = 0;double totalValue = 0;double vaule = 0;
        int i = 0;
        JsonObject json = new JsonObject();
        List<JsonObject> c_contenList = new List<JsonObject>();
        string[] cArr = contentIDs.Split(',');
        for (int j = 0; j < cArr.Length; j++)
        {
            JsonObject c_content = new JsonObject();
            vaule = Pro_FeaManager.GetTotalValues(Convert.ToInt32(cArr[j]));
            c_content.setAttribute("contentID", Convert.ToInt32(cArr[j]));
            c_content.setAttribute("totalScore", vaule);
            // totalValue sums every chapter's value so that each chapter's share can be computed
            // in the next loop.
            totalValue = totalValue + vaule;
            c_contenList.Add(c_content);
        }
        foreach (JsonObject ct in c_contenList)
        {
            JsonObject c_content = ct;
            double tp = 0;
            // A chapter whose value prints as "0" gets 0 directly; if all values are 0, this also
            // avoids dividing by a zero total.
            if (c_content.getAttribute("totalScore").ToString() == "0")
            {
                tp = 0;
            }
            else
            {
                // Share of the total, scaled to a percentage. For example, values 1 and 2 give
                // ratios of about 0.333 and 0.667 before ChinaRound(…,2) and the ×100.
                tp = Convert.ToDouble(c_content.getAttribute("totalScore")) / (double)totalValue;
                tp = PaperAdjustContentList.ChinaRound(tp, 2) * 100;
            }
            doubleArray.Add(tp);
        }
        // BalanceArray receives the whole percentage list, and its entries are read back by
        // position in the next loop.
        PaperAdjustContentList.BalanceArray(doubleArray);
        foreach (JsonObject ct in c_contenList)
        {
            JsonObject c_content = ct;
            // i keeps doubleArray aligned with c_contenList, which works because both lists were
            // filled in the same order.
            scores = Convert.ToDouble(doubleArray[i]);
            // A NaN left in the array is sent as 0.
            if (double.IsNaN(scores))
            {
                scores = 0;
            }
            c_content.setAttribute("studyTimes", scores);
            i++;
        }
        json.setAttribute("success", true);
        json.setAttribute("data", c_contenList.ToArray());
        Response.Write(json.ToString());
    }

    /// <summary>
    /// Builds one expanded course node per ID in the comma list, with chapters linked through
    /// ParentContentId rather than through the hierarchy XML.
    /// </summary>
    private List<JsonObject> LoadContentTree(string courseIDs)
    {
        string type = Request.Form["type"];
        // Despite its name, subjectID holds the branch group ID and is used only to look up the
        // practice setting.
        int subjectID = LoginChecker.GetBranchGroupID();

        List<JsonObject> list = new List<JsonObject>();

        if (!string.IsNullOrEmpty(courseIDs))
        {
            string[] ids = courseIDs.Split(',');
            List<COURSE> allCourses = COURSEManager.GetAllCourses();
            for (int i = 0; i < ids.Length; i++)
            {
                int courseID = Convert.ToInt32(ids[i]);
                // The full course list is fetched once and searched first; GetCourseById is the
                // fallback, and IDs found by neither are skipped.
                COURSE course = allCourses.Find(c => c.CourseID == courseID);
                if (course == null)
                {
                    course = COURSEManager.GetCourseById(courseID);
                    if (course == null)
                    {
                        continue;
                    }
                }
                
                List<JsonObject> children = new List<JsonObject>();
                JsonObject nodeJson = new JsonObject();
                nodeJson.setAttribute("id", "course-" + course.CourseID);
                nodeJson.setAttribute("text", course.Name);
                nodeJson.setAttribute("leaf", false);
                nodeJson.setAttribute("expanded", true);

                List<CONTENT> contents = COURSEManager.LoadContents(courseID);
                List<int> contentIDsUsed = null;
                // The used-chapter list is read only for practice and practiceSetting; in any
                // other mode leaves are never marked.
                if (type == "practice" || type == "practiceSetting")
                {
                    XmlDocument doc = new XmlDocument();
                    string arrangeXML = string.Empty;
                    XmlNode setNode = null;
                    CoursePracticeSetting models = PracticeManager.GetCoursePracticeSetting(course.CourseID, subjectID);
                    // The literal "NULL" stands for no stored arrangement.
                    if (models != null && models.PracticeArrange != "NULL")
                    {
                        arrangeXML = models.PracticeArrange;
                        doc.LoadXml(arrangeXML);
                        setNode = doc.DocumentElement.SelectSingleNode("//COURSE");
                    }
                    if (setNode != null)
                    {
                        contentIDsUsed = new List<int>();
                        foreach (XmlNode contentNode in setNode.ChildNodes)
                        {
                            XmlElement r = (XmlElement)contentNode;
                            int contentID = Convert.ToInt32(r.GetAttribute("ID"));

                            contentIDsUsed.Add(contentID);
                        }
                    }
                }

                // The mode sets the leaf treatment: "practice" disables leaves that are not in the
                // setting, and "practiceSetting" checks leaves that are.
                string disabled = string.Empty;
                if ("practice".Equals(type)) {
                    disabled = "disabled";
                }else if ("practiceSetting".Equals(type))
                {
                    disabled = "checked";
                }
                // Only top-level chapters are sorted, with CONTENTComparer; deeper children keep
                // their order in contents.
                List<CONTENT> topContent = contents.FindAll(ct =>  ct.ParentContentId == 0);
                topContent.Sort(new CONTENTComparer());
                foreach (CONTENT ct in topContent)
                {
                    // subjectID 0 is passed, so these nodes carry no studyTimes.
                    JsonObject node = LoadContentNode(contents, ct, 0,disabled,contentIDsUsed);
                    if(node!=null)
                        children.Add(node);
                }
                nodeJson.setAttribute("children", children.ToArray());

                list.Add(nodeJson);
            }
        }

        return list;
    }

    /// <summary>
    /// Builds the JSON node for one chapter and recurses into every chapter whose ParentContentId
    /// equals its ContentID. It returns null only for a "hidden" leaf that is not in
    /// contentIDsUsed.
    /// </summary>
    private JsonObject LoadContentNode(List<CONTENT> contents,CONTENT content,int subjectID,string type,List<int> contentIDsUsed)
    {
        JsonObject nodeJson = new JsonObject();
        nodeJson.setAttribute("text", content.Name);
        nodeJson.setAttribute("problemCount", content.ProblemCount);
        nodeJson.setAttribute("id", "content-" + content.ContentID);
        nodeJson.setAttribute("level", content.Level);
        
        // studyTimes comes from the syllabus entry's Defaultweight, or "0" when no entry exists.
        if (subjectID != 0)
        {
            Nature.Model.SYSLLABUS syllabus = SYSLLABUSManager.GetSyllabus(Convert.ToInt32(subjectID), content.ContentID);
            if (syllabus != null)
            {
                nodeJson.setAttribute("studyTimes", syllabus.Defaultweight.ToString());
            }
            else
            {
                nodeJson.setAttribute("studyTimes", "0");
            }
        }

        // Each level scans the whole contents list to find its children.
        List<CONTENT> children = contents.FindAll(ct => ct.ParentContentId == content.ContentID);
        if (children != null && children.Count > 0)
        {
            nodeJson.setAttribute("leaf", false);
            nodeJson.setAttribute("expanded", true);

            List<JsonObject> childrenJson = new List<JsonObject>();
            foreach (CONTENT ct in children)
            {
                JsonObject child = LoadContentNode(contents, ct, subjectID, type, contentIDsUsed);
                if(child!=null)
                    childrenJson.Add(child);
            }

            nodeJson.setAttribute("children", childrenJson.ToArray());
        }
        else
        {
            // Only leaves are marked; a branch whose children were all dropped is still returned,
            // with an empty children array.
            if (contentIDsUsed != null)
            {
                if (contentIDsUsed.Contains(content.ContentID))
                {
                    if ("checked".Equals(type))
                    {
                        nodeJson.setAttribute("checked", true);
                    }
                } else
                {
                    if ("disabled".Equals(type))
                    {
                        nodeJson.setAttribute("disabled", true);
                    }
                    if ("hidden".Equals(type))
                    {
                        // Returning null tells the caller to drop this leaf.
                        return null;
                    }
                }
            }

            nodeJson.setAttribute("leaf", true);
            nodeJson.setAttribute("expanded", false);
        }
        return nodeJson;
    }

    /// <summary>
    /// Builds the JSON node for one XML hierarchy element, recursing through child elements. The
    /// same leaf rules apply as in LoadContentNode.
    /// </summary>
    [Obsolete]
    private JsonObject GetContentJsonNode(Dictionary<int, CONTENT> contents,XmlNode node, int subjectID,string type,List<int> contentIDsUsed)
    {
        JsonObject nodeJson = new JsonObject();

        int sID = Convert.ToInt32(node.Attributes["ID"].Value);
        // The indexer throws for an unknown ID; every caller checks ContainsKey before calling.
        CONTENT content = contents[sID];
        nodeJson.setAttribute("text", content.Name);
        nodeJson.setAttribute("title", content.Name);
        nodeJson.setAttribute("problemCount", content.ProblemCount);
        nodeJson.setAttribute("id", "content-" + node.Attributes["ID"].Value.ToString());
        nodeJson.setAttribute("level", content.Level);
        nodeJson.setAttribute("iconCls", "contentsIcon");

        if (subjectID != 0)
        {
            // Reads the same ID attribute as sID, so the syllabus lookup is for this chapter.
            Nature.Model.SYSLLABUS syllabus = SYSLLABUSManager.GetSyllabus(Convert.ToInt32(subjectID), Convert.ToInt32(node.Attributes.GetNamedItem("ID").Value));
            if (syllabus != null)
            {
                nodeJson.setAttribute("studyTimes", syllabus.Defaultweight.ToString());
            }
            else
            {
                nodeJson.setAttribute("studyTimes", "0");
            }
        }

        // Branch versus leaf is decided by the XML, not by the CONTENT row, so a node whose
        // children are all missing from contents is still a branch.
        if (node.HasChildNodes)
        {
            nodeJson.setAttribute("leaf", false);
            nodeJson.setAttribute("expanded", true);

            List<JsonObject> childrenJson = new List<JsonObject>();
            foreach (XmlNode ctnode in node.ChildNodes)
            {
                int contentID = Convert.ToInt32(ctnode.Attributes["ID"].Value);
                // A child element without a matching dictionary entry is skipped together with its
                // subtree.
                if (contents.ContainsKey(contentID))
                {
                    JsonObject child = GetContentJsonNode(contents, ctnode, subjectID, type, contentIDsUsed);
                    if(child!=null)
                        childrenJson.Add(child);
                }
            }

            nodeJson.setAttribute("children", childrenJson.ToArray());
        }
        else
        {
            // The leaf marking uses sID, the chapter's own ID, against the setting's ID list.
            if (contentIDsUsed != null)
            {
                if (contentIDsUsed.Contains(sID))
                {
                    if ("checked".Equals(type))
                    {
                        nodeJson.setAttribute("checked", true);
                    }
                }else
                {
                    if ("disabled".Equals(type))
                    {
                        nodeJson.setAttribute("disabled", true);
                    }
                    if ("hidden".Equals(type))
                    {
                        return null;
                    }
                }
            }

            nodeJson.setAttribute("leaf", true);
            nodeJson.setAttribute("expanded", false);
        }
        return nodeJson;
    }

    /// <summary>
    /// Builds the course-to-chapter tree from each course's hierarchy XML for a comma list of
    /// course IDs. In practice mode it first requires access to every listed course.
    /// </summary>
    private List<JsonObject> LoadTree(string courseIDs)
    {
        int userID = LoginChecker.GetUserID();
        string type = Request.Form["type"];
        if ("practice".Equals(type))
        {
            string[] ids = courseIDs.Split(',');
            bool hasAccess = true;
            // The check stops at the first course the user cannot access.
            foreach (string id in ids) {
                hasAccess = AccessController.CheckAccess(userID, "course", Convert.ToInt32(id));
               
                if (!hasAccess)
                {
                    break;
                }
            }
            // On a denied request, an error object is written and an empty list is returned, so
            // the caller adds nothing more to the tree.
            if (!hasAccess)
            {
                Logger.Log(Logger.LEVEL.ERROR, "_Content.aspx", "练习时请求章节列表，非法请求，FORM:" + Request.Form.ToString());
                JsonObject res = new JsonObject();
                res.setAttribute("success", false);
                res.setAttribute("msg", "非法请求，没有访问权限！");
                Response.Write(res.ToString());
                return new List<JsonObject>();
            }
        }
        else if ("".Equals(type))
        {

        }

        // The branch group ID selects the practice setting, as in LoadContentTree.
        int subjectID = LoginChecker.GetBranchGroupID();

        List<JsonObject> list = new List<JsonObject>();

        if (!string.IsNullOrEmpty(courseIDs))
        {
            foreach (string sCourseID in courseIDs.Split(','))
            {
                // Course IDs that are not found are skipped; a non-numeric entry throws.
                COURSE course = COURSEManager.GetCourseById(Convert.ToInt32(sCourseID));
                if (course == null)
                {
                    continue;
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(course.Contenthieyarchy.ToString());

                List<JsonObject> children = new List<JsonObject>();
                JsonObject nodeJson = new JsonObject();
                nodeJson.setAttribute("id", "course-" + course.CourseID);
                nodeJson.setAttribute("text", course.Name);
                nodeJson.setAttribute("leaf", false);
                nodeJson.setAttribute("expanded", true);

                Dictionary<int, CONTENT> contents = CONTENTManager.GetContentsByCourseID(course.CourseID);
                List<int> contentIDsUsed = null;

                if (type == "practice" || type == "practiceSetting")
                {
                    XmlDocument doc1 = new XmlDocument();
                    string arrangeXML = string.Empty;

                    XmlNode setNode = null;
                    CoursePracticeSetting models = PracticeManager.GetCoursePracticeSetting(course.CourseID, subjectID);
                    if (models != null && models.PracticeArrange != "NULL")
                    {
                        arrangeXML = models.PracticeArrange;
                        doc1.LoadXml(arrangeXML);
                        setNode = doc1.DocumentElement.SelectSingleNode("//COURSE");
                    }
                    if (setNode != null)
                    {
                        contentIDsUsed = new List<int>();
                        foreach (XmlNode contentNode in setNode.ChildNodes)
                        {
                            XmlElement r = (XmlElement)contentNode;
                            int contentID = Convert.ToInt32(r.GetAttribute("ID"));

                            contentIDsUsed.Add(contentID);
                        }
                    }
                }
                // The mode sets the leaf treatment: "practice" disables leaves missing from the
                // setting, and "practiceSetting" checks leaves present in it.
                string disabled = string.Empty;
                if ("practice".Equals(type))
                {
                    disabled = "disabled";
                }
                else if ("practiceSetting".Equals(type))
                {
                    disabled = "checked";
                }
                // Only chapters present in the course's chapter dictionary are added.
                foreach (XmlNode ctnode in doc.DocumentElement)
                {
                    int contentID = Convert.ToInt32(ctnode.Attributes["ID"].Value);
                    if (contents.ContainsKey(contentID)) {
                        // subjectID 0 means no studyTimes are attached here.
                        JsonObject childJson = GetContentJsonNode(contents, ctnode, 0, disabled, contentIDsUsed);
                        if (childJson != null)
                        {
                            children.Add(childJson);
                        }
                    }
                }

                nodeJson.setAttribute("children", children.ToArray());

                list.Add(nodeJson);
            }
        }
        return list;
    }

    /// <summary>
    /// Returns one flat node per course ID, with no chapters.
    /// </summary>
    private List<JsonObject> LoadCourseTree(string courseIDs)
    {
        List<JsonObject> list = new List<JsonObject>();

        if (!string.IsNullOrEmpty(courseIDs))
        {
            string[] cArr = courseIDs.Split(',');

            XmlDocument doc = new XmlDocument();
            for (int i = 0; i < cArr.Length; i++)
            {
                JsonObject nodeJson = new JsonObject();
                COURSE course = COURSEManager.GetCourseById(Convert.ToInt32(cArr[i]));
                nodeJson.setAttribute("id", "course-" + course.CourseID);
                nodeJson.setAttribute("text", course.Name);
                // Marked as non-leaf but with no children, so nothing appears below it until a
                // request whose node is this id is answered by getContentsBySubjectID.
                nodeJson.setAttribute("leaf", false);

                list.Add(nodeJson);
            }
        }
        return list;
    }

    /// <summary>
    /// Walks a tree built by LoadContentTree and sets checked=true on each leaf whose id appears in
    /// ContentIDs.
    /// </summary>
    private void SearchContent(JsonObject obj, List<string> ContentIDs)
    {
        if (Convert.ToBoolean(obj.getAttribute("leaf")))
        {
            if (ContentIDs.Contains(obj.getAttribute("id").ToString()))
            {
                obj.setAttribute("checked", true);
            }
        }else {
            // Course and branch nodes always store children as a JsonObject[] from ToArray, which
            // is why this cast holds.
            JsonObject[] children = (JsonObject[])obj.getAttribute("children");
            for (int i = 0; i < children.Length; i++)
            {
                SearchContent(children[i], ContentIDs);
            }
        }
    }

    #endregion Methods
}
