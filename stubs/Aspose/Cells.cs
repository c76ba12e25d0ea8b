// Stand-in for Aspose.Cells (paid licence, not served): only the members the program calls.
// A workbook is kept in memory (cell values, styles, merges, column widths, row heights, pictures);
// NPOI reads it from an xls/xlsx file and writes it to xls (HSSF) or xlsx (XSSF).
// Not done here: PDF output (NotSupportedException), rendering of a sheet to an image
// (a picture shape's ToImage writes the picture's own data), formulas (their cached values are read).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    public enum SaveFormat { Excel97To2003, Xlsx, Pdf }

    public enum TextAlignmentType { General, Left, Center, Right, Top, Bottom, Justify }

    public enum BorderType { TopBorder, BottomBorder, LeftBorder, RightBorder }

    public enum CellBorderType { None, Thin, Medium, Dashed, Dotted, Thick, Double }

    public class Workbook
    {
        private WorksheetCollection worksheets;

        /// <summary>新工作簿：一张空表 Sheet1</summary>
        public Workbook()
        {
            worksheets = new WorksheetCollection();
            worksheets.Add("Sheet1");
        }

        /// <summary>打开 xls/xlsx 文件</summary>
        public Workbook(string fileName)
        {
            worksheets = new WorksheetCollection();
            IWorkbook wb = WorkbookFactory.Create(new MemoryStream(File.ReadAllBytes(fileName)));
            for (int i = 0; i < wb.NumberOfSheets; i++)
            {
                Worksheet ws = worksheets.Add(wb.GetSheetName(i));
                ws.Load(wb, wb.GetSheetAt(i));
                ws.IsVisible = !wb.IsSheetHidden(i);
            }
        }

        public WorksheetCollection Worksheets { get { return worksheets; } }

        /// <summary>按扩展名选格式保存：.xls 为 Excel97-2003，其余为 xlsx</summary>
        public void Save(string fileName)
        {
            Save(fileName, FormatOf(fileName));
        }

        public void Save(string fileName, SaveFormat format)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                Save(fs, format);
            }
        }

        public void Save(Stream stream, SaveFormat format)
        {
            if (format == SaveFormat.Pdf)
            {
                throw new NotSupportedException("Aspose.Cells stand-in: PDF output is not supported (NPOI writes xls/xlsx only).");
            }
            IWorkbook wb = format == SaveFormat.Excel97To2003 ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
            for (int i = 0; i < worksheets.Count; i++)
            {
                worksheets[i].Write(wb, styles);
                if (!worksheets[i].IsVisible)
                {
                    wb.SetSheetHidden(i, SheetState.Hidden);
                }
            }
            wb.Write(stream, true);
        }

        private static SaveFormat FormatOf(string fileName)
        {
            string ext = Path.GetExtension(fileName).ToLower();
            if (ext == ".xls") { return SaveFormat.Excel97To2003; }
            // A .pdf name goes down the PDF path, which throws here, whereas Aspose.Cells renders
            // the workbook to PDF.
            if (ext == ".pdf") { return SaveFormat.Pdf; }
            // Any other extension, such as .csv or .html, gets xlsx content here, whereas
            // Aspose.Cells chooses those formats from the extension.
            return SaveFormat.Xlsx;
        }
    }

    public class WorksheetCollection : IEnumerable
    {
        private List<Worksheet> list = new List<Worksheet>();

        public int Count { get { return list.Count; } }

        public Worksheet this[int index] { get { return list[index]; } }

        /// <summary>按名称取表（不分大小写），没有时为 null</summary>
        public Worksheet this[string name]
        {
            get
            {
                foreach (Worksheet ws in list)
                {
                    if (string.Equals(ws.Name, name, StringComparison.OrdinalIgnoreCase)) { return ws; }
                }
                return null;
            }
        }

        public Worksheet Add(string name)
        {
            Worksheet ws = new Worksheet(name);
            list.Add(ws);
            return ws;
        }

        public void RemoveAt(string name)
        {
            Worksheet ws = this[name];
            if (ws != null) { list.Remove(ws); }
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class Worksheet
    {
        private Cells cells;
        internal List<Aspose.Cells.Drawing.Shape> shapes = new List<Aspose.Cells.Drawing.Shape>();
        private PageSetup pageSetup = new PageSetup();

        internal Worksheet(string name)
        {
            Name = name;
            IsVisible = true;
            cells = new Cells(this);
        }

        public string Name { get; set; }
        public bool IsVisible { get; set; }
        public Cells Cells { get { return cells; } }
        public List<Aspose.Cells.Drawing.Shape> Shapes { get { return shapes; } }
        public PageSetup PageSetup { get { return pageSetup; } }

        public void SetVisible(bool isVisible, bool ignoreActiveSheet)
        {
            IsVisible = isVisible;
        }

        /// <summary>按内容估算各列宽度（字符数，汉字按 2 计）</summary>
        public void AutoFitColumns()
        {
            // Width is estimated from character counts, not from fonts. Characters above 0xFF
            // count 2, the longest line of a cell wins, 2 is added, and the result is capped at
            // 255: "ab中" gives 4, so the width is 6. Merged cells are skipped. Aspose.Cells
            // instead measures the rendered text with the cell's font.
            Dictionary<int, double> widths = new Dictionary<int, double>();
            foreach (Cell c in cells.All())
            {
                if (c.Value == null || cells.InMerge(c.Row, c.Column)) { continue; }
                double w = 0;
                foreach (string line in c.StringValue.Split('\n'))
                {
                    w = Math.Max(w, Cells.TextWidth(line));
                }
                double old;
                widths.TryGetValue(c.Column, out old);
                widths[c.Column] = Math.Max(old, w);
            }
            foreach (KeyValuePair<int, double> kv in widths)
            {
                cells.SetColumnWidth(kv.Key, Math.Min(255, kv.Value + 2));
            }
        }

        /// <summary>按内容行数估算行高</summary>
        public void AutoFitRow(int row)
        {
            // Height is line count × largest font size × 1.35, with 11 as the lowest size: 2 lines
            // in a 9 pt font give 2 × 11 × 1.35 = 29.7 pt. Wrapping is not considered, whereas
            // Aspose.Cells measures wrapped text against the column width.
            int lines = 1;
            double size = 11;
            foreach (Cell c in cells.All())
            {
                if (c.Row != row || c.Value == null) { continue; }
                lines = Math.Max(lines, c.StringValue.Split('\n').Length);
                size = Math.Max(size, c.Style.Font.Size);
            }
            cells.SetRowHeight(row, lines * size * 1.35);
        }

        internal void Load(IWorkbook wb, ISheet sheet)
        {
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null) { continue; }
                if (row.IsFormatted || row.Height != sheet.DefaultRowHeight)
                {
                    cells.SetRowHeight(r, row.HeightInPoints);
                }
                foreach (ICell ic in row.Cells)
                {
                    Cell c = cells[r, ic.ColumnIndex];
                    c.LoadFrom(wb, ic);
                }
            }
            for (int i = 0; i < sheet.NumMergedRegions; i++)
            {
                CellRangeAddress a = sheet.GetMergedRegion(i);
                cells.merges.Add(a);
            }
            int maxCol = cells.MaxColumn;
            for (int c = 0; c <= maxCol; c++)
            {
                if (sheet.GetColumnWidth(c) != sheet.DefaultColumnWidth * 256)
                {
                    cells.SetColumnWidth(c, sheet.GetColumnWidth(c) / 256.0);
                }
            }
            IEnumerable pictures = null;
            if (sheet.DrawingPatriarch is XSSFDrawing)
            {
                pictures = ((XSSFDrawing)sheet.DrawingPatriarch).GetShapes();
            }
            else if (sheet.DrawingPatriarch is HSSFPatriarch)
            {
                pictures = ((HSSFPatriarch)sheet.DrawingPatriarch).Children;
            }
            if (pictures != null)
            {
                foreach (object o in pictures)
                {
                    IPicture p = o as IPicture;
                    if (p != null && p.PictureData != null)
                    {
                        shapes.Add(new Aspose.Cells.Drawing.Shape(p, shapes.Count + 1));
                    }
                }
            }
        }

        internal void Write(IWorkbook wb, Dictionary<string, ICellStyle> styles)
        {
            ISheet sheet = wb.CreateSheet(Name);
            foreach (Cell c in cells.All())
            {
                IRow row = sheet.GetRow(c.Row) ?? sheet.CreateRow(c.Row);
                ICell ic = row.CreateCell(c.Column);
                c.WriteTo(ic, StyleFor(wb, c.Style, c.Value is DateTime, styles));
            }
            foreach (KeyValuePair<int, double> kv in cells.rowHeights)
            {
                IRow row = sheet.GetRow(kv.Key) ?? sheet.CreateRow(kv.Key);
                row.HeightInPoints = (float)kv.Value;
            }
            foreach (KeyValuePair<int, double> kv in cells.columnWidths)
            {
                sheet.SetColumnWidth(kv.Key, (int)Math.Min(255 * 256, kv.Value * 256));
            }
            foreach (CellRangeAddress a in cells.merges)
            {
                if (a.NumberOfCells > 1) { sheet.AddMergedRegion(a); }
            }
            if (shapes.Count > 0)
            {
                IDrawing dp = sheet.CreateDrawingPatriarch();
                foreach (Aspose.Cells.Drawing.Shape s in shapes)
                {
                    int idx = wb.AddPicture(s.data, s.pictureType);
                    IClientAnchor a = wb.GetCreationHelper().CreateClientAnchor();
                    a.Row1 = s.UpperLeftRow; a.Col1 = s.UpperLeftColumn;
                    a.Row2 = s.LowerRightRow; a.Col2 = s.LowerRightColumn;
                    dp.CreatePicture(a, idx);
                }
            }
            sheet.SetMargin(MarginType.TopMargin, pageSetup.TopMargin / 2.54);
            sheet.SetMargin(MarginType.BottomMargin, pageSetup.BottomMargin / 2.54);
            sheet.SetMargin(MarginType.LeftMargin, pageSetup.LeftMargin / 2.54);
            sheet.SetMargin(MarginType.RightMargin, pageSetup.RightMargin / 2.54);
        }

        private static ICellStyle StyleFor(IWorkbook wb, Style s, bool isDate, Dictionary<string, ICellStyle> styles)
        {
            string key = s.Key() + isDate;
            ICellStyle cs;
            if (styles.TryGetValue(key, out cs)) { return cs; }
            cs = wb.CreateCellStyle();
            IFont f = wb.CreateFont();
            f.FontName = s.Font.Name;
            f.FontHeightInPoints = s.Font.Size;
            f.IsBold = s.Font.IsBold;
            cs.SetFont(f);
            cs.WrapText = s.IsTextWrapped;
            cs.Alignment = s.HorizontalAlignment == TextAlignmentType.Center ? HorizontalAlignment.Center
                : s.HorizontalAlignment == TextAlignmentType.Left ? HorizontalAlignment.Left
                : s.HorizontalAlignment == TextAlignmentType.Right ? HorizontalAlignment.Right
                : s.HorizontalAlignment == TextAlignmentType.Justify ? HorizontalAlignment.Justify : HorizontalAlignment.General;
            cs.VerticalAlignment = s.VerticalAlignment == TextAlignmentType.Center ? VerticalAlignment.Center
                : s.VerticalAlignment == TextAlignmentType.Top ? VerticalAlignment.Top : VerticalAlignment.Bottom;
            cs.BorderTop = Border.ToNpoi(s.Borders[BorderType.TopBorder].LineStyle);
            cs.BorderBottom = Border.ToNpoi(s.Borders[BorderType.BottomBorder].LineStyle);
            cs.BorderLeft = Border.ToNpoi(s.Borders[BorderType.LeftBorder].LineStyle);
            cs.BorderRight = Border.ToNpoi(s.Borders[BorderType.RightBorder].LineStyle);
            if (isDate)
            {
                cs.DataFormat = wb.CreateDataFormat().GetFormat("yyyy-m-d h:mm:ss");
            }
            styles[key] = cs;
            return cs;
        }
    }

    /// <summary>页边距（厘米）</summary>
    public class PageSetup
    {
        public PageSetup()
        {
            TopMargin = 1.9; BottomMargin = 1.9; LeftMargin = 1.8; RightMargin = 1.8;
        }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
    }

    public class Cells
    {
        private Worksheet sheet;
        private SortedDictionary<long, Cell> map = new SortedDictionary<long, Cell>();
        internal List<CellRangeAddress> merges = new List<CellRangeAddress>();
        internal Dictionary<int, double> columnWidths = new Dictionary<int, double>();
        internal Dictionary<int, double> rowHeights = new Dictionary<int, double>();

        internal Cells(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        private static long Key(int row, int column) { return ((long)row << 16) | (uint)column; }

        public Cell this[int row, int column]
        {
            get
            {
                Cell c;
                if (!map.TryGetValue(Key(row, column), out c))
                {
                    c = new Cell(row, column);
                    map[Key(row, column)] = c;
                }
                return c;
            }
        }

        internal IEnumerable<Cell> All() { return new List<Cell>(map.Values); }

        /// <summary>有数据的最大行号，无数据时为 -1</summary>
        public int MaxDataRow
        {
            get
            {
                int max = -1;
                foreach (Cell c in map.Values) { if (c.Value != null && c.Row > max) { max = c.Row; } }
                return max;
            }
        }

        /// <summary>有数据的最大列号，无数据时为 -1</summary>
        public int MaxDataColumn
        {
            get
            {
                int max = -1;
                foreach (Cell c in map.Values) { if (c.Value != null && c.Column > max) { max = c.Column; } }
                return max;
            }
        }

        internal int MaxColumn
        {
            get
            {
                int max = -1;
                foreach (Cell c in map.Values) { if (c.Column > max) { max = c.Column; } }
                return max;
            }
        }

        /// <summary>从 (0,0) 到有数据的最末行列的区域</summary>
        public Range MaxDisplayRange
        {
            get { return new Range(this, 0, 0, MaxDataRow + 1, MaxDataColumn + 1); }
        }

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            return new Range(this, firstRow, firstColumn, totalRows, totalColumns);
        }

        /// <summary>在 row 处插入一空行，下面的行（及合并、行高、图片）下移一行</summary>
        public void InsertRow(int rowIndex)
        {
            List<Cell> all = new List<Cell>(map.Values);
            map.Clear();
            foreach (Cell c in all)
            {
                if (c.Row >= rowIndex) { c.Row++; }
                map[Key(c.Row, c.Column)] = c;
            }
            for (int i = 0; i < merges.Count; i++)
            {
                CellRangeAddress a = merges[i];
                if (a.FirstRow >= rowIndex)
                {
                    merges[i] = new CellRangeAddress(a.FirstRow + 1, a.LastRow + 1, a.FirstColumn, a.LastColumn);
                }
                else if (a.LastRow >= rowIndex)
                {
                    merges[i] = new CellRangeAddress(a.FirstRow, a.LastRow + 1, a.FirstColumn, a.LastColumn);
                }
            }
            Dictionary<int, double> heights = new Dictionary<int, double>();
            foreach (KeyValuePair<int, double> kv in rowHeights)
            {
                heights[kv.Key >= rowIndex ? kv.Key + 1 : kv.Key] = kv.Value;
            }
            rowHeights = heights;
            foreach (Aspose.Cells.Drawing.Shape s in sheet.shapes)
            {
                if (s.UpperLeftRow >= rowIndex) { s.UpperLeftRow++; s.LowerRightRow++; }
            }
        }

        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            merges.Add(new CellRangeAddress(firstRow, firstRow + totalRows - 1, firstColumn, firstColumn + totalColumns - 1));
        }

        internal bool InMerge(int row, int column)
        {
            foreach (CellRangeAddress a in merges)
            {
                if (a.NumberOfCells > 1 && a.IsInRange(row, column)) { return true; }
            }
            return false;
        }

        /// <summary>列宽（字符数）</summary>
        public void SetColumnWidth(int column, double width)
        {
            columnWidths[column] = width;
        }

        /// <summary>行高（磅）</summary>
        public void SetRowHeight(int row, double height)
        {
            rowHeights[row] = height;
        }

        internal static double TextWidth(string s)
        {
            double w = 0;
            foreach (char ch in s) { w += ch > 0xFF ? 2 : 1; }
            return w;
        }
    }

    public class Cell
    {
        private object value;
        private Style style = new Style();

        internal Cell(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; internal set; }
        public int Column { get; internal set; }

        internal Style Style { get { return style; } }

        public object Value
        {
            get { return value; }
            set { PutValue(value); }
        }

        /// <summary>单元格内容的文字形式</summary>
        public string StringValue
        {
            get
            {
                // These fixed formats ignore any number format on the cell: 2.50 gives "2.5", and
                // a DateTime at midnight shows only its date part. Aspose.Cells formats
                // StringValue with the cell's display format.
                if (value == null) { return string.Empty; }
                if (value is DateTime)
                {
                    DateTime d = (DateTime)value;
                    return d.TimeOfDay.Ticks == 0 ? d.ToString("yyyy-M-d") : d.ToString("yyyy-M-d H:mm:ss");
                }
                if (value is bool) { return (bool)value ? "TRUE" : "FALSE"; }
                if (value is double) { return ((double)value).ToString("0.##########", System.Globalization.CultureInfo.InvariantCulture); }
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>内容的 HTML 形式（上下标用 sub/sup，换行用 br）；写入时去掉标签取文字</summary>
        public string HtmlString
        {
            get
            {
                // Markup here covers only superscript and subscript runs kept from a loaded file,
                // and PutValue clears it. Aspose.Cells also writes font names, sizes and colours
                // into HtmlString.
                if (rich != null) { return rich; }
                return Encode(StringValue);
            }
            set
            {
                string s = Regex.Replace(value ?? "", "(?i)<br\\s*/?>", "\n");
                s = Regex.Replace(s, "(?i)</(p|div|tr)>", "\n");
                s = Regex.Replace(s, "<[^>]*>", "");
                PutValue(System.Net.WebUtility.HtmlDecode(s).TrimEnd('\n'));
            }
        }

        private string rich;

        private static string Encode(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r\n", "<br>").Replace("\n", "<br>");
        }

        public void PutValue(object v)
        {
            rich = null;
            if (v is int || v is long || v is short || v is float || v is decimal)
            {
                v = Convert.ToDouble(v);
            }
            value = v;
        }

        /// <summary>样式的副本</summary>
        public Style GetStyle()
        {
            return style.Clone();
        }

        public void SetStyle(Style s)
        {
            style = s.Clone();
        }

        internal void CopyFrom(Cell other)
        {
            value = other.value;
            rich = other.rich;
            style = other.style.Clone();
        }

        internal void LoadFrom(IWorkbook wb, ICell ic)
        {
            // Error, blank and other cell types, including formulas whose cached result is an
            // error, fall through and leave Value null. Aspose.Cells gives an error cell its error
            // text, such as #DIV/0!, as its Value.
            CellType t = ic.CellType == CellType.Formula ? ic.CachedFormulaResultType : ic.CellType;
            switch (t)
            {
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(ic)) { PutValue(ic.DateCellValue); }
                    else { PutValue(ic.NumericCellValue); }
                    break;
                case CellType.String:
                    PutValue(ic.StringCellValue);
                    rich = RichHtml(wb, ic.RichStringCellValue);
                    break;
                case CellType.Boolean:
                    PutValue(ic.BooleanCellValue);
                    break;
            }
            ICellStyle cs = ic.CellStyle;
            if (cs == null) { return; }
            IFont f = cs.GetFont(wb);
            style.Font.Name = f.FontName;
            style.Font.Size = f.FontHeightInPoints;
            style.Font.IsBold = f.IsBold;
            style.IsTextWrapped = cs.WrapText;
            style.HorizontalAlignment = cs.Alignment == HorizontalAlignment.Center ? TextAlignmentType.Center
                : cs.Alignment == HorizontalAlignment.Left ? TextAlignmentType.Left
                : cs.Alignment == HorizontalAlignment.Right ? TextAlignmentType.Right : TextAlignmentType.General;
            style.VerticalAlignment = cs.VerticalAlignment == VerticalAlignment.Center ? TextAlignmentType.Center
                : cs.VerticalAlignment == VerticalAlignment.Top ? TextAlignmentType.Top : TextAlignmentType.Bottom;
            style.Borders[BorderType.TopBorder].LineStyle = Border.FromNpoi(cs.BorderTop);
            style.Borders[BorderType.BottomBorder].LineStyle = Border.FromNpoi(cs.BorderBottom);
            style.Borders[BorderType.LeftBorder].LineStyle = Border.FromNpoi(cs.BorderLeft);
            style.Borders[BorderType.RightBorder].LineStyle = Border.FromNpoi(cs.BorderRight);
        }

        /// <summary>带格式的文字：上标、下标的片段写成 sup/sub，其余照原样</summary>
        private static string RichHtml(IWorkbook wb, IRichTextString rts)
        {
            if (rts == null || rts.NumFormattingRuns == 0) { return null; }
            string text = rts.String;
            StringBuilder sb = new StringBuilder();
            bool any = false;
            int pos = 0;
            for (int i = 0; i < rts.NumFormattingRuns; i++)
            {
                int start = rts.GetIndexOfFormattingRun(i);
                int end = i + 1 < rts.NumFormattingRuns ? rts.GetIndexOfFormattingRun(i + 1) : text.Length;
                if (start > pos) { sb.Append(Encode(text.Substring(pos, start - pos))); }
                IFont f = null;
                if (rts is XSSFRichTextString) { f = ((XSSFRichTextString)rts).GetFontOfFormattingRun(i); }
                else if (rts is HSSFRichTextString) { f = wb.GetFontAt(((HSSFRichTextString)rts).GetFontOfFormattingRun(i)); }
                string part = Encode(text.Substring(start, Math.Max(0, end - start)));
                if (f != null && f.TypeOffset == FontSuperScript.Super) { part = "<sup>" + part + "</sup>"; any = true; }
                else if (f != null && f.TypeOffset == FontSuperScript.Sub) { part = "<sub>" + part + "</sub>"; any = true; }
                sb.Append(part);
                pos = Math.Max(pos, end);
            }
            if (pos < text.Length) { sb.Append(Encode(text.Substring(pos))); }
            return any ? sb.ToString() : null;
        }

        internal void WriteTo(ICell ic, ICellStyle cs)
        {
            if (value is double) { ic.SetCellValue((double)value); }
            else if (value is DateTime) { ic.SetCellValue((DateTime)value); }
            else if (value is bool) { ic.SetCellValue((bool)value); }
            else if (value != null) { ic.SetCellValue(Convert.ToString(value)); }
            ic.CellStyle = cs;
        }
    }

    public class Range
    {
        private Cells cells;

        internal Range(Cells cells, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            this.cells = cells;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int FirstRow { get; private set; }
        public int FirstColumn { get; private set; }
        public int RowCount { get; private set; }
        public int ColumnCount { get; private set; }

        /// <summary>把 source 区域的值与样式复制到本区域左上角起</summary>
        public void Copy(Range source)
        {
            // Only values, rich text and styles are copied, cell by cell from the top-left corner.
            // Merges and pictures in the source stay where they are, whereas Aspose.Cells
            // Range.Copy brings them along.
            for (int r = 0; r < source.RowCount; r++)
            {
                for (int c = 0; c < source.ColumnCount; c++)
                {
                    cells[FirstRow + r, FirstColumn + c].CopyFrom(source.cells[source.FirstRow + r, source.FirstColumn + c]);
                }
            }
        }
    }

    public class Font
    {
        public Font()
        {
            Name = "宋体";
            Size = 11;
        }
        public string Name { get; set; }
        public double Size { get; set; }
        public bool IsBold { get; set; }

        internal Font Clone() { return (Font)MemberwiseClone(); }
    }

    public class Border
    {
        public Border()
        {
            Color = System.Drawing.Color.Black;
        }
        public CellBorderType LineStyle { get; set; }
        /// <summary>
        /// Color is kept and cloned but never written by Worksheet.Write, and loading never sets
        /// it. Border colours are therefore lost on save and read back as black, whereas
        /// Aspose.Cells saves them.
        /// </summary>
        public System.Drawing.Color Color { get; set; }

        internal static BorderStyle ToNpoi(CellBorderType t)
        {
            switch (t)
            {
                case CellBorderType.Thin: return BorderStyle.Thin;
                case CellBorderType.Medium: return BorderStyle.Medium;
                case CellBorderType.Dashed: return BorderStyle.Dashed;
                case CellBorderType.Dotted: return BorderStyle.Dotted;
                case CellBorderType.Thick: return BorderStyle.Thick;
                case CellBorderType.Double: return BorderStyle.Double;
                default: return BorderStyle.None;
            }
        }

        internal static CellBorderType FromNpoi(BorderStyle b)
        {
            switch (b)
            {
                case BorderStyle.None: return CellBorderType.None;
                case BorderStyle.Medium: return CellBorderType.Medium;
                case BorderStyle.Dashed: return CellBorderType.Dashed;
                case BorderStyle.Dotted: return CellBorderType.Dotted;
                case BorderStyle.Thick: return CellBorderType.Thick;
                case BorderStyle.Double: return CellBorderType.Double;
                // NPOI styles this enum lacks, such as Hair or MediumDashed, read back as Thin;
                // Aspose.Cells has its own values for them.
                default: return CellBorderType.Thin;
            }
        }
    }

    public class BorderCollection
    {
        private Border[] borders = { new Border(), new Border(), new Border(), new Border() };

        public Border this[BorderType type] { get { return borders[(int)type]; } }

        internal BorderCollection Clone()
        {
            BorderCollection b = new BorderCollection();
            for (int i = 0; i < 4; i++)
            {
                b.borders[i].LineStyle = borders[i].LineStyle;
                b.borders[i].Color = borders[i].Color;
            }
            return b;
        }
    }

    public class Style
    {
        private Font font = new Font();
        private BorderCollection borders = new BorderCollection();

        public Font Font { get { return font; } }
        public BorderCollection Borders { get { return borders; } }
        public TextAlignmentType HorizontalAlignment { get; set; }
        public TextAlignmentType VerticalAlignment { get; set; }
        public bool IsTextWrapped { get; set; }

        internal Style Clone()
        {
            Style s = (Style)MemberwiseClone();
            s.font = font.Clone();
            s.borders = borders.Clone();
            return s;
        }

        internal string Key()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(font.Name).Append('|').Append(font.Size).Append('|').Append(font.IsBold);
            sb.Append('|').Append(HorizontalAlignment).Append(VerticalAlignment).Append(IsTextWrapped);
            foreach (BorderType t in Enum.GetValues(typeof(BorderType))) { sb.Append('|').Append(borders[t].LineStyle); }
            return sb.ToString();
        }
    }
}

