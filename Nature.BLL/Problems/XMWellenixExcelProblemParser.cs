/*
 * Reads one worksheet of an Excel workbook into a DataTable, checks each row and converts it into
 * a PROBLEMBuilder, then stores the converted problems in the question bank. The file name is
 * fixed at construction; setting SheetName through SetConfig reads the sheet and parses it at
 * once, and Parse can run again after RawTable is edited. Parse fills builders and featureValues,
 * both keyed by the row's RawID. ImportProblems consumes them and looks each row up again in
 * RawTable for its chapter, so RawTable must keep its rows between the two calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.SessionState;
using Aspose.Cells;
using Nature.Common;
using Nature.Model;

namespace Nature.BLL.Problems
{
    /// <summary>
    /// Excel 试题导入（wellenix）：工作表第一行为列名，其后每行一道题，列为 题型、题干、选项A、选项B…、答案、解析、分值、章节
    /// （题型、题干、答案必须有）。题型按名称对应题库的题型；RawTable 中有错的行改正后可重新 Parse。
    /// </summary>
    public class XMWellenixExcelProblemParser : BaseProblemParser
    {
        /// <summary>
        /// 工作表的原始内容，列同工作表的第一行；行号（RawID）从 1 起
        /// </summary>
        public DataTable RawTable = new DataTable();

        /// <summary>
        /// Holds FileName from the constructor and whatever SetConfig stores; ImportProblems reads
        /// CourseID with the indexer, which throws KeyNotFoundException if it was never set.
        /// </summary>
        private Dictionary<string, Object> Config = new Dictionary<string, object>();
        //解析出的试题：RawID - 试题
        private List<KeyValuePair<int, PROBLEMBuilder>> builders = new List<KeyValuePair<int, PROBLEMBuilder>>();
        //RawID - 指标值（1 题型，2 分值）
        private Dictionary<int, Dictionary<int, double>> featureValues = new Dictionary<int, Dictionary<int, double>>();

        public XMWellenixExcelProblemParser(string fileName)
            : base()
        {
            Config.Add("FileName", fileName);
        }

        /// <summary>
        /// 设置：SheetName（设置后读取该工作表并解析）、CourseID、TempPath
        /// </summary>
        public void SetConfig(string key, Object value)
        {
            // The value is stored before reading so ReadWorkSheet sees the new sheet name; any
            // other key only updates Config.
            Config[key] = value;
            if ("SheetName".Equals(key))
            {
                ReadWorkSheet();
                Parse();
            }
        }

        private void ReadWorkSheet()
        {
            // Opens the workbook again on every call and looks the sheet up by name.
            Workbook workbook = new Workbook(Config["FileName"].ToString());
            Worksheet sheet = workbook.Worksheets[Config["SheetName"].ToString()];
            RawTable = new DataTable();
            for (int j = 0; j <= sheet.Cells.MaxDataColumn; j++)
            {
                object head = sheet.Cells[0, j].Value;
                // Blank headers become F plus the 1-based column number, and a repeated header
                // gets _ plus that number, e.g. a second 答案 in column 7 becomes 答案_7, so DataTable
                // receives distinct names.
                string name = head == null || string.IsNullOrEmpty(head.ToString().Trim()) ? "F" + (j + 1) : head.ToString().Trim();
                RawTable.Columns.Add(RawTable.Columns.Contains(name) ? name + "_" + (j + 1) : name);
            }
            // Sheet row 0 is the header, so sheet row i lands at RawTable index i-1 and gets RawID
            // i in Parse.
            for (int i = 1; i <= sheet.Cells.MaxDataRow; i++)
            {
                DataRow row = RawTable.NewRow();
                for (int j = 0; j < RawTable.Columns.Count; j++)
                {
                    // HtmlString keeps cell formatting as HTML; Html() later strips its FONT tags.
                    row[j] = sheet.Cells[i, j].HtmlString;
                }
                RawTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// 解析 RawTable 的每一行，错误按行号记入 Errors（0 为表头）；没有错误返回 true
        /// </summary>
        public override bool Parse()
        {
            // Each run starts empty, so parsing again after edits replaces all earlier results.
            Errors.Clear();
            builders.Clear();
            featureValues.Clear();
            foreach (string column in new string[] { "题型", "题干", "答案" })
            {
                if (!RawTable.Columns.Contains(column))
                {
                    AppendError(0, "缺少【" + column + "】列!");
                }
            }
            // Missing required columns are reported on row 0 and stop parsing before any row is
            // read.
            if (Errors.Count > 0)
            {
                return false;
            }
            TextSettings settings = TextSettings.GetDefaultTextSettings();
            for (int i = 0; i < RawTable.Rows.Count; i++)
            {
                int rawID = i + 1;
                DataRow row = RawTable.Rows[i];
                string typeName = Text(row, "题型");
                string main = Html(row, "题干");
                // A row with neither a type nor a stem counts as blank and is skipped without an
                // error.
                if (string.IsNullOrEmpty(typeName) && string.IsNullOrEmpty(main))
                {
                    continue;
                }
                // An empty or unknown type leaves nothing to build on, so the row is reported and
                // left out of builders; the other row errors below are recorded, but the row is
                // still kept.
                FEATUREPARTITION fp = string.IsNullOrEmpty(typeName) ? null : FEATUREPARTITIONManager.GetFeaturePartitons(typeName);
                if (fp == null)
                {
                    AppendError(rawID, "未知题型：" + typeName);
                    continue;
                }
                if (string.IsNullOrEmpty(main))
                {
                    AppendError(rawID, "题干不能为空");
                }
                PROBLEMBuilder pb = new PROBLEMBuilder();
                pb.TypePartitionID = fp.FeaturepartitionID;
                pb.Main = main;
                // Collects 选项A, 选项B and so on until the first missing column; empty cells are
                // skipped, so if 选项A is empty and 选项B filled, B's text becomes the first option.
                for (char c = 'A'; RawTable.Columns.Contains("选项" + c); c++)
                {
                    string sub = Html(row, "选项" + c);
                    if (!string.IsNullOrEmpty(sub))
                    {
                        pb.Subs.Add(sub);
                    }
                }
                int basicType = pb.Ext.BasicType;
                // Single and multiple choice need at least two options unless the type defines
                // fixed choices.
                if ((basicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || basicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC) && pb.Subs.Count < 2 && string.IsNullOrEmpty(pb.Ext.Definechoices))
                {
                    AppendError(rawID, "题目至少要有两个备选项！");
                }
                string answer = Text(row, "答案");
                List<string> keyErrors = new List<string>();
                if (string.IsNullOrEmpty(answer))
                {
                    keyErrors.Add("答案不能为空");
                }
                else
                {
                    // The letter range comes from the type's fixed option count when set, else
                    // from the options found; e.g. three options allow A to C.
                    int limit = pb.Ext.Numchoices != 0 ? pb.Ext.Numchoices : pb.Subs.Count;
                    string key = TextLoader.ConvertKey(answer, basicType, limit, main, settings, keyErrors);
                    // Types 2, 3, 4, 5 and 7 take the converted key; any other type keeps the
                    // answer cell's HTML unchanged.
                    pb.Keys = new List<string> { Array.IndexOf(new int[] { 2, 3, 4, 5, 7 }, basicType) < 0 ? Html(row, "答案") : key };
                }
                foreach (string error in keyErrors)
                {
                    AppendError(rawID, error);
                }
                pb.Description = Html(row, "解析");

                Dictionary<int, double> values = new Dictionary<int, double>();
                values[1] = fp.Minimum;
                double point;
                // Feature 1 is the type partition's Minimum and feature 2 the points, which
                // default to 1 when 分值 is empty, missing or not a number.
                values[2] = double.TryParse(Text(row, "分值"), out point) ? point : 1;
                featureValues[rawID] = values;
                builders.Add(new KeyValuePair<int, PROBLEMBuilder>(rawID, pb));
            }
            return Errors.Count == 0;
        }

        /// <summary>
        /// 把解析出的试题加入题库（课程为 Config 的 CourseID），按“章节”列或导入目标章节关联章节；
        /// 进度记在 session 的 TotalProblems、ReadProblems。返回新试题的编号
        /// </summary>
        public List<int> ImportProblems(HttpSessionState session)
        {
            List<int> ids = new List<int>();
            int courseID = Convert.ToInt32(Config["CourseID"]);
            int userID = Convert.ToInt32(session["LoginUserID"]);
            int targetContentID;
            // Prefers Target_ContentID and falls back to CurContentID; if neither parses, the
            // default chapter is 0 and only a matched 章节 cell links a chapter.
            int.TryParse(Convert.ToString(session["Target_ContentID"] ?? session["CurContentID"]), out targetContentID);
            // The total is written before the loop and ReadProblems after each saved problem, so
            // the session shows progress while the import runs.
            session["TotalProblems"] = builders.Count;
            int read = 0;
            foreach (KeyValuePair<int, PROBLEMBuilder> pair in builders)
            {
                PROBLEMBuilder pb = pair.Value;
                PROBLEM problem = new PROBLEM();
                problem.Details = pb.BuildProblemJson().ToString();
                problem.Scripts = string.Empty;
                problem.CreateID = userID;
                problem.CourseID = courseID;
                int problemID = PROBLEMManager.AddProblem(problem);
                ids.Add(problemID);

                int contentID = targetContentID;
                // RawID minus one recovers the RawTable row, e.g. RawID 5 reads Rows[4].
                string contentPath = RawTable.Columns.Contains("章节") ? Text(RawTable.Rows[pair.Key - 1], "章节") : string.Empty;
                int foundID;
                string foundName;
                // A chapter path found in the course overrides the default chapter; a path that is
                // not found keeps the default.
                if (!string.IsNullOrEmpty(contentPath) && ExcelLoad.FindContentFromCourse(courseID, contentPath, out foundID, out foundName, true))
                {
                    contentID = foundID;
                }
                if (contentID > 0)
                {
                    Pro_ConManager.AddProblemContents(problemID, contentID);
                }
                foreach (KeyValuePair<int, double> value in featureValues[pair.Key])
                {
                    // Saves the type and points values collected for this row in Parse.
                    Pro_FeaManager.SaveProblemFeature(problemID, value.Key, -1, value.Value);
                }
                read++;
                session["ReadProblems"] = read;
            }
            Logger.Log(Logger.LEVEL.INFO, "XMWellenixExcelProblemParser.ImportProblems", "导入" + ids.Count + "道试题到课程" + courseID);
            return ids;
        }

        //单元格的 html（去掉 font 标记）
        private string Html(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column))
            {
                return string.Empty;
            }
            // Removes opening and closing FONT tags, ignoring case and across line breaks, before
            // TrimHtml; an absent column yields an empty string.
            return PROBLEMBuilder.TrimHtml(System.Text.RegularExpressions.Regex.Replace(Convert.ToString(row[column]), @"(?is)</?FONT[^>]*>", ""));
        }

        //单元格的文字
        private string Text(DataRow row, string column)
        {
            // Plain trimmed text of the same cell, used for type, answer, points and chapter.
            return PROBLEMLoader.NoHTML(Html(row, column)).Trim();
        }
    }
}
