/*
 * Serves the paper recycle bin and paper merging, picking the work from the posted action field
 * once CheckUser.checkUserTimeOut() returns true. DelPapers deletes the listed papers and writes
 * one user log per paper. RecoveryPaper restores the listed papers. MergePaper builds and adds a
 * new paper from several. Success writes {success:true}. Any exception sets an Error header and
 * writes its message, and an unknown action or a false check writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using Nature.BLL;
using System.Xml;
using Nature.Common;
using Nature.Model;

public class PaperRecovery : IHttpHandler, IRequiresSessionState
{
    public void ProcessRequest(HttpContext context)
    {
        try
        {
            context.Response.ContentType = "text/plain";
            if (CheckUser.checkUserTimeOut())
            {
                string action = context.Request.Form["action"];

                if (action == "DelPapers")
                {
                    // The session's login user ID is recorded as the admin in each log entry.
                    int AdminUserID = Convert.ToInt32(context.Session[SessionList.LoginUserID]);

                    string delIDs = context.Request.Form["delIDs"];
                    string[] ids = delIDs.Split(',');
                   
                    for (int i = 0; i < ids.Length; i++)
                    {
                        // IDs are handled one by one, and a non-numeric ID throws midway, leaving
                        // the earlier deletions in place. Each log entry names the paper and
                        // carries both IDs in its detail text.
                        string log = "删除了回收站中的试卷:" + PaperManager.GetPaperName(Convert.ToInt32(ids[i]));
                        PAPER_DELETEManager.DelPAPER_DELETE(int.Parse(ids[i]));
                        USERLOGManager.InsertUserLog(AdminUserID, DateTime.Now, context.Request.UserHostAddress, UserLogAction.Paper_Delete, log,
                                   "{adminUserID:" + AdminUserID + ",paperID:" + ids[i] + "}"
                                   );
                    }

                    context.Response.Write("{success:true}");
                }
                else if (action == "RecoveryPaper")
                {
                    string pIDs = context.Request.Form["pIDs"];
                    string[] ids = pIDs.Split(',');
                    foreach (string id in ids)
                    {
                        // As in DelPapers, a non-numeric ID throws after the earlier papers are
                        // already restored.
                        PAPER_DELETEManager.RecoverPaper(Convert.ToInt32(id));
                    }

                    context.Response.Write("{success:true}");
                }

                else if (action == "MergePaper")
                {
                    // The first listed paper is the template: its object is changed below and
                    // added as a new paper, so fields not overwritten carry over from it.
                    PAPER firstPaper = null;

                    string paperIDs = context.Request.Form["paperIDs"];
                    string[] paperIDArray = paperIDs.Split(',');
                    // The merged paper's root is PAPER. PROBLEMS and GROUPS are built separately
                    // and attached to it after all papers are read.
                    XmlDocument mergedDoc = new XmlDocument();
                    mergedDoc.LoadXml("<PAPER></PAPER>");
                    XmlElement mergedProblems = mergedDoc.CreateElement("PROBLEMS");
                    XmlElement mergedGroups = mergedDoc.CreateElement("GROUPS");
                    List<int> mergedProblemIDs = new List<int>();
                    List<int> mergedGroupIDs = new List<int>();

                    string title = "合并试卷：";

                    List<int> knowledgeIds = new List<int>();

                    for (int i = 0; i < paperIDArray.Length; i++)
                    {
                        int paperID = int.Parse(paperIDArray[i]);
                        PAPER paper = PaperManager.GetPaper(paperID);
                        title = title + "[" + paper.Name + "]";
                        if (i == 0)
                        {
                            firstPaper = paper;

                        }
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(paper.Problems);
                        XmlNodeList xnlProblems;
                        // Problems are de-duplicated by their ID attribute, keeping the first
                        // occurrence in the order papers are listed. For example, papers with
                        // problems [1,2] and [2,3] yield 1,2,3. ImportNode runs before the check,
                        // so duplicates are imported but never appended.
                        xnlProblems = xmlDoc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");
                        foreach (XmlNode xnProblems in xnlProblems)
                        {
                            XmlElement xeProblems = (XmlElement)xnProblems;

                            XmlNode xmlnode = mergedDoc.ImportNode(xnProblems, true);
                            int problemID = int.Parse(xeProblems.GetAttribute("ID"));

                            if (!mergedProblemIDs.Contains(problemID))
                            {
                                mergedProblemIDs.Add(problemID);
                                mergedProblems.AppendChild(xmlnode);
                            }


                        }

                        // Groups are de-duplicated by ID in the same way as problems.
                        XmlNodeList groupSL = xmlDoc.DocumentElement.SelectNodes("GROUPS/GROUP");
                        foreach (XmlNode xn in groupSL)
                        {
                            XmlNode xmlnode = mergedDoc.ImportNode(xn, true);
                            int groupID = Convert.ToInt32(xn.Attributes["ID"].Value);
                            if (!mergedGroupIDs.Contains(groupID))
                            {
                                mergedGroupIDs.Add(groupID);
                                mergedGroups.AppendChild(xmlnode);
                            }

                        }

                        // Each paper's Description is read as a comma-separated ID list. Numeric
                        // entries are merged without duplicates, and entries TryParse rejects are
                        // dropped.
                        string[] knowledgeIdStrArray = paper.Description.Split(',');
                        foreach (string id in knowledgeIdStrArray)
                        {
                            int idInt = 0;
                            if (int.TryParse(id, out idInt))
                            {
                                if (!knowledgeIds.Contains(idInt))
                                {
                                    knowledgeIds.Add(idInt);
                                }
                            }

                        }



                    }

                    mergedDoc.DocumentElement.AppendChild(mergedProblems);
                    mergedDoc.DocumentElement.AppendChild(mergedGroups);

                    string problemXml = mergedDoc.OuterXml;

                    //临时把试卷的尺寸以及定制过程中的内容设置为一样

                    PAPERDESIGN paperDesign = PAPERDESIGNManager.GetPaperDesign(firstPaper.PaperDesign.PaperDesignID);

                    //====题目分数重新分配开始
                    float markForEachProblem = paperDesign.Score / mergedProblemIDs.Count;

                    // Each problem gets markForEachProblem formatted to two decimals, and the last
                    // one takes the gap between the design score and the rounded running total.
                    // For example, a share of 33.333 is written as 33.33. Three such shares total
                    // 99.99, so with a design score of 100 the last problem gets 33.34. INDEX is
                    // renumbered 1..n in document order.
                    XmlDocument markedDoc = new XmlDocument();

                    markedDoc.LoadXml(problemXml);
                    XmlNodeList xnlProblems2 = markedDoc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");

                    float markTotal = 0;
                    int index = 0;
                    foreach (XmlNode xnProblems in xnlProblems2)
                    {
                        index++;
                        XmlElement xeProblems = (XmlElement)xnProblems;

                        markTotal = markTotal + Convert.ToSingle(markForEachProblem.ToString("0.00"));
                        if (index == xnlProblems2.Count)
                        {
                            float markGap = paperDesign.Score - Convert.ToSingle(markTotal.ToString("0.00"));
                            if (markGap > 0)
                            {
                                float score = Convert.ToSingle(markForEachProblem.ToString("0.00")) + markGap;
                                xeProblems.SetAttribute("MARK", score.ToString("0.00"));

                            }
                            else if (markGap < 0)
                            {
                                float score = Convert.ToSingle(markForEachProblem.ToString("0.00")) + markGap;
                                xeProblems.SetAttribute("MARK", score.ToString("0.00"));
                            }
                            else
                            {
                                xeProblems.SetAttribute("MARK", markForEachProblem.ToString("0.00"));
                            }
                        }
                        else
                        {
                            xeProblems.SetAttribute("MARK", markForEachProblem.ToString("0.00"));

                        }
                        xeProblems.SetAttribute("INDEX", index.ToString());

                    }

                    //====题目分数重新分配结束

                    problemXml = markedDoc.OuterXml;
                    // The merged title is cut to 99 characters, and a new paper design is saved
                    // under it. The returned ID is then attached to the template paper.
                    paperDesign.Name = (title.Length > 99 ? title.Substring(0, 99) : title);
                    int paperDesignID = PAPERDESIGNManager.AddPaperDesign(paperDesign);


                    // The template's problems, design, name and Description are overwritten. The
                    // session user becomes the creator and the branch group comes from that user's
                    // cached info. SN is cleared, and AddPaper then stores it as a new paper.
                    firstPaper.Problems = problemXml;

                    firstPaper.PaperDesign.PaperDesignID = paperDesignID;
                    firstPaper.Name = paperDesign.Name;
                    firstPaper.CreateID = Convert.ToInt32(context.Session[SessionList.LoginUserID]);
                    firstPaper.Description = BLLUtil.ListToString(knowledgeIds);
                    firstPaper.BranchGroupID = CacheManager.GetCache_UserInfo(firstPaper.CreateID).BranchGroupID;
                    firstPaper.SN = "";
                    PaperManager.AddPaper(firstPaper);

                    context.Response.Write("{success:true}");

                }

            }
        }
        catch (Exception ex)
        {
            // Callers see failure through the Error header and a text message, not a JSON body.
            context.Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "PaperRecovery.ashx", ex.Message + "\n" + ex.StackTrace);
            context.Response.Write("错误信息：" + ex.Message);
        }
        
    }

    /// <summary>
    /// False makes ASP.NET create a new handler instance for each request.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
