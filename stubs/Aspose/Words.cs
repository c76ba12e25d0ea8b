// Stand-in for Aspose.Words (paid licence, not served): only the members the program calls.
// A document is a tree of nodes in memory (sections, body, headers/footers, paragraphs, runs,
// tables, shapes); WordsDocx.cs reads and writes it as docx through NPOI (XWPF), WordsHtml.cs
// reads and writes HTML. Not done here: PDF output (NotSupportedException), the binary .doc format
// (a .doc file is read when it holds docx or HTML, and written as docx), and real page layout
// (LayoutCollector estimates pages from text length, font size and line spacing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aspose.Words.Drawing;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    public enum SaveFormat { Doc, Docx, Html, Text, Pdf }

    public enum NodeType { Any, Document, Section, Body, HeaderFooter, Paragraph, Run, Table, Row, Cell, Shape, OfficeMath, Other }

    public enum HeaderFooterType { HeaderEven, HeaderPrimary, FooterEven, FooterPrimary, HeaderFirst, FooterFirst }

    public enum ParagraphAlignment { Left, Center, Right, Justify }

    public enum LineSpacingRule { AtLeast, Exactly, Multiple }

    public enum LineStyle { None, Single, Thick, Double, Dot }

    public enum PaperSize { A3, A4, A5, B4, B5, Letter, Custom }

    public enum Orientation { Portrait, Landscape }

    public enum NumberStyle { Arabic, UppercaseRoman, LowercaseRoman, UppercaseLetter, LowercaseLetter, Bullet, SimpChinNum1, Other }

    /// <summary>节点：文档树中的一项</summary>
    public abstract class Node
    {
        internal Document doc;
        internal CompositeNode parent;

        protected Node(Document doc)
        {
            this.doc = doc;
        }

        public abstract NodeType NodeType { get; }

        public Document Document { get { return doc; } }

        public CompositeNode ParentNode { get { return parent; } }

        public Node NextSibling
        {
            get
            {
                if (parent == null) { return null; }
                int i = parent.kids.IndexOf(this);
                return i + 1 < parent.kids.Count ? parent.kids[i + 1] : null;
            }
        }

        public Node PreviousSibling
        {
            get
            {
                if (parent == null) { return null; }
                int i = parent.kids.IndexOf(this);
                return i > 0 ? parent.kids[i - 1] : null;
            }
        }

        /// <summary>节点文字；段落以 \r 结尾</summary>
        public virtual string GetText() { return string.Empty; }

        /// <summary>以指定格式输出本节点：Html 或 Text</summary>
        public string ToString(SaveFormat format)
        {
            if (format == SaveFormat.Html) { return HtmlWriter.Fragment(this); }
            if (format == SaveFormat.Text) { return GetText(); }
            throw new NotSupportedException("Aspose.Words stand-in: a node can be written as Html or Text only.");
        }
    }

    public abstract class CompositeNode : Node
    {
        internal List<Node> kids = new List<Node>();

        protected CompositeNode(Document doc) : base(doc) { }

        public NodeCollection ChildNodes { get { return new NodeCollection(this, NodeType.Any); } }

        public Node FirstChild { get { return kids.Count > 0 ? kids[0] : null; } }

        public Node LastChild { get { return kids.Count > 0 ? kids[kids.Count - 1] : null; } }

        public Node AppendChild(Node node)
        {
            return InsertAt(kids.Count, node);
        }

        /// <summary>插到 refChild 前；refChild 为 null 时加在末尾</summary>
        public Node InsertBefore(Node node, Node refChild)
        {
            return refChild == null ? AppendChild(node) : InsertAt(kids.IndexOf(refChild), node);
        }

        /// <summary>插到 refChild 后；refChild 为 null 时加在开头</summary>
        public Node InsertAfter(Node node, Node refChild)
        {
            return InsertAt(refChild == null ? 0 : kids.IndexOf(refChild) + 1, node);
        }

        private Node InsertAt(int index, Node node)
        {
            if (node.parent != null)
            {
                int old = node.parent.kids.IndexOf(node);
                if (node.parent == this && old < index) { index--; }
                node.parent.kids.RemoveAt(old);
            }
            node.parent = this;
            kids.Insert(index, node);
            return node;
        }

        /// <summary>只支持 "//类型名"（所有后代）和 "类型名"（子节点），类型名如 Table、Paragraph</summary>
        public NodeList SelectNodes(string xpath)
        {
            // Only a single step is read here: a path such as "//Table//Paragraph" keeps its inner
            // slashes in the name and matches nothing, whereas Aspose.Words evaluates multi-step
            // XPath expressions.
            bool deep = xpath.StartsWith("//");
            string name = xpath.TrimStart('/');
            List<Node> list = new List<Node>();
            foreach (Node n in deep ? Descendants() : kids)
            {
                if (n.NodeType.ToString() == name || name == "*") { list.Add(n); }
            }
            return new NodeList(list);
        }

        internal IEnumerable<Node> Descendants()
        {
            foreach (Node n in kids.ToArray())
            {
                yield return n;
                CompositeNode c = n as CompositeNode;
                if (c != null)
                {
                    foreach (Node d in c.Descendants()) { yield return d; }
                }
            }
        }

        public override string GetText()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Node n in kids) { sb.Append(n.GetText()); }
            return sb.ToString();
        }
    }

    /// <summary>子节点的活视图（按类型过滤）；越界取值为 null</summary>
    public class NodeCollection : IEnumerable
    {
        private CompositeNode owner;
        private NodeType type;

        internal NodeCollection(CompositeNode owner, NodeType type)
        {
            this.owner = owner;
            this.type = type;
        }

        internal List<Node> Items()
        {
            return owner.kids.FindAll(n => type == NodeType.Any || n.NodeType == type);
        }

        public int Count { get { return Items().Count; } }

        public Node this[int index]
        {
            get
            {
                List<Node> items = Items();
                if (index < 0) { index += items.Count; }
                return index >= 0 && index < items.Count ? items[index] : null;
            }
        }

        public IEnumerator GetEnumerator() { return Items().GetEnumerator(); }
    }

    public class NodeList : IEnumerable
    {
        private List<Node> items;

        internal NodeList(List<Node> items)
        {
            this.items = items;
        }

        public int Count { get { return items.Count; } }

        /// <summary>
        /// An index out of range, including any negative one, throws from the list in this stub,
        /// unlike Aspose.Words, whose NodeList counts a negative index from the end and gives null
        /// when out of range.
        /// </summary>
        public Node this[int index] { get { return items[index]; } }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class SectionCollection : NodeCollection
    {
        internal SectionCollection(CompositeNode owner) : base(owner, NodeType.Section) { }
        public new Section this[int index] { get { return (Section)base[index]; } }
    }

    public class ParagraphCollection : NodeCollection
    {
        internal ParagraphCollection(CompositeNode owner) : base(owner, NodeType.Paragraph) { }
        public new Paragraph this[int index] { get { return (Paragraph)base[index]; } }
    }

    public class RunCollection : NodeCollection
    {
        internal RunCollection(CompositeNode owner) : base(owner, NodeType.Run) { }
        public new Run this[int index] { get { return (Run)base[index]; } }
    }

    public class TableCollection : NodeCollection
    {
        internal TableCollection(CompositeNode owner) : base(owner, NodeType.Table) { }
        public new Table this[int index] { get { return (Table)base[index]; } }
    }

    public class HeaderFooterCollection : NodeCollection
    {
        private Section section;

        internal HeaderFooterCollection(Section owner) : base(owner, NodeType.HeaderFooter)
        {
            section = owner;
        }

        public new HeaderFooter this[int index] { get { return (HeaderFooter)base[index]; } }

        /// <summary>按类型取页眉页脚，没有时为 null</summary>
        public HeaderFooter this[HeaderFooterType type]
        {
            get
            {
                foreach (Node n in Items())
                {
                    if (((HeaderFooter)n).HeaderFooterType == type) { return (HeaderFooter)n; }
                }
                return null;
            }
        }

        public void Add(HeaderFooter node)
        {
            section.AppendChild(node);
        }
    }

    public class Document : CompositeNode
    {
        internal object source;
        internal Dictionary<Node, int[]> pages;

        /// <summary>新文档：一节，正文中一个空段落</summary>
        public Document() : base(null)
        {
            doc = this;
            Section s = new Section(this);
            AppendChild(s);
            s.Body.AppendChild(new Paragraph(this));
        }

        /// <summary>打开 docx（或内容为 docx/HTML/纯文字的 .doc）文件</summary>
        public Document(string fileName) : base(null)
        {
            doc = this;
            DocxIO.Load(this, fileName);
        }

        public override NodeType NodeType { get { return NodeType.Document; } }

        public SectionCollection Sections { get { return new SectionCollection(this); } }

        public Section FirstSection { get { return Sections[0]; } }

        public Range Range { get { return new Range(this); } }

        /// <summary>按扩展名选格式：.htm/.html、.txt、.pdf，其余写 docx</summary>
        public void Save(string fileName)
        {
            string ext = Path.GetExtension(fileName).ToLower();
            Save(fileName, ext == ".html" || ext == ".htm" ? SaveFormat.Html
                : ext == ".txt" ? SaveFormat.Text
                : ext == ".pdf" ? SaveFormat.Pdf : SaveFormat.Docx);
        }

        /// <summary>保存到文件；所在文件夹不存在时先建</summary>
        public void Save(string fileName, SaveFormat format)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            switch (format)
            {
                case SaveFormat.Doc:
                case SaveFormat.Docx:
                    File.WriteAllBytes(fileName, DocxIO.Save(this));
                    break;
                case SaveFormat.Html:
                    HtmlWriter.Save(this, fileName);
                    break;
                case SaveFormat.Text:
                    File.WriteAllText(fileName, GetText().Replace("\r", "\r\n"), Encoding.UTF8);
                    break;
                default:
                    throw new NotSupportedException("Aspose.Words stand-in: " + format + " output is not supported (NPOI writes docx only).");
            }
        }

        /// <summary>重新估算各节点所在页</summary>
        public void UpdatePageLayout()
        {
            pages = PageEstimator.Run(this);
        }
    }

    public class Section : CompositeNode
    {
        private PageSetup pageSetup = new PageSetup();

        public Section(Document doc) : base(doc)
        {
            AppendChild(new Body(doc));
        }

        public override NodeType NodeType { get { return NodeType.Section; } }

        public Body Body { get { return (Body)kids.Find(n => n is Body); } }

        public HeaderFooterCollection HeadersFooters { get { return new HeaderFooterCollection(this); } }

        public PageSetup PageSetup { get { return pageSetup; } }
    }

    /// <summary>正文、页眉页脚共用：段落与表格的容器</summary>
    public abstract class Story : CompositeNode
    {
        protected Story(Document doc) : base(doc) { }

        public ParagraphCollection Paragraphs { get { return new ParagraphCollection(this); } }

        public TableCollection Tables { get { return new TableCollection(this); } }

        public Paragraph FirstParagraph { get { return Paragraphs[0]; } }

        public Paragraph LastParagraph { get { return Paragraphs[-1]; } }
    }

    public class Body : Story
    {
        public Body(Document doc) : base(doc) { }
        public override NodeType NodeType { get { return NodeType.Body; } }
    }

    public class HeaderFooter : Story
    {
        internal object source;

        public HeaderFooter(Document doc, HeaderFooterType headerFooterType) : base(doc)
        {
            HeaderFooterType = headerFooterType;
        }

        public override NodeType NodeType { get { return NodeType.HeaderFooter; } }

        public HeaderFooterType HeaderFooterType { get; private set; }
    }

    public class Paragraph : CompositeNode
    {
        private ParagraphFormat format = new ParagraphFormat();
        internal object rawPPr;
        internal string listFormat;
        internal int listStart = 1;

        public Paragraph(Document doc) : base(doc) { }

        public override NodeType NodeType { get { return NodeType.Paragraph; } }

        public ParagraphFormat ParagraphFormat { get { return format; } }

        public RunCollection Runs { get { return new RunCollection(this); } }

        /// <summary>是否编号列表中的一项（只对从 docx 读入的段落）</summary>
        public bool IsListItem { get { return listFormat != null; } }

        public ListFormat ListFormat { get { return new ListFormat(this); } }

        public override string GetText() { return base.GetText() + "\r"; }

        /// <summary>段落的纯文字，以 \r\n 结尾</summary>
        public string ToTxt() { return base.GetText() + "\r\n"; }
    }

    public class ListFormat
    {
        private Paragraph para;

        internal ListFormat(Paragraph para)
        {
            this.para = para;
        }

        public ListLevel ListLevel { get { return para.IsListItem ? new ListLevel(para) : null; } }
    }

    public class ListLevel
    {
        private Paragraph para;

        internal ListLevel(Paragraph para)
        {
            this.para = para;
        }

        /// <summary>由 docx 的 numFmt 而来：chineseCounting 一类为 SimpChinNum1</summary>
        public NumberStyle NumberStyle
        {
            get
            {
                switch (para.listFormat)
                {
                    case "decimal": return NumberStyle.Arabic;
                    case "upperRoman": return NumberStyle.UppercaseRoman;
                    case "lowerRoman": return NumberStyle.LowercaseRoman;
                    case "upperLetter": return NumberStyle.UppercaseLetter;
                    case "lowerLetter": return NumberStyle.LowercaseLetter;
                    case "bullet": return NumberStyle.Bullet;
                    case "chineseCounting":
                    case "chineseCountingThousand":
                    case "ideographDigital": return NumberStyle.SimpChinNum1;
                    default: return NumberStyle.Other;
                }
            }
        }

        public int StartAt { get { return para.listStart; } }
    }

    public class Run : Node
    {
        private Font font = new Font();
        internal object raw;
        internal string rawText;
        internal List<byte[]> pictures;

        public Run(Document doc) : this(doc, string.Empty) { }

        public Run(Document doc, string text) : base(doc)
        {
            Text = text;
        }

        public override NodeType NodeType { get { return NodeType.Run; } }

        public string Text { get; set; }

        public Font Font { get { return font; } }

        public override string GetText() { return Text ?? string.Empty; }
    }

    /// <summary>从 docx 读入而本替身不认识的段落内容（公式、书签、超链接等），原样写回</summary>
    internal class Inline : Node
    {
        internal object raw;
        internal object rawName;
        private NodeType type;
        internal string text = string.Empty;

        internal Inline(Document doc, object raw, object rawName, NodeType type) : base(doc)
        {
            this.raw = raw;
            this.rawName = rawName;
            this.type = type;
        }

        public override NodeType NodeType { get { return type; } }

        public override string GetText() { return text; }
    }

    /// <summary>字体；未设置的项为 null，写出时沿用样式</summary>
    public class Font
    {
        internal string name, nameFarEast;
        internal double? size;
        internal bool? bold, italic, underline;
        internal int vertical;
        internal bool changed;

        public string Name { get { return name; } set { name = value; changed = true; } }
        public string NameFarEast { get { return nameFarEast ?? name; } set { nameFarEast = value; changed = true; } }
        public double Size { get { return size ?? 10.5; } set { size = value; changed = true; } }
        public bool Bold { get { return bold ?? false; } set { bold = value; changed = true; } }

        internal void CopyFrom(Font f)
        {
            name = f.name; nameFarEast = f.nameFarEast; size = f.size; bold = f.bold; italic = f.italic;
            underline = f.underline; vertical = f.vertical; changed = true;
        }
    }

    /// <summary>段落格式；未设置的项为 null，写出时沿用样式</summary>
    public class ParagraphFormat
    {
        internal ParagraphAlignment? alignment;
        internal double? spaceBefore, spaceAfter, lineSpacing;
        internal LineSpacingRule? lineSpacingRule;
        internal bool? pageBreakBefore, spaceBeforeAuto;
        private BorderCollection borders = new BorderCollection();
        internal ParagraphFormat loaded;

        public ParagraphAlignment Alignment { get { return alignment ?? ParagraphAlignment.Left; } set { alignment = value; } }
        public double SpaceBefore { get { return spaceBefore ?? 0; } set { spaceBefore = value; } }
        public double SpaceAfter { get { return spaceAfter ?? 0; } set { spaceAfter = value; } }
        public bool SpaceBeforeAuto { get { return spaceBeforeAuto ?? false; } set { spaceBeforeAuto = value; } }

        /// <summary>行距（磅）；Multiple 时 12 为单倍</summary>
        public double LineSpacing { get { return lineSpacing ?? 12; } set { lineSpacing = value; } }
        public LineSpacingRule LineSpacingRule { get { return lineSpacingRule ?? LineSpacingRule.Multiple; } set { lineSpacingRule = value; } }
        public bool PageBreakBefore { get { return pageBreakBefore ?? false; } set { pageBreakBefore = value; } }
        public BorderCollection Borders { get { return borders; } }

        internal ParagraphFormat Clone()
        {
            ParagraphFormat f = (ParagraphFormat)MemberwiseClone();
            f.borders = new BorderCollection { LineStyle = borders.LineStyle, LineWidth = borders.LineWidth };
            return f;
        }

        /// <summary>取 f 中已设置的各项</summary>
        internal void MergeFrom(ParagraphFormat f)
        {
            alignment = f.alignment ?? alignment; spaceBefore = f.spaceBefore ?? spaceBefore; spaceAfter = f.spaceAfter ?? spaceAfter;
            lineSpacing = f.lineSpacing ?? lineSpacing; lineSpacingRule = f.lineSpacingRule ?? lineSpacingRule;
            pageBreakBefore = f.pageBreakBefore ?? pageBreakBefore; spaceBeforeAuto = f.spaceBeforeAuto ?? spaceBeforeAuto;
            if (f.borders.LineStyle != LineStyle.None) { borders.LineStyle = f.borders.LineStyle; borders.LineWidth = f.borders.LineWidth; }
        }
    }

    /// <summary>段落四边框（统一设置）</summary>
    public class BorderCollection
    {
        public LineStyle LineStyle { get; set; }
        public double LineWidth { get; set; }
    }

    public class PageSetup
    {
        private TextColumnCollection textColumns = new TextColumnCollection();
        private Orientation orientation = Orientation.Portrait;
        private PaperSize paperSize = PaperSize.A4;

        public PageSetup()
        {
            PageWidth = 595.3; PageHeight = 841.9;
            TopMargin = 72; BottomMargin = 72; LeftMargin = 90; RightMargin = 90;
        }

        /// <summary>以磅计</summary>
        public double PageWidth { get; set; }
        public double PageHeight { get; set; }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
        public TextColumnCollection TextColumns { get { return textColumns; } }
        public Aspose.Words.Settings.MultiplePagesType MultiplePages { get; set; }

        /// <summary>设纸张时按当前方向设宽高</summary>
        public PaperSize PaperSize
        {
            get { return paperSize; }
            set
            {
                paperSize = value;
                double w, h;
                switch (value)
                {
                    case PaperSize.A3: w = 841.9; h = 1190.6; break;
                    case PaperSize.A5: w = 419.6; h = 595.3; break;
                    case PaperSize.B4: w = 728.5; h = 1031.8; break;
                    case PaperSize.B5: w = 515.9; h = 728.5; break;
                    case PaperSize.Letter: w = 612; h = 792; break;
                    case PaperSize.Custom: return;
                    default: w = 595.3; h = 841.9; break;
                }
                bool landscape = orientation == Orientation.Landscape;
                PageWidth = landscape ? h : w;
                PageHeight = landscape ? w : h;
            }
        }

        /// <summary>横向时宽大于高，纵向时反之</summary>
        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                if ((value == Orientation.Landscape) != (PageWidth > PageHeight))
                {
                    double w = PageWidth;
                    PageWidth = PageHeight;
                    PageHeight = w;
                }
            }
        }

        internal void SetOrientationOnly(Orientation o) { orientation = o; }
    }

    public class TextColumnCollection
    {
        public TextColumnCollection()
        {
            Count = 1;
            Spacing = 36;
        }

        public int Count { get; private set; }
        /// <summary>栏间距（磅）</summary>
        public double Spacing { get; set; }
        public bool LineBetween { get; set; }

        public void SetCount(int count)
        {
            Count = Math.Max(1, count);
        }
    }

    /// <summary>文档（或节点）的文字范围，用于查找替换</summary>
    public class Range
    {
        private CompositeNode node;

        internal Range(CompositeNode node)
        {
            this.node = node;
        }

        public int Replace(string pattern, string replacement, Aspose.Words.Replacing.FindReplaceOptions options)
        {
            return Replace(pattern, replacement, options != null && options.MatchCase, options != null && options.FindWholeWordsOnly);
        }

        /// <summary>在各段落中逐处替换（可跨 Run），返回替换次数</summary>
        public int Replace(string pattern, string replacement, bool isMatchCase, bool isMatchWholeWord)
        {
            if (string.IsNullOrEmpty(pattern)) { return 0; }
            replacement = replacement ?? string.Empty;
            StringComparison cmp = isMatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int count = 0;
            List<Node> paras = new List<Node>(node.Descendants());
            if (node is Paragraph) { paras.Add(node); }
            foreach (Node n in paras)
            {
                Paragraph p = n as Paragraph;
                if (p == null) { continue; }
                List<Run> runs = p.kids.FindAll(k => k is Run).ConvertAll(k => (Run)k);
                string text = string.Concat(runs.ConvertAll(r => r.Text ?? "").ToArray());
                int pos = 0, i;
                while (pos <= text.Length && (i = text.IndexOf(pattern, pos, cmp)) >= 0)
                {
                    if (isMatchWholeWord && (IsWordChar(text, i - 1) || IsWordChar(text, i + pattern.Length)))
                    {
                        pos = i + 1;
                        continue;
                    }
                    Cut(runs, i, i + pattern.Length, replacement);
                    text = text.Substring(0, i) + replacement + text.Substring(i + pattern.Length);
                    pos = i + replacement.Length;
                    count++;
                }
            }
            return count;
        }

        private static bool IsWordChar(string s, int i)
        {
            return i >= 0 && i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_');
        }

        /// <summary>把 [start,end) 换成 replacement：替换文字放进起点所在的 Run，其余 Run 删去被覆盖的部分</summary>
        private static void Cut(List<Run> runs, int start, int end, string replacement)
        {
            int off = 0;
            bool placed = false;
            foreach (Run r in runs)
            {
                string t = r.Text ?? "";
                int rs = off, re = off + t.Length;
                off = re;
                if (re <= start) { continue; }
                if (rs >= end) { break; }
                int a = Math.Max(start, rs) - rs, b = Math.Min(end, re) - rs;
                r.Text = t.Substring(0, a) + (placed ? "" : replacement) + t.Substring(b);
                placed = true;
            }
        }
    }

    /// <summary>在文档中定位并插入内容；插入的段落带上本对象的 ParagraphFormat</summary>
    public class DocumentBuilder
    {
        private Document doc;
        private Paragraph current;
        private ParagraphFormat format = new ParagraphFormat();

        /// <summary>光标在文档开头</summary>
        public DocumentBuilder(Document doc)
        {
            this.doc = doc;
            Body body = doc.FirstSection.Body;
            current = body.FirstParagraph ?? (Paragraph)body.AppendChild(new Paragraph(doc));
        }

        public ParagraphFormat ParagraphFormat { get { return format; } }

        public Paragraph CurrentParagraph { get { return current; } }

        public void MoveToDocumentEnd()
        {
            Body body = doc.Sections[-1].Body;
            current = body.LastParagraph ?? (Paragraph)body.AppendChild(new Paragraph(doc));
        }

        /// <summary>移到段落末尾：节点所在的段落，或（表格等）节点中的最后一个段落</summary>
        public void MoveTo(Node node)
        {
            Node n = node;
            while (n != null && !(n is Paragraph)) { n = n.ParentNode; }
            if (n == null && node is CompositeNode)
            {
                foreach (Node d in ((CompositeNode)node).Descendants())
                {
                    if (d is Paragraph) { n = d; }
                }
            }
            if (n == null) { throw new ArgumentException("The node is not in a paragraph."); }
            current = (Paragraph)n;
        }

        /// <summary>在光标处插入 HTML：行内内容接在当前段落后，块级元素各成段落，表格成表</summary>
        public void InsertHtml(string html)
        {
            current = new HtmlReader(doc, current, format).Read(html ?? string.Empty);
        }
    }
}

