/*
 * Answers the paper-analysis grid's form posts: Page_Load checks the login timeout, dispatches on
 * the posted action, and each handler writes JSON or plain text to the response. Answer grids are
 * DataTables whose leading rows are header rows recognised by their 小题号 text (库中题号, 所属章节, 题型,
 * 正确答案, 满分), followed by one row per student. Each row goes out as a JSON object with problemNum_
 * cells and isLeaf flags. Handlers share Session state: getHandWritingList sets totaNum, which
 * saveHandWrtingStore needs, and OptionCount must be set before StatProblemsData runs. The latest
 * grid and its statistics stay in Session under AnswerList, StatProblemsData and ProblemTableDic.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Xml;
using Nature.Model;

using Nature.Common;
using Nature.Common.Json;
using Nature.BLL;
using Nature.DAL.Util;


public partial class PaperAnalyse_Data_AnswerSheet : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        // Only a request that is not a postback reaches the action dispatch. A postback of this
        // page writes nothing at all, not even an error.
        if (!Page.IsPostBack)
        {
            #region Json数据

            // Every handler runs inside this try. An exception a handler does not catch itself,
            // such as a malformed number, a missing Session entry or a null cache entry, is logged
            // and turned into the plain-text error reply in the catch at the end.
            try
            {
                // When the timeout check returns false, no handler runs and the response body is
                // left empty. The client then receives neither JSON nor the error header.
                if (CheckUser.checkUserTimeOut())
                {
                    // The action field selects exactly one branch. An unknown or missing action
                    // falls through every comparison and writes nothing.
                    string action = Request.Form["action"];
                    if (action == "getAnswerCountByPaperID")
                    {
                        string paperid = Request.Form["paperID"];
                        // Convert.ToInt32 turns a missing paperID into 0 and throws on non-numeric
                        // text, which ends in the catch. The reply's answerCount is the number of
                        // answer sheets stored for the paper, whatever their content.
                        List<Answersheet> answerSheets = PaperAnalyseManager.GetAnswerSheets(Convert.ToInt32(paperid));
                        JsonObject joresult = new JsonObject();
                        joresult.setAttribute("success", true);
                        if (paperid == "1")
                        {
                            joresult.setAttribute("answerCount", answerSheets.Count);
                        }
                        else if (paperid == "2")
                        {
                            joresult.setAttribute("answerCount", answerSheets.Count);
                        }
                        else
                        {
                            joresult.setAttribute("answerCount", answerSheets.Count);
                        }
                        Response.Write(joresult.ToString());
                    }
                    else if (action == "getAnswerCountByTestArrangeIDs")
                    {
                        // Sums the valid answerers over the selected arrangements. It also resets
                        // the saved userID filter and stores the arrangement filter in Session,
                        // and getAnswerListFromPaper reads both of these later.
                        GetAnswerCountByTestArrangeIDs();

                    }
                    else if (action == "getPaperInfoByPaperID")
                    {
                        // The paper ID is put in Session before the reply is built, so it is
                        // stored even when building the reply throws.
                        Session["AnalysisReport_paperID"]= Request.Form["paperID"];

                        GetPaperInfoByPaperID();


                    }
                    else if (action == "getHandWritingList")
                    {

                        // fromPaperDic defaults to false when the field is absent or empty.
                        // Convert.ToBoolean accepts only true or false text, in any letter case,
                        // and throws on anything else.
                        string del = Request.Form["fromPaperDic"] ;
                        bool fromPaperDic = false;
                        Session["AnalysisReport_paperID"] = Request.Form["paperID"];
                        if (!string.IsNullOrEmpty(del))
                        {
                            fromPaperDic = Convert.ToBoolean(del);
                        }
                        if(fromPaperDic)
                        {
                            // With fromPaperDic set, the whole request object is handed to the
                            // plugin's GetHandWritingList instead of the local getHandWritingList.
                            // Session still receives the paper ID first.
                            Nature.Plugin.NJPlugin np=new Nature.Plugin.NJPlugin();
                            np.GetHandWritingList(Request);
                        }
                        else
                        {
                            getHandWritingList();
                        }
                        
                    }
                    else if (action == "saveHandWrtingStore")
                    {
                        saveHandWrtingStore();
                    }
                    else if (action == "getAnswerListFromPaper")
                    {
                        // Builds the full analysis grid for one paper. As a side effect, it
                        // recomputes the per-problem statistics and stores them in Session.
                        string Arrangeids = Request.Form["testArrangeIDs"];
                        int paperid = Convert.ToInt32(Request.Form["paperID"]);

                        string groupids= Request.Form["groupIDs"];

                        if (!string.IsNullOrEmpty(groupids))
                        {
                            // A trailing comma from the client is trimmed so the group list can be
                            // passed on as plain comma-separated IDs. For example, '3,4,' becomes
                            // '3,4'.
                            groupids = groupids.TrimEnd(',');
                        }

                        #region cache保存
                        // Filters posted now are saved in Session, and then the Session values are
                        // read back unconditionally. A request that omits a filter therefore
                        // reuses the one from an earlier request: posting groupIDs '3,4' once and
                        // later posting none still filters on '3,4'. In this page,
                        // GetAnswerCountByTestArrangeIDs is the other writer of the arrangement
                        // filter.
                        if (!string.IsNullOrEmpty(groupids))
                        {
                            Session["PaperAnalyze_FilterGroupIDs"] = groupids;
                        }
                        if (!string.IsNullOrEmpty(Arrangeids))
                        {
                            Session["PaperAnalyze_FilterArrangeIDs"] = Arrangeids;
                        }
                        if (Session["PaperAnalyze_FilterGroupIDs"] != null)
                        {
                            groupids = Session["PaperAnalyze_FilterGroupIDs"].ToString();
                        }
                        if (Session["PaperAnalyze_FilterArrangeIDs"] != null)
                        {
                            Arrangeids = Session["PaperAnalyze_FilterArrangeIDs"].ToString(); 
                        }
                        #endregion

                        #region paperdesignname
                        Session["paperDesignName"] = PaperManager.GetPaper(paperid).Name;
                        #endregion

                        // The saved userID list is used only when no group filter is in effect.
                        // GetAnswerCountByTestArrangeIDs sets that entry to an empty string, which
                        // both list builders treat as no user filter.
                        string userIDs = string.Empty;

                        if (string.IsNullOrEmpty(groupids))
                        {
                            if (Session["scoreAdmin_paperAnalyse_userIDs"] != null)
                            {
                                userIDs = Session["scoreAdmin_paperAnalyse_userIDs"].ToString();
                            }
                        }

                        TestSetting model = CacheManager.GetCache_TestSetting(paperid);

                        // A TestMode above zero selects GetStudentPaperList_Random, which lists
                        // only each student's stored total. TestMode zero selects
                        // GetStudentPaperList, which also fills every problem column from the
                        // stored results and rescores the students.
                        bool isRandom = model.TestMode > 0;
                        if (isRandom)
                        {
                            GetStudentPaperList_Random(paperid, Arrangeids, groupids, userIDs);
                        }
                        else
                            GetStudentPaperList(paperid, Arrangeids, groupids, userIDs);
                    }
                    else if (action == "getAnswerListFromHandle")
                    {
                        // Rebuilds the JSON grid from the table last stored in Session by
                        // saveHandWrtingStore or by a list builder. When no such table exists, the
                        // cast yields null and the next access throws into the catch.
                        DataTable answers = (DataTable)Session["AnswerList"];
                        // Row 1 is read as the type row and row 3 as the full-score row. In a grid
                        // whose first row is 所属章节, such as one saved from the blank template of
                        // getHandWritingList, 题型 sits at row 1 and 满分 at row 3.
                        DataRow dr = answers.Rows[1];
                        DataRow drfull = answers.Rows[3];
                        int index = 0;
                        float subjectiveTotalScore = 0.0f;
                        #region
                        // Columns after index 3 are problem columns, following 小题号, 学号, 姓名 and 得分.
                        // For example, with types 主观题, another type and 主观题 and full scores 10, 2
                        // and 5 in the first three problem columns, the subjective total is 10 + 5
                        // = 15. A blank or non-numeric full score under a 主观题 column makes
                        // Convert.ToSingle throw.
                        foreach (DataColumn dc in answers.Columns)
                        {
                            if (index > 3)
                            {

                                if (Convert.ToString(dr[dc.ColumnName]).Equals("主观题"))
                                {
                                    subjectiveTotalScore += Convert.ToSingle(drfull[dc.ColumnName]);
                                }
                            }
                            index++;
                        }
                        // The subjective total is kept in Session for later requests and is not
                        // part of this response.
                        Session["VALLALIX_subjectiveTotalScore"] = subjectiveTotalScore;
                        #endregion

                        List<JsonObject> results = new List<JsonObject>(); 
                        JsonObject joResult; 
                        // Each table row, whether header or student, becomes one JSON object.
                        // Problem cells are keyed problemNum_ plus the column name, so the keys
                        // follow the table's own column names (1, 2, 3 for a table from
                        // GetStudentAswerInfo).
                        foreach(DataRow drItem in answers.Rows)
                        {
                            joResult = new JsonObject();
                            joResult.setAttribute("guidWord", drItem["小题号"]);
                            joResult.setAttribute("userID", drItem["学号"]);
                            joResult.setAttribute("userName", drItem["姓名"]);
                            joResult.setAttribute("getScore", Convert.ToString(drItem["得分"]));


                            int dcIndex = 0;
                            foreach (DataColumn dcItem in answers.Columns)
                            {
                                if (dcIndex > 3)
                                {
                                    joResult.setAttribute("problemNum_" + dcItem.ColumnName, Convert.ToString(drItem[dcItem.ColumnName]));
                                }
                                dcIndex++;
                                
                            }

                            // Header rows are recognised by their trimmed 小题号 text and sent with
                            // isLeaf false plus a flag naming the row kind. Every other row,
                            // including student rows numbered 1, 2, 3, is sent as a leaf. The
                            // other grid builders in this page repeat the same classification.
                            if (drItem["小题号"].ToString().Trim() == "库中题号")
                            {
                                joResult.setAttribute("isLeaf", false);
                            }
                            else if (drItem["小题号"].ToString().Trim() == "所属章节")
                            {
                                joResult.setAttribute("isLeaf", false);
                                joResult.setAttribute("isContent", true);
                            }
                            else if (drItem["小题号"].ToString().Trim() == "题型")
                            {
                                joResult.setAttribute("isLeaf", false);
                                joResult.setAttribute("isType", true);
                            }
                            else if (drItem["小题号"].ToString().Trim() == "正确答案")
                            {
                                joResult.setAttribute("isLeaf", false);
                                joResult.setAttribute("isAnswer", true);
                            }
                            else if (drItem["小题号"].ToString().Trim() == "满分")
                            {
                                joResult.setAttribute("isLeaf", false);
                                joResult.setAttribute("isFullScore", true);
                            }
                            else
                                joResult.setAttribute("isLeaf", true);


                            results.Add(joResult);
                        }
                        JsonObject joContainer = new JsonObject();
                        joContainer.setAttribute("totalCount", answers.Rows.Count);
                        joContainer.setAttribute("data", results.ToArray());

                        // The same table object is put back into Session; nothing in this branch
                        // modified it.
                        Session["AnswerList"] = answers;
                        Response.Write(joContainer.ToString());
                    }
                    else if (action == "getProblemNum")
                    {
                        // Returns a single 库中题号 row listing the paper's problem IDs. Keys are
                        // numbered by document order from 1, not by each problem's INDEX
                        // attribute, so they line up with grid columns only while INDEX runs 1..n
                        // in that order.
                        int paperID = Convert.ToInt32(Request.Form["paperID"]);
                        int totalNum = Convert.ToInt32(Request.Form["totalNum"]);

                        string answerXml = CacheManager.GetCache_PaperProblemsXML(paperID);
                        XmlDocument document = new XmlDocument();
                        document.LoadXml(answerXml);
                        // The XPath //PROBLEMS searches the whole document, so the element is
                        // found wherever it sits. Every child of PROBLEMS must be an element,
                        // because a comment or text node would fail the XmlElement cast.
                        XmlNode problemsNode = document.DocumentElement.SelectSingleNode("//PROBLEMS");

                        JsonObject joResult = new JsonObject();
                        joResult.setAttribute("guidWord", "库中题号");
                        joResult.setAttribute("userID", "");
                        joResult.setAttribute("userName", "");

                        int i = 1;
                        foreach (XmlNode problemNode in problemsNode.ChildNodes)
                        {
                            XmlElement problemElement = (XmlElement)problemNode;
                            joResult.setAttribute("problemNum_" + i, problemElement.GetAttribute("ID"));
                            i++;
                        }
                        joResult.setAttribute("isLeaf", false);

                        Response.Write(joResult.ToString());
                    }
                    else if (action == "hasTempCacheData") //是否有临时的手工录入数据保存 
                    {
                        // Reports whether saveHandWrtingStore left a paperless grid in the
                        // application cache for the logged-in user. The key is the
                        // PaperAnalyze_CacheData_ prefix plus the login user ID, and such entries
                        // expire after 40 minutes without access.
                        int stu_EduID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                        object obj_CacheData = HttpRuntime.Cache.Get("PaperAnalyze_CacheData_" + stu_EduID);
                        // Boolean.ToString gives True or False, which is lower-cased here to
                        // produce {success:true} or {success:false}.
                        Response.Write("{success:" + Convert.ToString(!(obj_CacheData == null)).ToLower() + "}");
                    }
                }
            }
            #endregion
            catch (Exception ee)
            {
                // The Error header lets a client tell this plain-text failure reply apart from a
                // JSON reply. The log entry keeps the stack trace, while the client sees only the
                // message after the prefix.
                Response.AddHeader("Error", "exception");

                Logger.Log(Logger.LEVEL.INFO, "AnswerSheet.aspx", ee.Message + "\n" + ee.StackTrace);
                Response.Write("错误信息：" + ee.Message);
            }

        }

    }

    /// <summary>
    /// 根据卷子id值，获得该卷子的信息
    /// </summary>
    private void GetPaperInfoByPaperID()
    {
       
        // Replies with the paper's name and totalNum, the problem count for the grid. It also
        // sends hasChoice, which says whether any choice problem exists, and when one does,
        // subsEndNum, a letter derived from the largest choice count.
        List<int> steps = new List<int>();
        int paperID = Convert.ToInt32(Request.Form["paperID"]);
        // The paper model comes from CacheManager, and its Problems field holds the problem XML
        // that is parsed next.
        PAPER paperModel = CacheManager.GetCache_Paper(paperID);
        string xml = paperModel.Problems;
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        XmlNode nodePaper = doc.DocumentElement.SelectSingleNode("//PROBLEMS");
        JsonObject joData = new JsonObject();
        joData.setAttribute("success", true);
        joData.setAttribute("paperName", paperModel.Name);
        TestSetting testSettingModel = CacheManager.GetCache_TestSetting(paperID);
        // With no TestSetting, or with TestMode 0, totalNum is the number of PROBLEMS children.
        // Any other TestMode sends 0, so the client gets no fixed problem count for such papers.
        if (testSettingModel != null)
        {
            if (testSettingModel.TestMode == 0)
            {
                joData.setAttribute("totalNum", nodePaper.ChildNodes.Count);
            }
            else
            {
                joData.setAttribute("totalNum", 0);
            }
        }
        else
        {
            joData.setAttribute("totalNum", nodePaper.ChildNodes.Count);
        }
        //问题类型(自动完成)
        bool hasChoice = false;
        // Only problems that have an EXT child and TYPE 4, 5 or 6 count as choice problems, and
        // only their Numchoices values are collected. Problems without EXT are skipped before TYPE
        // is read.
        foreach (XmlNode problemNode in nodePaper.ChildNodes)
        {
            XmlNode extNode = problemNode.SelectSingleNode("EXT");
            if (extNode != null)
            {
                //该题的扩展项
                ExtObject extAsk = new ExtObject(extNode.OuterXml);
                string test = Convert.ToString(problemNode.SelectSingleNode("./TYPE").InnerText);
               
                    if (test.Trim() == "4" || test.Trim() == "5" || test.Trim() == "6")
                    {
                        steps.Add(extAsk.Numchoices);
                        hasChoice = true;
                    }
               
            }
            else
            {
                continue;
            }
        }
        // After sorting, the last element is the largest value. With a single element, steps[0] is
        // that same element, so both branches of the later if pick the maximum.
        steps.Sort();
        if (hasChoice)
        {
            joData.setAttribute("hasChoice", true);
        }
        else
        {
            joData.setAttribute("hasChoice", false);
        }

        //选项截止数
        if (steps.Count > 0)
        {
            int maxStep = 0;
            if (steps.Count > 0 && steps.Count < 2)
            {
                maxStep = Convert.ToInt32(steps[0]);
            }
            else
            {
                maxStep = Convert.ToInt32(steps[steps.Count - 1]);
            }
            // 65 is the character code of A, so the letter is A shifted by maxStep. For example, a
            // largest Numchoices of 4 gives 65 + 4 = 69, the letter E. subsEndNum is left out of
            // the reply when no choice problem was found.
            joData.setAttribute("subsEndNum", Convert.ToString(Convert.ToChar(65 + maxStep)));
        }
        Response.Write(joData.ToString());
    }



    /// <summary>
    /// 根据多个场次id值，获得这些场次中的有效答题人数
    /// </summary>
    private void GetAnswerCountByTestArrangeIDs()
    {
        // Clearing the saved userID list makes later getAnswerListFromPaper requests rely only on
        // group or arrangement filters.
        Session["scoreAdmin_paperAnalyse_userIDs"] = "";

        // testArrangeIDs must be a comma-separated list of integers with no empty piece. A missing
        // value makes Split throw, and a trailing comma gives an empty piece that Convert.ToInt32
        // rejects; both end in Page_Load's catch.
        string arrangeIDs = Request.Form["testArrangeIDs"];
        string[] ids = arrangeIDs.Split(',');
        //所有选中场次的答题人数
        int count = 0;
        // The raw list is saved as the arrangement filter that getAnswerListFromPaper reads back
        // from Session.
        Session["PaperAnalyze_FilterArrangeIDs"] = arrangeIDs;
        for (int i = 0; i < ids.Length; i++)
        {
            //依据场次（教学班）计算人数
            ArrayList userNames = new ArrayList();
            ArrayList answerUserNames = new ArrayList();
            int arrangeID = Convert.ToInt32(ids[i]);

            // GetAnswerCount returns the students of one arrangement. The paper ID is taken from
            // the last of them and stays 0 when the arrangement has no students.
            List<TestStudent> testStudents = PaperAnalyseManager.GetAnswerCount(arrangeID);
            int paperID = 0;
            
            foreach (TestStudent st in testStudents)
            {
                userNames.Add(st.UserName.Trim());
                paperID = st.PaperID;
            }
            // The answer sheets of the whole paper are loaded again for each arrangement, even
            // when several arrangements share one paper.
            List<Answersheet> answerSheets = PaperAnalyseManager.GetAnswerSheets(paperID);
            foreach(Answersheet answer in answerSheets)
            {
                answerUserNames.Add(answer.StudentId.Trim());
            }

            int arrangeValidCount = 0;//依场次有效人数
            // A student counts as valid when their trimmed user name equals the trimmed StudentId
            // of some sheet. Counts are added across arrangements, so a student listed in two
            // arrangements is counted twice. For example, arrangements with 28 and 20 matching
            // students give an answerCount of 48.
            for (int j = 0; j < userNames.Count; j++)
            {
                if (answerUserNames.Contains(userNames[j]))
                {
                    arrangeValidCount++;
                }
            }
            count += arrangeValidCount;
        }
        JsonObject joResult = new JsonObject();
        joResult.setAttribute("success", true);

        if (arrangeIDs == "1")
        {
            joResult.setAttribute("answerCount", count);
        }
        else if (arrangeIDs == "2")
        {
            joResult.setAttribute("answerCount", count);
        }
        else
        {
            joResult.setAttribute("answerCount", count);
        }
        Response.Write(joResult.ToString());
    }

    private void saveHandWrtingStore()
    {
        // Takes the grid the client edited and recomputes each student's total, then collects the
        // option letters that were used. Depending on the input, it then rebuilds the paper's
        // problem XML (fromPaperDic), caches the grid when no paper ID is given, or writes one
        // answer sheet per student row. It finishes by running StatProblemsData on a copy sorted
        // by total and replies {success:true}, or {success:false} after logging any exception.
        try
        {
            //是否从题库题目列表选择试题生成试卷
            bool fromPaperDic = false;
            string del = Request.Form["fromPaperDic"];
            if (!string.IsNullOrEmpty(del))
            {
                fromPaperDic = Convert.ToBoolean(del);
            }
            List<string> optionFilter = new List<string>();
            // store carries the grid's JSON rows. isBlankForFull must be true or false text,
            // because Boolean.Parse throws otherwise once a student row is scored. undefinedChoice
            // names a cell value to treat as no answer.
            string store = Request.Form["store"];
            string isBlankForFull = Request.Form["isBlankForFull"];
            string undefinedChoice = Request.Form["undefinedChoice"];

            int correctAnswerRow = 0;
            //获取满分的行号
            int fullScoreRow = 0;
            DataTable answers;
            int rowIndex = 0;
            double getScore = 0;

            //获取学生作答信息
            answers = GetStudentAswerInfo("", store);
            #region 处理不同状况

            #region 获取正确答案的行号
            // Header rows are found by their 小题号 text with anything from a '(' onward ignored, so
            // '正确答案(x)' still matches. The indexes are updated during this same scan, so the 正确答案
            // and 满分 rows must come before any student row; until they are seen, both indexes
            // point at row 0.
            foreach (DataRow dr in answers.Rows)
            {
                if (dr["小题号"].ToString().Trim().Split('(')[0] == "正确答案")
                {
                    correctAnswerRow = rowIndex;
                }                
                if (dr["小题号"].ToString().Trim().Split('(')[0].Contains("满分"))
                {
                    fullScoreRow = rowIndex;
                }
                getScore = 0;
                //小题号学号姓名保有一个不为空，才处理得分，否则要么为标题行，要么为外键行，均不用处理
                if (!string.IsNullOrEmpty(dr["学号"].ToString()) || !string.IsNullOrEmpty(dr["姓名"].ToString()))
                {
                    int colIndex = 0;
                    foreach (DataColumn dc in answers.Columns)
                    {
                        if (colIndex > 3)
                        {
                            // When isBlankForFull is true, an empty problem cell is filled before
                            // scoring. It gets the correct answer if the column has one, so it
                            // scores as right, or the column's full score if not, so a hand-scored
                            // problem gets full marks. For example, a blank cell under correct
                            // answer B with full score 2 becomes B and earns 2.
                            if (Boolean.Parse(isBlankForFull))
                            {                                
                                if (string.IsNullOrEmpty(dr[dc.ColumnName].ToString().Trim()))
                                {
                                    if (string.IsNullOrEmpty(answers.Rows[correctAnswerRow][dc.ColumnName].ToString().Trim()))
                                    {
                                        dr[dc.ColumnName.Trim()] = answers.Rows[fullScoreRow][dc.ColumnName].ToString();
                                    }
                                    else
                                        dr[dc.ColumnName.Trim()] = answers.Rows[correctAnswerRow][dc.ColumnName].ToString();
                                }
                            }
                            // A cell equal to undefinedChoice is cleared so it counts as
                            // unanswered. This runs after the blank fill, so a filled value that
                            // happens to equal undefinedChoice is cleared as well.
                            if (!string.IsNullOrEmpty(undefinedChoice))
                            {
                                if (dr[dc.ColumnName].ToString().Trim().Equals(undefinedChoice))
                                {
                                    dr[dc.ColumnName.Trim()] = string.Empty;
                                }
                            }
                            // Objective columns score by exact trimmed match against the correct
                            // answer and earn the value of the 满分 row, which must then parse as a
                            // number. Columns without a correct answer add the cell itself, and
                            // text that does not parse counts as 0 through TryParse. For example,
                            // cells B and 3.5, under correct answer B (full 2) and a hand-scored
                            // column, give 2 + 3.5 = 5.5.
                            if (!string.IsNullOrEmpty(answers.Rows[correctAnswerRow][dc.ColumnName].ToString().Trim()))
                            {
                                //学生答案与正确答案相同，即得该题满分
                                if (answers.Rows[correctAnswerRow][dc.ColumnName].ToString().Trim() == dr[dc.ColumnName].ToString().Trim())
                                {
                                    getScore += double.Parse(answers.Rows[fullScoreRow][dc.ColumnName].ToString());                                    
                                }                                
                            }
                            else//已知正确答案为空时，该题为手动计算得分
                            {
                                if (!string.IsNullOrEmpty(dr[dc.ColumnName].ToString()))
                                {
                                    double cellScore=0;
                                    double.TryParse(dr[dc.ColumnName].ToString(),out cellScore);
                                    getScore += cellScore;                                   
                                }                                                                
                            }
                        }
                        colIndex++;
                    }
                    //在所有题目都遍历完分数后，写入某行的得分
                    dr["得分"] = getScore;
                }
                rowIndex++;
            }
            #endregion

            #region 计算OptionCount
            // A second pass takes the library problem IDs from the 库中题号 row and gathers the option
            // letters students used. rowIndex1 counts the columns of the 库中题号 row, so cells after
            // the first four are joined with commas, giving for example '305,311,402'.
            int rowIndex1 = 0;
            int studentCount = 0;
            string libProIndex = string.Empty;
            foreach (DataRow dr in answers.Rows)
            {
                if (dr["小题号"].ToString().Trim() == "库中题号")
                {
                    foreach (DataColumn dc in answers.Columns)
                    {
                        if (rowIndex1 > 3)
                        {
                            libProIndex += dr[dc.ColumnName].ToString()+",";
                        }
                        rowIndex1++;
                    }
                    libProIndex = libProIndex.Substring(0, libProIndex.Length - 1);
                }
                //小题号学号姓名保有一个不为空，才处理得分，否则要么为标题行，要么为外键行，均不用处理
                if (!string.IsNullOrEmpty(dr["学号"].ToString()) || !string.IsNullOrEmpty(dr["姓名"].ToString()))
                {
                    // studentCount counts rows that have a 学号 or a 姓名. StatProblemsData later uses
                    // it to size the high, middle and low groups.
                    studentCount++;
                    int colIndex0 = 0;
                    foreach (DataColumn dc in answers.Columns)
                    {                       
                        if (colIndex0 > 3)
                        {
                            // Letters are collected only from columns that have a correct answer,
                            // taking each character of the upper-cased answer, so 'ac' adds A and
                            // C. The sorted list becomes Session OptionCount, which decides the
                            // option columns StatProblemsData builds.
                            string studentAnswer = dr[dc.ColumnName].ToString().Trim().ToUpper();

                            if (!string.IsNullOrEmpty(answers.Rows[correctAnswerRow][dc.ColumnName].ToString().Trim()))
                            {
                                foreach (char c in studentAnswer)
                                {
                                    if (!optionFilter.Contains(c.ToString()))
                                    {
                                        optionFilter.Add(c.ToString());
                                    }
                                }
                            }
                        }
                        colIndex0++;
                    }
                }
            }
            optionFilter.Sort();
            #endregion

            #endregion

            Session["OptionCount"] = optionFilter;
            // AnswerList receives the rescored table in grid order, and getAnswerListFromHandle
            // reads it back from Session.
            Session["AnswerList"] = answers;

            int paperID = 0;
            // A missing or empty PaperID leaves paperID at 0. That selects the cache branch later
            // on instead of saving answer sheets.
            string strPaperID = Request.Form["PaperID"];
            if (!string.IsNullOrEmpty(strPaperID))
            {
                paperID = Convert.ToInt32(strPaperID);
            }
            
            //ProblemIndex库中题号
            int problemIndexRow = 0;
            // The offsets count from the first header row that is not 库中题号. With 库中题号 at row 0 the
            // base is 1, so rows 1 to 4 hold 所属章节, 题型, 正确答案 and 满分; without it they are rows 0 to
            // 3. In both layouts problemIndexRow lands on 所属章节, contentIndexRow on 题型, and the
            // last two offsets on the answer and full-score rows.
            if (answers.Rows[0]["小题号"].ToString().Trim() == "库中题号")
            {
                problemIndexRow = 1;
            }
            //章节
            int contentIndexRow = problemIndexRow + 1;
            //标准答案
            int anwsersIndexRow = problemIndexRow + 2;
            //满分
            int fullScoreIndexRow = problemIndexRow + 3;


            //从题库选题时，按录入的答案重新生成试卷文件
            if (fromPaperDic)
            {
                // The paper's problem XML is rebuilt from scratch, with one PROBLEM per problem
                // column. Each PROBLEM gets MARK from the 满分 row, FeaturePartitionName from the 题型
                // row, ContentName from the 所属章节 row, an empty MAIN and a KEY holding the
                // correct-answer text. ModifyPaper then saves this XML in place of the paper's
                // previous problem list.
                string answerXml = "<PAPER><PROBLEMS /></PAPER>";
                XmlDocument document = new XmlDocument();
                document.LoadXml(answerXml);
                XmlElement problemsElement = (XmlElement)document.DocumentElement.SelectSingleNode("PROBLEMS");

                for (int i = 4; i < answers.Columns.Count; i++)
                {
                    // Column captions default to the column names, which GetStudentAswerInfo sets
                    // to 1..N, so each problem ID written here is the column's position in the
                    // grid.
                    string problemID = answers.Columns[i].Caption;
                    XmlElement problemNode = document.CreateElement("PROBLEM");
                    problemNode.SetAttribute("ID", problemID.ToString());
                    problemNode.SetAttribute("MARK", answers.Rows[fullScoreIndexRow][i].ToString());
                    problemNode.SetAttribute("FeaturePartitionName", answers.Rows[contentIndexRow][i].ToString());
                    problemNode.SetAttribute("ContentName", answers.Rows[problemIndexRow][i].ToString());

                    problemNode.AppendChild(document.CreateElement("MAIN"));

                    XmlElement keyNode = document.CreateElement("KEY");
                    keyNode.InnerText = answers.Rows[anwsersIndexRow][i].ToString();
                    problemNode.AppendChild(keyNode);
                    problemsElement.AppendChild(problemNode);
                }
                PAPER paper = PaperManager.GetPaper(paperID);

                paper.Problems = document.OuterXml;
                PaperManager.ModifyPaper(paper);
            }
            int user_EduID = Convert.ToInt32(Session[SessionList.LoginUserID]);
            //没有试卷时，临时缓存当前录入的数据
            if (!(paperID > 0))
            {
                // Without a paper, the grid is kept in the application cache under the user's key
                // with a 40-minute sliding expiry, and no answer sheet is written.
                // hasTempCacheData and the restore branch of getHandWritingList read this entry.
                HttpRuntime.Cache.Insert("PaperAnalyze_CacheData_" + user_EduID, answers, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(40) );
            }
            else
            {


                // When a 库中题号 row was present, its IDs are used as pid values in column order.
                // Otherwise pid is the 1-based column position.
                string[] chosenProblemsIDs = libProIndex.Split(',');
                

                string key = String.Empty;
                #region studentanswer
                AnswerSheetManager.DeleteAnswerSheet(paperID);

                // Student rows start right after the 满分 row. Rows whose 学号, in column 1, is empty
                // are skipped and get no sheet.
                for (int i = fullScoreIndexRow+1; i < answers.Rows.Count; i++)
                {
                    string studentID = answers.Rows[i][1].ToString();
                    string studentName = answers.Rows[i][2].ToString();
                    
                    //学号为空则此行无效
                    if (string.IsNullOrEmpty(studentID))
                    {
                        continue;
                    }
                    JsonArray results = new JsonArray();
                    //表头（小题号学号姓名得分）长度为4，以后的就是试题内容
                    for (int j = 4; j < answers.Columns.Count; j++)
                    {
                        string PID = string.Empty;
                        if (!string.IsNullOrEmpty(libProIndex))
                        {
                            PID = chosenProblemsIDs[j - 4];
                        }
                        else
                        {
                            PID = Convert.ToString(j - 3);//如果是老题库，则初始值是从1开始
                        }

                        JsonObject student = new JsonObject();
                        student.setAttribute("pid", PID);
                        // type is 4 whenever the column has a correct answer, whatever its length,
                        // and 5 when it has none.
                        int type = 1;
                        string proAnswer = answers.Rows[anwsersIndexRow][j].ToString();
                        double proScore = 0;
                        double.TryParse(answers.Rows[fullScoreIndexRow][j].ToString(), out proScore);


                        //如果标准答案长度为1，那么此题为单选题
                        if (proAnswer.Length == 1)
                        {
                            type = 4;
                        }
                        //如果标准答案长度大于1，那么此题为多选题
                        else if (proAnswer.Length > 1)
                        {
                            type = 4;
                        }
                        //如果标准答案长度等于0，那么此题为主观题
                        else
                        {
                            type = 5;
                        }
                        student.setAttribute("type", type);
                        string answer = answers.Rows[i][j].ToString();
                        JsonArray answerArray = new JsonArray();
                        double resultScore = -1;

                        // A numeric cell is taken as the score with an empty answer list. This
                        // check comes first, so an objective answer written as digits is read as a
                        // score too. Other text is stored as the answer and earns the full score
                        // only on an exact, untrimmed match; otherwise the failed TryParse has
                        // already set the score to 0. An empty cell keeps -1. For example, 'B'
                        // under answer B (full 2) gives [B] with score 2, and '3' gives [] with
                        // score 3.
                        if (!string.IsNullOrEmpty(answer))
                        {
                            if (double.TryParse(answer, out resultScore))
                            {

                            }
                            else
                            {
                                answerArray.Add(answer);
                                if (!string.IsNullOrEmpty(proAnswer) && proAnswer.Equals(answer))
                                {
                                    resultScore = proScore;
                                }


                            }



                        }
                        student.setAttribute("answer", answerArray);
                        JsonObject result = new JsonObject();
                        result.setAttribute("score", resultScore);
                        student.setAttribute("result", result);

                        results.Add(student);
                    }
                    // Each sheet records the row's total from 得分, computed in the first pass,
                    // together with the results array as JSON text, the current time and
                    // OffLineMode 1. getHandWritingList lists a stored sheet only when its Results
                    // text starts with '[', as a JSON array does.
                    Answersheet answersheet = new Answersheet();
                    answersheet.PaperID = paperID;
                    answersheet.StudentId = studentID;
                    answersheet.StudentName = studentName;
                    answersheet.Score = Convert.ToDouble(answers.Rows[i]["得分"]);
                    answersheet.Results = results.ToString();
                    answersheet.DataSubmitted = DateTime.Now;
                    answersheet.OffLineMode = 1;
                    // The Modify branch runs only when GetAnswerSheet still finds a sheet for this
                    // paper and 学号 at this point; otherwise a new sheet is added.
                    if (AnswerSheetManager.GetAnswerSheet(paperID, studentID) != null)
                    {
                        AnswerSheetManager.ModifyAnswerSheet(answersheet);
                    }
                    else
                        AnswerSheetManager.AddAnswerSheet(answersheet);

                    key = key + "'" + studentID + "',";
                    
                }
                key = key.TrimEnd(',');
                #endregion
            }

            DataTable dtChosenPro = new DataTable();
            // Features for the chosen library problems are fetched only when a 库中题号 row supplied
            // IDs. Otherwise the empty table makes StatProblemsData report zero historic values.
            if (libProIndex.Length > 0)
            {
                dtChosenPro = PaperAnalyseManager.GetFeaturesByProblemIDs(libProIndex);
            }
            // StatProblemsData assigns the high and low groups by row order, so it receives a copy
            // sorted by total with the highest first. Only the view is sorted, so the table in
            // Session keeps its grid order.
            answers.DefaultView.Sort = "得分 DESC";
            DataTable answerSheetFloat = answers.DefaultView.ToTable();
            StatProblemsData(answerSheetFloat, studentCount, dtChosenPro);
            Response.Write("{success:true}");
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.INFO, "saveHandWritingStore", ex.Message + ex.StackTrace);
            Response.Write("{success:false} ");
        }
    }


    private void getHandWritingList()
    {
        // fromPaperDic is fixed to "true" here, so the blank template built at the end always
        // includes a 所属章节 row.
        string del = Request.Form["fromPaperDic"];
         string fromPaperDic = "true";
        //试题的条目
        int number = Convert.ToInt32(Request.Form["totalNum"]);
        Session["totaNum"] = number;
        bool isRestore = false;
        string strIsRestore = Request.Form["isRestore"];

        if (!string.IsNullOrEmpty(strIsRestore))
        {
            isRestore = Convert.ToBoolean(strIsRestore);
        }
        int paperID = 0;
        if (!string.IsNullOrEmpty(Request.Form["paperID"]))
        {
            paperID = Convert.ToInt32(Request.Form["paperID"]);
        }

        // The reply takes one of three shapes. With a paper ID, it sends header rows from the
        // paper XML followed by the stored sheets. With isRestore, it sends the grid cached by
        // saveHandWrtingStore. Otherwise it sends a blank template of totalNum columns.
        if (paperID > 0)
        {
            //记录表头信息
            string titles = string.Empty;

            string answerXml = CacheManager.GetCache_PaperProblemsXML(paperID);
            XmlDocument document = new XmlDocument();
            document.LoadXml(answerXml);
            XmlNode problemsNode = document.DocumentElement.SelectSingleNode("//PROBLEMS");

            //表头的初始化
            DataTable answers = new DataTable();
            // This table has no 得分 column, and its problem columns are named by each problem's
            // INDEX attribute.
            answers.Columns.Add("小题号");
            answers.Columns.Add("学号");
            answers.Columns.Add("姓名");

            foreach (XmlNode problemNode in problemsNode.ChildNodes)
            {
                XmlElement problemElement = (XmlElement)problemNode;
                answers.Columns.Add(problemElement.GetAttribute("INDEX"));
                titles = titles + problemElement.GetAttribute("INDEX") + ",";
            }

            // TableHandTitle holds the INDEX values joined by commas, such as '1,2,3'. With no
            // problems, titles is empty and Substring gets a length of -1 and throws.
            Session["TableHandTitle"] = titles.Substring(0, titles.Length - 1);


            //试题顺序
            DataRow dr = null;
            #region
            dr = answers.NewRow();
            dr["小题号"] = "库中题号";
            dr["学号"] = "";
            dr["姓名"] = "";
            foreach (XmlNode problemNode in problemsNode.ChildNodes)
            {
                XmlElement problemElement = (XmlElement)problemNode;
                dr[problemElement.GetAttribute("INDEX")] = problemElement.GetAttribute("ID");
            }
            answers.Rows.Add(dr);
            dr = answers.NewRow();
            dr["小题号"] = "所属章节";
            dr["学号"] = "";
            dr["姓名"] = "";
            foreach (XmlNode problemNode in problemsNode.ChildNodes)
            {
                XmlElement problemElement = (XmlElement)problemNode;
                // Each problem's chapter comes from GetContentName using the problem ID, and a
                // null result shows as 无章节. This makes one lookup per problem, even when IDs
                // repeat.
                CONTENT content = PaperAnalyseManager.GetContentName(Convert.ToInt32(problemElement.GetAttribute("ID")));
                if (content != null)
                {
                    dr[problemElement.GetAttribute("INDEX")] = content.Name;
                }
                else
                    dr[problemElement.GetAttribute("INDEX")] = "无章节";
            }
            answers.Rows.Add(dr);

            dr = answers.NewRow();
            dr["小题号"] = "题型";
            dr["学号"] = "";
            dr["姓名"] = "";
            foreach (XmlNode problemNode in problemsNode.ChildNodes)
            {
                // The type row uses the FeaturePartitionName attribute of the problem's EXT
                // element, so every problem needs an EXT child here.
                dr[((XmlElement)problemNode).GetAttribute("INDEX")] = Convert.ToString(((XmlElement)problemNode.SelectSingleNode("./EXT")).GetAttribute("FeaturePartitionName"));
            }
            answers.Rows.Add(dr);
            dr = answers.NewRow();
            dr["小题号"] = "正确答案";
            dr["学号"] = "";
            dr["姓名"] = "";
            foreach (XmlNode problemNode in problemsNode.ChildNodes)
            {
                XmlElement problemElement = (XmlElement)problemNode;

                string type = Convert.ToString(((XmlElement)problemNode.SelectSingleNode("./TYPE")).InnerText);
                string answer = problemElement.SelectSingleNode("./KEY").InnerText;

                // AnswerValiDate turns the stored KEY into letters or a score. This is the same
                // form the list builders produce for student answers, so the two can be compared
                // as text.
                string d = AnswerValiDate(problemElement, answer, type);
                dr[problemElement.GetAttribute("INDEX")] = d;
            }
            answers.Rows.Add(dr);
            dr = answers.NewRow();
            dr["小题号"] = "满分";
            dr["学号"] = "";
            dr["姓名"] = "";
            foreach (XmlNode problemNode in problemsNode.ChildNodes)
            {
                XmlElement problemElement = (XmlElement)problemNode;
                dr[problemElement.GetAttribute("INDEX")] = problemElement.GetAttribute("MARK");
            }
            answers.Rows.Add(dr);
            #endregion
  


            //在供手工评分的dataTable中添加试题信息
            List<JsonObject> results = new List<JsonObject>();
            foreach (DataRow drItem in answers.Rows)
            {
                JsonObject joResult = new JsonObject();
                joResult.setAttribute("guidWord", drItem["小题号"]);
                joResult.setAttribute("userID", drItem["学号"]);
                joResult.setAttribute("userName", drItem["姓名"]);

                // Header cells are keyed problemNum_ plus INDEX, while the stored sheets later in
                // this branch are keyed by position from 1. The two line up only when INDEX runs
                // 1..n in document order.
                foreach (XmlNode problemNode in problemsNode.ChildNodes)
                {
                    XmlElement problemElement = (XmlElement)problemNode;
                    joResult.setAttribute("problemNum_" + problemElement.GetAttribute("INDEX"), drItem[problemElement.GetAttribute("INDEX")]);
                }

                if (drItem["小题号"].ToString().Trim() == "库中题号")
                {
                    joResult.setAttribute("isLeaf", false);
                }
                else if (drItem["小题号"].ToString().Trim() == "所属章节")
                {
                    joResult.setAttribute("isLeaf", false);
                    joResult.setAttribute("isContent", true);
                }
                else if (drItem["小题号"].ToString().Trim() == "题型")
                {
                    joResult.setAttribute("isLeaf", false);
                    joResult.setAttribute("isType", true);
                }
                else if (drItem["小题号"].ToString().Trim() == "正确答案")
                {
                    joResult.setAttribute("isLeaf", false);
                    joResult.setAttribute("isAnswer", true);
                }
                else if (drItem["小题号"].ToString().Trim() == "满分")
                {
                    joResult.setAttribute("isLeaf", false);
                    joResult.setAttribute("isFullScore", true);
                }
                else
                    joResult.setAttribute("isLeaf", true);

                results.Add(joResult);
            }


            // Only sheets whose Results text starts with '[' are shown, which is the JSON array
            // form that saveHandWrtingStore stores; sheets in any other form are left out. Shown
            // rows are numbered from 1 in the order GetAnswerSheets returns them.
            List<Answersheet> answerSheets = PaperAnalyseManager.GetAnswerSheets(Convert.ToInt32(paperID));
            if (answerSheets.Count > 0)
            {
                int rowIndex = 1;
                foreach (Answersheet answer in answerSheets)
                {
                    if (!String.IsNullOrEmpty(answer.Results) && answer.Results.StartsWith("["))
                    {
                        JsonObject joAnswer = new JsonObject();
                        joAnswer.setAttribute("guidWord", rowIndex.ToString());
                        rowIndex++;

                        joAnswer.setAttribute("userID", answer.StudentId);
                        joAnswer.setAttribute("userName", answer.StudentName);

                        joAnswer.setAttribute("isLeaf", true);


                        JsonArray jaResult = JsonTextParser.ParseText(answer.Results) as JsonArray;
                        int problemNum = 0;

                        foreach (object joItem in jaResult.Items)
                        {
                            problemNum++;

                            string resultJson = string.Empty;
                            JsonObject answerJo = joItem as JsonObject;
                            object answerJa = answerJo.getAttribute("answer");
                            

                            // A cell shows the first entry of the item's answer array, or blank
                            // when the array is empty. Only when an item has no answer attribute
                            // is the stored score shown, and a score of -1 is then shown as blank.
                            if (answerJa != null)
                            {
                                JsonArray items = answerJa as JsonArray;
                                if (items.Count > 0)
                                    resultJson = items.Items[0].ToString();
                            }
                            else
                            {
                                JsonObject resultJs = (JsonObject)answerJo.getAttribute("result");
                                resultJson = resultJs.getAttribute("score").ToString();
                                if (resultJson.Equals("-1") )
                                {
                                    resultJson ="";
                                }
                            }
                            joAnswer.setAttribute("problemNum_" + problemNum, resultJson);
                        }
                        results.Add(joAnswer);
                    }
                }
            }
            else
            {
                // With no stored sheets, one empty student row with totalNum blank cells is added
                // so the client has a row to type into.
                JsonObject joAnswer = new JsonObject();
                joAnswer.setAttribute("guidWord", "1");
                joAnswer.setAttribute("userID", "");
                joAnswer.setAttribute("userName", "");
                joAnswer.setAttribute("isLeaf", true);
                for (int i = 1; i <= number; i++)
                {
                    joAnswer.setAttribute("problemNum_" + i, "");
                }
                results.Add(joAnswer);
            }

            JsonObject joContainer = new JsonObject();
            // totalCount is the row count of the header table, that is the five header rows, not
            // the number of JSON rows sent.
            joContainer.setAttribute("totalCount", answers.Rows.Count);
            joContainer.setAttribute("data", results.ToArray());

            Response.Write(joContainer);
        }
        else if(isRestore)
            {
                // Restores the grid cached for this user by saveHandWrtingStore. If the entry
                // expired or was never stored, answers is null and the loop throws into
                // Page_Load's catch.
                int stu_EduID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                DataTable answers = HttpRuntime.Cache.Get("PaperAnalyze_CacheData_" + stu_EduID) as DataTable;

                int rowIndex = 0;
            List<JsonObject> results = new List<JsonObject>();

                // Rows are taken by position. The first four rows are sent as the 所属章节, 题型, 正确答案
                // and 满分 rows whatever they contain, which matches a grid saved from the blank
                // template. Later rows become students numbered from 1.
                foreach (DataRow drItem in answers.Rows)
                {
                    rowIndex++;
                    if (rowIndex == 1)
                    {
                        JsonObject joResult = new JsonObject();
                        joResult.setAttribute("guidWord", "所属章节");
                        joResult.setAttribute("userID", "");
                        joResult.setAttribute("userName", "");
                        joResult.setAttribute("isLeaf", false);
                        joResult.setAttribute("isContent", true);

                        // Problem values start at column index 4, after 小题号, 学号, 姓名 and 得分. With
                        // six columns, i runs from 1 to 2 and reads columns 4 and 5 into
                        // problemNum_1 and problemNum_2.
                        for (int i = 1; i <= answers.Columns.Count - 4; i++)
                        {
                            joResult.setAttribute("problemNum_" + i, drItem[i + 3].ToString());
                        }

                        results.Add(joResult);
                    }
                    else if (rowIndex == 2)
                    {
                        JsonObject joResult = new JsonObject();
                        joResult.setAttribute("guidWord", "题型");
                        joResult.setAttribute("userID", "");
                        joResult.setAttribute("userName", "");
                        joResult.setAttribute("isLeaf", false);
                        joResult.setAttribute("isType", true);

                        for (int i = 1; i <= answers.Columns.Count - 4; i++)
                        {
                            joResult.setAttribute("problemNum_" + i, drItem[i + 3].ToString());
                        }

                        results.Add(joResult);
                    }
                    else if (rowIndex == 3)
                    {
                        JsonObject joResult = new JsonObject();
                        joResult.setAttribute("guidWord", "正确答案");
                        joResult.setAttribute("userID", "");
                        joResult.setAttribute("userName", "");
                        joResult.setAttribute("isLeaf", false);
                        joResult.setAttribute("isAnswer", true);

                        for (int i = 1; i <= answers.Columns.Count - 4; i++)
                        {
                            joResult.setAttribute("problemNum_" + i, drItem[i + 3].ToString());
                        }

                        results.Add(joResult);
                    }
                    else if (rowIndex == 4)
                    {
                        JsonObject joResult = new JsonObject();
                        joResult.setAttribute("guidWord", "满分");
                        joResult.setAttribute("userID", "");
                        joResult.setAttribute("userName", "");
                        joResult.setAttribute("isLeaf", false);
                        joResult.setAttribute("isFullScore", true);

                        for (int i = 1; i <= answers.Columns.Count - 4; i++)
                        {
                            joResult.setAttribute("problemNum_" + i, drItem[i + 3].ToString());
                        }

                        results.Add(joResult);
                    }
                    else
                    {
                        JsonObject joResult = new JsonObject();
                        joResult.setAttribute("guidWord", Convert.ToString(rowIndex - 4));
                        // In a table built by GetStudentAswerInfo, columns 1 and 2 hold 学号 and 姓名.
                        joResult.setAttribute("userID", drItem[1].ToString());
                        joResult.setAttribute("userName", drItem[2].ToString());
                        joResult.setAttribute("isLeaf", true);

                        for (int i = 1; i <= answers.Columns.Count - 4; i++)
                        {
                            joResult.setAttribute("problemNum_" + i, drItem[i + 3].ToString());
                        }

                        results.Add(joResult);
                    }
                }

            JsonObject joContainer = new JsonObject();
            joContainer.setAttribute("success", true);
            joContainer.setAttribute("totalCount", answers.Rows.Count);
            joContainer.setAttribute("data", results.ToArray());

            Response.Write(joContainer.ToString());
            }
            else
            {
                //试题的表头信息,以1,2,3,4,5……进行初始化
                string titles = string.Empty;
                // The blank template titles its columns 1..totalNum, giving '1,2,3' for 3.
                // totalNum must be at least 1, because 0 leaves titles empty and Substring then
                // throws.
                for (int i = 1; i <= number; i++)
                {
                    titles = titles + i + ",";
                }
                Session["TableHandTitle"] = titles.Substring(0, titles.Length - 1);
            List<JsonObject> results = new List<JsonObject>();
            // Because fromPaperDic is fixed to true, this 所属章节 row is always the template's first
            // row. That is the row order the restore branch expects in a cached grid.
            if (fromPaperDic.Trim() == "true")
            {

                //试题的属性列表
                JsonObject joChapter = new JsonObject();
                joChapter.setAttribute("guidWord", "所属章节");
                joChapter.setAttribute("userID", "");
                joChapter.setAttribute("userName", "");
                joChapter.setAttribute("isLeaf", false);
                joChapter.setAttribute("isType", false);

                for (int i = 1; i <= number; i++)
                {
                    joChapter.setAttribute("problemNum_" + i, "");
                }
                results.Add(joChapter);
               

            }
            //试题的属性列表
            JsonObject joType = new JsonObject();
            joType.setAttribute("guidWord", "题型");
            joType.setAttribute("userID", "");
            joType.setAttribute("userName", "");
            joType.setAttribute("isLeaf", false);
            joType.setAttribute("isType", true);

            for (int i = 1; i <= number; i++)
            {
                joType.setAttribute("problemNum_" + i, "");
            }
            results.Add(joType);


            JsonObject joAnswerFull = new JsonObject();
            joAnswerFull.setAttribute("guidWord", "正确答案");
            joAnswerFull.setAttribute("userID", "");
            joAnswerFull.setAttribute("userName", "");
            joAnswerFull.setAttribute("isLeaf", false);
            joAnswerFull.setAttribute("isAnswer", true);

            for (int i = 1; i <= number; i++)
            {
                joAnswerFull.setAttribute("problemNum_" + i, "");
            }
            results.Add(joAnswerFull);


            JsonObject joScore = new JsonObject();
            joScore.setAttribute("guidWord", "满分");
            joScore.setAttribute("userID", "");
            joScore.setAttribute("userName", "");
            joScore.setAttribute("isLeaf", false);
            joScore.setAttribute("isFullScore", true);

            for (int i = 1; i <= number; i++)
            {
                joScore.setAttribute("problemNum_" + i, "");
            }
            results.Add(joScore);




            JsonObject joAnswer = new JsonObject();
            joAnswer.setAttribute("guidWord", "1");
            joAnswer.setAttribute("userID", "");
            joAnswer.setAttribute("userName", "");
            joAnswer.setAttribute("isLeaf", true);
            for (int i = 1; i <= number; i++)
            {
                joScore.setAttribute("problemNum_" + i, "");
            }
            results.Add(joAnswer);
           
            JsonObject joContainer = new JsonObject();
            // Here totalCount is the number of JSON rows sent: the four attribute rows and one
            // student row.
            joContainer.setAttribute("totalCount", results.Count);
            joContainer.setAttribute("data", results.ToArray());

            Response.Write(joContainer);
            }
    }

    private void GetStudentPaperList_Random(int paperid, string Arrangeids, string groupids, string userIDs)
    {

        // Lists each chosen student's stored total for a paper whose TestMode is above zero.
        // Problem columns exist for the header rows, but student rows get no per-problem cells.
        // The Console lines print elapsed time and do not affect the reply.
        System.DateTime Now = System.DateTime.Now;

        string answerXml = CacheManager.GetCache_PaperProblemsXML(paperid);
        XmlDocument document = new XmlDocument();
        document.LoadXml(answerXml);
        XmlNode problemsNode = document.DocumentElement.SelectSingleNode("//PROBLEMS");

        //表头的初始化
        DataTable answers = new DataTable();
        answers.Columns.Add("小题号");
        answers.Columns.Add("学号");
        answers.Columns.Add("姓名");
        answers.Columns.Add("得分", typeof(double));

        foreach (XmlNode problemNode in problemsNode.ChildNodes)
        {
            XmlElement problemElement = (XmlElement)problemNode;
            answers.Columns.Add(problemElement.GetAttribute("INDEX"));
        }


        DataRow drIndex = answers.NewRow();
        drIndex["小题号"] = "库中题号";
        drIndex["学号"] = "";
        drIndex["姓名"] = "";
        drIndex["得分"] = 0;
        DataRow drContent = answers.NewRow();
        drContent["小题号"] = "所属章节";
        drContent["学号"] = "";
        drContent["姓名"] = "";
        drContent["得分"] = 0;
        DataRow drType = answers.NewRow();
        drType["小题号"] = "题型";
        drType["学号"] = "";
        drType["姓名"] = "";
        drType["得分"] = 0;
        DataRow drAnswers = answers.NewRow();
        drAnswers["小题号"] = "正确答案";
        drAnswers["学号"] = "";
        drAnswers["姓名"] = "";
        drAnswers["得分"] = 0;
        DataRow drManfen = answers.NewRow();
        drManfen["小题号"] = "满分";
        drManfen["学号"] = "";
        drManfen["姓名"] = "";
        drManfen["得分"] = 0;

        // dicContent keeps GetContentName results per problem ID, null results included, so a
        // repeated ID is looked up only once. IDs of 0 or less skip the lookup and show 无章节.
        Dictionary<int, int> dicIndex = new Dictionary<int, int>();
        Dictionary<int, CONTENT> dicContent = new Dictionary<int, CONTENT>();


        foreach (XmlNode problemNode in problemsNode.ChildNodes)
        {
            XmlElement problemElement = (XmlElement)problemNode;
            drIndex[problemElement.GetAttribute("INDEX")] = problemElement.GetAttribute("ID");
            // dicIndex.Add throws on a duplicate INDEX, and Convert.ToInt32 throws on a
            // non-numeric one. INDEX values must therefore be unique integers.
            dicIndex.Add(Convert.ToInt32(problemElement.GetAttribute("INDEX")), Convert.ToInt32(problemElement.GetAttribute("ID")));
            int problemID = Convert.ToInt32(problemElement.GetAttribute("ID"));
            string contentN = "无章节";
            if (problemID > 0)
            {
                if (!dicContent.ContainsKey(problemID))
                {

                    CONTENT content = PaperAnalyseManager.GetContentName(problemID);
                    dicContent.Add(problemID, content);
                    if (content != null)
                    {
                        contentN = content.Name;
                    }
                }
                else
                {
                    CONTENT content = dicContent[problemID];
                    if (content != null)
                    {
                        contentN = content.Name;
                    }
                }
            }

            drContent[problemElement.GetAttribute("INDEX")] = contentN;
            XmlElement ext =(XmlElement)problemElement.SelectSingleNode("./EXT");

            drType[((XmlElement)problemNode).GetAttribute("INDEX")] = ext.GetAttribute("FeaturePartitionName");

            string type = Convert.ToString(((XmlElement)problemNode.SelectSingleNode("./TYPE")).InnerText);
            string answer = problemElement.SelectSingleNode("./KEY").InnerText;

            string d = AnswerValiDate(problemElement, answer, type);
          

            drAnswers[problemElement.GetAttribute("INDEX")] = d;
            drManfen[problemElement.GetAttribute("INDEX")] = problemElement.GetAttribute("MARK");
        }
        answers.Rows.Add(drIndex);
        answers.Rows.Add(drContent);
        answers.Rows.Add(drType);
        answers.Rows.Add(drAnswers);
        answers.Rows.Add(drManfen);

        System.DateTime Now1 = System.DateTime.Now;
        System.TimeSpan Time = Now1 - Now;
        // TimeSpan.Milliseconds is only the millisecond component of the span, so 1.25 seconds
        // prints 250.
        System.Console.WriteLine(Time.Milliseconds);
        //用户组或指定用户下的考生
            Dictionary<string, string> studentResult = new Dictionary<string, string>();
        // studentResult maps trimmed user names to display names for the group or user filter, and
        // Add throws if two users share a trimmed name. With neither filter it stays empty.
        if (!string.IsNullOrEmpty(groupids))
        {
            List<USERINFO> users = TestPaperStudents.GetAddStudentListByPaperID(paperid, groupids);
            foreach (USERINFO user in users)
            {
                USERINFO student = user;
                studentResult.Add(student.Name.Trim(), student.ChineseName.Trim());
            }
        }
        else if (!string.IsNullOrEmpty(userIDs))
        {
            List<USERINFO> users = TestPaperStudents.GetAddStudentListByPaperIDUserIDs(paperid, userIDs);
            foreach (USERINFO user in users)
            {
                USERINFO student = user;
                studentResult.Add(student.Name.Trim(), student.ChineseName.Trim());
            }
        }
        System.DateTime Now2 = System.DateTime.Now;
        System.TimeSpan Time2 = Now2 - Now;
        System.Console.WriteLine(Time2.Milliseconds);
        //所有文件中选某个，全部考生中选
        List<Answersheet> answerSheets = PaperAnalyseManager.GetAnswerSheets(Convert.ToInt32(paperid));

        Nature.Common.Logger.Log(Logger.LEVEL.INFO, "调试Answersheet.aspx.cs", "GetAnswerSheets(paperid),数据数量，Count:" + answerSheets.Count);
        List<Answersheet> answerSheetFloat = new List<Answersheet>();
        // With arrangements selected, each arrangement's students are matched to sheets by exact
        // StudentId equal to UserName. With a group filter, only group members are kept, and only
        // sheets with non-empty Results are taken. A student in two selected arrangements is added
        // twice.
        if (!string.IsNullOrEmpty(Arrangeids))
        {
            Nature.Common.Logger.Log(Logger.LEVEL.INFO, "调试：ArrangeIDs:", Arrangeids);
            string[] ids = Arrangeids.Trim().Split(',');
            foreach (string id in ids)
            {
                List<TestStudent> testStudents = PaperAnalyseManager.GetAnswerCount(Convert.ToInt32(id));
                
                foreach (TestStudent st in testStudents)
                {
                    Answersheet answer = answerSheets.Find(delegate(Answersheet answer1)
                        { return answer1.StudentId == st.UserName; });

                    if (!string.IsNullOrEmpty(groupids))
                    {
                        //只筛选用户组人员
                        if (studentResult.ContainsKey(st.UserName))
                        {
                            if (answer != null && !string.IsNullOrEmpty(answer.Results))
                            {
                                answerSheetFloat.Add(answer);
                            }
                        }
                    }
                    else
                    {
                        if (answer != null && !string.IsNullOrEmpty(answer.Results))
                        {
                            answerSheetFloat.Add(answer);
                    }
                    else
                    {
                        Nature.Common.Logger.Log(Logger.LEVEL.INFO, "", "被过滤,st.UserName:" + st.UserName);
                    }
                }
                }
            }
        }
        else
        {
            // Without arrangements, the group filter picks the sheets of its members in
            // studentResult order. With no group filter, every sheet of the paper is listed,
            // including those with empty Results, which are only logged.
            if (!string.IsNullOrEmpty(groupids))
            {
                Nature.Common.Logger.Log(Logger.LEVEL.INFO, "调试：groupids:", groupids);
                foreach (string studentID in studentResult.Keys)
                {

                    Answersheet answer = answerSheets.Find(delegate(Answersheet answer1)
                        { return answer1.StudentId == studentID; });
                    if (answer != null && !string.IsNullOrEmpty(answer.Results))
                    {
                        answerSheetFloat.Add(answer);
                    }
                }
            }
            else
            {
                foreach (Answersheet answer in answerSheets)
                {
                    if (!string.IsNullOrEmpty(answer.Results))
                    {
                        answerSheetFloat.Add(answer);
                    }
                    else
                    {
                        Nature.Common.Logger.Log(Logger.LEVEL.INFO, "this", "studentid:" + answer.StudentId + ",answersheet.Results is null 被过滤了，暂时放弃过滤");
                        answerSheetFloat.Add(answer);
                    }
                }
            }
        }
        Nature.Common.Logger.Log(Logger.LEVEL.INFO, "调试Answersheet.aspx", "筛选：" + answerSheetFloat.Count);


        int rowIndex = 1;
        foreach (Answersheet answer in answerSheetFloat)
        {

            // LoadXml throws when Results, after ValidXmlString, is not well-formed XML. The
            // exception fails the whole request in Page_Load's catch.
            string resultXml = PaperPreviewManager.ValidXmlString(answer.Results);
            XmlDocument answerXmlDoc = new XmlDocument();
            answerXmlDoc.LoadXml(resultXml);

            //赋值
            DataRow dr = answers.NewRow();
            // Student rows carry a running number in 小题号, which the JSON loop treats as a leaf,
            // and the sheet's stored total in 得分.
            dr["小题号"] = rowIndex;
            dr["学号"] = answer.StudentId;
            dr["姓名"] = answer.StudentName;
            dr["得分"] = answer.Score;
            rowIndex++;
            answers.Rows.Add(dr);
        }

        // JSON rows for the random grid carry getScore from 得分 and the same header flags as the
        // other grids, but no problemNum cells.
        List<JsonObject> results = new List<JsonObject>();
        foreach (DataRow dr in answers.Rows)
        {
            JsonObject joFloat = new JsonObject();
            joFloat.setAttribute("guidWord", dr["小题号"]);
            joFloat.setAttribute("userID", dr["学号"]);
            joFloat.setAttribute("userName", dr["姓名"]);
            joFloat.setAttribute("getScore", dr["得分"]);

            if (dr["小题号"].ToString().Trim() == "库中题号")
            {
                joFloat.setAttribute("isLeaf", false);
            }
            else if (dr["小题号"].ToString().Trim() == "所属章节")
            {
                joFloat.setAttribute("isLeaf", false);
                joFloat.setAttribute("isContent", true);
            }
            else if (dr["小题号"].ToString().Trim() == "题型")
            {
                joFloat.setAttribute("isLeaf", false);
                joFloat.setAttribute("isType", true);
            }
            else if (dr["小题号"].ToString().Trim() == "正确答案")
            {
                joFloat.setAttribute("isLeaf", false);
                joFloat.setAttribute("isAnswer", true);
            }
            else if (dr["小题号"].ToString().Trim() == "满分")
            {
                joFloat.setAttribute("isLeaf", false);
                joFloat.setAttribute("isFullScore", true);
            }
            else
                joFloat.setAttribute("isLeaf", true);


            results.Add(joFloat);
        }
        Nature.Common.Logger.Log(Logger.LEVEL.INFO, "调试Answersheet.aspx.cs", answers.Rows.Count.ToString());
        //给统计专用
        Session["AnswerList"] = answers;
        // Statistics use a copy without the five header rows. Deleting from index 4 down to 0
        // keeps each lower index pointing at the row intended, and the sorted view then yields
        // only student rows, highest total first.
        DataTable answersForStat = answers.Copy();
        for (int i = 4; i >= 0; i--)
        {
            answersForStat.Rows[i].Delete();
        }
        answersForStat.DefaultView.Sort = "得分 DESC";
        answersForStat = answersForStat.DefaultView.ToTable();
        StatProblemsData_Random(paperid, answersForStat, answerSheetFloat);
        JsonObject jo = new JsonObject();
        // totalCount counts the header rows plus the student rows.
        jo.setAttribute("totalCount", answers.Rows.Count);
        jo.setAttribute("data", results.ToArray());
        System.DateTime Now3 = System.DateTime.Now;
        System.TimeSpan Time3 = Now3 - Now;
        System.Console.WriteLine(Time3.Milliseconds);
        Response.Write(jo.ToString());
    }

    private DataTable StatProblemsData_Random(int paperID, DataTable table_scores, List<Answersheet> answersheets)
    {

        // Computes per-problem figures for a random paper from rows of table_Answers: attempts,
        // summed score ratios, high- and low-group counts and option counts. From these it derives
        // difficulty, discrimination and option rates. table_Answers and table_PK are created here
        // with no rows and put in Session as Table_Answers and Table_PartitionStat.
        DataTable table_Answers = new DataTable();
        table_Answers.Columns.Add("PaperID", typeof(int));
        table_Answers.Columns.Add("StudentUserID", typeof(string));
        table_Answers.Columns.Add("StudentUserName", typeof(string));
        table_Answers.Columns.Add("ProblemID", typeof(int));
        table_Answers.Columns.Add("score", typeof(double));
        table_Answers.Columns.Add("getscore", typeof(double));
        table_Answers.Columns.Add("TYPE", typeof(int));
        table_Answers.Columns.Add("Value", typeof(string));

        DataTable table_PK = new DataTable();
        table_PK.Columns.Add("PaperID", typeof(int));
        table_PK.Columns.Add("StudentUserID", typeof(int));
        table_PK.Columns.Add("StudentUserName", typeof(string));
        table_PK.Columns.Add("TypeID", typeof(int));
        table_PK.Columns.Add("ID", typeof(int));
        table_PK.Columns.Add("Name", typeof(string));
        table_PK.Columns.Add("FullScore", typeof(decimal));
        table_PK.Columns.Add("GetScore", typeof(decimal));

        int rowNum = table_scores.Rows.Count;//有效人数	

        List<string> userName_Up27 = new List<string>();
        List<string> userName_Down27 = new List<string>();
        // The high and low groups are the first and last 23% of table_scores by row order, which
        // the caller sorts by 得分 descending. For example, 40 rows give Math.Round(9.2) = 9 student
        // IDs at each end.
        int floatNum = Convert.ToInt32(Math.Round(rowNum * 0.23, 0));
        for (int i = 0; i < floatNum; i++)
        {
            userName_Up27.Add(table_scores.Rows[i]["学号"].ToString());
            userName_Down27.Add(table_scores.Rows[rowNum - i - 1]["学号"].ToString());
        }
        //所有选项
        List<string> optionCounts = new List<string>();
        // Options A to E always get rate columns. Other letters are added when an answer row names
        // them.
        optionCounts.Add("A");
        optionCounts.Add("B");
        optionCounts.Add("C");
        optionCounts.Add("D");
        optionCounts.Add("E");

        Session["Table_Answers"] = table_Answers;
        Session["Table_PartitionStat"] = table_PK;

        //统计用的datatable
        DataTable table_Problems = new DataTable();
        table_Problems.Columns.Add("题号", typeof(int));
        table_Problems.Columns.Add("抽取次数", typeof(int)).DefaultValue = 0;
        table_Problems.Columns.Add("正答人数", typeof(double)).DefaultValue = 0;
        table_Problems.Columns.Add("高分组次数", typeof(int)).DefaultValue = 0;
        table_Problems.Columns.Add("累计高分组正确率", typeof(double)).DefaultValue = 0;
        table_Problems.Columns.Add("低分组次数", typeof(int)).DefaultValue = 0;
        table_Problems.Columns.Add("累计低分组正确率", typeof(double)).DefaultValue = 0;
        table_Problems.Columns.Add("难度", typeof(double));
        table_Problems.Columns.Add("区分度", typeof(double));
        table_Problems.Columns.Add("选A数", typeof(int)).DefaultValue = 0;
        table_Problems.Columns.Add("选A率", typeof(double));
        table_Problems.Columns.Add("选B数", typeof(int)).DefaultValue = 0;
        table_Problems.Columns.Add("选B率", typeof(double));
        table_Problems.Columns.Add("选C数", typeof(int)).DefaultValue = 0;
        table_Problems.Columns.Add("选C率", typeof(double));
        table_Problems.Columns.Add("选D数", typeof(int)).DefaultValue = 0;
        table_Problems.Columns.Add("选D率", typeof(double));
        table_Problems.Columns.Add("选E数", typeof(int)).DefaultValue = 0;
        table_Problems.Columns.Add("选E率", typeof(double));
        table_Problems.Columns.Add("未选数", typeof(int)).DefaultValue = 0;
        table_Problems.Columns.Add("未选率", typeof(double));

        foreach (DataRow drAnswer in table_Answers.Rows)
        {
            // Each answer row adds one attempt to its problem's statistics row, which is created
            // the first time the problem is seen. It also adds getScore / score as a fraction of
            // correctness, so 1.5 of 2 adds 0.75 to 正答人数.
            DataRow[] found = table_Problems.Select("题号=" + drAnswer["ProblemID"].ToString());
            DataRow drProblem = null;
            if (found.Length > 0)
            {
                drProblem = found[0];
            }
            else
            {
                drProblem = table_Problems.NewRow();
                drProblem["题号"] = drAnswer["ProblemID"].ToString();
                table_Problems.Rows.Add(drProblem);
            }
            drProblem["抽取次数"] = Convert.ToInt32(drProblem["抽取次数"]) + 1;
            double rightRatio = Convert.ToDouble(drAnswer["getScore"]) / Convert.ToDouble(drAnswer["score"]);
            drProblem["正答人数"] = Convert.ToDouble(drProblem["正答人数"]) + rightRatio;
            if (userName_Up27.Contains(drAnswer["StudentUserName"].ToString()))
            {
                drProblem["高分组次数"] = Convert.ToInt32(drProblem["高分组次数"]) + 1;
                drProblem["累计高分组正确率"] = Convert.ToDouble(drProblem["累计高分组正确率"]) + rightRatio;
            }
            if (userName_Down27.Contains(drAnswer["StudentUserName"].ToString()))
            {
                drProblem["低分组次数"] = Convert.ToInt32(drProblem["低分组次数"]) + 1;
                drProblem["累计低分组正确率"] = Convert.ToDouble(drProblem["累计低分组正确率"]) + rightRatio;
            }
            // Option counts are kept for TYPE 4, 5 and 2 only. A value is a comma-separated list
            // of choices given either as indexes 0..4 or as letters A..E. Any other digit string
            // becomes a letter counted from 65, so '5' becomes F, and a new letter gets its own
            // count and rate columns. An empty value counts as unanswered.
            if (drAnswer["Type"].ToString() == "4" || drAnswer["Type"].ToString() == "5" || drAnswer["Type"].ToString() == "2")
            {
                string value = drAnswer["Value"].ToString();
                if (!string.IsNullOrEmpty(value))
                {
                    string[] choices = value.Split(',');
                    foreach (string choice in choices)
                    {
                        if ("0".Equals(choice) || "A".Equals(choice))
                        {
                            drProblem["选A数"] = Convert.ToInt32(drProblem["选A数"]) + 1;
                        }
                        else if ("1".Equals(choice) || "B".Equals(choice))
                        {
                            drProblem["选B数"] = Convert.ToInt32(drProblem["选B数"]) + 1;
                        }
                        else if ("2".Equals(choice) || "C".Equals(choice))
                        {
                            drProblem["选C数"] = Convert.ToInt32(drProblem["选C数"]) + 1;
                        }
                        else if ("3".Equals(choice) || "D".Equals(choice))
                        {
                            drProblem["选D数"] = Convert.ToInt32(drProblem["选D数"]) + 1;
                        }
                        else if ("4".Equals(choice) || "E".Equals(choice))
                        {
                            drProblem["选E数"] = Convert.ToInt32(drProblem["选E数"]) + 1;
                        }
                        else
                        {
                            string option = choice;
                            if (char.IsDigit(choice[0]))
                            {
                                option = Convert.ToChar(65 + Convert.ToInt32(choice)).ToString();
                            }
                            if (!optionCounts.Contains(option))
                            {
                                optionCounts.Add(option);
                                if (!table_Problems.Columns.Contains(string.Format("选{0}数", option)))
                                {
                                    table_Problems.Columns.Add(string.Format("选{0}数", option), typeof(int)).DefaultValue = 0;
                                    table_Problems.Columns.Add(string.Format("选{0}率", option), typeof(double)).DefaultValue = 0;
                                }
                            }
                            drProblem[string.Format("选{0}数", option)] = Convert.ToInt32(DBUtil.DB2Value(drProblem[string.Format("选{0}数", option)], 0)) + 1;
                            Nature.Common.Logger.Log(Logger.LEVEL.WARN, "输出", "选" + option + "数：" + drProblem[string.Format("选{0}数", option)]);
                        }
                    }
                }
                else
                {
                    drProblem["未选数"] = Convert.ToInt32(drProblem["未选数"]) + 1;
                }
            }
        }

        // Difficulty is the mean correctness ratio per attempt. Discrimination is the mean ratio
        // in the high group minus that in the low group: ratios summing 7.2 over 9 high attempts
        // and 2.7 over 9 low attempts give 0.8 - 0.3 = 0.5. Rates divide each count by the
        // attempts, and options nobody chose get 0.
        foreach (DataRow drProblem in table_Problems.Rows)
        {
            if (Convert.ToDouble(drProblem["抽取次数"]) > 0d)
            {
                drProblem["难度"] = Convert.ToDouble(drProblem["正答人数"]) / Convert.ToDouble(drProblem["抽取次数"]);
            }
            if (Convert.ToDouble(drProblem["高分组次数"]) > 0d && Convert.ToDouble(drProblem["低分组次数"]) > 0d)
            {
                drProblem["区分度"] = Convert.ToDouble(drProblem["累计高分组正确率"]) / Convert.ToDouble(drProblem["高分组次数"]) - Convert.ToDouble(drProblem["累计低分组正确率"]) / Convert.ToDouble(drProblem["低分组次数"]);
            }
            if (Convert.ToDouble(drProblem["选A数"]) > 0d)
            {
                drProblem["选A率"] = Convert.ToDouble(drProblem["选A数"]) / Convert.ToDouble(drProblem["抽取次数"]);
            }
            if (Convert.ToDouble(drProblem["选B数"]) > 0d)
            {
                drProblem["选B率"] = Convert.ToDouble(drProblem["选B数"]) / Convert.ToDouble(drProblem["抽取次数"]);
            }
            if (Convert.ToDouble(drProblem["选C数"]) > 0d)
            {
                drProblem["选C率"] = Convert.ToDouble(drProblem["选C数"]) / Convert.ToDouble(drProblem["抽取次数"]);
            }
            if (Convert.ToDouble(drProblem["选D数"]) > 0d)
            {
                drProblem["选D率"] = Convert.ToDouble(drProblem["选D数"]) / Convert.ToDouble(drProblem["抽取次数"]);
            }
            if (Convert.ToDouble(drProblem["选E数"]) > 0d)
            {
                drProblem["选E率"] = Convert.ToDouble(drProblem["选E数"]) / Convert.ToDouble(drProblem["抽取次数"]);
            }
            foreach (string option in optionCounts)
            {
                if (Convert.ToDouble(DBUtil.DB2Value(drProblem["选" + option + "数"], 0)) > 0d)
                {
                    drProblem["选" + option + "率"] = Convert.ToDouble(drProblem["选" + option + "数"]) / Convert.ToDouble(drProblem["抽取次数"]);
                }
                else
                {
                    drProblem["选" + option + "率"] = 0;
                    drProblem["选" + option + "数"] = 0;
                }
            }
        }
        // OptionCount is replaced by this list: A to E first, then any added letters in the order
        // they were found.
        Session["OptionCount"] = optionCounts;
        Session["Table_StatProblems"] = table_Problems;
        return table_Answers;
    }

    /// <summary>
    /// 根据试卷和筛选条件，获得学生作答列表
    /// </summary>
    private void GetStudentPaperList(int paperid,string Arrangeids,string groupids,string userIDs)
    {
      
        // Builds the full grid for a fixed paper. Header rows come from the paper XML, then one
        // row per selected sheet holds each problem's answer converted by AnswerValiDate. Totals
        // are recomputed from the grid, the JSON rows are written, and StatProblemsData runs on a
        // copy sorted by the new totals.
        System.DateTime Now = System.DateTime.Now;

        string answerXml = CacheManager.GetCache_PaperProblemsXML(paperid);
        XmlDocument document = new XmlDocument();
        document.LoadXml(answerXml);
        XmlNode problemsNode = document.DocumentElement.SelectSingleNode("//PROBLEMS");

        //表头的初始化
        DataTable answers = new DataTable();
        answers.Columns.Add("小题号");
        // The extra 用户组 column moves problem columns to index 5. Later loops detect it by name and
        // set indexStart to 5.
        answers.Columns.Add("用户组");
        answers.Columns.Add("学号");
        answers.Columns.Add("姓名");
        answers.Columns.Add("得分", typeof(double));

        // isRandomPaper is read through TestSettingManager rather than the cached setting the
        // caller used, and totals are recomputed only when it is false.
        TestSetting ts = TestSettingManager.GetTestSetting(paperid);
        bool isRandomPaper = ts.TestMode > 0;


        foreach (XmlNode problemNode in problemsNode.ChildNodes)
        {
            XmlElement problemElement = (XmlElement)problemNode;
            answers.Columns.Add(problemElement.GetAttribute("INDEX"));
        }

        //试题顺序
        DataRow drIndex = answers.NewRow();
        drIndex["小题号"] = "库中题号";
        drIndex["学号"] = "";
        drIndex["姓名"] = "";
        drIndex["得分"] = 0;
        DataRow drContent = answers.NewRow();
        drContent["小题号"] = "所属章节"; 
        drContent["学号"] = "";
        drContent["姓名"] = "";
        drContent["得分"] = 0;
        DataRow drType = answers.NewRow();
        drType["小题号"] = "题型";
        drType["学号"] = "";
        drType["姓名"] = "";
        drType["得分"] = 0;
        DataRow drAnswers = answers.NewRow();
        drAnswers["小题号"] = "正确答案";
        drAnswers["学号"] = "";
        drAnswers["姓名"] = "";
        drAnswers["得分"] = 0;
        DataRow drManfen = answers.NewRow();
        drManfen["小题号"] = "满分";
        drManfen["学号"] = "";
        drManfen["姓名"] = "";
        drManfen["得分"] = 0;

        Dictionary<int, int> dicIndex = new Dictionary<int, int>();
        // dicIndex maps each INDEX to its problem ID. It is used later to find a student's PR
        // element for each grid column, so INDEX values must be unique integers.
        foreach (XmlNode problemNode in problemsNode.ChildNodes)
        {
            XmlElement problemElement = (XmlElement)problemNode;
            drIndex[problemElement.GetAttribute("INDEX")] = problemElement.GetAttribute("ID");
            dicIndex.Add(Convert.ToInt32(problemElement.GetAttribute("INDEX")), Convert.ToInt32(problemElement.GetAttribute("ID")));

            int problemID = Convert.ToInt32(problemElement.GetAttribute("ID"));
            CONTENT content = PaperAnalyseManager.GetContentName(problemID);
            if (content == null)
            {
                drContent[problemElement.GetAttribute("INDEX")] = "无章节";
            }
            else
                drContent[problemElement.GetAttribute("INDEX")] = content.Name;
            XmlElement ext = (XmlElement)problemElement.SelectSingleNode("./EXT");

            drType[((XmlElement)problemNode).GetAttribute("INDEX")] = Convert.ToString(ext.GetAttribute("FeaturePartitionName"));

            string type = Convert.ToString(((XmlElement)problemNode.SelectSingleNode("./TYPE")).InnerText);
            string answer = problemElement.SelectSingleNode("./KEY").InnerText;

            string d = AnswerValiDate(problemElement, answer, type);
            drAnswers[problemElement.GetAttribute("INDEX")] = d;
            drManfen[problemElement.GetAttribute("INDEX")] = problemElement.GetAttribute("MARK");


        }
        answers.Rows.Add(drIndex);
        answers.Rows.Add(drContent);
        answers.Rows.Add(drType);
        answers.Rows.Add(drAnswers);
        answers.Rows.Add(drManfen);
        System.DateTime Now1 = System.DateTime.Now;
        System.TimeSpan Time = Now1 - Now;
        System.Console.WriteLine(Time.Milliseconds);
        //用户组或指定用户下的考生
            Dictionary<string, string> studentResult = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(groupids))
        {
                List<USERINFO> users = TestPaperStudents.GetAddStudentListByPaperID(paperid, groupids);
                foreach (USERINFO user in users)
                {
                    USERINFO student = user;
                    studentResult.Add(student.Name.Trim(), student.ChineseName.Trim());
                }
        }
        else if (!string.IsNullOrEmpty(userIDs))
        {
                List<USERINFO> users = TestPaperStudents.GetAddStudentListByPaperIDUserIDs(paperid, userIDs);
                foreach (USERINFO user in users)
                {
                    USERINFO student = user;
                    studentResult.Add(student.Name.Trim(), student.ChineseName.Trim());
                }
        }
        System.DateTime Now2 = System.DateTime.Now;
        System.TimeSpan Time2 = Now2 - Now;
        System.Console.WriteLine(Time2.Milliseconds);
        //所有文件中选某个，全部考生中选
        List<Answersheet> answerSheets = PaperAnalyseManager.GetAnswerSheets(Convert.ToInt32(paperid));
        List<Answersheet> answerSheetFloat = new List<Answersheet>();
        if (!string.IsNullOrEmpty(Arrangeids))
        {
            string[] ids = Arrangeids.Trim().Split(',');
            foreach (string id in ids)
            {
                List<TestStudent> testStudents = PaperAnalyseManager.GetAnswerCount(Convert.ToInt32(id));
                
                foreach (TestStudent st in testStudents)
                {

                    Answersheet answer = answerSheets.Find(delegate(Answersheet answer1) { return answer1.StudentId == st.UserName; });

                    // When a group or a user list is in effect, only students present in
                    // studentResult are kept. In every case a sheet needs non-empty Results, and a
                    // student listed in two selected arrangements is added twice.
                    if (!string.IsNullOrEmpty(groupids) || !string.IsNullOrEmpty(userIDs))
                    {
                        if (studentResult.ContainsKey(st.UserName))
                        {
                                if (answer != null && !string.IsNullOrEmpty(answer.Results))
                                {
                                    answerSheetFloat.Add(answer);
                                }
                        }
                    }
                    else
                    {
                            if (answer != null && !string.IsNullOrEmpty(answer.Results))
                            {
                                answerSheetFloat.Add(answer);
                            }
                    }
                }
            }
        }
        else
        {
            // Without arrangements, the filter list decides which sheets are shown, in
            // studentResult order. With no filter, every sheet with non-empty Results is shown in
            // the order GetAnswerSheets returned them.
            if (!string.IsNullOrEmpty(groupids) || !string.IsNullOrEmpty(userIDs))
            {
                foreach (string studentID in studentResult.Keys)
                {
                    Answersheet answer = answerSheets.Find(delegate(Answersheet answer1) { return answer1.StudentId == studentID; });
                        if (answer != null && !string.IsNullOrEmpty(answer.Results))
                        {
                            answerSheetFloat.Add(answer);
                        }
                }
            }
            else
            {
                foreach (Answersheet answer in answerSheets)
                {
                        if (!string.IsNullOrEmpty(answer.Results))
                        {
                            answerSheetFloat.Add(answer);
                        }
                }
            }
        }
        int rowIndex = 1;
        foreach (Answersheet answer in answerSheetFloat)
        {

            string resultXml = PaperPreviewManager.ValidXmlString(answer.Results);
            XmlDocument answerXmlDoc = new XmlDocument();
            answerXmlDoc.LoadXml(resultXml);
            // The result XML must contain a PRESULT element, and its children drive the
            // per-problem loop that follows.
            XmlNode resultNode = answerXmlDoc.DocumentElement.SelectSingleNode("//PRESULT");

            //赋值
            DataRow dr = answers.NewRow();
            dr["小题号"] = rowIndex;
            dr["用户组"] =GROUPUSERManager.GetGroupNames(USERManager.GetUserID(answer.StudentId), true);
            dr["学号"] = answer.StudentId;
            dr["姓名"] = answer.StudentName;
            dr["得分"] = answer.Score;
            int i = 1;
            // Each PRESULT child advances i, the grid position from 1. The PR for position i is
            // then found anywhere in the document by the problem ID that dicIndex gives for INDEX
            // i. Children beyond the problem count are ignored, and a missing PR leaves pNode
            // null. For example, with dicIndex {1: 305, 2: 311}, a PR with PID 311, TYPE 4 and
            // MAIN 2 puts C in column 2.
            foreach (XmlNode prNode in resultNode.ChildNodes)
            {
                if (i < problemsNode.ChildNodes.Count + 1)
                {
                    int PID = dicIndex[i];
                    XmlElement pNode = (XmlElement)(resultNode.SelectSingleNode("//PR[@PID=" + PID + "]"));
                    String type = pNode.GetAttribute("TYPE");

                    string answer_new = pNode.SelectSingleNode("ANSWER/MAIN").InnerText;
                    string d = AnswerValiDate(pNode, answer_new, type);

                    dr[i.ToString()] = d;
                }
                i++;
            }
            rowIndex++;

            answers.Rows.Add(dr);
        }

        List<JsonObject> results = new List<JsonObject>();

        double score1 = 0;
        int correctAnswerRow1 = 0;
        int fullScoreRow1 = 0;
        int studentCount1 = 0;

        int rowIndex1 = 0;
        string libProIndex = string.Empty;

        List<string> optionFilter = new List<string>();

        // indexStart is 5 for this table because it has the 用户组 column.
        int indexStart=4;
        if(answers.Columns.Contains("用户组"))
        {
            indexStart = 5;
        }
        // This pass finds the header rows and collects library IDs from the 库中题号 row. For a
        // non-random paper it also recomputes each student's total: an exact trimmed match with
        // the correct answer earns the 满分 value, and a column without a correct answer adds the
        // cell as a number, which must then parse. For example, C under correct C (full 2) plus 4
        // in a score column gives 6.
        foreach (DataRow dr in answers.Rows)
        {
            JsonObject joFloat = new JsonObject();
            joFloat.setAttribute("guidWord", dr["小题号"]);
            joFloat.setAttribute("userID", dr["学号"]);
            // Group names are looked up again for every row, including header rows whose 学号 is
            // empty.
            int gid=USERManager.GetUserID( dr["学号"].ToString() );
            string gName=GROUPUSERManager.GetGroupNames(gid);
            joFloat.setAttribute("group", gName);
            joFloat.setAttribute("userName", dr["姓名"]);
            if (dr["小题号"].ToString().Trim()=="库中题号")
            {
                for(int i=indexStart;i<answers.Columns.Count;i++)
                {                    
                    libProIndex += dr[answers.Columns[i].ColumnName].ToString() + ",";                    
                }
                libProIndex = libProIndex.Substring(0, libProIndex.Length - 1);
            }
            if (dr["小题号"].ToString().Trim().Split('(')[0] == "正确答案")
            {
                correctAnswerRow1 = rowIndex1;
            }
            if (dr["小题号"].ToString().Trim().Split('(')[0] == "满分")
            {
                fullScoreRow1 = rowIndex1;
            }
            score1 = 0;
            //小题号学号姓名保有一个不为空，才处理得分，否则要么为标题行，要么为外键行，均不用处理
            if (!string.IsNullOrEmpty(dr["学号"].ToString()) || !string.IsNullOrEmpty(dr["姓名"].ToString()))
            {
                studentCount1++;
                if(!isRandomPaper)
                {
                    int colIndex1 = 0;
                    foreach (DataColumn dc in answers.Columns)
                    {
                        if(colIndex1>=indexStart)
                        {
                            string indexRow=dr[dc.ColumnName].ToString().Trim().ToUpper();
                            if(!string.IsNullOrEmpty( answers.Rows[correctAnswerRow1][dc.ColumnName].ToString().Trim()))
                            {                              
                                if(answers.Rows[correctAnswerRow1][dc.ColumnName].ToString().Trim()==dr[dc.ColumnName].ToString().Trim())
                                {
                                    score1 += double.Parse(answers.Rows[fullScoreRow1][dc.ColumnName].ToString());
                                }  
                                // Option letters are collected only from columns that have a
                                // correct answer, taking each character of the upper-cased answer
                                // once.
                                foreach(char c in indexRow)
                                {
                                    if (!optionFilter.Contains(c.ToString()))
                                    {
                                        optionFilter.Add(c.ToString());
                                    } 
                                }                              
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(dr[dc.ColumnName].ToString()))
                                {
                                    score1 += 0;
                                }
                                else
                                    score1 += double.Parse(dr[dc.ColumnName].ToString());                                
                            }
                        }
                        colIndex1++;
                    }
                }
                else
                {
                    joFloat.setAttribute("getScore", dr["得分"].ToString());
                }
                joFloat.setAttribute("getScore", score1);
            }

            rowIndex1++;
            // Every row's 得分 is set to score1, and score1 is 0 for header rows.
            dr["得分"] = score1;

            foreach (XmlNode problemNode in problemsNode.ChildNodes)
            {
                XmlElement problemElement = (XmlElement)problemNode;
                joFloat.setAttribute("problemNum_" + problemElement.GetAttribute("INDEX"), dr[problemElement.GetAttribute("INDEX")]);
            }

            if (dr["小题号"].ToString().Trim() == "库中题号")
            {
                joFloat.setAttribute("isLeaf", false);
            }
            else if (dr["小题号"].ToString().Trim() == "所属章节")
            {
                joFloat.setAttribute("isLeaf", false);
                joFloat.setAttribute("isContent", true);
            }
            else if (dr["小题号"].ToString().Trim() == "题型")
            {
                joFloat.setAttribute("isLeaf", false);
                joFloat.setAttribute("isType", true);
            }
            else if (dr["小题号"].ToString().Trim() == "正确答案")
            {
                joFloat.setAttribute("isLeaf", false);
                joFloat.setAttribute("isAnswer", true);
            }
            else if (dr["小题号"].ToString().Trim() == "满分")
            {
                joFloat.setAttribute("isLeaf", false);
                joFloat.setAttribute("isFullScore", true);
            }
            else
                joFloat.setAttribute("isLeaf", true);

            results.Add(joFloat);
        }
        optionFilter.Sort();
        Session["OptionCount"] = optionFilter;
        //给统计专用
        Session["AnswerList"] = answers;
        // Sorting by 得分 descending puts the highest totals first in the copy made next, which
        // StatProblemsData splits into groups by row order. The table in Session keeps its own row
        // order.
        answers.DefaultView.Sort = "得分 DESC";

        // Features for the paper's library problem IDs supply the historic difficulty,
        // discrimination and times that StatProblemsData reports next to the new values.
        DataTable dtChosenPro = PaperAnalyseManager.GetFeaturesByProblemIDs(libProIndex);
        PaperAnalyseManager.GetFeaturebyProblemids(libProIndex);
        DataTable answersForStat = answers.DefaultView.ToTable();

        StatProblemsData(answersForStat, studentCount1, dtChosenPro);
        JsonObject jo = new JsonObject();
        jo.setAttribute("totalCount", answers.Rows.Count);
        jo.setAttribute("data", results.ToArray());
        System.DateTime Now3 = System.DateTime.Now;
        System.TimeSpan Time3 = Now3 - Now;
        System.Console.WriteLine(Time3.Milliseconds);
        Response.Write(jo.ToString());
    }
    private string AnswerValiDate(XmlElement AsubNode, string key, string type)
    {

        // Converts a stored key or answer into comparable text. For TYPE 4, a single option index
        // becomes a letter counted from A (65), so '2' gives C. For TYPE 5, a comma list becomes
        // joined letters, so '0,2,' gives AC with empty pieces skipped. TYPE 6 accepts either
        // form. Any other type returns the SCORE attribute of the element's RESULT child, or an
        // empty string when there is no RESULT.
        int Area = 65;
        string AnswerChoices = String.Empty;
        // The text undefined is treated as no answer and gives an empty result for the choice
        // types.
        if (key == "undefined")
        {
            key = "";
        }

        if (type.Equals("4"))
        {
            if (key.Trim() == "")
            {
                AnswerChoices = "";
            }
            else
            {


                // int.Parse throws on a non-integer key, so choice keys must be plain option
                // indexes.
                AnswerChoices = Convert.ToString(Convert.ToChar(Area + int.Parse(key)));
            }
        }
        else if (type.Equals("5"))
        {
            if (string.IsNullOrEmpty(key))
            {
                AnswerChoices = "";
            }
            else
            {
                string[] AnswerPieces = key.Trim().Split(',');
                for (int m = 0; m < AnswerPieces.Length; m++)
                {
                    if (!string.IsNullOrEmpty(AnswerPieces[m]))
                    {
                        AnswerChoices += (Convert.ToString(Convert.ToChar((Area + int.Parse(AnswerPieces[m])))));
                    }
                }

            }
        }

        else if (type.Equals("6"))
        {
            if (key.Contains(","))
            {
                string[] AnswerPieces = key.Trim().Split(',');
                for (int m = 0; m < AnswerPieces.Length; m++)
                {
                    if (!string.IsNullOrEmpty(AnswerPieces[m]))
                    {
                        AnswerChoices += (Convert.ToString(Convert.ToChar((Area + int.Parse(AnswerPieces[m])))));
                    }
                }
            }
            else
            {
                if (key.Trim() == "")
                {
                    AnswerChoices = "";
                }
                else
                {
                    AnswerChoices = Convert.ToString(Convert.ToChar(Area + int.Parse(key)));
                }
            }
        }

        else if (type.Trim() == "8" || type.Trim() == "9")
        {
                    // TYPE 8 and 9 take the same path as any other non-choice type. They read the
                    // SCORE attribute of the RESULT child, which must exist whenever RESULT does.
                    XmlNode ResultNode = AsubNode.SelectSingleNode("./RESULT");
                    if (ResultNode != null)
                    {

                        AnswerChoices = ResultNode.Attributes["SCORE"].Value;

                    }
        }
        else
        {
                XmlNode ResultNode = AsubNode.SelectSingleNode("./RESULT");
                if (ResultNode != null)
                {

                    AnswerChoices = ResultNode.Attributes["SCORE"].Value;

                }
        }
        return AnswerChoices;
    }

    private DataTable GetStudentAswerInfo(string title,string stores)
    {
        // Turns the posted grid JSON into a table with 小题号, 学号, 姓名, a numeric 得分 left empty, and
        // problem columns named 1..totaNum. totaNum comes from Session, where getHandWritingList
        // sets it, and unboxing a missing value throws.
        DataTable answers = new DataTable();
        answers.Columns.Add("小题号");
        answers.Columns.Add("学号");
        answers.Columns.Add("姓名");
        answers.Columns.Add("得分", typeof(double));

        int number = (int)Session["totaNum"];

        string[] titlesName=title.Split(',');
        for (int i = 1; i <= number; i++)
        {
            answers.Columns.Add(i.ToString());
        }

        DataRow dr = null;

        // Only the text between the first '[' and the next ']' is parsed, so the posted store must
        // hold one flat JSON array of row objects. For example, '{rows:[{..},{..}]}' gives
        // '[{..},{..}]'. A ']' inside a cell value would end the array early.
        string Value_new = stores.Split('[')[1];
        string new_string = "[" + Value_new.Split(']')[0] + "]";


        JsonArray ja = new JsonArray();
        JsonTextParser jtp = new JsonTextParser();
        ja = (JsonArray)jtp.Parse(new_string);

        foreach (object item in ja.Items)
        {
            dr = answers.NewRow();

            JsonObject jo = (JsonObject)item;
            System.Collections.Generic.Dictionary<string, object>.KeyCollection keyColl = jo.Keys;

            string zz = string.Empty;

            // A row without guidWord keeps a DBNull 小题号. A missing userID or userName becomes an
            // empty string, which later passes read as a non-student row.
            if (jo.ContainsKey("guidWord"))
            {
                dr["小题号"] = jo.getAttribute("guidWord").ToString();
            }

            if (jo.ContainsKey("userID"))
            {
                dr["学号"] = jo.getAttribute("userID").ToString();
            }
            else
            {
                dr["学号"] = "";
            }
            if (jo.ContainsKey("userName"))
            {

                dr["姓名"] = jo.getAttribute("userName").ToString();
            }
            else
            {
                dr["姓名"] = "";
            }
            // Every key from problemNum_1 to problemNum_totaNum is read, so each posted row must
            // carry one for every column.
            for (int i = 1; i <= number; i++)
            {
                dr[i.ToString()] = jo.getAttribute("problemNum_" + i).ToString();
            }

            answers.Rows.Add(dr);
        }

        return answers;

    }
    /// <summary>
    /// 按题统计得分、难度、区分度及各选项在高、中、低分组中的分布
    /// </summary>
    private DataTable StatProblemsData(DataTable answerSheet, int studentCount, DataTable dtFeatures)
    {

        // Header rows are located by their 小题号 text. A missing one leaves its index at 0, the
        // first row of the sorted table.
        int problemIndexRow = 0;
        int correctAnswerRow = 0;
        //获取满分的行号
        int fullScoreRow = 0;
        int rowIndex = 0;
        foreach (DataRow dr in answerSheet.Rows)
        {
            if (dr["小题号"].ToString().Trim() == "库中题号")
            {
               
                problemIndexRow = rowIndex;

            }
            if (dr["小题号"].ToString().Trim().Split('(')[0] == "正确答案")
            {
                correctAnswerRow = rowIndex;
            }
            if (dr["小题号"].ToString().Trim().Split('(')[0] == "满分")
            {
                fullScoreRow = rowIndex;
            }
            rowIndex++;
        }
        DataTable drStats = new DataTable();
        drStats.Columns.Add("Index", typeof(int));
        drStats.Columns.Add("小题号", typeof(string));
        drStats.Columns.Add("标准答案");

        drStats.Columns.Add("满分", typeof(double));
        drStats.Columns.Add("平均得分", typeof(double));
        drStats.Columns.Add("原难度", typeof(double));
        drStats.Columns.Add("实难度", typeof(double));
        drStats.Columns.Add("原区分度", typeof(double));
        drStats.Columns.Add("实区分度", typeof(double));
        drStats.Columns.Add("考核次数", typeof(int));

        // OptionCount must already be in Session; saveHandWrtingStore and GetStudentPaperList set
        // it just before calling. Each option gets rate, count and average-total columns, and
        // blank answers get the 未选 columns.
        List<string> optionCounts;       
        optionCounts=(List<string> )Session["OptionCount"];

        for (int i = 0; i < optionCounts.Count; i++)
        {
            drStats.Columns.Add("选" + optionCounts[i] + "率");
            drStats.Columns.Add("选" + optionCounts[i] + "数");
            drStats.Columns.Add("平均分" + optionCounts[i]);
        }
        drStats.Columns.Add("未选率");
        drStats.Columns.Add("未选数");
        drStats.Columns.Add("平均分");
        
        drStats.Columns.Add("答对总分均数");
        drStats.Columns.Add("答错总分均数");
        drStats.Columns.Add("高分组");
        drStats.Columns.Add("低分组");
        drStats.Columns.Add("中分组");

        // The high and low groups each take 27% of the students by row order. For 40 students,
        // Math.Round(10.8) = 11, so studentNum 1 to 11 form the high group and studentNum 30 to 40
        // the low group, since there studentCount < floatNum + studentNum. The middle group holds
        // the other 18.
        int floatNum = (int)Math.Round(studentCount * 0.27, 0);
        PaperAnalyse pa = new PaperAnalyse();

        int indexStart = 4;
        if (answerSheet.Columns.Contains("用户组"))
        {
            indexStart = 5;
        }
        // One statistics row and one option table are built for each problem column, starting
        // after the fixed columns.
        for (int i = indexStart; i < answerSheet.Columns.Count; i++)
        {
            DataTable table_contain = new DataTable();
            table_contain.Columns.Add("空");
            for (int j = 0; j < optionCounts.Count; j++)
            {
                table_contain.Columns.Add("选" + optionCounts[j] + "率");
                table_contain.Columns.Add("选" + optionCounts[j] + "数");
            }
            table_contain.Columns.Add("未选率");
            table_contain.Columns.Add("未选数");

            DataRow row = null;

            DataRow drItem = drStats.NewRow();
            drItem["Index"] = i - indexStart + 1;
            drItem["小题号"] = answerSheet.Rows[problemIndexRow][i];
            drItem["标准答案"] = answerSheet.Rows[correctAnswerRow][i];

            // A blank or DBNull full score is taken as 0. The ratios computed later then divide by
            // zero and yield NaN or Infinity rather than throwing.
            drItem["满分"] = !(answerSheet.Rows[fullScoreRow][i].ToString() == "" || answerSheet.Rows[fullScoreRow][i] == DBNull.Value) ? Convert.ToDouble(answerSheet.Rows[fullScoreRow][i]) : 0;

            int studentNum = 0;
            //记录总分用
            double totalScore = 0f;
            double totalHighScore = 0f;
            double totalLowScore = 0f;
            double totalMiddleScore = 0f;

            //记录选项总数
            Dictionary<string, int> resultCount = new Dictionary<string, int>();
            //记录高分组
            Dictionary<string, int> resultCountTop = new Dictionary<string, int>();
            //记录低分组
            Dictionary<string, int> resultCountLow = new Dictionary<string, int>();
            //记录中分组
            Dictionary<string, int> resultCountMiddle = new Dictionary<string, int>();
            //记录得分
            Dictionary<string, string> everyScore = new Dictionary<string, string>();
            //记录选项总得分
            Dictionary<string, double> optionAllScore = new Dictionary<string, double>();

            string everyscore = string.Empty;
            string studentAnswer = string.Empty;
            foreach (DataRow dr in answerSheet.Rows)
            {
                // Only rows with a 学号 or 姓名 are students. studentNum is their 1-based rank in the
                // sorted table and decides which group they join.
                if (!string.IsNullOrEmpty(dr["学号"].ToString()) || !string.IsNullOrEmpty(dr["姓名"].ToString()))
                {
                studentAnswer = dr[i].ToString();
                studentNum++;
                // For a problem with a standard answer, a student earns the full score only when
                // the raw cell equals the trimmed standard answer. Each character of the answer is
                // counted for the student's group and overall, and a blank answer is counted under
                // the empty key. optionAllScore adds the student's total 得分 under every option
                // they chose.
                if (!string.IsNullOrEmpty(drItem["标准答案"].ToString()))
                {
                    if (drItem["标准答案"].ToString().Trim() == studentAnswer)
                    {
                        totalScore += Convert.ToDouble(drItem["满分"]);

                        if (studentNum <= floatNum)
                        {
                            totalHighScore += Convert.ToDouble(drItem["满分"]);
                        }
                        else if (studentCount < floatNum + studentNum)
                        {
                            totalLowScore += Convert.ToDouble(drItem["满分"]);
                        }
                        else
                        {
                            totalMiddleScore += Convert.ToDouble(drItem["满分"]);
                        }
                    }
                    if (studentNum <= floatNum)
                    {
                        if (string.IsNullOrEmpty(studentAnswer))
                        {
                            if (resultCountTop.ContainsKey(""))
                                resultCountTop[""]++;
                            else
                                resultCountTop.Add("", 1);

                        }

                        foreach (char item in studentAnswer)
                        {
                            if (resultCountTop.ContainsKey(item.ToString()))
                                resultCountTop[item.ToString()]++;
                            else
                                resultCountTop.Add(item.ToString(), 1);
                        }
                    }
                    else if (studentCount < floatNum + studentNum)
                    {
                        if (string.IsNullOrEmpty(studentAnswer))
                        {
                            if (resultCountLow.ContainsKey(""))
                                resultCountLow[""]++;
                            else
                                resultCountLow.Add("", 1);

                        }

                        foreach (char item in studentAnswer)
                        {
                            if (resultCountLow.ContainsKey(item.ToString()))
                                resultCountLow[item.ToString()]++;
                            else
                                resultCountLow.Add(item.ToString(), 1);
                        }
                    }
                    else//中间组
                    {

                        if (string.IsNullOrEmpty(studentAnswer))
                        {
                            if (resultCountMiddle.ContainsKey(""))
                                resultCountMiddle[""]++;
                            else
                                resultCountMiddle.Add("", 1);

                        }

                        foreach (char item in studentAnswer)
                        {
                            if (resultCountMiddle.ContainsKey(item.ToString()))
                                resultCountMiddle[item.ToString()]++;
                            else
                                resultCountMiddle.Add(item.ToString(), 1);
                        }
                    }

                        if (string.IsNullOrEmpty(studentAnswer))
                        {
                            if (resultCount.ContainsKey(""))
                            {
                                resultCount[""]++;
                                optionAllScore[""] += Convert.ToDouble(dr["得分"]);
                            }
                            else
                            {
                                resultCount.Add("", 1);
                                optionAllScore.Add("", Convert.ToDouble(dr["得分"]));
                            }



                        }
                        foreach (char item in studentAnswer)
                        {
                            if (resultCount.ContainsKey(item.ToString()))
                            {
                                resultCount[item.ToString()]++;

                                if (drItem["标准答案"].ToString().Trim() == studentAnswer)
                                {
                                    // For an option already seen, a correct answer appends the
                                    // full score to everyscore, one running list for the whole
                                    // column, and stores that whole list for the option. A wrong
                                    // answer resets the option's entry to 0. For a new option, the
                                    // entry starts as the full score or 0.
                                    everyscore += Convert.ToDouble(drItem["满分"]) + ",";
                                    everyScore[item.ToString()] = everyscore;

                                    optionAllScore[item.ToString()] += Convert.ToDouble(dr["得分"]);
                                }
                                else
                                {
                                    everyScore[item.ToString()] = "0";
                                    optionAllScore[item.ToString()] += Convert.ToDouble(dr["得分"]);
                                }
                            }


                            else
                            {

                                resultCount.Add(item.ToString(), 1);
                                if (drItem["标准答案"].ToString().Trim() == studentAnswer)
                                {
                                    everyScore.Add(item.ToString(), Convert.ToDouble(drItem["满分"]).ToString());
                                    optionAllScore.Add(item.ToString(), Convert.ToDouble(dr["得分"]));
                                }
                                else
                                {
                                    everyScore.Add(item.ToString(), "0");
                                    optionAllScore.Add(item.ToString(), Convert.ToDouble(dr["得分"]));
                                }


                            }
                        }
                }
                else//无标准答案，按得分统计
                {
                    double getScores = Convert.ToDouble(string.IsNullOrEmpty(dr[i].ToString()) ? 0d : Convert.ToDouble(dr[i]));
                    totalScore += getScores;

                    if (studentNum <= floatNum)
                    {
                        totalHighScore += getScores;
                    }
                    else if (studentCount < floatNum + studentNum)
                    {
                        totalLowScore += getScores;
                    }
                    else
                    {
                        totalMiddleScore += getScores;
                    }

                }

            }
            }
            //完成单个题目的统计
            double avergeScore = totalScore / studentCount;
            double result = avergeScore / Convert.ToDouble(drItem["满分"]);

            if (dtFeatures.Rows.Count > 0)
            {
                double difficulty = 0.0f; double division = 0.0f; int times = 0;

                // Historic values are looked up by the library ID in the 库中题号 row, which must then
                // be numeric. A problem missing from the features table keeps zeros.
                DataRow[] drFeatures = dtFeatures.Select("ProblemID=" + Convert.ToInt32(answerSheet.Rows[problemIndexRow][i]));
                if (drFeatures.Length > 0)
                {
                    difficulty = Convert.ToDouble(DBUtil.DB2Value(drFeatures[0]["difficulty"], 0));
                    division = Convert.ToDouble(DBUtil.DB2Value(drFeatures[0]["division"], 0));

                    times = Convert.ToInt32(DBUtil.DB2Value(drFeatures[0]["times"], 0));
                }

                // Group scores are divided by group size times full score, and the new
                // discrimination is high minus low, floored at 0. With 11 per group on a 2-point
                // problem, 20 high and 8 low points give 20/22 - 8/22 ≈ 0.545. With a single
                // student, floatNum is 0 and these divisions give NaN or Infinity.
                double resultTop = Convert.ToDouble(totalHighScore) / (floatNum * Convert.ToDouble(drItem["满分"]));
                double resultLow = Convert.ToDouble(totalLowScore) / (floatNum * Convert.ToDouble(drItem["满分"]));
                double resultMiddle= Convert.ToDouble(totalMiddleScore) / ((studentCount - floatNum * 2) * Convert.ToDouble(drItem["满分"]));
                double newdivision = resultTop - resultLow;
                
                if(newdivision<0)
                    newdivision=0;
                drItem["平均得分"] = avergeScore;
                drItem["原难度"] = difficulty;
                drItem["实难度"] = result;

                drItem["原区分度"] = division;
                
                drItem["实区分度"] = newdivision;
                drItem["考核次数"] = times;
                drItem["高分组"] = resultTop;
                drItem["低分组"] = resultLow;
                drItem["中分组"] = resultMiddle;
            }
            else
            {
                double resultTop = Convert.ToDouble(totalHighScore) / (floatNum * Convert.ToDouble(drItem["满分"]));
                double resultLow = Convert.ToDouble(totalLowScore) / (floatNum * Convert.ToDouble(drItem["满分"]));
                double resultMiddle = Convert.ToDouble(totalMiddleScore) / ((studentCount - floatNum * 2) * Convert.ToDouble(drItem["满分"]));
                double newdivision = resultTop - resultLow;
                if(newdivision<0)
                    newdivision=0;
                    
                drItem["平均得分"] = avergeScore;
                // Without a features table, the historic columns are 0 and 考核次数 stays empty.
                drItem["原难度"] = 0f;
                drItem["实难度"] = result;

                drItem["原区分度"] = 0.0f;
                drItem["实区分度"] = newdivision;

                drItem["高分组"] = resultTop;
                drItem["低分组"] = resultLow;
                drItem["中分组"] = resultMiddle;
            }

            #region 对数据的处理，drItem是单题的小表，resultCount是决定选项循环次数，
            // Each option seen in this column fills the count, rate and average-total columns of
            // the statistics row, and the empty key fills the 未选 columns. Rates divide by
            // studentCount, and averages divide the summed totals by the number of students who
            // chose the option.
            foreach (KeyValuePair<string, int> k in resultCount)
            {


                if (string.IsNullOrEmpty(k.Key))
                {
                    drItem[string.Format("未选数")] = k.Value;
                    drItem[string.Format("未选率")] = Convert.ToDouble(k.Value) / studentCount;
                    double unselectedScore = 0;
                    if (optionAllScore.ContainsKey(""))
                    {
                        unselectedScore = optionAllScore[""];
                    }
                    drItem[string.Format("平均分")] = unselectedScore / Convert.ToDouble(k.Value);

                }
                else
                {
                    drItem[string.Format("选" + k.Key + "数")] = k.Value;
                    drItem[string.Format("选" + k.Key + "率")] = Convert.ToDouble(k.Value) / studentCount;
                    drItem["平均分" + k.Key + ""] = optionAllScore[k.Key.Trim()] / Convert.ToDouble(k.Value);
                }
            }

            drStats.Rows.Add(drItem);

            // table_contain rows are added in a fixed order: 合计, 高分组27%, 中分组, 低分组27%, 总分的均数, 区分度,
            // 区分度的标准误. The 区分度 row reads the high and low rows at indexes 1 and 3, so this order
            // has to stay.
            row = table_contain.NewRow();
            row["空"] = "合计";
            foreach (KeyValuePair<string, int> k in resultCount)
            {
                if (string.IsNullOrEmpty(k.Key))
                {
                    row[string.Format("未选率")] = Convert.ToDouble(k.Value) / studentCount;

                }
                else
                {
                    row[string.Format("选" + k.Key + "率")] = Convert.ToDouble(k.Value) / studentCount;

                }
            }
            table_contain.Rows.Add(row);
            row = table_contain.NewRow();

            //高分组
            row["空"] = "高分组27%";
            // High and low group rates divide by floatNum. The middle group's rates divide by
            // studentCount - 2 × floatNum.
            foreach (KeyValuePair<string, int> k in resultCountTop)
            {
                if (string.IsNullOrEmpty(k.Key))
                {
                    row[string.Format("未选率")] = Convert.ToDouble(k.Value) / floatNum;

                }
                else
                {
                    row[string.Format("选" + k.Key + "率")] = Convert.ToDouble(k.Value) / floatNum;

                }


            }
            table_contain.Rows.Add(row);
            row = table_contain.NewRow();

            //中分组
            row["空"] = "中分组";
            foreach (KeyValuePair<string, int> k in resultCountMiddle)
            {
                if (string.IsNullOrEmpty(k.Key))
                {
                    row[string.Format("未选率")] = Convert.ToDouble(k.Value) / (studentCount - floatNum * 2);

                }
                else
                {
                    row[string.Format("选" + k.Key + "率")] = Convert.ToDouble(k.Value) / (studentCount - floatNum * 2);

                }


            }
            table_contain.Rows.Add(row);
            row = table_contain.NewRow();

            //低分组
            row["空"] = "低分组27%";
            foreach (KeyValuePair<string, int> k in resultCountLow)
            {
                if (string.IsNullOrEmpty(k.Key))
                {
                    row[string.Format("未选率")] = Convert.ToDouble(k.Value) / floatNum;

                }
                else
                {
                    row[string.Format("选" + k.Key + "率")] = Convert.ToDouble(k.Value) / floatNum;

                }
            }
            table_contain.Rows.Add(row);
            row = table_contain.NewRow();

            //总分的均数
            row["空"] = "总分的均数";
            // This row holds, for each option, the mean total 得分 of the students who chose it. The
            // option equal to the whole standard answer sets 答对总分均数, and the mean of the other
            // options' means sets 答错总分均数, or 0 when there are none. For a multi-letter standard
            // such as AC, no single letter matches, so every option counts as wrong here.
            double allscore2 = 0;
            int countnum = 0;
            foreach (KeyValuePair<string, int> k in resultCount)
            {
                if (string.IsNullOrEmpty(k.Key))
                {
                    double unselectedScore = 0;
                    if (optionAllScore.ContainsKey(""))
                    {
                        unselectedScore = optionAllScore[""];
                    }
                    row[string.Format("未选率")] = unselectedScore / Convert.ToDouble(k.Value);
                }
                else
                {
                    if (drItem["标准答案"].ToString().Trim() == k.Key.Trim())
                    {
                        //正确答案的key

                        drItem["答对总分均数"] = optionAllScore[k.Key.Trim()] / Convert.ToDouble(k.Value);

                    }
                    else
                    {
                        double wrongOptionMean = optionAllScore[k.Key.Trim()] / Convert.ToDouble(k.Value);
                        allscore2 += wrongOptionMean;
                        countnum++;
                    }
                    row[string.Format("选" + k.Key + "率")] = optionAllScore[k.Key.Trim()] / Convert.ToDouble(k.Value);
                }
            }
            //防止除以0
            if (countnum > 0)
            {
                drItem["答错总分均数"] = allscore2 / Convert.ToDouble(countnum);

            }
            else
            {
                drItem["答错总分均数"]=0;

            }
            table_contain.Rows.Add(row);
            row = table_contain.NewRow();

            //区分度
            row["空"] = "区分度";
            // The first column holds the row label and is skipped. Every other column gets the
            // high-group value minus the low-group value, with blanks taken as 0, so 0.8 choosing
            // A in the high group and 0.3 in the low gives 0.5.
            int index = 0;
            foreach (DataColumn dc in table_contain.Columns)
            {
                if (index > 0)
                {

                    double highGroupRate = string.IsNullOrEmpty(table_contain.Rows[1][dc.ColumnName].ToString()) ? 0d : Convert.ToDouble(table_contain.Rows[1][dc.ColumnName]);
                    double lowGroupRate = string.IsNullOrEmpty(table_contain.Rows[3][dc.ColumnName].ToString()) ? 0d : Convert.ToDouble(table_contain.Rows[3][dc.ColumnName]);
                    row[dc.ColumnName] = highGroupRate - lowGroupRate;

                }
                index++;

            }

            table_contain.Rows.Add(row);

            row = table_contain.NewRow();
            row["空"] = "区分度的标准误";

            // For each option, this is the square root of the summed squared deviations of its
            // everyScore entries from the option's mean total, divided by the number of students
            // who chose it. An entry without a comma contributes (0 - mean)² once. The 未选 column
            // repeats the overall blank rate.
            foreach (KeyValuePair<string, int> k in resultCount)
            {
                if (string.IsNullOrEmpty(k.Key))
                {
                    row[string.Format("未选率")] = Convert.ToDouble(k.Value) / studentCount;

                }
                else
                {
                    double avergeEvery = optionAllScore[k.Key] / Convert.ToDouble(k.Value);
                    double sum = 0.0f;
                    everyscore = everyScore[k.Key];
                    if (everyscore.Length > 1)
                    {
                        everyscore = everyscore.Substring(0, everyscore.Length - 1);
                    }
                    if (everyscore.Contains(","))
                    {
                        string[] everys = everyscore.Split(',');
                        for (int r = 0; r < everys.Length; r++)
                        {
                            double squaredDeviation = (Convert.ToDouble(everys[r]) - avergeEvery) * (Convert.ToDouble(everys[r]) - avergeEvery);

                            sum += squaredDeviation;
                        }
                    }
                    else
                    {
                        sum = (0 - avergeEvery) * Convert.ToDouble(0 - avergeEvery);
                    }

                    double variance = sum / (Convert.ToDouble(k.Value) + 0.0f);
                    row[string.Format("选" + k.Key + "率")] = Math.Sqrt(variance);



                }
            }
            table_contain.Rows.Add(row);
            #endregion
            // Each option table is stored under the problem's 1-based position, the same number
            // written to the Index column. The PaperAnalyse object and the statistics table are
            // then kept in Session.
            pa.ProblemTablekeys.Add(i - indexStart + 1, table_contain);
        }
        Session["ProblemTableDic"] = pa;
        Session["StatProblemsData"] = drStats;
        return drStats;
    }
}
