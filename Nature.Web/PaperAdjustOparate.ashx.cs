/*
 * Adjusts the problem set of a paper being composed, holding the working state in four session
 * DataTables: the selected problems, the selected groups, and a deleted copy of each.
 * ProcessRequest checks the login, logs the posted values and passes the operation and ID text to
 * PaperOparate. PaperOparate parses either one ID list or a pair of lists, then calls
 * RemoveProblems and the two AddProblems overloads. RemoveProblems moves a problem row from the
 * selected tables into the deleted ones, and the five-argument AddProblems moves it back. The
 * three-argument AddProblems builds the row again from the business layer. A group row follows its
 * problems: it is added when the first problem of its group arrives and dropped when the last one
 * leaves.
 */
using Nature.Model;
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;

/// <summary>
/// PaperAdjustOparate 的摘要说明
/// </summary>
public class PaperAdjustOparate : IHttpHandler, IRequiresSessionState
{
    /// <summary>
    /// Writes "{success:true}" after a completed adjustment, or an "Error" header with the
    /// exception message. IRequiresSessionState on the class is what gives this method a usable
    /// context.Session, which all four working tables come from.
    /// </summary>
    public void ProcessRequest(HttpContext context)
    {
        try
        {
            // When the check returns false, this handler writes nothing and the session tables
            // stay unchanged.
            if (CheckUser.checkUserTimeOut())
            {
                context.Response.ClearContent();
                context.Response.ContentType = "application/json";
                context.Response.Charset = "utf-8";

                string _oparate = context.Request.Form["oparate"];                      //操作
                string _problemIDs = context.Request.Form["oparateIDs"];       //操作试题
                // paperID is read from the combined request collection and appears only in the log
                // line; the adjustment itself works only on the session tables.
                string _paperID = context.Request["paperID"];

                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.Info, "PaperAdjustOparate", "调整试题：paperID:"+_paperID+",oparate:" + _oparate + ",problemIDs:" + _problemIDs);

                // Exceptions from any parse, conversion or lookup below reach the catch block, so
                // the success text is written only when PaperOparate returns normally.
                PaperOparate(context, _oparate, _problemIDs);

                context.Response.Write("{success:true}");
            }
        }
        catch (Exception ex)
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.Info, "PaperAdjustOparate.ashx", ex.Message + "\n" + ex.StackTrace);
            // The "Error" header lets the caller tell a failure apart, because the body here is
            // plain text rather than the success object.
            context.Response.AddHeader("Error", "exception");
            context.Response.Write("错误信息：" + ex.Message);
        }
    }

    /// <summary>
    /// 调整试卷
    /// </summary>
    private void PaperOparate(HttpContext context, string _oparate, string _problemIDs)
    {
        // These are the objects held in the session, and they are edited in place, so every change
        // persists without storing them back.
        DataTable problemTable = (DataTable)context.Session["SelectedProblems"];
        DataTable problemGroupTable = (DataTable)context.Session["SelectedProblemGroups"];
        DataTable del_Problem = (DataTable)context.Session["DelProblems"];
        DataTable del_ProblemGroup = (DataTable)context.Session["DelProblemGroups"];
        string[] problemIDsAry = null;                      //操作ID集合
        string[] problemShowIDsAry = null;                    //显示试题ID集合
        string[] problemHideIDsAry = null;                    //隐藏试题ID集合
        // Trim removes these characters only from the ends, so "[{3,7}]" becomes "3,7" and then
        // the IDs "3" and "7".
        char[] trimChars = new char[] { '[', '{', '}', ']' };


        #region 试题ID数组赋值

        // The text "}]|[{" marks the two-list form. For example, "[{1,2}]|[{5}]" gives a show list
        // of 1 and 2 and a hide list of 5; otherwise the whole text is one list.
        if (!_problemIDs.Contains(@"}]|[{"))
        {
            problemIDsAry = _problemIDs.Trim(trimChars).Split(',');
        }
        else
        {
            string[] aryIDs = _problemIDs.Split('|');
            problemShowIDsAry = aryIDs[0].Trim(trimChars).Split(',');
            problemHideIDsAry = aryIDs[1].Trim(trimChars).Split(',');
        }
        #endregion

        // "del" reads problemIDsAry, which is filled only by the single-list form.
        if (_oparate == "del")
        {
            for (int i = 0; i < problemIDsAry.Length; i++)
            {
                this.RemoveProblems(problemTable, problemGroupTable, del_Problem, del_ProblemGroup, Convert.ToInt32(problemIDsAry[i]));
            }
        }
        else if (_oparate == "addFromDel")
        {
            // With one list, each ID is restored from the deleted tables using the values saved
            // when it was removed, without a database call.
            if (!_problemIDs.Contains(@"}]|[{"))
            {
                for (int i = 0; i < problemIDsAry.Length; i++)
                {
                    this.AddProblems(problemTable, problemGroupTable, del_Problem, del_ProblemGroup, Convert.ToInt32(problemIDsAry[i]));
                }
            }
            else
            {
                // In the paired form, the shown IDs leave the selection first and the hidden IDs
                // then return from the deleted tables, swapping the two sets.
                for (int i = 0; i < problemShowIDsAry.Length; i++)
                {
                    this.RemoveProblems(problemTable, problemGroupTable, del_Problem, del_ProblemGroup, Convert.ToInt32(problemShowIDsAry[i]));
                }

                for (int i = 0; i < problemHideIDsAry.Length; i++)
                {
                    this.AddProblems(problemTable, problemGroupTable, del_Problem, del_ProblemGroup, Convert.ToInt32(problemHideIDsAry[i]));
                }
            }
        }
        else
        {
            // Any other operation value adds problems loaded fresh through the business layer
            // rather than from the deleted copies.
            if (!_problemIDs.Contains(@"}]|[{"))
            {
                for (int i = 0; i < problemIDsAry.Length; i++)
                {
                    this.AddProblems(problemTable, problemGroupTable, Convert.ToInt32(problemIDsAry[i]));
                }

                string problemGroupIDs = null;
                string problemIDs = null;
                // Each ID is followed by a comma, and appending to the null start gives just the
                // text, so group rows 4 and 9 give "4,9,".
                for (int i = 0; i < problemGroupTable.Rows.Count; i++)
                {
                    problemGroupIDs += Convert.ToInt32(problemGroupTable.Rows[i]["ProblemGroupID"]) + ",";

                }
                for (int i = 0; i < problemTable.Rows.Count; i++)
                {
                    problemIDs += Convert.ToInt32(problemTable.Rows[i]["ProblemID"]) + ",";
                }
            }
            else
            {
                // The shown IDs move into the deleted tables here as well, and the hidden IDs are
                // then built again from the database.
                for (int i = 0; i < problemShowIDsAry.Length; i++)
                {
                    this.RemoveProblems(problemTable, problemGroupTable, del_Problem, del_ProblemGroup, Convert.ToInt32(problemShowIDsAry[i]));
                }

                for (int i = 0; i < problemHideIDsAry.Length; i++)
                {
                    this.AddProblems(problemTable, problemGroupTable, Convert.ToInt32(problemHideIDsAry[i]));
                }

                string problemGroupIDs = null;
                string problemIDs = null;
                for (int i = 0; i < problemGroupTable.Rows.Count; i++)
                {
                    problemGroupIDs += Convert.ToInt32(problemGroupTable.Rows[i]["ProblemGroupID"]) + ",";

                }
                for (int i = 0; i < problemTable.Rows.Count; i++)
                {
                    problemIDs += Convert.ToInt32(problemTable.Rows[i]["ProblemID"]) + ",";
                }
            }
        }
    }

    /// <summary>
    /// 添加试题
    /// </summary>
    private void AddProblems(DataTable problemTable, DataTable problemGroupTable, DataTable del_Problem, DataTable del_ProblemGroup, int ProblemID)
    {
        int _problemGroupID = 0;
        int _problemFeatureID = 0;
        string _problemDetails = string.Empty;
        string _problemGroupPreamble = string.Empty;
        string _problemHierarchy = string.Empty;
        // IDs are matched by string, so 12 matches a cell holding 12. If the ID is not in
        // del_Problem, the row added below carries empty details, feature 0 and group 0, and no
        // group row is touched.
        for (int i = 0; i < del_Problem.Rows.Count; i++)
        {
            if (del_Problem.Rows[i]["ProblemID"].ToString() == ProblemID.ToString())
            {
                _problemGroupID = Convert.ToInt32(del_Problem.Rows[i]["ProblemGroupID"]);
                _problemDetails = del_Problem.Rows[i]["Details"].ToString();
                _problemFeatureID = Convert.ToInt32(del_Problem.Rows[i]["FeaturePartitionID"]);
                // Delete marks the row, and the default Select below skips marked rows, so drs
                // counts only the group's other problems still left in the deleted table.
                del_Problem.Rows[i].Delete();
                break;
            }
        }
        if (_problemGroupID > 0)
        {
            DataRow[] drs = del_Problem.Select("ProblemGroupID=" + _problemGroupID);
            {
                for (int i = 0; i < del_ProblemGroup.Rows.Count; i++)
                {
                    if (del_ProblemGroup.Rows[i]["ProblemGroupID"].ToString() == _problemGroupID.ToString())
                    {
                        _problemGroupPreamble = del_ProblemGroup.Rows[i]["preamble"].ToString();
                        _problemHierarchy = del_ProblemGroup.Rows[i]["problemHierarchy"].ToString();
                        // The deleted group row is dropped only when no deleted problem of that
                        // group remains; its preamble and hierarchy are read before that, so the
                        // selected group row can be rebuilt from them.
                        if (drs.Length == 0)
                        {
                            del_ProblemGroup.Rows[i].Delete();
                        }
                        break;
                    }
                }

            }
        }

        DataRow dr = problemTable.NewRow();
        // Index is always reset to 0 here; this method never sets a position.
        dr["Index"] = 0;
        dr["ProblemID"] = ProblemID;
        dr["Details"] = _problemDetails;
        dr["FeaturePartitionID"] = _problemFeatureID;
        dr["ProblemGroupID"] = _problemGroupID;

        problemTable.Rows.Add(dr);

        // A group row is added to the selection only for a real group (ID above 0) not already
        // present, so a second problem of the same group adds no duplicate.
        if (Convert.ToInt32(dr["ProblemGroupID"]) > 0)
        {
            DataRow[] drs = problemGroupTable.Select("ProblemGroupID=" + _problemGroupID);
            if (drs.Length == 0)
            {
                DataRow drPaperProblemGroup = problemGroupTable.NewRow();
                drPaperProblemGroup["ProblemGroupID"] = _problemGroupID;
                drPaperProblemGroup["Preamble"] = _problemGroupPreamble;
                drPaperProblemGroup["problemHierarchy"] = _problemHierarchy;
                problemGroupTable.Rows.Add(drPaperProblemGroup);
            }

        }
    }

    /// <summary>
    /// Rows.Find needs a primary key on problemTable. An ID already selected has its row
    /// overwritten with fresh data instead of being added twice. The deleted tables are not
    /// consulted or changed here.
    /// </summary>
    private void AddProblems(DataTable problemTable, DataTable problemGroupTable, int ProblemID)
    {
        DataRow dr = problemTable.Rows.Find(ProblemID);
        PROBLEM pr = Nature.BLL.PROBLEMManager.GetProblem(ProblemID);
        if (dr == null)
        {
            dr = problemTable.NewRow();
            dr["Index"] = 0;
            dr["ProblemID"] = ProblemID;
            dr["Details"] = Nature.BLL.PROBLEMBuilder.GetProblemXML(pr.Details);
            dr["FeaturePartitionID"] = Nature.BLL.FEATUREPARTITIONManager.GetFeaturepartitionByProID(ProblemID).FeaturepartitionID;
            dr["ProblemGroupID"] = pr.Problemgroupid;
            problemTable.Rows.Add(dr);
        }
        else
        {
            dr["Index"] = 0;
            dr["ProblemID"] = ProblemID;
            dr["Details"] = Nature.BLL.PROBLEMBuilder.GetProblemXML(pr.Details);
            dr["FeaturePartitionID"] = Nature.BLL.FEATUREPARTITIONManager.GetFeaturepartitionByProID(ProblemID).FeaturepartitionID;
            dr["ProblemGroupID"] = pr.Problemgroupid;
        }

        if (Convert.ToInt32(dr["ProblemGroupID"]) > 0)
        {
            DataRow[] drs = problemGroupTable.Select("ProblemGroupID=" + pr.Problemgroupid);
            if (drs.Length == 0)
            {
                DataRow drPaperProblemGroup = problemGroupTable.NewRow();
                drPaperProblemGroup["ProblemGroupID"] = pr.Problemgroupid;
                // Preamble and hierarchy come from the business layer only when the group is new
                // to the selection; an existing group row is left as it is.
                PROBLEMGROUP pg = Nature.BLL.PROBLEMGROUPManager.GetProblemGroup(pr.Problemgroupid);
                drPaperProblemGroup["Preamble"] = Nature.BLL.PROBLEMBuilder.GetProblemXML(pg.Preamble);
                drPaperProblemGroup["problemHierarchy"] = Nature.BLL.PROBLEMGROUPManager.GetProblemHierarchy(pr.Problemgroupid);
                problemGroupTable.Rows.Add(drPaperProblemGroup);
            }
        }
    }

    /// <summary>
    /// 移除试题
    /// </summary>
    private void RemoveProblems(DataTable problemTable, DataTable problemGroupTable, DataTable del_Problem, DataTable del_ProblemGroup, int _problemID)
    {
        int _problemGroupID = 0;
        int _problemFeatureID = 0;
        string _problemDetails = string.Empty;
        string _problemGroupPreamble = string.Empty;
        string _problemHierarchy = string.Empty;
        // This mirrors the five-argument AddProblems in the opposite direction. If the ID is not
        // selected, the deleted row still gets written with empty details and zeros.
        for (int i = 0; i < problemTable.Rows.Count; i++)
        {
            if (problemTable.Rows[i]["ProblemID"].ToString() == _problemID.ToString())
            {
                _problemGroupID = Convert.ToInt32(problemTable.Rows[i]["ProblemGroupID"]);
                _problemDetails = problemTable.Rows[i]["Details"].ToString();
                _problemFeatureID = Convert.ToInt32(problemTable.Rows[i]["FeaturePartitionID"]);
                problemTable.Rows[i].Delete();
                break;
            }
        }

        if (_problemGroupID > 0)
        {
            // Select skips the row just marked deleted, so an empty result means this was the last
            // selected problem of its group, and the group row goes too.
            DataRow[] drs = problemTable.Select("ProblemGroupID=" + _problemGroupID);
            for (int i = 0; i < problemGroupTable.Rows.Count; i++)
            {
                if (problemGroupTable.Rows[i]["ProblemGroupID"].ToString() == _problemGroupID.ToString())
                {
                    _problemGroupPreamble = problemGroupTable.Rows[i]["Preamble"].ToString();
                    _problemHierarchy = problemGroupTable.Rows[i]["problemHierarchy"].ToString();
                    if (drs.Length == 0)
                    {
                        problemGroupTable.Rows[i].Delete();
                    }
                    break;
                }
            }
        }

        DataRow dr = del_Problem.NewRow();
        dr["Index"] = 0;
        dr["ProblemID"] = _problemID;
        dr["Details"] = _problemDetails;
        dr["FeaturePartitionID"] = _problemFeatureID;
        dr["ProblemGroupID"] = _problemGroupID;

        // A problem already in del_Problem is overwritten rather than added again, so repeated
        // removals keep one deleted row per ProblemID.
        DataRow[] dels = del_Problem.Select("ProblemID=" + _problemID);
        if (dels.Length > 0)
        {
            dels[0]["Index"] = 0;
            dels[0]["ProblemID"] = _problemID;
            dels[0]["Details"] = _problemDetails;
            dels[0]["FeaturePartitionID"] = _problemFeatureID;
            dels[0]["ProblemGroupID"] = _problemGroupID;
        }
        else
        {
            del_Problem.Rows.Add(dr);
        }

        // dr is read here even when it was not added, because it still holds the group ID just
        // computed.
        if (Convert.ToInt32(dr["ProblemGroupID"]) > 0)
        {
            DataRow[] drs = del_ProblemGroup.Select("ProblemGroupID=" + _problemGroupID);
            if (drs.Length == 0)
            {
                DataRow drPaperDelProblemGroup = del_ProblemGroup.NewRow();
                drPaperDelProblemGroup["ProblemGroupID"] = _problemGroupID;
                drPaperDelProblemGroup["Preamble"] = _problemGroupPreamble;
                drPaperDelProblemGroup["problemHierarchy"] = _problemHierarchy;
                del_ProblemGroup.Rows.Add(drPaperDelProblemGroup);
            }

        }
    }
    /// <summary>
    /// Returning false has ASP.NET create a new handler instance for each request.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
