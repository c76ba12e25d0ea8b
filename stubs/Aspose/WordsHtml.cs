// Stand-in for Aspose.Words HTML import/export (paid licence, not served).
// HtmlReader turns HTML into paragraphs, runs, tables and pictures: block elements (p, div, h1-h6,
// li, ...) become paragraphs, br a line break, table/tr/td tables, img pictures read from the file
// that src names (alt is kept as the picture's description), and b/i/u/sub/sup/font/span and the
// style properties text-align, font-family, font-size, font-weight give the formatting.
// HtmlWriter writes paragraphs, runs, tables and pictures as plain HTML; pictures go to files
// beside the HTML file (data URIs for a fragment).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Words.Drawing;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    internal class HtmlReader
    {
        private class Level
        {
            internal string tag;
            internal Font font = new Font();
            internal ParagraphAlignment? align;
        }

        private class TableState
        {
            internal Table table;
            internal Row row;
            internal CompositeNode container;
            internal Paragraph para;
            internal bool reuse;
        }

        private static readonly Regex Token = new Regex(@"<!--.*?-->|<!\[CDATA\[.*?\]\]>|<!\w[^>]*>|<(/?)([a-zA-Z][a-zA-Z0-9:]*)((?:[^>""']|""[^""]*""|'[^']*')*)>|[^<]+|<", RegexOptions.Singleline);
        private static readonly Regex Attr = new Regex(@"([a-zA-Z_:][-a-zA-Z0-9_:]*)\s*(?:=\s*(""[^""]*""|'[^']*'|[^\s>]+))?");
        private static readonly HashSet<string> Blocks = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "dl", "dt", "dd", "blockquote", "center", "pre", "address", "hr", "form", "fieldset", "section", "article", "header", "footer" };
        /// <summary>
        /// The contents of style elements are dropped here, so rules from an embedded stylesheet
        /// never reach the text; Aspose.Words applies such stylesheets when it imports HTML.
        /// </summary>
        private static readonly HashSet<string> Skipped = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "script", "style", "head", "title", "xml" };

        private Document doc;
        private ParagraphFormat format;
        private CompositeNode container;
        private Paragraph para;
        private bool fresh = true;
        private List<Level> levels = new List<Level>();
        private Stack<TableState> tables = new Stack<TableState>();

        internal HtmlReader(Document doc, Paragraph at, ParagraphFormat format)
        {
            this.doc = doc;
            this.format = format;
            para = at;
            container = at.ParentNode;
            if (at.kids.Count == 0) { at.ParagraphFormat.MergeFrom(format); }
            levels.Add(new Level());
        }

        /// <summary>读入 HTML，返回最后一个段落</summary>
        internal Paragraph Read(string html)
        {
            int skip = 0;
            foreach (Match m in Token.Matches(html))
            {
                string tag = m.Groups[2].Value.ToLower();
                if (!m.Groups[2].Success)
                {
                    if (skip == 0 && !m.Value.StartsWith("<!")) { Text(WebUtility.HtmlDecode(m.Value)); }
                    continue;
                }
                bool close = m.Groups[1].Value == "/";
                if (Skipped.Contains(tag))
                {
                    if (!m.Groups[3].Value.EndsWith("/")) { skip = Math.Max(0, skip + (close ? -1 : 1)); }
                    continue;
                }
                if (skip > 0) { continue; }
                Dictionary<string, string> attrs = Attributes(m.Groups[3].Value);
                if (close) { Close(tag); }
                else { Open(tag, attrs, m.Groups[3].Value.EndsWith("/")); }
            }
            return para;
        }

        private static Dictionary<string, string> Attributes(string s)
        {
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match a in Attr.Matches(s))
            {
                string v = a.Groups[2].Value;
                if (v.Length > 1 && (v[0] == '"' || v[0] == '\'')) { v = v.Substring(1, v.Length - 2); }
                d[a.Groups[1].Value] = WebUtility.HtmlDecode(v);
            }
            string style;
            if (d.TryGetValue("style", out style))
            {
                foreach (string decl in style.Split(';'))
                {
                    int i = decl.IndexOf(':');
                    if (i > 0) { d["css-" + decl.Substring(0, i).Trim().ToLower()] = decl.Substring(i + 1).Trim(); }
                }
            }
            return d;
        }

        private void Open(string tag, Dictionary<string, string> a, bool selfClosing)
        {
            switch (tag)
            {
                case "br":
                    Inline().AppendChild(NewRun("\n"));
                    return;
                case "img":
                    Picture(a);
                    return;
                case "table":
                    OpenTable(a);
                    return;
                case "tr":
                    if (tables.Count == 0) { return; }
                    tables.Peek().row = (Row)tables.Peek().table.AppendChild(new Row(doc));
                    return;
                case "td":
                case "th":
                    OpenCell(a, tag == "th");
                    return;
            }
            if (selfClosing) { return; }
            Level lv = new Level();
            lv.tag = tag;
            lv.font.CopyFrom(levels[levels.Count - 1].font);
            lv.align = levels[levels.Count - 1].align;
            string v;
            if (tag == "b" || tag == "strong" || tag == "th") { lv.font.bold = true; }
            if (tag == "i" || tag == "em") { lv.font.italic = true; }
            if (tag == "u") { lv.font.underline = true; }
            if (tag == "sub") { lv.font.vertical = -1; }
            if (tag == "sup") { lv.font.vertical = 1; }
            // In this stub, h1 to h6 only set bold and a fixed font size. Aspose.Words gives these
            // paragraphs the built-in Heading 1 to Heading 6 styles.
            if (tag.Length == 2 && tag[0] == 'h' && char.IsDigit(tag[1]))
            {
                lv.font.bold = true;
                lv.font.size = new double[] { 24, 18, 14, 12, 10, 8 }[Math.Min(5, tag[1] - '1')];
            }
            if (a.TryGetValue("face", out v)) { lv.font.name = v.Split(',')[0].Trim(' ', '\'', '"'); }
            if (a.TryGetValue("css-font-family", out v)) { lv.font.name = v.Split(',')[0].Trim(' ', '\'', '"'); }
            if (tag == "font" && a.TryGetValue("size", out v))
            {
                int n;
                if (int.TryParse(v, out n)) { lv.font.size = new double[] { 7.5, 10, 12, 13.5, 18, 24, 36 }[Math.Max(1, Math.Min(7, n)) - 1]; }
            }
            if (a.TryGetValue("css-font-size", out v))
            {
                double size = Length(v);
                if (size > 0) { lv.font.size = size; }
            }
            if (a.TryGetValue("css-font-weight", out v)) { lv.font.bold = v == "bold" || v == "bolder" || (v.Length == 3 && string.Compare(v, "600", StringComparison.Ordinal) >= 0); }
            if (a.TryGetValue("css-font-style", out v)) { lv.font.italic = v == "italic"; }
            string align = a.TryGetValue("css-text-align", out v) ? v : a.TryGetValue("align", out v) ? v : tag == "center" ? "center" : null;
            if (align != null)
            {
                align = align.ToLower();
                lv.align = align == "center" ? ParagraphAlignment.Center : align == "right" ? ParagraphAlignment.Right
                    : align == "justify" ? ParagraphAlignment.Justify : ParagraphAlignment.Left;
            }
            levels.Add(lv);
            // In this stub, li, ul and ol only start plain paragraphs with no bullet or number.
            // Aspose.Words turns HTML lists into Word list paragraphs.
            if (Blocks.Contains(tag))
            {
                if (!fresh || para.kids.Count > 0) { NewParagraph(); }
                fresh = true;
                if (lv.align.HasValue) { para.ParagraphFormat.Alignment = lv.align.Value; }
                if (tag == "hr") { fresh = false; }
            }
        }

        private void Close(string tag)
        {
            if (tag == "table")
            {
                CloseTable();
                return;
            }
            if (tag == "tr" || tag == "td" || tag == "th") { return; }
            for (int i = levels.Count - 1; i > 0; i--)
            {
                if (levels[i].tag == tag)
                {
                    levels.RemoveRange(i, levels.Count - i);
                    break;
                }
            }
            if (Blocks.Contains(tag)) { fresh = false; }
        }

        private void OpenTable(Dictionary<string, string> a)
        {
            TableState ts = new TableState();
            ts.container = container;
            ts.para = para;
            ts.table = new Table(doc);
            string v;
            ts.table.border = a.TryGetValue("border", out v) && v != "0" || a.ContainsKey("css-border") || a.ContainsKey("css-border-collapse");
            // 光标处是空段落时表格插在它前面，表后的内容接着用这个段落
            ts.reuse = fresh && para.kids.Count == 0 && para.ParentNode == container;
            if (ts.reuse) { container.InsertBefore(ts.table, para); }
            else { container.InsertAfter(ts.table, para.ParentNode == container ? para : container.LastChild); }
            tables.Push(ts);
            levels.Add(new Level { tag = "table", font = Copy(levels[levels.Count - 1].font) });
        }

        private void OpenCell(Dictionary<string, string> a, bool header)
        {
            if (tables.Count == 0) { return; }
            TableState ts = tables.Peek();
            if (ts.row == null) { ts.row = (Row)ts.table.AppendChild(new Row(doc)); }
            Cell cell = (Cell)ts.row.AppendChild(new Cell(doc));
            string v;
            int span;
            // Only colspan is read here, and rowspan is ignored. Aspose.Words imports rowspan as
            // vertically merged cells.
            if (a.TryGetValue("colspan", out v) && int.TryParse(v, out span) && span > 1) { cell.colSpan = span; }
            container = cell;
            para = (Paragraph)cell.AppendChild(NewParagraphNode());
            fresh = true;
            string align = a.TryGetValue("css-text-align", out v) ? v : a.TryGetValue("align", out v) ? v : null;
            if (align != null)
            {
                para.ParagraphFormat.Alignment = align.ToLower() == "center" ? ParagraphAlignment.Center
                    : align.ToLower() == "right" ? ParagraphAlignment.Right : ParagraphAlignment.Left;
            }
            // 单元格内的字体自 table 一级起算
            for (int i = levels.Count - 1; i > 0; i--)
            {
                if (levels[i].tag == "table") { levels.RemoveRange(i + 1, levels.Count - i - 1); break; }
            }
            Level lv = new Level { tag = "td", font = Copy(levels[levels.Count - 1].font) };
            if (header) { lv.font.bold = true; }
            levels.Add(lv);
        }

        private void CloseTable()
        {
            if (tables.Count == 0) { return; }
            TableState ts = tables.Pop();
            for (int i = levels.Count - 1; i > 0; i--)
            {
                if (levels[i].tag == "table") { levels.RemoveRange(i, levels.Count - i); break; }
            }
            foreach (Row r in ts.table.Rows)
            {
                if (r.kids.Count == 0) { r.AppendChild(new Cell(doc)); }
                foreach (Cell c in r.Cells)
                {
                    if (!(c.LastChild is Paragraph)) { c.AppendChild(NewParagraphNode()); }
                }
            }
            container = ts.container;
            if (ts.reuse)
            {
                para = ts.para;
            }
            else
            {
                para = NewParagraphNode();
                container.InsertAfter(para, ts.table);
            }
            if (ts.table.kids.Count == 0) { container.kids.Remove(ts.table); }
            fresh = true;
        }

        private static Font Copy(Font f)
        {
            Font c = new Font();
            c.CopyFrom(f);
            return c;
        }

        private void Text(string s)
        {
            s = Regex.Replace(s, "[ \t\r\n]+", " ");
            if (s.Length == 0) { return; }
            if (s == " " && (fresh && para.kids.Count == 0 || !fresh)) { return; }
            Paragraph p = Inline();
            if (p.kids.Count == 0 || (p.LastChild is Run && ((Run)p.LastChild).Text.EndsWith("\n"))) { s = s.TrimStart(' '); }
            if (s.Length > 0) { p.AppendChild(NewRun(s)); }
        }

        /// <summary>行内内容所在段落：上一个块已结束时另起一段</summary>
        private Paragraph Inline()
        {
            if (!fresh)
            {
                NewParagraph();
                fresh = true;
                ParagraphAlignment? align = levels[levels.Count - 1].align;
                if (align.HasValue) { para.ParagraphFormat.Alignment = align.Value; }
            }
            return para;
        }

        private void NewParagraph()
        {
            Paragraph p = NewParagraphNode();
            container.InsertAfter(p, para.ParentNode == container ? para : container.LastChild);
            para = p;
        }

        private Paragraph NewParagraphNode()
        {
            Paragraph p = new Paragraph(doc);
            p.ParagraphFormat.MergeFrom(format);
            return p;
        }

        private Run NewRun(string text)
        {
            Run r = new Run(doc, text);
            r.Font.CopyFrom(levels[levels.Count - 1].font);
            if (r.Font.name != null && r.Font.nameFarEast == null) { r.Font.nameFarEast = r.Font.name; }
            return r;
        }

        private void Picture(Dictionary<string, string> a)
        {
            string src;
            if (!a.TryGetValue("src", out src)) { return; }
            byte[] bytes = LoadImage(src);
            if (bytes == null) { return; }
            Shape sh = new Shape(doc, ShapeType.Image);
            sh.ImageData.bytes = bytes;
            string v;
            if (a.TryGetValue("alt", out v)) { sh.alternativeText = v; }
            double w = a.TryGetValue("css-width", out v) || a.TryGetValue("width", out v) ? Length(v) : 0;
            double h = a.TryGetValue("css-height", out v) || a.TryGetValue("height", out v) ? Length(v) : 0;
            if (w <= 0 || h <= 0)
            {
                try
                {
                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(new MemoryStream(bytes)))
                    {
                        double iw = img.Width * 0.75, ih = img.Height * 0.75;
                        if (w <= 0 && h <= 0) { w = iw; h = ih; }
                        else if (w <= 0) { w = iw * h / ih; }
                        else { h = ih * w / iw; }
                    }
                }
                catch (Exception)
                {
                    w = w > 0 ? w : 72;
                    h = h > 0 ? h : 72;
                }
            }
            sh.Width = w;
            sh.Height = h;
            Inline().AppendChild(sh);
        }

        /// <summary>src：data URI、绝对路径，或相对于网站根目录 / 当前目录的路径</summary>
        private static byte[] LoadImage(string src)
        {
            try
            {
                if (src.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                {
                    int i = src.IndexOf("base64,", StringComparison.OrdinalIgnoreCase);
                    return i < 0 ? null : Convert.FromBase64String(src.Substring(i + 7));
                }
                string path = Uri.UnescapeDataString(src.Split('?')[0]);
                if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) { path = new Uri(path).LocalPath; }
                // Only data URIs and local file paths load in this stub, so an http or https src
                // gives null and the picture is left out. Aspose.Words downloads such images by
                // default.
                string[] tries = { path, path.Replace('\\', '/'), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Replace('\\', '/').TrimStart('/', '~')) };
                foreach (string t in tries)
                {
                    if (t.Length > 0 && File.Exists(t)) { return File.ReadAllBytes(t); }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>CSS / HTML 长度换算为磅：px×0.75，pt，em/数字按 px</summary>
        private static double Length(string v)
        {
            Match m = Regex.Match(v ?? "", @"^\s*([0-9.]+)\s*(px|pt|em|cm|mm|in|%)?", RegexOptions.IgnoreCase);
            double n;
            if (!m.Success || !double.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out n)) { return 0; }
            switch (m.Groups[2].Value.ToLower())
            {
                case "pt": return n;
                case "em": return n * 12;
                case "cm": return n * 28.35;
                case "mm": return n * 2.835;
                case "in": return n * 72;
                case "%": return 0;
                default: return n * 0.75;
            }
        }
    }

    internal static class HtmlWriter
    {
        internal static void Save(Document doc, string fileName)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            string name = Path.GetFileName(fileName);
            int n = 0;
            StringBuilder sb = new StringBuilder();
            sb.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body>\r\n");
            foreach (Section s in doc.Sections)
            {
                Write(sb, s.Body, bytes =>
                {
                    string file = name + "." + (++n).ToString("000") + "." + Extension(bytes);
                    File.WriteAllBytes(Path.Combine(dir, file), bytes);
                    return Uri.EscapeDataString(file);
                });
            }
            sb.Append("</body></html>");
            File.WriteAllText(fileName, sb.ToString(), new UTF8Encoding(false));
        }

        internal static string Fragment(Node node)
        {
            StringBuilder sb = new StringBuilder();
            Write(sb, node, bytes => "data:image/" + Extension(bytes) + ";base64," + Convert.ToBase64String(bytes));
            return sb.ToString();
        }

        /// <summary>只转义 &amp; &lt; &gt; 和引号，其余字符照原样</summary>
        internal static string Escape(string s)
        {
            return (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        internal static string Extension(byte[] b)
        {
            if (b.Length > 3 && b[0] == 0x89 && b[1] == 'P') { return "png"; }
            if (b.Length > 2 && b[0] == 0xFF && b[1] == 0xD8) { return "jpeg"; }
            if (b.Length > 2 && b[0] == 'G' && b[1] == 'I') { return "gif"; }
            if (b.Length > 2 && b[0] == 'B' && b[1] == 'M') { return "bmp"; }
            if (b.Length > 4 && b[0] == 0xD7 && b[1] == 0xCD) { return "wmf"; }
            if (b.Length > 44 && b[40] == ' ' && b[41] == 'E' && b[42] == 'M' && b[43] == 'F') { return "emf"; }
            return "png";
        }

        private static void Write(StringBuilder sb, Node node, Func<byte[], string> image)
        {
            if (node is Paragraph)
            {
                Paragraph p = (Paragraph)node;
                sb.Append("<p style=\"margin:0pt");
                if (p.ParagraphFormat.alignment.HasValue) { sb.Append(";text-align:").Append(p.ParagraphFormat.Alignment.ToString().ToLower()); }
                sb.Append("\">");
                int len = sb.Length;
                foreach (Node c in p.kids) { Write(sb, c, image); }
                if (sb.Length == len) { sb.Append("&#xa0;"); }
                sb.Append("</p>\r\n");
            }
            else if (node is Run)
            {
                Run r = (Run)node;
                if (r.pictures != null)
                {
                    foreach (byte[] b in r.pictures) { sb.Append("<img src=\"").Append(image(b)).Append("\" />"); }
                }
                if (string.IsNullOrEmpty(r.Text)) { return; }
                Font f = r.Font;
                List<string> css = new List<string>();
                if (f.name != null) { css.Add("font-family:'" + f.NameFarEast + "'"); }
                if (f.size.HasValue) { css.Add("font-size:" + f.Size.ToString(CultureInfo.InvariantCulture) + "pt"); }
                if (f.bold == true) { css.Add("font-weight:bold"); }
                if (f.italic == true) { css.Add("font-style:italic"); }
                if (f.underline == true) { css.Add("text-decoration:underline"); }
                string text = Escape(r.Text).Replace("\n", "<br />").Replace("\t", "&#x9;");
                if (f.vertical != 0) { text = f.vertical < 0 ? "<sub>" + text + "</sub>" : "<sup>" + text + "</sup>"; }
                sb.Append(css.Count > 0 ? "<span style=\"" + string.Join(";", css.ToArray()) + "\">" + text + "</span>" : text);
            }
            else if (node is Table)
            {
                Table t = (Table)node;
                sb.Append(t.border ? "<table border=\"1\" cellspacing=\"0\" cellpadding=\"0\" style=\"border-collapse:collapse\">" : "<table cellspacing=\"0\" cellpadding=\"0\">");
                foreach (Row row in t.Rows)
                {
                    sb.Append("<tr>");
                    foreach (Cell c in row.Cells)
                    {
                        sb.Append(c.colSpan > 1 ? "<td colspan=\"" + c.colSpan + "\">" : "<td>");
                        foreach (Node k in c.kids) { Write(sb, k, image); }
                        sb.Append("</td>");
                    }
                    sb.Append("</tr>\r\n");
                }
                sb.Append("</table>\r\n");
            }
            else if (node is Shape)
            {
                Shape sh = (Shape)node;
                if (sh.ImageData.bytes != null)
                {
                    sb.Append("<img src=\"").Append(image(sh.ImageData.bytes)).Append("\" width=\"").Append(Math.Round(sh.Width / 0.75))
                        .Append("\" height=\"").Append(Math.Round(sh.Height / 0.75)).Append("\"");
                    if (sh.alternativeText != null) { sb.Append(" alt=\"").Append(Escape(sh.alternativeText)).Append("\""); }
                    sb.Append(" />");
                }
                else
                {
                    // 文本框的段落以换行分开，写在所在段落之内
                    bool first = true;
                    foreach (Node k in sh.kids)
                    {
                        if (!first) { sb.Append("<br />"); }
                        first = false;
                        foreach (Node c in k is CompositeNode ? ((CompositeNode)k).kids : new List<Node>()) { Write(sb, c, image); }
                    }
                }
            }
            else if (node is Inline)
            {
                sb.Append(Escape(node.GetText()));
            }
            else if (node is CompositeNode)
            {
                foreach (Node k in ((CompositeNode)node).kids) { Write(sb, k, image); }
            }
        }
    }
}