namespace Aspose.Words.Replacing
{
    public class FindReplaceOptions
    {
        public bool MatchCase { get; set; }
        public bool FindWholeWordsOnly { get; set; }
    }
}

namespace Aspose.Words.Settings
{
    public enum MultiplePagesType { Normal, MirrorMargins }
}

namespace Aspose.Words.Tables
{
    public enum TextWrapping { None, Around }

    public class Table : CompositeNode
    {
        internal object rawTblPr;
        internal bool border = true;

        public Table(Document doc) : base(doc) { }

        public override NodeType NodeType { get { return NodeType.Table; } }

        public RowCollection Rows { get { return new RowCollection(this); } }

        public Row FirstRow { get { return Rows[0]; } }

        /// <summary>Around 时写成文字环绕的浮动表格</summary>
        public TextWrapping TextWrapping { get; set; }
    }

    public class Row : CompositeNode
    {
        internal object rawTrPr;

        public Row(Document doc) : base(doc) { }

        public override NodeType NodeType { get { return NodeType.Row; } }

        public CellCollection Cells { get { return new CellCollection(this); } }
    }

    public class Cell : Story
    {
        internal object rawTcPr;
        internal int colSpan = 1;

        public Cell(Document doc) : base(doc) { }

        public override NodeType NodeType { get { return NodeType.Cell; } }
    }

