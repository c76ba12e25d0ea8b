/*
 * Builds a student's personal test paper as XML and stores it against that student's test record.
 * CreateRandomPaper chooses a strategy from the test setting's TestMode: reuse one of several
 * prepared papers, draw a smaller paper from a big paper by partition rules, generate from
 * knowledge points and rules, build per user, or merge several template papers. Some builders
 * return XML directly. Others produce problem-to-mark pairs that BuildPaperFromProblemDic puts in
 * a table, renumbers with ResortProblemTable and serialises through SaveProblems, FormDetailsXML
 * and FormXMLForPaper. In every handled mode the XML then passes through HandleImages_StudentPaper
 * and is saved, and the student's cached paper, problem order and answer sheet are dropped.
 */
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
        /// <summary>
        /// Passes a null design, so the main overload loads the design by paperID itself when the
        /// mode needs one.
        /// </summary>
        public static string CreateRandomPaper(int paperID, int studentUserID, TestSetting ts)
        {
            return StudentPaperCreator.CreateRandomPaper(paperID, studentUserID, ts, null);
        }
        /// <summary>
        /// Uses an extra seed of 0, so a first pick depends only on the student and test IDs.
        /// </summary>
        public static int SelectRandomPaperIDFromPaperIDs(int paperID, int studentUserID)
        {
            return StudentPaperCreator.SelectRandomPaperIDFromPaperIDs(paperID, studentUserID, 0);
        }
        /// <summary>
        /// Returns the real paper for a student in a test that offers several papers. If
        /// TestStudent already holds a PrivatePaperSN that resolves to a paper, that paper is
        /// reused. Otherwise one entry of the setting's comma-separated PaperIDs is picked and its
        /// SN is written back, so later calls return the same paper. Example: studentUserID 1001,
        /// paperID 20 and addtion_seed 0 give seed 1021; with PaperIDs "5,7,9", Next(3) yields an
        /// index from 0 to 2.
        /// </summary>
        public static int SelectRandomPaperIDFromPaperIDs(int paperID, int studentUserID, int addtion_seed)
        {
            TestSetting testSetting = CacheManager.GetCache_TestSetting(paperID);
            string sql = "select PrivatePaperSN from TestStudent where paperID=@paperID and StudentUserID=@studentUserID";
            IDBHelper db = DBUtil.GetInstance();
            // The scalar passes through DBUtil.DB2Value with an empty-string fallback and is then
            // turned into a string; an empty SN sends control to the random pick below.
            string privatePaperSN = DBUtil.DB2Value(db.ExecuteScalar(sql, new DbParameter[]
            {
                db.MakeInParam("paperID", paperID),
                db.MakeInParam("studentUserID", studentUserID)
            }), "").ToString();
            int realPaperID = 0;
            // An SN that no longer resolves to a paper leaves realPaperID at 0. A fresh pick is
            // then made, and it replaces the stored SN.
            if (privatePaperSN != null && privatePaperSN.Length > 0)
            {
                PAPER paper = PaperManager.GetPaper(privatePaperSN, false);
                if (paper != null)
                {
                    realPaperID = paper.PaperID;
                    Logger.Log(Logger.LEVEL.DEBUG, "调试SelectRandomPaperIDFromPaperIDs", "读取PaperID:" + realPaperID + ",SN:" + privatePaperSN);
                }
            }
            if (realPaperID == 0)
            {
                // Each entry must parse as an integer, and the picked paper must exist, because
                // its SN is read without a null check.
                string[] paperIDs = testSetting.PaperIDs.Split(new char[]
                {
                    ','
                });
                // The seed is the plain sum of the three IDs. The same student, test and extra
                // seed always reproduce the same index, and a different addtion_seed gives a
                // different sequence.
                Random random = new Random(studentUserID + paperID + addtion_seed);
                int pickedIndex = random.Next(paperIDs.Length);
                realPaperID = Convert.ToInt32(paperIDs[pickedIndex]);
                PAPER pickedPaper = PaperManager.GetPaper(realPaperID, false);
                // Recording the picked SN is what makes the choice stick, because the lookup at
                // the top of this method finds it next time.
                TestPaperStudentsService.UpdatePrivatePaperSN(paperID, studentUserID, pickedPaper.SN);
                Logger.Log(Logger.LEVEL.INFO, "调试StudentPaperCreator.SelectRundomPaperID", "realPaperID:" + realPaperID + ",p2.SN:" + pickedPaper.SN);
            }
            return realPaperID;
        }
        public static void FixPaperProblemCount(int paperID)
        {
        }
        /// <summary>
        /// Entry point for generating one student's paper. It dispatches on ts.TestMode, stores the
        /// resulting XML for the student and clears the student's caches. Modes with no branch here
        /// store nothing and return an empty string, though the caches are still cleared.
        /// </summary>
        public static string CreateRandomPaper(int paperID, int studentUserID, TestSetting ts, PAPERDESIGN pd)
        {
            Logger.Log(Logger.LEVEL.TRACE, "StudentPaperCreator.CreateRandomPaper", 
                string.Format("生成学生的随机试卷，paperID:{0},studentUserID:{1}",paperID,studentUserID));
            string paperXml = string.Empty;
            // Modes above 1 and mode -3 read the paper design. It is fetched only when the caller
            // did not supply one, so a passed-in design takes precedence.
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
                paperXml = CacheManager.GetCache_PaperProblemsXML(StudentPaperCreator.SelectRandomPaperIDFromPaperIDs(paperID, studentUserID));
                paperXml = StudentPaperCreator.HandleImages_StudentPaper(paperXml);
                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, paperXml);
            }
            else if (ts.TestMode == 2)
            {
                // Mode 2 treats ts.PaperIDs as the single ID of a big paper, so it must hold one
                // number rather than a list. The design's rules and full score decide how many
                // problems are drawn from each partition.
                paperXml = StudentPaperCreator.CreateSmallPaperByBigPaper(Convert.ToInt32(ts.PaperIDs), pd.RulesUsed, pd.Score);
                paperXml = StudentPaperCreator.HandleImages_StudentPaper(paperXml);
                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, paperXml);
            }
            else if (ts.TestMode == 3 || ts.TestMode == -3 || ts.TestMode == 4 || ts.TestMode == 30)
            {
                // Modes 3, -3, 4 and 30 first gather the ID of every CONTENT element, at any
                // depth, in the design's ContentsUsed XML. They join the IDs with commas as the
                // content filter for the generators below.
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(pd.ContentsUsed);//首先要看知识点
                List<string> contentIDs = new List<string>();
                XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes("//CONTENT");
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    contentIDs.Add(xmlNodeList.Item(i).Attributes.GetNamedItem("ID").Value);
                }
                string allContent = string.Join(",", contentIDs.ToArray());
                // Rules that start with "[" are passed to PAPERCreator in list form, by question
                // type or by chapter and type. Any other rule shape, or another paper type, goes
                // through the template builder with the whole design.
                if (pd.PaperType == (int)PAPERDESIGN.enumPaperType.题型题量 && pd.RulesUsed.StartsWith("["))
                {
                    paperXml = StudentPaperCreator.BuildPaperFromProblemDic(PAPERCreator.CreatePaperByPartitionCount(allContent, pd.RulesUsed));
                }
                else if (pd.PaperType == (int)PAPERDESIGN.enumPaperType.章节题型 && pd.RulesUsed.StartsWith("["))
                {
                    paperXml = StudentPaperCreator.BuildPaperFromProblemDic(PAPERCreator.CreatePaperByContentPartitionCount(allContent, pd.RulesUsed));
                }
                else
                {
                    paperXml = StudentPaperCreator.CreatePaperByTemplate(pd);
                }
                paperXml = StudentPaperCreator.HandleImages_StudentPaper(paperXml);
                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, paperXml);
            }
            else if (ts.TestMode == 5)
            {
                // Mode 5 builds the paper from the student's user ID together with the design.
                paperXml = StudentPaperCreator.CreateRandomPaperByUserID(studentUserID, pd);
                paperXml = StudentPaperCreator.HandleImages_StudentPaper(paperXml);
                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, paperXml);
            }
            else if (ts.TestMode == 6)
            {
                // Mode 6 merges the problems of several template papers. When a problem appears in
                // more than one template, the mark from the first template listed wins. Example:
                // templates "3,8" both containing problem 42 with marks 2 and 5 leave problem 42
                // at mark 2.
                string[] templatePaperIDs = ts.PaperIDs.Split(new char[]
				{
					','
				});
                Dictionary<int, double> problemMarks = new Dictionary<int, double>();
                for (int j = 0; j < templatePaperIDs.Length; j++)
                {
                    string templatePaperID = templatePaperIDs[j];
                    foreach (KeyValuePair<int, double> problemMark in PAPERCreator.CreatePaperByTemplatePaperID(Convert.ToInt32(templatePaperID)))
                    {
                        if (!problemMarks.ContainsKey(problemMark.Key))
                        {
                            problemMarks.Add(problemMark.Key, problemMark.Value);
                        }
                    }
                }
                Logger.Log(Logger.LEVEL.INFO, "StudentPaperCreator.CreateRandomPaper", "调试，TestMode=6,生成组合试卷，题数:" + problemMarks.Count);
                paperXml = StudentPaperCreator.BuildPaperFromProblemDic(problemMarks);
                paperXml = StudentPaperCreator.HandleImages_StudentPaper(paperXml);
                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, paperXml);
            }
            // These removals run after every mode, so cached views of the old paper are not served
            // after the paper changes.
            CacheManager.Remove_StudentPaper(paperID, studentUserID);
            CacheManager.Remove_ProblemOrder(paperID, studentUserID);
            CacheManager.Remove_Answersheet(paperID, studentUserID);
            return paperXml;
        }
        /// <summary>
        /// Rewrites a paper's XML for storage. Question, sub-question and key text are rewritten by
        /// PROBLEMLoader.ProcessImageURL using each problem's QIMGS and EQUS. Each embedded image
        /// is saved as media under the MD5 of its bytes, and the QIMGS payloads are then removed.
        /// Every PROBLEMS/PROBLEM needs TYPE, QUESTION/MAIN, KEY and QIMGS children, and every
        /// GROUPS/GROUP needs an ID attribute and a PROBLEM with QUESTION/MAIN and QIMGS. A missing
        /// one causes a NullReferenceException.
        /// </summary>
        public static string HandleImages_StudentPaper(string privatePaper)
        {
            List<string> mediaKeys = new List<string>();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(privatePaper);
            XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");
            foreach (XmlNode problemNode in xmlNodeList)
            {
                XmlElement problemElement = (XmlElement)problemNode;
                // TYPE must be numeric. It is compared with QuestionType values to decide whether
                // the key is rewritten.
                int problemType = Convert.ToInt32(problemNode["TYPE"].InnerText);
                string problemIDText = problemElement.GetAttribute("ID");
                int problemID = 0;
                if (!string.IsNullOrEmpty(problemIDText))
                {
                    problemID = Convert.ToInt32(problemIDText);
                }
                string mainText = problemNode["QUESTION"]["MAIN"].InnerText;
                // Text must be processed before QIMGS is emptied further down, because
                // ProcessImageURL reads the image and equation nodes.
                mainText = PROBLEMLoader.ProcessImageURL(problemNode["QUESTION"]["MAIN"].InnerText, problemNode["QIMGS"], problemNode["EQUS"]);
                XmlElement mainElement = problemNode["QUESTION"]["MAIN"];

                // RemoveAll drops the element's children and attributes. The rewritten text is
                // then stored as a single CDATA section, so any markup it contains stays literal
                // text in the XML.
                mainElement.RemoveAll();
                mainElement.AppendChild(xmlDocument.CreateCDataSection(mainText));
                foreach (XmlNode node in problemNode.SelectNodes("QUESTION/SUBS/SUB"))
                {
                    string subText = node.InnerText;
                    subText = PROBLEMLoader.ProcessImageURL(node.InnerText, problemNode["QIMGS"], problemNode["EQUS"]);
                    var xmlElementSub = (XmlElement)node;

                    xmlElementSub.RemoveAll();
                    xmlElementSub.AppendChild(xmlDocument.CreateCDataSection(subText));
                }
                XmlElement keyElement = problemNode["KEY"];
                // Fill-in-blank keys are left as they are. Their KEY holds FKEY child elements
                // (counted per blank when drawing by blanks), and flattening them into one CDATA
                // section would lose that structure.
                if (problemType != (int)QuestionType.FillBlank)
                {
                    string keyText = keyElement.InnerText;
                    keyText = PROBLEMLoader.ProcessImageURL(keyText, problemNode["QIMGS"], problemNode["EQUS"]);

                    keyElement.RemoveAll();
                    keyElement.AppendChild(xmlDocument.CreateCDataSection(keyText));
                }
                XmlElement qimgsElement = problemNode["QIMGS"];
                // Each QIMGS child carries a base64 image with NAME and FTYPE attributes. Because
                // the media key is the MD5 of the decoded bytes, identical images share one key.
                // An FTYPE longer than five characters is replaced by "jpg"; "png" or "jpeg" is
                // kept.
                foreach (XmlNode imageNode in qimgsElement)
                {
                    string imageName = imageNode.Attributes["NAME"].Value;
                    string fileType = imageNode.Attributes["FTYPE"].Value;
                    byte[] bytes = Convert.FromBase64String(imageNode.InnerText);
                    string md5Hash = Util.GetMD5Hash(bytes);
                    if (fileType.Length > 5)
                    {
                        fileType = "jpg";
                    }
                    Nature.DAL.MEDIAService.SaveMedia(md5Hash, fileType, bytes);
                    if (!mediaKeys.Contains(md5Hash))
                    {
                        mediaKeys.Add(md5Hash);
                    }
                }
                // After the images are saved, the QIMGS contents are cleared so the stored paper
                // no longer carries the binary payload.
                qimgsElement.RemoveAll();
                // The pattern matches opening tags of img, embed, video, audio, bgsound and
                // object, case-insensitively, anywhere in the problem's text. The name attribute
                // of each match is added to the media key list.
                Regex regex = new Regex("<(img|embed|video|audio|bgsound|object)[^<>]*>", RegexOptions.IgnoreCase);
                MatchCollection matchCollection = regex.Matches(problemNode.InnerText);
                int count = matchCollection.Count;
                foreach (object match in matchCollection)
                {
                    string tag = ((Match)match).Value;
                    string tagID = PROBLEMLoader.GetHtmlNodeAttributeValue(tag, "id");
                    string tagName = PROBLEMLoader.GetHtmlNodeAttributeValue(tag, "name");
                    if (!mediaKeys.Contains(tagName))
                    {
                        mediaKeys.Add(tagName);
                    }
                }
            }
            // Group preambles get the same text and image handling as problems. The key step is
            // skipped, and no TYPE is read.
            xmlNodeList = xmlDocument.DocumentElement.SelectNodes("GROUPS/GROUP");
            foreach (XmlNode groupNode in xmlNodeList)
            {
                string groupIDText = groupNode.Attributes["ID"].Value;
                int groupID = 0;
                if (!string.IsNullOrEmpty(groupIDText))
                {
                    groupID = Convert.ToInt32(groupIDText);
                }
                // Each GROUP must wrap a PROBLEM element with QUESTION/MAIN, QIMGS and EQUS,
                // because all of them are read here without null checks.
                XmlElement groupMainElement = groupNode["PROBLEM"]["QUESTION"]["MAIN"];
                string groupMainText = groupMainElement.InnerText;
                groupMainText = PROBLEMLoader.ProcessImageURL(groupMainText, groupNode["PROBLEM"]["QIMGS"], groupNode["PROBLEM"]["EQUS"]);

                groupMainElement.RemoveAll();
                groupMainElement.AppendChild(xmlDocument.CreateCDataSection(groupMainText));

                foreach (XmlNode node in groupNode.SelectNodes("PROBLEM/QUESTION/SUBS/SUB"))
                {
                    string subText = node.InnerText;
                    // Sub-questions of a group look up QIMGS and EQUS on the group's PROBLEM,
                    // as the main text does.
                    subText = PROBLEMLoader.ProcessImageURL(node.InnerText, groupNode["PROBLEM"]["QIMGS"], groupNode["PROBLEM"]["EQUS"]);
                    var xmlElementSub = (XmlElement)node;

                    xmlElementSub.RemoveAll();
                    xmlElementSub.AppendChild(xmlDocument.CreateCDataSection(subText));
                }
                XmlElement qimgsElement = groupNode["PROBLEM"]["QIMGS"];
                foreach (XmlNode imageNode in qimgsElement)
                {
                    string imageName = imageNode.Attributes["NAME"].Value;
                    string fileType = imageNode.Attributes["FTYPE"].Value;
                    byte[] bytes = Convert.FromBase64String(imageNode.InnerText);
                    string md5Hash = Util.GetMD5Hash(bytes);
                    if (fileType.Length > 5)
                    {
                        fileType = "jpg";
                    }
                    Nature.DAL.MEDIAService.SaveMedia(md5Hash, fileType, bytes);
                    if (!mediaKeys.Contains(md5Hash))
                    {
                        mediaKeys.Add(md5Hash);
                    }
                }
                qimgsElement.RemoveAll();
            }

            // The whole modified document is returned, including its root element.
            return xmlDocument.OuterXml;
        }
        /// <summary>
        /// Draws a smaller paper from a big paper by partition. The rule XML has an optional
        /// BLANKCOUNTTYPE on its root, FEATURE/FEATUREPARTITION entries with ID and VALUE (a share
        /// of the full score), and TYPEPOINTS/FEATUREPARTITION entries with ID and POINTS per
        /// problem. Candidates are the big paper's problems whose EXT carries the same
        /// FeaturePartitionID. Drawn problems are copied with MARK and INDEX set, and INDEX keeps
        /// counting across partitions.
        /// </summary>
        public static string CreateSmallPaperByBigPaper(int bigPaperID, string ruleUsed, float fullScore)
        {
            string blankCountType = string.Empty;

            XmlDocument bigPaperDoc = new XmlDocument();
            string bigPaperXml = CacheManager.GetCache_PaperProblemsXML(bigPaperID);
            bigPaperDoc.LoadXml(bigPaperXml);
            DataTable partitionSummary = new DataTable();
            partitionSummary.Columns.Add("FEATUREPARTITIONID", typeof(int));
            partitionSummary.Columns.Add("POINTS", typeof(double));
            partitionSummary.Columns.Add("COUNT", typeof(int));
            partitionSummary.Columns.Add("SCORE", typeof(double));
            XmlDocument ruleDoc = new XmlDocument();
            ruleDoc.LoadXml(ruleUsed);
            // BLANKCOUNTTYPE="BLANK" makes fill-in-blank partitions count blanks rather than
            // problems toward the target.
            if (ruleDoc.DocumentElement.HasAttribute("BLANKCOUNTTYPE"))
            {
                blankCountType = ruleDoc.DocumentElement.GetAttribute("BLANKCOUNTTYPE");
            }
            XmlNodeList partitionRules = ruleDoc.DocumentElement.SelectNodes("FEATURE/FEATUREPARTITION");
            XmlDocument smallPaperDoc = new XmlDocument();
            smallPaperDoc.LoadXml("<PAPER><PROBLEMS /><GROUPS /></PAPER>");
            int problemIndex = 0;
            foreach (XmlNode partitionRule in partitionRules)
            {
                int partitionID = Convert.ToInt32(partitionRule.Attributes["ID"].Value);
                double scoreShare = Convert.ToDouble(partitionRule.Attributes["VALUE"].Value);
                // Every FEATURE partition needs a matching TYPEPOINTS entry; a missing one causes
                // a NullReferenceException.
                double pointsPerProblem = Convert.ToDouble(ruleDoc.DocumentElement.SelectSingleNode("TYPEPOINTS/FEATUREPARTITION[@ID=" + partitionID + "]").Attributes["POINTS"].Value);
                int targetCount = 0;
                if (pointsPerProblem != 0.0)
                {
                    // The target problem count is share times full score divided by points per
                    // problem, rounded by Convert.ToInt32 to the nearest integer, with ties going
                    // to even. Example: VALUE 0.3, full score 100 and POINTS 2 give 15 problems; a
                    // result of 12.5 would become 12. POINTS of 0 leaves the target at 0, so
                    // nothing is drawn for that partition.
                    targetCount = Convert.ToInt32(scoreShare * (double)fullScore / pointsPerProblem);
                }
                partitionSummary.Rows.Add(new object[]
				{
					partitionID,
					pointsPerProblem,
					targetCount,
					scoreShare * (double)fullScore
				});
                XmlNodeList partitionProblems = bigPaperDoc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM[EXT/@FeaturePartitionID=" + partitionID + "]");
                Dictionary<int, XmlNode> problemsByID = new Dictionary<int, XmlNode>();
                Dictionary<int, XmlNode> groupsByID = new Dictionary<int, XmlNode>();
                // The first candidate's EXT decides whether the whole partition is grouped. The
                // partition must therefore have at least one problem in the big paper, or indexing
                // element 0 fails.
                XmlElement firstExt = partitionProblems[0].SelectSingleNode("EXT") as XmlElement;
                bool isGrouped = Convert.ToBoolean(firstExt["GROUP"].InnerText);
                bool isSerial = Convert.ToBoolean(firstExt["SERIAL"].InnerText);
                foreach (XmlNode problemNode in partitionProblems)
                {
                    int problemID = Convert.ToInt32(problemNode.Attributes["ID"].Value);
                    // Problem IDs must be unique within a partition, because Dictionary.Add throws
                    // on a duplicate.
                    problemsByID.Add(problemID, problemNode);
                    if (isGrouped)
                    {
                        int groupID = Convert.ToInt32(problemNode.Attributes["GROUPID"].Value);
                        if (!groupsByID.ContainsKey(groupID))
                        {
                            // The group is looked up in the big paper first. If it is missing
                            // there, its preamble is rebuilt from the problem bank. If that also
                            // fails, the group is left out, and its problems cannot be drawn
                            // through a group.
                            XmlNode groupNode = bigPaperDoc.DocumentElement.SelectSingleNode("GROUPS/GROUP[@ID=" + groupID + "]");
                            if (groupNode == null)
                            {
                                Logger.Log(Logger.LEVEL.TRACE, "大试卷中找不到用户组", "problemid:" + problemID + ",groupID:" + groupID);
                                //如果找不到题组...
                                PROBLEMGROUP problemGroup = PROBLEMGROUPManager.GetProblemGroup(groupID);
                                if (problemGroup != null)
                                {
                                    var preambleContent = PROBLEMBuilder.GetProblemXML(problemGroup.Preamble);
                                    XmlDocument preambleDoc = new XmlDocument();
                                    preambleDoc.LoadXml(preambleContent);
                                    groupsByID.Add(groupID, preambleDoc.DocumentElement);
                                    Logger.Log(Logger.LEVEL.TRACE, "查题库，修复problemgroup节点", "problemid:" + problemID + ",groupID:" + groupID);
                                }
                                else
                                {
                                    Logger.Log(Logger.LEVEL.TRACE, "大试卷中找不到用户组", "problemid:" + problemID + ",groupID:" + groupID);
                                }
                            }
                            else
                            {
                                groupsByID.Add(groupID, groupNode);
                            }
                        }
                    }
                }
                int drawnCount = 0;
                if (isGrouped)
                {
                    int groupCount = groupsByID.Count;
                    int usedGroupCount = 0;
                    int[] groupIDs = new int[groupCount];
                    groupsByID.Keys.CopyTo(groupIDs, 0);
                    string groupIDList = string.Empty;
                    for (int i = 0; i < groupIDs.Length; i++)
                    {
                        groupIDList = groupIDList + groupIDs[i] + ",";
                    }
                    Logger.Log(Logger.LEVEL.TRACE, "调试", string.Concat(new object[]
					{
						"fpID:",
						partitionID,
						",TypePoint:",
						pointsPerProblem,
						",groupids:",
						groupIDList
					}));
                    // Groups are drawn as a partial Fisher-Yates shuffle. A random index is taken
                    // from the unused prefix of groupIDs, and that slot is then overwritten with
                    // the last unused ID, so no group is picked twice. Whole groups are added, so
                    // the count can overshoot. Example: a target of 5 with groups of 3 and 4
                    // problems ends at 7.
                    while (drawnCount < targetCount && usedGroupCount < groupCount)
                    {
                        int pick = new Random().Next(0, groupCount - usedGroupCount);
                        int pickedGroupID = groupIDs[pick];
                        XmlNode pickedGroup = groupsByID[pickedGroupID];

                        if (pickedGroup == null)
                        {
                            Logger.Log(Logger.LEVEL.TRACE, "CreateSmallPaperByBigPaper", "异常,找不到Group：" + pickedGroupID);
                        }
                        int lastUnused = groupCount - usedGroupCount - 1;
                        groupIDs[pick] = groupIDs[lastUnused];
                        XmlElement importedGroup = smallPaperDoc.ImportNode(pickedGroup, true) as XmlElement;
                        int importedGroupID = Convert.ToInt32(importedGroup.GetAttribute("ID"));
                        smallPaperDoc.DocumentElement.SelectSingleNode("GROUPS").AppendChild(importedGroup);
                        importedGroup.SelectNodes("PROBLEMS/PROBLEM/@ID");
                        // A group's problems are collected from the big paper by GROUPID alone, so
                        // all of them are copied whatever their own partition.
                        XmlNodeList groupProblems = bigPaperDoc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM[@GROUPID=" + importedGroupID + "]");
                        foreach (XmlNode groupProblem in groupProblems)
                        {
                            problemIndex++;
                            XmlElement importedProblem = smallPaperDoc.ImportNode(groupProblem, true) as XmlElement;
                            // Each copied problem first gets the partition's per-problem points as
                            // its mark. The block below corrects this when the count differs from
                            // the target.
                            importedProblem.SetAttribute("MARK", pointsPerProblem.ToString());
                            importedProblem.SetAttribute("INDEX", problemIndex.ToString());
                            smallPaperDoc.DocumentElement.SelectSingleNode("PROBLEMS").AppendChild(importedProblem);
                            drawnCount++;
                        }
                        usedGroupCount++;
                    }
                    // When the drawn count misses the target, the partition total (points times
                    // target) is spread over the drawn problems in half-mark steps. Example:
                    // POINTS 2 and target 5 give a total of 10. With 7 drawn, the base is
                    // floor(20/7)/2 = 1.0 and extraHalves is (10 - 7) × 2 = 6. Six problems get
                    // 1.5 and one gets 1.0, which adds up to 10. Only problems whose EXT names
                    // this partition are rebalanced.
                    if (drawnCount != targetCount)
                    {
                        double partitionTotal = pointsPerProblem * (double)targetCount;
                        XmlNodeList drawnProblems = smallPaperDoc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM[EXT/@FeaturePartitionID=" + partitionID + "]");
                        double baseMark = Math.Floor(partitionTotal * 2.0 / (double)drawnCount) / 2.0;
                        int extraHalves = Convert.ToInt32((partitionTotal - baseMark * (double)drawnCount) * 2.0);
                        foreach (XmlNode drawnProblem in drawnProblems)
                        {
                            (drawnProblem as XmlElement).SetAttribute("MARK", baseMark.ToString());
                        }
                        foreach (XmlNode drawnProblem in drawnProblems)
                        {
                            if (extraHalves <= 0)
                            {
                                break;
                            }
                            (drawnProblem as XmlElement).SetAttribute("MARK", Convert.ToString(baseMark + 0.5));
                            extraHalves--;
                        }
                    }
                }
                else
                {
                    int candidateCount = partitionProblems.Count;
                    int[] candidateIDs = new int[candidateCount];
                    problemsByID.Keys.CopyTo(candidateIDs, 0);
                    Random random = new Random();
                    // A partition of BASICTYPE 3 under a BLANK rule counts its target in blanks. A
                    // problem's blanks are its KEY/FKEY elements, and its mark is blanks times the
                    // per-blank points.
                    if (firstExt["BASICTYPE"].InnerText == "3" && blankCountType.Equals("BLANK"))
                    {
                        int blankCount = 0;
                        DataTable drawnBlanks = new DataTable();
                        drawnBlanks.Columns.Add("ProblemID", typeof(int));
                        drawnBlanks.Columns.Add("FillCount", typeof(int));
                        // Problems are drawn with the same swap-out scheme until the blank total
                        // reaches the target. The last problem can push the total past the target.
                        while (blankCount < targetCount)
                        {
                            problemIndex++;
                            int pick = random.Next(0, candidateCount - drawnBlanks.Rows.Count);
                            int pickedID = candidateIDs[pick];
                            int lastUnused = candidateCount - drawnBlanks.Rows.Count - 1;
                            candidateIDs[pick] = candidateIDs[lastUnused];
                            XmlElement importedProblem = smallPaperDoc.ImportNode(problemsByID[pickedID], true) as XmlElement;
                            XmlNodeList blankKeys = importedProblem.SelectNodes("KEY/FKEY");
                            double mark = (double)blankKeys.Count * pointsPerProblem;
                            blankCount += blankKeys.Count;
                            importedProblem.SetAttribute("MARK", mark.ToString());
                            importedProblem.SetAttribute("INDEX", problemIndex.ToString());
                            smallPaperDoc.DocumentElement.SelectSingleNode("PROBLEMS").AppendChild(importedProblem);
                            drawnBlanks.Rows.Add(new object[]
							{
								pickedID,
								blankKeys.Count
							});
                        }
                        // The overshoot is trimmed first. A drawn problem whose blank count equals
                        // the excess exactly is removed, and trimming ends there. Otherwise a
                        // problem with fewer blanks than the excess is removed, and the loop
                        // repeats. If neither exists, trimming stops.
                        if (blankCount - targetCount > 0)
                        {
                            while (blankCount > targetCount)
                            {
                                int excess = blankCount - targetCount;
                                DataRow[] exactRows = drawnBlanks.Select("FillCount=" + excess);
                                if (exactRows.Length != 0)
                                {
                                    XmlNode exactNode = smallPaperDoc.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=" + exactRows[0][0] + "]");
                                    smallPaperDoc.DocumentElement["PROBLEMS"].RemoveChild(exactNode);
                                    blankCount = targetCount;
                                    break;
                                }
                                DataRow[] smallerRows = drawnBlanks.Select("FillCount<" + excess);
                                if (smallerRows.Length == 0)
                                {
                                    break;
                                }
                                XmlNode smallerNode = smallPaperDoc.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=" + smallerRows[0][0] + "]");
                                smallPaperDoc.DocumentElement["PROBLEMS"].RemoveChild(smallerNode);
                                blankCount -= Convert.ToInt32(smallerRows[0][1]);
                                drawnBlanks.Rows.Remove(smallerRows[0]);
                            }
                            while (blankCount < targetCount)
                            {
                                int pick = random.Next(0, candidateCount - drawnBlanks.Rows.Count);
                                int pickedID = candidateIDs[pick];
                                if (drawnBlanks.Select("ProblemID=" + pickedID).Length != 0)
                                {
                                    break;
                                }
                                XmlElement importedProblem = smallPaperDoc.ImportNode(problemsByID[pickedID], true) as XmlElement;
                                XmlNodeList blankKeys = importedProblem.SelectNodes("KEY/FKEY");
                                double mark = (double)blankKeys.Count * pointsPerProblem;
                                importedProblem.SetAttribute("MARK", mark.ToString());
                                importedProblem.SetAttribute("INDEX", problemIndex.ToString());
                                smallPaperDoc.DocumentElement.SelectSingleNode("PROBLEMS").AppendChild(importedProblem);
                                drawnBlanks.Rows.Add(new object[]
								{
									pickedID,
									blankKeys.Count
								});
                            }
                            // Any remaining overshoot is absorbed by lowering the mark of the
                            // problem with the most blanks. Example: a target of 10 and drawn
                            // problems of 3, 4 and 5 blanks give 12, an excess of 2. No problem
                            // has exactly 2 blanks, and none has fewer, so nothing is removed. At
                            // 1 point per blank, the 5-blank problem is re-marked (5 - 2) × 1 = 3,
                            // and the marks then add up to 10.
                            if (blankCount != targetCount)
                            {
                                int mostBlanks = 0;
                                int mostBlanksID = 0;
                                foreach (DataRow row in drawnBlanks.Rows)
                                {
                                    if (Convert.ToInt32(row[1]) > mostBlanks)
                                    {
                                        mostBlanks = Convert.ToInt32(row[1]);
                                        mostBlanksID = Convert.ToInt32(row[0]);
                                    }
                                }
                                XmlNode mostBlanksNode = smallPaperDoc.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=" + mostBlanksID + "]");
                                double adjustedMark = ((double)mostBlanks - (double)(blankCount - targetCount)) * pointsPerProblem;
                                mostBlanksNode.Attributes["MARK"].Value = adjustedMark.ToString();
                            }
                        }
                    }
                    else
                    {
                        // Plain partitions draw up to the target with the swap-out scheme. The
                        // lastUnused check ends the loop once candidates run out. Example: 4
                        // candidates and a target of 6 yield four problems.
                        Random plainRandom = new Random();
                        for (int j = 0; j < targetCount; j++)
                        {
                            problemIndex++;
                            int pick = plainRandom.Next(0, candidateCount - j);
                            int pickedID = candidateIDs[pick];
                            int lastUnused = candidateCount - j - 1;
                            if (lastUnused < 0)
                            {
                                break;
                            }
                            candidateIDs[pick] = candidateIDs[lastUnused];
                            XmlElement importedProblem = smallPaperDoc.ImportNode(problemsByID[pickedID], true) as XmlElement;
                            importedProblem.SetAttribute("MARK", pointsPerProblem.ToString());
                            importedProblem.SetAttribute("INDEX", problemIndex.ToString());
                            smallPaperDoc.DocumentElement.SelectSingleNode("PROBLEMS").AppendChild(importedProblem);
                        }
                    }
                }
            }
            return smallPaperDoc.OuterXml;
        }
        /// <summary>
        /// Builds paper XML from problem ID to mark pairs. Problems not found in the bank, or with
        /// no partition to file them under, are skipped. Rows are reordered by partition, with
        /// grouped problems kept in hierarchy order, before serialisation.
        /// </summary>
        public static string BuildPaperFromProblemDic(Dictionary<int, double> dic_problems)
        {
            // One row per problem. Index holds the order in which pairs were read until
            // ResortProblemTable renumbers it. ProblemID is the primary key.
            DataTable problemTable = new DataTable("Problems");
            problemTable.Columns.Add(new DataColumn("Index", typeof(int)));
            problemTable.Columns.Add(new DataColumn("Mark", typeof(double)));
            problemTable.Columns.Add(new DataColumn("ProblemID", typeof(int)));
            problemTable.Columns.Add(new DataColumn("Details", typeof(string)));
            problemTable.Columns.Add(new DataColumn("FeaturePartitionID", typeof(int)));
            problemTable.Columns.Add(new DataColumn("ProblemGroupID", typeof(int)));
            problemTable.PrimaryKey = new DataColumn[]
			{
				problemTable.Columns["ProblemID"]
			};
            // One row per group: its preamble problem XML and its hierarchy XML, which
            // ResortProblemTable uses to order group members.
            DataTable groupTable = new DataTable("ProblemGroups");
            groupTable.Columns.Add(new DataColumn("ProblemGroupID", typeof(int)));
            groupTable.Columns.Add(new DataColumn("Preamble", typeof(string)));
            groupTable.Columns.Add(new DataColumn("problemHierarchy", typeof(string)));
            groupTable.PrimaryKey = new DataColumn[]
			{
				groupTable.Columns["ProblemGroupID"]
			};
            int index = 0;
            // The dictionary's enumeration order sets the initial Index. Its keys are unique, so
            // the ProblemID primary key cannot clash.
            foreach (KeyValuePair<int, double> keyValuePair in dic_problems)
            {
                DataRow row = problemTable.NewRow();
                Logger.Log(Logger.LEVEL.TRACE,"row","count:" + problemTable.Rows.Count + "kv.key:" + keyValuePair.Key + "，kv.value:" + keyValuePair.Value);
                row["Index"] = index;
                index++;
                row["Mark"] = keyValuePair.Value;
                row["ProblemID"] = keyValuePair.Key;
                // A problem that is not in the bank never gets a row, so the paper can hold fewer
                // problems than were passed in.
                Nature.Model.PROBLEM problem = PROBLEMManager.GetProblem(keyValuePair.Key);
                if (problem != null)
                {
                    string problemXML = PROBLEMBuilder.GetProblemXML(problem.Details);
                    row["Details"] = problemXML;
                    Nature.Model.FEATUREPARTITION featurepartition = FEATUREPARTITIONManager.GetFeaturepartitionByProID(keyValuePair.Key);
                    // Problems with no stored partition get a default one by TYPE, and type 4
                    // splits on whether the problem belongs to a group. A problem of any other
                    // type, or whose default partition is not in the database, is skipped.
                    if (featurepartition == null)
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(problemXML);
                        int problemType = Convert.ToInt32(xmlDocument.DocumentElement.SelectSingleNode("TYPE").InnerText);
                        Logger.Log(Logger.LEVEL.TRACE, "BuildPaperFromProblemDic", "type:" + problemType);
                        if (problemType == (int)QuestionType.MultipleChoice && problem.Problemgroupid == 0)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(1);
                        }
                        else if (problemType == (int)QuestionType.TrueOrFalse)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(13);
                        }
                        else if (problemType == (int)QuestionType.FillBlank)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(15);
                        }
                        else if (problemType == (int)QuestionType.SpecialProblem)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(17);
                        }
                        else if (problemType == (int)QuestionType.MultipleCorrection)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(5);
                        }
                        else if (problemType == (int)QuestionType.MultipleChoice && problem.Problemgroupid > 0)
                        {
                            featurepartition = FEATUREPARTITIONManager.GetFeaturePartitons(2);
                            Logger.Log(Logger.LEVEL.TRACE, "BuildPaperFromProblemDic", "type:" + problemType + ",problem:" + problemXML);
                        }
                        else
                        {
                            Logger.Log(Logger.LEVEL.TRACE, "BuildPaperFromProblemDic", "无法确定题型type:" + problemType + ",problem:" + problemXML);
                        }
                        if (featurepartition == null)
                        {
                            continue;
                        }
                    }
                    row["FeaturePartitionID"] = featurepartition.FeaturepartitionID;
                    row["ProblemGroupID"] = problem.Problemgroupid;
                    problemTable.Rows.Add(row);
                    // A group row is added once per group ID. A failure while loading it is logged
                    // and swallowed, so the problem stays on the paper without its group.
                    // ResortProblemTable then logs the missing group and leaves those problems'
                    // Index unchanged.
                    if (problem.Problemgroupid != 0)
                    {
                        try
                        {
                            if (groupTable.Select("ProblemGroupID=" + problem.Problemgroupid).Length == 0)
                            {
                                DataRow groupRow = groupTable.NewRow();
                                groupRow["ProblemGroupID"] = problem.Problemgroupid;
                                PROBLEMGROUP problemGroup = PROBLEMGROUPManager.GetProblemGroup(problem.Problemgroupid);
                                groupRow["Preamble"] = PROBLEMBuilder.GetProblemXML(problemGroup.Preamble);
                                groupRow["problemHierarchy"] = PROBLEMGROUPManager.GetProblemHierarchy(problemGroup.Problemid);
                                groupTable.Rows.Add(groupRow);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(Logger.LEVEL.TRACE, "BuildPaperFromProblemDic", "组题" + problem.Problemgroupid + "加载异常！" + ex.Message + ex.StackTrace);
                        }
                    }
                }
            }
            DateTime startTime = DateTime.Now;
            TimeSpan timeSpan = DateTime.Now - startTime;
            Console.WriteLine(timeSpan.Milliseconds);
            try
            {
                Logger.Log(Logger.LEVEL.TRACE, "调试BuildPaperFromProblemDic", "组卷截图题目数,dic_count：" + dic_problems.Count + ",table_count:" + problemTable.Rows.Count + ",group_count:" + groupTable.Rows.Count);

                // The resorted table is a new DataTable ordered by Index. Any failure is logged
                // and then rethrown to the caller.
                problemTable = StudentPaperCreator.ResortProblemTable(problemTable, groupTable);
            }
            catch (Exception ex2)
            {
                Logger.Log(Logger.LEVEL.TRACE, "ResortProblemTable异常", ex2.Message + ex2.StackTrace);
                throw ex2;
            }
            problemTable.PrimaryKey = new DataColumn[]
			{
				problemTable.Columns["ProblemID"]
			};
            // SaveProblems needs at least one row, so a dictionary in which every problem was
            // skipped makes the ID-list step throw.
            return StudentPaperCreator.SaveProblems(problemTable, groupTable);
        }

        /// <summary>
        /// Reads a content XML string. It returns the comma-separated IDs of all COURSE elements
        /// through courseIDs, with the leading comma dropped, and a DictionaryClass whose keys and
        /// items are the ID attributes of all CONTENT elements. Example: COURSE IDs 4 and 9 build
        /// ",4,9", which becomes "4,9". Every CONTENT element must have an ID attribute.
        /// </summary>
        private static DictionaryClass GetContentArray(string content, out string courseIDs)
        {
            DictionaryClass contentIDs = new DictionaryClass();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(content);
            courseIDs = string.Empty;
            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.SelectNodes("//COURSE"))
            {
                XmlNode idAttribute = xmlNode.Attributes.GetNamedItem("ID");
                if (idAttribute != null)
                {
                    courseIDs = courseIDs + "," + idAttribute.Value;
                }
            }
            if (courseIDs.Length > 0)
            {
                courseIDs = courseIDs.Substring(1);
            }
            XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes("//CONTENT");
            for (int i = 0; i < xmlNodeList.Count; i++)
            {
                object contentID = xmlNodeList.Item(i).Attributes.GetNamedItem("ID").Value;
                contentIDs.Add(ref contentID, ref contentID);
            }
            return contentIDs;
        }
        /// <summary>
        /// Serialises the problem and group tables into
        /// &lt;PAPER&gt;&lt;PROBLEMS/&gt;&lt;GROUPS/&gt;&lt;/PAPER&gt;, keeping the tables' row
        /// order. Each problem gets its EXT from a per-problem lookup, or else from its partition's
        /// ExtProperties.
        /// </summary>
        private static string SaveProblems(DataTable selProblem, DataTable selProblemGroup)
        {
            ////试题 组题 存储为Xml
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.AppendChild(xmlDocument.CreateElement("PAPER"));
            XmlElement documentElement = xmlDocument.DocumentElement;
            XmlElement problemsElement = xmlDocument.CreateElement("PROBLEMS");
            string problemIDs = string.Empty;
            int subjectID = -1;
            foreach (DataRow row in selProblem.Rows)
            {
                problemIDs = problemIDs + row["ProblemID"].ToString() + ",";
            }
            // The trailing comma is cut off. An empty table makes the string empty, and Substring
            // then throws ArgumentOutOfRangeException.
            problemIDs = problemIDs.Substring(0, problemIDs.Length - 1);
            Dictionary<int, string> extsWithProblemIDs = StudentPaperCreator.getExtsWithProblemIDs(problemIDs, subjectID);
            for (int i = 0; i < selProblem.Rows.Count; i++)
            {
                string ext = null;
                int index = Convert.ToInt32(selProblem.Rows[i]["Index"]);
                double mark = Convert.ToDouble(selProblem.Rows[i]["Mark"]);
                int problemid = Convert.ToInt32(selProblem.Rows[i]["ProblemID"]);
                string details = selProblem.Rows[i]["Details"].ToString();
                int feaID = Convert.ToInt32(selProblem.Rows[i]["FeaturePartitionID"]);
                int problemGoupid = Convert.ToInt32(selProblem.Rows[i]["ProblemGroupID"]);
                // The per-problem EXT wins. The partition's ExtProperties is used only when the
                // lookup has no entry for this problem.
                if (extsWithProblemIDs != null && extsWithProblemIDs.ContainsKey(problemid))
                {
                    ext = extsWithProblemIDs[problemid];
                }
                else
                {
                    ext = FEATUREPARTITIONManager.GetFeaturePartitons(feaID).ExtProperties;
                }
                XmlElement detailsElement = StudentPaperCreator.FormDetailsXML(details, problemid, mark, index, problemGoupid, ext, feaID);
                XmlElement importedDetails = (XmlElement)xmlDocument.ImportNode(detailsElement, true);
                problemsElement.AppendChild(importedDetails);
            }
            documentElement.AppendChild(problemsElement);
            XmlElement groupsElement = xmlDocument.CreateElement("GROUPS");
            for (int j = 0; j < selProblemGroup.Rows.Count; j++)
            {
                XmlElement groupElement = StudentPaperCreator.FormXMLForPaper(Convert.ToInt32(selProblemGroup.Rows[j]["ProblemGroupID"]), selProblemGroup.Rows[j]["Preamble"].ToString(), selProblemGroup.Rows[j]["problemHierarchy"].ToString());
                XmlElement importedGroup = (XmlElement)xmlDocument.ImportNode(groupElement, true);
                groupsElement.AppendChild(importedGroup);
            }
            documentElement.AppendChild(groupsElement);
            // InnerXml of a document built only from elements is the root element's markup with no
            // XML declaration.
            return xmlDocument.InnerXml;
        }
        /// <summary>
        /// Joins two lookups into a map from problem ID to EXT XML. Each key of GetFeaIDProID's
        /// result is treated as a problem ID and its value as a partition ID, and the partition's
        /// EXT is found through GetExtByFeaID. A problem whose partition has no EXT is left out, so
        /// SaveProblems falls back to the partition record.
        /// </summary>
        private static Dictionary<int, string> getExtsWithProblemIDs(string aProblemIDs, int SubjectID)
        {
            Dictionary<int, string> extsByProblemID = new Dictionary<int, string>();
            Dictionary<int, string> extByFeaID = FEATUREPARTITIONManager.GetExtByFeaID();
            Dictionary<int, int> feaIDProID = FEATUREPARTITIONManager.GetFeaIDProID(SubjectID, aProblemIDs);
            foreach (KeyValuePair<int, int> pair in feaIDProID)
            {
                if (!extsByProblemID.ContainsKey(pair.Key))
                {
                    string ext = null;
                    if (extByFeaID.TryGetValue(pair.Value, out ext))
                    {
                        extsByProblemID.Add(pair.Key, ext);
                    }
                }
            }
            return extsByProblemID;
        }

        /// <summary>
        /// Renumbers Index from 1 in the order that GetPartitionsByPartitionIDs returns the
        /// partitions. Grouped partitions follow each group's hierarchy order, and other partitions
        /// keep the order Select returns. The rows are then sorted by the new Index. Example: an
        /// ungrouped partition with two problems gets 1 and 2. A following grouped partition whose
        /// hierarchy lists problems 7, 9 and 8 gets 3, 4 and 5 in that order.
        /// </summary>
        private static DataTable ResortProblemTable(DataTable problems, DataTable problemGroups)
        {
            List<int> partitionIDs = new List<int>();
            foreach (DataRow row in problems.Rows)
            {
                int partitionID = Convert.ToInt32(row["FeaturePartitionID"]);
                if (!partitionIDs.Contains(partitionID))
                {
                    partitionIDs.Add(partitionID);
                }
            }
            List<FEATUREPARTITION> partitions = FEATUREPARTITIONManager.GetPartitionsByPartitionIDs(partitionIDs);
            List<int> numberedGroupIDs = new List<int>();
            int nextIndex = 1;
            using (List<FEATUREPARTITION>.Enumerator enumerator = partitions.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    FEATUREPARTITION partition = enumerator.Current;
                    DataRow[] partitionRows = problems.Select("FeaturePartitionID=" + partition.FeaturepartitionID);
                    // The first row of a partition decides whether its problems are numbered by
                    // group hierarchy or in row order.
                    int groupID = Convert.ToInt32(partitionRows[0]["ProblemGroupID"]);
                    if (groupID > 0)
                    {
                        for (int i = 0; i < partitionRows.Length; i++)
                        {
                            DataRow row = partitionRows[i];
                            groupID = Convert.ToInt32(row["ProblemGroupID"]);
                            if (!numberedGroupIDs.Contains(groupID))
                            {
                                DataRow[] groupRows = problemGroups.Select("ProblemGroupID=" + groupID);
                                try
                                {
                                    if (groupRows.Length == 0)
                                    {
                                        Logger.Log(Logger.LEVEL.TRACE,
                                            "调试",
                                            "小题:" + row["ProblemID"] + ",对应组题:" + groupID + "，没有找到组题！group_row_count:" + problemGroups.Rows.Count);
                                    }
                                    else
                                    {
                                        string hierarchyXml = groupRows[0]["problemHierarchy"].ToString();
                                        XmlDocument xmlDocument = new XmlDocument();
                                        xmlDocument.LoadXml(hierarchyXml);
                                        foreach (XmlNode xmlNode in xmlDocument.DocumentElement.SelectNodes("PROBLEM"))
                                        {
                                            XmlElement problemElement = (XmlElement)xmlNode;
                                            DataRow[] matchRows = problems.Select("ProblemID=" + problemElement.GetAttribute("ID"));
                                            // Hierarchy entries that are not on the paper are
                                            // skipped, so numbering stays consecutive. A paper
                                            // problem that is missing from its group's hierarchy
                                            // keeps its original Index.
                                            if (matchRows.Length == 1)
                                            {
                                                matchRows[0]["Index"] = nextIndex;
                                                nextIndex++;
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    Logger.Log(Logger.LEVEL.TRACE, "组题信息读取异常", "组号:" + groupID);
                                }
                                // The group is marked as numbered even after an exception, so each
                                // group's hierarchy is read at most once.
                                numberedGroupIDs.Add(groupID);
                            }
                        }
                        continue;
                    }
                                        for (int j = 0; j < partitionRows.Length; j++)
                    {
                        DataRow row = partitionRows[j];
                        row["Index"] = nextIndex;
                        nextIndex++;
                    }
                }
            }
            // DefaultView.ToTable copies the rows in sorted order into a new table that has no
            // primary key, so the ProblemID key is set again.
            problems.DefaultView.Sort = "Index";
            problems = problems.DefaultView.ToTable();
            problems.PrimaryKey = new DataColumn[]
			{
				problems.Columns["ProblemID"]
			};
            return problems;
        }
        /// <summary>
        /// Builds &lt;GROUP ID="n"&gt; holding the preamble's root element followed by the
        /// hierarchy's root element. Each imported root is first appended to groupDoc and then
        /// moved under groupElement. Moving it detaches it from the document, so the next root can
        /// be appended in turn.
        /// </summary>
        private static XmlElement FormXMLForPaper(int groupid, string preamble, string problemHierarchy)
        {
            XmlDocument groupDoc = new XmlDocument();
            XmlDocument preambleDoc = new XmlDocument();
            XmlDocument hierarchyDoc = new XmlDocument();
            XmlElement groupElement = groupDoc.CreateElement("GROUP");
            groupElement.SetAttribute("ID", groupid.ToString());
            preambleDoc.LoadXml(preamble);
            XmlElement preambleRoot = preambleDoc.DocumentElement;
            XmlNode importedPreamble = groupDoc.AppendChild(groupDoc.ImportNode(preambleRoot, true));
            groupElement.AppendChild(importedPreamble);
            hierarchyDoc.LoadXml(problemHierarchy);
            XmlElement hierarchyRoot = hierarchyDoc.DocumentElement;
            XmlNode importedHierarchy = groupDoc.AppendChild(groupDoc.ImportNode(hierarchyRoot, true));
            groupElement.AppendChild(importedHierarchy);
            return groupElement;
        }
        /// <summary>
        /// Decorates one problem's XML for the paper. It sets ID, MARK, INDEX, a LIMITEDTIME of 0,
        /// and a GROUPID of -1 for ungrouped problems (a group ID of 0). When extValue is given, it
        /// also makes sure an EXT element exists and carries FeaturePartitionID and
        /// FeaturePartitionName. These EXT attributes are what CreateSmallPaperByBigPaper filters
        /// and groups on when it later draws from a paper built here.
        /// </summary>
        private static XmlElement FormDetailsXML(string details, int problemid, double mark, int index, int problemGoupid, string extValue, int feaID)
        {
            XmlDocument problemDoc = new XmlDocument();
            XmlDocument extDoc = new XmlDocument();
            problemDoc.LoadXml(details);
            XmlElement problemRoot = problemDoc.DocumentElement;
            problemRoot.SetAttribute("ID", problemid.ToString());
            problemRoot.SetAttribute("MARK", mark.ToString());
            problemRoot.SetAttribute("LIMITEDTIME", "0");
            problemRoot.SetAttribute("INDEX", index.ToString());
            problemRoot.SetAttribute("GROUPID", ((problemGoupid.ToString() == "0") ? "-1" : problemGoupid.ToString()));
            if (extValue != null && !string.IsNullOrEmpty(extValue))
            {
                extDoc.LoadXml(extValue);
                // The search uses "//EXT", so an EXT anywhere in the problem counts. The supplied
                // EXT is appended only when none exists, and it is found again afterwards only if
                // its own root is named EXT.
                XmlElement extElement = (XmlElement)problemDoc.DocumentElement.SelectSingleNode("//EXT");
                if (extElement == null)
                {
                    problemDoc.DocumentElement.AppendChild(problemDoc.ImportNode(extDoc.DocumentElement, true));
                    extElement = (XmlElement)problemDoc.DocumentElement.SelectSingleNode("//EXT");
                }
                // Existing partition attributes are kept. Only missing ones are filled from feaID,
                // with an empty name when the partition cannot be found.
                if (extElement.GetAttributeNode("FeaturePartitionID") == null)
                {
                    extElement.SetAttribute("FeaturePartitionID", feaID.ToString());
                }
                if (extElement.GetAttributeNode("FeaturePartitionName") == null)
                {
                    FEATUREPARTITION partition = FEATUREPARTITIONManager.GetFeaturePartitons(feaID);
                    extElement.SetAttribute("FeaturePartitionName", partition != null ? partition.Name : "");
                }
            }
            return problemDoc.DocumentElement;
        }
    }
}
