/*
 * Runs a step-by-step wizard that imports problem banks and exam papers from uploaded txt, html,
 * Word, Excel or Access files into the problem database. Page_Load reads the posted action field
 * and hands the request to one step. Every step shares state through Session keys (file path,
 * source type, course, content, settings, mappings) and through a per-session loader held in
 * HttpRuntime.Cache under SessionList.CurTextLoader plus the session ID. The usual order is
 * upload, course choice with a format check, format settings, partition mapping, feature values,
 * optional edits and pictures, paper settings, and then the import. The import runs on a
 * background thread while the client polls ResponseProblemsDetails, and when paper settings exist
 * the imported problems are also assembled into a paper design and paper XML.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Nature.Common;
using Nature.BLL;
using Nature.BLL.Problems;
using Nature.Common.Json;
using Nature.Model;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using Aspose.Cells;
using Aspose.Words;
using System.Text;
using Nature.DAL;
using Nature.Plugin;
using Nature.DAL.Util;

using System.Data.Common;
using Logger = Nature.Common.Logger;


public partial class Txt2DB_Url_Txt2DBSave:System.Web.UI.Page
{
    /// <summary>
    /// Static, so a single slot is shared by every request and every session. Each start of an
    /// import or a re-import overwrites it with the newest worker thread, and nothing in this page
    /// reads it back.
    /// </summary>
    public static Thread thread;

    /// <summary>
    /// Seeded from the millisecond part of the clock, so at most 1000 distinct seeds are possible.
    /// FeatureValuesSave draws from it to pick values for feature settings that are not fixed.
    /// </summary>
    private System.Random rand = new System.Random(System.DateTime.Now.Millisecond);
    private Dictionary<int, int> marFeaturePartitionDic = null;

    /// <summary>
    /// Routes each AJAX call by the posted action value, and each step writes its own loosely
    /// quoted JSON reply. An exception anywhere below is caught at the end of this method. It is
    /// logged, an "Error: exception" response header is added, and the message goes back as plain
    /// text, so a caller must check that header instead of parsing the body as JSON.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            string action = Request.Form["action"];
            if (action == "uploadFileSave")//1第一步，上传源文件
            {
                // Only the first posted file is used. CheckUploadFile with the "import" category
                // decides whether its type is accepted, and a rejected file ends the step with an
                // error reply before anything is written to disk.
                HttpPostedFile file = Request.Files[0];
                if (!UploadUtil.CheckUploadFile(file, "import"))
                {
                    Response.Write("{success:false,errMsg:\"上传非法文件格式！\"}");
                    return;
                }
                // The target folder is the TempPath app setting under the site root.
                // CreateDirectory does nothing when the folder already exists, so repeated uploads
                // do not fail here.
                string dir = Server.MapPath("~/" + ConfigurationManager.AppSettings["TempPath"]);
                Directory.CreateDirectory(dir);
                string ext = Path.GetExtension(file.FileName).ToLower();
                // The stored name is a new GUID in "N" format (32 hex digits) followed by the
                // original extension in lower case. Two uploads never share a file, and the
                // extension survives for the branching done by later steps.
                string txtPath = Path.Combine(dir, Guid.NewGuid().ToString("N") + ext);
                file.SaveAs(txtPath);
                Session["curTextFile"] = txtPath;
                // Substring(1) drops the leading dot, so ".xlsx" is stored as "xlsx". Every later
                // step compares against these bare lower-case extensions. A file name without any
                // extension would throw here and end in the catch at the bottom of this method.
                Session[SessionList.CurSourceType] = ext.Substring(1);
                // The client's original file name is kept only for the user log written once the
                // import thread finishes.
                Session["CurImport_OriginName"] = Path.GetFileName(file.FileName);
                Response.Write("{success:true}");
            }
            else if (action == "formatSave")//3第一步，保存页面3-格式定制 
            {
                FormatSave();
            }
            else if (action == "courseSave")//2第一步，保存页面2-章节试卷选择
            {
                //介绍：勾选章节试卷，并检查源文件
                string courseID = Request.Form["courseID"];
                // contentID is read here but only validated further down, because its rules depend
                // on the import type.
                string contentID = Request.Form["contentID"];
                string type = Request.Form["type"];
                // Import_Type steers much of the wizard: parser choice, paper creation, the course
                // assignment of new problems, the log action and the summary text.
                Session["Import_Type"] = type;
                // courseID is required for every import type; without it the step is logged and
                // refused.
                if (string.IsNullOrEmpty(courseID))
                {
                    Logger.Log(Logger.LEVEL.ERROR, "Txt2DBSave.aspx.cs", "无效课程章节问题," + Request.Form.ToString());
                    Response.Write("{success:false,errMsg:\"请选择有效课程！\"}");
                    return;
                }
                string str_courseid = Request.Form["courseID"];
                // A course qualifies only if it has at least one content and FEATUREManager judges
                // its features valid. A course with no contents, or with invalid features, stops
                // the wizard before any parsing is done.
                List<int> list_contentids = CONTENTManager.GetIDsByCouID(Convert.ToInt32(str_courseid));
                bool isValidFeature = FEATUREManager.isValidFeaturesByCourseID(Convert.ToInt32(str_courseid));
                if (list_contentids.Count <= 0 || !isValidFeature)
                {
                    Response.Write("{success:false,errMsg:\"课程的章节结构不完整，请创建章节后再进行转库！\"}");
                    return;
                }



                // Questionnaire and paper imports are not tied to one content, so their content ID
                // is forced to "0". Every other type must arrive with a content chosen by the
                // client.
                if ("questionnaire".Equals(type) || "paper".Equals(type))
                {
                    contentID = "0";
                }
                else
                {
                    if (string.IsNullOrEmpty(contentID))
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "Txt2DBSave.aspx.cs", "无效课程章节问题," + Request.Form.ToString());
                        Response.Write("{success:false,errMsg:\"请选择有效章节！\"}");
                        return;
                    }
                }
                // These session values are what the later steps and the import thread read as the
                // target course and the default content.
                Session[SessionList.CurCourseID] = Convert.ToInt32(courseID);
                Session[SessionList.CurContentID] = Convert.ToInt32(contentID);
                Session["z_curCourseID"] = Convert.ToInt32(courseID);
                // CheckSourceFileFormat writes its own JSON reply, including txtFormat, so nothing
                // more is written for this action.
                CheckSourceFileFormat();//检查源文件格式
            }
            else if (action == "editedContentSave")//2第一步，保存页面2-章节试卷选择
            {
                //介绍：保存在线修改编辑的文件，存到硬盘文件中，并重新加载解析。
                editedContentSave();
            }
            else if (action == "partitionMappingSave")//4 第二步， 保存划分数据库关联
            {
                //接收选择的映射关系：Json形式[{'sourceName':'基础','partitionID':1.0},]
                PartitionMappingSave();
            }
            else if (action == "validTxtContentSave")//4 第二步，保存 验证文件正确性  
            {
                //介绍：保存验证文件
                validTxtContentSave();
            }
            else if (action == "featureValuesSave")//4第二步，保存页面4-完成映射和预设指标，不再修改 
            {
                //介绍：保存指标项到加载器中
                FeatureValuesSave();

            }
            else if (action == "featureValuesEditedSave")//5第三步，指标项修改 
            {
                //介绍：章节，试卷，指标项的批量修改
                FeatureValuesEditedSave();
            }
            else if ("featureValuesEditedSave_WELLENIX".Equals(action))
            {//5第三步，指标项修改  WELLENIX
                FeatureValuesEditedSave_WELLENIX();
            }
            else if (action == "uploadPicsSave")//5第三步，指标项修改-up pic.
            {
                uploadPicsSave();
            }
            else if (action == "importDataTxt2DBSave")//6第四步，创建数据库文件   
            {
                //介绍：导入过程，开一个线程导入。该函数开启线程，或调用ResponseProblemsDetails()。   
                ImportDataTxt2DBSave();
            }
            else if (action == "selectTableSave")//4 第二步，保存
            {
                SelectExcelSheetSave();
            }
            else if (action == "checkColumnNames")//4 第二步，检查列名
            {
                // The Plugin app setting selects the column check. The XMHAECOPlugin value uses
                // CheckColumnNamesXM, which accepts any sheet; every other value runs the full
                // check of CheckColumnNames.
                string plugin = ConfigurationManager.AppSettings["Plugin"];
                if ("Nature.Plugin.XMHAECOPlugin".Equals(plugin))
                {
                    CheckColumnNamesXM();
                }
                else
                {
                    CheckColumnNames();
                }
            }
            else if (action == "columnMappingError1Save")//4 第二步，保存
            {
                columnMappingError1Save();
            }
            else if (action == "partitionMappingErrSave")//4 第二步， 保存划分数据库关联
            {
                // Edits from the error grid are routed by import type. The wellenix parser patches
                // its own raw table and re-parses. Other types patch the ExcelLoad problem table
                // and re-apply the partition mapping saved earlier under curTextPartitionMapping.
                string type = Session["Import_Type"].ToString();
                if ("wellenix".Equals(type))
                {
                    UpdateRow_WELLENIX();
                }
                else
                {
                    string mapping = Session["curTextPartitionMapping"].ToString();
                    // mappingList arrives HTML-encoded and is decoded before it is parsed as JSON.
                    string mppinglist = Server.HtmlDecode(Request.Form["mappingList"]);
                    PartitionMpappingExcelSave(mapping, mppinglist);
                }
            }
            else if ("paperInfoSave".Equals(action)
                || "saveImportSettings".Equals(action))//转库时，保存试卷、班级、日期信息
            {
                // The five settings and the optional target content are packed into one JSON
                // string under ImportPaperInfo. The import thread later reads paperName, dateUsed,
                // className, courseName, isIgnoreRepeatProblem and Target_ContentID from it.
                string paper = Request.Form["paperName"];
                string course = Request.Form["courseName"];
                string date = Request.Form["dateUsed"];
                string classname = Request.Form["className"];
                string isIgnoreRepeat = Request.Form["isIgnoreRepeatProblem"];

                Nature.Common.Json.JsonObject json = new Nature.Common.Json.JsonObject();
                json.setAttribute("paperName", paper);
                json.setAttribute("courseName", course);
                json.setAttribute("dateUsed", date);
                json.setAttribute("className", classname);
                json.setAttribute("isIgnoreRepeatProblem", isIgnoreRepeat);

                string contentID = Request.Form["contentID"];
                json.setAttribute("Target_ContentID", contentID);

                Session["ImportPaperInfo"] = json.ToString();
                // The paper name is also stored in isGeneratedPapers, the fallback source of a
                // paper name when ImportPaperInfo is absent.
                Session["isGeneratedPapers"] = paper;
                Logger.Log(Logger.LEVEL.ERROR, "Txt2DBSave.aspx>saveImportSettings", "json:" + json.ToString());
                Response.Write("{success:true}");
            }
            else if ("continueImport".Equals(action))
            {
                // startThread "true" launches the re-import of problems the user approved after
                // the similarity review. Any other value is only a progress poll.
                if (Request.Form["startThread"].ToString() == "true")
                {
                    Session[SessionList.CurUserHostAddress] = Request.UserHostAddress;
                    string importPros = Convert.ToString(Request.Form["ImportPros"]);
                    // The delegate takes the review lists that ImportTextToDBSaveProblems left in
                    // Session. It reads the image dictionary under the key "repateimageDic",
                    // spelled exactly as the import stores it. ImportPros is the comma-separated
                    // list of 1-based positions the user chose to import.
                    ThreadStart threadStarter = delegate
                    {
                        int currentUserID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                        Dictionary<int, object> repeatLegacyObjects = (Dictionary<int, object>)this.Session["repeatLegacyObjects"];
                        Dictionary<int, object> repeatModelObjects = (Dictionary<int, object>)this.Session["repeatModelObjects"];
                        Dictionary<string, byte[]> repeatimageDic = (Dictionary<string, byte[]>)this.Session["repateimageDic"];
                        Dictionary<int, double> similarityDic = (Dictionary<int, double>)this.Session["SimilarityDic"];
                        this.RepeatImportTxt2DBSaveProblems(repeatLegacyObjects, repeatModelObjects, similarityDic, repeatimageDic, currentUserID, importPros);


                    };
                    // The worker starts detached and the reply returns at once. The client then
                    // polls with startThread not "true" to receive ResponseProblemsDetails.
                    thread = new Thread(threadStarter);
                    thread.Start();

                    Response.Write("{success:true,start:true}  ");
                }
                else
                {
                    ResponseProblemsDetails();
                }
            }
            else if ("DelRepeatPro".Equals(action))
            {
                // The IDs arrive comma-separated and are sorted with myReverserClass, which orders
                // them descending as case-insensitive text rather than as numbers. For example
                // "9,10,2" becomes 9, 2, 10.
                string delPros = Convert.ToString(Request.Form["DelPros"]);
                string[] delProAry = delPros.Split(',');
                //反序
                IComparer myReverser = new myReverserClass();
                System.Array.Sort(delProAry, myReverser);

                DataTable dt = new DataTable();
                string ext = Session[SessionList.CurSourceType].ToString();
                if ("txt".Equals(ext) || "doc".Equals(ext) || "docx".Equals(ext) || "html".Equals(ext) || "htm".Equals(ext))
                {
                    // The removal target is the loader's LegacyObjects, but only if at least one
                    // entry there is a LegacyProblem. Otherwise loaderTemp stays a new empty
                    // dictionary and no ID is removed.
                    TextLoader loader = (TextLoader)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
                    Dictionary<int, object> loaderTemp = new Dictionary<int, object>();
                    foreach (var loaderObjs in loader.LegacyObjects)
                    {
                        if (loaderObjs.Value.GetType() == typeof(LegacyProblem))
                            loaderTemp = loader.LegacyObjects;
                    }
                 
                    for (int i = 0; i < delProAry.Length; i++)
                    {
                        // Each ID that is found is removed and ProblemCount drops by one.
                        // ProblemCount later becomes the progress total, so it must shrink with
                        // every removal. IDs that are not present are ignored, and a non-numeric
                        // entry throws into the page-level catch.
                        int proID = Convert.ToInt32(delProAry[i]);
                        if (loaderTemp.ContainsKey(proID))
                        {
                            loaderTemp.Remove(proID);
                            loader.ProblemCount--;
                        }
                    }
                }
                else if ("xls".Equals(ext) || "xlsx".Equals(ext) || "mdb".Equals(ext))
                {
                    // For spreadsheet and Access sources the entries are removed from
                    // ModelObjects, which is the collection ImportExcelToDBSaveProblems walks,
                    // with the same count adjustment.
                    ExcelLoad loader = (ExcelLoad)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
                    Dictionary<int, object> loaderTemp = loader.ModelObjects;
                    for (int i = 0; i < delProAry.Length; i++)
                    {
                        int proID = Convert.ToInt32(delProAry[i]);
                        if (loaderTemp.ContainsKey(proID))
                        {
                            loaderTemp.Remove(proID);
                            loader.ProblemCount--;
                        }
                    }
                }

                Response.Write("{success:true}");
            }
        }
        catch (Exception ex)
        {
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, this, ex.Message + "\n" + ex.StackTrace);
            Response.Write("错误信息：" + ex.Message);
        }
    }

    /// <summary>
    /// Records the sheet name (Excel) or table name (Access) the user picked. For the wellenix and
    /// questionnaire types it also builds the matching parser now, stores it in
    /// Session["Import_Parser"] for ImportDataTxt2DBSave and reports its errors; other types only
    /// get an acknowledgement.
    /// </summary>
    private void SelectExcelSheetSave()
    {
        if (Session[SessionList.CurSourceType].ToString().Trim() == "xls" || Session[SessionList.CurSourceType].ToString().Trim() == "xlsx")
        {
            Session["ExcelName"] = Request.Form["tableName"];
        }
        else
        {
            Session["AccessName"] = Request.Form["tableName"];
        }
        if (Session["Import_Type"].ToString() == "wellenix")
        {
            // The wellenix parser is given the sheet name but is not parsed here. Its Errors are
            // reported as they stand after construction, and UpdateRow_WELLENIX calls Parse once
            // the rows have been corrected.
            XMWellenixExcelProblemParser parser = new XMWellenixExcelProblemParser(Session["curTextFile"].ToString());
            parser.SetConfig("SheetName", Request.Form["tableName"]);

            Nature.Common.Json.JsonObject json = new Nature.Common.Json.JsonObject();
            json.setAttribute("success", true);
            List<Nature.Common.Json.JsonObject> columnErrors = new List<Nature.Common.Json.JsonObject>();

            // Each error key is sent as startLine and its text as message, so the client can point
            // at the offending row. txtFormat is true only when there are no errors at all.
            if (parser.Errors.Count > 0)
            {
                foreach (var kvp in parser.Errors)
                {
                    var error = kvp;
                    Nature.Common.Json.JsonObject errorObj = new Nature.Common.Json.JsonObject();
                    errorObj.setAttribute("startLine", error.Key);
                    errorObj.setAttribute("message", error.Value);
                    columnErrors.Add(errorObj);
                }
            }

            //5.1 保存parser
            Session["Import_Parser"] = parser;

            json.setAttribute("errors", columnErrors.ToArray());
            json.setAttribute("txtFormat", columnErrors.Count == 0);
            Response.Write(json.ToString());
        }
        else if (Session["Import_Type"].ToString() == "questionnaire")
        {
            //5.1 创建题库解析器
            VoteProblemsExcelParser parser = new VoteProblemsExcelParser(Session["curTextFile"].ToString());
            parser.SetConfig("SheetName", Request.Form["tableName"]);
            //5.2
            int courseID = Convert.ToInt32(Session[SessionList.CurCourseID]);

            // The questionnaire parser gets the course ID and the site's Temp folder before Parse,
            // and Parse fills the Errors collection reported below.
            parser.SetConfig("CourseID", courseID);
            parser.SetConfig("TempPath", Server.MapPath("~/Temp"));
            parser.Parse();

            Nature.Common.Json.JsonObject json = new Nature.Common.Json.JsonObject();
            json.setAttribute("success", true);
            List<Nature.Common.Json.JsonObject> columnErrors = new List<Nature.Common.Json.JsonObject>();

            if (parser.Errors.Count > 0)
            {
                foreach (var kvp in parser.Errors)
                {
                    var error = kvp;
                    Nature.Common.Json.JsonObject errorObj = new Nature.Common.Json.JsonObject();
                    errorObj.setAttribute("startLine", error.Key);
                    errorObj.setAttribute("message", error.Value);
                    columnErrors.Add(errorObj);
                }
            }

            //5.1 保存parser
            Session["Import_Parser"] = parser;

            json.setAttribute("errors", columnErrors.ToArray());
            json.setAttribute("txtFormat", columnErrors.Count == 0);
            Response.Write(json.ToString());
        }
        else
        {
           
            // Plain problem and paper imports need no parser at this point; CheckColumnNames reads
            // their sheet or table later.
            Response.Write("{success:true}");
        }
    }

    /// <summary>
    /// Writes user-corrected cells back into the stored wellenix parser's RawTable and then parses
    /// again. mappingList is a JSON array of objects whose first key is rowNum and whose remaining
    /// keys fill columns 0, 1, 2 and so on, in key order. For example {rowNum:3, a:"x", b:"y"} sets
    /// row index 2, columns 0 and 1. The reply's format flag is true when Parse leaves no errors.
    /// </summary>
    private void UpdateRow_WELLENIX()
    {
        XMWellenixExcelProblemParser parser = (XMWellenixExcelProblemParser)Session["Import_Parser"];
        object[] newRow = new object[5];
        String mappingList = Server.HtmlDecode(Request.Form["mappingList"]);
        Nature.Common.Json.JsonArray mappingArr = (Nature.Common.Json.JsonArray)Nature.Common.Json.JsonTextParser.ParseText(mappingList);
        foreach (var sec in mappingArr.Items)
        {
            Nature.Common.Json.JsonObject mapping = (Nature.Common.Json.JsonObject)sec;
            var keys = mapping.Keys;
            int rowNum =  Convert.ToInt32(mapping.getAttribute("rowNum"));
            int colNum = -1;//跳过第一行
            foreach (var key in keys)
            {
                if (colNum > -1)//跳过第一行
                {
                    String destName = (mapping.getAttribute(key.ToString())).ToString();
                    // rowNum is 1-based, hence the minus one; a row outside the table throws into
                    // the page-level catch.
                    parser.RawTable.Rows[rowNum - 1][colNum] = destName;
                }
                colNum++;
            }
        }

        parser.Parse();
        Nature.Common.Json.JsonObject json = new Nature.Common.Json.JsonObject();
        json.setAttribute("success", true);
        json.setAttribute("format",parser.Errors.Count==0);

        Response.Write(json.ToString());
    }

    /// <summary>
    /// With startThread "true" this clears the previous run's paper ID and statistics, starts the
    /// import on a background thread and replies immediately; any other value returns progress
    /// through ResponseProblemsDetails. The thread picks a path by Import_Type and source
    /// extension, imports the problems, may build a paper from them and writes a user log. Its last
    /// act is to set Txt2DB_ThreadEnd, which ResponseProblemsDetails waits for before reporting
    /// completion.
    /// </summary>
    private void ImportDataTxt2DBSave()
    {
        if (Request.Form["startThread"].ToString() == "true")
        {
            //转库前预先保存试卷ID为空，该变量用于试卷读取页面。
            Session["Import_PaperID"] = null;

            // Statistics from an earlier run are dropped before the new thread fills them again.
            Session["dic_File_Stat"] = null;
            Session["dic_New_Stat"] = null;

            // The context and session are captured on the request thread. The captured session
            // object is what the wellenix and questionnaire parsers receive for their own progress
            // and state.
            HttpContext hc = this.Context;
            System.Web.SessionState.HttpSessionState session = this.Session;
            Session[SessionList.CurUserHostAddress] = Request.UserHostAddress;
            ThreadStart threadStarter = delegate
            {
                //创建问题的DataTable，DataRow属性为问题的所有属性：序列号，分值，问题ID，问题题干信息，题型Type
                DataTable probelmtable = new DataTable("Problems");
                probelmtable.Columns.Add(new DataColumn("Index", typeof(int)));
                probelmtable.Columns.Add(new DataColumn("Mark", typeof(double)));
                probelmtable.Columns.Add(new DataColumn("ProblemID", typeof(int)));
                probelmtable.Columns.Add(new DataColumn("Details", typeof(String)));
                probelmtable.Columns.Add(new DataColumn("FeaturePartitionID", typeof(int)));
                probelmtable.Columns.Add(new DataColumn("ProblemGroupID", typeof(int)));
                probelmtable.PrimaryKey = new DataColumn[] { probelmtable.Columns["ProblemID"] };
                //创建问题组的DataTable，DataRow属性为问题组的所有属性：问题组ID，前言信息，问题层级（包括子题在内的问题信息）
                DataTable problemgrouptable = new DataTable("ProblemGroups");
                problemgrouptable.Columns.Add(new DataColumn("ProblemGroupID", typeof(int)));
                problemgrouptable.Columns.Add(new DataColumn("Preamble", typeof(String)));
                problemgrouptable.Columns.Add(new DataColumn("problemHierarchy", typeof(String)));
                problemgrouptable.PrimaryKey = new DataColumn[] { problemgrouptable.Columns["ProblemGroupID"] };

                int currentUserID = Convert.ToInt32(Session[SessionList.LoginUserID]);

                // This starts as the pictures uploaded through uploadPicsSave. The doc/docx and
                // xls/xlsx branches below replace it with images read from disk.
                Dictionary<string, byte[]> imageDic = (Dictionary<string, byte[]>)Session[SessionList.CurImageDic_Txt2DB];
                int courseID = Convert.ToInt32(Session[SessionList.CurCourseID]);

                int paperID = 0;
                List<int> problemids = new List<int>();


                int importTargetDataAt_ContentID = 0;

              
                string ext = Session[SessionList.CurSourceType].ToString();

                string type = Convert.ToString(Session["Import_Type"]);
                string paperName = "";
                string targetContentID = "";
                // Target_ContentID is cleared first so a value from an earlier run cannot leak
                // into this one. When the paper settings carry it, it is stored again for the
                // summary step.
                Session["Target_ContentID"] =null;
                if (Session["ImportPaperInfo"] != null)
                {
                    Nature.Common.Json.JsonObject json = new Nature.Common.Json.JsonObject(Session["ImportPaperInfo"].ToString());
                    paperName = json.getAttribute("paperName").ToString();

                    if (json.ContainsKey("Target_ContentID"))
                    {
                        targetContentID = json.getAttribute("Target_ContentID").ToString();

                        Session["Target_ContentID"] = targetContentID;
                    }
                }
                else if (Session["isGeneratedPapers"] != null)
                {
                    paperName = Convert.ToString(Session["isGeneratedPapers"]);
                }

                // A wellenix Excel import hands everything to the parser stored by
                // SelectExcelSheetSave. It only needs the course and the Temp folder, and it
                // returns the new problem IDs; no paper is built on this path.
                if ("wellenix".Equals(type) && ("xls".Equals(ext) || "xlsx".Equals(ext)))
                {
                    XMWellenixExcelProblemParser parser =
                        (XMWellenixExcelProblemParser)Session["Import_Parser"];
                    parser.SetConfig("CourseID", courseID);
                    parser.SetConfig("TempPath", Server.MapPath("~/Temp"));
                    problemids = parser.ImportProblems(session);
                }
                else if ("questionnaire".Equals(type) && ("xlsx".Equals(ext) || "xls".Equals(ext)))
                {
                    VoteProblemsExcelParser parser =
                        (VoteProblemsExcelParser)Session["Import_Parser"];
                    parser.SetConfig("CourseID", courseID);
                    parser.SetConfig("TempPath", Server.MapPath("~/Temp"));
                    parser.SetConfig("PaperName", paperName);
                    parser.SetConfig("UserID", currentUserID);
                    paperID = parser.ImportToPaper(session);
                    Session["Import_PaperID"] = paperID;
                }
                else if ("txt".Equals(ext) || "doc".Equals(ext) || "docx".Equals(ext) || "html".Equals(ext) || "htm".Equals(ext))
                {
                    // This is the TextLoader cached by CheckSourceFileFormat and updated by the
                    // format, mapping and feature steps.
                    TextLoader textLoader = (TextLoader)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
                    //强行解析word
                    if ("doc".Equals(ext) || "docx".Equals(ext))
                    {

                        // For Word sources the image dictionary is rebuilt from the files the
                        // conversion left beside the source. Each distinct ImgUrls entry is
                        // resolved against the folder of curTextFile and, if that file exists,
                        // read whole into memory under the same URL key. Missing files are
                        // skipped, so their images stay absent from the dictionary.
                        imageDic = new Dictionary<string, byte[]>();
                        int offset = 0;
                        for (int i = 0; i < textLoader.ImgUrls.Count; i++)
                        {
                            if (!imageDic.ContainsKey(textLoader.ImgUrls[i])) // a.doc-->a.html-->/a_files/image.jpg-->a.images
                            {
                                String docPath = Session["curTextFile"].ToString();
                                string dir = Path.GetDirectoryName(docPath);
                                string file = Path.Combine(dir, textLoader.ImgUrls[i].ToString());

                                if (File.Exists(file))
                                {
                                    //图片地址在TXL中已经进行编码回转
                                    FileStream fstemp = new FileStream(file, FileMode.Open, FileAccess.Read);
                                    byte[] bytestemp = new byte[fstemp.Length];

                                    fstemp.Read(bytestemp, 0, (int)fstemp.Length);
                                    fstemp.Close();
                                    imageDic.Add(textLoader.ImgUrls[i], bytestemp);
                                }

                                offset++;
                            }
                        }

                    }

                    // When a positive target content is chosen, every ProblemModel's ContentID is
                    // overwritten before the import. Content links and statistics then use that
                    // content; for example a Target_ContentID of "42" sends every problem to
                    // content 42.
                    if (!string.IsNullOrEmpty(targetContentID))
                    {
                        importTargetDataAt_ContentID = Convert.ToInt32(targetContentID);
                        if (importTargetDataAt_ContentID > 0)
                        {
                            foreach (var key in textLoader.ModelObjects)
                            {
                                if (key.Value.GetType() == typeof(ProblemModel))
                                {
                                    ProblemModel p = key.Value as ProblemModel;
                                    p.ContentID = Convert.ToInt32(targetContentID);
                                }
                            }
                        }
                    }

                    // Saved under "repateimageDic" so a later continueImport re-import of the
                    // reviewed problems uses the same pictures.
                    Session["repateimageDic"] = imageDic;
                    // Fills problemID on each ProblemModel that was created or matched to an
                    // existing problem. The paper step below selects problems by those IDs.
                    problemids = ImportTextToDBSaveProblems(textLoader, imageDic, currentUserID);
                    Logger.Log(Logger.LEVEL.ERROR, "调试", "ProblemIDs数量与题目数量不匹配" + problemids.Count);
                    string info = string.Empty;
                    // The paper's ExtProperties JSON carries the course name, the class name and
                    // the exam date as yyyy-MM-dd. dateUsed stays at the current time when the
                    // settings hold an empty date, and a non-empty date must parse with
                    // Convert.ToDateTime.
                    DateTime dateUsed = DateTime.Now;
                    if (Session["ImportPaperInfo"] != null)
                    {
                        Nature.Common.Json.JsonObject json = new Nature.Common.Json.JsonObject(Session["ImportPaperInfo"].ToString());
                        paperName = json.getAttribute("paperName").ToString();
                        string staDateUsed = json.getAttribute("dateUsed").ToString();
                        if (!string.IsNullOrEmpty(staDateUsed))
                        {
                            dateUsed = Convert.ToDateTime(staDateUsed);
                        }
                        string classname = json.getAttribute("className").ToString();
                        string coursename = json.getAttribute("courseName").ToString();
                        Nature.Common.Json.JsonObject paperInfoJson = new Nature.Common.Json.JsonObject();
                        paperInfoJson.setAttribute("coursename", coursename);
                        paperInfoJson.setAttribute("classname", classname);
                        paperInfoJson.setAttribute("examtime", dateUsed.ToString("yyyy-MM-dd"));
                        info = paperInfoJson.ToString();
                    }
                    else if (Session["isGeneratedPapers"] != null)
                    {
                        paperName = Convert.ToString(Session["isGeneratedPapers"]);
                    }
                    else
                    {
                        if ("paper".Equals(type) || "questionnaire".Equals(type))
                        {
                            paperName = "导入试卷" + System.DateTime.Now.ToString("yyyyMMdd");
                        }
                    }
                    //保存试卷
                    if (!string.IsNullOrEmpty(paperName))
                    {
                        // Cleared so a later import does not reuse the same paper name.
                        Session["isGeneratedPapers"] = null;

                        // The design uses subject -1, paper type 0, weight 100, and the
                        // DEFAULT_TimeAllocated config number, which is 90 when unset.
                        PAPERDESIGN pd = new PAPERDESIGN();
                        pd.Subject = SUBJECTManager.GetSubject(-1);
                        pd.PaperType = 0;
                        pd.Weight = 100;
                        decimal timeallocated = Nature.BLL.ConfigManager.GetNumber("DEFAULT_TimeAllocated", 90);
                        pd.TimeAllocated = Convert.ToInt32(timeallocated);
                        pd.Name = paperName;


                        float totalscore = 0, passscore = 0;
                        Dictionary<int, float> pd_queistionscore = new Dictionary<int, float>();
                        string problemsstring = string.Empty;

                        int offset = 0;
                        // The first pass sums the scores and lists the IDs. The score is feature 2
                        // and the type value is feature 1 of each problem, so both must exist in
                        // featureValues or the indexer throws. Models whose problemID is not
                        // positive are skipped, because the import sets it only for created or
                        // matched problems.
                        foreach (var kvp in textLoader.ModelObjects)
                        {
                            if (kvp.Value.GetType() == typeof(ProblemModel))
                            {
                                ProblemModel problem = (ProblemModel)kvp.Value;
                                if (problem.problemID <= 0) continue;
                                double score = problem.featureValues[2];
                                totalscore += (float)score;

                                int pid = problem.problemID;//分值
                                // A problem ID seen a second time is logged; only its first score
                                // is kept in the dictionary.
                                if (!pd_queistionscore.ContainsKey(pid))
                                {
                                    // Scores are rounded to one decimal by formatting and parsing
                                    // again; for example 2.46 becomes 2.5.
                                    pd_queistionscore.Add(pid, float.Parse(score.ToString("0.0")));
                                }
                                else
                                {
                                    Logger.Log(Logger.LEVEL.ERROR, "疑似重复试题", "小题" + pid + ",在试卷中已存在。");
                                }
                                problemsstring += pid + ",";
                                offset++;
                            }
                        }

                        // The second pass fills the problem table. Each row gets the stored
                        // details, the type partition found from feature 1's value and the group
                        // ID. Index is written as 0 because SaveProblems numbers the problems by
                        // row order.
                        foreach (var kvp in textLoader.ModelObjects)
                        {
                            if (kvp.Value is ProblemModel)
                            {
                                ProblemModel Modelproblem = (ProblemModel)kvp.Value;
                                if (Modelproblem.problemID <= 0) continue;

                                PROBLEM dbproblem = PROBLEMManager.GetProblem(Modelproblem.problemID);
                                DataRow row = probelmtable.NewRow();
                                row["Index"] = 0;
                                row["Mark"] = Modelproblem.featureValues[2];
                                row["ProblemID"] = Modelproblem.problemID;
                                row["Details"] = dbproblem.Details;
                                Nature.Model.FEATUREPARTITION problemType = FEATUREPARTITIONManager.GetFeaturePartitonByValue(1, Modelproblem.featureValues[1]);
                                row["FeaturePartitionID"] = problemType.FeaturepartitionID;
                                row["ProblemGroupID"] = dbproblem.Problemgroupid;
                                probelmtable.Rows.Add(row);
                                // For grouped problems, a group row is added the first time its
                                // group ID appears, holding the group preamble and hierarchy. A
                                // failure is logged and leaves that group out of the paper rather
                                // than stopping the import.
                                if (dbproblem.Problemgroupid != 0)
                                {
                                    //如果不存在，创建试卷用试题组数据行
                                    try
                                    {
                                        DataRow[] rows = problemgrouptable.Select("ProblemGroupID=" + dbproblem.Problemgroupid);
                                        if (rows.Length == 0)
                                        {
                                            PROBLEMGROUP problemgroup = PROBLEMGROUPManager.GetProblemGroup(dbproblem.Problemgroupid);

                                            DataRow problemGroupsRow = problemgrouptable.NewRow();
                                            problemGroupsRow["ProblemGroupID"] = dbproblem.Problemgroupid;
                                            problemGroupsRow["Preamble"] = problemgroup.Preamble;
                                            problemGroupsRow["problemHierarchy"] = PROBLEMGROUPManager.GetProblemHierarchy(dbproblem.Problemgroupid);
                                            problemgrouptable.Rows.Add(problemGroupsRow);
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        Logger.Log(Logger.LEVEL.ERROR, "ImportDataTxt2DBSave", exp.Message + exp.StackTrace);
                                    }
                                }
                            }
                        }

                        // Drops the trailing comma left by the loop, so "101,102," becomes
                        // "101,102".
                        problemsstring = problemsstring.TrimEnd(',');

                        // The pass mark is 60% of the total. A 50-point paper passes at 30 and a
                        // 37.5-point paper at 22.5, and both values are rounded to one decimal.
                        passscore = totalscore * 0.6f;
                        pd.Score = float.Parse(totalscore.ToString("0.0"));
                        pd.PassingScore = float.Parse(passscore.ToString("0.0"));
                        pd.DatePublish = DateTime.Now;

                        //创建试卷设计
                        int styleid = PAPERDESIGNManager.AddPaperDesign(pd);
                        //创建试卷
                        string paperdesignname = Session["LoginUserID"].ToString();
                        PAPER paper = new PAPER();
                        paper.PaperDesign = PAPERDESIGNManager.GetPaperDesign(styleid);
                        paper.CreateID = Convert.ToInt32(paperdesignname);
                        paper.BranchGroupID = Convert.ToInt32(CacheManager.GetCache_UserInfo(paper.CreateID).BranchGroupID);
                        paper.Description = courseID.ToString();
                        // SaveProblems turns the two tables into the paper's PROBLEMS and GROUPS
                        // XML.
                        paper.Problems = this.SaveProblems(problemsstring, -1, probelmtable, problemgrouptable);
                        paper.DateUsed = dateUsed;
                        paper.TotalScore = Convert.ToDecimal(totalscore.ToString("0.0"));
                        paper.PassingScore = Convert.ToDecimal(passscore.ToString("0.0"));
                        paper.TimeAllocated = Convert.ToInt32(timeallocated);
                        paper.Name = paperName;
                        paper.ExtProperties = info;
                        // Questionnaire papers are hidden. After saving they also get a default
                        // test setting, a seven-day arrangement and the importing teacher through
                        // SaveNewQuestionnaire.
                        if ("questionnaire".Equals(type))
                        {
                            paper.HideFlag = 1;//隐藏
                        }
                        paperID = PaperManager.AddPaper(paper);

                        if ("questionnaire".Equals(type))
                        {
                            SaveNewQuestionnaire(paperID, paperName);
                        }
                        // The summary returns this ID to the client as paperID.
                        Session["Import_PaperID"] = paperID;
                    }

                    Session["Import_Finished"] = true;
                }
                else if ("xls".Equals(ext) || "xlsx".Equals(ext) || "mdb".Equals(ext))
                {
                    // The spreadsheet loader cached by CheckColumnNames and updated by the
                    // mapping, feature and error-grid steps.
                    ExcelLoad textLoader = (ExcelLoad)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
                    if ("xls".Equals(ext) || "xlsx".Equals(ext))
                    {
                        // Excel pictures are read from the site's Temp folder under their URL, and
                        // each distinct URL is loaded whole into memory.
                        imageDic = new Dictionary<string, byte[]>();
                        int offset = 0;
                        for (int i = 0; i < textLoader.ImgUrls.Count; i++)
                        {
                            if (!imageDic.ContainsKey(textLoader.ImgUrls[i]))
                            {
                                string directory = Server.MapPath("~/Temp");
                                string file = Path.Combine(directory, textLoader.ImgUrls[i].ToString());

                                //图片地址在TXL中已经进行编码回转
                                FileStream fstemp = new FileStream(file, FileMode.Open, FileAccess.Read);
                                byte[] bytestemp = new byte[fstemp.Length];

                                fstemp.Read(bytestemp, 0, (int)fstemp.Length);
                                fstemp.Close();
                                imageDic.Add(textLoader.ImgUrls[i], bytestemp);

                                offset++;
                            }
                        }
                    }

                    // The same target-content override as the text path, applied before the
                    // problems are written.
                    if (!string.IsNullOrEmpty(targetContentID))
                    {
                        importTargetDataAt_ContentID = Convert.ToInt32(targetContentID);
                        if (importTargetDataAt_ContentID > 0)
                        {
                            foreach (var key in textLoader.ModelObjects)
                            {
                                if (key.Value.GetType() == typeof(ProblemModel))
                                {
                                    ProblemModel p = key.Value as ProblemModel;
                                    p.ContentID = importTargetDataAt_ContentID;
                                }
                            }
                        }
                    }
                    // Returns one ID per created problem, in ModelObjects order. The paper step
                    // below pairs them with the models by position.
                    problemids = ImportExcelToDBSaveProblems(textLoader, imageDic, currentUserID);

                    //模拟卷子
                    if (Session["ImportPaperInfo"] != null)
                    {
                        DateTime dateUsed = DateTime.Now;
                        string info = string.Empty;
                        Session["isGeneratedPapers"] = null;


                        if (Session["ImportPaperInfo"] != null)
                        {
                            Nature.Common.Json.JsonObject json = new Nature.Common.Json.JsonObject(Session["ImportPaperInfo"].ToString());
                            paperName = json.getAttribute("paperName").ToString();
                            string staDateUsed = json.getAttribute("dateUsed").ToString();
                            if (!string.IsNullOrEmpty(staDateUsed))
                            {
                                dateUsed = Convert.ToDateTime(staDateUsed);
                            }
                            string classname = json.getAttribute("className").ToString();
                            string coursename = json.getAttribute("courseName").ToString();
                            Nature.Common.Json.JsonObject paperInfoJson = new Nature.Common.Json.JsonObject();
                            paperInfoJson.setAttribute("coursename", coursename);
                            paperInfoJson.setAttribute("classname", classname);
                            paperInfoJson.setAttribute("examtime", dateUsed.ToString("yyyy-MM-dd"));
                            info = paperInfoJson.ToString();
                        }
                        else if (Session["isGeneratedPapers"] != null)
                        {
                            paperName = Convert.ToString(Session["isGeneratedPapers"]);
                        }
                        else
                        {
                            if ("paper".Equals(type) || "questionnaire".Equals(type))
                            {
                                paperName = "导入试卷" + System.DateTime.Now.ToString("yyyyMMdd");
                            }
                        }
                        if (!string.IsNullOrEmpty(paperName))
                        {

                            // The working table is fetched here, but the paper is built from the
                            // loader's models and the returned IDs.
                            DataTable newWorkBook = (DataTable)Session["NewWorkDataTable"];
                            PAPERDESIGN pd = new PAPERDESIGN();
                            pd.Subject = SUBJECTManager.GetSubject(-1);
                            pd.PaperType = 0;
                            pd.Weight = 100;
                            decimal timeallocated = Nature.BLL.ConfigManager.GetNumber("DEFAULT_TimeAllocated", 90);
                            pd.TimeAllocated = Convert.ToInt32(timeallocated);
                            pd.Name = paperName;


                            double totalscore = 0, passscore = 0;
                            Dictionary<int, double> pd_queistionscore = new Dictionary<int, double>();
                            Dictionary<int, double> pd_queistiontype = new Dictionary<int, double>();
                            string problemsstring = string.Empty;

                            int offset = 0;
                            // Problems are paired with IDs by position: the n-th ProblemModel
                            // takes problemids[n]. The list from ImportExcelToDBSaveProblems must
                            // therefore hold exactly one ID per ProblemModel, in the same order.
                            Dictionary<int, object> sortedDic = textLoader.ModelObjects;
                            foreach (var kvp in sortedDic)
                            {
                                if (kvp.Value.GetType() == typeof(ProblemModel))
                                {
                                    ProblemModel problem = (ProblemModel)kvp.Value;
                                    double score = problem.featureValues[2];
                                    totalscore += score;

                                    int pid = problemids[offset];//分值
                                    // The rounded score and the type partition ID are both keyed
                                    // by problem ID, so the table row below can read them back.
                                    pd_queistionscore.Add(pid, double.Parse(score.ToString("0.0")));

                                    //问题类型
                                    Nature.Model.FEATUREPARTITION problemType = FEATUREPARTITIONManager.GetFeaturePartitonByValue(1, problem.featureValues[1]);
                                    pd_queistiontype.Add(pid, problemType.FeaturepartitionID);
                                    problemsstring += pid + ",";

                                    PROBLEM dbproblem = PROBLEMManager.GetProblem(pid);
                                    DataRow row = probelmtable.NewRow();
                                    row["Index"] = 0;
                                    row["Mark"] = pd_queistionscore[dbproblem.Problemid];
                                    row["ProblemID"] = dbproblem.Problemid;
                                    row["Details"] = dbproblem.Details;
                                    row["FeaturePartitionID"] = pd_queistiontype[dbproblem.Problemid];
                                    row["ProblemGroupID"] = dbproblem.Problemgroupid;
                                    probelmtable.Rows.Add(row);
                                    // The same first-seen rule for group rows as the text path,
                                    // with failures only logged.
                                    if (dbproblem.Problemgroupid != 0)
                                    {
                                        //如果不存在，创建试卷用试题组数据行
                                        try
                                        {
                                            DataRow[] rows = problemgrouptable.Select("ProblemGroupID=" + dbproblem.Problemgroupid);
                                            if (rows.Length == 0)
                                            {
                                                PROBLEMGROUP problemgroup = PROBLEMGROUPManager.GetProblemGroup(dbproblem.Problemgroupid);

                                                DataRow problemGroupsRow = problemgrouptable.NewRow();
                                                problemGroupsRow["ProblemGroupID"] = dbproblem.Problemgroupid;
                                                problemGroupsRow["Preamble"] = problemgroup.Preamble;
                                                problemGroupsRow["problemHierarchy"] = PROBLEMGROUPManager.GetProblemHierarchy(dbproblem.Problemgroupid);
                                                problemgrouptable.Rows.Add(problemGroupsRow);
                                            }
                                        }
                                        catch (Exception exp)
                                        {
                                            Logger.Log(Logger.LEVEL.ERROR, "ImportDataTxt2DBSave", exp.Message + exp.StackTrace);
                                        }
                                    }
                                    offset++;
                                }
                            }


                            // The same 60% rule, computed on doubles. The paper's time and totals
                            // are then read from the saved design instead of being recomputed.
                            passscore = totalscore * 0.6f;
                            pd.Score = float.Parse(totalscore.ToString("0.0"));
                            pd.PassingScore = float.Parse(passscore.ToString("0.0"));
                            pd.DatePublish = DateTime.Now;

                            //创建试卷设计
                            int styleid = PAPERDESIGNManager.AddPaperDesign(pd);
                            //创建试卷
                            string paperdesignname = Session["LoginUserID"].ToString();
                            PAPER paper = new PAPER();
                            PAPERDESIGN pdTemp = PAPERDESIGNManager.GetPaperDesign(styleid);
                            paper.PaperDesign = pdTemp;
                            paper.CreateID = Convert.ToInt32(paperdesignname);
                            paper.BranchGroupID = CacheManager.GetCache_UserInfo(paper.CreateID).BranchGroupID;
                            paper.Description = courseID.ToString();
                            paper.Problems = this.SaveProblems(problemsstring, -1, probelmtable, problemgrouptable);
                            paper.TimeAllocated = pdTemp.TimeAllocated;
                            paper.TotalScore = Convert.ToDecimal(pdTemp.Score);
                            paper.PassingScore = Convert.ToDecimal(pdTemp.PassingScore);
                            paper.DateUsed = dateUsed;
                            paper.Name = paperName;
                            paper.ExtProperties = info;

                            paperID = PaperManager.AddPaper(paper);
                            Session["Import_PaperID"] = paperID;
                        }
                    }
                }
                // Problem imports (an empty type or "problems") are logged as Problem_Import with
                // the count, the course, the original file name and the ID list. Every other type
                // is logged as Paper_Insert, naming the file, the count and the paper, with the
                // paper ID as JSON.
                if (
                   "".Equals(type) || "problems".Equals(type))
                {
                    ActionParams ap = new ActionParams(3);
                    ap.AddParam(new ActionParam(ParamType.N_PROBLEM, problemids.Count));
                    ap.AddParam(new ActionParam(ParamType.P_COURSE, courseID, COURSEManager.GetCourseById(courseID).Name));
                    string originName = Session["CurImport_OriginName"].ToString();
                    ap.AddParam(new ActionParam(ParamType.P_FILE, originName));
                    ap.AddParam(new ActionParam(ParamType.P_ARRAY, problemids));
                    USERLOGManager.InsertUserLog(currentUserID, System.DateTime.Now, Session[SessionList.CurUserHostAddress].ToString(), UserLogAction.Problem_Import, ap);
                }
                else
                {
                    string originName = Session["CurImport_OriginName"].ToString();
                    USERLOGManager.InsertUserLog(currentUserID, System.DateTime.Now, Session[SessionList.CurUserHostAddress].ToString(), UserLogAction.Paper_Insert,
                        String.Format("从文件{0}中导入{1}小题，到试卷{2}中。", originName, problemids.Count, paperName), "{\"paperid\":" + paperID + "}");
                }

                // Set last, after every database write and log entry. ResponseProblemsDetails
                // reports completion only once this key is present.
                Session["Txt2DB_ThreadEnd"] = true;
            };//end thread function

            // The worker runs detached. This reply goes back before any work is done, and the
            // client polls for progress afterwards.
            thread = new Thread(threadStarter);
            thread.Start();

            Response.Write("{success:true,start:true}  ");
        }
        else
        {
            ResponseProblemsDetails();
        }
    }
    private string BuildPaper(BaseProblemParser parser)
    {
        foreach (BuildingProblem p in parser.Problems)
        {

        }
        return string.Empty;
    }
    /// <summary>
    /// Makes an imported questionnaire usable at once. It inserts the default test settings for the
    /// paper and arranges it from now until seven days later for the logged-in user, and
    /// BatcVolumeSetManager.SaveTeacher records that user against the paper.
    /// </summary>
    private void SaveNewQuestionnaire(int paperID, string paperName)
    {
        //创建 TestSetting
        string info = TestSettingManager.GetDefaultSettings();
        TestSettingManager.InsertTestSetting(Convert.ToInt32(paperID), 0, -2, info, paperID);

        //创建 TestArrange
        int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        TestArrangeManager.AddArrange(Convert.ToInt32(paperID), paperName, Convert.ToDateTime(DateTime.Now), Convert.ToDateTime(DateTime.Now.AddDays(7)), 1, userID, 0);

        //班级
        BatcVolumeSetManager.SaveTeacher(paperID, userID);
    }

    /// <summary>
    /// Column validation is bypassed for this plugin configuration: the reply always claims full
    /// columns and a valid format.
    /// </summary>
    private void CheckColumnNamesXM()
    {
        Response.Write("{success:true,columnIsFull:true,format:true}");
    }
    /// <summary>
    /// Checks that the chosen Excel sheet or Access table has the 题干, 题型 and 答案 headers, and
    /// records which cells of those columns are empty in Session["IsTypeEmpty"]. On success it
    /// stores the data as Session["NewWorkDataTable"]; for Excel it first passes the data through a
    /// new ExcelLoad cached as the session's loader. The replies carry columnIsFull and format
    /// flags.
    /// </summary>
    private void CheckColumnNames()
    {
        string strException = string.Empty;
        List<string> colsList;//验证列名
        int stemColumn = 0;//题干排在第几列
        int typeColumn = 0;//题型排在第几列
        int answerColumn = 0;//答案排在第几列
        int columnIndex = 0;
        DataTable newTable = null;

        string ext = Session[SessionList.CurSourceType].ToString().Trim();
        // For Excel, row 0 holds the headers. Each header becomes a column of newTable and the
        // positions of the three required names are remembered, then rows 1 to MaxDataRow are
        // copied as trimmed strings. A repeated header text makes Columns.Add throw.
        if (ext == "xls" || ext == "xlsx")
        {
            colsList = new List<string>();
            //n1,n2,n3 列数对象，标记要添加题干的位置
            newTable = new DataTable();
            string tablename = Session["ExcelName"].ToString();
            Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(Session["curTextFile"].ToString());

            Aspose.Cells.Worksheet sheet = workbook.Worksheets[tablename];
            Aspose.Cells.Cells cells = sheet.Cells;
            for (int i = 0; i < cells.MaxDataColumn + 1; i++)
            {
                string cn = cells[0, i].StringValue.Trim();
                newTable.Columns.Add(cn);
                colsList.Add(cn);
                if ("题干".Equals(cn))
                {
                    stemColumn = i;
                }
                if ("题型".Equals(cn))
                {
                    typeColumn = i;
                }
                if ("答案".Equals(cn))
                {
                    answerColumn = i;
                }
            }
            for (int i = 1; i < cells.MaxDataRow + 1; i++)
            {
                DataRow row = newTable.NewRow();
                for (int j = 0; j < cells.MaxDataColumn + 1; j++)
                {
                    string cellText = cells[i, j].StringValue.Trim();
                    row[cells[0, j].StringValue.Trim()] = cellText;
                }
                newTable.Rows.Add(row);
            }
        }
        else//上传源文件是Access(.mdb)
        {
            colsList = new List<string>();
            //n1,n2,n3 列数对象，标记要添加题干的位置

            string myconn = Session["curTextFile"].ToString();
            // For Access, AccessLoad reads the named table from the uploaded file, and the column
            // positions are found by name in the same way.
            AccessLoad l = new AccessLoad();
            string mydataname = Session["AccessName"].ToString().Trim();

            newTable = l.GetTable(myconn, mydataname);
            foreach (DataColumn col in newTable.Columns)
            {
                colsList.Add(col.ColumnName);
                if (col.ColumnName.Trim() == ("题干".Trim()))
                {
                    stemColumn = columnIndex;
                }
                if (col.ColumnName.Trim() == ("题型".Trim()))
                {
                    typeColumn = columnIndex;
                }
                if (col.ColumnName.Trim() == ("答案".Trim()))
                {
                    answerColumn = columnIndex;
                }

                columnIndex++;
            }
        }


        // The headers are checked in the order stem, type, answer, and only the first missing one
        // is reported.
        if (!colsList.Contains("题干"))
        {
            Response.Write("{success:true,columnIsFull:false,msg:\"缺少列名 [提干],请在线下修改\"}");
        }
        else if (!colsList.Contains("题型"))
        {
            Response.Write("{success:true,columnIsFull:false,msg:\"缺少列名 [题型],请在线下修改\"}");
        }
        else if (!colsList.Contains("答案"))
        {
            Response.Write("{success:true,columnIsFull:false,msg:\"缺少列名 [答案],请在线下修改\"}");
        }
        else
        {
            string emptyStemMark = string.Empty;
            string emptyTypeMark = string.Empty;
            string emptyAnswerMark = string.Empty;
            DataTable emptyCellTable = new DataTable();
            emptyCellTable.Columns.Add("题干");
            emptyCellTable.Columns.Add("题型");
            emptyCellTable.Columns.Add("答案");
            if (ext == "xls" || ext == "xlsx")
            {
                //判断选中列中是否有空项或错误项
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(Session["curTextFile"].ToString());
                string tablename = Session["ExcelName"].ToString();

                Aspose.Cells.Worksheet sheet = workbook.Worksheets[tablename];
                Aspose.Cells.Cells cells = sheet.Cells;
                // For each data row, emptyCellTable holds the sheet row number in a column when
                // that source cell is empty and "" otherwise. For example, an empty answer in
                // sheet row 5 yields "5" under 答案.
                for (int i = 1; i < cells.MaxDataRow + 1; i++)
                {
                    DataRow row = emptyCellTable.NewRow();
                    string cellText = cells[i, stemColumn].StringValue.Trim();
                    row["题干"] = string.IsNullOrEmpty(cellText) ? "" + i + "" : "";
                    cellText = cells[i, typeColumn].StringValue.Trim();
                    row["题型"] = string.IsNullOrEmpty(cellText) ? "" + i + "" : "";
                    cellText = cells[i, answerColumn].StringValue.Trim();
                    row["答案"] = string.IsNullOrEmpty(cellText) ? "" + i + "" : "";
                    emptyCellTable.Rows.Add(row);
                }
            }
            else
            {
                // Access rows are numbered from 1 for the same purpose.
                int rowNum = 1;//跳过第一行列名
                foreach (System.Data.DataRow row in newTable.Rows)
                {
                    DataRow dtRow = emptyCellTable.NewRow();
                    if (string.IsNullOrEmpty(row["题干"].ToString().Trim()))
                    {
                        dtRow["题干"] = rowNum;
                    }
                    else
                    {
                        dtRow["题干"] = "";
                    }
                    if (string.IsNullOrEmpty(row["题型"].ToString().Trim()))
                    {
                        dtRow["题型"] = rowNum;
                    }
                    else
                    {
                        dtRow["题型"] = "";
                    }
                    if (string.IsNullOrEmpty(row["答案"].ToString().Trim()))
                    {
                        dtRow["答案"] = rowNum;
                    }
                    else
                    {
                        dtRow["答案"] = "";
                    }
                    emptyCellTable.Rows.Add(dtRow);

                    rowNum++;
                }
            }

            Session["IsTypeEmpty"] = emptyCellTable;

            // With no data rows at all, the import is refused.
            if (emptyCellTable.Rows.Count < 1)
            {
                Response.Write("{success:true,columnIsFull:false,msg:\"源数据不存在任何记录，转库终止\"}");
                return;
            }
            DataTable workDataTable = new DataTable();

            // Each mark becomes non-empty as soon as its column has at least one empty cell
            // anywhere in the table.
            foreach (DataRow dr in emptyCellTable.Rows)
            {
                if (!string.IsNullOrEmpty(dr["题干"].ToString()))
                {
                    emptyStemMark = "abc";
                }
                if (!string.IsNullOrEmpty(dr["题型"].ToString()))
                {
                    emptyTypeMark = "abc";
                }
                if (!string.IsNullOrEmpty(dr["答案"].ToString()))
                {
                    emptyAnswerMark = "abc";
                }
            }
            bool formatOk = false;
            if (ext == "xls" || ext == "xlsx")
            {
                // The format is rejected only when all three columns each contain an empty cell.
                // If just one or two do, the data is accepted.
                if ((!string.IsNullOrEmpty(emptyStemMark)) && (!string.IsNullOrEmpty(emptyTypeMark)) && (!string.IsNullOrEmpty(emptyAnswerMark)))
                {
                    //标记未保存错误
                    formatOk = false;
                }
                else
                {

                    string tablename = Session["ExcelName"].ToString();
                    string filePath = Session["curTextFile"].ToString();

                    TextSettings setting = null;
                    // Settings come from Session when FormatSave or an earlier check stored them;
                    // otherwise they are the user's saved settings, with IgnoreWrap forced on when
                    // the PluginName config equals NatureBanksPlugin. The result is cached in
                    // Session for the following steps.
                    if (Session["curTextSettings"] == null)
                    {
                        setting = TextSettingsManager.GetCurrentSettings(Convert.ToInt32(Session[SessionList.LoginUserID]));

                        string pluginName = Nature.BLL.ConfigManager.GetConfig("PluginName");
                        if ("NatureBanksPlugin".Equals(pluginName))
                        {
                            setting.IgnoreWrap = true;
                        }

                        Session["curTextSettings"] = setting;
                    }
                    else
                    {
                        setting = (TextSettings)Session["curTextSettings"];
                    }
                    // A new ExcelLoad replaces any cached loader for this session. The partition,
                    // feature and import steps all find it under the same cache key.
                    ExcelLoad loader = new ExcelLoad(setting);
                    workDataTable = loader.LoadExcel(tablename, filePath);
                    HttpRuntime.Cache.Insert(SessionList.CurTextLoader + Session.SessionID, loader);
                    // A 分值 column is renamed to 分值单位 unless that name already exists.
                    // FeatureValuesSave skips 分值单位 and 题型 when reading feature columns.
                    if (workDataTable.Columns.Contains("分值")
                        && !workDataTable.Columns.Contains("分值单位"))
                    {
                        workDataTable.Columns["分值"].ColumnName = "分值单位";
                    }
                    formatOk = true;
                }
            }
            else if (ext == "mdb")//(.mdb)
            {
                // Access data follows the same empty-cell rule, but no loader is created here.
                if ((!string.IsNullOrEmpty(emptyStemMark)) && (!string.IsNullOrEmpty(emptyTypeMark)) && (!string.IsNullOrEmpty(emptyAnswerMark)))
                {
                    //标记未保存错误
                    formatOk = false;

                }
                else
                {
                    formatOk = true;
                }
            }

            // Excel keeps the table parsed by the loader; Access keeps the raw table read above.
            if (formatOk)
            {
                if (ext == "xls" || ext == "xlsx")
                {


                    Session["NewWorkDataTable"] = workDataTable;
                }
                else
                {
                    Session["NewWorkDataTable"] = newTable;
                }
                Response.Write("{success:true,columnIsFull:true,format:true}");
            }
            else
            {
                Response.Write("{success:true,columnIsFull:true,format:false}");
            }
        }
    }

    /// <summary>
    /// Turns the marker choices from the format page into two things. One is an XML settings
    /// document saved per user, inserted when none exists and updated otherwise. The other is a
    /// TextSettings object of regular expressions, stored in Session and pushed into the cached
    /// loader. Empty marker fields fall back to defaults; for example an empty key marker becomes
    /// 答案:.
    /// </summary>
    private void FormatSave()
    {
        int userid = Convert.ToInt32(Session[SessionList.LoginUserID]);
        //来自用户菜单
        string problemTypeSetting = Request.Form["problemTypeSetting"];
        string groupSetting = Request.Form["groupSetting"];
        string problemNumSetting = Request.Form["problemNumSetting"];
        string subsSetting = Request.Form["subsSetting"];
        string keySetting = Request.Form["keySetting"];
        // These six fields are trimmed without a null check, so the form must always post them.
        string analysisSetting = Request.Form["analysisSetting"].Trim();

        string blankSplitSetting = Request.Form["blankSplitSetting"];
        string analysisRightSetting = Request.Form["analysisRightSetting"].Trim();
        string analysisWrongSetting = Request.Form["analysisWrongSetting"].Trim();
        string analysisSplitSetting = Request.Form["analysisSplitSetting"].Trim();
        string judgeRightSetting = Request.Form["judgeRightSetting"].Trim();
        string judgeWrongSetting = Request.Form["judgeWrongSetting"].Trim();

        // The answer-area separator counts only when hasAnswerArea is posted non-empty; otherwise
        // it is blanked here and again further down.
        string hasAnswerArea = Request.Form["hasAnswerArea"];
        string answerSplitSetting = string.Empty;
        if (!string.IsNullOrEmpty(hasAnswerArea))
        {
            answerSplitSetting = Request.Form["answerSplitSetting"];
        }
        else
        {
            answerSplitSetting = string.Empty;
        }

        // Each flag is false when absent; a value that is present must parse as a boolean such as
        // "true" or "false".
        string isignorewrap = Request.Form["isIgnoreWrap"];
        bool ignorewrap = false;
        if (!string.IsNullOrEmpty(isignorewrap))
        {
            ignorewrap = Convert.ToBoolean(isignorewrap);
        }

        string hasFeatureLine = Request.Form["hasFeatureLine"];
        bool tmpHasFeatureLine = false;
        if (!string.IsNullOrEmpty(hasFeatureLine))
        {
            tmpHasFeatureLine = Convert.ToBoolean(hasFeatureLine);
        }
        //检查重复试题
        string isCheckRepeatPro = Request.Form["isCheckRepeatPro"];
        bool checkrepeatpro = false;
        // Reset to false first so an earlier choice never survives. The import and progress steps
        // read this key to decide on the similarity review.
        Session["isCheckRepeatPro"] = checkrepeatpro;
        if (!string.IsNullOrEmpty(isCheckRepeatPro))
        {
            checkrepeatpro = Convert.ToBoolean(isCheckRepeatPro);
            Session["isCheckRepeatPro"] = checkrepeatpro;
        }

        //选项个数
        string optionCount = Request.Form["optionCount"];
       

        // The template fixes the element names; the values inside are overwritten from the form
        // straight after loading.
        string str = "<TagKeySetting><TagSetting><problemTypeData>一、</problemTypeData><problemNumData>1、</problemNumData><groupData>组题:</groupData><subsData>A、</subsData>  ";
        str += "<keyData>答案:</keyData><analysisData>解析:</analysisData><answerSplitData>答案区域:</answerSplitData></TagSetting>";
        str += "<AnswerSetting><blankData>;</blankData><analysisSplitData>;</analysisSplitData><analysisRightData>√</analysisRightData><analysisWrongData>×</analysisWrongData>";
        str += "<judgeRightData>√</judgeRightData><judgeWrongData>×</judgeWrongData></AnswerSetting></TagKeySetting>";
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(str);

        XmlNode problemtypenode = doc.DocumentElement.SelectSingleNode("//problemTypeData");
        // The conditional assignment also updates the local variable, so the regular expressions
        // built further down see the default too. The same pattern is used for the key, group,
        // analysis and judgement markers.
        problemtypenode.InnerText = problemTypeSetting == string.Empty ? (problemTypeSetting = "一、") : problemTypeSetting;
        XmlNode subsnode = doc.DocumentElement.SelectSingleNode("//subsData");
        // The option and problem-number markers are copied as posted, with no default.
        subsnode.InnerText = subsSetting;
        XmlNode problemnumnode = doc.DocumentElement.SelectSingleNode("//problemNumData");
        problemnumnode.InnerText = problemNumSetting;
        XmlNode keynode = doc.DocumentElement.SelectSingleNode("//keyData");
        keynode.InnerText = keySetting == string.Empty ? (keySetting = "答案:") : keySetting;
        XmlNode groupnode = doc.DocumentElement.SelectSingleNode("//groupData");
        groupnode.InnerText = groupSetting == string.Empty ? (groupSetting = "组题:") : groupSetting;
        XmlNode analysisnode = doc.DocumentElement.SelectSingleNode("//analysisData");
        analysisnode.InnerText = analysisSetting == string.Empty ? (analysisSetting = "解析:") : analysisSetting;

        XmlNode blanknode = doc.DocumentElement.SelectSingleNode("//blankData");
        blanknode.InnerText = blankSplitSetting;
        XmlNode analysissplitnode = doc.DocumentElement.SelectSingleNode("//analysisSplitData");
        analysissplitnode.InnerText = analysisSplitSetting;
        XmlNode analysisrightnode = doc.DocumentElement.SelectSingleNode("//analysisRightData"); ;
        analysisrightnode.InnerText = analysisRightSetting == string.Empty ? (analysisRightSetting = "√") : analysisRightSetting;
        XmlNode analysiswrongnode = doc.DocumentElement.SelectSingleNode("//analysisWrongData");
        analysiswrongnode.InnerText = analysisWrongSetting == string.Empty ? (analysisWrongSetting = "×") : analysisWrongSetting;
        XmlNode judgerightnode = doc.DocumentElement.SelectSingleNode("//judgeRightData");
        judgerightnode.InnerText = judgeRightSetting == string.Empty ? (judgeRightSetting = "√") : judgeRightSetting;
        XmlNode judgewrongnode = doc.DocumentElement.SelectSingleNode("//judgeWrongData");
        judgewrongnode.InnerText = judgeWrongSetting == string.Empty ? (judgeWrongSetting = "×") : judgeWrongSetting;

        // The hasAnswerArea attribute records whether the field was posted; without it the element
        // text is emptied.
        XmlElement answerSplitnode = (XmlElement)doc.DocumentElement.SelectSingleNode("//answerSplitData");
        if (!string.IsNullOrEmpty(hasAnswerArea))
        {
            answerSplitnode.SetAttribute("hasAnswerArea", "true");
        }
        else
        {
            answerSplitnode.SetAttribute("hasAnswerArea", "false");
            answerSplitSetting = string.Empty;
        }
        answerSplitnode.InnerText = answerSplitSetting;

        // None of these three elements is in the template, so on this new document the append
        // branch is the one taken. Their text is a lower-case "true" or "false".
        XmlElement ignoreWrapElement = (XmlElement)doc.DocumentElement.SelectSingleNode("//IsIgnoreWrap");
        if (ignoreWrapElement == null)
        {
            ignoreWrapElement = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("IsIgnoreWrap"));
        }
        ignoreWrapElement.InnerText = ignorewrap.ToString().ToLower();


        XmlElement hasFeatureLineElement = (XmlElement)doc.DocumentElement.SelectSingleNode("//HasFeatureLine");
        if (hasFeatureLineElement == null)
        {
            hasFeatureLineElement = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("HasFeatureLine"));
        }
        hasFeatureLineElement.InnerText = tmpHasFeatureLine.ToString().ToLower();

        XmlElement checkrepeatproElement = (XmlElement)doc.DocumentElement.SelectSingleNode("//CheckRepeatPro");
        if (checkrepeatproElement == null)
        {
            checkrepeatproElement = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("CheckRepeatPro"));
        }
        checkrepeatproElement.InnerText = checkrepeatpro.ToString().ToLower();

        // OptionCount is written only when the field is posted.
        if (!string.IsNullOrEmpty(optionCount))
        {
            XmlElement choiceCountProblem = (XmlElement)doc.DocumentElement.SelectSingleNode("//OptionCount");
            if (choiceCountProblem == null)
            {
                choiceCountProblem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OptionCount"));
            }
            choiceCountProblem.InnerText = optionCount.Trim();
        }


        string xmlschemestr = doc.OuterXml;
        // The last argument tells UpdateOrInsertTextSetting which case applies: 0 when the user
        // has no saved settings yet, 1 when a row exists.
        UserTextSetting userTextSetting = TextSettingsManager.LoadTextSettings(userid);
        if (null == userTextSetting)
        {
            TextSettingsManager.UpdateOrInsertTextSetting(userid, xmlschemestr, 0);
        }
        else
        {
            TextSettingsManager.UpdateOrInsertTextSetting(userid, xmlschemestr, 1);
        }

        // From here on the markers are compiled into the regular expressions the loaders match
        // against.
        TextSettings setting = new TextSettings();

        //章节和试卷部分的正则表达式
        setting.PartitionStart = @"^[\s]*[一二三四五六七八九十百零]{1,5}、";

        // Colons are normalised so either width matches. The full-width colon is folded to ":" and
        // every ":" then becomes the class [：:]; for example 组题: yields ^[\s]*组题[：:].
        groupSetting = groupSetting.Replace("：", ":").Replace(":", "[：:]");
        setting.GroupStart = @"^[\s]*" + groupSetting;

        // The problem-number marker is one sample digit plus its separator, so Substring(1) keeps
        // the separator. "1、" gives ProblemStart ^[\s]*[1-9][0-9]{0,4}[、], matching 1 to 99999
        // followed by 、. A "." separator is widened to both the half-width and the full-width dot.
        string problemDot = ".";
        if (!string.IsNullOrEmpty(problemNumSetting))
        {
            problemDot = problemNumSetting.Substring(1);
            if (".".Equals(problemDot))
            {
                problemDot = @".．";
            }
        }
        setting.ProblemStart = @"^[\s]*[1-9][0-9]{0,4}[" + problemDot + "]";

        keySetting = keySetting.Replace("：", ":").Replace(":", "[：:]");
        setting.AnswerStart = @"^[\s]*" + keySetting;

        // The option marker follows the same rule. "A、" gives OptionStart \b[A][、], the letter A
        // followed by the separator at a word boundary.
        string subDot = ".";
        if (!string.IsNullOrEmpty(subsSetting))
        {
            subDot = subsSetting.Substring(1);
            if (".".Equals(subDot))
            {
                subDot = @".．";
            }
        }
        setting.OptionStart = @"\b[A][" + subDot + "]";

        // Convert.ToInt32 throws on non-numeric text, and that ends in the page-level catch.
        if (!string.IsNullOrEmpty(optionCount))
        {
            setting.OptionCount = Convert.ToInt32(optionCount);
        }

        // Blank-answer separators form a repeated character class, with &nbsp; turned into \s. ";"
        // gives [;]+ and ";&nbsp;" gives [;\s]+.
        blankSplitSetting = blankSplitSetting.Replace("&nbsp;", "\\s");
        setting.AnswerFB = @"[" + blankSplitSetting + "]+";


        // If the user's "right" marker is one of the built-in symbols, the pattern is just the two
        // built-ins; otherwise it becomes a third alternative. For example "T" becomes T|对|√,
        // giving AnswerYN_Y ^(\s)*(T|对|√).
        if (!("对√".Contains(judgeRightSetting)))
        {
            judgeRightSetting += "|对|√";
        }
        else
        {
            judgeRightSetting = "对|√";
        }

        // The "wrong" marker follows the same rule with its own built-in symbols.
        if (!("错×".Contains(judgeWrongSetting)))
        {
            judgeWrongSetting += "|错|×";
        }
        else
        {
            judgeWrongSetting = "错|×";
        }

        setting.AnswerYN_Y = @"^(\s)*(" + judgeRightSetting + ")";
        setting.AnswerYN_N = @"^(\s)*(" + judgeWrongSetting + ")";

        // The analysis right and wrong markers are combined with their built-ins the same way for
        // AnswerYNR_Y and AnswerYNR_N.
        if (!("对√".Contains(analysisRightSetting)))
        {
            analysisRightSetting += "|对|√";
        }
        else
        {
            analysisRightSetting = "对|√";
        }

        if (!("错×".Contains(analysisWrongSetting)))
        {
            analysisWrongSetting += "|错|×";
        }
        else
        {
            analysisWrongSetting = "错|×";
        }

        setting.AnswerYNR_Y = @"^(\s)*(" + analysisRightSetting + ")";
        setting.AnswerYNR_N = @"^(\s)*(" + analysisWrongSetting + ")";

        // The analysis split characters become a single-character class; for example ";" gives
        // [;].
        setting.AnswerYNR_SPLIT = "[" + analysisSplitSetting + "]";
        analysisSetting = analysisSetting.Replace("：", ":").Replace(":", "[：:]");
        // DescriptionStart requires the analysis marker at the start of a new line, after optional
        // spaces or tabs.
        setting.DescriptionStart = @"\n[\s\t]*" + analysisSetting;

        // The answer-area pattern applies the same colon rule; it stays empty when hasAnswerArea
        // was not posted.
        if (!string.IsNullOrEmpty(hasAnswerArea))
        {
            setting.AnswerAREA_SPLIT = @"^[\s]*" + answerSplitSetting.Replace("：", ":").Replace(":", "[：:]");
        }
        else
        {
            setting.AnswerAREA_SPLIT = string.Empty;
        }

        setting.IgnoreWrap = ignorewrap;
        setting.HasFeatureLine = tmpHasFeatureLine;
        setting.CheckRepeatPro = checkrepeatpro;

        // The settings go into Session for loaders created later.
        Session["curTextSettings"] = setting;

        // The settings are also pushed into the loader already cached for the current source type.
        // If no loader is cached, or the cast fails, the exception is ignored and success is still
        // returned.
        try
        {
            object type = Session[SessionList.CurSourceType];
            string sourcetype = string.Empty;
            if (type != null)
            {
                sourcetype = type.ToString().ToLower();
            }

            if (sourcetype == "xls" || sourcetype == "xlsx" || sourcetype == "mdb")
            {
                ExcelLoad excelLoader = (ExcelLoad)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
                excelLoader.SetTextSettings(setting);
            }
            else if (sourcetype == "docx" || sourcetype == "doc" || sourcetype == "txt" || sourcetype == "html" || sourcetype == "htm")
            {
                TextLoader textLoader = (TextLoader)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
                textLoader.SetTextSettings(setting);
            }
        }
        catch (Exception)
        { }
        Response.Write("{success:true}");
    }

    private void FeatureValuesEditedSave_WELLENIX()
    {
        string gradeValues_problemLists = Request.Form["problemLists"];
        if (!string.IsNullOrEmpty(gradeValues_problemLists))
        {
            List<FEATURE> features = FEATUREManager.GetFeaturesByCouID(Convert.ToString(Session[SessionList.CurCourseID]));

            JsonTextParser parser = new JsonTextParser();
            Object parsed = parser.Parse(gradeValues_problemLists);
            JsonArray problemList = (JsonArray)parsed;
            for (int i = 0; i < problemList.Count; i++)
            {
                if (problemList.Items[i].GetType().ToString() == "Nature.Common.Json.JsonObject")
                {
                    JsonObject json = (JsonObject)problemList.Items[i];
                    int lineNum = Convert.ToInt32(json.getAttribute("lineNum"));
                }
            }
        }

        Response.Write("{success:true}");
    }

    /// <summary>
    /// Applies batch edits from the review grid. problemLists is a JSON array of objects keyed by
    /// lineNum, which is the ModelObjects key of a problem, plus contentID and one
    /// feature_&lt;FeatureID&gt; value per course feature. Line numbers not present in the loader
    /// are ignored, and feature 1, the type, is never changed here.
    /// </summary>
    private void FeatureValuesEditedSave()
    {
        string gradeValues_problemLists = Request.Form["problemLists"];
        if (!string.IsNullOrEmpty(gradeValues_problemLists))
        {
            List<FEATURE> features = FEATUREManager.GetFeaturesByCouID(Convert.ToString(Session[SessionList.CurCourseID]));

            JsonTextParser parser = new JsonTextParser();
            Object parsed = parser.Parse(gradeValues_problemLists);
            JsonArray problemList = (JsonArray)parsed;
            for (int i = 0; i < problemList.Count; i++)
            {
                // Only items whose runtime type name contains Json.JsonObject are handled; other
                // array entries are skipped.
                if (problemList.Items[i].GetType().ToString().Contains("Json.JsonObject"))
                {
                    JsonObject json = (JsonObject)problemList.Items[i];
                    int lineNum = Convert.ToInt32(json.getAttribute("lineNum"));

                    string ext = Session[SessionList.CurSourceType].ToString().Trim();
                    if (ext == "xls" || ext == "xlsx" || ext == "mdb")
                    {
                        ExcelLoad loader = (ExcelLoad)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
                        // For spreadsheet sources the Dictionary indexer also adds features the
                        // model does not have yet. The text branch below only overwrites features
                        // that already exist.
                        if (loader.ModelObjects.ContainsKey(lineNum))
                        {
                            ProblemModel problemModel = (ProblemModel)loader.ModelObjects[lineNum];
                            problemModel.ContentID = Convert.ToInt32(json.getAttribute("contentID"));
                            // ContentName is looked up again so it matches the new content ID.
                            problemModel.ContentName = CONTENTManager.GetContentName(problemModel.ContentID);
                            foreach (FEATURE f in features)
                            {
                                if (f.FeatureID != 1)//未定义问题类型
                                {
                                    problemModel.featureValues[f.FeatureID] = Convert.ToDouble(json.getAttribute("feature_" + f.FeatureID));
                                }
                            }
                        }
                    }
                    else
                    {
                        TextLoader loader = (TextLoader)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
                        if (loader.ModelObjects.ContainsKey(lineNum))
                        {
                            ProblemModel problemModel = (ProblemModel)loader.ModelObjects[lineNum];
                            problemModel.ContentID = Convert.ToInt32(json.getAttribute("contentID"));
                            problemModel.ContentName = CONTENTManager.GetContentName(problemModel.ContentID);
                            foreach (FEATURE f in features)
                            {
                                if (f.FeatureID != 1)//未定义问题类型
                                {
                                    if (problemModel.featureValues.ContainsKey(f.FeatureID))//未创建的指标
                                    {
                                        problemModel.featureValues[f.FeatureID] = Convert.ToDouble(json.getAttribute("feature_" + f.FeatureID));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        Response.Write("{success:true}");
    }

    /// <summary>
    /// Stores pictures the user uploads for image references the source could not supply. Posted
    /// files are matched to the loader's ImgUrls by order: the j-th file fills the j-th URL not yet
    /// in the dictionary. For example, with URLs [a, b, c] and a already stored, file 0 becomes b
    /// and file 1 becomes c. There must be at least as many files as missing URLs, or postFiles[j]
    /// throws.
    /// </summary>
    private void uploadPicsSave()
    {
        HttpFileCollection postFiles = Request.Files;
        string ext = Session[SessionList.CurSourceType].ToString().Trim();
        if (ext == "xls" || ext == "xlsx" || ext == "mdb")
        {
            ExcelLoad loader = (ExcelLoad)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
            Dictionary<string, byte[]> imageDic = null;
            if (Session[SessionList.CurImageDic_Txt2DB] != null)
            {
                imageDic = (Dictionary<string, byte[]>)Session[SessionList.CurImageDic_Txt2DB];
            }
            else
            {
                imageDic = new Dictionary<string, byte[]>();
            }
            int j = 0;
            for (int i = 0; i < loader.ImgUrls.Count; i++)
            {
                if (!imageDic.ContainsKey(loader.ImgUrls[i]))
                {
                    // The buffer is sized from ContentLength and filled with a single Read call.
                    byte[] imageBytes = new byte[postFiles[j].ContentLength];
                    postFiles[j].InputStream.Read(imageBytes, 0, imageBytes.Length);
                    imageDic.Add(loader.ImgUrls[i], imageBytes);
                    j++;
                }
            }
            // Kept under CurImageDic_Txt2DB. The import uses it directly for Access and plain text
            // or HTML sources, while Word and Excel imports rebuild their own from disk.
            Session[SessionList.CurImageDic_Txt2DB] = imageDic;
        }
        else
        {
            TextLoader loader = (TextLoader)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
            Dictionary<string, byte[]> imageDic = null;
            if (Session[SessionList.CurImageDic_Txt2DB] != null)
            {
                imageDic = (Dictionary<string, byte[]>)Session[SessionList.CurImageDic_Txt2DB];
            }
            else
            {
                imageDic = new Dictionary<string, byte[]>();
            }
            int j = 0;
            for (int i = 0; i < loader.ImgUrls.Count; i++)
            {
                if (!imageDic.ContainsKey(loader.ImgUrls[i]))
                {
                    byte[] imageBytes = new byte[postFiles[j].ContentLength];
                    postFiles[j].InputStream.Read(imageBytes, 0, imageBytes.Length);
                    imageDic.Add(loader.ImgUrls[i], imageBytes);
                    j++;
                }
            }
            Session[SessionList.CurImageDic_Txt2DB] = imageDic;
        }
        Response.Write("{success:true}");
    }

    /// <summary>
    /// Saves the text the user edited online over curTextFile and reloads it. The text arrives
    /// Base64-encoded in "texts", decoded as UTF-8, or otherwise HTML-encoded in "txtContent". A
    /// decode failure replies txtFormat false with the exception message. The file keeps the
    /// encoding detected from its current content.
    /// </summary>
    private void editedContentSave()
    {
        string charset = "utf-8";
        string savedtext = string.Empty;
        string encodedText = Request.Form["texts"];
        if (!string.IsNullOrEmpty(encodedText))
        {
            try
            {
                savedtext = Util.DecodeBase64(charset, encodedText);
            }
            catch (Exception e)
            {
                JsonObject errorJson = new JsonObject();
                errorJson.setAttribute("success", true);
                errorJson.setAttribute("txtFormat", false);
                errorJson.setAttribute("msg", e.Message);
                Response.Write(errorJson.ToString());
                return;
            }
        }
        else
        {
            savedtext = Server.HtmlDecode(Request.Form["txtContent"]);
        }
        
        string txtPath = Session["curTextFile"].ToString();
        Encoding encoding = FileUtil.GetFileEncoding(txtPath);

        using (StreamWriter sw = new StreamWriter(txtPath, false, encoding))
        {
            sw.Write(savedtext);
            sw.Close();
        }

        // The cached TextLoader is reloaded in place and inserted again under the same key. This
        // step assumes a text source, since the cached object is cast to TextLoader.
        TextLoader textloader = (TextLoader)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
        textloader.LoadFileV3(txtPath);
        HttpRuntime.Cache.Insert(SessionList.CurTextLoader + Session.SessionID, textloader);

        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        // txtFormat reports whether LoadFileV3 produced no error messages.
        json.setAttribute("txtFormat", textloader.ErrMessage.Count == 0);
        Response.Write(json.ToString());
    }

    /// <summary>
    /// Performs the same save and reload as editedContentSave. If the text then loads without
    /// errors, it re-applies the partition mapping saved by PartitionMappingSave and runs Parse, so
    /// the problem list matches the edited text. TotalProblems is refreshed from the new
    /// ProblemCount.
    /// </summary>
    private void validTxtContentSave()
    {
        #region
        JsonObject json = new JsonObject();
        string charset = "utf-8";
        string savedtext = string.Empty;
        string encodedText = Request.Form["texts"];

        if (!string.IsNullOrEmpty(encodedText))
        {
            try
            {
                savedtext = Util.DecodeBase64(charset, encodedText);
            }
            catch (Exception e)
            {
                JsonObject errorJson = new JsonObject();
                errorJson.setAttribute("success", true);
                errorJson.setAttribute("txtFormat", false);
                errorJson.setAttribute("msg", e.Message);
                Response.Write(errorJson.ToString());
                return;
            }
        }
        else
        {
            savedtext = Server.HtmlDecode(Request.Form["txtContent"]);
        }

        string txtPath = Session["curTextFile"].ToString();
        Encoding encoding = FileUtil.GetFileEncoding(txtPath);
        using (StreamWriter sw = new StreamWriter(txtPath, false, encoding))
        {
            sw.Write(savedtext);
            sw.Close();
            sw.Dispose();
        }

        TextLoader loader = (TextLoader)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
        loader.LoadFileV3(txtPath);
        HttpRuntime.Cache.Insert(SessionList.CurTextLoader + Session.SessionID, loader);

        // With format errors the loader stays loaded but unparsed, and only txtFormat false is
        // returned.
        if (loader.ErrMessage.Count > 0)//存在格式问题
        {
            json.setAttribute("success", true);
            json.setAttribute("txtFormat", (loader.ErrMessage.Count == 0));
            Response.Write(json.ToString());
        }
        else//没有检查到格式问题，开始分离
        {
            // Requires curTextPartitionMapping to hold the JSON posted at the partition step; its
            // entries are matched to partitions by position.
            PartitionMappingToTextLoader((string)Session["curTextPartitionMapping"], loader);
            loader.Parse();

            HttpRuntime.Cache.Insert(SessionList.CurTextLoader + Session.SessionID, loader);
            Session[SessionList.TotalProblems] = loader.ProblemCount;

            json.setAttribute("success", true);
            json.setAttribute("txtFormat", (loader.ErrMessage.Count == 0));
            Response.Write(json.ToString());
        }
        #endregion
    }

    /// <summary>
    /// 检查源的格式,及解析提取.docx中文件
    /// </summary>
    private void CheckSourceFileFormat()
    {
        // Called after course selection. For text-like sources it resolves the settings, converts
        // Word to HTML (collecting images and formulas first) and HTML to text. It then loads the
        // result into a new TextLoader cached for the session and replies with txtFormat.
        // Spreadsheet and Access sources only get their settings resolved, since CheckColumnNames
        // creates their loader later; any failure replies success false with a readable message.
        try
        {
            string txtPath = Session["curTextFile"].ToString();
            string ext = Session[SessionList.CurSourceType].ToString();
            if (ext == "txt" || ext == "html" || ext == "htm" || ext == "doc" || ext == "docx")
            {
                Dictionary<string, string> dic_Images = new Dictionary<string, string>();
                TextSettings setting = null;
                // Settings come from Session when present; otherwise they are the user's saved
                // settings, with IgnoreWrap forced on for the NatureBanksPlugin configuration, and
                // are then cached in Session.
                if (Session["curTextSettings"] == null)
                {
                    setting = TextSettingsManager.GetCurrentSettings(Convert.ToInt32(Session[SessionList.LoginUserID]));

                    string pluginName = Nature.BLL.ConfigManager.GetConfig("PluginName");
                    if ("NatureBanksPlugin".Equals(pluginName))
                    {
                        setting.IgnoreWrap = true;
                    }

                    Session["curTextSettings"] = setting;
                }
                else
                {
                    setting = (TextSettings)Session["curTextSettings"];
                }

                if (ext == "doc" || ext == "docx")
                {
                    #region 读取Word文件......
                    //问题列表是否被误判为罗马数字，如果是则添加标记[题型]
                    Logger.Log(Logger.LEVEL.INFO, "CheckSourceFileFormat", "ServerFileName:" + txtPath);

                    // Only Sections[0] is scanned. Every list paragraph there whose numbering
                    // style is SimpChinNum1 gets a literal [题型] run inserted before its first
                    // child, so lists in later sections are left untouched.
                    Aspose.Words.Document words = new Aspose.Words.Document(txtPath);
                    List<Aspose.Words.Paragraph> doubtedParagraphs = new List<Aspose.Words.Paragraph>();
                    foreach (Aspose.Words.Paragraph para in words.Sections[0].Body.Paragraphs)
                    {
                        if (para.IsListItem)
                        {
                            string numStyle = (para.ListFormat.ListLevel.NumberStyle).ToString();
                            int startAt = para.ListFormat.ListLevel.StartAt;
                            if (numStyle == "SimpChinNum1")
                            {
                                string paragraphText = para.GetText();
                                doubtedParagraphs.Add(para);
                                Aspose.Words.Run run = new Aspose.Words.Run(words);
                                run.Text = ("[题型]");
                                para.InsertBefore(run, para.FirstChild);
                            }
                        }
                    }

                    //导出html
                    words.Save(txtPath + ".temp.html", Aspose.Words.SaveFormat.Html);
                    ext = "html";


                    //提取docx中的图片和公式
                    words.Save(txtPath + ".temp.docx", Aspose.Words.SaveFormat.Docx);
                    Session["Import_Dic_Images"] = null;
                    dic_Images = this.ReadImages(txtPath + ".temp.docx");
                    File.Delete(txtPath + ".temp.docx");
                    Session["Import_Dic_Images"] = dic_Images;

                    // From here curTextFile points at the exported HTML. The Word import later
                    // resolves image paths against its folder.
                    txtPath += ".temp.html";
                    Session["curTextFile"] = txtPath;
                    #endregion
                }

                TextLoader loader = new TextLoader(setting);

                string filename = txtPath;
                if (ext == "html" || ext == "htm")
                {
                    if (Session["Import_Dic_Images"] != null)
                    {
                        dic_Images = Session["Import_Dic_Images"] as Dictionary<string, string>;
                    }
                    // Html2Text writes a text version, given the extracted image and formula
                    // dictionary, and returns its path. That path becomes curTextFile, the file
                    // later online edits overwrite.
                    filename = loader.Html2Text(txtPath, dic_Images);
                    Session["curTextFile"] = filename;
                }

                string importType = Util.GetString(Session["Import_Type"]);
                // Questionnaires ignore answers and load through LoadQuestionnaire. The settings
                // object is the same instance held in Session, so IgnoreAnswers stays set for the
                // rest of the session.
                if ("questionnaire".Equals(importType))
                {
                    //调整设置
                    setting.IgnoreAnswers = true;
                    loader.LoadQuestionnaire(filename);
                }
                else
                {
                    loader.LoadFileV3(filename);
                }
                // The loader becomes the per-session state that every later step reads and
                // replaces under this key.
                HttpRuntime.Cache.Insert(SessionList.CurTextLoader + Session.SessionID, loader);


                
                JsonObject json = new JsonObject();
                json.setAttribute("success", true);
                if ("doc".Equals(ext)
                    && dic_Images.Count > 0)
                {
                    json.setAttribute("msg", "如果包含图片或公式，请上传docx格式。");
                }


                json.setAttribute("txtFormat", loader.ErrMessage.Count == 0);
                Response.Write(json.ToString());
            }
            else if (ext == "xls" || ext == "xlsx" || ext == "mdb")
            {
                TextSettings setting = null;
                if (Session["curTextSettings"] == null)
                {
                    setting = TextSettingsManager.GetCurrentSettings(Convert.ToInt32(Session[SessionList.LoginUserID]));

                    string pluginName = Nature.BLL.ConfigManager.GetConfig("PluginName");
                    if ("NatureBanksPlugin".Equals(pluginName))
                    {
                        setting.IgnoreWrap = true;
                    }

                    Session["curTextSettings"] = setting;
                }
                else
                {
                    setting = (TextSettings)Session["curTextSettings"];
                }

                // No loader exists yet for these sources, so the format is reported as fine until
                // CheckColumnNames examines the data.
                Response.Write("{success:true,txtFormat:true}");
                return;

            }
        }
        catch (Exception e)
        {
            JsonObject json = new JsonObject();
            json.setAttribute("success", false);
            string errMsg = "读取文件失败，无法正常解析！";
            // A failure inside Aspose's page layout gets a message about old MathType formulas and
            // a suggestion to split the file; every other failure gets the generic message.
            if (e.StackTrace.Contains("Aspose.Words.Document.UpdatePageLayout"))
            {
                errMsg = "读取文件失败！可能文件中包含低版本的MathType公式。<br>请尝试拆分成多个小文件上传！";
            }
            json.setAttribute("errMsg", errMsg);
            json.setAttribute("msg", errMsg);
            Response.Write(json.ToString());
            Logger.Log(Logger.LEVEL.ERROR, "CheckSourceFileFormat", e.Message + e.StackTrace);
        }
    }

    /// <summary>
    /// Extracts formulas and pictures from a .docx package in document order. It unzips into a
    /// timestamped folder under ~/Temp, maps relationship IDs to targets from document.xml.rels,
    /// and then streams word/document.xml. Every item found is numbered by one shared counter and
    /// keyed "&lt;n&gt;-&lt;kind&gt;"; for example a formula followed by a picture gives "1-公式" and
    /// "2-图片". The unzip folder is deleted before returning.
    /// </summary>
    private Dictionary<string, string> ReadImages(string filePath)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        //1 解压文件
        string curPath = Server.MapPath("~/Temp/Paper_" + System.DateTime.Now.ToString("yyyyMMddHHmmss"));
        if (!Directory.Exists(curPath))
        {
            Directory.CreateDirectory(curPath);
        }
        else
        {
            Directory.Delete(curPath, true);
            Directory.CreateDirectory(curPath);
        }

        ZipClass zipClass = new ZipClass();
        zipClass.UnZip(filePath, curPath);

        string xmlPath = curPath + @"\word\document.xml";
        string relXmlPath = curPath + @"\word\_rels\document.xml.rels";
        XmlDocument relDoc = new XmlDocument();
        // With XmlResolver set to null, no external entity or DTD referenced by the package XML is
        // fetched while loading.
        relDoc.XmlResolver = null;
        relDoc.Load(relXmlPath);
        Dictionary<string, string> relDic = new Dictionary<string, string>();
        // Relationship IDs must be unique, because a repeated Id makes Dictionary.Add throw.
        foreach (XmlNode node in relDoc.DocumentElement.ChildNodes)
        {
            XmlElement elm = (XmlElement)node;
            string id = elm.GetAttribute("Id");
            string target = elm.GetAttribute("Target");
            relDic.Add(id, target);
        }

        using (XmlTextReader reader = new XmlTextReader(xmlPath))
        {
            reader.XmlResolver = null;
            reader.Read();
            int offset = 0;
            List<string> lineNames = new List<string>();
            while (reader.Read())
            {
                reader.MoveToElement();
                // Element names are recorded so the group branch can look at the node read just
                // before the current one.
                lineNames.Add(reader.Name);

                // Office Math elements are stored as their raw outer XML.
                if (reader.Name == "m:oMath")
                {
                    if (reader.IsStartElement())
                    {
                        string script = reader.ReadOuterXml();
                        offset++;
                        result.Add(offset + "-公式", script);
                    }
                }

                if (reader.Name == "w:pict"
                    || reader.Name == "w:drawing")
                {
                    if (reader.IsStartElement())
                    {
                        string script = reader.ReadOuterXml();
                        offset++;

                        // The fragment is wrapped in <images><image> so XPath with the declared
                        // prefixes can search it as one document.
                        XmlDocument fragmentDoc = new XmlDocument();
                        fragmentDoc.LoadXml("<images><image>" + script + "</image></images>");
                        XmlNamespaceManager mgr = new XmlNamespaceManager(fragmentDoc.NameTable);
                        mgr.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                        mgr.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
                        mgr.AddNamespace("v", "urn:schemas-microsoft-com:vml");
                        mgr.AddNamespace("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
                        mgr.AddNamespace("o", "urn:schemas-microsoft-com:office:office");
                        mgr.AddNamespace("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

                        // For VML image data, each referenced part is copied next to the source
                        // .docx as <docx file name>.<relationship id><extension>, overwriting any
                        // earlier copy. For example the copy name "x.docx.temp.docx" with "rId7"
                        // and a .png part gives "x.docx.temp.docx.rId7.png". The entry stores the
                        // last copied name.
                        XmlNodeList matchedNodes = fragmentDoc.SelectNodes("//v:imagedata", mgr);
                        string imageName = "";
                        if (matchedNodes.Count > 0)
                        {
                            foreach (XmlNode node in matchedNodes)
                            {
                                string id = node.Attributes["r:id"].Value;

                                string relTarget = relDic[id];
                                string desFilePath = ResolvePackagePartPath(curPath, relTarget);
                                FileInfo info = new FileInfo(filePath);

                                imageName = info.Name + "." + id + new FileInfo(desFilePath).Extension;
                                File.Copy(desFilePath, Path.Combine(info.Directory.FullName, imageName), true);
                            }
                            result.Add(offset + "-图片", imageName);
                        }
                        else
                        {
                            // DrawingML inline drawings are kept as raw XML under "-图形".
                            matchedNodes = fragmentDoc.SelectNodes("//wp:inline", mgr);

                            if (matchedNodes.Count > 0)
                            {
                                result.Add(offset + "-图形", script);
                            }
                            else
                            {
                                // VML groups are stored as the whole wrapper document under "-组合",
                                // unless the previously read node's name contains Fallback; in
                                // that case the counter advances but nothing is stored.
                                matchedNodes = fragmentDoc.SelectNodes("//v:group", mgr);
                                if (matchedNodes.Count > 0)
                                {
                                    String previousLinename = lineNames[lineNames.Count - 2];
                                    if (!previousLinename.Contains("Fallback"))//如果是fallback行中的，跳过，以正常的图片截取为主
                                    {
                                        result.Add(offset + "-组合", fragmentDoc.InnerXml.ToString());
                                    }
                                }
                                else
                                {
                                    // Anything else is written to the console and logged, and only
                                    // the counter advances.
                                    Console.WriteLine("图形：" + script);
                                    Logger.Log(Logger.LEVEL.INFO, "Txt2DBSave.aspx", "未识别的图片,script" + script);
                                }
                            }
                        }
                    }
                }

                if (reader.Name == "w:object")
                {
                    if (reader.IsStartElement())
                    {
                        string script = reader.ReadOuterXml();

                        XmlDocument fragmentDoc = new XmlDocument();
                        fragmentDoc.LoadXml("<office2003><formula>" + script + "</formula><files></files></office2003>");
                        XmlNamespaceManager mgr = new XmlNamespaceManager(fragmentDoc.NameTable);
                        mgr.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                        mgr.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
                        mgr.AddNamespace("v", "urn:schemas-microsoft-com:vml");
                        mgr.AddNamespace("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
                        mgr.AddNamespace("o", "urn:schemas-microsoft-com:office:office");
                        mgr.AddNamespace("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

                        XmlNodeList matchedNodes = fragmentDoc.SelectNodes("//v:imagedata", mgr);
                        foreach (XmlNode node in matchedNodes)
                        {
                            string id = node.Attributes["r:id"].Value;

                            string relTarget = relDic[id];
                            // Part paths go through ResolvePackagePartPath, which throws for
                            // targets that resolve outside the unzip folder.
                            byte[] imageBytes = FileUtil.ReadFile(ResolvePackagePartPath(curPath, relTarget));
                            XmlElement fileElement = fragmentDoc.CreateElement("file");
                            fileElement.SetAttribute("id", id);
                            fileElement.SetAttribute("target", relTarget);
                            fileElement.AppendChild(fragmentDoc.CreateCDataSection(Convert.ToBase64String(imageBytes)));
                            fragmentDoc.DocumentElement.SelectSingleNode("files").AppendChild(fileElement);
                        }
                        XmlNodeList oleObjectNodes = fragmentDoc.SelectNodes("//o:OLEObject", mgr);
                        foreach (XmlNode node in oleObjectNodes)
                        {
                            string id = node.Attributes["r:id"].Value;

                            string relTarget = relDic[id];
                            byte[] imageBytes = FileUtil.ReadFile(ResolvePackagePartPath(curPath, relTarget));
                            XmlElement fileElement = fragmentDoc.CreateElement("file");
                            fileElement.SetAttribute("id", id);
                            fileElement.SetAttribute("target", relTarget);
                            fileElement.AppendChild(fragmentDoc.CreateCDataSection(Convert.ToBase64String(imageBytes)));
                            fragmentDoc.DocumentElement.SelectSingleNode("files").AppendChild(fileElement);
                        }
                        offset++;
                        result.Add(offset + "-公式2003", fragmentDoc.OuterXml);
                    }
                }
            }
            reader.Close();
        }

        // The method waits 50 ms before the delete and again after it. DeleteDirectory logs
        // instead of throwing, so a folder that cannot be removed is left behind.
        Thread.Sleep(50);
        if (Directory.Exists(curPath))
        {
            this.DeleteDirectory(curPath);
            Logger.Log(Logger.LEVEL.INFO, "PaperExportWord", "delete " + curPath);
            Thread.Sleep(50);
        }

        return result;
    }

    /// <summary>
    /// Resolves a relationship target relative to the package's word folder and refuses results
    /// outside the package. With C:\T\P as the package, "media/image1.png" gives
    /// C:\T\P\word\media\image1.png, while "../../x" lands outside C:\T\P\ and throws
    /// InvalidOperationException. The trailing separator on root stops a sibling such as C:\T\P2
    /// from passing the prefix test.
    /// </summary>
    private static string ResolvePackagePartPath(string packageDir, string target)
    {
        string root = Path.GetFullPath(packageDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(packageDir, @"word\" + target));
        if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("文档关系目标超出文件包范围：" + target);
        }
        return fullPath;
    }

    /// <summary>
    /// Deletes depth-first: subfolders first, then files, then the folder itself. The first
    /// exception stops the walk and is logged at INFO, leaving the rest in place.
    /// </summary>
    private void DeleteDirectory(string dir)
    {
        try
        {
            if (Directory.Exists(dir)) //如果存在这个文件夹删除之 
            {
                foreach (string d in Directory.GetDirectories(dir))
                {
                    DeleteDirectory(d);
                }
                string[] files = Directory.GetFiles(dir);
                foreach (string f in files)
                {
                    File.Delete(f);
                }
                Directory.Delete(dir);
            }
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.INFO, "_Export.DeleteDir", ex.Message + ex.StackTrace);
        }
    }

    /// <summary>
    /// Applies the feature step to every problem in the cached loader. featureValues is a JSON
    /// array of settings, each with partitionID, isFixed and, when fixed, values. Spreadsheet
    /// sources then take per-row values from matching columns and text sources from the feature
    /// lines in the file, creating missing feature partitions on the fly. Finally each setting
    /// assigns a fixed or random value, and problems with no content get the session's content.
    /// </summary>
    private void FeatureValuesSave()
    {
        #region
        string featureValuesText = Request.Form["featureValues"];
        Session["curTextFeatureValues"] = featureValuesText;
        JsonTextParser parser = new JsonTextParser();
        Object parsed = parser.Parse(featureValuesText);
        JsonArray featureSettings = null;

        List<FEATURE> features = FEATUREManager.GetFeaturesByCouID(Session[SessionList.CurCourseID].ToString(), true);

        #region 生成指定文件
        if (parsed.GetType() == typeof(JsonArray))
        {
            featureSettings = (JsonArray)parsed;
            for (int i = 0; i < featureSettings.Count; i++)
            {
                JsonObject json = (JsonObject)featureSettings.Items[i];
                // Despite its key name, partitionID holds a feature ID. It is passed to GetFeature
                // here and used as the featureValues key below.
                int featurePartitionID = Convert.ToInt32((String)json.getAttribute("partitionID"));
                FEATURE feature = FEATUREManager.GetFeature(featurePartitionID);
                json.setAttribute("type", feature.Type);
                bool isFixed = Convert.ToBoolean(json.getAttribute("isFixed"));
                if (isFixed)
                {
                    double value = Convert.ToDouble(json.getAttribute("values"));
                }
                else
                {
                    // Type 1 features carry Minimum, Maximum and ValueIncrement, so a non-fixed
                    // setting gets min, max and increment. Other types get a comma list of their
                    // partitions' Minimum values; for example partitions with minimums 1, 2 and 3
                    // give "1,2,3".
                    if (feature.Type == 1)
                    {
                        json.setAttribute("min", feature.Minimum);
                        json.setAttribute("max", feature.Maximum);
                        json.setAttribute("increment", Convert.ToDouble(feature.ValueIncrement));
                    }
                    else
                    {
                        string valStr = string.Empty;
                        List<FEATUREPARTITION> fpCollection = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(feature.FeatureID);
                        foreach (FEATUREPARTITION fp in fpCollection)
                        {
                            valStr += (String.IsNullOrEmpty(valStr) ? "" : ",") + fp.Minimum;
                        }
                        json.setAttribute("valuelist", valStr);
                    }
                }
            }
        }

        string ext = Session[SessionList.CurSourceType].ToString().Trim();
        if (ext == "xls" || ext == "xlsx" || ext == "mdb")
        {
            // The fallback content for problems the loader left without one.
            int contentID = Convert.ToInt32(Session[SessionList.CurContentID]);
            string contentName = CONTENTManager.GetContentName(contentID, Convert.ToInt32(Session[SessionList.CurCourseID]));
            List<string> featureNames = new List<string>();
            List<string> excelColumns = new List<string>();
            foreach (FEATURE feature in features)
            {
                featureNames.Add(feature.Name.Trim());
            }
            Dictionary<string, int> typeMapping = new Dictionary<string, int>();

            int curCourseid = Convert.ToInt32(System.Web.HttpContext.Current.Session["CurCourseID"]);
            Dictionary<int, double> typePoints = new Dictionary<int, double>();
            // Row i of this working table is read for the i-th ProblemModel, so the table and the
            // loader must hold the problems in the same order.
            DataTable newWorkBook = (DataTable)Session["NewWorkDataTable"];
            foreach (DataColumn dc in newWorkBook.Columns)//列名
            {
                excelColumns.Add(dc.ColumnName.Trim());
            }
            DataTable featurePartitonTable = FEATUREPARTITIONManager.GetFeaturePartitionTable();

            List<ProblemModel> leakProblemLists = new List<ProblemModel>();

            ExcelLoad exloader = (ExcelLoad)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
            typeMapping = exloader.TypeMapping;

            // i counts ProblemModel entries only and indexes newWorkBook.Rows.
            int i = 0;
            bool withNewPartition = true;
            List<Nature.Model.FEATURE> features2 = Nature.BLL.Course_FeaManager.GetFeaturesByCouID(Convert.ToInt32(Session[SessionList.CurCourseID].ToString()), true);
            foreach (var kvp in exloader.ModelObjects)
            {
                if (kvp.Value.GetType() == typeof(ProblemModel))
                {
                    ProblemModel problemModel = (ProblemModel)kvp.Value;
                    if (problemModel.ContentID == 0)
                    {
                        problemModel.ContentID = contentID;
                        problemModel.ContentName = contentName;
                    }
                    int featureColumnCount = (features.Count - featureSettings.Count);
                    foreach (FEATURE feature in features)
                    {
                        string featureName = feature.Name;
                        // Type and score-unit columns are skipped here. Any other course feature
                        // whose exact name is a column header is read from the row.
                        if (featureName.Trim() != "题型" && featureName.Trim() != "分值单位")//默认能识别的
                        {
                            if (excelColumns.Contains(featureName))
                            {
                                if (feature.Type == 1)
                                {
                                    try
                                    {
                                        if (problemModel.featureValues.ContainsKey(feature.FeatureID))
                                        {
                                            problemModel.featureValues[feature.FeatureID] =
                                            newWorkBook.Rows[i][featureName].ToString().Trim() == "" ?
                                            feature.DefaultValue : Convert.ToDouble(newWorkBook.Rows[i][featureName]);
                                        }
                                        else
                                        {
                                            problemModel.featureValues.Add(feature.FeatureID,
                                            newWorkBook.Rows[i][featureName].ToString().Trim() == "" ?
                                            feature.DefaultValue : Convert.ToDouble(newWorkBook.Rows[i][featureName]));
                                        }
                                    }
                                    catch (System.Exception excep)
                                    {
                                        if (problemModel.featureValues.ContainsKey(feature.FeatureID))
                                        {
                                            problemModel.featureValues[feature.FeatureID] = feature.DefaultValue;
                                        }
                                        else
                                        {
                                            problemModel.featureValues.Add(feature.FeatureID, feature.DefaultValue);
                                        }
                                        Logger.Log(Logger.LEVEL.ERROR, "Txt2DBSave.aspx.cs>FeatureValuesSave", excep.Message + excep.StackTrace);
                                    }
                                }
                                else if (feature.Type == 0)
                                {
                                    // For single-choice features, the cell text is looked up by
                                    // feature ID and name in the partition table, with quotes
                                    // doubled for the Select filter (it's becomes it''s). A match
                                    // supplies its minimum. With no match, a partition is created,
                                    // numbered by GetFeaturePartitionNumber and linked to the
                                    // course, and the table is reloaded so later rows find it.
                                    string strvalue = newWorkBook.Rows[i][featureName].ToString().Trim();

                                    DataRow[] rows = featurePartitonTable.Select("featureid=" + feature.FeatureID + " and name='" + strvalue.Replace("'", "''") + "'");
                                    double value = 1;
                                    if (rows.Length > 0)
                                    {
                                        value = Convert.ToDouble(rows[0]["minimum"]);

                                    }
                                    else
                                    {
                                        if (withNewPartition)
                                        {
                                            FEATUREPARTITION newfp = new FEATUREPARTITION();
                                            newfp.Feature = feature;
                                            newfp.Name = strvalue;
                                            float number = FEATUREPARTITIONManager.GetFeaturePartitionNumber(feature.FeatureID);
                                            newfp.Minimum = number;
                                            newfp.Maximum = number;
                                            newfp.FeaturepartitionNumber = Convert.ToInt32(number);
                                            newfp.Sort = Convert.ToInt32(number);
                                            // The new partition gets an ExtProperties skeleton in
                                            // which every property tag is present but empty.
                                            string extproperties = "<EXT><GROUP TYPE='BOOL'></GROUP><SERIAL TYPE='BOOL'></SERIAL><RANDOM TYPE='BOOL'></RANDOM>"
                                                + "<SHAREGROUP TYPE='BOOL'></SHAREGROUP><SEL TYPE='INTEGER'></SEL><BASICTYPE TYPE='INTEGER'></BASICTYPE>"
                                                + "<NUMCHOICES TYPE='INTEGER'></NUMCHOICES><NUMSEL TYPE='INTEGER'></NUMSEL>"
                                                + "<DEFINECHOICES TYPE='STRING'></DEFINECHOICES><LOWDEDUCT TYPE='INTEGER'></LOWDEDUCT>"
                                                + "<UPDEDUCT TYPE='INTEGER'></UPDEDUCT><HELP TYPE='STRING'></HELP></EXT>";

                                            newfp.ExtProperties = extproperties;
                                            newfp.CreateID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                                            int newfpID = FEATUREPARTITIONManager.AddFeaturePartition(newfp);
                                            value = newfp.Minimum;
                                            featurePartitonTable = FEATUREPARTITIONManager.GetFeaturePartitionTable();
                                            Course_FeaManager.AddCourseFeaturePartitions(curCourseid, newfpID, 0);
                                            Logger.Log(Logger.LEVEL.INFO, "Txt2DBSave.aspx>FeatureValuesSave", "Excel导入时，自动创建指标项："
                                                + strvalue + "fpID:" + newfp.FeaturepartitionID + "featureID:" + feature.FeatureID);
                                        }
                                    }
                                    // An empty cell still ends with DefaultValue; otherwise the
                                    // looked-up or newly created value is stored.
                                    if (problemModel.featureValues.ContainsKey(feature.FeatureID))
                                    {
                                        problemModel.featureValues[feature.FeatureID] =
                                        newWorkBook.Rows[i][featureName].ToString().Trim() == "" ?
                                        feature.DefaultValue : value;
                                    }
                                    else
                                    {
                                        problemModel.featureValues.Add(feature.FeatureID,
                                        newWorkBook.Rows[i][featureName].ToString().Trim() == "" ?
                                        feature.DefaultValue : value);
                                    }
                                }
                                else if (feature.Type == 2)
                                {
                                    // For multi-choice features, the cell is split on 、 , ; ， and
                                    // |. Each name is resolved the same way, creating missing
                                    // partitions, and the list goes to featureValues_Multi; for
                                    // example "A、B" yields two values.
                                    string strvalue = newWorkBook.Rows[i][featureName].ToString().Trim();
                                    List<double> _value = new List<double>();
                                    if (!string.IsNullOrEmpty(strvalue))
                                    {
                                        string[] partitionNames = strvalue.Split(new Char[] { '、', ',', ';', '，', '|' });
                                        foreach (string per in partitionNames)
                                        {
                                            strvalue = per;
                                            DataRow[] rows = featurePartitonTable.Select("featureid=" + feature.FeatureID + " and name='" + strvalue.Replace("'", "''") + "'");
                                            double value = 1;
                                            if (rows.Length > 0)
                                            {
                                                value = Convert.ToDouble(rows[0]["minimum"]);
                                                _value.Add(value);
                                            }
                                            else
                                            {
                                                if (withNewPartition)
                                                {
                                                    FEATUREPARTITION newfp = new FEATUREPARTITION();
                                                    newfp.Feature = feature;
                                                    newfp.Name = strvalue;
                                                    float number = FEATUREPARTITIONManager.GetFeaturePartitionNumber(feature.FeatureID);
                                                    newfp.Minimum = number;
                                                    newfp.Maximum = number;
                                                    newfp.FeaturepartitionNumber = Convert.ToInt32(number);
                                                    newfp.Sort = Convert.ToInt32(number);
                                                    string extproperties = "<EXT><GROUP TYPE='BOOL'></GROUP><SERIAL TYPE='BOOL'></SERIAL><RANDOM TYPE='BOOL'></RANDOM>"
                                                        + "<SHAREGROUP TYPE='BOOL'></SHAREGROUP><SEL TYPE='INTEGER'></SEL><BASICTYPE TYPE='INTEGER'></BASICTYPE>"
                                                        + "<NUMCHOICES TYPE='INTEGER'></NUMCHOICES><NUMSEL TYPE='INTEGER'></NUMSEL>"
                                                        + "<DEFINECHOICES TYPE='STRING'></DEFINECHOICES><LOWDEDUCT TYPE='INTEGER'></LOWDEDUCT>"
                                                        + "<UPDEDUCT TYPE='INTEGER'></UPDEDUCT><HELP TYPE='STRING'></HELP></EXT>";

                                                    newfp.ExtProperties = extproperties;
                                                    newfp.CreateID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                                                    int newfpID = FEATUREPARTITIONManager.AddFeaturePartition(newfp);
                                                    _value.Add(number);
                                                    featurePartitonTable = FEATUREPARTITIONManager.GetFeaturePartitionTable();
                                                    Course_FeaManager.AddCourseFeaturePartitions(curCourseid, newfpID, 0);
                                                    Logger.Log(Logger.LEVEL.ERROR, "Txt2DBSave.aspx>FeatureValuesSave", "Excel导入时，自动创建指标项："
                                                        + strvalue + "fpID:" + newfp.FeaturepartitionID + "featureID:" + feature.FeatureID);
                                                }
                                            }
                                        }
                                    }
                                    problemModel.featureValues_Multi.Add(feature.FeatureID, _value);
                                }
                            }
                        }
                    }
                    // Advanced after the column pass, so the next ProblemModel reads the next row.
                    i++;
                    // Each feature setting then assigns a value and overrides anything a column
                    // set for the same feature. A fixed setting uses its values field. A numeric
                    // setting picks min + inc × tick, and any other type picks one entry of its
                    // value list at random.
                    for(int j = 0; j < featureSettings.Count; j++)
                    {
                        JsonObject featureSetting = (JsonObject)featureSettings.Items[j];
                        bool isFixed = (bool)featureSetting.getAttribute("isFixed");
                        int partitionID = Convert.ToInt32((String)featureSetting.getAttribute("partitionID"));
                        if (isFixed)
                        {
                            if (problemModel.featureValues.ContainsKey(partitionID))
                            {
                                problemModel.featureValues[partitionID] = Convert.ToDouble(featureSetting.getAttribute("values"));
                            }
                            else
                            {
                                problemModel.featureValues.Add(partitionID, Convert.ToDouble(featureSetting.getAttribute("values")));
                            }
                        }
                        else
                        {
                            if (Convert.ToInt32(featureSetting.getAttribute("type")) == 1)
                            {
                                double min = Convert.ToDouble(featureSetting.getAttribute("min"));
                                double max = Convert.ToDouble(featureSetting.getAttribute("max"));
                                double inc = Convert.ToDouble(featureSetting.getAttribute("increment"));
                                // For example min 1, max 5, increment 0.5: count is 8, tick is
                                // drawn from 0 to 7, so values run from 1 to 4.5 in steps of 0.5.
                                // Convert.ToInt32 rounds the quotient to the nearest integer.
                                int count = Convert.ToInt32((max - min) / inc);
                                int tick = rand.Next(0, count);
                                double value = min + inc * tick;
                                if (problemModel.featureValues.ContainsKey(partitionID))
                                {
                                    problemModel.featureValues[partitionID] = value;
                                }
                                else
                                {
                                    problemModel.featureValues.Add(partitionID, value);
                                }
                            }
                            else
                            {
                                // For example a valuelist of "1,2,3" gives 1, 2 or 3 with equal
                                // chance.
                                var valueList = featureSetting.getAttribute("valuelist").ToString().Split(',');
                                int count = valueList.Length;
                                if (problemModel.featureValues.ContainsKey(partitionID))
                                {
                                    problemModel.featureValues[partitionID] = Convert.ToDouble(valueList[rand.Next(count)]);
                                }
                                else
                                {
                                    problemModel.featureValues.Add(partitionID, Convert.ToDouble(valueList[rand.Next(count)]));
                                }
                            }
                        }
                    }
                }
            }
            // Inserted again under the same key so the import step sees the updated models.
            HttpRuntime.Cache.Insert(SessionList.CurTextLoader + Session.SessionID, exloader);
        }
        else
        {
            // Set to true and never changed, so unmatched names below create partitions and
            // FindContentFromCourse receives true as its last argument.
            bool withNewPartition = true;
            int contentID = Convert.ToInt32(Session[SessionList.CurContentID]);
            string contentName = CONTENTManager.GetContentName(contentID, Convert.ToInt32(Session[SessionList.CurCourseID]));
            TextLoader textloader = (TextLoader)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
            foreach (var kvp in textloader.ModelObjects)
            {
                if (kvp.Value.GetType() == typeof(ProblemModel))
                {
                    ProblemModel problemModel = (ProblemModel)kvp.Value;
                    // Each text problem has a LegacyProblem under the same key carrying the raw
                    // feature lines of the file. A 章节 line is resolved by name to a content of the
                    // current course.
                    LegacyProblem legacyProblem = textloader.LegacyObjects[kvp.Key] as LegacyProblem;
                    if (legacyProblem.LegacyFeatures.ContainsKey("章节"))
                    {
                        int curCourseid = Convert.ToInt32(System.Web.HttpContext.Current.Session["CurCourseID"]);
                        int ContentID = 0;
                        string ContentName = string.Empty;
                        string legacyCourseName = legacyProblem.LegacyFeatures["章节"];
                        bool hasFind = TextLoader.FindContentFromCourse(curCourseid, legacyCourseName, out ContentID, out ContentName, withNewPartition);
                        if (hasFind)
                        {
                            problemModel.ContentID = ContentID;
                            problemModel.ContentName = ContentName;
                        }
                    }
                    // Features are fetched for every problem. A feature counts as handled (isdone)
                    // when the file supplied a usable value, and the settings pass below skips
                    // handled features.
                    List<Nature.Model.FEATURE> features2 = Nature.BLL.Course_FeaManager.GetFeaturesByCouID(Convert.ToInt32(System.Web.HttpContext.Current.Session["CurCourseID"].ToString()), true);
                    Dictionary<int, bool> handlePartition = new Dictionary<int, bool>();//手动处理
                    foreach (FEATURE feature in features2)//需要循环得到小题的指标项与导出的指标项一一对应
                    {
                        string featureName = feature.Name;
                        if (legacyProblem.LegacyFeatures.ContainsKey(featureName))
                        {
                            bool isdone = false;
                            // For numeric features the text must parse and lie within [Minimum,
                            // Maximum]. With a range of 0 to 10, "7" is accepted, while "12" or
                            // "x" falls back to DefaultValue and leaves the feature unhandled, so
                            // a setting can still overwrite it.
                            if (feature.Type == 1)
                            {
                                double defaultvalue = feature.DefaultValue;
                                bool isNumber = double.TryParse(legacyProblem.LegacyFeatures[featureName], out defaultvalue);
                                if (isNumber && feature.Maximum >= defaultvalue && feature.Minimum <= defaultvalue)
                                {
                                    isdone = true;
                                }
                                else
                                {
                                    defaultvalue = feature.DefaultValue;
                                }
                                if (problemModel.featureValues.ContainsKey(feature.FeatureID))
                                {
                                    problemModel.featureValues[feature.FeatureID] = defaultvalue;
                                }
                                else
                                {
                                    problemModel.featureValues.Add(feature.FeatureID, defaultvalue);
                                }
                            }
                            else if (feature.Type == 0)
                            {
                                // For single-choice features, a partition whose name equals the
                                // text supplies its Maximum; when several partitions share the
                                // name, the last one wins.
                                double value = 0;
                                List<FEATUREPARTITION> fpCollection = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(feature.FeatureID);
                                foreach (FEATUREPARTITION fp in fpCollection)
                                {
                                    if (fp.Name.Equals(legacyProblem.LegacyFeatures[featureName]))
                                    {
                                        value = fp.Maximum;
                                        isdone = true;
                                    }
                                }
                                if (isdone)
                                {
                                    if (problemModel.featureValues.ContainsKey(feature.FeatureID))
                                    {
                                        problemModel.featureValues[feature.FeatureID] = value;
                                    }
                                    else
                                    {
                                        problemModel.featureValues.Add(feature.FeatureID, value);
                                    }
                                }
                                else//如果不存在，创建指标
                                {
                                    // With no matching name, a new partition is created and
                                    // numbered by GetFeaturePartitionNumber, and that number
                                    // becomes the stored value.
                                    if (withNewPartition)
                                    {
                                        FEATUREPARTITION newfp = new FEATUREPARTITION();
                                        newfp.Feature = feature;
                                        newfp.Name = legacyProblem.LegacyFeatures[featureName];
                                        float number = FEATUREPARTITIONManager.GetFeaturePartitionNumber(feature.FeatureID);
                                        newfp.Minimum = number;
                                        newfp.Maximum = number;
                                        newfp.FeaturepartitionNumber = Convert.ToInt32(number);
                                        newfp.Sort = Convert.ToInt32(number);
                                        string extproperties = "<EXT><GROUP TYPE='BOOL'></GROUP><SERIAL TYPE='BOOL'></SERIAL><RANDOM TYPE='BOOL'></RANDOM>"
                                            + "<SHAREGROUP TYPE='BOOL'></SHAREGROUP><SEL TYPE='INTEGER'></SEL><BASICTYPE TYPE='INTEGER'></BASICTYPE>"
                                            + "<NUMCHOICES TYPE='INTEGER'></NUMCHOICES><NUMSEL TYPE='INTEGER'></NUMSEL>"
                                            + "<DEFINECHOICES TYPE='STRING'></DEFINECHOICES><LOWDEDUCT TYPE='INTEGER'></LOWDEDUCT>"
                                            + "<UPDEDUCT TYPE='INTEGER'></UPDEDUCT><HELP TYPE='STRING'></HELP></EXT>";

                                        newfp.ExtProperties = extproperties;
                                        newfp.CreateID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                                        int newfpID = FEATUREPARTITIONManager.AddFeaturePartition(newfp);
                                        if (problemModel.featureValues.ContainsKey(feature.FeatureID))
                                        {
                                            problemModel.featureValues[feature.FeatureID] = number;
                                        }
                                        else
                                        {
                                            problemModel.featureValues.Add(feature.FeatureID, number);
                                        }
                                        isdone = true;
                                    }
                                }
                            }
                            else if (feature.Type == 2)
                            {
                                // For multi-choice features, names split on the same five
                                // separators are resolved against the feature's partitions. Each
                                // match's Maximum, or a newly created partition's number, is
                                // collected, and the list goes to featureValues_Multi.
                                int curCourseid = Convert.ToInt32(System.Web.HttpContext.Current.Session["CurCourseID"]);
                                string strvalue = legacyProblem.LegacyFeatures[featureName];
                                List<double> _value = new List<double>();
                                if (!string.IsNullOrEmpty(strvalue))
                                {
                                    List<FEATUREPARTITION> fpCollection = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(feature.FeatureID);
                                    string[] partitionNames = strvalue.Split(new Char[] { '、', ',', ';', '，', '|' });
                                    double value = 0;
                                    foreach (string per in partitionNames)
                                    {
                                        strvalue = per;

                                        foreach (FEATUREPARTITION fp in fpCollection)
                                        {
                                            if (fp.Name.Equals(strvalue))
                                            {
                                                value = fp.Maximum;
                                                isdone = true;
                                            }
                                        }
                                        if (isdone)
                                        {
                                            _value.Add(value);
                                        }
                                        else
                                        {
                                            if (withNewPartition)
                                            {
                                                FEATUREPARTITION newfp = new FEATUREPARTITION();
                                                newfp.Feature = feature;
                                                newfp.Name = strvalue;
                                                float number = FEATUREPARTITIONManager.GetFeaturePartitionNumber(feature.FeatureID);
                                                newfp.Minimum = number;
                                                newfp.Maximum = number;
                                                newfp.FeaturepartitionNumber = Convert.ToInt32(number);
                                                newfp.Sort = Convert.ToInt32(number);
                                                string extproperties = "<EXT><GROUP TYPE='BOOL'></GROUP><SERIAL TYPE='BOOL'></SERIAL><RANDOM TYPE='BOOL'></RANDOM>"
                                                    + "<SHAREGROUP TYPE='BOOL'></SHAREGROUP><SEL TYPE='INTEGER'></SEL><BASICTYPE TYPE='INTEGER'></BASICTYPE>"
                                                    + "<NUMCHOICES TYPE='INTEGER'></NUMCHOICES><NUMSEL TYPE='INTEGER'></NUMSEL>"
                                                    + "<DEFINECHOICES TYPE='STRING'></DEFINECHOICES><LOWDEDUCT TYPE='INTEGER'></LOWDEDUCT>"
                                                    + "<UPDEDUCT TYPE='INTEGER'></UPDEDUCT><HELP TYPE='STRING'></HELP></EXT>";

                                                newfp.ExtProperties = extproperties;
                                                newfp.CreateID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                                                int newfpID = FEATUREPARTITIONManager.AddFeaturePartition(newfp);
                                                _value.Add(number);
                                                Course_FeaManager.AddCourseFeaturePartitions(curCourseid, newfpID, 0);
                                                Logger.Log(Logger.LEVEL.ERROR, "Txt2DBSave.aspx>FeatureValuesSave", "Word导入时，自动创建指标项："
                                                    + strvalue + "fpID:" + newfp.FeaturepartitionID + "featureID:" + feature.FeatureID);
                                            }
                                        }
                                    }
                                }
                                problemModel.featureValues_Multi.Add(feature.FeatureID, _value);
                            }
                            // Records for each feature whether the file supplied it, so the
                            // settings pass can leave it alone.
                            handlePartition.Add(feature.FeatureID, isdone);
                        }
                    }
                    // The content fallback comes after the 章节 lookup, so a chapter line in the
                    // file takes precedence over the session content.
                    if (problemModel.ContentID == 0)
                    {
                        problemModel.ContentID = contentID;
                        problemModel.ContentName = contentName;
                    }
                    for (int j = 0; j < featureSettings.Count; j++)
                    {
                        JsonObject featureSetting = (JsonObject)featureSettings.Items[j];
                        bool isFixed = (bool)featureSetting.getAttribute("isFixed");
                        int partitionID = Convert.ToInt32((String)featureSetting.getAttribute("partitionID"));
                        // Settings for a feature the file already supplied are skipped. On this
                        // path, values from the file win over fixed or random ones.
                        if (handlePartition.ContainsKey(partitionID) && handlePartition[partitionID])//手动处理
                        {
                            continue;
                        }

                        if (isFixed)
                        {
                            if (problemModel.featureValues.ContainsKey(partitionID))
                            {
                                problemModel.featureValues[partitionID] = Convert.ToDouble(featureSetting.getAttribute("values"));
                            }
                            else
                            {
                                problemModel.featureValues.Add(partitionID, Convert.ToDouble(featureSetting.getAttribute("values")));
                            }
                        }
                        else
                        {
                            if (Convert.ToInt32(featureSetting.getAttribute("type")) == 1)
                            {
                                double min = Convert.ToDouble(featureSetting.getAttribute("min"));
                                double max = Convert.ToDouble(featureSetting.getAttribute("max"));
                                double inc = Convert.ToDouble(featureSetting.getAttribute("increment"));
                                int count = Convert.ToInt32((max - min) / inc);
                                int tick = rand.Next(0, count);
                                double value = min + inc * tick;
                                if (problemModel.featureValues.ContainsKey(partitionID))
                                {
                                    problemModel.featureValues[partitionID] = value;
                                }
                                else
                                {
                                    problemModel.featureValues.Add(partitionID, value);
                                }
                            }
                            else
                            {
                                var valueList = featureSetting.getAttribute("valuelist").ToString().Split(',');
                                int count = valueList.Length;
                                if (problemModel.featureValues.ContainsKey(partitionID))
                                {
                                    problemModel.featureValues[partitionID] = Convert.ToDouble(valueList[rand.Next(count)]);
                                }
                                else
                                {
                                    problemModel.featureValues.Add(partitionID, Convert.ToDouble(valueList[rand.Next(count)]));
                                }
                            }
                        }
                    }
                }
            }
            HttpRuntime.Cache.Insert(SessionList.CurTextLoader + Session.SessionID, textloader);
        }
        #endregion
        #endregion

        Response.Write("{success:true}");
    }
    /// <summary>
    /// Applies the chosen mapping from source type names to feature partitions, then parses the
    /// cached loader again and reports txtFormat. mapping is a JSON array of objects with
    /// sourceName, partitionID and problemScore. Spreadsheet sources turn it into TypeMapping and
    /// TypePoints. Text sources assign entries to partitions by order and also keep the JSON in
    /// Session for validTxtContentSave.
    /// </summary>
    private void PartitionMappingSave()
    {
        #region
        string mapping = Request.Form["mapping"];
        string msg = string.Empty;
        string errorPartitions = string.Empty;
        //验证参照数据库
        string ext = Session[SessionList.CurSourceType].ToString().Trim();
        if (ext == "xls" || ext == "xlsx" || ext == "mdb")
        {
            int curCourseid = Convert.ToInt32(Session["curCourseID"]);
            List<string> errorProblemID = new System.Collections.Generic.List<string>();
            //替换类型名称
            ExcelLoad loader = (ExcelLoad)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
            PartitionMappingToExcelLoader(mapping, loader);
            // TargetList gets a new empty list before Parse.
            loader.TargetList = errorProblemID;
            loader.Parse();
            HttpRuntime.Cache.Insert(SessionList.CurTextLoader + Session.SessionID, loader);
            JsonObject json = new JsonObject();
            json.setAttribute("success", true);
            json.setAttribute("txtFormat", loader.ErrMessage.Count == 0);
            Response.Write(json.ToString());
            return;
        }
        else
        {
            // Kept so validTxtContentSave can re-apply the same mapping after an online edit.
            Session["curTextPartitionMapping"] = mapping;
            //替换类型名称
            TextLoader loader = (TextLoader)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
            PartitionMappingToTextLoader(mapping, loader);
            loader.Parse();
            HttpRuntime.Cache.Insert(SessionList.CurTextLoader + Session.SessionID, loader);
            JsonObject json = new JsonObject();
            json.setAttribute("success", true);
            json.setAttribute("txtFormat", loader.ErrMessage.Count == 0);
            Response.Write(json.ToString());
            return;
        }
        #endregion
    }
    /// <summary>
    /// Writes the cells the user fixed in the error grid into the working table, then checks again
    /// that no stem, type or answer cell is empty; format is true only when none is. mappingList is
    /// a JSON array of objects whose first key holds the row number and whose following keys fill
    /// columns 0, 1, 2 and so on, relying on JsonObject keeping key order. Excel edits go into the
    /// cached loader's ProblemTable, Access edits into a freshly read table, and either table
    /// becomes NewWorkDataTable.
    /// </summary>
    private void columnMappingError1Save()
    {
        string ext = Session[SessionList.CurSourceType].ToString().Trim();
        if (ext == "xls" || ext == "xlsx")
        {
            //保存选中列到工作内存表格中
            AppLibrary.ReadExcel.Workbook workbook = null;
            // The header row is read with AppLibrary.ReadExcel to locate the three required
            // columns by name.
            workbook = AppLibrary.ReadExcel.Workbook.getWorkbook(Session["curTextFile"].ToString());
           
            string tablename = Session["ExcelName"].ToString();
            AppLibrary.ReadExcel.Sheet sheet = workbook.getSheet(tablename);
            AppLibrary.ReadExcel.Cell[] colCells = sheet.getRow(0);//取得所有列名
            string tablename1 = Session["ExcelName"].ToString();
            string filePath = Session["curTextFile"].ToString();

            ExcelLoad loader = (ExcelLoad)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
            DataTable targetTable = loader.ProblemTable;
           

            JsonTextParser parser = new JsonTextParser();
            string tmpStr = Request.Form["mappingList"];
            JsonObject mapping = new JsonObject();
            JsonArray mappingList = new JsonArray();
            mappingList = (JsonArray)parser.Parse(tmpStr);
            Dictionary<string, object>.KeyCollection keys = mapping.Keys;
            string columnName = string.Empty;
            foreach (object item in mappingList.Items)
            {
                object key;
                mapping = (JsonObject)item;
                Dictionary<string, object>.KeyCollection colKeys = mapping.Keys;
                int offset = 0;
                int row = 0;
                foreach (string colName in colKeys)
                {
                    key = colName;
                    if (offset < colKeys.Count)
                    {
                        if (offset < 1)
                        {
                            row = Convert.ToInt32((mapping.getAttribute(key.ToString())).ToString());

                            offset++;
                        }
                        else
                        {
                            // Excel row numbers are offset by two. For example {row:"3", a:"x"}
                            // writes "x" to Rows[1][0], and a row number of 2 updates the first
                            // table row.
                            targetTable.Rows[row - 2][offset - 1] = (mapping.getAttribute(key.ToString())).ToString();
                            offset++;
                        }
                    }
                }
            }
            Session["NewWorkDataTable"] = targetTable;
            List<string> excelColumns = new List<string>();
            //工作内存表中保存的修改
            int columnIndex = 0;
            int stemColumn = 0;
            int typeColumn = 0;
            int answerColumn = 0;
            // The column indexes come from the sheet header and are applied to ProblemTable, so
            // both must have the same column order.
            foreach (AppLibrary.ReadExcel.Cell col in colCells)
            {
                excelColumns.Add(col.Value.ToString().Trim());
                if (col.Value.ToString().Trim() == ("题干".Trim()))
                {
                    stemColumn = columnIndex;
                }
                if (col.Value.ToString().Trim() == ("题型".Trim()))
                {
                    typeColumn = columnIndex;
                }
                if (col.Value.ToString().Trim() == ("答案".Trim()))
                {
                    answerColumn = columnIndex;
                }

                columnIndex++;
            }
            // Counts every empty stem, type and answer cell; a single empty cell fails the format
            // check.
            int emptyCount = 0;

            foreach (DataRow row in targetTable.Rows)
            {
                if (string.IsNullOrEmpty(row[stemColumn].ToString()))
                {
                    emptyCount++;
                }
                if (string.IsNullOrEmpty(row[typeColumn].ToString()))
                {
                    emptyCount++;
                }
                if (string.IsNullOrEmpty(row[answerColumn].ToString()))
                {
                    emptyCount++;
                }
            }
            if (emptyCount > 0)
            {
                Response.Write("{success:true,format:false}");
            }
            else
            {
                Response.Write("{success:true,format:true}");
            }
        }
        else
        {
            string tablename = Session["AccessName"].ToString().Trim();
            string filePath = Session["curTextFile"].ToString();
            
            AccessLoad l = new AccessLoad();
            // The Access table is read again from the file on every call.
            DataTable targetTable = l.GetTable(filePath, tablename);

            JsonTextParser parser = new JsonTextParser();
            string tmpStr = Request.Form["mappingList"];
            JsonObject mapping = new JsonObject();
            JsonArray mappingList = new JsonArray();
            mappingList = (JsonArray)parser.Parse(tmpStr);
            Dictionary<string, object>.KeyCollection keys = mapping.Keys;
            string columnName = string.Empty;
            foreach (object item in mappingList.Items)
            {
                object key;
                mapping = (JsonObject)item;
                Dictionary<string, object>.KeyCollection colKeys = mapping.Keys;
                int offset = 0;
                int row = 0;
                foreach (string colName in colKeys)
                {
                    key = colName;
                    if (offset < colKeys.Count)
                    {
                        if (offset < 1)
                        {
                            row = Convert.ToInt32((mapping.getAttribute(key.ToString())).ToString());

                            offset++;
                        }
                        else
                        {
                            // Access row numbers are offset by one, so a row number of 1 is
                            // Rows[0].
                            targetTable.Rows[row - 1][offset - 1] = (mapping.getAttribute(key.ToString())).ToString();
                            offset++;
                        }
                    }
                }
            }
            Session["NewWorkDataTable"] = targetTable;
            
            //问题题干、类型、答案的空项判断
            int emptyCount = 0;

            foreach (DataRow row in targetTable.Rows)
            {
                // Here the columns are addressed by header name rather than by index.
                if (string.IsNullOrEmpty(row["题干"].ToString()))
                {
                    emptyCount++;
                }
                if (string.IsNullOrEmpty(row["题型"].ToString()))
                {
                    emptyCount++;
                }
                if (string.IsNullOrEmpty(row["答案"].ToString()))
                {
                    emptyCount++;
                }
            }
            if (emptyCount > 0)
            {
                Response.Write("{success:true,format:false}");
            }
            else
            {
                Response.Write("{success:true,format:true}");
            }
        }
    }
    /// <summary>
    /// Applies error-grid corrections to the cached ExcelLoad's ProblemTable, then re-applies the
    /// saved partition mapping and parses again; the format flag is true when parsing leaves no
    /// errors. Each correction object names its row in rowNum (1-based) and lists column values
    /// after that first key. For example {rowNum:4, a:"x", b:"y"} sets Rows[3][0] to "x" and
    /// Rows[3][1] to "y".
    /// </summary>
    private void PartitionMpappingExcelSave(string mapping, string mppinglist)
    {
        int curCourseid = Convert.ToInt32(Session["curCourseID"]);
        List<string> errorProblemID = new System.Collections.Generic.List<string>();
        //错误项表格中做过修改的项 
        JsonTextParser parser = new JsonTextParser();
        JsonArray mappingList = new JsonArray();
        mappingList = (JsonArray)parser.Parse(mppinglist);
        JsonObject mappingObj;
        string columnName = string.Empty;

        #region
        //错误项表格中做过修改的项
        ExcelLoad loader = (ExcelLoad)HttpRuntime.Cache.Get(SessionList.CurTextLoader + Session.SessionID);
        DataTable targetTable = loader.ProblemTable;
        foreach (object item in mappingList.Items)
        {
            mappingObj = (JsonObject)item;
            Dictionary<string, object>.KeyCollection colKeys = mappingObj.Keys;
            int row = Convert.ToInt32(mappingObj.getAttribute("rowNum"));
            int offset = -1;
            foreach (string colName in colKeys)
            {
                if (offset > -1)
                {
                    targetTable.Rows[row - 1][offset] = (mappingObj.getAttribute(colName.ToString())).ToString();
                }
                offset++;
            }
        }


        loader.TargetList = errorProblemID;
        // The loader gets the course from session before Parse, alongside a new empty TargetList.
        loader.curCourseid = Convert.ToInt32((Session[SessionList.CurCourseID]).ToString());
        PartitionMappingToExcelLoader(mapping, loader);
        loader.Parse();
        HttpRuntime.Cache.Insert(SessionList.CurTextLoader + Session.SessionID, loader);
        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        json.setAttribute("format", loader.ErrMessage.Count == 0);
        Response.Write(json.ToString());
        #endregion
    }
    /// <summary>
    /// Builds the type-name mapping for an ExcelLoad and stores the raw JSON in Session. Each entry
    /// maps sourceName to partitionID, and a repeated sourceName makes Dictionary.Add throw.
    /// TypePoints keeps the first problemScore seen for each partition, so entries ("A", 5, 2) and
    /// ("B", 5, 3) give TypePoints[5] = 2.
    /// </summary>
    private void PartitionMappingToExcelLoader(string mappinglist, ExcelLoad loader)
    {
        Session["curTextPartitionMapping"] = mappinglist;
        Dictionary<string, int> mapping = new Dictionary<string, int>();
        Dictionary<int, double> typePoints = new Dictionary<int, double>();
        JsonTextParser parser = new JsonTextParser();
        JsonObject json = new JsonObject();
        JsonArray mappingList = new JsonArray();
        mappingList = (JsonArray)parser.Parse(mappinglist);
        Dictionary<string, object>.KeyCollection keys = json.Keys;
        string key = string.Empty;
        int featurePartitionID = 0;
        double pointValue = 1;
        string backmappingid = string.Empty;
        foreach (object item in mappingList.Items)
        {
            JsonObject map = (JsonObject)item;
            Dictionary<string, object>.KeyCollection keys2 = map.Keys;
            featurePartitionID = Convert.ToInt32(map.getAttribute("partitionID"));
            mapping.Add(map.getAttribute("sourceName").ToString(), featurePartitionID);
            pointValue = Convert.ToDouble(map.getAttribute("problemScore"));
            if (!typePoints.ContainsKey(featurePartitionID))
            {
                typePoints.Add(featurePartitionID, pointValue);
            }
        }
        loader.TypeMapping = mapping;
        loader.TypePoints = typePoints;
    }
    /// <summary>
    /// Assigns mapping entries to the loader's LegacyPartition objects strictly by order, following
    /// the dictionary's enumeration order. Partitions at keys 3 and 10 take entries 0 and 1, each
    /// setting MapPartitionID and DefaultPoint. The array needs at least one entry per partition,
    /// and JSON that is not an array leaves the loader unchanged.
    /// </summary>
    private static void PartitionMappingToTextLoader(string mapping, TextLoader loader)
    {
        JsonTextParser textparser = new JsonTextParser();
        Object parsed = textparser.Parse(mapping);
        if (parsed.GetType() == typeof(JsonArray))
        {
            JsonArray partitionMappings = (JsonArray)parsed;
            int pindex = 0;

            // The keys are copied to an array first, so values can be reassigned through the
            // indexer while iterating.
            int[] legacyKeys = new int[loader.LegacyObjects.Count];
            loader.LegacyObjects.Keys.CopyTo(legacyKeys, 0);
            for (int j = 0; j < legacyKeys.Length; j++)
            {
                if (loader.LegacyObjects[legacyKeys[j]].GetType() == typeof(LegacyPartition))
                {
                    LegacyPartition par = (LegacyPartition)loader.LegacyObjects[legacyKeys[j]];
                    JsonObject partitionMapping = (JsonObject)partitionMappings.Items[pindex];
                    par.MapPartitionID = Convert.ToInt32(partitionMapping.getAttribute("partitionID"));
                    par.DefaultPoint = Convert.ToDouble(partitionMapping.getAttribute("problemScore"));
                    loader.LegacyObjects[legacyKeys[j]] = par;
                    pindex++;
                }
            }
        }
    }

    /// <summary>
    /// 保存TextLoader导入到DBSave中的题目
    /// </summary>
    /// <param name="loader">文本加载器</param>
    /// <param name="imageDic">图片字典</param>
    /// <returns>插入的问题ID数组列表</returns>
    private List<int> ImportTextToDBSaveProblems(TextLoader loader, Dictionary<string, byte[]> imageDic, int userID)
    {
        // Walks LegacyObjects in order. A LegacyPartition closes any open group, a LegacyGroup
        // starts a new group, and a LegacyProblem is stored through the ProblemModel under the
        // same key. Progress is published through TotalProblems and ReadProblems in Session, and
        // statistics, repeat notes and similarity review lists are left in Session at the end. The
        // returned IDs include matched existing problems when repeats are ignored, but not
        // problems held back for review.
        string type = Convert.ToString(Session["Import_Type"]);
        bool isIgnoreRepeatProblem = false;
        if (Session["ImportPaperInfo"] != null)
        {
            string tmpstr = Session["ImportPaperInfo"].ToString();
            JsonObject jsonTmp = new JsonObject(tmpstr);
            // isIgnoreRepeatProblem comes from the paper settings. Without them, a repeated
            // problem is still created as a new row.
            isIgnoreRepeatProblem = Convert.ToBoolean(jsonTmp.getAttribute("isIgnoreRepeatProblem"));
        }

        List<int> ids = new List<int>();

        Dictionary<int, object> repeatLegacyObjects = new Dictionary<int, object>();
        Dictionary<int, object> repeatModelObjects = new Dictionary<int, object>();
        Dictionary<int, double> repeatSimilarityDic = new Dictionary<int, double>();

        // This table is shown to the user for review. ID auto-increments from 1 and numbers the
        // held-back problems 1, 2, 3 and so on, the same positions that ImportPros and
        // RepeatImportTxt2DBSaveProblems use.
        DataTable repeatProTable = new DataTable("repeatProTable");
        DataColumn dc = null;
        dc = repeatProTable.Columns.Add("ID", Type.GetType("System.Int32"));
        dc.AutoIncrement = true;
        dc.AutoIncrementSeed = 1;
        dc.AutoIncrementStep = 1;
        dc.AllowDBNull = false;
        dc = repeatProTable.Columns.Add("problemType", Type.GetType("System.String"));
        dc = repeatProTable.Columns.Add("problemMain", Type.GetType("System.String"));
        dc = repeatProTable.Columns.Add("destProblemMain", Type.GetType("System.String"));
        dc = repeatProTable.Columns.Add("problemSimilarity", Type.GetType("System.String"));
        StringBuilder sb = new StringBuilder();

        //按章节、指标项(题型)统计
        int computeIndex = 0;
        Dictionary<string, int> dic_File_Stat = new Dictionary<string, int>();
        Dictionary<string, int> dic_New_Stat = new Dictionary<string, int>();
        Dictionary<int, string> dic_RepeatProblems = new Dictionary<int, string>();
        try
        {
            //设置题目总数，以启用进度查询
            Session[SessionList.TotalProblems] = loader.ProblemCount;

            GroupModel groupModel = null;
            int readedProblems = 0;
            foreach (var modelKVP in loader.LegacyObjects)
            {
                PROBLEMBuilder builder = new PROBLEMBuilder();
                if (modelKVP.Value.GetType() == typeof(LegacyPartition))
                {
                    // Closing a group rewrites its stored hierarchy as <PROBLEMS> with one
                    // <PROBLEM ID="…" /> per member in import order. For example, members 101 and
                    // 102 give <PROBLEMS><PROBLEM ID="101" /><PROBLEM ID="102" /></PROBLEMS>.
                    if (groupModel != null)
                    {
                        PROBLEMGROUP pgroup = PROBLEMGROUPManager.GetProblemGroup(groupModel.problemGroupID);
                        XmlDocument hierarchyDoc = new XmlDocument();
                        hierarchyDoc.LoadXml("<PROBLEMS></PROBLEMS>");
                        foreach (int id in groupModel.ProblemIDs)
                        {
                            int pid = id;
                            XmlElement eid = hierarchyDoc.CreateElement("PROBLEM");
                            eid.SetAttribute("ID", Convert.ToString(pid));
                            hierarchyDoc.DocumentElement.AppendChild(eid);
                        }
                        pgroup.Problemhierarchy = hierarchyDoc.OuterXml;
                        PROBLEMGROUPManager.ModifyProblemGroup(pgroup);
                        groupModel = null;
                    }
                }
                else if (modelKVP.Value.GetType() == typeof(LegacyGroup))
                {
                    if (groupModel != null)
                    {
                        PROBLEMGROUP pgroup = PROBLEMGROUPManager.GetProblemGroup(groupModel.problemGroupID);
                        XmlDocument hierarchyDoc = new XmlDocument();
                        hierarchyDoc.LoadXml("<PROBLEMS></PROBLEMS>");
                        foreach (int id in groupModel.ProblemIDs)
                        {
                            int pid = id;
                            XmlElement eid = hierarchyDoc.CreateElement("PROBLEM");
                            eid.SetAttribute("ID", Convert.ToString(pid));
                            hierarchyDoc.DocumentElement.AppendChild(eid);
                        }
                        pgroup.Problemhierarchy = hierarchyDoc.OuterXml;
                        PROBLEMGROUPManager.ModifyProblemGroup(pgroup);
                    }
                    // Groups are also copied into the review lists so a later re-import can
                    // rebuild the group around any approved members.
                    groupModel = (GroupModel)loader.ModelObjects[modelKVP.Key];
                    repeatLegacyObjects.Add(modelKVP.Key, modelKVP.Value);
                    repeatModelObjects.Add(modelKVP.Key, groupModel);
                    builder.GroupMain = groupModel.groupMain;
                    builder.TypePartitionID = groupModel.FeaturePartitionID;
                    // Group sub-items go into the builder only when the builder's Ext marks the
                    // group as sharing them.
                    if (builder.Ext.ShareGroup)
                    {
                        for (int i = 0; i < groupModel.Subs.Length; i++)
                        {
                            builder.Subs.Add(groupModel.Subs[i]);
                        }
                    }
                    // Group media are saved under the negated group ID (group 37 uses -37), so
                    // group and problem media use distinct keys.
                    builder.ProcessAllImages(imageDic, loader.DicWordEquation);
                    string problemgroupjson = builder.BuildProblemGroupJson().ToString();
                    PROBLEMGROUP problemgroup = new PROBLEMGROUP();
                    problemgroup.Preamble = problemgroupjson;
                    groupModel.problemGroupID = PROBLEMGROUPManager.AddProblemGroup(problemgroup);
                    builder.SaveGroupMedia(-1 * groupModel.problemGroupID);//创建试题文件夹，保存图片至该文件夹
                }
                else if (modelKVP.Value.GetType() == typeof(LegacyProblem))//普通试题
                {
                    int modelID = modelKVP.Key;
                    ProblemModel problemModel = (ProblemModel)loader.ModelObjects[modelKVP.Key];
                    builder.Main = problemModel.Main;
                    if (problemModel.Subs != null)
                    {
                        for (int i = 0; i < problemModel.Subs.Length; i++)
                        {
                            builder.Subs.Add(problemModel.Subs[i]);
                        }
                    }
                    List<String> problemKeys = new List<string>();
                    for (int i = 0; i < problemModel.Keys.Length; i++)
                    {
                        problemKeys.Add(problemModel.Keys[i]);
                    }
                    builder.Keys = problemKeys;
                    builder.Description = problemModel.Description;
                    // Feature 1 holds the type value. Its partition gives the builder's type and
                    // must exist, or the property access throws.
                    Nature.Model.FEATUREPARTITION problemType = FEATUREPARTITIONManager.GetFeaturePartitonByValue(1, problemModel.featureValues[1]);
                    builder.TypePartitionID = Convert.ToInt32(problemType.FeaturepartitionID);
                    builder.ProcessAllImages(imageDic, loader.DicWordEquation);
                    string problemjson = builder.BuildProblemJson().ToString();
                    int currentContentID = problemModel.ContentID;
                    // A grouped problem needs an open group; it takes the current groupModel's
                    // database ID.
                    if (builder.Ext.Group)
                    {
                        builder.ProblemGroupID = groupModel.problemGroupID;
                    }

                    // File statistics count every problem by "contentID_typePartitionID", for
                    // example "12_7", whether or not the problem is created.
                    string key = currentContentID + "_" + builder.TypePartitionID;
                    int curCount = 0;
                    if (dic_File_Stat.ContainsKey(key))
                    {
                        curCount = dic_File_Stat[key];
                    }
                    dic_File_Stat[key] = curCount + 1;

                    int curCourseid = Convert.ToInt32(Session[SessionList.CurCourseID]);
                    #region //验证问题是否存在于数据库
                    // Duplicate check: the problem JSON's hash, hex-encoded, is looked up with
                    // bound parameters among problems of the current course that are linked to at
                    // least one content.
                    string problemhash = Util.Convert2Hexstring(PROBLEMService.GetProblemHash(problemjson));
                    string strSql = @"select ProblemID,ProblemGroupID from problem where courseid=@courseid and problemhash=@problemhash and problemid in (select problemid from problemscontents)";
                    var dbHelper = DBUtil.GetInstance();
                    DataTable dt = new DataTable();
                    dbHelper.Fill(dt, strSql, dbHelper.MakeInParam("courseid", curCourseid), dbHelper.MakeInParam("problemhash", problemhash));

                    if (dt.Rows.Count > 0)
                    {
                        int matchedProblemID = 0;
                        int find = 0;

                        foreach (DataRow drow in dt.Rows)
                        {
                            int pid = Convert.ToInt32(drow["problemid"]);
                            int curProblemGroupId = Convert.ToInt32(DBUtil.DB2Value(drow["problemGroupID"], 0));
                            // A grouped problem matches only an existing grouped problem whose
                            // group HASH equals its own group's. An ungrouped problem matches only
                            // an existing ungrouped one, and the first match ends the scan.
                            if (builder.ProblemGroupID > 0)
                            {
                                if (curProblemGroupId > 0)
                                {
                                    PROBLEMGROUP p_ModelPg = PROBLEMGROUPManager.GetProblemGroup(builder.ProblemGroupID);
                                    PROBLEMGROUP p_DataPg = PROBLEMGROUPManager.GetProblemGroup(curProblemGroupId);

                                    try
                                    {
                                        string model_PgHash = p_ModelPg.HASH;
                                        string data_PgHash = p_DataPg.HASH;
                                        if (data_PgHash.Equals(model_PgHash))
                                        {
                                            matchedProblemID = pid;
                                            break;
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        Logger.Log(Logger.LEVEL.ERROR, "Txt2DBSave.aspx>GetProblemHASH", "异常!" + exp.Message);
                                        throw exp;
                                    }
                                }
                            }
                            else
                            {
                                if (curProblemGroupId == 0)
                                {
                                    matchedProblemID = pid;
                                    break;
                                }
                            }
                        }
                        if (matchedProblemID > 0)
                        {
                            // Repeat notes are keyed by the problem number from the file; a second
                            // match for the same number is only logged.
                            if (!dic_RepeatProblems.ContainsKey(problemModel.LegacyProblemID))
                            {
                                dic_RepeatProblems.Add(problemModel.LegacyProblemID, "文件中的题目" + problemModel.LegacyProblemID + "，匹配到相同试题，题号" + matchedProblemID + "。");
                            }
                            else
                            {
                                Logger.Log(Logger.LEVEL.ERROR, "调试，疑似重复匹配",
                                    "文件中的题目" + problemModel.LegacyProblemID + problemModel.Main + "，匹配到相同试题，题号" + matchedProblemID + "。");
                            }

                            // With isIgnoreRepeatProblem set, the existing ID is reused: it goes
                            // into the model and the return list, counts as read, and nothing is
                            // written.
                            if (isIgnoreRepeatProblem)//不导入重复试题
                            {
                                problemModel.problemID = matchedProblemID;
                                ids.Add(matchedProblemID);
                                readedProblems++;
                                Session[SessionList.ReadProblems] = readedProblems;
                                Logger.Log(Logger.LEVEL.INFO, "Txt2DBSave.aspx>ImportTxt2DBSaveProblems",
                                    "文件中的题目:" + problemModel.LegacyProblemID + ",匹配到相同试题，题号:" + matchedProblemID + "跳过，不创建。");
                                continue;
                            }
                        }
                        else
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "Txt2DBSave.aspx>ImportTxt2DBSaveProblems匹配HASH",
                                    "虽然由相同HASH题目，但是没有匹配hash成功。");
                        }
                    }

                    #endregion

                    PROBLEM problem = new PROBLEM();
                    problem.Details = problemjson;
                    problem.Scripts = string.Empty;
                    problem.Problemgroupid = builder.ProblemGroupID;
                    problem.CreateID = userID;

                    // CourseID is set always for problem imports, only when the problem has a
                    // content for paper imports, and never for other types.
                    if (curCourseid > 0)
                    {
                        if ("".Equals(type) || "problems".Equals(type))
                        {
                            problem.CourseID = curCourseid;
                        }
                        else if ("paper".Equals(type))
                        {
                            if (problemModel.ContentID > 0)
                            {
                                problem.CourseID = curCourseid;
                            }
                        }
                    }

                    bool isCheckRepeatPro = false;
                    if (Session["isCheckRepeatPro"] != null)
                    {
                        isCheckRepeatPro = Convert.ToBoolean(Session["isCheckRepeatPro"]);
                    }

                    // 检测相似试题
                    if (isCheckRepeatPro)
                    {
                        string matchedDestProblem = string.Empty;
                        // Similarity review: a score under 0.40 holds the problem back, so it is
                        // not saved but counts as read. A review row is added showing 100 − score
                        // × 100 as a percentage; for example 0.25 shows as 75.00%.
                        double similarity = SimilarityScanUtility.GetSimilarity(problem.Details, curCourseid, ref matchedDestProblem);
                        if (similarity < 0.40)
                        {
                            repeatLegacyObjects.Add(modelKVP.Key, modelKVP.Value);
                            repeatModelObjects.Add(modelKVP.Key, problemModel);
                            repeatSimilarityDic.Add(modelKVP.Key, similarity);

                            DataRow row = repeatProTable.NewRow();
                            row["problemType"] = problemType.Name;
                            row["problemMain"] = PROBLEMLoader.GetProblemOutLine(problem.Details);
                            row["destProblemMain"] = matchedDestProblem == "" ? matchedDestProblem : PROBLEMLoader.GetProblemOutLine(matchedDestProblem);
                            row["problemSimilarity"] = (100 - similarity * 100).ToString("0.00") + "%";
                            repeatProTable.Rows.Add(row);

                            readedProblems++;
                            Session[SessionList.ReadProblems] = readedProblems;
                            continue;//暂停导入，转入人工校验阶段
                        }
                    }



                    // New-problem statistics use the same key as the file statistics but count
                    // only problems linked to a content. ResponseProblemsDetails subtracts them
                    // from the total to report existing problems.
                    int newProblemID = PROBLEMManager.AddProblem(problem);
                    if (problemModel.ContentID > 0)//仅导入到章节中
                    {
                        string newStatKey = problemModel.ContentID + "_" + builder.TypePartitionID;
                        int newCount = 0;
                        if (dic_New_Stat.ContainsKey(newStatKey))
                        {
                            newCount = dic_New_Stat[newStatKey];
                        }
                        dic_New_Stat[newStatKey] = newCount + 1;
                        //增加章节中问题统计
                    }

                    //插入问题多媒体资源 
                    builder.SaveProblemMedia(newProblemID);

                    builder.ProblemID = newProblemID;
                    problemModel.problemID = newProblemID;
                    ids.Add(newProblemID);
                    // The sort index is the number of members GetProblemIDsInGroup returns after
                    // this problem was saved.
                    if (problem.Problemgroupid > 0)
                    {
                        List<int> problePids = PROBLEMGROUPManager.GetProblemIDsInGroup(problem.Problemgroupid);
                        int sort = problePids.Count;
                        //保存试题问题组中问题组
                        PROBLEMManager.ModifyProblemGroupSort(newProblemID, problem.Problemgroupid, sort);
                    }

                    //给试题打上课程下该章节的标签
                    if (problemModel.ContentID > 0)
                    {
                        Pro_ConManager.AddProblemContents(builder.ProblemID, problemModel.ContentID);
                        foreach (var kvp in problemModel.featureValues)
                        {
                            int featureID = kvp.Key;
                            double value = kvp.Value;
                            bool saved = Pro_FeaManager.SaveProblemFeature(builder.ProblemID, Convert.ToInt32(featureID), -1, value);
                        }
                        foreach (var kvp in problemModel.featureValues_Multi)
                        {
                            int featureID = kvp.Key;
                            List<double> values = kvp.Value;
                            bool saved = Pro_FeaManager.SaveProblemFeaturesMulti(builder.ProblemID, Convert.ToInt32(featureID), values);
                        }
                    }

                    if (builder.Ext.Group)
                    {
                        groupModel.ProblemIDs.Add(newProblemID);
                    }
                    readedProblems++;
                    Session[SessionList.ReadProblems] = readedProblems;

                    Logger.Log(Logger.LEVEL.DEBUG, "Txt2DBSave.aspx>ImportTxt2DBSaveProblems", "调试导入试题进度,curReadProblems:" + readedProblems);
                }

                Thread.Sleep(2);
            }
            // The group still open at the end of the file is closed the same way.
            if (groupModel != null)
            {
                PROBLEMGROUP pgroup = PROBLEMGROUPManager.GetProblemGroup(groupModel.problemGroupID);
                XmlDocument hierarchyDoc = new XmlDocument();
                hierarchyDoc.LoadXml("<PROBLEMS></PROBLEMS>");
                foreach (int id in groupModel.ProblemIDs)
                {
                    int pid = id;
                    XmlElement eid = hierarchyDoc.CreateElement("PROBLEM");
                    eid.SetAttribute("ID", Convert.ToString(pid));
                    hierarchyDoc.DocumentElement.AppendChild(eid);
                }
                pgroup.Problemhierarchy = hierarchyDoc.OuterXml;
                PROBLEMGROUPManager.ModifyProblemGroup(pgroup);
                groupModel = null;

                Thread.Sleep(2);
            }

            // The review lists feed continueImport; the statistics and repeat notes feed the
            // summary in ResponseProblemsDetails.
            Session["repeatLegacyObjects"] = repeatLegacyObjects;
            Session["repeatModelObjects"] = repeatModelObjects;
            Session["SimilarityDic"] = repeatSimilarityDic;
            Session["SimilarityDt"] = repeatProTable;



            Session["dic_File_Stat"] = dic_File_Stat;
            Session["dic_New_Stat"] = dic_New_Stat;
            Session["dic_RepeatProblems"] = dic_RepeatProblems;
        }
        catch (Exception exp)
        {
            // On any error the IDs gathered so far are returned, and the Session results above are
            // not written.
            Logger.Log(Logger.LEVEL.ERROR, this, exp.Message + "\n" + exp.StackTrace);
            return ids;
        }
        return ids;
    }
    /// <summary>
    /// 导入人工确认后的相似试题
    /// </summary>
    /// <param name="LegacyObjects"></param>
    /// <param name="ModelObjects"></param>
    /// <param name="SimilarityDic"></param>
    /// <param name="imageDic"></param>
    /// <param name="userID"></param>
    /// <param name="ImportPros"></param>
    [System.Obsolete]
    private void RepeatImportTxt2DBSaveProblems(Dictionary<int, object> LegacyObjects, Dictionary<int, object> ModelObjects,
        Dictionary<int, double> SimilarityDic, Dictionary<string, byte[]> imageDic, int userID, string ImportPros)
    {
        // Re-imports problems the user approved after the similarity review. ImportPros lists
        // 1-based positions among the held-back problems, so "1,3" imports the first and third.
        // Partitions and groups in the review list are replayed whatever was chosen, so groups are
        // rebuilt, and only problems advance the position counter offset. There is no duplicate
        // check, and the progress total is the number of positions chosen.
        List<int> ids = new List<int>();
        try
        {
            // ArrayList.Contains compares each position as a string, so entries must be plain
            // digits without spaces.
            string[] importArray = ImportPros.Split(new char[] { ',' });
            ArrayList importList = new ArrayList(importArray);
            DataTable repeatProTable = (DataTable)Session["SimilarityDt"];
            Session[SessionList.TotalProblems] = importArray.Length;
            GroupModel groupModel = null;
            int readedProblems = 0;
            int offset = 1;
            foreach (var modelKVP in LegacyObjects)
            {
                if (importList.Contains(offset.ToString())
                    || modelKVP.Value.GetType() == typeof(LegacyGroup)
                    || modelKVP.Value.GetType() == typeof(LegacyPartition))
                {
                    PROBLEMBuilder builder = new PROBLEMBuilder();
                    if (modelKVP.Value.GetType() == typeof(LegacyPartition))
                    {
                        if (groupModel != null)
                        {
                            PROBLEMGROUP pgroup = PROBLEMGROUPManager.GetProblemGroup(groupModel.problemGroupID);
                            XmlDocument hierarchyDoc = new XmlDocument();
                            hierarchyDoc.LoadXml("<PROBLEMS></PROBLEMS>");
                            foreach (int id in groupModel.ProblemIDs)
                            {
                                int pid = id;
                                XmlElement eid = hierarchyDoc.CreateElement("PROBLEM");
                                eid.SetAttribute("ID", Convert.ToString(pid));
                                hierarchyDoc.DocumentElement.AppendChild(eid);
                            }
                            pgroup.Problemhierarchy = hierarchyDoc.OuterXml;
                            PROBLEMGROUPManager.ModifyProblemGroup(pgroup);
                            groupModel = null;
                        }
                    }
                    else if (modelKVP.Value.GetType() == typeof(LegacyGroup))
                    {
                        if (groupModel != null)
                        {
                            PROBLEMGROUP pgroup = PROBLEMGROUPManager.GetProblemGroup(groupModel.problemGroupID);
                            XmlDocument hierarchyDoc = new XmlDocument();
                            hierarchyDoc.LoadXml("<PROBLEMS></PROBLEMS>");
                            foreach (int id in groupModel.ProblemIDs)
                            {
                                int pid = id;
                                XmlElement eid = hierarchyDoc.CreateElement("PROBLEM");
                                eid.SetAttribute("ID", Convert.ToString(pid));
                                hierarchyDoc.DocumentElement.AppendChild(eid);
                            }
                            pgroup.Problemhierarchy = hierarchyDoc.OuterXml;
                            PROBLEMGROUPManager.ModifyProblemGroup(pgroup);
                        }
                        groupModel = (GroupModel)ModelObjects[modelKVP.Key];
                        builder.GroupMain = groupModel.groupMain;
                        builder.TypePartitionID = groupModel.FeaturePartitionID;
                        if (builder.Ext.ShareGroup)
                        {
                            for (int i = 0; i < groupModel.Subs.Length; i++)
                            {
                                builder.Subs.Add(groupModel.Subs[i]);
                            }
                        }
                        builder.ProcessAllImages(imageDic, null);
                        string problemgroupjson = builder.BuildProblemGroupJson().ToString();
                        PROBLEMGROUP problemgroup = new PROBLEMGROUP();
                        problemgroup.Preamble = problemgroupjson;
                        groupModel.problemGroupID = PROBLEMGROUPManager.AddProblemGroup(problemgroup);
                        builder.SaveGroupMedia(-1 * groupModel.problemGroupID);//创建试题文件夹，保存图片至该文件夹
                    }
                    else if (modelKVP.Value.GetType() == typeof(LegacyProblem))//普通试题
                    {
                        ProblemModel problemModel = (ProblemModel)ModelObjects[modelKVP.Key];
                        builder.Main = problemModel.Main;
                        if (problemModel.Subs != null)
                        {
                            for (int i = 0; i < problemModel.Subs.Length; i++)
                            {
                                builder.Subs.Add(problemModel.Subs[i]);
                            }
                        }
                        List<String> problemKeys = new List<string>();
                        for (int i = 0; i < problemModel.Keys.Length; i++)
                        {
                            problemKeys.Add(problemModel.Keys[i]);
                        }
                        builder.Keys = problemKeys;
                        builder.Description = problemModel.Description;
                        Nature.Model.FEATUREPARTITION problemType = FEATUREPARTITIONManager.GetFeaturePartitonByValue(1, problemModel.featureValues[1]);
                        builder.TypePartitionID = Convert.ToInt32(problemType.FeaturepartitionID);
                        builder.ProcessAllImages(imageDic, null);
                        string problemjson = builder.BuildProblemJson().ToString();
                        if (builder.Ext.Group)
                        {
                            builder.ProblemGroupID = groupModel.problemGroupID;
                        }
                        // The course is derived from the session content ID. Its Subjectsensitive
                        // flag decides whether feature values are stored per subject.
                        builder.ContentID = Convert.ToInt32(Session[SessionList.CurContentID]);
                        Nature.Model.COURSE course = COURSEManager.GetCourseById(CONTENTManager.GetCourseID(builder.ContentID));
                        bool card = Convert.ToBoolean(course.Subjectsensitive);
                        int curCourseid = course.CourseID;

                        PROBLEM problem = new PROBLEM();
                        problem.Details = problemjson;
                        problem.Scripts = string.Empty;
                        problem.Problemgroupid = builder.ProblemGroupID;
                        problem.CreateID = userID;
                        int newProblemID = PROBLEMManager.AddProblem(problem);
                        builder.ProblemID = newProblemID;
                        builder.SaveProblemMedia(newProblemID);
                        ids.Add(newProblemID);
                        if (problem.Problemgroupid > 0)
                        {
                            List<int> problePids = PROBLEMGROUPManager.GetProblemIDsInGroup(problem.Problemgroupid);
                            int sort = problePids.Count;
                            //保存试题问题组中问题组
                            PROBLEMManager.ModifyProblemGroupSort(newProblemID, problem.Problemgroupid, sort);
                        }
                        // The approved row is removed from the review table by its ID, which
                        // equals offset.
                        DataRow[] rows = repeatProTable.Select("ID=" + offset + "");
                        if (rows.Length > 0)
                            repeatProTable.Rows.Remove(rows[0]);
                        offset++;
                        Pro_ConManager.AddProblemContents(builder.ProblemID, problemModel.ContentID);
                        List<int> allsubjectidList = null;
                        // A subject-sensitive feature in a subject-sensitive course is saved once
                        // per subject of the course; any other feature is saved once with subject
                        // -1.
                        if (card)
                        {
                            allsubjectidList = Cour_SubManager.GetSubjectIDs(Convert.ToInt32(curCourseid));
                        }
                        foreach (var kvp in problemModel.featureValues)
                        {
                            int key = kvp.Key;
                            double value = kvp.Value;
                            bool saved;
                            if (card && Convert.ToBoolean(FEATUREManager.GetFeature(key).SubjectSensitive))
                            {
                                foreach (int subjectID in allsubjectidList)
                                {
                                    saved = Pro_FeaManager.SaveProblemFeature(builder.ProblemID, Convert.ToInt32(key), subjectID, value);
                                }
                            }
                            else
                            {
                                saved = Pro_FeaManager.SaveProblemFeature(builder.ProblemID, Convert.ToInt32(key), -1, value);
                            }
                        }
                        if (builder.Ext.Group)
                        {
                            groupModel.ProblemIDs.Add(newProblemID);
                        }
                        readedProblems++;
                        Session[SessionList.ReadProblems] = readedProblems;
                    }

                    Thread.Sleep(2);
                }
                else
                {
                    offset++;
                }
            }
            if (groupModel != null)
            {
                PROBLEMGROUP pgroup = PROBLEMGROUPManager.GetProblemGroup(groupModel.problemGroupID);
                XmlDocument hierarchyDoc = new XmlDocument();
                hierarchyDoc.LoadXml("<PROBLEMS></PROBLEMS>");
                foreach (int id in groupModel.ProblemIDs)
                {
                    int pid = id;
                    XmlElement eid = hierarchyDoc.CreateElement("PROBLEM");
                    eid.SetAttribute("ID", Convert.ToString(pid));
                    hierarchyDoc.DocumentElement.AppendChild(eid);
                }
                pgroup.Problemhierarchy = hierarchyDoc.OuterXml;
                PROBLEMGROUPManager.ModifyProblemGroup(pgroup);
                groupModel = null;

                Thread.Sleep(2);
            }
        }
        catch (Exception exp)
        {
            Nature.Common.Logger.getInstance().WriteLog(Nature.Common.Logger.LEVEL.ERROR, this, exp.Message + "\n" + exp.StackTrace);
        }
    }
    /// <summary>
    /// Writes the ExcelLoad's models to the database in ModelObjects order. A GroupModel becomes
    /// the current group and is stored; a ProblemModel is built, checked for a duplicate and stored
    /// with its content and feature links. Each model has its own try/catch: a failure counts as
    /// read, its message goes to ImportProblems_Errors for the progress reply, and the loop
    /// continues. Group hierarchies are written after all models, and null is returned if setup or
    /// that final pass fails.
    /// </summary>
    private List<int> ImportExcelToDBSaveProblems(ExcelLoad loader, Dictionary<string, byte[]> imageDic, int userID)
    {
        List<int> ids = new List<int>();
        #region
        try
        {
            // Cleared so progress replies do not show errors from an earlier run.
            Session["ImportProblems_Errors"] = null;
            Session[SessionList.TotalProblems] = loader.ProblemCount;
            Logger.Log(Logger.LEVEL.DEBUG, "Txt2DBSave.aspx>ImportTxt2DBSaveProblems", "调试导入试题进度,TotalProblems:" + loader.ProblemCount);

            string type = Convert.ToString(Session["Import_Type"]);
            bool isIgnoreRepeatProblem = false;
            if (Session["ImportPaperInfo"] != null)
            {
                string tmpstr = Session["ImportPaperInfo"].ToString();
                JsonObject jsonTmp = new JsonObject(tmpstr);
                isIgnoreRepeatProblem = Convert.ToBoolean(jsonTmp.getAttribute("isIgnoreRepeatProblem"));
            }
            Dictionary<string, int> dic_File_Stat = new Dictionary<string, int>();
            Dictionary<string, int> dic_New_Stat = new Dictionary<string, int>();
            Dictionary<int, string> dic_RepeatProblems = new Dictionary<int, string>();

            GroupModel groupModel = null;

            int readProblems = 0;
            foreach (var modelKVP in loader.ModelObjects)
            {

                try
                {
                    PROBLEMBuilder builder = new PROBLEMBuilder();
                    if (modelKVP.Value.GetType() == typeof(GroupModel))
                    {
                        groupModel = (GroupModel)modelKVP.Value;

                        builder.GroupMain = groupModel.groupMain;
                        builder.TypePartitionID = groupModel.FeaturePartitionID;
                        if (builder.Ext.ShareGroup)
                        {
                            for (int i = 0; i < groupModel.Subs.Length; i++)
                            {
                                builder.Subs.Add(groupModel.Subs[i]);
                            }
                        }
                        builder.ProcessAllImages(imageDic, null);
                        string problemgroupjson = builder.BuildProblemGroupJson().ToString();
                        PROBLEMGROUP problemgroup = new PROBLEMGROUP();
                        problemgroup.Preamble = problemgroupjson;
                        groupModel.problemGroupID = PROBLEMGROUPManager.AddProblemGroup(problemgroup);
                        builder.SaveGroupMedia(-1 * groupModel.problemGroupID);//创建试题文件夹，保存图片至该文件夹
                    }
                    else if (modelKVP.Value.GetType() == typeof(ProblemModel))//普通试题
                    {
                        ProblemModel problemModel = (ProblemModel)loader.ModelObjects[modelKVP.Key];
                        builder.Main = problemModel.Main;
                        if (problemModel.Subs != null)
                        {
                            for (int i = 0; i < problemModel.Subs.Length; i++)
                            {
                                builder.Subs.Add(problemModel.Subs[i]);
                            }
                        }
                        List<String> problemKeys = new List<string>();
                        for (int i = 0; i < problemModel.Keys.Length; i++)
                        {
                            problemKeys.Add(problemModel.Keys[i]);
                        }
                        builder.Keys = problemKeys;
                        builder.Description = problemModel.Description;
                        Nature.Model.FEATUREPARTITION problemType = FEATUREPARTITIONManager.GetFeaturePartitonByValue(1, problemModel.featureValues[1]);
                        builder.TypePartitionID = Convert.ToInt32(problemType.FeaturepartitionID);
                        // Images are resolved relative to the TempPath folder two levels above
                        // this page.
                        builder.ImagePath = Server.MapPath("../../" + System.Configuration.ConfigurationManager.AppSettings["TempPath"] + "/");
                        builder.ProcessAllImages(imageDic, null);
                        string problemjson = builder.BuildProblemJson().ToString();
                        if (builder.Ext.Group)
                        {
                            builder.ProblemGroupID = groupModel.problemGroupID;
                        }

                        string key = problemModel.ContentID + "_" + builder.TypePartitionID;
                        int curCount = 0;
                        if (dic_File_Stat.ContainsKey(key))
                        {
                            curCount = dic_File_Stat[key];
                        }
                        dic_File_Stat[key] = curCount + 1;
                        #region 问题存在性检测 验证问题是否存在于数据库
                        int curCourseid = Convert.ToInt32(Session[SessionList.CurCourseID]);
                        string problemhash = Util.Convert2Hexstring(PROBLEMService.GetProblemHash(problemjson));
                        // This lookup does not require the existing problem to be linked to a
                        // content.
                        string strSql = @"select ProblemID,ProblemGroupID from problem where courseid=@courseid and problemhash=@problemhash";
                        var dbHelper = DBUtil.GetInstance();
                        DataTable dt = new DataTable();
                        dbHelper.Fill(dt, strSql, dbHelper.MakeInParam("courseid", curCourseid), dbHelper.MakeInParam("problemhash", problemhash));

                        if (dt.Rows.Count > 0)
                        {
                            int matchedProblemID = 0;
                            int find = 0;

                            foreach (DataRow drow in dt.Rows)
                            {
                                int pid = Convert.ToInt32(drow["problemid"]);
                                int curProblemGroupId = Convert.ToInt32(DBUtil.DB2Value(drow["problemGroupID"], 0));
                                if (builder.ProblemGroupID > 0)
                                {
                                    if (curProblemGroupId > 0)
                                    {
                                        PROBLEMGROUP p_ModelPg = PROBLEMGROUPManager.GetProblemGroup(builder.ProblemGroupID);
                                        PROBLEMGROUP p_DataPg = PROBLEMGROUPManager.GetProblemGroup(curProblemGroupId);

                                        try
                                        {
                                            string model_PgHash = p_ModelPg.HASH;
                                            string data_PgHash = p_DataPg.HASH;
                                            if (data_PgHash.Equals(model_PgHash))
                                            {
                                                matchedProblemID = pid;
                                                break;
                                            }
                                        }
                                        catch (Exception exp)
                                        {
                                            Logger.Log(Logger.LEVEL.ERROR, "Txt2DBSave.aspx>GetProblemHASH", "异常!" + exp.Message);
                                            throw exp;
                                        }
                                    }
                                }
                                else
                                {
                                    if (curProblemGroupId == 0)
                                    {
                                        matchedProblemID = pid;
                                        break;
                                    }
                                }
                            }//end foreach
                            if (matchedProblemID > 0)
                            {
                                dic_RepeatProblems.Add(problemModel.LegacyProblemID, "文件中的题目" + problemModel.LegacyProblemID + "，匹配到相同试题，题号" + matchedProblemID + "。");

                                // With isIgnoreRepeatProblem set, the matched ID is reused and
                                // counted as read, and no row is written.
                                if (isIgnoreRepeatProblem)//不导入重复试题
                                {
                                    problemModel.problemID = matchedProblemID;
                                    ids.Add(matchedProblemID);
                                    readProblems++;
                                    Session[SessionList.ReadProblems] = readProblems;
                                    Logger.Log(Logger.LEVEL.DEBUG, "Txt2DBSave.aspx>ImportTxt2DBSaveProblems",
                                        "文件中的题目:" + problemModel.LegacyProblemID + ",匹配到相同试题，题号:" + matchedProblemID + "跳过，不创建。");
                                    continue;
                                }
                            }
                            else
                            {
                                Logger.Log(Logger.LEVEL.ERROR, "Txt2DBSave.aspx>ImportTxt2DBSaveProblems匹配HASH", "虽然由相同HASH题目，但是没有匹配hash成功。");
                            }
                        }//end if (dt.Rows.Count > 0)
                        #endregion

                        PROBLEM problem = new PROBLEM();
                        problem.Details = problemjson;
                        problem.Scripts = string.Empty;
                        problem.Problemgroupid = builder.ProblemGroupID;
                        problem.CreateID = userID;
                        // The same course-assignment rule by import type as the text path.
                        if (curCourseid > 0)
                        {
                            if ("".Equals(type) || "problems".Equals(type))
                            {
                                problem.CourseID = curCourseid;
                            }
                            else if ("paper".Equals(type))
                            {
                                if (problemModel.ContentID > 0)
                                {
                                    problem.CourseID = curCourseid;
                                }
                            }
                        }
                        int newProblemID = PROBLEMManager.AddProblem(problem);

                        if (problemModel.ContentID > 0)//仅导入到章节中
                        {
                            string newStatKey = problemModel.ContentID + "_" + builder.TypePartitionID;
                            int newCount = 0;
                            if (dic_New_Stat.ContainsKey(newStatKey))
                            {
                                newCount = dic_New_Stat[newStatKey];
                            }
                            dic_New_Stat[newStatKey] = newCount + 1;
                        }
                        builder.ProblemID = newProblemID;
                        //插入问题多媒体资源 
                        builder.SaveProblemMedia(newProblemID);
                        ids.Add(newProblemID);
                        // Grouped problems join groupModel.ProblemIDs and get a sort index equal
                        // to the group's current member count.
                        if (builder.Ext.Group)
                        {
                            groupModel.ProblemIDs.Add(newProblemID);
                            List<int> problePids = PROBLEMGROUPManager.GetProblemIDsInGroup(problem.Problemgroupid);
                            int sort = problePids.Count;
                            PROBLEMManager.ModifyProblemGroupSort(newProblemID, builder.ProblemGroupID, sort);
                        }

                        if (problemModel.ContentID > 0)
                        {
                            Pro_ConManager.AddProblemContents(builder.ProblemID, problemModel.ContentID);
                            foreach (var kvp in problemModel.featureValues)
                            {
                                int featureID = kvp.Key;
                                double value = kvp.Value;
                                bool saved = Pro_FeaManager.SaveProblemFeature(builder.ProblemID, Convert.ToInt32(featureID), -1, value);
                            }
                            foreach (var kvp in problemModel.featureValues_Multi)
                            {
                                int featureID = kvp.Key;
                                List<double> values = kvp.Value;
                                bool saved = Pro_FeaManager.SaveProblemFeaturesMulti(builder.ProblemID, Convert.ToInt32(featureID), values);
                            }
                        }
                        readProblems++;
                        Session[SessionList.ReadProblems] = readProblems;
                    }
                }
                catch (Exception exp)
                {

                    // A failed model still counts as read, so the progress bar keeps moving; only
                    // the latest error message is kept.
                    readProblems++;
                    Session[SessionList.ReadProblems] = readProblems;
                    Session["ImportProblems_Errors"] = "导入第" + readProblems + "小题时发生异常：" + exp.Message + exp.StackTrace;
                    Logger.Log(Logger.LEVEL.ERROR, "ImprotTxt2DBSaveProblems_Excel", exp.Message + exp.StackTrace);

                }
                Thread.Sleep(2);//睡眠，优化进度估算
            }

            // Every GroupModel's hierarchy is rewritten from the IDs collected above, in the order
            // they were added.
            foreach (var modelKVP in loader.ModelObjects)
            {
                if (modelKVP.Value.GetType() == typeof(GroupModel))
                {
                    groupModel = (GroupModel)modelKVP.Value;
                    PROBLEMGROUP pgroup = PROBLEMGROUPManager.GetProblemGroup(groupModel.problemGroupID);
                    XmlDocument hierarchyDoc = new XmlDocument();
                    hierarchyDoc.LoadXml("<PROBLEMS></PROBLEMS>");
                    foreach (int id in groupModel.ProblemIDs)
                    {
                        int pid = id;
                        XmlElement eid = hierarchyDoc.CreateElement("PROBLEM");
                        eid.SetAttribute("ID", Convert.ToString(pid));
                        hierarchyDoc.DocumentElement.AppendChild(eid);
                    }
                    pgroup.Problemhierarchy = hierarchyDoc.OuterXml;
                    PROBLEMGROUPManager.ModifyProblemGroup(pgroup);
                }
            }

            Session["dic_File_Stat"] = dic_File_Stat;
            Session["dic_New_Stat"] = dic_New_Stat;
            Session["dic_RepeatProblems"] = dic_RepeatProblems;
            return ids;
        }
        catch (Exception exp)
        {
            Logger.Log(Logger.LEVEL.ERROR, this, exp.Message + "\n" + exp.StackTrace);
            return null;
        }
        #endregion
    }

    //显示导入进度
    private void ResponseProblemsDetails()
    {

        // Answers progress polls. Before the worker publishes counts it replies start:true, and
        // while read is below total it returns total, read and a message. Once read reaches total
        // it waits for Txt2DB_ThreadEnd, reporting read as total − 1 meanwhile (19 of 20, say). It
        // then returns an HTML summary and the paper ID, starts a background rebuild of the
        // course's problem index and removes both counters.
        Response.Clear();
        int readed = 0;
        if (Session[SessionList.TotalProblems] == null || Session[SessionList.ReadProblems] == null)
        {
            Response.Write("{success:true,start:true}  ");
        }
        else
        {
            int pid = 0;
            int total = 0;
            total = Convert.ToInt32(Session[SessionList.TotalProblems]);
            readed = Convert.ToInt32(Session[SessionList.ReadProblems]);

            // isCheckRepeatPro tells the client whether a similarity review may follow.
            bool isCheckRepeatPro = Session["isCheckRepeatPro"] != null && Convert.ToBoolean(Session["isCheckRepeatPro"]);


            if (total > readed)//进度小于总数时。
            {
                JsonObject progressJson = new JsonObject();
                progressJson.setAttribute("success", true);
                progressJson.setAttribute("total", total);
                progressJson.setAttribute("read", readed);
                if (Session["ImportProblems_Errors"] != null)
                {
                    progressJson.setAttribute("msg", Session["ImportProblems_Errors"].ToString());
                }
                else
                {
                    progressJson.setAttribute("msg", "导入第" + readed + "题。");
                }

                progressJson.setAttribute("isCheckRepeatPro", isCheckRepeatPro);

                Response.Write(progressJson.ToString());
            }
            else//保存信息，返回页面。
            {
                if (Session["Txt2DB_ThreadEnd"] != null)
                {
                    // Convert.ToInt32 of a missing value gives 0, so paperID is 0 when no paper
                    // was stored.
                    pid = Convert.ToInt32(Session["Import_PaperID"]);
                    JsonObject finishedJson = new JsonObject();

                    finishedJson.setAttribute("success", true);

                    StringBuilder sb = new StringBuilder();

                    string type = Session["Import_Type"].ToString();
                    bool isproblems = "problems".Equals(type) || "".Equals(type);
                    bool ispaper = "paper".Equals(type);

                    string realLog = string.Empty;
                    if (isproblems)
                    {
                        realLog = "导入试题完毕！共" + total + "小题。";
                        sb.AppendLine(realLog + "<br>");
                    }
                    else
                    {
                        realLog = "导入数据完毕！共" + total + "小题。";
                        sb.AppendLine(realLog + "<br>");
                    }

                    int courseID = Convert.ToInt32(Session[SessionList.CurCourseID]);

                    // ASP.NET session keys ignore case, so Dic_File_Stat and Dic_New_Stat read the
                    // dictionaries stored as dic_File_Stat and dic_New_Stat.
                    if (Session["Dic_New_Stat"] != null && Session["Dic_File_Stat"] != null)
                    {
                        int subTotalAdded = 0;
                        Dictionary<string, int> dic_file = Session["Dic_File_Stat"] as Dictionary<string, int>;
                        Dictionary<string, int> dic_new = Session["Dic_New_Stat"] as Dictionary<string, int>;

                        List<CONTENT> contents = COURSEManager.LoadContents(courseID);
                        List<FEATUREPARTITION> featurePartitions = CacheManager.GetCache_TYPE_PARTITIONS();
                        List<int> featurePartitionIDs = Course_FeaManager.GetFeaturePartitionIDsByCouID(courseID, 1);
                        Dictionary<int, int> dic_file_by_featurePartitionID = new Dictionary<int, int>();
                        Dictionary<int, int> dic_file_by_contentID = new Dictionary<int, int>();
                        Dictionary<int, int> dic_new_by_featurePartitionID = new Dictionary<int, int>();
                        Dictionary<int, int> dic_new_by_contentID = new Dictionary<int, int>();

                        // Each key "contentID_partitionID" is split on "_", and its count is added
                        // to the per-content and per-partition totals for the file. When the same
                        // key exists in the new-problem statistics it is also added to the new
                        // totals. For example, file {"12_7": 5} and new {"12_7": 3} give 5 in the
                        // file, +3 new and subTotalAdded 3.
                        foreach (var key in dic_file)
                        {
                            string compound = key.Key;
                            string[] id = compound.Split(new char[] { '_' });
                            int contentID1 = Convert.ToInt32(id[0]);
                            int featurePartitionID = Convert.ToInt32(id[1]);

                            if (dic_file_by_contentID.ContainsKey(contentID1))
                            {
                                dic_file_by_contentID[contentID1] = dic_file_by_contentID[contentID1] + key.Value;
                            }
                            else
                            {
                                dic_file_by_contentID[contentID1] = key.Value;
                            }

                            if (dic_file_by_featurePartitionID.ContainsKey(featurePartitionID))
                            {
                                dic_file_by_featurePartitionID[featurePartitionID] = dic_file_by_featurePartitionID[featurePartitionID] + key.Value;
                            }
                            else
                            {
                                dic_file_by_featurePartitionID[featurePartitionID] = key.Value;
                            }

                            if (dic_new.ContainsKey(compound))
                            {
                                int value = dic_new[compound];
                                subTotalAdded += value;
                                if (dic_new_by_contentID.ContainsKey(contentID1))
                                {
                                    dic_new_by_contentID[contentID1] = dic_new_by_contentID[contentID1] + value;
                                }
                                else
                                {
                                    dic_new_by_contentID[contentID1] = value;
                                }

                                if (dic_new_by_featurePartitionID.ContainsKey(featurePartitionID))
                                {
                                    dic_new_by_featurePartitionID[featurePartitionID] = dic_new_by_featurePartitionID[featurePartitionID] + value;
                                }
                                else
                                {
                                    dic_new_by_featurePartitionID[featurePartitionID] = value;
                                }

                            }
                        }

                        // The added and existing line is shown for every non-paper import, and for
                        // papers only when a positive target content was set.
                        if (ispaper)
                        {
                            if (Session["Target_ContentID"] != null)
                            {
                                int contentID1 = Convert.ToInt32(Session["Target_ContentID"]);
                                if (contentID1 > 0)
                                {
                                    // For example, a total of 20 with 12 new reports 8 as already
                                    // existing.
                                    string log = "新增" + subTotalAdded + "道小题。有" + (total - subTotalAdded) + "道小题在题库中已存在。";
                                    sb.AppendLine(log + "<br><br>");
                                }
                            }
                        }
                        else
                        {
                            string log = "新增" + subTotalAdded + "道小题。有" + (total - subTotalAdded) + "道小题在题库中已存在。";
                            sb.AppendLine(log + "<br><br>");
                        }

                        sb.AppendLine("<table>");
                        // One table row per cached type partition present in the file, showing its
                        // name, its count in the file, and "+n" when any were newly added.
                        foreach (var featurePartition in featurePartitions)
                        {
                            if (dic_file_by_featurePartitionID.ContainsKey(featurePartition.FeaturepartitionID))
                            {
                                String addSummary = "&nbsp;";
                                if (dic_new_by_featurePartitionID.ContainsKey(featurePartition.FeaturepartitionID))
                                {
                                    addSummary += "+" + dic_new_by_featurePartitionID[featurePartition.FeaturepartitionID];
                                }

                                sb.AppendLine("<tr ><td width=\"100\">" + featurePartition.Name + "</td><td  width=\"80\">" + dic_file_by_featurePartitionID[featurePartition.FeaturepartitionID] + "</td><td width=\"80\">" + addSummary + "</td></tr>");
                            }
                        }
                        sb.AppendLine("</table>");

                        // Repeat notes from the import are appended as one paragraph each.
                        if (Session["dic_RepeatProblems"] != null)
                        {
                            Dictionary<int, string> dic_RepeatProblems = Session["dic_RepeatProblems"] as Dictionary<int, string>;
                            foreach (var kvp in dic_RepeatProblems)
                            {
                                sb.AppendLine("<p>" + kvp.Value + "</p>");
                            }
                        }
                    }

                    finishedJson.setAttribute("msg", sb.ToString());
                    finishedJson.setAttribute("isCheckRepeatPro", isCheckRepeatPro);
                    finishedJson.setAttribute("paperID", pid);
                    Response.Write(finishedJson.ToString());

                    //跳转前创建试题索引文件
                    int curCourseid = Convert.ToInt32(Session[SessionList.CurCourseID]);
                    string path = ProblemIndexManager.GetIndexesPath();
                    ThreadStart ts = delegate
                    {
                        try
                        {
                            CacheManager.Remove("all_course_list");
                            ProblemIndexManager.BuildCourseIndexes(path, curCourseid, false);
                        }
                        catch (Exception exp)
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "AddProblemIndex", exp.Message + exp.StackTrace);
                        }
                    };
                    Thread thd = new Thread(ts);
                    thd.Start();

                    // Removing the counters makes the next poll reply start:true instead of
                    // repeating the summary.
                    Session.Remove(SessionList.TotalProblems);
                    Session.Remove(SessionList.ReadProblems);
                }
                else
                {
                    // Counts are complete but the worker has not finished its paper and log steps,
                    // so read is held one below total and the client keeps polling.
                    JsonObject progressJson = new JsonObject();
                    progressJson.setAttribute("success", true);
                    progressJson.setAttribute("total", total);
                    progressJson.setAttribute("read", total - 1);
                    if (Session["ImportProblems_Errors"] != null)
                    {
                        progressJson.setAttribute("msg", Session["ImportProblems_Errors"].ToString());
                    }

                    progressJson.setAttribute("isCheckRepeatPro", isCheckRepeatPro);
                    Response.Write(progressJson.ToString());
                }
            }
            Response.Write("  ");
            Response.Flush();
        }

    }

    private string BuildPaper()
    {

        return String.Empty;
    }

    /// <summary>
    /// Builds the paper XML from the two tables. &lt;PAPER&gt;&lt;PROBLEMS&gt; holds one element
    /// per problem row, numbered by row order starting at 1. &lt;GROUPS&gt; holds one element per
    /// group row. The result is the document's InnerXml.
    /// </summary>
    [Obsolete]
    private string SaveProblems(string ProIDs, int subID, DataTable selProblem, DataTable selProblemGroup)
    {
        Dictionary<int, double> pd_queistionscore = new Dictionary<int, double>();
        Dictionary<int, int> types = new Dictionary<int, int>();
        JsonTextParser parser = new JsonTextParser();

        XmlDocument paper = new XmlDocument();
        paper.AppendChild(paper.CreateElement("PAPER"));
        XmlElement root = paper.DocumentElement;

        XmlElement ProblemNode = paper.CreateElement("PROBLEMS");

        List<FEATUREPARTITION> FCPFeatures;
        FCPFeatures = CacheManager.GetCache_TYPE_PARTITIONS();

        for (int i = 0; i < selProblem.Rows.Count; i++)
        {
            //解析一行数据 顺序有要求 
            int index = i + 1;
            // Each row's type partition is looked up in the cached type partitions. No match gives
            // null, and the problem element then gets no EXT additions.
            double mark = Convert.ToDouble(selProblem.Rows[i]["Mark"]);
            int pid = Convert.ToInt32(selProblem.Rows[i]["ProblemID"]);
            string details = selProblem.Rows[i]["Details"].ToString();
            string xmlDetails = PROBLEMBuilder.GetProblemXML(details);
            int problemType = Convert.ToInt32(selProblem.Rows[i]["FeaturePartitionID"]);

            int groupid = Convert.ToInt32(selProblem.Rows[i]["ProblemGroupID"]);

            var query = FCPFeatures.Find(delegate(Nature.Model.FEATUREPARTITION fp1) { return Convert.ToInt32(fp1.FeaturepartitionID) == problemType; });

            // FormDetailsXML returns a node from its own document, so it is imported into the
            // paper document before being appended.
            XmlElement problem = FormDetailsXML(xmlDetails, pid, mark, index, groupid, query);
            XmlElement importNode = (XmlElement)paper.ImportNode(problem, true);
            ProblemNode.AppendChild(importNode);
        }

        root.AppendChild(ProblemNode);
        XmlElement GroupNode = paper.CreateElement("GROUPS");

        for (int i = 0; i < selProblemGroup.Rows.Count; i++)
        {
            int groupid = Convert.ToInt32(selProblemGroup.Rows[i]["ProblemGroupID"]);
            string tmpPreamble = selProblemGroup.Rows[i]["Preamble"].ToString();
            string preamble = PROBLEMBuilder.GetProblemXML(tmpPreamble);
            // The hierarchy is read fresh from the database rather than from the row's
            // problemHierarchy column.
            string hierarchy = PROBLEMGROUPManager.GetProblemHierarchy(groupid);
            XmlElement group = FormXMLForPaper(groupid, preamble, hierarchy);
            XmlElement importNode = (XmlElement)paper.ImportNode(group, true);
            GroupNode.AppendChild(importNode);
        }
        root.AppendChild(GroupNode);
        return paper.InnerXml;
    }
    /// <summary>
    /// Turns a problem's XML into a paper entry. It sets ID, MARK, LIMITEDTIME 0, INDEX and GROUPID
    /// on the root, with group 0 written as -1. When a partition is given, it makes sure an EXT
    /// element exists, copying the partition's ExtProperties if the problem has none, and adds
    /// FeaturePartitionID and FeaturePartitionName only when they are missing. For example mark
    /// 2.5, index 3 and group 0 give MARK "2.5", INDEX "3", GROUPID "-1".
    /// </summary>
    private XmlElement FormDetailsXML(string details, int problemid, double mark, int index, int problemGoupid, Nature.Model.FEATUREPARTITION partition)
    {
        XmlDocument ret = new XmlDocument();
        XmlDocument problemDoc = new XmlDocument();
        XmlDocument extDoc = new XmlDocument();
        problemDoc.LoadXml(details);

        XmlElement root = problemDoc.DocumentElement;

        root.SetAttribute("ID", problemid.ToString());
        root.SetAttribute("MARK", mark.ToString());
        root.SetAttribute("LIMITEDTIME", "0");
        root.SetAttribute("INDEX", index.ToString());
        root.SetAttribute("GROUPID", problemGoupid.ToString() == "0" ? "-1" : problemGoupid.ToString());
        if (partition != null)
        {
            extDoc.LoadXml(partition.ExtProperties);
            //Json里面是否携带了新参数
            XmlElement ext = (XmlElement)problemDoc.DocumentElement.SelectSingleNode("//EXT");
            if (ext == null)
            {
                problemDoc.DocumentElement.AppendChild(problemDoc.ImportNode(extDoc.DocumentElement, true));
                ext = (XmlElement)problemDoc.DocumentElement.SelectSingleNode("//EXT");
            }
            if (ext.GetAttributeNode("FeaturePartitionID") == null)
            {
                ext.SetAttribute("FeaturePartitionID", partition.FeaturepartitionID.ToString());
            }
            if (ext.GetAttributeNode("FeaturePartitionName") == null)
            {
                ext.SetAttribute("FeaturePartitionName", partition.Name);
            }
        }
        return problemDoc.DocumentElement;
    }
    /// <summary>
    /// Builds &lt;GROUP ID="…"&gt; containing the imported preamble root and hierarchy root. Each
    /// imported node is first appended to ret, which makes it that document's root, and then
    /// appended to group, which moves it. ret is left without a root each time, so the second node
    /// can be appended the same way.
    /// </summary>
    private XmlElement FormXMLForPaper(int groupid, string preamble, string problemHierarchy)
    {
        XmlDocument ret = new XmlDocument();
        XmlDocument preambleDoc = new XmlDocument();
        XmlDocument alacDoc = new XmlDocument();
        XmlElement group = ret.CreateElement("GROUP");
        group.SetAttribute("ID", groupid.ToString());

        //取得页眉JSON
        preambleDoc.LoadXml(preamble);
        XmlElement preambleElem = preambleDoc.DocumentElement;
        XmlNode _preambleElem = ret.AppendChild(ret.ImportNode(preambleElem, true));
        group.AppendChild(_preambleElem);

        alacDoc.LoadXml(problemHierarchy);
        XmlElement alacElem = alacDoc.DocumentElement;
        XmlNode _alacElem = ret.AppendChild(ret.ImportNode(alacElem, true));
        group.AppendChild(_alacElem);
        return group;
    }


    /// <summary>
    /// Sorts in descending order by passing the arguments to CaseInsensitiveComparer in swapped
    /// order. Strings compare as text, so "9" comes before "10".
    /// </summary>
    public class myReverserClass : IComparer
    {
        // Calls CaseInsensitiveComparer.Compare with the parameters reversed.
        int IComparer.Compare(Object x, Object y)
        {
            return ((new CaseInsensitiveComparer()).Compare(y, x));
        }

    }
}
