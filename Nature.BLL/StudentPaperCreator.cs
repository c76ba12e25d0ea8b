using Nature.BLL.TestGen;
using Nature.Common;
using Nature.DAL;
using Nature.DAL.Util;
using Nature.Model;
using Scripting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Xml;
using System.Linq;
namespace Nature.BLL
{
    public partial class StudentPaperCreator
    {
        public static string CreateRandomPaper(int paperID, int studentUserID, TestSetting ts)
        {
            return StudentPaperCreator.CreateRandomPaper(paperID, studentUserID, ts, null);
        }
        public static int SelectRandomPaperIDFromPaperIDs(int paperID, int studentUserID)
        {
            return StudentPaperCreator.SelectRandomPaperIDFromPaperIDs(paperID, studentUserID, 0);
        }
        public static int SelectRandomPaperIDFromPaperIDs(int paperID, int studentUserID, int addtion_seed)
        {
            TestSetting cache_TestSetting = CacheManager.GetCache_TestSetting(paperID);
            string sQLStringWithOutEncode = "select PrivatePaperSN from TestStudent where paperID=@paperID and StudentUserID=@studentUserID";
            IDBHelper instance = DBUtil.GetInstance();
            string text = DBUtil.DB2Value(instance.ExecuteScalar(sQLStringWithOutEncode, new DbParameter[]
            {
                instance.MakeInParam("paperID", paperID),
                instance.MakeInParam("studentUserID", studentUserID)
            }), "").ToString();
            int num = 0;
            // A paper already assigned to this student through its SN takes priority over a new
            // random pick.
            if (text != null && text.Length > 0)
            {
                PAPER paper = PaperManager.GetPaper(text, false);
                if (paper != null)
                {
                    num = paper.PaperID;
                    Logger.Log(Logger.LEVEL.DEBUG, "调试SelectRandomPaperIDFromPaperIDs", "读取PaperID:" + num + ",SN:" + text);
                }
            }
            if (num == 0)
            {
                string[] array = cache_TestSetting.PaperIDs.Split(new char[]
                {
                    ','
                });
                // The seed depends only on the student, the test and the extra seed, so the same
                // student always gets the same paper from the list. The choice is also stored as
                // PrivatePaperSN so later calls reuse it.
                Random random = new Random(studentUserID + paperID + addtion_seed);
                int num2 = random.Next(array.Length);
                num = Convert.ToInt32(array[num2]);
                PAPER paper2 = PaperManager.GetPaper(num, false);
                TestPaperStudentsService.UpdatePrivatePaperSN(paperID, studentUserID, paper2.SN);
                Logger.Log(Logger.LEVEL.INFO, "调试StudentPaperCreator.SelectRundomPaperID", "realPaperID:" + num + ",p2.SN:" + paper2.SN);
            }
            return num;
        }
        public static void FixPaperProblemCount(int paperID)
        {
        }
        public static string CreateRandomPaper(int paperID, int studentUserID, TestSetting ts, PAPERDESIGN pd)
        {
            Logger.Log(Logger.LEVEL.TRACE, "StudentPaperCreator.CreateRandomPaper", 
                string.Format("生成学生的随机试卷，paperID:{0},studentUserID:{1}",paperID,studentUserID));
            string text = string.Empty;
            // A paper design is only needed for modes above 1 and for -3; modes 1 and 6 work from
            // the setting's PaperIDs.
            if (ts.TestMode > 1 || ts.TestMode == -3)
            {
                if (pd == null)
                {
                    pd = PAPERDESIGNManager.GetpaperDesignBypaperID(paperID);
                }
            }
            if (ts.TestMode == 1)
            {
                //学生记录直接copy准备好的学生记录
                text = CacheManager.GetCache_PaperProblemsXML(StudentPaperCreator.SelectRandomPaperIDFromPaperIDs(paperID, studentUserID));
                text = StudentPaperCreator.HandleImages_StudentPaper(text);
                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, text);
            }
            else if (ts.TestMode == 2)
            {
                // In this mode PaperIDs must hold a single big paper ID, since it is converted to
                // one int.
                text = StudentPaperCreator.CreateSmallPaperByBigPaper(Convert.ToInt32(ts.PaperIDs), pd.RulesUsed, pd.Score);
                text = StudentPaperCreator.HandleImages_StudentPaper(text);
                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, text);
            }
            else if (ts.TestMode == 3 || ts.TestMode == -3 || ts.TestMode == 4 || ts.TestMode == 30)
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(pd.ContentsUsed);//首先要看知识点
                List<string> list = new List<string>();
                XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes("//CONTENT");
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    list.Add(xmlNodeList.Item(i).Attributes.GetNamedItem("ID").Value);
                }
                string allContent = string.Join(",", list.ToArray());
                // Types 5 and 6 with a JSON-style rule list (starting with "[") draw by partition
                // counts over the listed content IDs. Every other design goes through the template
                // path.
                if (pd.PaperType == 5 && pd.RulesUsed.StartsWith("["))
                {
                    text = StudentPaperCreator.BuildPaperFromProblemDic(PAPERCreator.CreatePaperByPartitionCount(allContent, pd.RulesUsed));
                }
                else if (pd.PaperType == 6 && pd.RulesUsed.StartsWith("["))
                {
                    text = StudentPaperCreator.BuildPaperFromProblemDic(PAPERCreator.CreatePaperByContentPartitionCount(allContent, pd.RulesUsed));
                }
                else
                {
                    text = StudentPaperCreator.CreatePaperByTemplate(pd);
                }
                text = StudentPaperCreator.HandleImages_StudentPaper(text);
                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, text);
            }
            else if (ts.TestMode == 5)
            {
                text = StudentPaperCreator.CreateRandomPaperByUserID(studentUserID, pd);
                text = StudentPaperCreator.HandleImages_StudentPaper(text);
                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, text);
            }
            else if (ts.TestMode == 6)
            {
                string[] array2 = ts.PaperIDs.Split(new char[]
				{
					','
				});
                Dictionary<int, double> dictionary = new Dictionary<int, double>();
                string[] array3 = array2;
                for (int j = 0; j < array3.Length; j++)
                {
                    string item = array3[j];
                    // Merging several template papers: when a problem appears in more than one,
                    // the first paper's mark wins.
                    foreach (KeyValuePair<int, double> current in PAPERCreator.CreatePaperByTemplatePaperID(Convert.ToInt32(item)))
                    {
                        if (!dictionary.ContainsKey(current.Key))
                        {
                            dictionary.Add(current.Key, current.Value);
                        }
                    }
                }
                Logger.Log(Logger.LEVEL.INFO, "StudentPaperCreator.CreateRandomPaper", "调试，TestMode=6,生成组合试卷，题数:" + dictionary.Count);
                text = StudentPaperCreator.BuildPaperFromProblemDic(dictionary);
                text = StudentPaperCreator.HandleImages_StudentPaper(text);
                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, text);
            }
            // Cached views of the student's paper, problem order and answer sheet are dropped so
            // the regenerated paper is read fresh. This runs even when no mode matched and the
            // text stays empty.
            CacheManager.Remove_StudentPaper(paperID, studentUserID);
            CacheManager.Remove_ProblemOrder(paperID, studentUserID);
            CacheManager.Remove_Answersheet(paperID, studentUserID);
            return text;
        }
        /// <summary>
        /// Rewrites image references in question, sub-question and key text as CDATA, stores each
        /// embedded QIMGS image as media keyed by its MD5 hash, then empties QIMGS so the stored
        /// paper carries no base64 payload.
        /// </summary>
        public static string HandleImages_StudentPaper(string privatePaper)
        {
            List<string> list = new List<string>();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(privatePaper);
            XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                XmlElement xmlElement = (XmlElement)xmlNode;
                int num = Convert.ToInt32(xmlNode["TYPE"].InnerText);
                string attribute = xmlElement.GetAttribute("ID");
                int num2 = 0;
                if (!string.IsNullOrEmpty(attribute))
                {
                    num2 = Convert.ToInt32(attribute);
                }
                string innerText = xmlNode["QUESTION"]["MAIN"].InnerText;
                innerText = PROBLEMLoader.ProcessImageURL(xmlNode["QUESTION"]["MAIN"].InnerText, xmlNode["QIMGS"], xmlNode["EQUS"]);
                XmlElement xmlElement2 = xmlNode["QUESTION"]["MAIN"];

                xmlElement2.RemoveAll();
                xmlElement2.AppendChild(xmlDocument.CreateCDataSection(innerText));
                foreach (XmlNode node in xmlNode.SelectNodes("QUESTION/SUBS/SUB"))
                {
                    string text5 = node.InnerText;
                    text5 = PROBLEMLoader.ProcessImageURL(node.InnerText, xmlNode["QIMGS"], xmlNode["EQUS"]);
                    var xmlElementSub = (XmlElement)node;

                    xmlElementSub.RemoveAll();
                    xmlElementSub.AppendChild(xmlDocument.CreateCDataSection(text5));
                }
                XmlElement xmlElement3 = xmlNode["KEY"];
                // Type 3 keys are left unprocessed; their KEY holds FKEY children that replacing
                // the content with CDATA would wipe out.
                if (num != 3)
                {
                    string text6 = xmlElement3.InnerText;
                    text6 = PROBLEMLoader.ProcessImageURL(text6, xmlNode["QIMGS"], xmlNode["EQUS"]);
                    XmlElement xmlElement4 = xmlElement3;

                    xmlElement4.RemoveAll();
                    xmlElement4.AppendChild(xmlDocument.CreateCDataSection(text6));
                }
                XmlElement xmlElement5 = xmlNode["QIMGS"];
                foreach (XmlNode obj in xmlElement5)
                {
                    string text7 = obj.Attributes["NAME"].Value;
                    string text8 = obj.Attributes["FTYPE"].Value;
                    byte[] bytes = Convert.FromBase64String(obj.InnerText);
                    string mD5Hash = Util.GetMD5Hash(bytes);
                    // File types longer than five characters are stored as jpg.
                    if (text8.Length > 5)
                    {
                        text8 = "jpg";
                    }
                    Nature.DAL.MEDIAService.SaveMedia(mD5Hash, text8, bytes);
                    if (!list.Contains(mD5Hash))
                    {
                        list.Add(mD5Hash);
                    }
                }
                xmlElement5.RemoveAll();
                // Collects the names of embedded media tags found in the problem text, alongside
                // the image hashes, into the same list.
                Regex regex = new Regex("<(img|embed|video|audio|bgsound|object)[^<>]*>", RegexOptions.IgnoreCase);
                MatchCollection matchCollection = regex.Matches(xmlNode.InnerText);
                int count = matchCollection.Count;
                foreach (object obj2 in matchCollection)
                {
                    string value = ((Match)obj2).Value;
                    string text10 = PROBLEMLoader.GetHtmlNodeAttributeValue(value, "id");
                    string text11 = PROBLEMLoader.GetHtmlNodeAttributeValue(value, "name");
                    if (!list.Contains(text11))
                    {
                        list.Add(text11);
                    }
                }
            }
            xmlNodeList = xmlDocument.DocumentElement.SelectNodes("GROUPS/GROUP");
            foreach (XmlNode xmlNode2 in xmlNodeList)
            {
                string value2 = xmlNode2.Attributes["ID"].Value;
                int num3 = 0;
                if (!string.IsNullOrEmpty(value2))
                {
                    num3 = Convert.ToInt32(value2);
                }
                XmlElement xmlElement6 = xmlNode2["PROBLEM"]["QUESTION"]["MAIN"];
                string text12 = xmlElement6.InnerText;
                text12 = PROBLEMLoader.ProcessImageURL(text12, xmlNode2["PROBLEM"]["QIMGS"], xmlNode2["PROBLEM"]["EQUS"]);

                xmlElement6.RemoveAll();
                xmlElement6.AppendChild(xmlDocument.CreateCDataSection(text12));

                foreach (XmlNode node in xmlNode2.SelectNodes("PROBLEM/QUESTION/SUBS/SUB"))
                {
                    string text13 = node.InnerText;
                    // Sub-questions of a group look up QIMGS and EQUS on the group's PROBLEM,
                    // as the main text does.
                    text13 = PROBLEMLoader.ProcessImageURL(node.InnerText, xmlNode2["PROBLEM"]["QIMGS"], xmlNode2["PROBLEM"]["EQUS"]);
                    var xmlElementSub = (XmlElement)node;

                    xmlElementSub.RemoveAll();
                    xmlElementSub.AppendChild(xmlDocument.CreateCDataSection(text13));
                }
                XmlElement xmlElement7 = xmlNode2["PROBLEM"]["QIMGS"];
                foreach (XmlNode obj3 in xmlElement7)
                {
                    string text14 = obj3.Attributes["NAME"].Value;
                    string text15 = obj3.Attributes["FTYPE"].Value;
                    byte[] bytes2 = Convert.FromBase64String(obj3.InnerText);
                    string mD5Hash2 = Util.GetMD5Hash(bytes2);
                    if (text15.Length > 5)
                    {
                        text15 = "jpg";
                    }
                    Nature.DAL.MEDIAService.SaveMedia(mD5Hash2, text15, bytes2);
                    if (!list.Contains(mD5Hash2))
                    {
                        list.Add(mD5Hash2);
                    }
                }
                xmlElement7.RemoveAll();
            }

            return xmlDocument.OuterXml;
        }
        /// <summary>
        /// Draws a smaller paper from a cached big paper. Each FEATUREPARTITION rule gives its
        /// share of the full score, and TYPEPOINTS gives the points per problem. INDEX numbers run
        /// across all partitions in draw order.
        /// </summary>
        public static string CreateSmallPaperByBigPaper(int bigPaperID, string ruleUsed, float fullScore)
        {
            string xmlStr = string.Empty;

            XmlDocument xmlDocument = new XmlDocument();
            string cache_PaperProblemsXML = CacheManager.GetCache_PaperProblemsXML(bigPaperID);
            xmlDocument.LoadXml(cache_PaperProblemsXML);
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("FEATUREPARTITIONID", typeof(int));
            dataTable.Columns.Add("POINTS", typeof(double));
            dataTable.Columns.Add("COUNT", typeof(int));
            dataTable.Columns.Add("SCORE", typeof(double));
            XmlDocument xmlDocument2 = new XmlDocument();
            xmlDocument2.LoadXml(ruleUsed);
            if (xmlDocument2.DocumentElement.HasAttribute("BLANKCOUNTTYPE"))
            {
                xmlStr = xmlDocument2.DocumentElement.GetAttribute("BLANKCOUNTTYPE");
            }
            XmlNodeList xmlNodeList = xmlDocument2.DocumentElement.SelectNodes("FEATURE/FEATUREPARTITION");
            XmlDocument xmlDocument3 = new XmlDocument();
            // The result always has both PROBLEMS and GROUPS, even when no rule matches.
            xmlDocument3.LoadXml("<PAPER><PROBLEMS /><GROUPS /></PAPER>");
            int num = 0;
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                int num2 = Convert.ToInt32(xmlNode.Attributes["ID"].Value);
                double num3 = Convert.ToDouble(xmlNode.Attributes["VALUE"].Value);
                double num4 = Convert.ToDouble(xmlDocument2.DocumentElement.SelectSingleNode("TYPEPOINTS/FEATUREPARTITION[@ID=" + num2 + "]").Attributes["POINTS"].Value);
                int num5 = 0;
                if (num4 != 0.0)
                {
                    // Problem count = share of the full score / points per problem. For example, a
                    // VALUE of 0.2 with a full score of 100 and 5 points per problem gives 4
                    // problems. A points value of 0 leaves the count at 0.
                    num5 = Convert.ToInt32(num3 * (double)fullScore / num4);
                }
                dataTable.Rows.Add(new object[]
				{
					num2,
					num4,
					num5,
					num3 * (double)fullScore
				});
                XmlNodeList xmlNodeList2 = xmlDocument.DocumentElement.SelectNodes("PROBLEMS/PROBLEM[EXT/@FeaturePartitionID=" + num2 + "]");
                Dictionary<int, XmlNode> dictionary = new Dictionary<int, XmlNode>();
                Dictionary<int, XmlNode> dictionary2 = new Dictionary<int, XmlNode>();
                // Whether the partition is grouped or serial is read from the first matching
                // problem only, so all problems of a partition are assumed to share these flags.
                // There must be at least one match.
                XmlElement xmlElement = xmlNodeList2[0].SelectSingleNode("EXT") as XmlElement;
                bool flag = Convert.ToBoolean(xmlElement["GROUP"].InnerText);
                bool flag2 = Convert.ToBoolean(xmlElement["SERIAL"].InnerText);
                foreach (XmlNode xmlNode2 in xmlNodeList2)
                {
                    int num6 = Convert.ToInt32(xmlNode2.Attributes["ID"].Value);
                    dictionary.Add(num6, xmlNode2);
                    if (flag)
                    {
                        int num7 = Convert.ToInt32(xmlNode2.Attributes["GROUPID"].Value);
                        if (!dictionary2.ContainsKey(num7))
                        {
                            // A group missing from the big paper is rebuilt from its preamble in
                            // the problem bank. If it cannot be found either, it is left out of
                            // the candidates.
                            XmlNode xmlNode3 = xmlDocument.DocumentElement.SelectSingleNode("GROUPS/GROUP[@ID=" + num7 + "]");
                            if (xmlNode3 == null)
                            {
                                Logger.Log(Logger.LEVEL.TRACE, "大试卷中找不到用户组", "problemid:" + num6 + ",groupID:" + num7);
                                //如果找不到题组...
                                PROBLEMGROUP problemGroup = PROBLEMGROUPManager.GetProblemGroup(num7);
                                if (problemGroup != null)
                                {
                                    var preambleContent = PROBLEMBuilder.GetProblemXML(problemGroup.Preamble);
                                    XmlDocument xmlD = new XmlDocument();
                                    xmlD.LoadXml(preambleContent);
                                    dictionary2.Add(num7, xmlD.DocumentElement);
                                    Logger.Log(Logger.LEVEL.TRACE, "查题库，修复problemgroup节点", "problemid:" + num6 + ",groupID:" + num7);
                                }
                                else
                                {
                                    Logger.Log(Logger.LEVEL.TRACE, "大试卷中找不到用户组", "problemid:" + num6 + ",groupID:" + num7);
                                }
                            }
                            else
                            {
                                dictionary2.Add(num7, xmlNode3);
                            }
                        }
                    }
                }
                int num8 = 0;
                if (flag)
                {
                    int count = dictionary2.Count;
                    int num9 = 0;
                    int[] array = new int[count];
                    dictionary2.Keys.CopyTo(array, 0);
                    string text = string.Empty;
                    int[] array2 = array;
                    for (int i = 0; i < array2.Length; i++)
                    {
                        int num10 = array2[i];
                        text = text + num10 + ",";
                    }
                    Logger.Log(Logger.LEVEL.TRACE, "调试", string.Concat(new object[]
					{
						"fpID:",
						num2,
						",TypePoint:",
						num4,
						",groupids:",
						text
					}));
                    // Group drawing counts problems, not groups. A whole group is added each time,
                    // so the count can pass the target, and the block below corrects the marks.
                    while (num8 < num5 && num9 < count)
                    {
                        // A new Random per iteration is seeded from the clock, so draws within one
                        // tick may repeat the same index. Swapping the last unused slot into the
                        // picked one still keeps groups distinct.
                        int num11 = new Random().Next(0, count - num9);
                        int num12 = array[num11];
                        XmlNode xmlNode4 = dictionary2[num12];

                        if (xmlNode4 == null)
                        {
                            Logger.Log(Logger.LEVEL.TRACE, "CreateSmallPaperByBigPaper", "异常,找不到Group：" + num12);
                        }
                        int num13 = count - num9 - 1;
                        array[num11] = array[num13];
                        XmlElement xmlElement2 = xmlDocument3.ImportNode(xmlNode4, true) as XmlElement;
                        int num14 = Convert.ToInt32(xmlElement2.GetAttribute("ID"));
                        xmlDocument3.DocumentElement.SelectSingleNode("GROUPS").AppendChild(xmlElement2);
                        xmlElement2.SelectNodes("PROBLEMS/PROBLEM/@ID");
                        XmlNodeList xmlNodeList3 = xmlDocument.DocumentElement.SelectNodes("PROBLEMS/PROBLEM[@GROUPID=" + num14 + "]");
                        foreach (XmlNode xmlNode5 in xmlNodeList3)
                        {
                            num++;
                            XmlElement xmlElement3 = xmlDocument3.ImportNode(xmlNode5, true) as XmlElement;
                            xmlElement3.SetAttribute("MARK", num4.ToString());
                            xmlElement3.SetAttribute("INDEX", num.ToString());
                            xmlDocument3.DocumentElement.SelectSingleNode("PROBLEMS").AppendChild(xmlElement3);
                            num8++;
                        }
                        num9++;
                    }
                    if (num8 != num5)
                    {
                        double d = num4 * (double)num5;
                        XmlNodeList xmlNodeList4 = xmlDocument3.DocumentElement.SelectNodes("PROBLEMS/PROBLEM[EXT/@FeaturePartitionID=" + num2 + "]");
                        // When grouped drawing overshoots the target count, the partition's total,
                        // points times target count, is spread over the problems actually drawn,
                        // in half-point steps. The remainder in half points is handed out as +0.5
                        // to the first problems. For example, a total of 10 over 3 problems gives
                        // a base of 3.0, a remainder of 2 halves, and marks 3.5, 3.5, 3.
                        double num15 = Math.Floor(d * 2.0 / (double)num8) / 2.0;
                        int num16 = Convert.ToInt32((d - num15 * (double)num8) * 2.0);
                        foreach (XmlNode xmlNode6 in xmlNodeList4)
                        {
                            (xmlNode6 as XmlElement).SetAttribute("MARK", num15.ToString());
                        }
                        foreach (XmlNode xmlNode7 in xmlNodeList4)
                        {
                            if (num16 <= 0)
                            {
                                break;
                            }
                            (xmlNode7 as XmlElement).SetAttribute("MARK", Convert.ToString(num15 + 0.5));
                            num16--;
                        }
                    }
                }
                else
                {
                    int count2 = xmlNodeList2.Count;
                    int[] array3 = new int[count2];
                    // The keys come from the dictionary built from the same node list, so the
                    // array holds every candidate problem ID once; its order follows the
                    // dictionary's enumeration, not document order.
                    dictionary.Keys.CopyTo(array3, 0);
                    Random random = new Random();
                    if (xmlElement["BASICTYPE"].InnerText == "3" && xmlStr.Equals("BLANK"))
                    {
                        int num17 = 0;
                        DataTable dataTable2 = new DataTable();
                        dataTable2.Columns.Add("ProblemID", typeof(int));
                        dataTable2.Columns.Add("FillCount", typeof(int));
                        // For fill-in-the-blank problems the target count is blanks, not problems.
                        // Each problem contributes one unit per KEY/FKEY element and its mark is
                        // that count times the per-blank points, so 3 blanks at 2 points gives a
                        // mark of 6.
                        while (num17 < num5)
                        {
                            num++;
                            // Partial Fisher–Yates draw: a random slot among the still-unused
                            // prefix is picked, then the last unused slot is copied over it, so no
                            // problem is drawn twice. The row count of the tracking table is the
                            // number already used.
                            int num18 = random.Next(0, count2 - dataTable2.Rows.Count);
                            int num19 = array3[num18];
                            int num20 = count2 - dataTable2.Rows.Count - 1;
                            array3[num18] = array3[num20];
                            XmlElement xmlElement4 = xmlDocument3.ImportNode(dictionary[num19], true) as XmlElement;
                            XmlNodeList xmlNodeList5 = xmlElement4.SelectNodes("KEY/FKEY");
                            double d2 = (double)xmlNodeList5.Count * num4;
                            num17 += xmlNodeList5.Count;
                            xmlElement4.SetAttribute("MARK", d2.ToString());
                            xmlElement4.SetAttribute("INDEX", num.ToString());
                            xmlDocument3.DocumentElement.SelectSingleNode("PROBLEMS").AppendChild(xmlElement4);
                            dataTable2.Rows.Add(new object[]
							{
								num19,
								xmlNodeList5.Count
							});
                        }
                        // Overshoot handling: first look for one drawn problem whose blank count
                        // equals the excess exactly and drop it; failing that, drop a problem with
                        // fewer blanks than the excess and retry. The loop stops when no smaller
                        // problem is left.
                        if (num17 - num5 > 0)
                        {
                            while (num17 > num5)
                            {
                                int num21 = num17 - num5;
                                DataRow[] array4 = dataTable2.Select("FillCount=" + num21);
                                if (array4.Length != 0)
                                {
                                    XmlNode xmlNode8 = xmlDocument3.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=" + array4[0][0] + "]");
                                    xmlDocument3.DocumentElement["PROBLEMS"].RemoveChild(xmlNode8);
                                    num17 = num5;
                                    break;
                                }
                                DataRow[] array5 = dataTable2.Select("FillCount<" + num21);
                                if (array5.Length == 0)
                                {
                                    break;
                                }
                                XmlNode xmlNode9 = xmlDocument3.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=" + array5[0][0] + "]");
                                xmlDocument3.DocumentElement["PROBLEMS"].RemoveChild(xmlNode9);
                                num17 -= Convert.ToInt32(array5[0][1]);
                                dataTable2.Rows.Remove(array5[0]);
                            }
                            // Refill after removals. The draw range is based on the current row
                            // count, which has shrunk, so an already-used ID can come back; when
                            // it does, the loop stops instead of adding a duplicate.
                            while (num17 < num5)
                            {
                                int num18 = random.Next(0, count2 - dataTable2.Rows.Count);
                                int num35 = array3[num18];
                                if (dataTable2.Select("ProblemID=" + num35).Length != 0)
                                {
                                    break;
                                }
                                XmlElement xmlElement9 = xmlDocument3.ImportNode(dictionary[num35], true) as XmlElement;
                                XmlNodeList xmlNodeList8 = xmlElement9.SelectNodes("KEY/FKEY");
                                double d4 = (double)xmlNodeList8.Count * num4;
                                xmlElement9.SetAttribute("MARK", d4.ToString());
                                xmlElement9.SetAttribute("INDEX", num.ToString());
                                xmlDocument3.DocumentElement.SelectSingleNode("PROBLEMS").AppendChild(xmlElement9);
                                dataTable2.Rows.Add(new object[]
								{
									num35,
									xmlNodeList8.Count
								});
                            }
                            // If the blank total still misses the target, the problem with the
                            // most blanks absorbs the difference in its mark. For example, with 5
                            // blanks, 1 blank over and 2 points per blank, its mark becomes (5 -
                            // 1) * 2 = 8.
                            if (num17 != num5)
                            {
                                int num36 = 0;
                                int num37 = 0;
                                foreach (DataRow dataRow in dataTable2.Rows)
                                {
                                    if (Convert.ToInt32(dataRow[1]) > num36)
                                    {
                                        num36 = Convert.ToInt32(dataRow[1]);
                                        num37 = Convert.ToInt32(dataRow[0]);
                                    }
                                }
                                XmlNode xmlNode10 = xmlDocument3.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=" + num37 + "]");
                                double d5 = ((double)num36 - (double)(num17 - num5)) * num4;
                                xmlNode10.Attributes["MARK"].Value = d5.ToString();
                            }
                        }
                    }
                    else
                    {
                        Random random2 = new Random();
                        for (int j = 0; j < num5; j++)
                        {
                            num++;
                            int num24 = random2.Next(0, count2 - j);
                            int num25 = array3[num24];
                            int num26 = count2 - j - 1;
                            // Stops once the candidates run out. The check comes after the index
                            // draw, so Next is called with a bound of zero in the last round,
                            // which returns 0.
                            if (num26 < 0)
                            {
                                break;
                            }
                            array3[num24] = array3[num26];
                            XmlElement xmlElement10 = xmlDocument3.ImportNode(dictionary[num25], true) as XmlElement;
                            xmlElement10.SetAttribute("MARK", num4.ToString());
                            xmlElement10.SetAttribute("INDEX", num.ToString());
                            xmlDocument3.DocumentElement.SelectSingleNode("PROBLEMS").AppendChild(xmlElement10);
                        }
                    }
                }
            }
            return xmlDocument3.OuterXml;
        }
        /// <summary>
        /// Builds paper XML from problem ID to mark pairs. Problems not found in the bank are
        /// skipped. Rows are reordered by partition, with grouped problems kept in hierarchy order,
        /// before serialisation.
        /// </summary>
        public static string BuildPaperFromProblemDic(Dictionary<int, double> dic_problems)
        {
            DataTable dataTable = new DataTable("Problems");
            dataTable.Columns.Add(new DataColumn("Index", typeof(int)));
            dataTable.Columns.Add(new DataColumn("Mark", typeof(double)));
            dataTable.Columns.Add(new DataColumn("ProblemID", typeof(int)));
            dataTable.Columns.Add(new DataColumn("Details", typeof(string)));
            dataTable.Columns.Add(new DataColumn("FeaturePartitionID", typeof(int)));
            dataTable.Columns.Add(new DataColumn("ProblemGroupID", typeof(int)));
            dataTable.PrimaryKey = new DataColumn[]
			{
				dataTable.Columns["ProblemID"]
			};
            DataTable dataTable2 = new DataTable("ProblemGroups");
            dataTable2.Columns.Add(new DataColumn("ProblemGroupID", typeof(int)));
            dataTable2.Columns.Add(new DataColumn("Preamble", typeof(string)));
            dataTable2.Columns.Add(new DataColumn("problemHierarchy", typeof(string)));
            dataTable2.PrimaryKey = new DataColumn[]
			{
				dataTable2.Columns["ProblemGroupID"]
			};
            int num = 0;
            foreach (KeyValuePair<int, double> keyValuePair in dic_problems)
            {
                DataRow dataRow = dataTable.NewRow();
                Logger.Log(Logger.LEVEL.TRACE,"row","count:" + dataTable.Rows.Count + "kv.key:" + keyValuePair.Key + "，kv.value:" + keyValuePair.Value);
                dataRow["Index"] = num;
                num++;
                dataRow["Mark"] = (double)keyValuePair.Value;
                dataRow["ProblemID"] = keyValuePair.Key;
                Nature.Model.PROBLEM problem = PROBLEMManager.GetProblem(keyValuePair.Key);
                if (problem != null)
                {
                    string problemXML = PROBLEMBuilder.GetProblemXML(problem.Details);
                    dataRow["Details"] = problemXML;
                    Nature.Model.FEATUREPARTITION featurepartition = FEATUREPARTITIONManager.GetFeaturepartitionByProID(keyValuePair.Key);
                    // Problems with no stored partition get a default one by TYPE, and type 4
                    // splits on whether the problem belongs to a group. An unknown type leaves the
                    // partition null.
                    if (featurepartition == null)
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(problemXML);
                        int num2 = Convert.ToInt32(xmlDocument.DocumentElement.SelectSingleNode("TYPE").InnerText);
                        Logger.Log(Logger.LEVEL.TRACE, "BuildPaperFromProblemDic", "type:" + num2);
                        if (num2 == 4 && problem.Problemgroupid == 0)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(1);
                        }
                        else if (num2 == 2)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(13);
                        }
                        else if (num2 == 3)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(15);
                        }
                        else if (num2 == 1)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(17);
                        }
                        else if (num2 == 5)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(5);
                        }
                        else if (num2 == 4 && problem.Problemgroupid > 0)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(2);
                            Logger.Log(Logger.LEVEL.TRACE, "BuildPaperFromProblemDic", "type:" + num2 + ",problem:" + problemXML);
                        }
                        else
                        {
                            Logger.Log(Logger.LEVEL.TRACE, "BuildPaperFromProblemDic", "无法确定题型type:" + num2 + ",problem:" + problemXML);
                        }
                    }
                    dataRow["FeaturePartitionID"] = featurepartition.FeaturepartitionID;
                    dataRow["ProblemGroupID"] = problem.Problemgroupid;
                    dataTable.Rows.Add(dataRow);
                    if (problem.Problemgroupid != 0)
                    {
                        try
                        {
                            // Each group's preamble and hierarchy are loaded once. A failure is
                            // logged and the group is left out, while its problems stay in the
                            // table.
                            if (dataTable2.Select("ProblemGroupID=" + problem.Problemgroupid).Length == 0)
                            {
                                DataRow dataRow2 = dataTable2.NewRow();
                                dataRow2["ProblemGroupID"] = problem.Problemgroupid;
                                PROBLEMGROUP problemGroup = PROBLEMGROUPManager.GetProblemGroup(problem.Problemgroupid);
                                dataRow2["Preamble"] = PROBLEMBuilder.GetProblemXML(problemGroup.Preamble);
                                dataRow2["problemHierarchy"] = PROBLEMGROUPManager.GetProblemHierarchy(problemGroup.Problemid);
                                dataTable2.Rows.Add(dataRow2);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(Logger.LEVEL.TRACE, "BuildPaperFromProblemDic", "组题" + problem.Problemgroupid + "加载异常！" + ex.Message + ex.StackTrace);
                        }
                    }
                }
            }
            DateTime now2 = DateTime.Now;
            TimeSpan timeSpan = DateTime.Now - now2;
            Console.WriteLine(timeSpan.Milliseconds);
            try
            {
                Logger.Log(Logger.LEVEL.TRACE, "调试BuildPaperFromProblemDic", "组卷截图题目数,dic_count：" + dic_problems.Count + ",table_count:" + dataTable.Rows.Count + ",group_count:" + dataTable2.Rows.Count);

                // The exception is rethrown with throw ex2, which resets its stack trace; the
                // logged trace is the original one.
                dataTable = StudentPaperCreator.ResortProblemTable(dataTable, dataTable2);
            }
            catch (Exception ex2)
            {
                Logger.Log(Logger.LEVEL.TRACE, "ResortProblemTable异常", ex2.Message + ex2.StackTrace);
                throw ex2;
            }
            // ToTable inside the resort returns a new table, so the primary key is set again here.
            dataTable.PrimaryKey = new DataColumn[]
			{
				dataTable.Columns["ProblemID"]
			};
            return StudentPaperCreator.SaveProblems(dataTable, dataTable2);
        }

        /// <summary>
        /// Returns the CONTENT IDs as both key and value in a COM Scripting dictionary, and gives
        /// the COURSE IDs comma-joined through courseIDs, which is empty if there are none.
        /// </summary>
        private static DictionaryClass GetContentArray(string content, out string courseIDs)
        {
            DictionaryClass dictionary = new DictionaryClass();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(content);
            courseIDs = string.Empty;
            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.SelectNodes("//COURSE"))
            {
                XmlNode namedItem = xmlNode.Attributes.GetNamedItem("ID");
                if (namedItem != null)
                {
                    courseIDs = courseIDs + "," + namedItem.Value;
                }
            }
            if (courseIDs.Length > 0)
            {
                courseIDs = courseIDs.Substring(1);
            }
            XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes("//CONTENT");
            for (int i = 0; i < xmlNodeList.Count; i++)
            {
                object key = xmlNodeList.Item(i).Attributes.GetNamedItem("ID").Value;
                dictionary.Add(ref key, ref key);
            }
            return dictionary;
        }
        private static string SaveProblems(DataTable selProblem, DataTable selProblemGroup)
        {
            ////试题 组题 存储为Xml
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.AppendChild(xmlDocument.CreateElement("PAPER"));
            XmlElement documentElement = xmlDocument.DocumentElement;
            XmlElement xmlElement = xmlDocument.CreateElement("PROBLEMS");
            string text = string.Empty;
            int subjectID = -1;
            foreach (DataRow dataRow in selProblem.Rows)
            {
                text = text + dataRow["ProblemID"].ToString() + ",";
            }
            // Assumes at least one problem row; with none, Substring(0, -1) throws.
            text = text.Substring(0, text.Length - 1);
            // A subject ID of -1 is passed through unchanged to the partition lookup.
            Dictionary<int, string> extsWithProblemIDs = StudentPaperCreator.getExtsWithProblemIDs(text, subjectID);
            for (int i = 0; i < selProblem.Rows.Count; i++)
            {
                string ext = null;
                int index = Convert.ToInt32(selProblem.Rows[i]["Index"]);
                double mark = Convert.ToDouble(selProblem.Rows[i]["Mark"]);
                int problemid = Convert.ToInt32(selProblem.Rows[i]["ProblemID"]);
                string details = selProblem.Rows[i]["Details"].ToString();
                int feaID = Convert.ToInt32(selProblem.Rows[i]["FeaturePartitionID"]);
                int problemGoupid = Convert.ToInt32(selProblem.Rows[i]["ProblemGroupID"]);
                // The extension XML comes from the problem's own partition mapping when there is
                // one, otherwise from the partition stored on the row.
                if (extsWithProblemIDs != null && extsWithProblemIDs.ContainsKey(problemid))
                {
                    ext = extsWithProblemIDs[problemid];
                }
                else
                {
                    ext = FEATUREPARTITIONManager.GetFeaturePartitons(feaID).ExtProperties;
                }
                XmlElement xmlElement2 = StudentPaperCreator.FormDetailsXML(details, problemid, mark, index, problemGoupid, ext, feaID);
                XmlElement n = (XmlElement)xmlDocument.ImportNode(xmlElement2, true);
                xmlElement.AppendChild(n);
            }
            documentElement.AppendChild(xmlElement);
            XmlElement xmlElement3 = xmlDocument.CreateElement("GROUPS");
            for (int j = 0; j < selProblemGroup.Rows.Count; j++)
            {
                XmlElement xmlElement4 = StudentPaperCreator.FormXMLForPaper(Convert.ToInt32(selProblemGroup.Rows[j]["ProblemGroupID"]), selProblemGroup.Rows[j]["Preamble"].ToString(), selProblemGroup.Rows[j]["problemHierarchy"].ToString());
                XmlElement n2 = (XmlElement)xmlDocument.ImportNode(xmlElement4, true);
                xmlElement3.AppendChild(n2);
            }
            documentElement.AppendChild(xmlElement3);
            return xmlDocument.InnerXml;
        }
        private static Dictionary<int, string> getExtsWithProblemIDs(string aProblemIDs, int SubjectID)
        {
            Dictionary<int, string> dictionary = new Dictionary<int, string>();
            Dictionary<int, string> extByFeaID = FEATUREPARTITIONManager.GetExtByFeaID();
            Dictionary<int, int> feaIDProID = FEATUREPARTITIONManager.GetFeaIDProID(SubjectID, aProblemIDs);
            foreach (KeyValuePair<int, int> current in feaIDProID)
            {
                if (!dictionary.ContainsKey(current.Key))
                {
                    string value = null;
                    if (extByFeaID.TryGetValue(current.Value, out value))
                    {
                        dictionary.Add(current.Key, value);
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Assigns INDEX values from 1 in the order the partitions are returned. Whether a
        /// partition is grouped is decided by its first row. Grouped problems are numbered by
        /// walking each group's hierarchy, so group members stay together in hierarchy order.
        /// </summary>
        private static DataTable ResortProblemTable(DataTable problems, DataTable problemGroups)
        {
            List<int> list = new List<int>();
            foreach (DataRow dataRow in problems.Rows)
            {
                int num = Convert.ToInt32(dataRow["FeaturePartitionID"]);
                if (!list.Contains(num))
                {
                    list.Add(num);
                }
            }
            List<FEATUREPARTITION> partitionsByPartitionIDs = FEATUREPARTITIONManager.GetPartitionsByPartitionIDs(list);
            List<int> list2 = new List<int>();
            int num2 = 1;
            using (List<FEATUREPARTITION>.Enumerator enumerator2 = partitionsByPartitionIDs.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    FEATUREPARTITION current = enumerator2.Current;
                    DataRow[] array = problems.Select("FeaturePartitionID=" + current.FeaturepartitionID);
                    int num3 = Convert.ToInt32(array[0]["ProblemGroupID"]);
                    if (num3 > 0)
                    {
                        DataRow[] array2 = array;
                        for (int i = 0; i < array2.Length; i++)
                        {
                            DataRow dataRow2 = array2[i];
                            num3 = Convert.ToInt32(dataRow2["ProblemGroupID"]);
                            if (!list2.Contains(num3))
                            {
                                DataRow[] array3 = problemGroups.Select("ProblemGroupID=" + num3);
                                try
                                {
                                    if (array3.Length == 0)
                                    {
                                        Logger.Log(Logger.LEVEL.TRACE,
                                            "调试",
                                            "小题:" + dataRow2["ProblemID"] + ",对应组题:" + num3 + "，没有找到组题！group_row_count:" + problemGroups.Rows.Count);
                                    }
                                    else
                                    {
                                        string text = array3[0]["problemHierarchy"].ToString();
                                        XmlDocument xmlDocument = new XmlDocument();
                                        xmlDocument.LoadXml(text);
                                        foreach (XmlNode xmlNode in xmlDocument.DocumentElement.SelectNodes("PROBLEM"))
                                        {
                                            XmlElement xmlElement = (XmlElement)xmlNode;
                                            DataRow[] array4 = problems.Select("ProblemID=" + xmlElement.GetAttribute("ID"));
                                            // Only problems that are actually on this paper are
                                            // numbered; hierarchy entries that were not drawn are
                                            // skipped.
                                            if (array4.Length == 1)
                                            {
                                                array4[0]["Index"] = num2;
                                                num2++;
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    Logger.Log(Logger.LEVEL.TRACE, "组题信息读取异常", "组号:" + num3);
                                }
                                list2.Add(num3);
                            }
                        }
                        // A grouped partition's rows are numbered only through their groups; rows
                        // whose group has no stored hierarchy keep their original Index.
                        continue;
                    }
                    DataRow[] array5 = array;
                    for (int j = 0; j < array5.Length; j++)
                    {
                        DataRow dataRow3 = array5[j];
                        dataRow3["Index"] = num2;
                        num2++;
                    }
                }
            }
            problems.DefaultView.Sort = "Index";
            problems = problems.DefaultView.ToTable();
            problems.PrimaryKey = new DataColumn[]
			{
				problems.Columns["ProblemID"]
			};
            return problems;
        }
        private static XmlElement FormXMLForPaper(int groupid, string preamble, string problemHierarchy)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlDocument xmlDocument2 = new XmlDocument();
            XmlDocument xmlDocument3 = new XmlDocument();
            XmlElement xmlElement = xmlDocument.CreateElement("GROUP");
            xmlElement.SetAttribute("ID", groupid.ToString());
            xmlDocument2.LoadXml(preamble);
            XmlElement documentElement = xmlDocument2.DocumentElement;
            XmlNode newChild = xmlDocument.AppendChild(xmlDocument.ImportNode(documentElement, true));
            xmlElement.AppendChild(newChild);
            xmlDocument3.LoadXml(problemHierarchy);
            XmlElement documentElement2 = xmlDocument3.DocumentElement;
            XmlNode newChild2 = xmlDocument.AppendChild(xmlDocument.ImportNode(documentElement2, true));
            xmlElement.AppendChild(newChild2);
            return xmlElement;
        }
        private static XmlElement FormDetailsXML(string details, int problemid, double mark, int index, int problemGoupid, string ExtValue, int feaID)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlDocument xmlDocument2 = new XmlDocument();
            xmlDocument.LoadXml(details);
            XmlElement documentElement = xmlDocument.DocumentElement;
            documentElement.SetAttribute("ID", problemid.ToString());
            documentElement.SetAttribute("MARK", mark.ToString());
            documentElement.SetAttribute("LIMITEDTIME", "0");
            documentElement.SetAttribute("INDEX", index.ToString());
            // Ungrouped problems are marked with a GROUPID of -1 rather than 0.
            documentElement.SetAttribute("GROUPID", ((problemGoupid.ToString() == "0") ? "-1" : problemGoupid.ToString()));
            if (ExtValue != null && !string.IsNullOrEmpty(ExtValue))
            {
                xmlDocument2.LoadXml(ExtValue);
                // The "//EXT" search runs over the whole problem document. When no EXT exists, the
                // partition's EXT is imported, and missing partition ID and name attributes are
                // filled in without overwriting existing ones.
                XmlElement xmlElement = (XmlElement)xmlDocument.DocumentElement.SelectSingleNode("//EXT");
                if (xmlElement == null)
                {
                    xmlDocument.DocumentElement.AppendChild(xmlDocument.ImportNode(xmlDocument2.DocumentElement, true));
                    xmlElement = (XmlElement)xmlDocument.DocumentElement.SelectSingleNode("//EXT");
                }
                if (xmlElement.GetAttributeNode("FeaturePartitionID") == null)
                {
                    xmlElement.SetAttribute("FeaturePartitionID", feaID.ToString());
                }
                if (xmlElement.GetAttributeNode("FeaturePartitionName") == null)
                {
                    FEATUREPARTITION featurePartitons = FEATUREPARTITIONManager.GetFeaturePartitons(feaID);
                    xmlElement.SetAttribute("FeaturePartitionName", featurePartitons != null ? featurePartitons.Name : "");
                }
            }
            return xmlDocument.DocumentElement;
        }
    }
}
