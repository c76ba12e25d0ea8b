/*
 * Reads problem-similarity data and builds evaluation papers as XML. Each of the three query
 * methods opens its own helper from DBUtil.GetInstance and fills a new DataTable from
 * SimilarProblem joined to PROBLEMSFEATURES rows with FEATUREID -1. The first counts similar
 * problems per origin ID, the second lists similar pairs for a content, and the third lists the
 * similar problems of one problem. BuildEvaluationFromTemplate works on its own: it reads a
 * template's problem XML and copies it once per instructor into a PAPER document, giving all
 * copies one ID sequence.
 */
using System;
using System.Collections.Generic;
using Nature.DAL.Util;
using Nature.BLL;
using Nature.Model;
using System.Data;
using System.Xml;
/*
 * 知评服务
 */
namespace Nature.Plugin
{
    public class NatureZPPlugin
    {
        /// <summary>
        /// Returns one row per origin problem with the number of its similar problems whose feature
        /// -1 row has VALUE 0. Origin problems with no such rows get no row at all.
        /// </summary>
        public static DataTable GetProblemSimilarCount(string problemIDs)
        {
            IDBHelper typedDB = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            List<string> ids = new List<string>();
            // A null argument is treated as empty. Each entry is trimmed, parsed and written back
            // from the parsed int, so only plain integers reach the IN list. For example, " 12,
            // x,7" becomes "12,7".
            foreach (string id in (problemIDs ?? string.Empty).Split(','))
            {
                int value;
                if (int.TryParse(id.Trim(), out value))
                {
                    ids.Add(value.ToString());
                }
            }
            // If no entry parses, an empty table with no columns is returned and no query runs,
            // because "in ()" would not be valid SQL.
            if (ids.Count == 0)
            {
                return dataTable;
            }
            string sql = @"select sp2.problemid,COUNT(*) as SimCount from SimilarProblem sp2 inner join PROBLEMSFEATURES pf on pf.PROBLEMID =sp2.SimPROBLEMID and pf.FEATUREID =-1 and pf.VALUE =0 where sp2.problemid in ("+string.Join(",", ids)+") group by sp2.PROBLEMID";
            typedDB.Fill(dataTable, sql);
            return dataTable;
        }

        /// <summary>
        /// Lists similar pairs where the similar problem belongs to the content and both problems
        /// have feature -1 equal to 2. Each row carries the details of both problems and the group
        /// preamble of the similar one.
        /// </summary>
        public static DataTable GetSimilarProblemsByContentID(int contentID)
        {
            IDBHelper typedDB = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            string sql = "select sp.ProblemID as OriginProblemID,P.ProblemID,p.ProblemGroupID,p2.ProblemGroupID as OriginProblemGroupID,sp.Rate,sp.Distance,pf.value,pg.Preamble,P.Details,p2.Details as OriginDetails\n";
            sql += " from  PROBLEM p inner join SimilarProblem sp on p.PROBLEMID =sp.SimProblemID \n";
            sql += "  inner join PROBLEM p2 on p2.PROBLEMID =sp.ProblemID \n";
            sql += " inner join  ProblemsContents pc on pc.ProblemID=p.problemid and pc.ContentID = @contentID\n";
            sql += " left join ProblemGroup pg on pg.problemGroupid=p.problemgroupid \n";
            sql += " inner join PROBLEMSFEATURES pf on pf.PROBLEMID = sp.SimProblemID and pf.FEATUREID = -1 and pf.value=2\n";//已启用的题目
            sql += " inner join PROBLEMSFEATURES pf2 on pf2.PROBLEMID = sp.ProblemID and pf2.FEATUREID = -1 and pf2.value=2\n";//已启用的题目
            // Drops a pair only when the origin is in a nonzero group that equals the similar
            // problem's group, with null counted as 0. For example, groups 5/5 are dropped, while
            // 5/null and 0/5 are kept.
            sql += " where 1=1 and (isnull(p2.ProblemGroupID,0)=0 or isnull(p2.ProblemGroupID,0)!=isnull(p.ProblemGroupID,0))";
            sql += " order by OriginProblemID";
            typedDB.Fill(dataTable, sql, typedDB.MakeInParam("contentID", contentID));
            return dataTable;
        }
        

