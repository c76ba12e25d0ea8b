/*
 * Builds an Excel score sheet for every examinee of one paper, saves it under the configured
 * ServerPath in an "export" folder, and returns the saved file's full path.
 * ExportExamScoreSheet_Filed fixes the column keys from a JSON array and maps each key to a
 * Chinese header, adding the paper's branch-group user detail fields as "field_<id>" titles. It
 * then reads the student score table, looks up user display fields for all students in one call,
 * and writes one row per student. For each row, GetScoreAndStatus is computed once before the cell
 * loop, and several columns read their values from its four-slot array by index.
 */
using System;
using System.Collections.Generic;
using Nature.Common;
using Nature.Common.Json;
using System.IO;
using Nature.DAL.Util;
using System.Data;
using Nature.Common.Export;
using System.Data.Common;
using System.Text.RegularExpressions;
using Nature.Model;

namespace Nature.BLL.Export
{
    public class ExamScoreSheetCreator
    {
        public static string ExportExamScoreSheet(int paperID, Dictionary<string, string> options, Dictionary<string, string> paramDic)
        {

            return string.Empty;
        }

        public static string ExportExamScoreSheet_Filed(int paperID)
        {
            #region 加载默认导出字段
            // fieldsJson starts empty, so the default column list below is the one parsed.
            string fieldsJson = string.Empty;
            if (string.IsNullOrEmpty(fieldsJson))
            {
                fieldsJson = "[\"userName\",\"trueName\",\"userCode\",\"groupNames\",\"getScore\",\"lastScore\",\"isPass\",\"status\",\"arrangeName\",\"usedTime\",\"curPosition\",\"loginTime\",\"postTime\"]";
            }

            // "getScore" becomes two columns, and the key must be followed by a comma to match.
            // The default list turns into …,"groupNames","maxScore","firstScore","lastScore",… so
            // the final score comes before the first-attempt score.
            fieldsJson = fieldsJson.Replace("\"getScore\",", "\"maxScore\",\"firstScore\",");
            // "IP" has no entry in fieldTitles, so its header text stays "IP".
            fieldsJson = fieldsJson.Replace("\"curPosition\",", "\"curPosition\",\"IP\",");

            var fieldJsonArray = JsonTextParser.ParseText(fieldsJson) as JsonArray;

            // Maps column keys to header text; a key with no entry keeps the key itself as its
            // header (see the lookup at 682). Dictionary.Add throws on a duplicate key.
            Dictionary<string, string> fieldTitles = new Dictionary<string, string>();
            fieldTitles.Add("userName", "登录名");
            fieldTitles.Add("trueName", "真实姓名");
            fieldTitles.Add("userCode", "学号");
            fieldTitles.Add("groupNames", "用户组");
            fieldTitles.Add("maxScore", "最终成绩");
            fieldTitles.Add("firstScore", "首次成绩");
            fieldTitles.Add("lastScore", "补考成绩");
            fieldTitles.Add("isPass", "是否及格");
            fieldTitles.Add("status", "考试状态");
            fieldTitles.Add("arrangeName", "批次名称");
            fieldTitles.Add("usedTime", "答题时长");
            fieldTitles.Add("loginTime", "登录时间");
            fieldTitles.Add("postTime", "提交时间");
            fieldTitles.Add("curPosition", "座位IP");
            #endregion

            #region 取得用户属性说明
            string sqlStr = "select BranchGroupID from paper where paperid=@paperid";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[]
            {
                db.MakeInParam("paperid",paperID)
            };
            // The paper's BranchGroupID picks which user detail fields exist, with 0 passed to
            // DB2Value as the fallback value.
            int branchGroupID = Convert.ToInt32(DBUtil.DB2Value(db.ExecuteScalar(sqlStr, parms), 0));


            // Each detail field is titled under "field_" + FieldID, the same key the row loop uses
            // to read that field's column from the user display row. Two fields with the same
            // FieldID would make Add throw.
            List<UserDetailFields> detailFields = UserDetailsManager.GetUserDetailFieldsByBranchGroupID(branchGroupID);
            foreach (UserDetailFields item in detailFields)
            {
                int id = item.FieldID;
                fieldTitles.Add("field_" + id, item.Name);
            }
            #endregion

            #region 第一行,标头行
            // Headers follow the JSON order and skip empty keys, which is the same order and skip
            // rule the row loop uses for cells.
            List<string> headers = new List<string>();
            foreach (var item in fieldJsonArray.Items)
            {
                var field = item.ToString();
                if (!string.IsNullOrEmpty(field))
                {
                    string fieldTitle = field;
                    if (fieldTitles.ContainsKey(field))
                    {
                        fieldTitle = fieldTitles[field];
                    }

                    headers.Add(fieldTitle);
                }
            }
            #endregion

            Logger.Log(Logger.LEVEL.INFORM, "ExportPaperStudentList.aspx", "调试paperID:" + paperID);
            // 读取数据
            Dictionary<string, string> paramDic = new Dictionary<string, string>();
            // Rows come back ordered by userid ascending, with no extra filters in paramDic.
            DataTable dt = ScoreAdminMessage.QueryPaperStudentScoreTable_Filed(paperID, "userid", "asc", paramDic);
            var checkPaperInfo = PaperManager.GetPaper(paperID);

            // passScore stays 0 when there are no rows; otherwise it is the paper's PassingScore,
            // and GetScoreAndStatus compares scores against it.
            decimal passScore = 0;
            if (dt.Rows.Count > 0)
            {
                passScore = checkPaperInfo.PassingScore;
            }

            // All student IDs are collected first so display fields are fetched in one batch
            // instead of once per row.
            List<int> studentIDs = new List<int>();
            foreach (DataRow item in dt.Rows)
            {
                studentIDs.Add(Convert.ToInt32(item["StudentUserID"]));
            }
            var userFields = USERManager.GetUserDisplayFieldsByUserIDs(studentIDs);
            #region 行数据
            ExcelBuilder xls = new ExcelBuilder();
            xls.InsertSheet("成绩单");
            xls.InsertRow(headers.ToArray());
            foreach (DataRow item in dt.Rows)
            {
                string field = string.Empty;
                object cellValue = string.Empty;
                List<object> fieldValues = new List<object>();

                // userFields is filtered with a DataTable expression such as "UserID=15", and only
                // the first match is read below.
                var userRows = userFields.Select("UserID=" + item["StudentUserID"].ToString());

                //先计算分数和状态
                var scoreAndStatus = GetScoreAndStatus(item, passScore);

                // A key that names a column of dt is handled in the first branch, even when a
                // named branch further down exists for that key. The later branches only handle
                // keys with no such column.
                foreach (var fieldItem in fieldJsonArray.Items)
                {
                    field = fieldItem.ToString();
                    if (!string.IsNullOrEmpty(field))
                    {
                        if (dt.Columns.Contains(field))
                        {

                            // The retake score comes from GetScoreAndStatus slot 1, not from the
                            // dt column. Numeric text such as "72.00" or "-3" becomes a decimal so
                            // Excel stores a number. Text that does not match, such as the empty
                            // string left by branches that never set slot 1, stays as text.
                            if (field.Trim().Equals("lastScore", StringComparison.CurrentCultureIgnoreCase))
                            {

                                // 特殊处理多科主观题补考分数

                                var scoreStr = scoreAndStatus[1].ToString();
                                string reg = @"((^[0]|^-[0]{1})|(^[1-9][0-9]*|^-[1-9][0-9]*))([.]{1}[0-9]*){0,1}$";
                                if (Regex.IsMatch(scoreStr, reg))
                                {
                                    cellValue = Convert.ToDecimal(scoreStr);
                                }
                                else
                                {
                                    cellValue = scoreStr;
                                }

                            }
                            else if (field.Trim().Equals("firstScore", StringComparison.CurrentCultureIgnoreCase) || field.Trim().Equals("maxScore", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // 特殊处理公式成绩字段
                                cellValue = DBUtil.DB2Value(item[field], string.Empty).ToString();
                                string reg = @"((^[0]|^-[0]{1})|(^[1-9][0-9]*|^-[1-9][0-9]*))([.]{1}[0-9]*){0,1}$";
                                if (Regex.IsMatch(cellValue.ToString(), reg))
                                {
                                    cellValue = Convert.ToDecimal(cellValue);
                                }
                            }
                            else if ("userName".Equals(field) || "userCode".Equals(field))
                            {
                                // 过滤掉账号和学号中的组织信息
                                cellValue = USERManager.RemoveBranchCodePrefix(DBUtil.DB2Value(item[field], string.Empty).ToString());
                            }
                            else
                            {
                                cellValue = DBUtil.DB2Value(item[field], string.Empty).ToString();
                            }
                            fieldValues.Add(cellValue);


                        }
                        else if (field.Trim().Contains("groupNames"))
                        {
                            // Group names are built from the user row's groupIDs value. The key
                            // check uses Contains, so any key containing "groupNames" that is not
                            // a dt column lands here.
                            if (userRows.Length > 0)
                            {
                                cellValue = GROUPUSERManager.GetGroupNames(DBUtil.DB2Value(userRows[0]["groupIDs"], "").ToString(), true);
                            }

                            fieldValues.Add(cellValue);
                        }
                        else if (field.Trim() == "arrangeName")
                        {
                            cellValue = DBUtil.DB2Value(item["TestArrangeName"], string.Empty).ToString();
                            fieldValues.Add(cellValue);
                        }
                        else if (field.Trim() == "usedTime")
                        {
                            // 用时格式特殊处理
                            TimeSpan ts = TimeSpan.FromSeconds(Convert.ToInt32(DBUtil.DB2Value(item["TimeSpell"], 0)));
                            fieldValues.Add(Util.SecToTime(Convert.ToInt32(ts.TotalSeconds)));
                        }
                        else if (field.Trim() == "status")
                        {
                            // 考试状态特殊处理
                            fieldValues.Add(scoreAndStatus[2].ToString());
                        }
                        else if (field.Trim() == "loginTime")
                        {
                            // 登录时间
                            fieldValues.Add(DBUtil.DB2Value(item["LoginTime"], "").ToString());
                        }
                        else if (field.Trim() == "postTime")
                        {
                            // 提交时间
                            fieldValues.Add(DBUtil.DB2Value(item["CommitTime"], "").ToString());
                        }
                        else if (field.Trim().Contains("field_"))
                        {
                            //用户信息的支持
                            if (userRows.Length > 0)
                            {
                                // Reads the column named by the key itself, such as "field_7",
                                // from the first matching user display row.
                                cellValue = Convert.ToString(DBUtil.DB2Value(userRows[0][field], string.Empty));
                            }
                            fieldValues.Add(cellValue);
                        }
                        else if (field.Trim() == "isPass")
                        {
                            // 是否及格特殊处理
                            cellValue = Convert.ToBoolean(scoreAndStatus[3]) ? "及格" : "不及格";
                            fieldValues.Add(cellValue);

                        }
                    }
                }

                // The row is added even if fieldValues is empty.
                xls.InsertRow(fieldValues.ToArray());


            }
            #endregion

            //下载word文件名
            string fileName = ExportUtil.FilterFileName(PaperManager.GetPaper(paperID).Name) + "_成绩单.xlsx";
            string exportDir = ConfigManager.GetConfig("ServerPath") + "\\export";
            // Creates the export folder on first use, so SaveAs has a folder to write into.
            if (!Directory.Exists(exportDir))
            {
                Directory.CreateDirectory(exportDir);
            }

            xls.SaveAs(exportDir, fileName, false);
            return Path.Combine(exportDir, fileName);
        }

        /// <summary>
        /// Returns four slots: [0] display score, [1] retake score, [2] status text, [3] pass flag.
        /// Their defaults are "", "", "" and false, and any slot a branch does not set keeps its
        /// default.
        /// </summary>
        private static object[] GetScoreAndStatus(DataRow dr, decimal passScore)
        {
            List<object> result = new List<object>();
            result.Add("");
            result.Add("");
            result.Add("");
            result.Add(false);

            // The PluginName setting chooses between the XT3 plugin rules and the two general rule
            // sets below.
            string pluginName = ConfigManager.GetConfig("PluginName");

            // 测试次数
            int testTimes = Convert.ToInt32(DBUtil.DB2Value(dr["examtimes"], 0));

            // Missing scores count as 0, so a null score compares below any positive passScore.
            decimal firstScore = Convert.ToDecimal(DBUtil.DB2Value(dr["firstScore"], 0));
            decimal lastScore = Convert.ToDecimal(DBUtil.DB2Value(dr["lastScore"], 0));
            decimal maxScore = Convert.ToDecimal(DBUtil.DB2Value(dr["maxScore"], 0));

            // 特殊插件的成绩与及格判断逻辑
            if ("Nature.Plugin.XT3Plugin".Equals(pluginName))
            {


                #region 成绩显示逻辑

                // With the XT3 plugin, the retake score sits in slot 1 and passing is judged on
                // lastScore. For example, with passScore 60, first 50, last 65 and max 65 over 2
                // attempts, the slots are [65, 65, "补考", true].
                if (testTimes > 1)
                {
                    result[0] = Math.Round(maxScore, 2);
                    result[1] = Math.Round(lastScore, 2);
                    result[2] = "补考";
                    result[3] = lastScore >= passScore;
                }
                else if (testTimes == 1)
                {
                    result[0] = Math.Round(firstScore, 2);
                    result[3] = lastScore >= passScore;
                    result[2] = "正常";
                }
                else if (testTimes == 0)
                {
                    // With no attempts, a positive Timespell means the exam is in progress; zero
                    // means the student was absent. Status text in this branch has no markup.
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Timespell"], 0)) > 0)
                    {
                        result[0] = "";
                        result[2] = "考试中";
                    }
                    else
                    {
                        result[0] = "";
                        result[2] = "缺考";
                    }
                }

                #endregion
            }
            else if (ConfigManager.Convert2Boolean(ConfigManager.GetConfig("ScoreAdmin_IsShowRepeatScore"), true))
            {
                #region 成绩显示逻辑

                // For example, with first 50, max 72, passScore 60 and Scored 1, the slots are
                // [50, 72, blue 补考, true]. With Scored 0 the status becomes red 未批改; any other
                // Scored value keeps the plain 补考.
                if (testTimes > 1)
                {
                    result[0] = Math.Round(firstScore, 2);
                    result[1] = Math.Round(maxScore, 2);
                    result[2] = "补考";
                    result[3] = maxScore >= passScore;
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                    {
                        result[2] = "<span style='color:blue'>补考</span>";
                    }
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                    {
                        result[2] = "<span style='color:red'>未批改</span>";
                    }
                }
                else if (testTimes == 1)
                {
                    // With a single attempt, slot 1 stays empty, and passing uses maxScore.
                    result[0] = Math.Round(firstScore, 2);
                    result[2] = "正常";
                    result[3] = maxScore >= passScore;
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                    {
                        result[2] = "<span style='color:green'>正常</span>";
                    }
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                    {
                        result[2] = "<span style='color:red'>未批改</span>";
                    }
                }
                else if (testTimes == 0)
                {
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Timespell"], 0)) > 0)
                    {
                        result[0] = "";
                        result[2] = "考试中";
                    }
                    else
                    {
                        result[0] = "";
                        result[2] = "<span style='color:gray'>缺考</span>";
                    }
                }

                #endregion
            }
            else
            {
                #region 成绩显示逻辑
                // In this rule set, slot 0 holds maxScore and slot 1 is never set, so the
                // lastScore cell ends up empty.
                if (testTimes > 1)
                {
                    result[0] = Math.Round(maxScore, 2);
                    result[2] = "补考";
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                    {
                        result[2] = "<span style='color:blue'>补考</span>";
                    }
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                    {
                        result[2] = "<span style='color:red'>未批改</span>";
                    }
                    result[3] = maxScore >= passScore;
                }
                else if (testTimes == 1)
                {

                    result[0] = Math.Round(firstScore, 2);
                    result[2] = "正常";
                    result[3] = maxScore >= passScore;
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                    {
                        result[2] = "<span style='color:green'>正常</span>";
                    }
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                    {
                        result[2] = "<span style='color:red'>未批改</span>";
                    }

                }
                else if (testTimes == 0)
                {
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Timespell"], 0)) > 0)
                    {
                        result[0] = "";
                        result[2] = "考试中";
                    }
                    else
                    {
                        result[0] = "";
                        result[2] = "<span style='color:gray'>缺考</span>";
                    }
                }


                #endregion
            }

            // CommitStatus 2 replaces the status under every rule set with 作弊, adding "：" and the
            // ForceReason when one is given. Scores and the pass flag are left as computed; a
            // DBNull reason converts to an empty string, which gives plain 作弊.
            if (Convert.ToInt32(DBUtil.DB2Value(dr["CommitStatus"], 0)) == 2)
            {
                string status = "作弊";
                if (!string.IsNullOrEmpty(dr["ForceReason"].ToString()))
                {
                    status += "："+dr["ForceReason"].ToString();
                }
                result[2] = status;
            }

            return result.ToArray();

        }
    }
}
