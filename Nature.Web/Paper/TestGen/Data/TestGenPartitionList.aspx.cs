/*
 * Builds the question-type table for test generation and writes it to the response as one JSON
 * object. The course XML in session supplies the content IDs, and those IDs are used to query the
 * problem total for each question type. The output is a flat list: a non-leaf summary row, one
 * leaf per question type, and optionally a difficulty header with its own leaves.
 * GetDefaultPartitionList turns the current template's configured rules into preset counts and
 * marks for the leaves, and it collects a message naming any rule that has no usable question
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Nature.Common;
using Nature.Common.Json;
using System.Xml;
using Nature.Model;
using Nature.BLL;
using System.Data;

public partial class Paper_TestGen_Data_TestGenPartitionList : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        string action = Request.Form["action"];
        // Session must hold the course XML; calling ToString on a missing entry throws before
        // anything is written.
        string courseXML = Session[SessionList.courseXML].ToString();
        string contentIDs = string.Empty;

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(courseXML);
        // The XPath is relative to the root element, so it reads the ID attribute of each CONTENT
        // element under each COURSE child. IDs 3 and 7 build "3,7," and the TrimEnd leaves "3,7".
        XmlNodeList nodeList = doc.DocumentElement.SelectNodes("COURSE/CONTENT/@ID");
        for (int i = 0; i < nodeList.Count; i++)
        {
            contentIDs = contentIDs + nodeList.Item(i).Value + ",";
        }
        contentIDs = contentIDs.TrimEnd(',');
        Session["contentIDs_Modify5"] = contentIDs;

        // Each returned row is read below for featurepartitionid, Name and TotalCount; one row
        // becomes one question-type leaf.
        DataTable table = Pro_FeaManager.GetTotalByFeatureID(1, contentIDs, -1);

        List<JsonObject> list = new List<JsonObject>();

        JsonObject root = new JsonObject();
        // The selCount and totalScore set here are placeholders, overwritten once the leaf loop
        // has summed the template presets.
        root.setAttribute("partitionID", -1d);
        root.setAttribute("featureID", (double)1);
        root.setAttribute("partitionName", "<span style='font-weight:600px'>题型/题量</span>");
        root.setAttribute("selCount", 0d);
        root.setAttribute("problemScore", 0d);
        root.setAttribute("totalScore", 0d);
        root.setAttribute("leaf", false);

        int problemTotal = 0;
        // The grand total of available problems is shown on the root row and reused as the
        // difficulty header's total.
        foreach (DataRow row in table.Rows)
        {
            problemTotal += Convert.ToInt32(row["TotalCount"].ToString());
        }
        root.setAttribute("totalCount", (double)problemTotal);

        list.Add(root);

        //变量模板信息
        string curtemid = string.Empty;
        if (Session["BRALELOR_TemplateID"] != null) { curtemid = Session["BRALELOR_TemplateID"].ToString(); }
        string msg = string.Empty;
        List<JsonObject> defaultpart = GetDefaultPartitionList(curtemid, table,out msg);

        int total_count = 0;
        double total_score = 0;

        #region 一级题型

        foreach (DataRow row in table.Rows)
        {
            JsonObject node = new JsonObject();
            int fpid = Convert.ToInt32(row["featurepartitionid"]);
            node.setAttribute("partitionID", (double)fpid);

            // Find returns null when the template has no rule for this partition; the leaf then
            // keeps count 0 and the default per-problem score of 1.
            JsonObject jso_temp = defaultpart.Find(js_temp => Convert.ToInt32(js_temp.getAttribute("fpid")) == fpid);

            int count = 0;
            double pro_score = 1d;
            if (jso_temp != null)
            {
                count = Convert.ToInt32(jso_temp.getAttribute("count"));
                pro_score = Convert.ToDouble(jso_temp.getAttribute("mark"));
                total_count += count;
                // A rule with count 5 and mark 2 adds 5 to the selected count and 10 to the total
                // score.
                total_score += pro_score * count;
            }

            node.setAttribute("featureID", 1d);
            node.setAttribute("partitionName", row["Name"].ToString());
            node.setAttribute("totalCount", (double)Convert.ToInt32(row["TotalCount"].ToString()));
            node.setAttribute("selCount", (double)count);
            node.setAttribute("problemScore", pro_score);
            // Leaves always start with totalScore 0; only the root receives the summed score.
            node.setAttribute("totalScore", 0d);
            node.setAttribute("leaf", true);

            list.Add(node);
        }
        root.setAttribute("selCount", (double)total_count);
        root.setAttribute("totalScore", total_score);

        #endregion

        #region 难度
        //增加难度分行
        string showFeature3 = Request.Form["showFeature3"];
        bool showMode3 = ConfigManager.GetBoolean("Paper_TestGen_ShowFeature3", false);
        // The difficulty section appears only when the config flag is true, and the flag defaults
        // to false.
        if (showMode3)
        {
            JsonObject node_f3 = new JsonObject();
            node_f3.setAttribute("partitionID", -3d);                 
            node_f3.setAttribute("featureID", (double)3);            
            node_f3.setAttribute("partitionName", "难度范围");       
            node_f3.setAttribute("totalCount", (double)problemTotal);
            // Selection and score cells hold display strings instead of numbers, because
            // difficulty rows are not selected directly.
            node_f3.setAttribute("selCount", "&ensp;--&ensp;");
            node_f3.setAttribute("problemScore", "&ensp;--&ensp;");
            node_f3.setAttribute("totalScore", "合计：0");
            node_f3.setAttribute("leaf", false);

            list.Add(node_f3);

            List<FEATUREPARTITION> listpar = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(3);
            // Session must hold courseIDs here, or ToString throws.
            string ids = Session["courseIDs"].ToString();
            DataTable tDifCount = Pro_FeaManager.StatFPProblemCountByCourseIDs(ids, -1);
            foreach (FEATUREPARTITION fpItem in listpar)
            {
                JsonObject node = new JsonObject();
                node.setAttribute("partitionID", (double)fpItem.FeaturepartitionID);
                node.setAttribute("featureID", (double)fpItem.Feature.FeatureID);
                node.setAttribute("partitionName", fpItem.Name + "[" + Math.Round(fpItem.Minimum, 2) + "-" + Math.Round(fpItem.Maximum, 2) + "]"); //显示难度系数
                // The count is taken only when exactly one stat row matches the partition; no
                // match or several matches leave 0.
                DataRow[] rows = tDifCount.Select("FeaturePartitionID=" + fpItem.FeaturepartitionID.ToString());

                int count = 0;
                if(rows.Length==1){
                    count = Convert.ToInt32(rows[0]["Count"]);
                }

                node.setAttribute("totalCount", (double)count);
                node.setAttribute("selCount", "&ensp;--&ensp;");
                node.setAttribute("problemScore", "&ensp;--&ensp;");
                node.setAttribute("totalScore", 0d);
                node.setAttribute("leaf", true);

                list.Add(node);
            }
        }
        #endregion

        JsonObject jso = new JsonObject();

        jso.setAttribute("success", true);
        // totalcount is the number of question-type rows, not the length of the data array, which
        // also holds the summary and difficulty rows.
        jso.setAttribute("totalcount", (double)table.Rows.Count);
        jso.setAttribute("msg", msg);
        jso.setAttribute("data", list.ToArray());

        Response.Write(jso.ToString());

    }


    /// <summary>
    /// 获取默认题型列表
    /// </summary>
    /// <param name="templateid"></param>
    /// <returns></returns>
    List<JsonObject> GetDefaultPartitionList(string templateid, DataTable tablePartitions,out string msg)
    {
        // Rules are stored in config per template, under this prefix followed by the template ID.
        string key = "PaperDesign_Rules_" + templateid;
        string defaultpart = ConfigManager.GetConfig(key);
        msg = "";

        List<JsonObject> list = new List<JsonObject>();

        List<FEATUREPARTITION> temp_fp_list = CacheManager.GetCache_TYPE_PARTITIONS();

        #region 去除模板中缺少的题型
        if (!string.IsNullOrEmpty(defaultpart))
        {
            // The rule text is parsed as a JSON array of objects with fpid (a comma-separated list
            // of alternative partition IDs), count and mark.
            JsonArray jArray = JsonTextParser.ParseText(defaultpart) as JsonArray;
            foreach (JsonObject j in jArray.Items)
            {
                    string fpids = Util.GetString(j.getAttribute("fpid"));
                    string fid = Util.GetString(j.getAttribute("fid"));
                    int count = Convert.ToInt32(j.getAttribute("count"));
                    double mark = Convert.ToDouble(j.getAttribute("mark"));

                    string[] arr_fpid = fpids.Split(',');
                    int bestfpid = 0;
                    int bestcount = 0;
                    // The loop picks the alternative with the most available problems. For "12,15"
                    // with totals 4 and 9 it picks 15. Because the test is strict, ties keep the
                    // earlier ID, and an ID that is absent from the table or has a total of 0 is
                    // never chosen.
                    foreach (string sfpid in arr_fpid)
                    {
                        DataRow[] rows = tablePartitions.Select("featurepartitionid=" + sfpid);
                        if (rows.Length > 0)
                        {
                            int tempcount = Convert.ToInt32(rows[0]["TotalCount"]);
                            int tempfpid = Convert.ToInt32(rows[0]["featurepartitionid"]);
                            if (tempcount > bestcount)
                            {
                                bestcount = tempcount;
                                bestfpid = tempfpid;
                            }
                        }
                    }

                    JsonObject temp_json = new JsonObject();

                    // A rule with no chosen partition adds no preset and instead appends a line to
                    // msg.
                    if (bestfpid > 0)
                    {
                        temp_json.setAttribute("fpid", (double)bestfpid);
                        temp_json.setAttribute("count", (double)count);
                        temp_json.setAttribute("mark", mark);
                        list.Add(temp_json);
                    }
                    else
                    {
                        // The first listed ID must exist in the cached partitions, because Name is
                        // read from the result without a null check.
                        FEATUREPARTITION temp_fp = temp_fp_list.Find(fp_t => fp_t.FeaturepartitionID == Convert.ToInt32(arr_fpid[0]));
                        string temp_fp_name = temp_fp.Name;
                        // Partition 45 is named with this fixed text in the message instead of its
                        // cached name.
                        if (temp_fp.FeaturepartitionID == 45) { temp_fp_name = "分析论述类"; }
                        msg += "缺少" + temp_fp_name + "；<br>";
                    }
            }
        }
        #endregion

        return list;
    }
}