    public class RowCollection : NodeCollection
    {
        internal RowCollection(CompositeNode owner) : base(owner, NodeType.Row) { }
        public new Row this[int index] { get { return (Row)base[index]; } }
    }

    public class CellCollection : NodeCollection
    {
        internal CellCollection(CompositeNode owner) : base(owner, NodeType.Cell) { }
        public new Cell this[int index] { get { return (Cell)base[index]; } }
    }
}

namespace Aspose.Words.Drawing
{
    public enum ShapeType { Rectangle, RoundRectangle, Line, TextBox, Image }

    public enum RelativeHorizontalPosition { Margin, Page, Column, Character }

    public enum RelativeVerticalPosition { Margin, Page, Paragraph, Line }

    public enum FlipOrientation { None, Horizontal, Vertical, Both }

    public enum LayoutFlow { Horizontal, TopToBottomIdeographic, BottomToTop, TopToBottom }

    public enum WrapType { None, Inline }

    /// <summary>图形：文本框、（圆角）矩形、图片。尺寸、位置以磅计</summary>
    public class Shape : CompositeNode
    {
        private TextBox textBox = new TextBox();
        private Stroke stroke = new Stroke();
        private Fill fill = new Fill();
        private ImageData imageData = new ImageData();
        internal string alternativeText;