        /// <summary>
        /// Unlike the content query, this does not filter on the feature value. It returns the
        /// value column so callers can tell the states apart.
        /// </summary>
        public static DataTable GetSimilarProblemList(int problemID)
        {
            IDBHelper typedDB = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            string sql = "select p.ProblemID,p.problemgroupid,p.DETAILS ,sp.Rate,sp.Distance,pf.value,pg.PREAMBLE from PROBLEM p inner join SimilarProblem sp on p.PROBLEMID =sp.SimProblemID \n";
            sql += " left join ProblemGroup pg on pg.problemGroupid=p.problemgroupid \n";
            sql += " inner join PROBLEMSFEATURES pf on pf.PROBLEMID = sp.SimProblemID and pf.FEATUREID = -1\n";
            sql += " where sp.PROBLEMID = @problemID";
            typedDB.Fill(dataTable, sql, typedDB.MakeInParam("problemID", problemID));
            return dataTable;
        }

        /// <summary>
        /// Returns the PAPER XML as a string. When the template's Problems text is empty, it
        /// returns only the skeleton with empty PROBLEMS, GROUPS and PARTITIONS.
        /// </summary>
        public static string BuildEvaluationFromTemplate(int zp_subjectID, string objectUserIDs, int template_ID)
        {
            IDBHelper typedDB = DBUtil.GetInstance();
            string sql = "select Problems from FeedBack_Template where templateid=" + template_ID;
            string problemList = typedDB.ExecuteScalar(sql).ToString();
            
            XmlDocument xmlDoc = new XmlDocument();
            //评估试题的套题结构
            xmlDoc.LoadXml("<PAPER><PROBLEMS/><GROUPS/><PARTITIONS/></PAPER>");
            //分块的FeaturePartitionID,特意设置为不在试卷中存在，记作-6
            const int FeatureParitionId = -6;
            const string FeatureParitionName = "single Choice";

            string strExt = @"<EXT><GROUP TYPE=""BOOL"">true</GROUP><SERIAL TYPE=""BOOL"">true</SERIAL><RANDOM TYPE=""BOOL"">false</RANDOM><SHAREGROUP TYPE=""BOOL"">false</SHAREGROUP><SEL TYPE=""INTEGER"">0</SEL><BASICTYPE TYPE=""INTEGER"">4</BASICTYPE><NUMCHOICES TYPE=""INTEGER"">5</NUMCHOICES><NUMSEL TYPE=""INTEGER"">0</NUMSEL><DEFINECHOICES TYPE=""STRING""></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER"">0</LOWDEDUCT><UPDEDUCT TYPE=""INTEGER"">0</UPDEDUCT><HELP TYPE=""STRING"">每组&gt;2题共用题干,每题仅一个最佳答案</HELP></EXT>";

            // problemID runs across all groups, not per group. With two instructors and three
            // template problems, group 1001 gets problems 1–3 and group 1002 gets problems 4–6.
            int problemID = 1;//试题从1开始，依次增加
            // Incremented before use, so the first group is 1001.
            int groupID = 1000;
            if (!string.IsNullOrEmpty(problemList))
            {
                string[] userArray = objectUserIDs.Split(',');

                foreach (string userID in userArray)
                {
                    // Each comma-separated entry becomes one group, including empty entries such
                    // as one from a trailing comma.
                    groupID++;
                    XmlElement elementGroup = xmlDoc.CreateElement("GROUP");

                    //先生成套题的问题部分
                    XmlDocument problemDocument = new XmlDocument();
                    // The stem template is parsed again for each user, so each group gets its own
                    // independent PROBLEM element to fill.
                    problemDocument.LoadXml("<PROBLEM SID='0'><TYPE/><QUESTION><MAIN/><SUBS/></QUESTION><KEY/><DESCRIPTION/><QIMGS/><EQUS/></PROBLEM>");
                    XmlElement groupProblemElement = (XmlElement)xmlDoc.ImportNode(problemDocument.DocumentElement, true);

                    string questionText = "Evaluation of the instructor 对上课教员的评价";
                    // An empty entry keeps only the generic question text and sets no image.
                    if (!string.IsNullOrEmpty(userID))
                    {
                        USERINFO userInfo = USERManager.GetUserByName(userID);
                        if (userInfo != null)
                        {
                            // Falls into the else branch when the name lookup finds no user, and
                            // then only the raw staff ID is shown.
                            questionText += "<br> Instructor:" + userInfo.ChineseName + "[" + userInfo.UserCode + " " + userInfo.Name + "]";
                            //获取头像
                            string fileExt = string.Empty;
                            byte[] photo = USERManager.GetUserPhoto(userInfo.UserID, out fileExt);
                            if (photo != null && photo.Length > 0)
                            {
                                questionText += "<BR>";
                                // The MD5 hash of the photo bytes names both the img tag and the
                                // QIMG entry. The HTML reference and the embedded Base64 data are
                                // matched by that shared name.
                                string md5Hash = BLLUtil.GetMD5Hash(photo);
                                questionText += "<img src='temp/" + md5Hash + "." + fileExt + "' name=\"" + md5Hash + "\">";

                                XmlElement qimgsElement = groupProblemElement["QIMGS"];
                                qimgsElement.RemoveAll();
                                XmlNode qimgNode = xmlDoc.CreateElement("QIMG");
                                XmlAttribute attr = xmlDoc.CreateAttribute("NAME");
                                attr.Value = md5Hash;
                                qimgNode.Attributes.Append(attr);
                                attr = xmlDoc.CreateAttribute("FTYPE");
                                attr.Value = fileExt;
                                qimgNode.Attributes.Append(attr);
                                qimgNode.AppendChild(xmlDoc.CreateCDataSection(Convert.ToBase64String(photo)));
                                qimgsElement.AppendChild(qimgNode);
                            }
                        }
                        else
                        {
                            questionText += "<br> Instructor Staff ID:" + userID;
                        }
                    }
                    // CDATA keeps the <br> and <img> markup in the question as literal text
                    // instead of escaping it.
                    groupProblemElement["QUESTION"]["MAIN"].AppendChild(xmlDoc.CreateCDataSection(questionText));

                    elementGroup.SetAttribute("ID", groupID.ToString());
                    elementGroup.SetAttribute("Instructor", userID);
                    elementGroup.AppendChild(groupProblemElement);

                    //再生成套题下属的很多问题
                    XmlElement elementGroupSubjects = xmlDoc.CreateElement("PROBLEMS");
                    // The template XML is parsed again for each group, and every problem is
                    // imported afresh. A node can have only one parent, so each group needs its
                    // own copies.
                    XmlDocument docProblemList = new XmlDocument();
                    docProblemList.LoadXml(problemList);
                    // Only PROBLEM elements under a PROBLEMS child of the template root are
                    // copied. Anything else in the template is ignored.
                    foreach (XmlNode node in docProblemList.DocumentElement.SelectNodes("PROBLEMS/PROBLEM"))
                    {
                        XmlElement element = (XmlElement)xmlDoc.ImportNode(node, true);
                        //为所有的问题加上ID信息
                        element.SetAttribute("ID", problemID.ToString());
                        element.SetAttribute("GROUPID", groupID.ToString());
                        element.SetAttribute("INDEX", problemID.ToString());
                        element.SetAttribute("MARK", "5");

                        // A new EXT block is imported for each problem for the same single-parent
                        // reason. Every copied problem gets the same fixed settings and mark 5.
                        XmlDocument extDocument = new XmlDocument();
                        extDocument.LoadXml(strExt);
                        XmlElement elementExt = (XmlElement)xmlDoc.ImportNode(extDocument.DocumentElement, true);

                        element.SetAttribute("FeaturePartitionID", FeatureParitionId.ToString());
                        element.SetAttribute("FeaturePartitionName", FeatureParitionName);
                        element.AppendChild(elementExt);

                        // The full problem goes into the paper-level PROBLEMS list. The group's
                        // own PROBLEMS list gets only an ID reference to it, created next.
                        xmlDoc.DocumentElement["PROBLEMS"].AppendChild(element);

                        XmlElement elementProblem = xmlDoc.CreateElement("PROBLEM");
                        elementProblem.SetAttribute("ID", problemID.ToString());
                        elementGroupSubjects.AppendChild(elementProblem);
                        problemID++;
                    }
                    elementGroup.AppendChild(elementGroupSubjects);
                    xmlDoc.DocumentElement["GROUPS"].AppendChild(elementGroup);
                }
            }
            return xmlDoc.OuterXml;
        }
    }
}
