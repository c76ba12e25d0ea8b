/*
 * Handles posted requests that view and edit the problems of a paper being adjusted, where the
 * problems and problem groups are kept as DataTables in session. Page_Load picks one handler from
 * the posted "action" value, and each handler writes its reply straight to the response. The two
 * save handlers rebuild a problem's XML through PROBLEMBuilder and write it back into the session
 * rows, along with a group's Preamble when a group ID is sent. The read handlers filter copies of
 * the tables and pass the row's XML to PROBLEMLoader or turn its EXT settings into JSON. Across
 * the tables, column 3 holds the problem XML and column 5 the group ID, and group rows keep a
 * name-like value in column 1 and the preamble in column 2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Serialization;
using Nature.BLL;
using Nature.Model;
using Nature.BLL.Paper;
using Nature.Common.Json;
using Nature.Common;

public partial class Paper_PaperAdjust_Data_PaperAdjustProblemUpdate : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // A missing or unknown action matches no branch, so the response body stays empty; the
            // "SaveProblem" comparison is written with the literal first, so it also works when
            // action is null.
            string action = Request.Form["action"];
            if (action == "showProblemDetails")
            {
                showProblemDetails();
            }
            else if ("SaveProblem".Equals(action))
            {
                //保存到试题篮中
                SaveProblemInPaper();
            }
            else if (action == "saveProblemFromPaper")
            {
                /*保存到试卷后，实时修改*/
                saveProblemFromPaper();
            }
            else if (action == "getPartitionFromPaperByProID")
            {
                /*获取题型配置  即题目分块*/
                getPartitionFromPaperByProID();
            }
            else if (action == "getProblemDetailsFromPaperByPID")
            {
                /*根据试卷中的问题ID获取问题详细信息*/
                getProblemDetailsFromPaperByPID();
            }
            else if (action == "getProblemDetailsFromDelByPID")
            {
                /*根据试卷中的问题ID获取问题详细信息--预览缺失试题*/
                getProblemDetailsFromDelByPID();
            }

        }
        catch (Exception ex)
        {
            // Every handler failure ends here, including no matching row, a non-numeric ID, bad
            // XML or a missing session entry; the Error header lets the caller tell this reply
            // apart from a normal JSON result.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "PaperAdjustProblemUpdate.aspx", ex.Message + "\n" + ex.StackTrace);
            Response.Write("错误信息：" + ex.Message);
        }
    }



    /// <summary>
    /// Saves a problem edited in the basket: all fields except subItemsCount come in one
    /// base64-encoded UTF-8 JSON object in "values", and the rebuilt XML replaces column 3 of the
    /// matching session row.
    /// </summary>
    private void SaveProblemInPaper()
    {
        int UserID = LoginChecker.GetUserID();
        string subItemsCount = Request.Form["subItemsCount"];
        string jsonValues = Util.DecodeBase64("utf-8", Request.Form["values"]);

        // The "as" cast yields null when the text is not a JSON object, and the first indexer call
        // below then throws into Page_Load's catch.
        JsonObject valueObj = JsonTextParser.ParseText(jsonValues) as JsonObject;
        //传入新的问题
        string sProblemID = Util.GetString(valueObj["problemID"]);
        string proGroupID = Util.GetString(valueObj["proGroupID"]);
        string resion = Util.GetString(valueObj["resion"]);
        string key = Util.GetString(valueObj["key"]);
        string groupMain = Util.GetString(valueObj["groupMain"]);
        string problemMain = Util.GetString(valueObj["problemMain"]);
        string description = Util.GetString(valueObj["description"]);
        string sKeyWords = Util.GetString(valueObj["KeyWords"]);//关键词输入

        //获取试卷中的问题
        DataTable dt = (DataTable)Session["SelectedProblems"];
        // Converting to int first keeps the filter a plain number; a non-numeric ID throws a
        // FormatException here.
        String filter = "ProblemID =" + System.Convert.ToInt32(sProblemID);
        // rows[0] below assumes at least one row matches; if none does, the index access throws
        // and Page_Load reports the error.
        DataRow[] rows = dt.Select(filter);
        // 获取原有XML
        string oriXml = rows[0][3].ToString();

        PROBLEMBuilder oPb = new PROBLEMBuilder();
        // 获取基础信息
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(oriXml);
        XmlElement knowledgeElement = xmlDoc.DocumentElement;
        // 获取扩展信息

        XmlElement extElement = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("EXT");
        // When the stored XML has no EXT child, the default settings come from the feature
        // partition named in the row's FeaturePartitionID column. From here on, extElement is used
        // both to build Ext and to be copied into the new XML.
        if (extElement == null)
        {
            //从题型读取   此时无后台字段传入
            FEATUREPARTITION Featurepartitions = FEATUREPARTITIONManager.GetFeaturePartitons(Convert.ToInt32(rows[0]["FeaturePartitionID"]));
            XmlDocument ExtDoc = new XmlDocument();
            ExtDoc.LoadXml(Featurepartitions.ExtProperties);
            extElement = ExtDoc.DocumentElement;
        }
        else
        {/** 此时有后台字段传入，若有后台字段输入 则以后台为主 若无则按照之前试卷中的参数*/
        }
        // Ext.BasicType, parsed from these settings, decides below how the posted key is turned
        // into the Keys list.
        oPb.Ext = new ExtObject(extElement.OuterXml);

        // 获取问题本体
        oPb.GroupMain = groupMain;
        oPb.Main = problemMain;

        // 获取小问列表
        List<string> subs = new List<string>();
        if (!string.IsNullOrEmpty(subItemsCount))
        {
            // The count is parsed again on every pass; for example, "3" reads sub_0, sub_1 and
            // sub_2. An empty or missing count leaves Subs empty.
            for (int i = 0; i < Convert.ToInt32(subItemsCount); i++)
            {
                subs.Add(Util.GetString(valueObj["sub_" + i]));
            }
        }
        oPb.Subs = subs;
        // 获取正确答案
        List<string> keys = new List<string>();
        // For T选择, Keys holds two entries: the key first, then resion.
        if (oPb.Ext.BasicType == (int)BasicTypes.T选择)
        {
            keys.Add(key);
            keys.Add(resion);
        }
        else if (oPb.Ext.BasicType == (int)BasicTypes.T填空)
        {
            // For T填空, key must be JSON array text; any other text gives null and the foreach
            // throws. Each item becomes an int, and all of them are joined into one entry, so
            // "[0,2]" yields a single key built from 0 and 2.
            JsonArray keyArray = JsonTextParser.ParseText(key) as JsonArray;
            List<int> intArr = new List<int>();
            foreach (object optionIndex in keyArray.Items)
            {
                intArr.Add(Convert.ToInt32(optionIndex));
            }
            keys.Add(Util.Join(intArr));
        }
        else if (oPb.Ext.BasicType == (int)BasicTypes.T配伍)
        {
            // For T配伍, the key text is split at its line breaks, and each line becomes its own key
            // entry.
            string[] target = PROBLEMBuilder.SplitStringWithBR(key);
            foreach (string keyLine in target)
            {
                keys.Add(keyLine);
            }

        }
        else
        {
            // Every other type keeps the posted key as a single entry.
            keys.Add(key);
        }
        oPb.Keys = keys;

        oPb.Description = description;
        oPb.ScoringPoints = sKeyWords;
        // 处理文字中的Image(不支持图片实时保存，点击实时保存图片按钮请自行将所修改图片的文件保存入文件服务器)
        oPb.ProcessAllImages(null, null);
        // 生成新的问题XML
        string newXml = oPb.BuildProblemXML();
        Logger.Log(Logger.LEVEL.INFO, "PaperAdjustProblemUpdate.aspx", "实时保存试卷中的试题,ProblemID:" + sProblemID +
                                                                   ",Details:" + newXml);
        //将扩展信息  有的修改信息 与XML 修改为新的那个
        XmlDocument xDoc = new XmlDocument();
        // The EXT element belongs to a different XmlDocument, so it must be imported before it can
        // be appended. Appending it keeps the settings in the stored XML, including defaults taken
        // from the feature partition.
        xDoc.LoadXml(newXml);
        xDoc.DocumentElement.AppendChild(xDoc.ImportNode(extElement, true));

        //修改试卷中的试题信息XMl
        rows[0][3] = xDoc.OuterXml;
        //交换Session["SelectedProblems"]中的试题
        Session["SelectedProblems"] = dt;

        // The group Preamble is rebuilt only when a group ID is posted; groupRows[0] again needs a
        // matching group row.
        if (!string.IsNullOrEmpty(proGroupID))
        {
            // 获取试卷中的问题组
            DataTable dtGroup = (DataTable)Session["SelectedProblemGroups"];
            // 生成新的题组XML
            string newGroupXml = oPb.BuildProblemGroupXML();
            // 替换Preamble
            DataRow[] groupRows = dtGroup.Select("ProblemGroupID =" + System.Convert.ToInt32(proGroupID));
            groupRows[0]["Preamble"] = newGroupXml;
            // 交换Session["SelectedProblemGroups"]中的试题组
            Session["SelectedProblemGroups"] = dtGroup;
        }
        // The reply echoes the problem ID so the caller can tell which problem was saved.
        JsonObject jsObj = new JsonObject();
        jsObj.setAttribute("success", true);
        jsObj.setAttribute("problemID", sProblemID);
        Response.Write(jsObj.ToString());
    }


    /// <summary>
    /// 根据问题ID获取问题详细信息-----------所有！！修改等操作都在js方法中操作
    /// </summary>
    private void showProblemDetails()
    {
        String sProblemID = Request.Form["problemID"];

        int intSourcePaperID = -1;

        string oriXML = string.Empty;
        string problemJson = string.Empty;
        string proGroupID = string.Empty;
        //获得临时表中的问题
        DataTable dtPro = (DataTable)Session["SelectedProblems"];
        DataTable dtProGroup = (DataTable)Session["SelectedProblemGroups"];
        // DefaultView.ToTable returns a separate table, so the reads below never touch the session
        // tables.
        DataTable dtProCopy = dtPro.DefaultView.ToTable();
        DataTable dtProGroupCopy = dtProGroup.DefaultView.ToTable();

        string filterCondition = "ProblemID =" + System.Convert.ToInt32(sProblemID);
        DataRow[] selectProblems = dtProCopy.Select(filterCondition);

        //根据问题ID 选择出收藏的XML
        oriXML = selectProblems[0][3].ToString();
        problemJson = selectProblems[0][4].ToString();
        // 题目是否有题组，有题组的情况下，获取Problem Json(Json信息在保存到试卷时创建)
        proGroupID = selectProblems[0][5].ToString();
        int iProGroupID = -1;
        // With a positive group ID, proGroupID is replaced by column 1 of the group row, so the
        // last argument passed below is that value and not the ID. Without a group, iProGroupID
        // stays -1 and proGroupID keeps the raw column text.
        if (!string.IsNullOrEmpty(proGroupID) && System.Convert.ToInt32(proGroupID) > 0)
        {
            iProGroupID = System.Convert.ToInt32(proGroupID);
            String strFilterConditionGroup = "ProblemGroupID =" + proGroupID;
            DataRow[] selectGroup = dtProGroupCopy.Select(strFilterConditionGroup);
            proGroupID = selectGroup[0][1].ToString();
        }

        // -1代表从篮筐中查看(不考虑题目是从哪张试卷保存过去--除了互相保存)
        JsonObject jsObj = PROBLEMLoader.GetProblemEditJsonInPaper(intSourcePaperID, Convert.ToInt32(sProblemID), iProGroupID, oriXML, proGroupID);

        Response.Write(jsObj.ToString());

    }

    /// <summary>
    /// 保存到试卷后，实时修改问题详细信息
    /// </summary>
    private void saveProblemFromPaper()
    {
        // Does the same work as SaveProblemInPaper, but each field is a separate plain form field
        // and not base64 JSON.
        string problemID = Request.Form["problemID"];
        string proGroupID = Request.Form["proGroupID"];
        string resion = Request.Form["resion"];
        // keys为最终需要保存的json信息
        string key = Request.Form["key"];
        // 问题组本体
        string groupMain = Request.Form["groupMain"];
        //问题本体
        string problemMain = Request.Form["problemMain"];
        string description = Request.Form["description"];
        //小问个数
        string subItemsCount = Request.Form["subItemsCount"];
        string sKeyWords = Request.Form["KeyWords"];//关键词或者简答价值点

        //获取试卷中的问题
        DataTable dt = (DataTable)Session["SelectedProblems"];
        String filter = "ProblemID =" + System.Convert.ToInt32(problemID);
        DataRow[] rows = dt.Select(filter);
        // 获取原有XML
        string oriXml = rows[0][3].ToString();

        PROBLEMBuilder oPb = new PROBLEMBuilder();
        // 获取基础信息
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(oriXml);
        XmlElement knowledgeElement = xmlDoc.DocumentElement;
        // 获取扩展信息

        XmlElement extElement = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("EXT");
        if (extElement == null)
        {
            //从题型读取   此时无后台字段传入
            FEATUREPARTITION Featurepartitions = FEATUREPARTITIONManager.GetFeaturePartitons(Convert.ToInt32(rows[0]["FeaturePartitionID"]));
            XmlDocument ExtDoc = new XmlDocument();
            ExtDoc.LoadXml(Featurepartitions.ExtProperties);
            extElement = ExtDoc.DocumentElement;
        }
        else
        {/** 此时有后台字段传入，若有后台字段输入 则以后台为主 若无则按照之前试卷中的参数*/
        }
        oPb.Ext = new ExtObject(extElement.OuterXml);

        // 获取问题本体
        oPb.GroupMain = groupMain;
        oPb.Main = problemMain;

        // 获取小问列表
        List<string> subs = new List<string>();
        if (!string.IsNullOrEmpty(subItemsCount))
        {
            for (int i = 0; i < Convert.ToInt32(subItemsCount); i++)
            {
                subs.Add(Request.Form["sub_" + i]);
            }
        }
        oPb.Subs = subs;
        // 获取正确答案
        List<string> keys = new List<string>();
        // Unlike the basket save, only T选择 gets special handling here; every other type, T填空 and
        // T配伍 included, stores the posted key as one entry without parsing.
        if (oPb.Ext.BasicType == (int)BasicTypes.T选择)
        {
            keys.Add(key);
            keys.Add(resion);
        }
        else
        {
            keys.Add(key);
        }
        oPb.Keys = keys;

        oPb.Description = description;
        oPb.ScoringPoints = sKeyWords;
        // 处理文字中的Image(不支持图片实时保存，点击实时保存图片按钮请自行将所修改图片的文件保存入文件服务器)
        oPb.ProcessAllImages(null, null);
        // 生成新的问题XML
        string newXml = oPb.BuildProblemXML();
        Logger.Log(Logger.LEVEL.INFO, "PaperAdjustProblemUpdate.aspx", "实时保存试卷中的试题,ProblemID:" + problemID +
                                                                   ",Details:" + newXml);
        //将扩展信息  有的修改信息 与XML 修改为新的那个
        XmlDocument xDoc = new XmlDocument();
        xDoc.LoadXml(newXml);
        xDoc.DocumentElement.AppendChild(xDoc.ImportNode(extElement, true));

        //修改试卷中的试题信息XMl
        rows[0][3] = xDoc.OuterXml;
        //交换Session["SelectedProblems"]中的试题
        Session["SelectedProblems"] = dt;

        if (!string.IsNullOrEmpty(proGroupID))
        {
            // 获取试卷中的问题组
            DataTable dtGroup = (DataTable)Session["SelectedProblemGroups"];
            // 生成新的题组XML
            string newGroupXml = oPb.BuildProblemGroupXML();
            // 替换Preamble
            DataRow[] groupRows = dtGroup.Select("ProblemGroupID =" + System.Convert.ToInt32(proGroupID));
            groupRows[0]["Preamble"] = newGroupXml;
            // 交换Session["SelectedProblemGroups"]中的试题组
            Session["SelectedProblemGroups"] = dtGroup;
        }
        // The reply is written as a literal string, not through JsonObject, and carries the same
        // success and problemID fields as the other save.
        Response.Write("{success:true,problemID:\"" + problemID + "\"}");
    }

    /// <summary>
    /// 获取问题的题型配置选项---------------------
    /// </summary>
    private void getPartitionFromPaperByProID()
    {
        JsonObject jsObj = new JsonObject();
        String sProblemID = Request.Form["problemID"];
        //获得临时表中的问题
        DataTable dtPro = (DataTable)Session["SelectedProblems"];
        DataTable dtProCopy = dtPro.DefaultView.ToTable();

        string filterCondition = "ProblemID =" + System.Convert.ToInt32(sProblemID);
        DataRow[] selectProblems = dtProCopy.Select(filterCondition);

        string oriXML = selectProblems[0][3].ToString();
        //根据问题ID 选择出收藏的XML

        string problemJson = selectProblems[0][4].ToString();
        // 题目是否有题组，有题组的情况下，获取Problem Json(Json信息在保存到试卷时创建)
        string proGroupID = selectProblems[0][5].ToString();

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(oriXML);
        XmlElement extElement = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("EXT");
        //为空 则读取题型  不为空则读取题目XML为准
        if (extElement == null)
        {
            // This fallback looks up the feature partition by problem ID, whereas the save
            // handlers use the row's FeaturePartitionID column.
            FEATUREPARTITION Featurepartitions = FEATUREPARTITIONManager.GetFeaturepartitionByProID(Convert.ToInt32(sProblemID), true);
            XmlDocument ExtDoc = new XmlDocument();
            ExtDoc.LoadXml(Featurepartitions.ExtProperties);
            extElement = ExtDoc.DocumentElement;
        }

        // Each EXT child becomes one JSON attribute, with its name and its text both lower-cased.
        for (int j = 0; j < extElement.ChildNodes.Count; j++)//从数据库和读出的公共参数 进行比较，并显示。
        {
            string node = extElement.ChildNodes[j].Name.ToLower();
            string sValue = extElement.ChildNodes[j].InnerText.ToLower();
            if (node != "RANDOM" && node != "SERIAL")
            {
                // The value is already lower-case, so only "true" and "false" become booleans; for
                // example, <ShowKey>True</ShowKey> gives showkey: true, and any other text is kept
                // as a lower-case string.
                if (sValue.Equals("true", StringComparison.CurrentCultureIgnoreCase) || sValue.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                {
                    jsObj.setAttribute(node, Convert.ToBoolean(sValue));
                }
                else
                {
                    jsObj.setAttribute(node, sValue);
                }
            }
        }

        Response.Write(jsObj.ToString());
    }

    /// <summary>
    /// 根据问题ID获取问题详细信息
    /// </summary>
    private void getProblemDetailsFromPaperByPID()
    {
        String sproblemID = Request.Form["problemID"];
        //获得临时表中的问题
        DataTable dtPro = (DataTable)Session["SelectedProblems"];
        DataTable dtProGroup = (DataTable)Session["SelectedProblemGroups"];
        DataTable dtProCopy = dtPro.DefaultView.ToTable();
        DataTable dtProGroupCopy = dtProGroup.DefaultView.ToTable();
        string filterCondition = "ProblemID =" + System.Convert.ToInt32(sproblemID);
        string oriXML = string.Empty;
        string proGroupID = string.Empty;
        string groupName = string.Empty;
        string preamble = string.Empty;
        DataRow[] selectProblems = dtProCopy.Select(filterCondition);
        // Unlike showProblemDetails, a missing row is tolerated: oriXML and proGroupID stay empty,
        // the group lookup is skipped and the preview is still requested.
        if (selectProblems.Length > 0)
        {
            oriXML = selectProblems[0][3].ToString();
            proGroupID = selectProblems[0][5].ToString();
        }
        int iProGroupID = -1;

        // For a positive group ID, the group's name and preamble are read from columns 1 and 2; if
        // no group row matches, both stay empty while iProGroupID still carries the ID.
        if (!string.IsNullOrEmpty(proGroupID) && System.Convert.ToInt32(proGroupID) > 0)
        {
            iProGroupID = System.Convert.ToInt32(proGroupID);
            string strFilterConditionGroup = "ProblemGroupID =" + proGroupID;
            DataRow[] selectGroup = dtProGroupCopy.Select(strFilterConditionGroup);
            if (selectGroup.Length > 0)
            {
                groupName = selectGroup[0][1].ToString();
                preamble = selectGroup[0][2].ToString();
            }
        }
        int intSourcePaperID = -1;
        // -1 is passed as the source paper ID, and an empty string is passed as the last argument.
        JsonObject jsonPro = PROBLEMLoader.GetProblemPreview(Convert.ToInt32(sproblemID), intSourcePaperID, iProGroupID, oriXML, groupName, preamble, string.Empty);
        Response.Write(jsonPro.ToString());
    }

    /// <summary>
    /// 根据缺失试题ID获取试题详细信息--从数据库获取
    /// </summary>
    private void getProblemDetailsFromDelByPID()
    {
        String sproblemID = Request.Form["problemID"];
        // The subject ID must already be in session; if "subID" is missing, ToString throws and
        // Page_Load reports the error.
        String sSubjectID = Session["subID"].ToString();//科目id
        //获得临时表中的问题
        DataTable dtPro = (DataTable)Session["DelProblems"];
        DataTable dtProGroup = (DataTable)Session["DelProblemGroups"];
        DataTable dtProCopy = dtPro.DefaultView.ToTable();
        DataTable dtProGroupCopy = dtProGroup.DefaultView.ToTable();
        string filterCondition = "ProblemID =" + System.Convert.ToInt32(sproblemID);
        string oriXML = string.Empty;
        string proGroupID = string.Empty;
        string groupName = string.Empty;
        string preamble = string.Empty;
        DataRow[] selectProblems = dtProCopy.Select(filterCondition);
        if (selectProblems.Length > 0)
        {
            oriXML = selectProblems[0][3].ToString();
            proGroupID = selectProblems[0][5].ToString();
        }
        int iProGroupID = -1;

        if (!string.IsNullOrEmpty(proGroupID) && System.Convert.ToInt32(proGroupID) > 0)
        {
            iProGroupID = System.Convert.ToInt32(proGroupID);
            string strFilterConditionGroup = "ProblemGroupID =" + proGroupID;
            DataRow[] selectGroup = dtProGroupCopy.Select(strFilterConditionGroup);
            if (selectGroup.Length > 0)
            {
                groupName = selectGroup[0][1].ToString();
                preamble = selectGroup[0][2].ToString();
            }
        }

        // Here the subject ID fills the second argument, where the other preview handler passes
        // -1.
        JsonObject jsonPro = PROBLEMLoader.GetProblemPreview(Convert.ToInt32(sproblemID), Convert.ToInt32(sSubjectID), iProGroupID, oriXML, groupName, preamble, string.Empty);
        Response.Write(jsonPro.ToString());
    }

}