        public Shape(Document doc, ShapeType shapeType) : base(doc)
        {
            ShapeType = shapeType;
            WrapType = shapeType == ShapeType.Image ? WrapType.Inline : WrapType.None;
            FillColor = System.Drawing.Color.White;
        }

        public override NodeType NodeType { get { return NodeType.Shape; } }

        public ShapeType ShapeType { get; private set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double DistanceTop { get; set; }
        public double DistanceLeft { get; set; }
        public RelativeHorizontalPosition RelativeHorizontalPosition { get; set; }
        public RelativeVerticalPosition RelativeVerticalPosition { get; set; }
        public FlipOrientation FlipOrientation { get; set; }
        public WrapType WrapType { get; set; }
        public System.Drawing.Color FillColor { get; set; }
        public TextBox TextBox { get { return textBox; } }
        public Stroke Stroke { get { return stroke; } }
        public Fill Fill { get { return fill; } }
        public ImageData ImageData { get { return imageData; } }

        public ParagraphCollection Paragraphs { get { return new ParagraphCollection(this); } }
    }

    public class TextBox
    {
        public TextBox()
        {
            InternalMarginLeft = 7.2; InternalMarginRight = 7.2; InternalMarginTop = 3.6; InternalMarginBottom = 3.6;
        }
        public LayoutFlow LayoutFlow { get; set; }
        public double InternalMarginLeft { get; set; }
        public double InternalMarginRight { get; set; }
        public double InternalMarginTop { get; set; }
        public double InternalMarginBottom { get; set; }
    }

