/*
 * Adds exam-paper decorations to a Word document using Aspose.Words. WriteSealLine strips markup
 * from the candidate text, picks the dash character, and chooses where to anchor: either the first
 * body paragraph (first page only) or header paragraphs from GetHeaderParagraph. For each anchor,
 * AddSealLine appends two page-positioned, borderless, transparent text boxes: one holds the
 * vertical candidate information and one holds the dashed line broken by three characters.
 * InsertPicture is independent and floats a square image inside a given paragraph. All sizes are
 * in points.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using Aspose.Words;
using Aspose.Words.Drawing;

namespace Nature.Common.Export
{
    /// <summary>
    /// 试卷导出 Word 时的密封线、图片
    /// </summary>
    public class WordBuilder
    {
        /// <summary>
        /// 在页面左侧加竖排的考生信息和密封线（密、封、线）
        /// </summary>
        /// <param name="text">考生信息（可含 html 标记）</param>
        /// <param name="lineStyle">"1" 为虚线，其它为实线</param>
        /// <param name="doublePage">双面打印：偶数页的密封线在右侧（仅 everyPage 时）</param>
        /// <param name="everyPage">每页都加（放在页眉中），否则只加在第一页</param>
        public static void WriteSealLine(Document doc, string text, string fontName, string fontWeight, double fontSize, string lineStyle, bool doublePage, bool everyPage)
        {
            // Tags are removed first, and then entities are decoded. For example, "<b>姓名</b>&amp;"
            // becomes "姓名&". A null text is treated as empty.
            string infoText = HttpUtility.HtmlDecode(Regex.Replace(text ?? string.Empty, "<[^>]+>", string.Empty));
            // Only the first character of this string is used later, repeated to build the line.
            string dash = "1".Equals(lineStyle) ? "-" : "—";
            // Page size is read from the first section only. Both boxes get height PageHeight - 72
            // and start 10 points from the top.
            PageSetup ps = doc.FirstSection.PageSetup;
            if (!everyPage)
            {
                // Anchored to body text, the boxes show on the first page only, at x = 15 (text)
                // and x = 35 (line).
                AddSealLine(doc.FirstSection.Body.FirstParagraph, infoText, fontName, fontWeight, fontSize, dash, 15, 35, ps.PageHeight - 72);
                return;
            }
            // The primary header repeats the boxes on every page that uses it.
            AddSealLine(GetHeaderParagraph(doc, HeaderFooterType.HeaderPrimary), infoText, fontName, fontWeight, fontSize, dash, 15, 35, ps.PageHeight - 72);
            if (doublePage)
            {
                // The even-page copy sits near the right edge. For a 595-point wide page, the text
                // box is at 550 and the line box at 535, so the line is on the inner side of the
                // text.
                AddSealLine(GetHeaderParagraph(doc, HeaderFooterType.HeaderEven), infoText, fontName, fontWeight, fontSize, dash, ps.PageWidth - 45, ps.PageWidth - 60, ps.PageHeight - 72);
            }
        }

        /// <summary>
        /// 在段落中插入浮动图片
        /// </summary>
        /// <param name="position">"左,上"，相对于页边距和段落，单位磅</param>
        /// <param name="size">图片的宽、高，单位磅</param>
        public static void InsertPicture(Paragraph para, string fileName, string position, double size)
        {
            Shape shape = new Shape(para.Document, ShapeType.Image);
            shape.ImageData.SetImage(fileName);
            // The same size is used for width and height, so the image is always square.
            shape.Width = size;
            shape.Height = size;
            // Expects "left,top", for example "20,30" → Left 20, Top 30. A string without a comma
            // throws IndexOutOfRangeException. Numbers are parsed with the current culture.
            string[] xy = position.Split(',');
            shape.Left = Convert.ToDouble(xy[0]);
            shape.Top = Convert.ToDouble(xy[1]);
            shape.RelativeHorizontalPosition = RelativeHorizontalPosition.Margin;
            shape.RelativeVerticalPosition = RelativeVerticalPosition.Paragraph;
            shape.WrapType = WrapType.None;
            para.AppendChild(shape);
        }

        private static Paragraph GetHeaderParagraph(Document doc, HeaderFooterType type)
        {
            HeaderFooter header = doc.FirstSection.HeadersFooters[type];
            if (header == null)
            {
                // The header is created only when the section lacks one of this type, so an
                // existing header keeps its content and the boxes are appended to its first
                // paragraph.
                header = new HeaderFooter(doc, type);
                doc.FirstSection.HeadersFooters.Add(header);
            }
            if (header.Paragraphs.Count == 0)
            {
                // A new or emptied header has no paragraph to anchor shapes to, so one is added.
                header.AppendChild(new Paragraph(doc));
            }
            return header.FirstParagraph;
        }

        private static void AddSealLine(Paragraph anchor, string text, string fontName, string fontWeight, double fontSize, string dash, double textLeft, double lineLeft, double height)
        {
            Document doc = anchor.Document;
            //考生信息
            Paragraph infoParagraph = new Paragraph(doc);
            infoParagraph.ParagraphFormat.Alignment = ParagraphAlignment.Center;
            infoParagraph.AppendChild(NewRun(doc, text, fontName, fontWeight, fontSize));
            // The text box is 30 points wide, and BottomToTop turns the information so it reads
            // upward along the edge.
            anchor.AppendChild(NewTextBox(doc, infoParagraph, LayoutFlow.BottomToTop, textLeft, 30, height));

            //密封线
            Paragraph lineParagraph = new Paragraph(doc);
            lineParagraph.ParagraphFormat.Alignment = ParagraphAlignment.Center;
            // The line reads long-密-short-封-short-线-long: 48 + 22 + 22 + 48 dashes plus 3
            // characters, 143 in total.
            string longDash = new string(dash[0], 48);
            string shortDash = new string(dash[0], 22);
            foreach (string s in new string[] { longDash, "密", shortDash, "封", shortDash, "线", longDash })
            {
                // Passing an empty weight keeps the dashes and characters non-bold, whatever
                // fontWeight the information text uses.
                lineParagraph.AppendChild(NewRun(doc, s, fontName, string.Empty, fontSize));
            }
            // The line box is 25 points wide, with vertical East Asian flow so each character
            // stands upright.
            anchor.AppendChild(NewTextBox(doc, lineParagraph, LayoutFlow.TopToBottomIdeographic, lineLeft, 25, height));
        }

        private static Run NewRun(Document doc, string text, string fontName, string fontWeight, double fontSize)
        {
            Run run = new Run(doc, text);
            run.Font.Name = fontName;
            // NameFarEast is set too, so Chinese characters use fontName rather than the
            // document's East Asian default.
            run.Font.NameFarEast = fontName;
            run.Font.Size = fontSize;
            // Only the word "bold" (any case) turns bold on. Values such as "700" leave it off.
            run.Font.Bold = "bold".Equals(fontWeight, StringComparison.OrdinalIgnoreCase);
            return run;
        }

        private static Shape NewTextBox(Document doc, Paragraph par, LayoutFlow flow, double left, double width, double height)
        {
            Shape shape = new Shape(doc, ShapeType.TextBox);
            shape.Width = width;
            shape.Height = height;
            shape.Left = left;
            shape.Top = 10;
            shape.RelativeHorizontalPosition = RelativeHorizontalPosition.Page;
            shape.RelativeVerticalPosition = RelativeVerticalPosition.Page;
            shape.FlipOrientation = FlipOrientation.Horizontal;
            shape.TextBox.LayoutFlow = flow;
            shape.TextBox.InternalMarginBottom = 0;
            shape.TextBox.InternalMarginLeft = 0;
            shape.TextBox.InternalMarginTop = 0;
            shape.TextBox.InternalMarginRight = 0;
            // With no outline and fully transparent fill, only the text of each box is visible.
            shape.Stroke.On = false;
            shape.Fill.Opacity = 0;
            shape.AppendChild(par);
            return shape;
        }
    }
}
