/*
 * Serves the paper-marking workflow as ASMX web methods. These list papers to mark with a computed
 * marking state, list a paper's students, build a grading table for one student's answer sheet,
 * and save single problem scores back into that sheet. Data comes from the Nature.BLL managers and
 * the cache as problem XML and answer-sheet XML, and leaves as DataSets or serialized strings.
 * getMarkProblems joins the paper's PROBLEM elements to the student's answer records by problem
 * ID, using OutputAttachment, StrReplaceTable and ProblemWinformOutLine to shape display text.
 * SaveSingleProblemMarkScore edits one RESULT element, then recomputes the sheet's total and pass
 * flag before writing it back.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Web.SessionState;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.DirectoryServices;


using Nature.BLL;
using Nature.Model;
using Nature.Common;

using System.Data.SqlClient;

/// <summary>
/// Summary description for WebService
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class MarkPaperService : System.Web.Services.WebService {

    public MarkPaperService () {
    } 

    [WebMethod]
    public string HelloWorld() {
        return "Hello World";
    }

    [WebMethod]
    public int getUserID(string userName) {
        // Passes the name straight to USERManager; nothing is checked or cached here.
        return USERManager.GetUserID(userName);
    }
    
    /// <summary>
    /// Same paper query as getMarkPaperTable, but returns the papers as XML text rather than as a
    /// table.
    /// </summary>
    [WebMethod]
    public string getMarkPaperList(string paperName, string markStatu, int teachID)
    {
        // The papers are copied into a PaperList wrapper so that XmlSerializer can write them all
        // under a single root element.
        List<Nature.Model.PAPER> paperList = PaperManager.getMarkPaper(paperName, markStatu, teachID);
        PaperList markPapers = new PaperList();
        foreach (PAPER paper in paperList)
        {
            markPapers.Paperlist.Add(paper);
        }

        // 序列化试卷信息
        XmlSerializer serializer = new XmlSerializer(typeof(PaperList));
        // Serialize writes through the StringWriter into sb, so the XML text returned is whatever
        // sb holds after the writer is closed.
        StringBuilder sb = new StringBuilder();
        StringWriter writer = new StringWriter(sb);
        serializer.Serialize(writer, markPapers);
        writer.Close();
        return sb.ToString();
    }

    /// <summary>
    /// Returns the papers to mark as a one-table DataSet, with each row's marking status computed
    /// from the paper's exam state at the moment of the call.
    /// </summary>
    [WebMethod]
    public DataSet getMarkPaperTable(string paperName, string markStatu, int teachID)
    {
        // Column names are the Chinese headers shown to the client: paper name, major, course,
        // marking status and examinee count. Every column except ID holds strings.
        DataTable dataTable = new DataTable("markPapers");
        DataColumn idColumn = new DataColumn("ID", typeof(Int32));
        dataTable.Columns.Add(idColumn);
        DataColumn nameColumn = new DataColumn("试卷名称", typeof(String));
        dataTable.Columns.Add(nameColumn);
        DataColumn subjectColumn = new DataColumn("所属专业", typeof(String));
        dataTable.Columns.Add(subjectColumn);
        DataColumn courseColumn = new DataColumn("所属课程", typeof(String));
        dataTable.Columns.Add(courseColumn);
        DataColumn markStatusColumn = new DataColumn("批改状态", typeof(String));
        dataTable.Columns.Add(markStatusColumn);
        DataColumn examineeCountColumn = new DataColumn("参考人数", typeof(String));
        dataTable.Columns.Add(examineeCountColumn);

        List<Nature.Model.PAPER> paperList = PaperManager.getMarkPaper(paperName, markStatu, teachID);

        //获得课程信息
        List<COURSE> courseList = COURSEManager.GetAllCourses();
        // Maps course ID to course name once, so each paper's course list is resolved without a
        // query per paper. Dictionary.Add throws if GetAllCourses returns two courses with the
        // same ID.
        Dictionary<int, string> dicCourse = new Dictionary<int, string>();
        foreach (COURSE course in courseList)
        {
            dicCourse.Add(course.CourseID, course.Name);
        }
      

        foreach (PAPER paper in paperList)
        {
            DataRow dataRow = dataTable.NewRow();
            dataRow["ID"] = paper.PaperID;
            dataRow["试卷名称"] = paper.Name;
            string[] strCourseID = null;
            string strCoursename = string.Empty;
            // The subject on the paper design may be null; an empty string is stored in that case
            // so the column still holds a value.
            if (paper.PaperDesign.Subject == null)
            {
                dataRow["所属专业"] = "";
            }
            else
            {
                dataRow["所属专业"] = paper.PaperDesign.Subject.Name;
            }
            // Description is read as a comma-separated list of course IDs. When it is empty, the
            // course column is never assigned and stays DBNull.
            if (string.IsNullOrEmpty(paper.Description))
            {
            }
            else
            {
                strCourseID = paper.Description.Split(',');
                for (int i = 0; i < strCourseID.Length; i++)
                {
                    // Convert.ToInt32 throws on a non-numeric entry, and IDs missing from
                    // dicCourse are skipped. Example: Description "3,7,9" with only courses 3 and
                    // 9 known gives "name3|name9"; the separator is added only before the second
                    // and later names.
                    if (dicCourse.ContainsKey(Convert.ToInt32(strCourseID[i])))
                    {
                        strCoursename += (string.IsNullOrEmpty(strCoursename) ? "" : "|") + dicCourse[Convert.ToInt32(strCourseID[i])];
                    }
                   
                }
                dataRow["所属课程"] = strCoursename;
              
            }

            //根据考试状态，设置批改状态
            Dictionary<string, Object> stateInfo = BatcVolumeSetManager.GetPaperStateInfo(paper.PaperID);
            // The state dictionary is unboxed by fixed key names, so a missing key or a value of
            // another boxed type throws here.
            int int_testCount = (int)stateInfo["TestCount"];
            int int_studentCount = (int)stateInfo["StudentCount"];
            int int_answerCount = (int)stateInfo["AnswerCount"];
            int int_markCount = (int)stateInfo["MarkCount"];
            DateTime test_begintime = (DateTime)stateInfo["TestBeginTime"];
            DateTime test_endtime = (DateTime)stateInfo["TestEndTime"];
            int int_flag = (int)stateInfo["BeginTestFlag"];
            int int_already = (int)stateInfo["AlreadyTest"];
            
            DateTime now = DateTime.Now;
            // Shown as answered over assigned: 12 answer sheets from 30 students gives "12 / 30".
            dataRow["参考人数"] = int_answerCount.ToString() + " / " + int_studentCount.ToString();
            string str_state = string.Empty;
            // The status is picked by a cascade: no test arranged, then no students, then before
            // the start, then during the test, then after the end by comparing answer and mark
            // counts. Example: end time passed, 30 answers, 10 marked gives 批改中.
            if (int_testCount == 0)
            {
                str_state = "未设置考试";
            }
            else
            {
                if (int_studentCount == 0)
                {
                    str_state = "未设置考生";
                }
                else
                {
                    if (DateTime.Compare(now, test_begintime) < 0)
                    {
                        str_state = "未开考";
                    }
                    else
                    {
                        // Both comparisons are strict, so a current time exactly equal to the
                        // begin or end time matches no branch and leaves the status empty.
                        if (DateTime.Compare(now, test_begintime) > 0 && DateTime.Compare(now, test_endtime) < 0)
                        {
                            str_state = "考试中";
                        }
                        else
                        {
                            if (DateTime.Compare(now, test_endtime) > 0)
                            {
                                // After the end with no answers at all, the paper counts as
                                // expired and mark counts are not looked at.
                                if (int_answerCount == 0)
                                {
                                    str_state = "考试已过期";
                                }
                                else
                                {

                                    // A mark count greater than the answer count matches none of
                                    // the three branches and leaves the status empty.
                                    if (int_markCount == 0)
                                    {
                                        str_state = "未批改";
                                    }
                                    else if (int_markCount < int_answerCount)
                                    {
                                        str_state = "批改中";
                                    }
                                    else if (int_markCount == int_answerCount)
                                    {
                                        str_state = "已批改";
                                    }
                                }
                            }
                        }
                    }
                }
            }

            dataRow["批改状态"] = str_state;
           
            dataTable.Rows.Add(dataRow);

        }
        // Wrapped in a DataSet because the web method's return type is a DataSet.
        DataSet dataSet = new DataSet();
        dataSet.Tables.Add(dataTable);
        return dataSet;
    }

    [WebMethod]
    public DataSet GetMarkStudents(int paperID, string studentName)
    {       
        DataTable dataTable = new DataTable("MarkStudents");      
        // The table created on the line above is replaced by the one AnswerSheetManager returns,
        // so its name and columns come from that table.
        dataTable = AnswerSheetManager.GetMarkStudents(paperID, studentName);
        DataSet dataSet = new DataSet();
        dataSet.Tables.Add(dataTable);
        return dataSet;       
    }

    /// <summary>
    /// Builds two tables for one student's paper. The first has one row per answered problem with
    /// its text, standard answer, student answer, full mark and starting score. The second is a
    /// one-row summary of scores per partition. It first walks the paper's PROBLEMS to format the
    /// standard answers and number the partitions, then walks the student's PRESULT entries,
    /// joining each one to its PROBLEM by ID.
    /// </summary>
    [WebMethod]
    public DataSet getMarkProblems(int paperID, int curUserID)
    {
        // The table columns are the problem ID, partition name, problem text, standard answer,
        // student answer, full mark and awarded score. All columns except the ID hold strings.
        DataTable dataTable = new DataTable("markProblems");
        DataColumn problemIDColumn = new DataColumn("题目ID", typeof(Int32));      
        dataTable.Columns.Add(problemIDColumn);
        DataColumn partitionColumn = new DataColumn("题型", typeof(String));
        dataTable.Columns.Add(partitionColumn);
        DataColumn problemColumn = new DataColumn("题目", typeof(String));
        dataTable.Columns.Add(problemColumn);
        DataColumn keyColumn = new DataColumn("标准答案", typeof(String));
        dataTable.Columns.Add(keyColumn);
        DataColumn answerColumn = new DataColumn("学生答案", typeof(String));
        dataTable.Columns.Add(answerColumn);
        DataColumn markColumn = new DataColumn("分值", typeof(String));
        dataTable.Columns.Add(markColumn);
        DataColumn scoreColumn = new DataColumn("打分", typeof(String));
        dataTable.Columns.Add(scoreColumn);

        // TestMode 0 or -1 uses the paper's shared problem XML; any other mode loads the problem
        // XML stored for this student and paper.
        TestSetting testAttr = CacheManager.GetCache_TestSetting(paperID);
        string strPaperProblemsXML = string.Empty;

        if (testAttr.TestMode == 0 || testAttr.TestMode == -1)
        {
            strPaperProblemsXML = CacheManager.GetCache_PaperProblemsXML(paperID);
        }
        else
        {
            strPaperProblemsXML = CacheManager.GetCache_StudentPaperProblemsXML(paperID, curUserID);
        }

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(strPaperProblemsXML);
        // //PROBLEMS finds the first PROBLEMS element anywhere in the document, and its children
        // are treated as PROBLEM elements.
        XmlNode nodeAllProblems = doc.DocumentElement.SelectSingleNode("//PROBLEMS");
        // dicStanderAnswer holds each problem's display key by ID, and dicResult sums awarded
        // scores per partition. dicPartTitionOrder numbers partitions from 1 in the order they
        // first appear; dicPartitionNum receives the same values.
        Dictionary<int, int> dicPartitionNum = new Dictionary<int, int>();
        Dictionary<int, string> dicStanderAnswer = new Dictionary<int, string>();
        Dictionary<int, string> dicResult = new Dictionary<int, string>();
        Dictionary<int, int> dicPartTitionOrder = new Dictionary<int, int>();
        int partorder = 1;
        // 65 is the character code of 'A', so adding a zero-based option index gives that option's
        // letter: 65 + 2 gives 'C'.
        int ascii = 65;
        foreach (XmlNode nodechild in nodeAllProblems.ChildNodes)
        {
            // Every child is cast to XmlElement, so a comment or text node among the PROBLEM
            // elements would throw InvalidCastException.
            XmlElement elementProblem = (XmlElement)nodechild;
            string strType = Convert.ToString(((XmlElement)nodechild.SelectSingleNode("./TYPE")).InnerText);
            string strAnswer = elementProblem.SelectSingleNode("./KEY").InnerText;
            int int_problemID = Convert.ToInt32(elementProblem.GetAttribute("ID"));
            int featurepartitionID = -1;
            string strPartitionname = string.Empty;
            // When EXT has no FeaturePartitionID, the partition is looked up from the database by
            // problem ID; otherwise the ID and name stored on EXT are used.
            if (string.IsNullOrEmpty(((XmlElement)nodechild.SelectSingleNode("./EXT")).GetAttribute("FeaturePartitionID").ToString()))
            {
                featurepartitionID = FEATUREPARTITIONManager.GetFeaturepartitionByProID(Int32.Parse(nodechild.Attributes["ID"].Value)).FeaturepartitionID;
                strPartitionname = FEATUREPARTITIONManager.GetFeaturePartitons(featurepartitionID).Name;
            }
            else
            {
                featurepartitionID = Convert.ToInt32(((XmlElement)nodechild.SelectSingleNode("./EXT")).GetAttribute("FeaturePartitionID"));
                strPartitionname = Convert.ToString(((XmlElement)nodechild.SelectSingleNode("./EXT")).GetAttribute("FeaturePartitionName"));
            }
            //保存题目标准答案
            if (strType.Trim() == "2")
            {
                // Type 2 stores "0" for false, shown as ×; any other value is shown as √.
                if (strAnswer.Trim() == "0")
                {
                    strAnswer = "×";
                }
                else
                {
                    strAnswer = "√";
                }
            }
            else if (strType.Trim() == "3")
            {
                // The type 3 key is the text of each child of KEY, one per line.
                strAnswer = "";
                XmlElement attach = (XmlElement)elementProblem.SelectSingleNode("KEY");
                foreach (XmlElement element in attach.ChildNodes)
                {
                    strAnswer = strAnswer + element.InnerText + "\r\n";
                }
            }
            else if (strType.Trim() == "4")
            {
                // Type 4 stores a zero-based option index, so key "1" becomes "B". int.Parse
                // throws on a non-numeric key.
                strAnswer = Convert.ToString(Convert.ToChar(ascii + int.Parse(strAnswer)));
            }
            else if (strType.Trim() == "5")
            {
                // Type 5 keys are comma-separated indexes. Empty parts, such as one after a
                // trailing comma, are skipped, so "0,2," becomes "AC".
                string strFX = string.Empty;
                string[] firstch = strAnswer.Trim().Split(',');
                for (int i = 0; i < firstch.Length; i++)
                {
                    if (!string.IsNullOrEmpty(firstch[i]))
                    {
                        strFX += Convert.ToString(Convert.ToChar(ascii + int.Parse(firstch[i])));
                    }
                }
                strAnswer = strFX;
            }
            else if (strType.Trim() == "6")
            {
                string strFX = string.Empty;
                // Type 6 maps each comma-separated index to a letter, as type 5 does; a single
                // index with no comma maps to one letter, so "3" becomes "D".
                if (strAnswer.Contains(","))
                {
                    string[] firstch = strAnswer.Trim().Split(',');
                    for (int i = 0; i < firstch.Length; i++)
                    {
                        strFX += Convert.ToString(Convert.ToChar(ascii + int.Parse(firstch[i])));
                    }
                }
                else
                {
                    strFX = Convert.ToString(Convert.ToChar(ascii + int.Parse(strAnswer)));
                }

                strAnswer = strFX;
            }
            else if (strType.Trim() == "7")
            {
                string strFX = string.Empty;
                if (strAnswer.Contains(","))
                {
                    string strFirstChar = string.Empty;
                    // For type 7 with a comma, only the first value is turned into 错 ("0") or 对
                    // (anything else), and the text from the first comma on is kept. Example:
                    // "1,abc" becomes "对,abc".
                    if (strAnswer.Trim().Split(',')[0].Trim() == "0")
                    {
                        strFirstChar = "错";
                    }
                    else
                    {
                        strFirstChar = "对";
                    }
                    //第一个字符
                    strFX = strAnswer.Substring(0, strAnswer.IndexOf(',')).Replace(strAnswer.Trim().Split(',')[0], strFirstChar) + strAnswer.Substring(strAnswer.IndexOf(','));
                }
                else
                {
                    // Without a comma, an integer becomes 对 or 错, and any other text is shown
                    // unchanged.
                    if (isInt(strAnswer))
                    {
                        if (strAnswer.Trim() == "0")
                        {
                            strFX = "错";
                        }
                        else
                        {
                            strFX = "对";
                        }
                    }
                    else
                    {
                        strFX = strAnswer;
                    }
                }
                strAnswer = strFX;
            }
            // Table markup in the key is flattened before it is stored, so it displays as lines
            // and cell separators.
            strAnswer = StrReplaceTable(strAnswer);

            // Add throws if the same problem ID appears twice under PROBLEMS.
            dicStanderAnswer.Add(int_problemID, strAnswer);

            //保存考试项       
            if (!dicPartitionNum.ContainsKey(featurepartitionID))
            {
                // A partition's number is fixed the first time it is seen, so numbers follow the
                // order of problems in the XML. Example: partitions met as 5, 5, 8, 5 are numbered
                // 1 and 2.
                dicPartitionNum.Add(featurepartitionID, partorder);
                dicPartTitionOrder.Add(featurepartitionID, partorder);
                partorder++;
            }

        }

        //获取最新的题目作答文件
        string curUserStuId = USERManager.GetUserById(curUserID).Name;
        // RecoverExamData runs for the paper before the answer sheet is read. The sheet is looked
        // up by the student's Name, not by the numeric user ID.
        DateRecover recover = new DateRecover();
        recover.RecoverExamData(paperID);
        Answersheet answersheet = PaperAnalyseManager.GetAnswer(paperID, curUserStuId);

        // Results holds the answer sheet XML; LoadXml throws if it is empty or malformed.
        string sAnswer = answersheet.Results;
        XmlDocument docResult = new XmlDocument();
        docResult.LoadXml(sAnswer);
        XmlNode nroot = docResult.DocumentElement.SelectSingleNode("//PRESULT");
        // shengdengji is the 1-based display number of the next row, and zongfen adds up scores.
        // isFlag turns false when an unscored problem of a marked type is seen. int_groupNum and
        // int_thesortstem track the current problem group and the running position inside it.
        int shengdengji = 1;
        Double zongfen = 0;
        bool isFlag = true;
        int int_groupNum = 0;
        int int_thesortstem = 0;
        foreach (XmlNode n in nroot.ChildNodes)
        {
            // The counter starts at 1 and grows only when a row is added, so the last child of
            // PRESULT never becomes a row: with 5 children, rows come from the first 4.
            // SaveSingleProblemMarkScore counts the same way.
            if (shengdengji < nroot.ChildNodes.Count)
            {
                DataRow dataRow = dataTable.NewRow();
                XmlElement xData = (XmlElement)n;
                int problemID = Convert.ToInt32(xData.GetAttribute("PID"));
                dataRow["题目ID"] = problemID;

                // The XPath is built from the integer PID. If the paper XML has no problem with
                // that ID, mapProblem is null and the next line throws.
                XmlElement mapProblem = (XmlElement)doc.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=" + problemID + "]");
                string strAnswer = mapProblem.SelectSingleNode("./KEY").InnerText;
                // The type is taken from the answer record here, while the key comes from the
                // problem XML.
                string strType = xData.GetAttribute("TYPE").Trim();
                string strOutText = xData.InnerText;
                string strOutText1 = string.Empty;//题目部分
                string strOutText2 = string.Empty;//题干部分

                /////////////////获取组合题目的开头部分

                int groupid = Convert.ToInt32(mapProblem.GetAttribute("GROUPID"));
                // A positive GROUPID places the problem in a group whose shared stem and options
                // are read from the GROUPS section.
                if (groupid > 0)//所属题组
                {
                    XmlElement xt = (XmlElement)doc.DocumentElement.SelectSingleNode("//GROUPS/GROUP[@ID=" + groupid + "]");
                    XmlElement tiganNodeSub = (XmlElement)xt.SelectSingleNode("PROBLEM/QUESTION/MAIN");
                    XmlElement xiangxuanNodeSub = (XmlElement)xt.SelectSingleNode("PROBLEM/QUESTION/SUBS");

                    // The shared stem and its lettered options are written only for the first
                    // problem of a group met in sequence; later problems just get a running
                    // number. Example: three consecutive problems of group 12 print the stem once,
                    // then 【1】, 【2】 and 【3】.
                    if (int_groupNum != groupid)
                    {
                        int_thesortstem = 0;
                        int_groupNum = groupid;
                        strOutText2 = tiganNodeSub.InnerText;
                        // Types 4 and 5 get a line break between the group stem and its options.
                        if (strType.Equals("4") || strType.Equals("5"))
                        {
                            strOutText2 += "\r\n";
                        }
                        int int_orderx = 0;
                        foreach (XmlNode sub in xiangxuanNodeSub.ChildNodes)
                        {
                            if (!string.IsNullOrEmpty(sub.InnerText.Trim()))
                            {
                                // Letters follow the option's position, so blank options still use
                                // up a letter: options "x", "" and "y" show as A and C.
                                strOutText2 += (Convert.ToChar(65 + int_orderx) + ":" + sub.InnerText + " &nbsp; ");
                            }
                            int_orderx = int_orderx + 1;
                        }
                    }

                    int_thesortstem++;
                    strOutText2 = strOutText2 + (string.IsNullOrEmpty(strOutText2) ? "" : "\r\n") + "【" + int_thesortstem + "】";
                }

                /////////////////获取组合题目的开头部分
                XmlElement tiganNode = (XmlElement)mapProblem.SelectSingleNode("QUESTION/MAIN");
                XmlElement xiangxuanNode = (XmlElement)mapProblem.SelectSingleNode("QUESTION/SUBS");
                // The row text is the group header when there is one, then "n." and the problem
                // stem, then the problem's own lettered options on a new line.
                if (!string.IsNullOrEmpty(strOutText2))
                {
                    strOutText1 += strOutText2 + "\r\n";
                }
                strOutText1 += shengdengji + "." + tiganNode.InnerText;
                int orderx = 0;
                string strOutText4 = string.Empty;
                foreach (XmlNode sub in xiangxuanNode.ChildNodes)
                {
                    if (!string.IsNullOrEmpty(sub.InnerText.Trim()))
                    {
                        strOutText4 += (Convert.ToChar(65 + orderx) + ":" + sub.InnerText + " &nbsp; ");
                    }
                    orderx = orderx + 1;
                }
                if (!string.IsNullOrEmpty(strOutText4))
                {
                    strOutText1 += "\r\n" + strOutText4;
                }
                // isStandard is set only for types 2, 4 and 5, on an exact match of the raw stored
                // codes. It decides both the automatic score and the running total.
                bool isStandard = false;

                if (strType == "2")
                {
                    if (!string.IsNullOrEmpty(strOutText))
                    {
                        // Both sides are compared as raw codes before reformatting; the key is
                        // read again from KEY rather than from dicStanderAnswer.
                        if (strOutText.Trim() == strAnswer.Trim())
                        {
                            isStandard = true;
                        }

                        if (strOutText.Trim() == "0")
                        {
                            strOutText = "×\r\n";
                        }
                        else
                        {
                            strOutText = "√\r\n";
                        }
                    }
                    else
                    {
                        // An empty answer is shown as 未作.
                        strOutText = "未作";
                    }
                }
                else if (strType.Trim() == "3")
                {
                    strOutText = "";
                    // Type 3 answers are the texts of the children of ANSWER/SUBS, one per line,
                    // and are never compared with the key.
                    XmlElement attach = (XmlElement)xData.SelectSingleNode("ANSWER/SUBS");
                    foreach (XmlElement element in attach.ChildNodes)
                    {
                        strOutText = strOutText + element.InnerText + "\r\n";
                    }
                }
                else if (strType.Trim() == "4")
                {
                    if (strOutText.Trim() == "")
                    {
                        strOutText = "未作";
                    }
                    else
                    {
                        if (strOutText.Trim() == strAnswer.Trim())
                        {
                            isStandard = true;
                        }
                        // The answer index is turned into a letter the same way as the key: "2"
                        // becomes "C".
                        strOutText = Convert.ToString(Convert.ToChar(ascii + int.Parse(strOutText)));
                    }
                }
                else if (strType.Trim() == "5")
                {
                    if (string.IsNullOrEmpty(strOutText))
                    {
                        strOutText = "未作";
                    }
                    else
                    {
                        // The whole comma-separated string must equal the key, so "0,2" and "2,0"
                        // do not match.
                        if (strOutText.Trim() == strAnswer.Trim())
                        {
                            isStandard = true;
                        }
                        string strFX = string.Empty;
                        string[] firstch = strOutText.Trim().Split(',');
                        for (int i = 0; i < firstch.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(firstch[i]))
                            {
                                strFX += Convert.ToString(Convert.ToChar(ascii + int.Parse(firstch[i])));
                            }
                        }
                        strOutText = strFX;
                    }
                }
                else if (strType.Trim() == "6")
                {
                    string strFX = string.Empty;
                    // Type 6 answers are turned into letters without being compared with the key.
                    if (strOutText.Contains(","))
                    {
                        string[] firstch = strOutText.Trim().Split(',');
                        for (int i = 0; i < firstch.Length; i++)
                        {
                            strFX += Convert.ToString(Convert.ToChar(ascii + int.Parse(firstch[i])));
                        }
                    }
                    else
                    {
                        if (strOutText.Trim() == "")
                        {
                            strFX = "未作";
                        }
                        else
                        {
                            strFX = Convert.ToString(Convert.ToChar(ascii + int.Parse(strOutText)));
                        }
                    }

                    strOutText = strFX;
                }
                else if (strType.Trim() == "7")
                {
                    string strFX = string.Empty;
                    if (strOutText.Contains(","))
                    {
                        string strFirstChar = string.Empty;
                        if (strOutText.Trim().Split(',')[0].Trim() == "0")
                        {
                            strFirstChar = "错";
                        }
                        else
                        {
                            strFirstChar = "对";
                        }
                        // If the value before the first comma is empty, the answer is kept as
                        // stored.
                        if (strOutText.Trim().Split(',')[0].Trim() == "")
                        {
                            strFX = strOutText;
                        }
                        else
                        {
                            //第一个字符
                            strFX = strOutText.Substring(0, strOutText.IndexOf(',')).Replace(strOutText.Trim().Split(',')[0], strFirstChar) + strOutText.Substring(strOutText.IndexOf(','));
                        }
                    }
                    else
                    {
                        if (isInt(strOutText))
                        {
                            if (strOutText.Trim() == "0")
                            {
                                strFX = "错";
                            }
                            else
                            {
                                strFX = "对";
                            }
                        }
                        else
                        {
                            strFX = strOutText;
                        }
                    }
                    strOutText = strFX;
                }
                else if (strType.Trim() == "8" || strType.Trim() == "9" || strType.Trim() == "10")
                {
                    // Types 8, 9 and 10 read ANSWER/MAIN. A non-empty value is a file path under
                    // StudentCenter/Exam and becomes a link; an empty one falls back to
                    // attachments embedded in the answer XML.
                    strOutText = xData.SelectSingleNode("ANSWER/MAIN").InnerText;
                    string strStandardAnswer = strOutText;

                    if (!string.IsNullOrEmpty(strOutText))
                    {
                        HttpRequest request = HttpContext.Current.Request;
                        string serverPath = "http://" + request.Url.Host.ToString();
                        if (!string.IsNullOrEmpty(request.Url.Port.ToString()))
                        {
                            serverPath = serverPath + ":" + request.Url.Port.ToString();
                        }
                        serverPath += HttpRuntime.AppDomainAppVirtualPath;
                        string strPath = serverPath + "/StudentCenter/Exam/";

                        // A value of the form "student,key" gives two links; a single value gives
                        // only the student link, and the key is shown as 略. HtmlAttributeEncode
                        // escapes the URL for the href attribute.
                        if (strOutText.Split(',').Length > 1)
                        {
                            strOutText = strOutText.Split(',')[0];
                            strStandardAnswer = strStandardAnswer.Split(',')[1];
                            strOutText = "<a href=\"" + HttpUtility.HtmlAttributeEncode(strPath + strOutText) + "\">考生答案</a>";
                            strStandardAnswer = "<a href=\"" + HttpUtility.HtmlAttributeEncode(strPath + strStandardAnswer) + "\">标准答案</a>";
                        }
                        else
                        {
                            strOutText = "<a href=\"" + HttpUtility.HtmlAttributeEncode(strPath + strOutText) + "\">考生答案</a>";
                            strStandardAnswer = "略";
                        }
                    }
                    else
                    {
                        List<string> files = new List<string>();
                        XmlNode attachmentsNode = xData.SelectSingleNode("ANSWER/ATTACHMENTS");
                        // Student attachments are decoded into Temp/s{userID}, and the relative
                        // links built below point into that folder.
                        string serverFilePath = System.IO.Path.Combine(Server.MapPath("~/Temp"), "s" + curUserID.ToString());
                        if (attachmentsNode != null)
                        {
                            if (!Directory.Exists(serverFilePath))
                                Directory.CreateDirectory(serverFilePath);
                            OutputAttachment(attachmentsNode.ChildNodes, files, serverFilePath);

                        }
                        foreach (string filepath in files)
                        {
                            string filePath = filepath;
                            string fileName = Path.GetFileName(filePath);
                            strOutText = strOutText + "<a href=\"temp/s" + curUserID.ToString() + "/" + fileName + "\" target=\"_blank\">" + fileName + "</a><br>";
                        }

                        XmlNode keyAttachmentsNode = mapProblem.SelectSingleNode("KEYATTACHMENTS");
                        List<string> keyFiles = new List<string>();
                        // Key attachments come from the problem's KEYATTACHMENTS and go to
                        // Temp/p{problemID}, a folder that depends only on the problem.
                        serverFilePath = System.IO.Path.Combine(Server.MapPath("~/Temp"), "p" + problemID);
                        if (keyAttachmentsNode != null)
                        {
                            if (!Directory.Exists(serverFilePath))
                                Directory.CreateDirectory(serverFilePath);
                            OutputAttachment(keyAttachmentsNode.ChildNodes, keyFiles, serverFilePath);
                        }
                        foreach (string filepath in keyFiles)
                        {
                            string filePath = filepath;
                            string fileName = Path.GetFileName(filePath);
                            strStandardAnswer = strStandardAnswer + "<a href=\"temp/p" + problemID.ToString() + "/" + fileName + "\"  target=\"_blank\">" + fileName + "</a><br>";
                        }
                    }
                    // The file-based standard answer replaces the text stored for this problem in
                    // the first pass.
                    if (dicStanderAnswer.ContainsKey(problemID))
                    {
                        dicStanderAnswer[problemID] = strStandardAnswer;
                    }
                    else
                    {
                        dicStanderAnswer.Add(problemID, strStandardAnswer);
                    }
                }
                else if (strType.Trim() == "10")
                {
                    strOutText = xData.SelectSingleNode("ANSWER/MAIN").InnerText;
                    if (string.IsNullOrEmpty(strOutText))
                    {
                        strOutText = "未做";
                    }
                }
                // RESULT carries the stored score (SCORE) and the marked flag (SCORED), where "1"
                // means marked.
                XmlElement eResult = (XmlElement)xData.SelectSingleNode("./RESULT");
                string strScore = eResult.GetAttribute("SCORE");
                string strScored = eResult.GetAttribute("SCORED");
                // An unmarked problem clears isFlag only when its type is not 2, 4, 5 or 6.
                if (strScored.Trim() != "1")
                {
                    if (strType != "2" && strType != "4" && strType != "5" && strType != "6")
                    {
                        isFlag = false;
                    }
                }

                //判断客观题是否在规定的分值之内
                string strStanderScore = mapProblem.GetAttribute("MARK").ToString();

                // The partition is resolved per answer in the same way as in the first pass: EXT
                // attributes when present, otherwise a database lookup. mapProblem["EXT"] is the
                // first child element named EXT.
                int int_featurepartitionid = 0;
                string strPartitionname = string.Empty;
                if (string.IsNullOrEmpty(mapProblem["EXT"].GetAttribute("FeaturePartitionID").ToString()))
                {
                    FEATUREPARTITION featureModel = FEATUREPARTITIONManager.GetFeaturepartitionByProID(problemID);
                    int_featurepartitionid = featureModel.FeaturepartitionID;
                    strPartitionname = featureModel.Name;
                }
                else
                {
                    int_featurepartitionid = Convert.ToInt32(mapProblem["EXT"].GetAttribute("FeaturePartitionID"));
                    strPartitionname = mapProblem["EXT"].GetAttribute("FeaturePartitionName");
                }
                // Only types 2, 4 and 5 are scored automatically, with the full MARK on a match
                // and 0 otherwise. All other types start at 0 for the teacher to fill in.
                if (strType == "2" || strType == "4" || strType == "5")
                {
                    if (isStandard)
                    {
                        dataRow["打分"] = strStanderScore.ToString();
                    }
                    else
                    {
                        dataRow["打分"] = "0";
                    }
                }
                else
                {
                    dataRow["打分"] = "0";
                }
                //统计自动计算分数          
                if (isStandard)
                {
                    zongfen = zongfen + Convert.ToDouble(strStanderScore);
                }
                else
                {
                    zongfen = zongfen + Convert.ToDouble(strScore);
                }
                // In the problem text, images, media and the first table become placeholders
                // before any remaining table tags are flattened; the student answer is only
                // flattened.
                strOutText1 = ProblemWinformOutLine(strOutText1);
                strOutText1 = StrReplaceTable(strOutText1);
                strOutText = StrReplaceTable(strOutText);

                //利用考试项设置考试项分数          
                if (!dicResult.ContainsKey(int_featurepartitionid))
                {
                    // Partition sums are kept as strings and parsed again on each addition: scores
                    // 2 and 3 in one partition give "5".
                    dicResult.Add(int_featurepartitionid, dataRow["打分"].ToString());
                }
                else
                {
                    double partitionScore = Convert.ToDouble(dicResult[int_featurepartitionid]);
                    double newPartitionScore = partitionScore + Convert.ToDouble(dataRow["打分"].ToString());
                    dicResult[int_featurepartitionid] = newPartitionScore.ToString();
                }
                dataRow["题型"] = strPartitionname;
                dataRow["题目"] = strOutText1;
                // Read from the dictionary, so for types 8 to 10 this shows the file links set
                // above.
                dataRow["标准答案"] = dicStanderAnswer[problemID];
                dataRow["学生答案"] = strOutText;
                dataRow["分值"] = strStanderScore;
                shengdengji++;
                dataTable.Rows.Add(dataRow);
            }
        }
        DataSet dataSet = new DataSet();
        dataSet.Tables.Add(dataTable);      
        // The second table has one row: a column per partition, named by its Chinese order numeral
        // from Num2Cn and holding that partition's summed score, then a 总分 column.
        Double zong = 0;
        DataTable partitionScoreTable = new DataTable("PartitionScore");
        DataRow partitionScoreRow = partitionScoreTable.NewRow();
        foreach (KeyValuePair<int, string> pair in dicResult)
        {
            // Column order follows dicResult's enumeration, and each partition's number comes from
            // the first pass over PROBLEMS.
            int order = dicPartTitionOrder[pair.Key];
            string partionpartname = Nature.BLL.Num2Cn.ConvertToZhCN(order.ToString());

            DataColumn orderColumn = new DataColumn(partionpartname, typeof(String));
            partitionScoreTable.Columns.Add(orderColumn);
            partitionScoreRow[partionpartname] = pair.Value;
            zong = zong + Convert.ToDouble(pair.Value);
        }
        DataColumn totalColumn = new DataColumn("总分", typeof(String));
        partitionScoreTable.Columns.Add(totalColumn);
        // Formatted to two decimals: partition sums 6 and 4.5 give "10.50".
        partitionScoreRow["总分"] = zong.ToString("0.00");
        partitionScoreTable.Rows.Add(partitionScoreRow);        
        dataSet.Tables.Add(partitionScoreTable);
        return dataSet;
    }

    [WebMethod]
    public string getMarkPaperInfo(int paperID)
    {
        // Only the first row of the paper statistics is read; with no rows, Rows[0] throws.
        DataTable paperInfo = ScoreAdminMessage.GetPaperStudentMesg(paperID);
        string paperName = paperInfo.Rows[0]["name"].ToString();
        int refcount = Convert.ToInt32(paperInfo.Rows[0]["refcount"]);
        int truecount = Convert.ToInt32(paperInfo.Rows[0]["truecount"]);
        int totalScore = Convert.ToInt32(paperInfo.Rows[0]["totalScore"]);
        int passingscore = Convert.ToInt32(paperInfo.Rows[0]["passingscore"]);
        int arrangecount = Convert.ToInt32(paperInfo.Rows[0]["arrangecount"]);
        int timeallocated = Convert.ToInt32(paperInfo.Rows[0]["timeallocated"]);
        int weight = Convert.ToInt32(paperInfo.Rows[0]["weight"]);
        // The summary labels the weight column as the total (总分), followed by the passing score,
        // the student count and the batch count.
        return paperName + "(总分：" + weight + " 及格分：" + passingscore + " 总人数：" + truecount +  " 批次数：" + arrangecount + ")";
 
    }

    [WebMethod]
    public int GetStudentAnswerStatu(int paperID)
    {
        // Returns only the NoPassed count from the status object.
        return PaperManager.GetStudentAnswerStatu(paperID).NoPassed;
    }


    [WebMethod]
    public DataSet GetStudentAnswerByPidandScored(int pPaperID)
    {
        // Passes a fixed 0 as the second argument and wraps the returned table in a DataSet.
        DataTable dataTable = AnswerSheetManager.GetStudentAnswerByPidandScored(pPaperID, 0);
        DataSet dataSet = new DataSet();
        dataSet.Tables.Add(dataTable);
        return dataSet;
    }


    [WebMethod]
    public string GetStudentPaperProblem(int pPaperID, int userID)
    {
        return TestPaperStudents.GetStudentPaperProblem(pPaperID, userID);
    }

    [WebMethod]
    public void ModifyAnswerSheet(string answerStr, string studentid, int pPaperID, double stuentScore, bool isScored)
    {
        // Stores the client's answer XML, score and scored flag exactly as given. Unlike
        // SaveSingleProblemMarkScore, nothing is recomputed here.
        AnswerSheetManager.ModifyAnswerSheet(answerStr, studentid, pPaperID, stuentScore, isScored);       
    }

    /// <summary>
    /// Stores a teacher's score for one problem in a student's answer sheet, then rewrites the
    /// sheet's total and pass flag from all of its results.
    /// </summary>
    [WebMethod]
    public void SaveSingleProblemMarkScore(string pValue, int pUserID, int pPaperID, int pProblemID)
    {      
        // An empty value clears the mark: SCORED becomes "-1" and SCORE becomes "0", so the sheet
        // counts as not fully marked. Any other value is stored as given.
        string strscored = "1";
        if (string.IsNullOrEmpty(pValue))
        {
            strscored = "-1";
            pValue = "0";
        }
        string studentName = USERManager.GetUserById(pUserID).Name;       
        // The sheet is looked up by the student's Name, as in getMarkProblems.
        Answersheet answersheet = PaperAnalyseManager.GetAnswer(pPaperID, studentName);
        string sAnswer = answersheet.Results;
        XmlDocument docResult = new XmlDocument();
        docResult.LoadXml(sAnswer);

        // PR elements are searched directly under the root element; if none has this PID, the
        // method returns without saving anything.
        XmlElement xProblem = (XmlElement)docResult.DocumentElement.SelectSingleNode("PR[@PID=" + pProblemID + "]");
        if (xProblem == null)
            return;

        XmlElement xResult = (XmlElement)xProblem.SelectSingleNode("./RESULT");
        xResult.SetAttribute("SCORE", pValue);
        xResult.SetAttribute("SCORED", strscored);
        // The edited XML is captured before the totals loop, which only reads the document.
        sAnswer = docResult.OuterXml;

        //确定学员是否审核通过
        bool studentPass = true;  //认为学生通过
        int problemNumber = 1;
        double zongfen = 0;
        XmlNode nroot = docResult.DocumentElement.SelectSingleNode("//PRESULT");
        // The last PRESULT child is skipped here, as in getMarkProblems. Empty SCORE values add
        // nothing, and any SCORED other than "1" makes the sheet not passed. Example: scores 2, 3
        // and empty give a total of 5 and a failed pass flag if the empty one is unmarked.
        foreach (XmlNode n in nroot.ChildNodes)
        {
            if (problemNumber < nroot.ChildNodes.Count)
            {
                XmlElement xData = (XmlElement)n;
                XmlElement eResult1 = (XmlElement)xData.SelectSingleNode("./RESULT");
                string strScore1 = eResult1.GetAttribute("SCORE");
                string strScored = eResult1.GetAttribute("SCORED");
                if (!string.IsNullOrEmpty(strScore1))
                {
                    zongfen = zongfen + Convert.ToDouble(strScore1);
                }

                if (strScored.Trim() != "1")
                {
                    studentPass = false;
                }
                problemNumber++;
            }
        }

        // The recomputed total and pass flag are written together with the edited XML.
        AnswerSheetManager.ModifyAnswerSheet(sAnswer, studentName, pPaperID, zongfen, studentPass);
    }

    /// <summary>
    /// Walks FOLD and FILE elements recursively. Each FILE's base64 text is written to a file under
    /// curPath, and its full path is added to fileList, which the caller turns into links.
    /// </summary>
    public void OutputAttachment(XmlNodeList nodes, List<string> fileList, string curPath)
    {
        foreach (XmlNode node in nodes)
        {
            XmlElement element = (XmlElement)node;
            if (element.Name == "FOLD")
            {
                string foldPath = System.IO.Path.Combine(curPath, element.GetAttribute("NAME"));
                // IsInsideFolder keeps a NAME such as "..\x" or an absolute path from creating a
                // folder outside curPath.
                if (IsInsideFolder(curPath, foldPath) && !Directory.Exists(foldPath))
                    Directory.CreateDirectory(foldPath);
                OutputAttachment(element.ChildNodes, fileList, curPath);
            }
            else if (element.Name == "FILE")
            {
                string filePath = System.IO.Path.Combine(curPath, element.GetAttribute("NAME"));
                // A file whose combined path falls outside curPath is neither written nor listed.
                if (!IsInsideFolder(curPath, filePath))
                    continue;
                // An existing file with the same name is replaced.
                if (File.Exists(filePath))
                    File.Delete(filePath);
                FileStream fs = File.Create(filePath);
                // The element's InnerText must be valid base64, or FromBase64String throws.
                byte[] buffer = Convert.FromBase64String(element.InnerText);
                fs.Write(buffer, 0, buffer.Length);
                fs.Close();
                fileList.Add(filePath);
            }

        }
    }

    /// <summary>
    /// Both paths are normalized with GetFullPath, which resolves "..". The base gets exactly one
    /// trailing separator, so "Temp/s1" does not match "Temp/s10/a". The comparison ignores case.
    /// </summary>
    private static bool IsInsideFolder(string basePath, string path)
    {
        string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns true when int.Parse accepts the text, which allows surrounding whitespace and a
    /// sign. Null, empty, non-numeric or out-of-range text hits the catch and returns false.
    /// </summary>
    public bool isInt(string num)
    {
        try
        {
            int.Parse(num);
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Strings of 5 characters or fewer are returned unchanged, and a null key throws on Length.
    /// </summary>
    public string StrReplaceTable(string key)
    {
        if (key.Length > 5)
        {
            // Opening tags for table, tbody, tr and td, and closing tags for table and tbody, are
            // removed. Each </tr> becomes <br> and each </td> becomes |, so
            // <tr><td>a</td><td>b</td></tr> becomes a|b|<br>. (?is) makes matching
            // case-insensitive and lets . match newlines.
            key = Regex.Replace(key, @"(?is)<table[^>]*>", string.Empty);
            key = Regex.Replace(key, @"(?is)<tbody[^>]*>", string.Empty);
            key = Regex.Replace(key, @"(?is)</tbody[^>]*>", string.Empty);
            key = Regex.Replace(key, @"(?is)</table>", string.Empty);
            key = Regex.Replace(key, @"(?is)<tr[^>]*>", string.Empty);
            key = Regex.Replace(key, @"(?is)</tr>", "<br>");
            key = Regex.Replace(key, @"(?is)<td[^>]*>", string.Empty);
            key = Regex.Replace(key, @"(?is)</td>", "|");
        }
        return key;
    }
    /// <summary>
    /// Makes four case-insensitive passes over the text. IMG tags become a blank, &lt;公式&gt; or
    /// &lt;图片&gt;; EMBED and OBJECT tags become &lt;多媒体&gt;; then the first table is replaced by
    /// &lt;表格&gt;. Each pass copies the text between matches into tmpStr and resumes after the
    /// tag's closing '&gt;'.
    /// </summary>
    public static string ProblemWinformOutLine(string strSrc)
    {
        // 提取html文档的图片、表格和公式
        string tmpStr = "";
        int curPos = 0;
        int nTempStartPos = 0;
        int nTempEndPos = 0;
        string temp="";
        curPos = 0;
        nTempStartPos = 0;
        nTempEndPos = 0;
        //用 <图片> 来替代Img

        while (true)
        {
            // An IMG whose tag text contains FILLIN becomes six underscores; one containing EQU
            // becomes <公式>; any other becomes <图片>. Example: "a<img src=x.gif>b" becomes "a<图片>b".
            nTempStartPos = strSrc.IndexOf("<IMG", curPos, StringComparison.CurrentCultureIgnoreCase);

            if (nTempStartPos >= 0)
            {
                tmpStr += strSrc.Substring(curPos, nTempStartPos - curPos);
                nTempEndPos = strSrc.IndexOf(">", nTempStartPos);
                // With no '>' after the tag, the literal "<IMG" is kept and the scan resumes just
                // past it, so the loop still moves forward and ends.
                if (nTempEndPos < 0)
                {
                    tmpStr += "<IMG";
                    curPos = (nTempStartPos + 4);
                }
                else
                {
                    temp = strSrc.Substring(nTempStartPos, nTempEndPos - nTempStartPos);
                    if (temp.IndexOf("FILLIN", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        tmpStr += "______";
                    }
                    else if (temp.IndexOf("EQU", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        tmpStr += "<公式>";
                    }
                    else
                    {
                        tmpStr += "<图片>";
                    }
                    curPos = nTempEndPos + 1;
                }
            }
            else
            {
                break;
            }
        }

        // Appends the text after the last replaced tag, or the whole string when no tag was found.
        tmpStr += strSrc.Substring(curPos);
        strSrc = tmpStr;
        tmpStr = "";

        curPos = 0;

        //替换 EMBED
        while (true)
        {
            nTempStartPos = strSrc.IndexOf("<EMBED", curPos, StringComparison.CurrentCultureIgnoreCase);

            if (nTempStartPos >= 0)
            {
                tmpStr += strSrc.Substring(curPos, nTempStartPos - curPos);
                nTempEndPos = strSrc.IndexOf(">", nTempStartPos);

                // An unterminated EMBED is kept as text and skipped by its 6 characters, as with
                // IMG.
                if (nTempEndPos < 0)
                {
                    tmpStr += "<EMBED";
                    curPos = (nTempStartPos + 6);
                }
                else
                {
                    temp = strSrc.Substring(nTempStartPos, nTempEndPos - nTempStartPos);
                    tmpStr += "<多媒体>";
                    curPos = nTempEndPos + 1;
                }
            }
            else
            {
                break;
            }
        }
        tmpStr = tmpStr + strSrc.Substring(curPos);
        strSrc = tmpStr;
        tmpStr = "";

        curPos = 0;
        //替换 OBJECT
        while (true)
        {
            nTempStartPos = strSrc.IndexOf("<OBJECT", curPos, StringComparison.CurrentCultureIgnoreCase);

            if (nTempStartPos >= 0)
            {
                tmpStr += strSrc.Substring(curPos, nTempStartPos - curPos);
                nTempEndPos = strSrc.IndexOf(">", nTempStartPos);
                // An unterminated OBJECT is kept as text and skipped by its 7 characters.
                if (nTempEndPos < 0)
                {
                    tmpStr += "<OBJECT";
                    curPos = (nTempStartPos + 7);
                }
                else
                {
                    temp = strSrc.Substring(nTempStartPos, nTempEndPos - nTempStartPos);
                    tmpStr += "<多媒体>";
                    curPos = nTempEndPos + 1;
                }
            }
            else
            {
                break;
            }
        }
        tmpStr += strSrc.Substring(curPos);
        strSrc = tmpStr;
        tmpStr = "";
        // 如果是表格，用 <表格> 填充

        curPos = 0;
        nTempEndPos = 0;
        // Only one table is replaced, spanning from the first <TABLE to the first </TABLE> in the
        // string. If no end tag exists, everything from <TABLE onward is replaced.
        nTempStartPos = strSrc.IndexOf("<TABLE", StringComparison.CurrentCultureIgnoreCase);

        if (nTempStartPos >= 0)
        {
            tmpStr += strSrc.Substring(curPos, nTempStartPos - curPos);
            nTempEndPos = strSrc.IndexOf("</TABLE>", StringComparison.CurrentCultureIgnoreCase);
            if (nTempEndPos < 0)
            {
                tmpStr += "<表格>";
                curPos = strSrc.Length;
            }
            else
            {
                tmpStr += "<表格>";
                // Example: "x<table>...</table>y" becomes "x<表格>y".
                curPos = nTempEndPos + "</TABLE>".Length;
            }
        }
        tmpStr += strSrc.Substring(curPos);
        return tmpStr;
    }
}
