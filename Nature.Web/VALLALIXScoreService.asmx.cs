/*
 * Exposes an ASMX web service. Its GetScoreData call returns a JSON list of archived student score
 * records and, as a side step, renders one score report PDF into ~/Temp. GetScoreData reads the
 * archived rows and a class-code table through VALLALIXPlugin, resolves each student's class and
 * parent group from the cached group list, and looks up the college. It then marks the records
 * archived and logs the user IDs. BuildScorePDF loads a Word template and inserts three HTML
 * fragments in order: GetHeadData, then GetScoreContent (which lays out the semesters from
 * GetSemesterScoreList two per row), then GetFooterData. Every returned record links to the same
 * ~/Temp/score.pdf path, so the whole flow needs the HttpContext of a live request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Text;
using System.IO;
using System.Data;
using Nature.Common.Json;
using Aspose.Cells;
using Nature.Model;
using Nature.Plugin;
using Nature.BLL;

/// <summary>
/// Plain ASMX service class whose web methods are HelloWorld and GetScoreData; the public helpers
/// below carry no WebMethod attribute and are called from inside the class.
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public  class VALLALIXScoreService : System.Web.Services.WebService
{
    public VALLALIXScoreService() {
        
    }
    [WebMethod]
    public string HelloWorld()
    {
        return "Hello World";
    }

    /// <summary>
    /// 成绩档案
    /// </summary>
    /// <returns></returns>
    [WebMethod]
    public string GetScoreData()
    {
        // Collects each processed row's userID followed by a comma, so the logged list ends with a
        // trailing comma (e.g. "12,34,").
        StringBuilder archivedUserIDs = new StringBuilder();
        //获取成绩
        DataTable dt = VALLALIXPlugin.GetScoreArchivedData(2022);
        //班级专业表
        DataTable classCodeTable = VALLALIXPlugin.getClassCodeContrast();
        // These are declared once and reset at the start of every row below, so a student with no
        // matching group gets an empty class and major instead of the previous student's values.
        int parentGroupID = 0;
        string className = string.Empty;
        string classCode = string.Empty;
        // The cached group list serves both the class lookup and the parent (major) lookup; each
        // lookup is a linear Find.
        List<GROUPINFO> groupInfoList = CacheManager.GetCache_Groups();
        //最终返回json
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        // totalCount is the number of archived rows, which equals the number of entries placed in
        // data.
        result.setAttribute("totalCount", dt.Rows.Count);
        // The PDF is rendered once, before the loop and apart from any row; its content comes from
        // GetSemesterScoreList, not from dt.
        BuildScorePDF();
        //学院，专业，班级，学号，姓名，学历层次类别，入学时间，毕业时间，归档时间，档案年度，网页链接
        List<JsonObject> students = new List<JsonObject>();

        foreach (DataRow dr in dt.Rows)
        {
            //专业，班级
            parentGroupID = 0;
            className = string.Empty;
            classCode = string.Empty;
            string groupIDs = dr["GroupIDs"].ToString();
            // GroupIDs is a comma-separated list, and each entry must parse as an integer or
            // Convert.ToInt32 throws inside the Find predicate.
            string[] groupIDArray = groupIDs.Split(',');
            // Later matches overwrite earlier ones. className ends as the name of the last group
            // found, and parentGroupID as the last positive parent among the found groups. For
            // example, with "5,12" where both groups exist, group 12's name is used.
            foreach (var item in groupIDArray)
            {
                GROUPINFO groupInfo = groupInfoList.Find(g_temp => g_temp.GroupID == Convert.ToInt32(item));
                if (groupInfo != null)
                {
                    className = groupInfo.Name;
                    if (groupInfo.ParentGroupID > 0)
                    {
                        parentGroupID = groupInfo.ParentGroupID;
                    }
                }
            }
            string parentGroupName = string.Empty;
            // The parent is looked up only when some matched group had a positive ParentGroupID,
            // and that parent's name is reported as the Major.
            if (parentGroupID > 0)
            {
                GROUPINFO parent = groupInfoList.Find(g_temp => g_temp.GroupID == parentGroupID);
                parentGroupName = parent.Name;
            }
            // The class code is the class name minus its last four characters, for names of 6 to 8
            // characters: "281601" gives "28", and a 7-character name gives its first 3. Any other
            // length leaves classCode empty.
            if (className.Length == 6)
            {
                classCode = className.Substring(0, 2);//年级
            }
            else if (className.Length == 7)
            {
                classCode = className.Substring(0, 3);
            }
            else if (className.Length == 8)
            {
                classCode = className.Substring(0, 4);
            }
            string collegeName = string.Empty;
            // Single quotes are doubled so the value is a valid DataTable.Select string literal.
            // The first matching row's Department becomes the Faculty, and no match leaves it
            // empty.
            DataRow[] codeRows = classCodeTable.Select("CodeName='" + classCode.Replace("'", "''") + "'");
            if (codeRows.Length > 0)
            {
                collegeName = codeRows[0]["Department"].ToString();
            }
            JsonObject student = new JsonObject();
            student.setAttribute("Faculty", collegeName);
            student.setAttribute("Major", parentGroupName);
            student.setAttribute("Class", className);
            // StudentCode comes from the NAME column, while Name comes from CHINESENAME.
            student.setAttribute("StudentCode", dr["NAME"].ToString());
            student.setAttribute("Name", dr["CHINESENAME"].ToString());
            student.setAttribute("DegreeType", "本科");
            // The enrollment date is the first four characters of NAME plus "0901", so NAME
            // "2016000001" gives "20160901". A NAME shorter than four characters makes Substring
            // throw.
            student.setAttribute("EnrollmentDate", dr["NAME"].ToString().Substring(0, 4) + "0901");
            student.setAttribute("GraduationDate", dr["graduateDate"].ToString());
            // BuildDate and ArchivesYear use the server clock at call time, not data from the row.
            student.setAttribute("BuildDate", DateTime.Now.ToString("yyyyMMdd"));
            student.setAttribute("ArchivesYear", DateTime.Now.Year.ToString());
            // The absolute URL is the request's scheme, host and port plus the app-relative
            // ~/Temp/score.pdf, so every student gets the same link.
            student.setAttribute("SchoolReportLink", HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + VirtualPathUtility.ToAbsolute("~/Temp/score.pdf"));
            students.Add(student);

            archivedUserIDs.Append(dr["userID"].ToString() + ",");
        }

        result.setAttribute("data", students.ToArray());
        // Called after every row has been turned into JSON and before logging; it receives no IDs
        // from this method.
        VALLALIXPlugin.UpdateArchivedStatus();
        // Logs the comma-separated user IDs gathered in the loop under the archive category.
        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "成绩归档", "本次成绩归档考生有：" + archivedUserIDs.ToString());
        return result.ToString();
    }

    /// <summary>
    /// 生成成绩PDF
    /// </summary>
    /// <returns></returns>
    public void BuildScorePDF()
    {
        // Any failure is rethrown as a new plain Exception carrying only the message, so callers
        // don't see the original exception type or stack trace.
        try
        {
            Aspose.Words.Document doc = null;
            // The template is read from ~/Template through the current request's Server.MapPath,
            // so this needs a live HttpContext.
            doc = new Aspose.Words.Document(HttpContext.Current.Server.MapPath("~/Template") + "\\成绩模板.docx");
            Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(doc);

            // Each InsertHtml continues where the previous one stopped, so the page order is head,
            // then scores, then footer.
            builder.InsertHtml(GetHeadData());
            builder.InsertHtml(GetScoreContent());
            builder.InsertHtml(GetFooterData());
          

            string filePath = HttpContext.Current.Server.MapPath("~/Temp");
            // The name passes through FilterFileName before the .pdf extension is added, and Save
            // picks the PDF format from that extension.
            string pdfFileName = Nature.Common.Export.ExportUtil.FilterFileName("score");

            string saveFileName = Path.Combine(filePath, pdfFileName + ".pdf");
            doc.Save(saveFileName);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }

    }

    /// <summary>
    /// 获取成绩分类显示
    /// </summary>
    /// <returns></returns>
    public string GetScoreContent()
    {
        // Each semester object carries a semesterName and a children list of course objects.
        List<JsonObject> semesters = GetSemesterScoreList();

        int cellCount = 2;//一行放两个表格
        // Two semester tables go in each outer row, so rowCount = ceil(count / 2). Five semesters
        // give 3 rows, the last holding one table; zero semesters give an empty <table></table>.
        int rowCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(semesters.Count) / Convert.ToDouble(cellCount)));
        int semesterIndex = 0;
        StringBuilder rowString = new StringBuilder();
        rowString.AppendLine("<table>");
        for (int i = 0; i < rowCount; i++)
        {
            // Reset for each outer row. It is set only while filling the first (even-index) cell
            // and only when a second semester exists, so a lone last semester gets no padding.
            int maxCourseCount = 0;

            StringBuilder trBuilder = new StringBuilder();
            trBuilder.Append("<tr  witdh=700>");

            for (int j = 0; j < cellCount; j++) {

                // Stops the inner loop once all semesters are placed, which leaves the final row
                // with one cell when the count is odd.
                if (semesterIndex >= semesters.Count)
                {
                    break;
                }
                JsonObject semester = semesters[semesterIndex];
                string semesterName = Convert.ToString(semester.getAttribute("semesterName"));
                // The cast requires children to hold a List<JsonObject>; any other type throws
                // InvalidCastException.
                List<JsonObject> courses = (List<JsonObject>)semester.getAttribute("children") ;

                // The larger course count of the pair is taken here so both side-by-side tables
                // can be padded to the same number of rows: 8 and 5 courses give maxCourseCount 8.
                if (semesterIndex % 2 == 0 && semesterIndex + 1 < semesters.Count)
                {
                    JsonObject nextSemester = semesters[semesterIndex + 1];
                    List<JsonObject> nextCourses = (List<JsonObject>)nextSemester.getAttribute("children");

                    maxCourseCount = courses.Count > nextCourses.Count ? courses.Count : nextCourses.Count;
                }
               
                semesterIndex = semesterIndex + 1;


                // Each cell is 350 wide, so the two cells fill the 700-wide row.
                trBuilder.Append("<td width=350>");//总宽度700

                StringBuilder tableBuilder = new StringBuilder();
                tableBuilder.Append("<table border=1  cellspacing=0  style=\"border-collapse:collapse; margin-left:2.7500pt; margin-right:2.7500pt; \" > ");

                StringBuilder tdBuilder = new StringBuilder();
                // colspan=5 spans the five columns below: the course name plus four header
                // columns.
                tdBuilder.Append("<td   valign=center  colspan=5  style=\"width: 160.0000pt; border:1px solid gray;\" >");
                tdBuilder.Append("<p align = center  style=\"text-align:center;font-size:10px\" >" + semesterName + "</p></td>");
             

                StringBuilder semesterTr = new StringBuilder();
                semesterTr.Append("<tr style=\"width: 160.0000pt;height:6px; border:1px solid gray;\">");
                semesterTr.Append(tdBuilder.ToString());
                semesterTr.Append("</tr>");
                tableBuilder.Append(semesterTr);

                //课程信息Header
                StringBuilder courseHeaderCell = new StringBuilder();
                courseHeaderCell.Append("<td  valign=top align=center style=\"width:200px;height:6px;border:1px solid gray;padding:0px\" > ");
                courseHeaderCell.Append("<span style=\"font-size:7.0000pt;  \">课程名称</span> </td> ");
                // The header order must match the order of the data cells written for each course:
                // credit, totalScore, firstRepetitionScore, repetitionScore.
                List<string> headerNames = new List<string>();
                headerNames.Add("学分");
                headerNames.Add("成绩");
                headerNames.Add("重考");
                headerNames.Add("重修");
                //第二行
                StringBuilder courseTitle = new StringBuilder();
                courseTitle.Append("<tr>");
                courseTitle.Append(courseHeaderCell);
                foreach (string header in headerNames)
                {
                    StringBuilder headerCell = new StringBuilder();
                    headerCell.Append("<td valign=top align=center style=\"width:17.0000pt;height:6px; border:1px solid gray;padding:0px\" > ");
                    headerCell.Append("<span style = \"font-size:7.0000pt;  \">" + header + "</span> </td>");
                    courseTitle.Append(headerCell);
                }
                courseTitle.Append("</tr>");
                tableBuilder.Append(courseTitle);


                #region 课程数据
                // Each course gets one row of five cells. Values are inserted as-is from the
                // course object, and empty strings give blank cells.
                foreach (JsonObject course in courses)
                {
                    StringBuilder trData = new StringBuilder();
                    trData.Append("<tr>");
                    trData.Append("<td  valign=top style=\"width:200px;height:10px;border:1px solid gray;;\" > ");
                    trData.Append("<div><span style=\"font-family:等线; mso-bidi-font-family:'Times New Roman'; font-size:7.0000pt;  \">");
                    trData.Append("" + course.getAttribute("courseName") + "</span></div> </td> ");
                    trData.Append("<td valign=top align=center style=\"width:17.0000pt;height:10px; border:1px solid gray;\" > ");
                    trData.Append("<div  >");
                    trData.Append("<span style = \"font-family:等线;mso-bidi-font-family:'Times New Roman';font-size:7.0000pt;\">");
                    trData.Append("" + course.getAttribute("Credit") + "</span></div> </td> ");
                    trData.Append("<td valign=top align=center style=\"width:17.0000pt;height:10px; border:1px solid gray;\" > ");
                    trData.Append("<div  >");
                    trData.Append("<span style = \"font-family:等线;mso-bidi-font-family:'Times New Roman';font-size:7.0000pt;\">");
                    trData.Append("" + course.getAttribute("totalScore") + "</span></div> </td> ");
                    trData.Append("<td valign=top align=center style=\"width:17.0000pt;height:10px; border:1px solid gray;\" > ");
                    trData.Append("<div  >");
                    trData.Append("<span style = \"font-family:等线;mso-bidi-font-family:'Times New Roman';font-size:7.0000pt;\">");
                    trData.Append("" + course.getAttribute("firstRepetitionScore") + "</span></div> </td> ");
                    trData.Append("<td valign=top align=center style=\"width:17.0000pt;height:10px; border:1px solid gray;\" > ");
                    trData.Append("<div  >");
                    trData.Append("<span style = \"font-family:等线;mso-bidi-font-family:'Times New Roman';font-size:7.0000pt;\">");
                    trData.Append("" + course.getAttribute("repetitionScore") + "</span></div> </td> ");
                    trData.Append("</tr>");
                    tableBuilder.Append(trData);
                }

                // Appends blank rows to the shorter table of a pair: with 8 and 5 courses, the
                // second table gets 3 extra rows.
                if (courses.Count < maxCourseCount) {
           
                    int paddingRowCount = maxCourseCount - courses.Count;
                    for (int y = 0; y < paddingRowCount; y++)
                    {
                        tableBuilder.Append("<tr><td colspan=5><rd></tr>");
                    }
                    
                }

                #endregion

                tableBuilder.Append("</table>");
                trBuilder.Append(tableBuilder.ToString());
                trBuilder.Append("</td>");
            }
            trBuilder.Append("</tr>");
            rowString.Append(trBuilder);
           

        }
        rowString.AppendLine("</table>");
        return rowString.ToString();
    }


    /// <summary>
    /// 获取学期成绩表
    /// </summary>
    public List<JsonObject> GetSemesterScoreList()
    {
        // The report is always built for this fixed user ID, whichever students GetScoreData is
        // archiving.
        int userID = 17960;
        DataTable dtScore = VALLALIXPlugin.getCourseSchoolReportByUserID(userID);

        List<JsonObject> semesters = new List<JsonObject>();
        JsonObject semesterObj = new JsonObject();
        List<JsonObject> semesterCourse = new List<JsonObject>();
        JsonObject courseObj = new JsonObject();

        //学年成绩字典
        Dictionary<string, List<JsonObject>> semesterDic = new Dictionary<string, List<JsonObject>>();

        //重修重考应该进行合并
        foreach (DataRow row in dtScore.Rows)
        {

            // score stays a string so non-numeric marks pass through unchanged.
            string score = row["totalScore"].ToString();

            // Blank repeat scores are held as "0" during the arithmetic below and turned into
            // empty strings at the end.
            string firstRepetitionScore = "0";
            if (!string.IsNullOrEmpty(row["firstRepetitionScore"].ToString()))
            {
                firstRepetitionScore = row["firstRepetitionScore"].ToString();
            }

            string repetitionScore = "0";
            if (!string.IsNullOrEmpty(row["repetitionScore"].ToString()))
            {
                repetitionScore = row["repetitionScore"].ToString();
            }
            string checkType = row["CheckType"].ToString();

            // Only rows with CheckType "1" get addScore applied; all other rows keep their raw
            // marks.
            if (checkType == "1") //考查
            {
                try
                {
                    // If totalScore or addScore can't be converted (a DBNull addScore, a text
                    // mark), the exception is swallowed and score keeps its original text.
                    // Otherwise, for example, 55 plus 5 gives "60".
                    double totalScore = Convert.ToDouble(score);
                    double addScore = Convert.ToDouble(row["addScore"]);
                    score = (totalScore + addScore).ToString();
                }
                catch (Exception ex)
                {

                }

                try
                {
                    double addScore = 0;
                    // Here a DBNull addScore counts as 0 instead of throwing, so the repeat scores
                    // are still adjusted.
                    if (!DBNull.Value.Equals(row["addScore"]))
                    {
                        addScore = Convert.ToDouble(row["addScore"].ToString());
                    }
                    double firstRepetitionValue = Convert.ToDouble(firstRepetitionScore);
                    // A zero repeat score means none was recorded and stays "0"; any other value
                    // gets addScore added. If the second conversion throws, the first repeat score
                    // keeps its adjusted value and neither cap below runs.
                    firstRepetitionScore = firstRepetitionValue == 0 ? firstRepetitionScore : (firstRepetitionValue + addScore).ToString();
                    double repetitionValue = Convert.ToDouble(repetitionScore);
                    repetitionScore = repetitionValue == 0 ? repetitionScore : (repetitionValue + addScore).ToString();

                    // Rows whose totalScore text is 缓考 skip the cap and keep their summed repeat
                    // scores.
                    if (row["totalScore"].ToString().Trim() == "缓考")
                    {
                        //do nothing
                    }
                    else
                    {
                        // A repeat score raised above 60 is capped at 60: 58 + 5 = 63 becomes
                        // "60", while 52 + 5 = 57 stays "57". A sum of exactly 60 is left
                        // unchanged.
                        if (firstRepetitionValue != 0 && firstRepetitionValue + addScore > 60)
                        {
                            firstRepetitionScore = "60";
                        }

                        if (repetitionValue != 0 && repetitionValue + addScore > 60)
                        {
                            repetitionScore = "60";
                        }
                    }


                }
                catch (Exception ex)
                {

                }
            }

            // Zero becomes an empty string so absent repeat scores print as blank cells; a repeat
            // score actually recorded as 0 is blanked too.
            if (firstRepetitionScore == "0")
            {
                firstRepetitionScore = "";
            }
            if (repetitionScore == "0")
            {
                repetitionScore = "";
            }
            // Courses are grouped by the Name column. The first row for a name creates its list
            // and later rows append to it, so each semester keeps its courses in row order.
            if (!semesterDic.ContainsKey(row["Name"].ToString()))
            {

                semesterCourse = new List<JsonObject>();
                courseObj = new JsonObject();
                courseObj.setAttribute("courseName", row["courseName"].ToString());
                courseObj.setAttribute("EnglishName", row["EnglishName"].ToString());
                courseObj.setAttribute("Credit", row["credit"].ToString());
                courseObj.setAttribute("totalScore", score);
                courseObj.setAttribute("firstRepetitionScore", firstRepetitionScore);
                courseObj.setAttribute("repetitionScore", repetitionScore);
                semesterCourse.Add(courseObj);
                semesterDic.Add(row["Name"].ToString(), semesterCourse);
            }
            else
            {
                semesterCourse = semesterDic[row["Name"].ToString()];
                courseObj = new JsonObject();
                courseObj.setAttribute("courseName", row["courseName"].ToString());
                courseObj.setAttribute("EnglishName", row["EnglishName"].ToString());
                courseObj.setAttribute("Credit", row["credit"].ToString());
                courseObj.setAttribute("totalScore", score);
                courseObj.setAttribute("firstRepetitionScore", firstRepetitionScore);
                courseObj.setAttribute("repetitionScore", repetitionScore);
                semesterCourse.Add(courseObj);
            }

        }

        // Builds one semester object per distinct Name, with its course list passed through
        // JsonDataResult as the children.
        foreach (var item in semesterDic)
        {
            semesterObj = new JsonObject();
            semesterObj.setAttribute("semesterName", item.Key);
            semesterObj.setAttribute("children", new JsonDataResult(item.Value).data);
            semesters.Add(semesterObj);
        }

        return semesters;
    }

    /// <summary>
    /// Returns a fixed two-paragraph header whose college, major, dates, class, number and name are
    /// literal text, not read from any data.
    /// </summary>
    public string GetHeadData() {

        StringBuilder builder = new StringBuilder();
       
      
        builder.Append("<p style=\"font-size:10px;\" > &nbsp;学院、系（部）：<u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;体育教学部&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</u>专业：<u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;运动康复&nbsp;&nbsp;&nbsp;&nbsp;</u>学制：<u>&nbsp;&nbsp;&nbsp;&nbsp;4年制&nbsp;&nbsp;&nbsp;&nbsp;</u></p>");
        builder.Append("<p style=\"font-size:10px;\"> &nbsp;入学日期：<u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;2016年9月1号&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;  </u>");
        builder.Append("班级：<u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;281601&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;  </u>");
        builder.Append("学号:<u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;2016000001&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;  </u>");
        builder.Append("姓名：<u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;王小明&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;  </u></p>");

        return builder.ToString();
    }

    /// <summary>
    /// 设置页脚
    /// </summary>
    public string  GetFooterData()
    {
        // The footer table holds a spacer row, three summary fields showing the literal
        // placeholder 未发布, an issuer line, and an address line ending with today's date in
        // yyyy-MM-dd format.
        StringBuilder builder = new StringBuilder();
      
        builder.Append("<table style=\"border-style:none;\"><tr><td style=\"height:20px\"></td></tr>");
        builder.Append("<tr><td style=\"width: 200px;font-size:10px;padding-left:15px\">课程总学分：<u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<u>未发布</u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;  </u></td>");
        builder.Append("<td style=\"width: 250px;font-size:10px\" >平均分:<u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<u>未发布</u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;  </u></td>");
        builder.Append("<td style=\"font-size:10px\">平均学分绩点:<u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<u>未发布</u>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;  </u></td></tr>");
        builder.Append("<tr style=\"font-size:10px;height: 20px;padding-left:15px\"><td></td><td></td><td>示例大学教务处</td></tr>");
        builder.Append("<tr style=\"font-size:10px;height: 30px;padding-left:15px\"><td colspan=3 align=center>中国&nbsp;·&nbsp;示例省&nbsp;·&nbsp;示例市&nbsp;·&nbsp;示例路1号&nbsp;&nbsp; | &nbsp;&nbsp;邮政编码：000000 &nbsp;&nbsp; | &nbsp;&nbsp;形成日期："+ DateTime.Now.ToString("yyyy-MM-dd")+"</td></tr></table>");
        return builder.ToString();
    }


}
