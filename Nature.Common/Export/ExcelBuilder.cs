/*
 * Wraps an Aspose.Cells Workbook and keeps a current worksheet that every write, merge, style and
 * sizing call works on. The constructors, GetSheet and InsertSheet set that sheet, and the two
 * sheet-switching calls also reset the row cursor that InsertRow advances. Sequential rows
 * therefore start again at row 0 on each newly chosen sheet. InsertRowAt, InsertCell and
 * InsertGrid take explicit positions and leave the cursor alone, so mixing them with InsertRow can
 * overwrite rows. Output goes either to disk through SaveAs or straight to the browser through
 * Export, and both hand off to ExportUtil.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Aspose.Cells;

namespace Nature.Common.Export
{
    /// <summary>
    /// 生成 Excel 工作簿：向当前工作表写单元格、行和 DataTable，合并、设样式和尺寸，
    /// 保存到文件或作为下载发给浏览器。
    /// </summary>
    public class ExcelBuilder
    {
        private Workbook workbook;
        private Worksheet curSheet;
        private int curRow = 0;     //InsertRow 写入的下一行

        /// <summary>
        /// 新工作簿（含一张空表 Sheet1）
        /// </summary>
        public ExcelBuilder()
        {
            workbook = new Workbook();
            curSheet = workbook.Worksheets[0];
        }

        /// <summary>
        /// 以模板文件 templateFile 为底的工作簿
        /// </summary>
        public ExcelBuilder(string templateFile)
        {
            workbook = new Workbook(templateFile);
            curSheet = workbook.Worksheets[0];
        }

        /// <summary>
        /// 当前工作表
        /// </summary>
        public Worksheet CurSheet
        {
            get { return curSheet; }
        }

        /// <summary>
        /// 按名称取表，并设为当前表
        /// </summary>
        public Worksheet GetSheet(string name)
        {
            curSheet = workbook.Worksheets[name];
            curRow = 0;
            return curSheet;
        }

        /// <summary>
        /// 新增一张表，并设为当前表
        /// </summary>
        public Worksheet InsertSheet(string name)
        {
            curSheet = workbook.Worksheets.Add(name);
            curRow = 0;
            return curSheet;
        }

        /// <summary>
        /// 删除名为 name 的表
        /// </summary>
        public void RemoveAt(string name)
        {
            // curSheet is not changed here. After removing the current sheet, select another one
            // with GetSheet before writing again.
            workbook.Worksheets.RemoveAt(name);
        }

        /// <summary>
        /// 在当前表的下一行依次写入 values
        /// </summary>
        public void InsertRow(params object[] values)
        {
            // The row is written at the cursor before the cursor moves, so three calls fill rows
            // 0, 1 and 2.
            InsertRowAt(curRow, values);
            curRow++;
        }

        public void InsertRow(List<object> values)
        {
            // The list becomes an array so that the params overload does the writing and advances
            // the cursor.
            InsertRow(values.ToArray());
        }

        /// <summary>
        /// 在当前表第 row 行从第 0 列起依次写入 values
        /// </summary>
        public void InsertRowAt(int row, params object[] values)
        {
            // Only columns 0 to values.Length-1 are written; cells further right in that row keep
            // their old content.
            for (int i = 0; i < values.Length; i++)
            {
                curSheet.Cells[row, i].PutValue(values[i]);
            }
        }

        /// <summary>
        /// 在当前表 (row, column) 写入 value
        /// </summary>
        public void InsertCell(int row, int column, object value)
        {
            curSheet.Cells[row, column].PutValue(value);
        }

        /// <summary>
        /// 把 table 写到当前表以 (row, column) 为左上角处；showHeader 为 true 时首行为列名，数据在其下
        /// </summary>
        public void InsertGrid(DataTable table, int row, int column, bool showHeader)
        {
            // The header takes the given row and the data starts one row below it. Example: row 2
            // with three data rows puts the header on row 2 and the data on rows 3 to 5.
            if (showHeader)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    curSheet.Cells[row, column + c].PutValue(table.Columns[c].ColumnName);
                }
                row++;
            }
            foreach (DataRow dr in table.Rows)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    // DBNull is turned into null before PutValue, so the cell is not given the
                    // DBNull object itself.
                    curSheet.Cells[row, column + c].PutValue(dr[c] == DBNull.Value ? null : dr[c]);
                }
                row++;
            }
        }

        /// <summary>
        /// 合并当前表中的单元格
        /// </summary>
        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            // totalRows and totalColumns are counts, not end indices; Merge(0, 0, 1, 3) spans
            // A1:C1.
            curSheet.Cells.Merge(firstRow, firstColumn, totalRows, totalColumns);
        }

        public void SetStyle(int row, int column, Style style)
        {
            curSheet.Cells[row, column].SetStyle(style);
        }

        /// <summary>
        /// 列宽（字符数）
        /// </summary>
        public void SetColumnWidth(int column, double width)
        {
            curSheet.Cells.SetColumnWidth(column, width);
        }

        /// <summary>
        /// 行高（磅）
        /// </summary>
        public void SetRowHeight(int row, double height)
        {
            curSheet.Cells.SetRowHeight(row, height);
        }

        public void AutoFitRow(int row)
        {
            curSheet.AutoFitRow(row);
        }

        /// <summary>
        /// 当前表用窄页边距（厘米）
        /// </summary>
        public void SetSheetMargin()
        {
            curSheet.PageSetup.TopMargin = 1;
            curSheet.PageSetup.BottomMargin = 1;
            curSheet.PageSetup.LeftMargin = 0.5;
            curSheet.PageSetup.RightMargin = 0.5;
        }

        /// <summary>
        /// 保存为目录 path 下的 fileName（.xls 为 Excel97-2003，其余为 xlsx）；export 为 true 时再作为下载发给浏览器
        /// </summary>
        public void SaveAs(string path, string fileName, bool export)
        {
            // CreateDirectory does nothing if the folder already exists, so saving into an
            // existing path is fine.
            Directory.CreateDirectory(path);
            string filePath = Path.Combine(path, fileName);
            workbook.Save(filePath);
            if (export)
            {
                // The download is read back from the file just written at filePath.
                ExportUtil.ExportServerFile(fileName, filePath);
            }
        }

        /// <summary>
        /// 不落盘，直接作为附件 fileName 发给浏览器
        /// </summary>
        public void Export(string fileName)
        {
            // The extension check ignores case. Any name not ending in .xls, including one with no
            // extension, gets xlsx content.
            SaveFormat format = fileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) ? SaveFormat.Excel97To2003 : SaveFormat.Xlsx;
            using (MemoryStream ms = new MemoryStream())
            {
                // The workbook is saved into memory, and ToArray copies the whole buffer before
                // the stream is disposed.
                workbook.Save(ms, format);
                ExportUtil.WebExportFile(fileName, ms.ToArray());
            }
        }
    }
}