    public class Stroke
    {
        public Stroke() { On = true; }
        public bool On { get; set; }
    }

    public class Fill
    {
        public Fill() { Opacity = 1; }
        public double Opacity { get; set; }
    }

    public class ImageData
    {
        internal byte[] bytes;

        public void SetImage(string fileName)
        {
            bytes = File.ReadAllBytes(fileName);
        }

        public void SetImage(System.Drawing.Image image)
        {
            MemoryStream ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            bytes = ms.ToArray();
        }

        public bool HasImage { get { return bytes != null; } }
    }
}

namespace Aspose.Words.Layout
{
    /// <summary>节点所在页码（从 1 起）；页面由 Document.UpdatePageLayout 估算</summary>
    public class LayoutCollector
    {
        private Document doc;

        public LayoutCollector(Document doc)
        {
            this.doc = doc;
        }

        public int GetStartPageIndex(Node node) { return Lookup(node)[0]; }

        public int GetEndPageIndex(Node node) { return Lookup(node)[1]; }

        private int[] Lookup(Node node)
        {
            int[] p;
            if (doc.pages == null || !doc.pages.TryGetValue(node, out p))
            {
                doc.UpdatePageLayout();
                if (!doc.pages.TryGetValue(node, out p))
                {
                    // A node with no estimated page throws in this stub, unlike Aspose.Words,
                    // whose LayoutCollector returns 0 for a node it cannot map to a page.
                    throw new ArgumentException("The node is not in the main text of the document.");
                }
            }
            return p;
        }
    }
}