namespace Aspose.Cells.Drawing
{
    /// <summary>表中的图片：位置取自锚点，大小为图片像素</summary>
    public class Shape
    {
        internal byte[] data;
        internal PictureType pictureType;

        internal Shape(IPicture p, int index)
        {
            IClientAnchor a = p.ClientAnchor;
            UpperLeftRow = a.Row1;
            UpperLeftColumn = a.Col1;
            LowerRightRow = a.Row2;
            LowerRightColumn = a.Col2;
            data = p.PictureData.Data;
            pictureType = p.PictureData.PictureType;
            Name = p is IShape && !string.IsNullOrEmpty(((IShape)p).ShapeName) ? ((IShape)p).ShapeName : "Picture " + index;
            try
            {
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(new MemoryStream(data)))
                {
                    Width = img.Width;
                    Height = img.Height;
                }
            }
            catch (Exception)
            {
                // If System.Drawing cannot decode the data, the size falls back to 64 px per
                // anchored column and 20 px per row: columns 1–2 and rows 3–5 give 128 × 60.
                // Aspose.Cells derives Width and Height from the drawn shape instead.
                Width = (LowerRightColumn - UpperLeftColumn + 1) * 64;
                Height = (LowerRightRow - UpperLeftRow + 1) * 20;
            }
        }

