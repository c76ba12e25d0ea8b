/*
 * Reads one named worksheet of an Excel workbook through Aspose.Cells and turns its rows into
 * question objects for a vote paper, which it saves to the data layer. The calls must come in
 * order: construct with the file name, call SetConfig("SheetName", …) so that ReadWorkSheet fills
 * RawTable and HeadList, call Parse to group rows into BuildingProblem items with options, option
 * scores, images and jump links, then call ImportToPaper. ImportToPaper writes those items into
 * paper XML and stores a paper design, a paper, a test setting and an arrangement. The steps share
 * state through the Config dictionary, RawTable, HeadList and the inherited Problems and Errors
 * collections.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Collections.Generic;
using Nature.DAL;
using Nature.DAL.Util;
using Nature.Common;
using Nature.Common.Json;
using Nature.Model;
using Nature.Model.Test;
using Nature.Model.Problems;
using System.Web.SessionState;
using System.Text.RegularExpressions;
using System.Linq;
using System.Web;
using Aspose.Cells;

namespace Nature.BLL.Problems
{
    /// <summary>
    /// The Problems, Errors and Groups collections and AppendError used below come from
    /// BaseProblemParser, so their contents carry over between Parse and ImportToPaper on the same
    /// instance.
    /// </summary>
    public class VoteProblemsExcelParser : BaseProblemParser
    {
        /// <summary>
        /// Holds one row per sheet row below the header, with the seven fixed text columns filled
        /// in ReadWorkSheet. It starts empty and is replaced each time the sheet is read.
        /// </summary>
        public DataTable RawTable = new DataTable();
        /// <summary>
        /// Maps a partition id to the exact 题型 text a row must contain. GetMapPartition searches it
        /// by value, and ImportToPaper reads it back to write FeaturePartitionName.
        /// </summary>
        public Dictionary<int, string> Dic_DefaultVotePartitionName = new Dictionary<int, string>();
        /// <summary>
        /// Default EXT XML per partition id, wrapped in a PartitionExt during Parse. It has an
        /// entry for each key in Dic_DefaultVotePartitionName, so the lookup by a partition id from
        /// GetMapPartition cannot miss.
        /// </summary>
        public Dictionary<int, string> Dic_DefaultVotePartitionExt = new Dictionary<int, string>();
        public string ColumnNames = "";

        /// <summary>
        /// Carries FileName, SheetName and the Col_Image index found in the header, plus
        /// caller-supplied keys used later: TempPath in Parse, and PaperName, UserID and CourseID
        /// in ImportToPaper.
        /// </summary>
        private Dictionary<string, Object> Config = new Dictionary<string, object>();
        /// <summary>
        /// Header texts of the sheet by column index, as read in ReadWorkSheet. It stays null until
        /// a sheet has been read, and Parse skips its header checks in that case.
        /// </summary>
        private List<string> HeadList = null;

        public VoteProblemsExcelParser(string fileName)
            : base()
        {
            Dic_DefaultVotePartitionName.Add(-4, "单选");
            Dic_DefaultVotePartitionName.Add(-5, "多选");
            Dic_DefaultVotePartitionName.Add(-3, "填空");
            Dic_DefaultVotePartitionName.Add(-2, "是非");
            Dic_DefaultVotePartitionName.Add(-1, "问答");
            Dic_DefaultVotePartitionName.Add(-6, "组单选");
            Dic_DefaultVotePartitionName.Add(-7, "投票");
            Dic_DefaultVotePartitionName.Add(-12, "打分题");

            Dic_DefaultVotePartitionExt.Add(-4, @"<EXT><GROUP TYPE=""BOOL"">false</GROUP><SERIAL TYPE=""BOOL"">true</SERIAL><RANDOM TYPE=""BOOL"">false</RANDOM><SHAREGROUP TYPE=""BOOL"">false</SHAREGROUP><SEL TYPE=""INTEGER"">0</SEL><BASICTYPE TYPE=""INTEGER"">4</BASICTYPE><NUMCHOICES TYPE=""INTEGER"">0</NUMCHOICES><NUMSEL TYPE=""INTEGER"">0</NUMSEL><DEFINECHOICES TYPE=""STRING""></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER"">0</LOWDEDUCT><UPDEDUCT TYPE=""INTEGER"">0</UPDEDUCT><HELP TYPE=""STRING""></HELP></EXT>");
            Dic_DefaultVotePartitionExt.Add(-5, "<EXT><GROUP TYPE=\"BOOL\">false</GROUP><SERIAL TYPE=\"BOOL\">true</SERIAL><RANDOM TYPE=\"BOOL\">false</RANDOM><SHAREGROUP TYPE=\"BOOL\">false</SHAREGROUP><SEL TYPE=\"INTEGER\">0</SEL><BASICTYPE TYPE=\"INTEGER\">5</BASICTYPE><NUMCHOICES TYPE=\"INTEGER\">0</NUMCHOICES><NUMSEL TYPE=\"INTEGER\">0</NUMSEL><DEFINECHOICES TYPE=\"STRING\"></DEFINECHOICES><LOWDEDUCT TYPE=\"INTEGER\">100</LOWDEDUCT><UPDEDUCT TYPE=\"INTEGER\">100</UPDEDUCT><HELP TYPE=\"STRING\">每题可有一项或多项正确,多选或少选均不得分</HELP></EXT>");
            Dic_DefaultVotePartitionExt.Add(-2, @"<EXT><GROUP TYPE=""BOOL"">false</GROUP><SERIAL TYPE=""BOOL"">true</SERIAL><RANDOM TYPE=""BOOL"">false</RANDOM><SHAREGROUP TYPE=""BOOL"">false</SHAREGROUP><SEL TYPE=""INTEGER"">0</SEL><BASICTYPE TYPE=""INTEGER"">2</BASICTYPE><NUMCHOICES TYPE=""INTEGER"">0</NUMCHOICES><NUMSEL TYPE=""INTEGER"">0</NUMSEL><DEFINECHOICES TYPE=""STRING""></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER"">0</LOWDEDUCT><UPDEDUCT TYPE=""INTEGER"">0</UPDEDUCT><HELP TYPE=""STRING"">判断下列说法正确与否,（纸答卷正确用√错误用×表示）</HELP></EXT>");
            Dic_DefaultVotePartitionExt.Add(-3, @"<EXT><GROUP TYPE=""BOOL"">false</GROUP><SERIAL TYPE=""BOOL"">true</SERIAL><RANDOM TYPE=""BOOL"">false</RANDOM><SHAREGROUP TYPE=""BOOL"">false</SHAREGROUP><SEL TYPE=""INTEGER"">0</SEL><BASICTYPE TYPE=""INTEGER"">3</BASICTYPE><NUMCHOICES TYPE=""INTEGER"">0</NUMCHOICES><NUMSEL TYPE=""INTEGER"">0</NUMSEL><DEFINECHOICES TYPE=""STRING""></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER"">0</LOWDEDUCT><UPDEDUCT TYPE=""INTEGER"">0</UPDEDUCT><HELP TYPE=""STRING"">在空白处填上正确的文字、得数、编号或图形</HELP></EXT>");
            Dic_DefaultVotePartitionExt.Add(-1, "<EXT><GROUP TYPE=\"BOOL\">false</GROUP><SERIAL TYPE=\"BOOL\">true</SERIAL><RANDOM TYPE=\"BOOL\">false</RANDOM><SHAREGROUP TYPE=\"BOOL\">false</SHAREGROUP><SEL TYPE=\"INTEGER\">0</SEL><BASICTYPE TYPE=\"INTEGER\">1</BASICTYPE><NUMCHOICES TYPE=\"INTEGER\">0</NUMCHOICES><NUMSEL TYPE=\"INTEGER\">0</NUMSEL><DEFINECHOICES TYPE=\"STRING\"></DEFINECHOICES><LOWDEDUCT TYPE=\"INTEGER\">0</LOWDEDUCT><UPDEDUCT TYPE=\"INTEGER\">0</UPDEDUCT><HELP TYPE=\"STRING\">回答下列问题，有计算时应列出公式、算式及计算步骤</HELP></EXT>");
            Dic_DefaultVotePartitionExt.Add(-6, "<EXT><GROUP TYPE=\"BOOL\">true</GROUP><SERIAL TYPE=\"BOOL\">true</SERIAL><RANDOM TYPE=\"BOOL\">false</RANDOM><SHAREGROUP TYPE=\"BOOL\">false</SHAREGROUP><SEL TYPE=\"INTEGER\">0</SEL><BASICTYPE TYPE=\"INTEGER\">4</BASICTYPE><NUMCHOICES TYPE=\"INTEGER\">5</NUMCHOICES><NUMSEL TYPE=\"INTEGER\">0</NUMSEL><DEFINECHOICES TYPE=\"STRING\"></DEFINECHOICES><LOWDEDUCT TYPE=\"INTEGER\">0</LOWDEDUCT><UPDEDUCT TYPE=\"INTEGER\">0</UPDEDUCT><HELP TYPE=\"STRING\">每组&gt;2题共用题干,每题仅一个最佳答案</HELP></EXT>");
            Dic_DefaultVotePartitionExt.Add(-7, "<EXT><GROUP TYPE=\"BOOL\">false</GROUP><SERIAL TYPE=\"BOOL\">true</SERIAL><RANDOM TYPE=\"BOOL\">false</RANDOM><SHAREGROUP TYPE=\"BOOL\">false</SHAREGROUP><SEL TYPE=\"INTEGER\">0</SEL><BASICTYPE TYPE=\"INTEGER\">5</BASICTYPE><NUMCHOICES TYPE=\"INTEGER\">0</NUMCHOICES><NUMSEL TYPE=\"INTEGER\">0</NUMSEL><DEFINECHOICES TYPE=\"STRING\"></DEFINECHOICES><LOWDEDUCT TYPE=\"INTEGER\">100</LOWDEDUCT><UPDEDUCT TYPE=\"INTEGER\">100</UPDEDUCT><HELP TYPE=\"STRING\"></HELP></EXT>");
            Dic_DefaultVotePartitionExt.Add(-12, "<EXT><GROUP TYPE=\"BOOL\">false</GROUP><SERIAL TYPE=\"BOOL\">true</SERIAL><RANDOM TYPE=\"BOOL\">false</RANDOM><SHAREGROUP TYPE=\"BOOL\">false</SHAREGROUP><SEL TYPE=\"INTEGER\">0</SEL><BASICTYPE TYPE=\"INTEGER\">12</BASICTYPE><NUMCHOICES TYPE=\"INTEGER\">0</NUMCHOICES><NUMSEL TYPE=\"INTEGER\">0</NUMSEL><DEFINECHOICES TYPE=\"STRING\"></DEFINECHOICES><LOWDEDUCT TYPE=\"INTEGER\">0</LOWDEDUCT><UPDEDUCT TYPE=\"INTEGER\">0</UPDEDUCT><HELP TYPE=\"STRING\">打分题，在规定的分值范围内给出你的评价分</HELP></EXT>");

            // FileName is stored here so that the second constructor's Add calls fail with
            // ArgumentException if the caller's config also has a FileName key.
            Config.Add("FileName", fileName);
        }
        public VoteProblemsExcelParser(string fileName, Dictionary<string, Object> config)
            : this(fileName)
        {
            // Each entry is added rather than assigned, so a duplicate key, FileName included,
            // throws instead of overwriting.
            foreach (KeyValuePair<string, Object> pair in config)
            {
                Config.Add(pair.Key, pair.Value);
            }
        }

        public void SetConfig(string key, Object value)
        {
            // Overwrites or inserts, so SetConfig can be called any number of times with the same
            // key.
            if (Config.ContainsKey(key))
            {
                Config[key] = value;
            }
            else
            {
                Config.Add(key, value);
            }

            // Setting SheetName is what loads the sheet. FileName must already be in Config, and
            // any later SheetName call rereads the workbook and replaces RawTable and HeadList.
            if ("SheetName".Equals(key))
            {
                ReadWorkSheet();
            }
        }

        /// <summary>
        /// Builds RawTable from the sheet in Config. Row 0 is the header, and each later row up to
        /// MaxDataRow becomes one DataRow, blank rows included. Only cells whose header text
        /// matches one of the seven fixed column names are copied.
        /// </summary>
        private void ReadWorkSheet()
        {
            Workbook workbook = new Workbook(Config["FileName"].ToString());
            Worksheet sheet = workbook.Worksheets[Config["SheetName"].ToString()];

            // The table always has all seven columns, even when the sheet lacks some of them.
            // Parse can then index rawRow by name without throwing, and missing cells read as
            // empty.
            string[] columnNames = "题号|题型|题目|图片|选项分|可选项数量|题目关联".Split('|');
            RawTable = new DataTable();
            foreach (string columnName in columnNames)
            {
                this.RawTable.Columns.Add(columnName);
            }

            List<string> headList = new List<string>();
            HeadList = headList;
            // Walks every header cell up to the last column holding data, so that headList index j
            // lines up with sheet column j in the row loop below.
            for (int j = 0; j <= sheet.Cells.MaxDataColumn; j++)
            {
                if (sheet.Cells[0, j].Value != null)
                {
                    // Records which column holds the 图片 header so that Parse can match shapes to
                    // it. If several columns have that header, the last one wins.
                    if ("图片".Equals(sheet.Cells[0, j].Value))
                    {
                        if (Config.ContainsKey("Col_Image"))
                        {
                            Config["Col_Image"] = j;
                        }
                        else
                        {
                            Config.Add("Col_Image", j);
                        }
                    }

                    headList.Add(sheet.Cells[0, j].Value.ToString());
                }
                else
                {
                    // A blank header gets a placeholder that never matches a table column. For
                    // example, a blank header at index 2 becomes "F3", and that column is then
                    // skipped.
                    headList.Add("F" + (j + 1).ToString());
                }
            }

            // Missing required headers are reported against row 0. Parse clears Errors first, so
            // these entries are lost and Parse repeats the checks from HeadList.
            if (!headList.Contains("题号")) { AppendError(0, "缺少【题号】列!"); }
            if (!headList.Contains("题型")) { AppendError(0, "缺少【题型】列!"); }
            if (!headList.Contains("题目")) { AppendError(0, "缺少【题目】列!"); }

            for (int i = 1; i <= sheet.Cells.MaxDataRow; i++)
            {
                DataRow rawRow = this.RawTable.NewRow();
                for (int j = 0; j <= sheet.Cells.MaxDataColumn; j++)
                {
                    // If two header cells share a name, the later column's value overwrites the
                    // earlier one in the same DataRow.
                    string columnName = headList[j];
                    if (this.RawTable.Columns.Contains(columnName))
                    {
                        // The cell's HtmlString is used, so formatting markup other than FONT tags
                        // is kept in the stored text.
                        rawRow[columnName] = TrimHtmlFont(sheet.Cells[i, j].HtmlString);
                    }
                }
                this.RawTable.Rows.Add(rawRow);
            }
        }

        /// <summary>
        /// Groups RawTable rows into problems. A row with a non-empty 题号 starts a new problem. The
        /// following rows with an empty 题号 become its options, but only when the problem's
        /// BasicType is BT_SC or BT_MC; for other types they are ignored. The method returns true
        /// in every path shown, so callers must check the collected errors.
        /// </summary>
        public override bool Parse()
        {
            this.Errors.Clear();
            if (HeadList != null)
            {
                // The header checks are repeated here because Errors was cleared on the line
                // above, which discards the messages ReadWorkSheet appended.
                if (!HeadList.Contains("题号")) { AppendError(0, "缺少【题号】列!"); }
                if (!HeadList.Contains("题型")) { AppendError(0, "缺少【题型】列!"); }
                if (!HeadList.Contains("题目")) { AppendError(0, "缺少【题目】列!"); }
            }
            this.Problems.Clear();
            int CourseID = Convert.ToInt32(HttpContext.Current.Session["CurCourseID"]);

            BuildingProblem curProblem = null;
            int rawId = 0;
            foreach (DataRow rawRow in this.RawTable.Rows)
            {
                // rawId is the 1-based position of the row in RawTable. It also equals the sheet
                // row index, because sheet row i was stored at table index i-1. Shape matching and
                // jump resolution both depend on this.
                rawId++;
                string typeName = string.Empty;

                if (!string.IsNullOrEmpty(DBUtil.DB2Value(rawRow["题号"], "").ToString()))
                {
                    // The previous problem is only kept if its type was recognised. For BT_SC and
                    // BT_MC it must have collected at least two options by now, or an error is
                    // logged against its starting row.
                    if (curProblem != null && curProblem.PartitionExt != null)
                    {
                        if (curProblem.PartitionExt == null) { continue; }
                        this.Problems.Add(curProblem);
                        if (curProblem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || curProblem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
                        {
                            if (curProblem.Problem.Subs.Count < 2) { AppendError(curProblem.RawID, "题目至少要有两个备选项！"); }
                        }
                    }

                    curProblem = new BuildingProblem();
                    curProblem.RawID = rawId;
                    curProblem.Problem = new Problem();
                    // The 题目 cell of the numbered row becomes the question text. Its 选项分 and 题目关联
                    // cells are not read.
                    curProblem.Problem.Main = TrimHtmlFont(DBUtil.DB2Value(rawRow["题目"], "").ToString());

                    typeName = DBUtil.DB2Value(rawRow["题型"], "").ToString().Trim();
                    // For example, a 题型 of "多选" gives -5. Anything not in the name map gives 0.
                    int partitionId = GetMapPartition(typeName);
                    if (0 == partitionId)
                    {
                        AppendError(rawId, "未知题型，请指定题型[单选|多选|是非|填空|问答|投票|打分]！");
                        // Skipping here leaves curProblem with a null PartitionExt. Its following
                        // option rows are then ignored, and it is never added to Problems, neither
                        // at the next numbered row nor after the loop.
                        continue;
                    }
                    // FeatureValues key 1 holds the type partition; ImportToPaper reads key 2
                    // separately for MARK.
                    if (curProblem.FeatureValues.ContainsKey(1))
                    {
                        curProblem.FeatureValues[1] = partitionId;
                        curProblem.TypePartitionID = partitionId;
                    }
                    else
                    {
                        curProblem.FeatureValues.Add(1, partitionId);
                        curProblem.TypePartitionID = partitionId;
                    }
                    curProblem.PartitionExt = new PartitionExt(Dic_DefaultVotePartitionExt[partitionId]);
                    string rawUseNum = DBUtil.DB2Value(rawRow["可选项数量"], "").ToString().Trim();
                    // The 可选项数量 value is copied as raw text into Numsel, and only for BT_MC
                    // problems. For every other type the template's value stays.
                    if (curProblem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC && !string.IsNullOrEmpty(rawUseNum))
                    {
                        curProblem.PartitionExt.Numsel = rawUseNum;
                    }
                    string rawImage = DBUtil.DB2Value(rawRow["图片"], "").ToString();
                }
                else
                {
                    // A row without 题号 before any recognised problem, or under an unrecognised
                    // one, is dropped without an error.
                    if (curProblem != null && curProblem.PartitionExt != null)
                    {
                        if (curProblem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || curProblem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
                        {
                            string subMain = TrimHtmlFont(DBUtil.DB2Value(rawRow["题目"], "").ToString());
                            // Option rows with an empty 题目 are skipped entirely, including their
                            // score, image and jump cells.
                            if (!string.IsNullOrEmpty(subMain))
                            {
                                string scoreText = TrimHtmlFont(DBUtil.DB2Value(rawRow["选项分"], "").ToString());
                                // The first option decides whether scores are tracked. If its 选项分
                                // is blank, SubPoints stays empty and later options add no scores,
                                // because of the Count > 0 check in the else branch.
                                if (curProblem.Problem.Subs == null || curProblem.Problem.Subs.Count == 0)
                                {
                                    curProblem.Problem.Subs = new List<string>();
                                    curProblem.Problem.SubPoints = new List<double>();
                                    if (!string.IsNullOrEmpty(scoreText))
                                    {
                                        double score = -1000;
                                        double.TryParse(scoreText, out score);
                                        if (score > -1000)
                                        {
                                            curProblem.Problem.SubPoints.Add(score);
                                        }
                                    }
                                }
                                else
                                {
                                    if (curProblem.Problem.SubPoints.Count > 0)
                                    {
                                        double score = -1000;
                                        double.TryParse(scoreText, out score);
                                        if (score > -1000)
                                        {
                                            curProblem.Problem.SubPoints.Add(score);
                                        }
                                        else
                                        {
                                            curProblem.Problem.SubPoints.Add(0);
                                            AppendError(curProblem.RawID, string.Format("第{0}个选项，未指定选项分！", curProblem.Problem.Subs.Count));
                                        }
                                    }
                                }

                                // Image handling runs only when the header had a 图片 column. It
                                // needs SheetName and, when a shape is found, TempPath in Config.
                                // The workbook is opened again from FileName for each option row.
                                if (Config.ContainsKey("Col_Image"))
                                {
                                    List<Aspose.Cells.Drawing.Shape> shapes = new List<Aspose.Cells.Drawing.Shape>();
                                    Workbook workbook = new Workbook(Config["FileName"].ToString());
                                    Worksheet sheet = workbook.Worksheets[Config["SheetName"].ToString()];
                                    int imageColIndex = -1;
                                    imageColIndex = Convert.ToInt32(Config["Col_Image"]);
                                    foreach (Aspose.Cells.Drawing.Shape shape in sheet.Shapes)
                                    {
                                        // A shape belongs to this option when its lower-right
                                        // column is the image column and its top row is this row's
                                        // sheet index. rawId equals that index, as noted at its
                                        // increment.
                                        if (shape.LowerRightColumn == imageColIndex && shape.UpperLeftRow == rawId)
                                        {
                                            shapes.Add(shape);
                                        }
                                    }
                                    Aspose.Cells.Drawing.Shape shapeImage = null;
                                    // When several shapes match, the one with the largest width ×
                                    // height is taken, and the first one wins a tie. For example,
                                    // shapes of 10×20 and 30×5 give areas 200 and 150, so the
                                    // first is chosen.
                                    if (shapes.Count > 1)
                                    {
                                        double tempAreaSize = 0;
                                        foreach (Aspose.Cells.Drawing.Shape itemShape in shapes)
                                        {
                                            double tempArea = Convert.ToDouble(itemShape.Width) * Convert.ToDouble(itemShape.Height);
                                            if (tempAreaSize < tempArea)
                                            {
                                                tempAreaSize = tempArea;
                                                shapeImage = itemShape;
                                            }
                                        }
                                    }
                                    else if (shapes.Count == 1)
                                    {
                                        shapeImage = shapes[0];
                                    }
                                    if (shapeImage != null)
                                    {
                                        // Renders only the shape's own area as a transparent
                                        // 100-dpi PNG.
                                        Aspose.Cells.Rendering.ImageOrPrintOptions options = new Aspose.Cells.Rendering.ImageOrPrintOptions();
                                        options.Transparent = true;
                                        options.AllColumnsInOnePagePerSheet = true;
                                        options.PixelFormat = System.Drawing.Imaging.PixelFormat.Max;
                                        options.TiffCompression = Aspose.Cells.Rendering.TiffCompression.CompressionLZW;
                                        options.HorizontalResolution = 100;
                                        options.VerticalResolution = 100;
                                        options.OnlyArea = true;
                                        options.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;

                                        // The temp file name is the shape's row plus its name with
                                        // invalid file-name characters replaced. A shape named
                                        // "Pic/1" on row 3 becomes "3_Pic_1.png" under TempPath.
                                        string shapeTempName = shapeImage.UpperLeftRow + "_" + ToFileNamePart(shapeImage.Name) + ".png";
                                        string shapeTempFileName = Config["TempPath"] + "\\" + shapeTempName; ;
                                        shapeImage.ToImage(shapeTempFileName, options);
                                        FileStream fs = new FileStream(shapeTempFileName, FileMode.Open, FileAccess.Read);
                                        byte[] contentBytes = new byte[fs.Length];
                                        fs.Read(contentBytes, 0, (int)fs.Length);
                                        fs.Close();

                                        // The image is keyed by the MD5 hash of its bytes, so
                                        // identical pictures on several options are stored once in
                                        // ImageDic.
                                        string imageName = BLLUtil.GetMD5Hash(contentBytes);
                                        if (!curProblem.ImageDic.ContainsKey(imageName + ".png"))
                                        {
                                            curProblem.ImageDic.Add(imageName + ".png", contentBytes);
                                        }
                                        // The option text gets an img tag in front, with the hash
                                        // as its Name and the temp file name as its src.
                                        subMain = "<img Name='" + imageName + "' src='" + shapeTempName + "'><br>" + subMain;
                                    }
                                }

                                curProblem.Problem.Subs.Add(subMain);

                                //格式化从属问题
                                string rawJump = TrimHtmlFont(DBUtil.DB2Value(rawRow["题目关联"], "").ToString());
                                if (!string.IsNullOrEmpty(rawJump))
                                {
                                    // The key is the zero-based index of the option just added.
                                    // For example, a link on the third option is stored under key
                                    // 2, with the raw comma-separated 题号 list as its value.
                                    curProblem.RawJumps.Add((curProblem.Problem.Subs.Count - 1), rawJump);
                                }
                            }
                        }
                    }
                }
            }
            // The last problem has no following numbered row to trigger the flush inside the loop,
            // so it is added here under the same two-option check.
            if (curProblem != null && curProblem.PartitionExt != null)
            {
                this.Problems.Add(curProblem);
                if (curProblem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || curProblem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
                {
                    if (curProblem.Problem.Subs.Count < 2) { AppendError(curProblem.RawID, "题目至少要有两个备选项！"); }
                }
            }

            //重新分派从属问题
            for (int i = 0; i < this.Problems.Count; i++)
            {
                BuildingProblem problem = this.Problems[i];
                List<int> keys = new List<int>();
                // The keys are copied first so that the values can be rewritten below without
                // enumerating the dictionary that is being changed.
                foreach (int key in problem.RawJumps.Keys)
                {
                    keys.Add(key);
                }
                foreach (int key in keys)
                {
                    // "-1" is left as it is. Later, GetProblemListByRawID finds no problem with
                    // RawID -1, so such an entry yields an empty show list.
                    if ("-1".Equals(problem.RawJumps[key]) == false)
                    {
                        List<int> indexList = new List<int>();
                        string[] values = problem.RawJumps[key].Split(',');
                        foreach (string valueItem in values)
                        {
                            // Single quotes are doubled so a 题号 containing a quote still forms a
                            // valid DataTable.Select filter. Only the first matching row is used.
                            DataRow[] problemRows = this.RawTable.Select("题号='" + valueItem.Replace("'", "''") + "'");
                            if (problemRows.Length == 0)
                            {
                                AppendError(problem.RawID, "题目关联的题号不存在：" + valueItem);
                                continue;
                            }
                            // The table index plus one equals the rawId given to that row in the
                            // loop above. A link to the 题号 at table index 4 becomes 5, the RawID
                            // of the problem started on that row.
                            int probIndex = this.RawTable.Rows.IndexOf(problemRows[0]) + 1;
                            indexList.Add(probIndex);
                        }
                        problem.RawJumps[key] = Common.Util.Join(indexList);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds paper XML from Problems in list order, then creates the paper design, paper, test
        /// setting, arrangement and teacher record, and returns the new paper id. It requires
        /// PaperName, UserID and CourseID in Config and a PartitionExt on every problem, which
        /// Parse guarantees for the items it adds.
        /// </summary>
        public int ImportToPaper(HttpSessionState session)
        {
            XmlDocument paperDoc = new XmlDocument();
            paperDoc.LoadXml(@"<PAPER><PROBLEMS/><GROUPS/><PARTITIONS/></PAPER>");

            int readProblems = 0;
            int currentPindex = 0;

            // Progress is written to the session as a total and, after each problem, the count
            // handled so far.
            session["TotalProblems"] = this.Problems.Count;
            foreach (BuildingProblem problem in this.Problems)
            {
                readProblems++;
                string problemXml = problem.BuildProblemXML();
                XmlDocument tempDoc = new XmlDocument();
                tempDoc.LoadXml(problemXml);
                XmlElement pElement = (XmlElement)paperDoc.ImportNode(tempDoc.DocumentElement, true);

                // A problem's ID and INDEX are its 1-based position in Problems. That value is
                // also written back to ProblemID, so the jump pass below can find it.
                currentPindex = readProblems;
                pElement.SetAttribute("ID", currentPindex.ToString());
                problem.ProblemID = currentPindex;
                if (problem.ProblemGroupID < -1)
                {
                    // A problem whose group id is below -1 gets its group's XML appended under
                    // GROUPS. The group is looked up among Groups by ProblemID.
                    BuildingProblem groupProblem = Groups.Find(delegate(BuildingProblem tempp)
                    {
                        return tempp.ProblemID == problem.ProblemGroupID;
                    });

                    tempDoc = new XmlDocument();
                    tempDoc.LoadXml(groupProblem.BuildProblemXML());

                    XmlElement gElement = (XmlElement)paperDoc.ImportNode(tempDoc.DocumentElement, true);
                    paperDoc.DocumentElement["GROUPS"].AppendChild(gElement);
                }
                pElement.SetAttribute("GROUPID", "-1");
                if (problem.FeatureValues.ContainsKey(2))
                {
                    pElement.SetAttribute("MARK", problem.FeatureValues[2].ToString());
                }
                else
                {
                    pElement.SetAttribute("MARK", "0");
                }
                pElement.SetAttribute("LIMITEDTIME", "0");
                pElement.SetAttribute("INDEX", currentPindex.ToString());

                // The problem's EXT XML is attached as a child element, tagged with the partition
                // id and the matching name from Dic_DefaultVotePartitionName.
                tempDoc = new XmlDocument();
                tempDoc.LoadXml(problem.PartitionExt.ToString());
                XmlElement eElement = (XmlElement)paperDoc.ImportNode(tempDoc.DocumentElement, true);
                eElement.SetAttribute("FeaturePartitionID", problem.TypePartitionID.ToString());
                eElement.SetAttribute("FeaturePartitionName", Dic_DefaultVotePartitionName[problem.TypePartitionID]);
                pElement.AppendChild(eElement);

                paperDoc.DocumentElement["PROBLEMS"].AppendChild(pElement);
                session["ReadProblems"] = readProblems;
            }

            // Jumps are built in a second pass because every problem must already have its final
            // ProblemID before its RawID links can be turned into IDs.
            XmlNodeList problemNodes = paperDoc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");
            List<JsonObject> jumps = new List<JsonObject>();
            foreach (XmlNode problemNode in problemNodes)
            {
                XmlElement problemElement = problemNode as XmlElement;
                int problemID = Convert.ToInt32(problemElement.GetAttribute("ID"));
                BuildingProblem problem = this.Problems.Find(delegate(BuildingProblem temp)
                {
                    return temp.ProblemID == problemID;
                });
                if (problem != null && problem.RawJumps.Count > 0)
                {
                    // The list is reused for each problem. It is serialised into the CDATA section
                    // before the next clear, so no problem's script holds another's entries.
                    jumps.Clear();
                    foreach (KeyValuePair<int, string> pair in problem.RawJumps)
                    {
                        int optionIndex = pair.Key;
                        // For example, a value of "5,9" becomes the ProblemIDs of the problems
                        // that started on rows 5 and 9. RawIDs with no matching problem are
                        // dropped.
                        List<int> showList = GetProblemListByRawID(this.Problems, pair.Value);
                        JsonArray showArray = new JsonArray();
                        foreach (int item in showList)
                        {
                            showArray.Add(item);
                        }
                        JsonObject jump = new JsonObject();
                        jump.setAttribute("optionIndex", optionIndex);
                        jump.setAttribute("show", showArray);
                        jumps.Add(jump);
                    }

                    // The problem element is found again by its ID attribute, and a SCRIPTS/SCRIPT
                    // element of type JUMPS is appended with the JSON array of {optionIndex, show}
                    // objects.
                    XmlElement prElement = paperDoc.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=\"" + problem.ProblemID + "\"]") as XmlElement;
                    XmlElement scriptsElement = paperDoc.CreateElement("SCRIPTS");
                    XmlElement scriptElement = paperDoc.CreateElement("SCRIPT");
                    scriptElement.SetAttribute("TYPE", "JUMPS");
                    scriptElement.AppendChild(paperDoc.CreateCDataSection(JsonUtil.JsonObjectArrayToString(jumps)));
                    scriptsElement.AppendChild(scriptElement);
                    prElement.AppendChild(scriptsElement);
                }
            }

            string problems = paperDoc.OuterXml.ToString();
            //生成试卷设计
            PAPERDESIGN ent_PaperDesign = new PAPERDESIGN();
            string name = Config["PaperName"].ToString();
            ent_PaperDesign.Name = name;
            ent_PaperDesign.Subject = SUBJECTManager.GetSubject(-1);
            ent_PaperDesign.PaperType = 0;  //统一为规则试卷
            ent_PaperDesign.Weight = 100;
            // With totalScore left at 0, the passing score of 0 × 0.6 is also 0, so both the
            // design and the paper store 0.0 scores.
            float totalScore = 0;
            float passingScore = 0;
            passingScore = totalScore * 0.6f;
            ent_PaperDesign.TimeAllocated = 90;
            ent_PaperDesign.Score = float.Parse(totalScore.ToString("0.0"));
            ent_PaperDesign.PassingScore = float.Parse(passingScore.ToString("0.0"));
            ent_PaperDesign.DatePublish = DateTime.Now;
            // The design must be saved first, because the paper is built from the design reloaded
            // by the id returned here.
            int iPaperDesignID = PAPERDESIGNManager.AddPaperDesign(ent_PaperDesign);
            int createID = Convert.ToInt32(Config["UserID"]);
            int CourseID = Convert.ToInt32(Config["CourseID"]);
            int iPaperID = PaperManager.AddPaper(new PAPER()
                {
                    PaperDesign = PAPERDESIGNManager.GetPaperDesign(iPaperDesignID),
                    TimeAllocated = 90,
                    TotalScore = Convert.ToDecimal(totalScore.ToString("0.0")),
                    PassingScore = Convert.ToDecimal(passingScore.ToString("0.0")),
                    CreateID = Convert.ToInt32(createID),
                    BranchGroupID = Convert.ToInt32(USERManager.GetUserById(createID).BranchGroupID),
                    Description = CourseID.ToString(),
                    Problems = problems,
                    DateUsed = DateTime.Now,
                    Name = name,
                    HideFlag = 1
                });
            string defaultSetting = TestSettingManager.GetDefaultSettings();
            // The new paper gets the default test settings, passing its id in both id positions.
            TestSettingManager.InsertTestSetting(iPaperID, 0, -2, defaultSetting, iPaperID);
            //发布考试
            TestArrangeManager.AddArrange(iPaperID, name, Convert.ToDateTime(DateTime.Now), Convert.ToDateTime(DateTime.Now.AddDays(7)), 1, createID, 0);
            BatcVolumeSetManager.SaveTeacher(iPaperID, createID);

            return iPaperID;
        }

        /// <summary>
        /// Turns a comma-separated list of RawIDs into the ProblemIDs of the matching problems, in
        /// list order. Each item goes through Convert.ToInt32, so a non-numeric item throws
        /// FormatException.
        /// </summary>
        private List<int> GetProblemListByRawID(List<BuildingProblem> problems, string value)
        {
            List<int> result = new List<int>();
            string[] values = value.Split(',');
            for (int i = 0; i < values.Length; i++)
            {
                string rawID = values[i];
                BuildingProblem p = problems.Find(delegate(BuildingProblem temp)
                {
                    return temp.RawID == Convert.ToInt32(rawID);
                });
                if (p != null)
                {
                    result.Add(p.ProblemID);
                }
            }
            return result;
        }

        /// <summary>
        /// Does a linear, exact and case-sensitive search of the type names. It returns 0 when
        /// nothing matches, which is safe as a "not found" value because no partition key is 0.
        /// </summary>
        public int GetMapPartition(string typeName)
        {
            foreach (KeyValuePair<int, string> pair in Dic_DefaultVotePartitionName)
            {
                if (pair.Value.Equals(typeName))
                {
                    return pair.Key;
                }
            }
            return 0;
        }

        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars lists with '_'. A null or
        /// empty name gives an empty part, so the file name becomes just "row_.png".
        /// </summary>
        private static string ToFileNamePart(string name)
        {
            if (string.IsNullOrEmpty(name)) { return string.Empty; }
            char[] chars = name.ToCharArray();
            char[] invalid = Path.GetInvalidFileNameChars();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Removes opening and closing FONT tags in any case, including tags that span lines, and
        /// keeps the text between them. For example, "&lt;font color=red&gt;A&lt;/font&gt;" becomes
        /// "A". A null input throws ArgumentNullException from Regex.Replace.
        /// </summary>
        public string TrimHtmlFont(string str)
        {
            Regex re = new Regex(@"(?is)</?FONT[^>]*>");
            return re.Replace(str, "");
        }

        /// <summary>
        /// Repeatedly strips leading and trailing "&amp;nbsp;" and "&lt;br&gt;" (case-sensitive)
        /// and surrounding whitespace until a pass changes nothing. For example, "
        /// &lt;br&gt;&amp;nbsp;x&lt;br&gt; " is trimmed to "&lt;br&gt;&amp;nbsp;x&lt;br&gt;", loses
        /// both "&lt;br&gt;" ends, and then loses "&amp;nbsp;", leaving "x".
        /// </summary>
        public static string TrimHtml(string str)
        {
            string[] strs = { "&nbsp;", "<br>" };
            bool replaced = false;
            do
            {
                replaced = false;
                foreach (string s in strs)
                {
                    if (str.StartsWith(s))
                    {
                        str = str.Substring(s.Length);
                        replaced = true;
                    }
                    if (str.EndsWith(s))
                    {
                        str = str.Substring(0, str.Length - s.Length);
                        replaced = true;
                    }
                    // Trimming after each marker check lets markers hidden behind whitespace be
                    // found on the next pass, which the loop guarantees whenever something was
                    // removed.
                    str = str.Trim();
                }
            } while (replaced == true);

            return str;
        }


    }
}