        public string Name { get; set; }
        public int UpperLeftRow { get; set; }
        public int UpperLeftColumn { get; set; }
        public int LowerRightRow { get; set; }
        public int LowerRightColumn { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>把图片写到文件；要求的格式与原图不同时经 System.Drawing 转换</summary>
        public void ToImage(string fileName, Aspose.Cells.Rendering.ImageOrPrintOptions options)
        {
            System.Drawing.Imaging.ImageFormat want = options != null ? options.ImageFormat : null;
            bool same = want == null
                || (want.Equals(System.Drawing.Imaging.ImageFormat.Png) && pictureType == PictureType.PNG)
                || (want.Equals(System.Drawing.Imaging.ImageFormat.Jpeg) && pictureType == PictureType.JPEG);
            if (same)
            {
                File.WriteAllBytes(fileName, data);
                return;
            }
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(new MemoryStream(data)))
            {
                img.Save(fileName, want);
            }
        }
    }
}

namespace Aspose.Cells.Rendering
{
    public enum TiffCompression { CompressionNone, CompressionRLE, CompressionCCITT3, CompressionCCITT4, CompressionLZW }

    /// <summary>图片输出选项；本替身只用 ImageFormat</summary>
    public class ImageOrPrintOptions
    {
        public ImageOrPrintOptions()
        {
            ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
        }
        public System.Drawing.Imaging.ImageFormat ImageFormat { get; set; }
        public bool Transparent { get; set; }
        public bool AllColumnsInOnePagePerSheet { get; set; }
        public bool IsCellAutoFit { get; set; }
        public bool OnlyArea { get; set; }
        public System.Drawing.Imaging.PixelFormat PixelFormat { get; set; }
        public TiffCompression TiffCompression { get; set; }
        public int HorizontalResolution { get; set; }
        public int VerticalResolution { get; set; }
    }
}
