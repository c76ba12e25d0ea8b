// Stand-in for Aspose.Words docx reading and writing (paid licence, not served), handing on to NPOI.
// Reading: NPOI's XWPFDocument gives paragraphs, runs, tables, headers/footers and the page setup;
// what the model doesn't know (fields, equations, drawings, bookmarks, styles, numbering) is kept
// as NPOI's own objects and written back unchanged. Writing: the body and the headers/footers of
// the NPOI document are rebuilt from the model; new pictures, text boxes and rectangles are written
// as DrawingML/VML in a last pass over the package. A file that is not a zip package is read as
// HTML or plain text; the binary .doc format is not read (NotSupportedException).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Words.Drawing;
using Aspose.Words.Tables;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.Model;
using NPOI.XWPF.UserModel;
using NpoiAlign = NPOI.XWPF.UserModel.ParagraphAlignment;

namespace Aspose.Words
{
    /// <summary>
    /// Moves a Document model to and from docx bytes through NPOI. Load picks the reader from the
    /// first two bytes and fills one Section, keeping the NPOI objects in the source, raw and
    /// rawPPr fields so that Save can reuse them. Save clears and refills that same XWPFDocument's
    /// body and the first section's headers and footers through one Writer, serialises it, then
    /// hands the bytes to Patch. Writer leaves each new shape as a run holding a section-sign
    /// marker with an index into its shapes list; Patch swaps those runs for the stored XML, so the
    /// marker text and Patch's regex must change together.
    /// </summary>
    internal static class DocxIO
    {
        internal static void Load(Document d, string fileName)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            // All body content goes into this one Section, and only the body's final section
            // properties are read, unlike Aspose.Words, which makes a Section for each section
            // break in the file.
            Section s = new Section(d);
            d.AppendChild(s);
            if (bytes.Length > 4 && bytes[0] == 'P' && bytes[1] == 'K')
            {
                XWPFDocument x = new XWPFDocument(new MemoryStream(bytes));
                d.source = x;
                ReadBody(d, x.BodyElements, s.Body);
                ReadSectPr(x.Document.body.sectPr, s.PageSetup);
                XWPFHeaderFooterPolicy pol = x.GetHeaderFooterPolicy();
                if (pol != null)
                {
                    ReadHeaderFooter(d, s, pol.GetDefaultHeader(), HeaderFooterType.HeaderPrimary);
                    ReadHeaderFooter(d, s, pol.GetFirstPageHeader(), HeaderFooterType.HeaderFirst);
                    ReadHeaderFooter(d, s, pol.GetEvenPageHeader(), HeaderFooterType.HeaderEven);
                    ReadHeaderFooter(d, s, pol.GetDefaultFooter(), HeaderFooterType.FooterPrimary);
                    ReadHeaderFooter(d, s, pol.GetFirstPageFooter(), HeaderFooterType.FooterFirst);
                    ReadHeaderFooter(d, s, pol.GetEvenPageFooter(), HeaderFooterType.FooterEven);
                }
                if (s.Body.kids.Count == 0) { s.Body.AppendChild(new Paragraph(d)); }
                return;
            }
            if (bytes.Length > 4 && bytes[0] == 0xD0 && bytes[1] == 0xCF)
            {
                throw new NotSupportedException("Aspose.Words stand-in: the binary Word 97-2003 format of " + Path.GetFileName(fileName) + " can't be read; save it as .docx.");
            }
            string text = Decode(bytes);
            Paragraph p = (Paragraph)s.Body.AppendChild(new Paragraph(d));
            if (Regex.IsMatch(text, @"<(html|body|p|div|table|span|br)\b", RegexOptions.IgnoreCase))
            {
                new HtmlReader(d, p, new ParagraphFormat()).Read(text);
                return;
            }
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) { p = (Paragraph)s.Body.AppendChild(new Paragraph(d)); }
                if (lines[i].Length > 0) { p.AppendChild(new Run(d, lines[i])); }
            }
        }

        /// <summary>UTF-8/UTF-16（看 BOM）、meta 中的 charset，否则先试 UTF-8 再用 GB18030</summary>
        private static string Decode(byte[] bytes)
        {
            if (bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xFE) { return Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2); }
            if (bytes.Length > 2 && bytes[0] == 0xFE && bytes[1] == 0xFF) { return Encoding.BigEndianUnicode.GetString(bytes, 2, bytes.Length - 2); }
            string ascii = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 4096));
            Match m = Regex.Match(ascii, @"charset\s*=\s*[""']?([-\w]+)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                try { return Encoding.GetEncoding(m.Groups[1].Value).GetString(bytes); }
                catch (ArgumentException) { }
            }
            try { return new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF'); }
            catch (DecoderFallbackException) { return Encoding.GetEncoding("GB18030").GetString(bytes); }
        }

        private static void ReadHeaderFooter(Document d, Section s, XWPFHeaderFooter x, HeaderFooterType type)
        {
            if (x == null) { return; }
            HeaderFooter hf = new HeaderFooter(d, type);
            hf.source = x;
            ReadBody(d, x.BodyElements, hf);
            s.AppendChild(hf);
        }

        private static void ReadBody(Document d, IList<IBodyElement> elements, CompositeNode into)
        {
            foreach (IBodyElement e in elements)
            {
                if (e is XWPFParagraph) { into.AppendChild(ReadParagraph(d, (XWPFParagraph)e)); }
                else if (e is XWPFTable) { into.AppendChild(ReadTable(d, (XWPFTable)e)); }
            }
        }

        private static Table ReadTable(Document d, XWPFTable xt)
        {
            Table t = new Table(d);
            t.rawTblPr = xt.GetCTTbl().tblPr;
            t.TextWrapping = xt.GetCTTbl().tblPr != null && xt.GetCTTbl().tblPr.tblpPr != null ? TextWrapping.Around : TextWrapping.None;
            foreach (XWPFTableRow xr in xt.Rows)
            {
                Row r = (Row)t.AppendChild(new Row(d));
                r.rawTrPr = xr.GetCTRow().trPr;
                foreach (XWPFTableCell xc in xr.GetTableCells())
                {
                    Cell c = (Cell)r.AppendChild(new Cell(d));
                    CT_TcPr pr = xc.GetCTTc().tcPr;
                    c.rawTcPr = pr;
                    int span;
                    if (pr != null && pr.gridSpan != null && int.TryParse(pr.gridSpan.val, out span)) { c.colSpan = span; }
                    ReadBody(d, xc.BodyElements, c);
                    if (!(c.LastChild is Paragraph)) { c.AppendChild(new Paragraph(d)); }
                }
            }
            return t;
        }

        private static Paragraph ReadParagraph(Document d, XWPFParagraph xp)
        {
            Paragraph p = new Paragraph(d);
            CT_P ctp = xp.GetCTP();
            CT_PPr ppr = ctp.pPr;
            p.rawPPr = ppr;
            ParagraphFormat f = p.ParagraphFormat;
            if (ppr != null)
            {
                if (ppr.jc != null)
                {
                    f.alignment = ppr.jc.val == ST_Jc.center ? ParagraphAlignment.Center : ppr.jc.val == ST_Jc.right ? ParagraphAlignment.Right
                        : ppr.jc.val == ST_Jc.both || ppr.jc.val == ST_Jc.distribute ? ParagraphAlignment.Justify : ParagraphAlignment.Left;
                }
                CT_Spacing sp = ppr.spacing;
                if (sp != null)
                {
                    if (sp.before.HasValue) { f.spaceBefore = sp.before.Value / 20.0; }
                    if (sp.after.HasValue) { f.spaceAfter = sp.after.Value / 20.0; }
                    double line;
                    if (!string.IsNullOrEmpty(sp.line) && double.TryParse(sp.line, NumberStyles.Float, CultureInfo.InvariantCulture, out line))
                    {
                        f.lineSpacingRule = sp.lineRule == ST_LineSpacingRule.exact ? LineSpacingRule.Exactly
                            : sp.lineRule == ST_LineSpacingRule.atLeast ? LineSpacingRule.AtLeast : LineSpacingRule.Multiple;
                        f.lineSpacing = line / 20.0;
                    }
                }
                if (ppr.pageBreakBefore != null) { f.pageBreakBefore = xp.IsPageBreak; }
            }
            f.loaded = f.Clone();
            if (xp.GetNumID() != null)
            {
                p.listFormat = xp.GetNumFmt() ?? "decimal";
                int start;
                if (int.TryParse(xp.GetNumStartOverride(), out start)) { p.listStart = start; }
            }
            Dictionary<CT_R, XWPFRun> runs = new Dictionary<CT_R, XWPFRun>();
            foreach (XWPFRun xr in xp.Runs) { runs[xr.GetCTR()] = xr; }
            for (int i = 0; i < ctp.Items.Count; i++)
            {
                object item = ctp.Items[i];
                ParagraphItemsChoiceType name = ctp.ItemsElementName[i];
                CT_R ctr = item as CT_R;
                if (ctr != null)
                {
                    XWPFRun xr;
                    runs.TryGetValue(ctr, out xr);
                    p.AppendChild(ReadRun(d, ctr, xr));
                    continue;
                }
                Inline inl = new Inline(d, item, name, name == ParagraphItemsChoiceType.oMath || name == ParagraphItemsChoiceType.oMathPara ? NodeType.OfficeMath : NodeType.Other);
                if (item is CT_Hyperlink1) { inl.text = TextOf(((CT_Hyperlink1)item).Items); }
                if (item is CT_SimpleField) { inl.text = TextOf(((CT_SimpleField)item).Items); }
                p.AppendChild(inl);
            }
            return p;
        }

        private static string TextOf(System.Collections.IList items)
        {
            StringBuilder sb = new StringBuilder();
            foreach (object o in items)
            {
                if (o is CT_R) { sb.Append(RunText((CT_R)o)); }
            }
            return sb.ToString();
        }

        private static string RunText(CT_R r)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < r.Items.Count; i++)
            {
                switch (r.ItemsElementName[i])
                {
                    case RunItemsChoiceType.t: sb.Append(((CT_Text)r.Items[i]).Value); break;
                    case RunItemsChoiceType.tab: sb.Append('\t'); break;
                    case RunItemsChoiceType.br:
                    case RunItemsChoiceType.cr: sb.Append('\n'); break;
                    case RunItemsChoiceType.noBreakHyphen: sb.Append('-'); break;
                }
            }
            return sb.ToString();
        }

        private static Run ReadRun(Document d, CT_R ctr, XWPFRun xr)
        {
            Run r = new Run(d, RunText(ctr));
            r.raw = ctr;
            r.rawText = r.Text;
            if (xr != null)
            {
                Font f = r.Font;
                f.name = xr.FontFamily;
                f.nameFarEast = xr.GetFontFamily(FontCharRange.EastAsia);
                if (xr.FontSize > 0) { f.size = xr.FontSize; }
                if (xr.IsBold) { f.bold = true; }
                if (xr.IsItalic) { f.italic = true; }
                if (xr.Underline != UnderlinePatterns.None) { f.underline = true; }
                if (xr.Subscript == VerticalAlign.SUBSCRIPT) { f.vertical = -1; }
                if (xr.Subscript == VerticalAlign.SUPERSCRIPT) { f.vertical = 1; }
                foreach (XWPFPicture pic in xr.GetEmbeddedPictures())
                {
                    if (pic.GetPictureData() != null)
                    {
                        r.pictures = r.pictures ?? new List<byte[]>();
                        r.pictures.Add(pic.GetPictureData().Data);
                    }
                }
            }
            return r;
        }

        private static void ReadSectPr(CT_SectPr sp, PageSetup ps)
        {
            if (sp == null) { return; }
            if (sp.pgSz != null)
            {
                if (sp.pgSz.w > 0) { ps.PageWidth = sp.pgSz.w / 20.0; }
                if (sp.pgSz.h > 0) { ps.PageHeight = sp.pgSz.h / 20.0; }
                ps.SetOrientationOnly(sp.pgSz.orient == ST_PageOrientation.landscape ? Orientation.Landscape : Orientation.Portrait);
            }
            if (sp.pgMar != null)
            {
                ps.TopMargin = sp.pgMar.top / 20.0;
                ps.BottomMargin = sp.pgMar.bottom / 20.0;
                ps.LeftMargin = sp.pgMar.left / 20.0;
                ps.RightMargin = sp.pgMar.right / 20.0;
            }
            if (sp.cols != null)
            {
                int n;
                if (int.TryParse(sp.cols.num, out n)) { ps.TextColumns.SetCount(n); }
                if (sp.cols.spaceSpecified) { ps.TextColumns.Spacing = sp.cols.space / 20.0; }
                ps.TextColumns.LineBetween = sp.cols.sepSpecified && sp.cols.sep == NPOI.OpenXmlFormats.Wordprocessing.ST_OnOff.on;
            }
        }

        /// <summary>写成 docx 包的字节</summary>
        internal static byte[] Save(Document d)
        {
            XWPFDocument x = d.source as XWPFDocument;
            if (x == null)
            {
                x = new XWPFDocument();
                d.source = x;
            }
            Writer w = new Writer(x);
            CT_Body body = x.Document.body;
            body.Items.Clear();
            body.ItemsElementName.Clear();
            // Every section's body is written into the one NPOI body, but only the first section's
            // headers, footers and page setup are written, unlike Aspose.Words, which writes each
            // section with its own break, page setup and headers and footers.
            Section first = d.FirstSection;
            foreach (Section s in d.Sections)
            {
                w.Story(s.Body, body.AddNewP, () => body.AddNewTbl(null), x.AddPictureData, s.PageSetup);
            }
            XWPFHeaderFooterPolicy pol = x.GetHeaderFooterPolicy() ?? x.CreateHeaderFooterPolicy();
            foreach (HeaderFooter hf in first.HeadersFooters)
            {
                XWPFHeaderFooter target = hf.source as XWPFHeaderFooter;
                if (target == null)
                {
                    ST_HdrFtr st = hf.HeaderFooterType == HeaderFooterType.HeaderFirst || hf.HeaderFooterType == HeaderFooterType.FooterFirst ? ST_HdrFtr.first
                        : hf.HeaderFooterType == HeaderFooterType.HeaderEven || hf.HeaderFooterType == HeaderFooterType.FooterEven ? ST_HdrFtr.even : ST_HdrFtr.@default;
                    bool header = hf.HeaderFooterType == HeaderFooterType.HeaderPrimary || hf.HeaderFooterType == HeaderFooterType.HeaderFirst || hf.HeaderFooterType == HeaderFooterType.HeaderEven;
                    target = header ? (XWPFHeaderFooter)pol.CreateHeader(st) : pol.CreateFooter(st);
                    hf.source = target;
                }
                CT_HdrFtr ct = target._getHdrFtr();
                ct.Items.Clear();
                ct.ItemsElementName.Clear();
                w.Story(hf, ct.AddNewP, ct.AddNewTbl, target.AddPictureData, first.PageSetup);
                if (ct.Items.Count == 0) { ct.AddNewP(); }
            }
            WriteSectPr(body, first.PageSetup);
            MemoryStream ms = new MemoryStream();
            x.Write(ms);
            return Patch(ms.ToArray(), w.shapes, first.PageSetup.MultiplePages == Aspose.Words.Settings.MultiplePagesType.MirrorMargins);
        }

        private static void WriteSectPr(CT_Body body, PageSetup ps)
        {
            CT_SectPr sp = body.sectPr ?? (body.sectPr = new CT_SectPr());
            if (sp.pgSz == null) { sp.pgSz = new CT_PageSz(); }
            sp.pgSz.w = (ulong)Math.Round(ps.PageWidth * 20);
            sp.pgSz.wSpecified = true;
            sp.pgSz.h = (ulong)Math.Round(ps.PageHeight * 20);
            sp.pgSz.hSpecified = true;
            sp.pgSz.orient = ps.Orientation == Orientation.Landscape ? ST_PageOrientation.landscape : ST_PageOrientation.portrait;
            sp.pgSz.orientSpecified = true;
            if (sp.pgMar == null)
            {
                sp.pgMar = new CT_PageMar();
                sp.pgMar.header = 851;
                sp.pgMar.footer = 992;
            }
            sp.pgMar.top = (ulong)Math.Max(0, Math.Round(ps.TopMargin * 20));
            sp.pgMar.bottom = (ulong)Math.Max(0, Math.Round(ps.BottomMargin * 20));
            sp.pgMar.left = (ulong)Math.Max(0, Math.Round(ps.LeftMargin * 20));
            sp.pgMar.right = (ulong)Math.Max(0, Math.Round(ps.RightMargin * 20));
            if (ps.TextColumns.Count > 1 || sp.cols != null)
            {
                if (sp.cols == null) { sp.cols = new CT_Columns(); }
                sp.cols.num = ps.TextColumns.Count.ToString();
                sp.cols.space = (ulong)Math.Max(0, Math.Round(ps.TextColumns.Spacing * 20));
                sp.cols.spaceSpecified = true;
                sp.cols.sep = ps.TextColumns.LineBetween ? NPOI.OpenXmlFormats.Wordprocessing.ST_OnOff.on : NPOI.OpenXmlFormats.Wordprocessing.ST_OnOff.off;
                sp.cols.sepSpecified = true;
            }
        }

        /// <summary>把标记 Run 换成图形的 XML，并按需写入 mirrorMargins</summary>
        private static byte[] Patch(byte[] package, List<string> shapes, bool mirror)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(package, 0, package.Length);
            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Update, true))
            {
                foreach (ZipArchiveEntry e in new List<ZipArchiveEntry>(zip.Entries))
                {
                    bool part = Regex.IsMatch(e.FullName, @"^word/(document|header\d*|footer\d*)\.xml$");
                    bool settings = e.FullName == "word/settings.xml";
                    if (!(part && shapes.Count > 0) && !settings) { continue; }
                    string xml;
                    using (StreamReader sr = new StreamReader(e.Open(), Encoding.UTF8)) { xml = sr.ReadToEnd(); }
                    string patched = xml;
                    if (part)
                    {
                        patched = Regex.Replace(xml, @"<w:r\b[^>]*>(?:(?!</w:r>).)*?\u00A7SHP(\d+)\u00A7(?:(?!</w:r>).)*?</w:r>",
                            m => shapes[int.Parse(m.Groups[1].Value)], RegexOptions.Singleline);
                    }
                    else
                    {
                        patched = Regex.Replace(xml, @"<w:mirrorMargins\b[^>]*/>", "");
                        if (mirror) { patched = Regex.Replace(patched, @"(<w:settings\b[^>]*>)", "$1<w:mirrorMargins/>"); }
                    }
                    if (patched == xml) { continue; }
                    string name = e.FullName;
                    e.Delete();
                    using (StreamWriter sw = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) { sw.Write(patched); }
                }
            }
            return ms.ToArray();
        }

        /// <summary>把模型写成 NPOI 的 CT 对象；新图形先写成标记 Run，XML 存在 shapes 中</summary>
        private class Writer
        {
            internal List<string> shapes = new List<string>();
            private XWPFDocument x;

            internal Writer(XWPFDocument x)
            {
                this.x = x;
            }

            internal void Story(CompositeNode story, Func<CT_P> addP, Func<CT_Tbl> addTbl, Func<byte[], int, string> addPicture, PageSetup ps)
            {
                foreach (Node n in story.kids)
                {
                    if (n is Paragraph) { Paragraph((Paragraph)n, addP(), addPicture); }
                    else if (n is Table) { Table((Table)n, addTbl(), addPicture, ps); }
                }
            }

            private void Paragraph(Paragraph p, CT_P ctp, Func<byte[], int, string> addPicture)
            {
                ctp.pPr = (CT_PPr)p.rawPPr;
                XWPFParagraph xp = new XWPFParagraph(ctp, x);
                ParagraphFormat f = p.ParagraphFormat, old = f.loaded ?? new ParagraphFormat();
                if (f.alignment.HasValue && f.alignment != old.alignment)
                {
                    xp.Alignment = f.Alignment == ParagraphAlignment.Center ? NpoiAlign.CENTER : f.Alignment == ParagraphAlignment.Right ? NpoiAlign.RIGHT
                        : f.Alignment == ParagraphAlignment.Justify ? NpoiAlign.BOTH : NpoiAlign.LEFT;
                }
                if (f.spaceBefore.HasValue && f.spaceBefore != old.spaceBefore) { xp.SpacingBefore = (int)Math.Round(f.SpaceBefore * 20); }
                if (f.spaceAfter.HasValue && f.spaceAfter != old.spaceAfter) { xp.SpacingAfter = (int)Math.Round(f.SpaceAfter * 20); }
                if ((f.lineSpacing.HasValue || f.lineSpacingRule.HasValue) && (f.lineSpacing != old.lineSpacing || f.lineSpacingRule != old.lineSpacingRule))
                {
                    if (f.LineSpacingRule == LineSpacingRule.Multiple) { xp.SetSpacingBetween(f.LineSpacing / 12, NPOI.XWPF.UserModel.LineSpacingRule.AUTO); }
                    else { xp.SetSpacingBetween(f.LineSpacing, f.LineSpacingRule == LineSpacingRule.Exactly ? NPOI.XWPF.UserModel.LineSpacingRule.EXACT : NPOI.XWPF.UserModel.LineSpacingRule.ATLEAST); }
                }
                if (f.spaceBeforeAuto.HasValue && f.spaceBeforeAuto != old.spaceBeforeAuto && ctp.pPr != null && ctp.pPr.spacing != null)
                {
                    ctp.pPr.spacing.beforeAutospacing = f.SpaceBeforeAuto ? NPOI.OpenXmlFormats.Wordprocessing.ST_OnOff.on : NPOI.OpenXmlFormats.Wordprocessing.ST_OnOff.off;
                    ctp.pPr.spacing.beforeAutospacingSpecified = true;
                }
                if (f.pageBreakBefore.HasValue && f.pageBreakBefore != old.pageBreakBefore) { xp.IsPageBreak = f.PageBreakBefore; }
                if (f.Borders.LineStyle != LineStyle.None)
                {
                    Borders b = f.Borders.LineStyle == LineStyle.Double ? Borders.Double : f.Borders.LineStyle == LineStyle.Dot ? Borders.Dotted
                        : f.Borders.LineStyle == LineStyle.Thick ? Borders.Thick : Borders.Single;
                    xp.BorderTop = b; xp.BorderBottom = b; xp.BorderLeft = b; xp.BorderRight = b;
                }
                foreach (Node n in p.kids)
                {
                    if (n is Run) { Run((Run)n, ctp, xp); }
                    else if (n is Inline)
                    {
                        ctp.Items.Add(((Inline)n).raw);
                        ctp.ItemsElementName.Add((ParagraphItemsChoiceType)((Inline)n).rawName);
                    }
                    else if (n is Shape)
                    {
                        string xml = ShapeXml((Shape)n, addPicture);
                        if (xml == null) { continue; }
                        shapes.Add(xml);
                        CT_R ctr = ctp.AddNewR();
                        ctr.Items.Add(new CT_Text { Value = "\u00A7SHP" + (shapes.Count - 1) + "\u00A7" });
                        ctr.ItemsElementName.Add(RunItemsChoiceType.t);
                    }
                }
            }

            private static void Run(Run r, CT_P ctp, XWPFParagraph xp)
            {
                CT_R raw = r.raw as CT_R;
                if (raw != null && r.Text == r.rawText && !r.Font.changed)
                {
                    ctp.Items.Add(raw);
                    ctp.ItemsElementName.Add(ParagraphItemsChoiceType.r);
                    return;
                }
                CT_R ctr = ctp.AddNewR();
                if (raw != null) { ctr.rPr = raw.rPr; }
                XWPFRun xr = new XWPFRun(ctr, xp);
                Font f = r.Font;
                if (raw == null || f.changed) { Apply(f, xr); }
                Text(ctr, xr, r.Text);
            }

            private static void Apply(Font f, XWPFRun xr)
            {
                if (f.name != null)
                {
                    xr.SetFontFamily(f.name, FontCharRange.Ascii);
                    xr.SetFontFamily(f.name, FontCharRange.HAnsi);
                }
                if (f.NameFarEast != null) { xr.SetFontFamily(f.NameFarEast, FontCharRange.EastAsia); }
                if (f.size.HasValue) { xr.FontSize = f.Size; }
                if (f.bold.HasValue) { xr.IsBold = f.Bold; }
                if (f.italic.HasValue) { xr.IsItalic = f.italic.Value; }
                if (f.underline.HasValue) { xr.Underline = f.underline.Value ? UnderlinePatterns.Single : UnderlinePatterns.None; }
                if (f.vertical != 0) { xr.Subscript = f.vertical < 0 ? VerticalAlign.SUBSCRIPT : VerticalAlign.SUPERSCRIPT; }
            }

            /// <summary>文字写成 t，换行写成 br，制表符写成 tab</summary>
            private static void Text(CT_R ctr, XWPFRun xr, string text)
            {
                StringBuilder seg = new StringBuilder();
                foreach (char ch in (text ?? "") + "\0")
                {
                    if (ch != '\n' && ch != '\v' && ch != '\t' && ch != '\0') { seg.Append(ch); continue; }
                    if (seg.Length > 0)
                    {
                        ctr.Items.Add(new CT_Text { Value = seg.ToString(), space = "preserve" });
                        ctr.ItemsElementName.Add(RunItemsChoiceType.t);
                        seg.Length = 0;
                    }
                    if (ch == '\t') { xr.AddTab(); }
                    else if (ch != '\0') { xr.AddBreak(BreakType.TEXTWRAPPING); }
                }
            }

            private void Table(Table t, CT_Tbl tbl, Func<byte[], int, string> addPicture, PageSetup ps)
            {
                tbl.Items.Clear();
                tbl.ItemsElementName.Clear();
                if (t.rawTblPr != null)
                {
                    tbl.tblPr = (CT_TblPr)t.rawTblPr;
                }
                else
                {
                    tbl.tblPr = new CT_TblPr();
                    if (t.border)
                    {
                        CT_TblBorders b = tbl.tblPr.AddNewTblBorders();
                        foreach (CT_Border e in new CT_Border[] { b.AddNewTop(), b.AddNewBottom(), b.AddNewLeft(), b.AddNewRight(), b.AddNewInsideH(), b.AddNewInsideV() })
                        {
                            e.val = ST_Border.single;
                            e.sz = 4;
                            e.color = "000000";
                        }
                    }
                }
                tbl.tblPr.tblpPr = t.TextWrapping == TextWrapping.Around
                    ? (tbl.tblPr.tblpPr ?? new CT_TblPPr
                    {
                        leftFromText = 180, leftFromTextSpecified = true, rightFromText = 180, rightFromTextSpecified = true,
                        vertAnchor = ST_VAnchor.text, vertAnchorSpecified = true, horzAnchor = ST_HAnchor.margin, horzAnchorSpecified = true
                    })
                    : null;
                int cols = 1;
                foreach (Row row in t.Rows)
                {
                    int n = 0;
                    foreach (Cell c in row.Cells) { n += c.colSpan; }
                    cols = Math.Max(cols, n);
                }
                tbl.tblGrid = new CT_TblGrid();
                ulong colWidth = (ulong)Math.Max(1, (ps.PageWidth - ps.LeftMargin - ps.RightMargin) * 20 / cols);
                for (int i = 0; i < cols; i++) { tbl.tblGrid.AddNewGridCol().w = colWidth; }
                foreach (Row row in t.Rows)
                {
                    CT_Row tr = tbl.AddNewTr();
                    tr.trPr = (CT_TrPr)row.rawTrPr;
                    foreach (Cell c in row.Cells)
                    {
                        CT_Tc tc = tr.AddNewTc();
                        tc.tcPr = (CT_TcPr)c.rawTcPr;
                        if (c.colSpan > 1)
                        {
                            if (tc.tcPr == null) { tc.AddNewTcPr(); }
                            tc.tcPr.gridSpan = new CT_DecimalNumber { val = c.colSpan.ToString() };
                        }
                        Story(c, tc.AddNewP, tc.AddNewTbl, addPicture, ps);
                        if (!(c.LastChild is Paragraph)) { tc.AddNewP(); }
                    }
                }
            }

            /// <summary>图片写成 DrawingML（嵌入或浮动），其余图形写成 VML</summary>
            private string ShapeXml(Shape s, Func<byte[], int, string> addPicture)
            {
                int id = 1000 + shapes.Count;
                if (s.ShapeType == ShapeType.Image)
                {
                    byte[] bytes = s.ImageData.bytes;
                    if (bytes == null) { return null; }
                    string ext = HtmlWriter.Extension(bytes);
                    PictureType type = ext == "jpeg" ? PictureType.JPEG : ext == "gif" ? PictureType.GIF : ext == "bmp" ? PictureType.BMP
                        : ext == "wmf" ? PictureType.WMF : ext == "emf" ? PictureType.EMF : PictureType.PNG;
                    string rel = addPicture(bytes, (int)type);
                    long cx = (long)(s.Width * 12700), cy = (long)(s.Height * 12700);
                    string descr = HtmlWriter.Escape(s.alternativeText ?? "");
                    string graphic = "<a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
                        + "<pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:nvPicPr><pic:cNvPr id=\"" + id + "\" name=\"Picture " + id + "\"/><pic:cNvPicPr/></pic:nvPicPr>"
                        + "<pic:blipFill><a:blip r:embed=\"" + rel + "\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
                        + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" + cx + "\" cy=\"" + cy + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic>";
                    string docPr = "<wp:docPr id=\"" + id + "\" name=\"Picture " + id + "\" descr=\"" + descr + "\"/>";
                    string wp = "xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\"";
                    if (s.WrapType == WrapType.Inline)
                    {
                        return "<w:r><w:drawing><wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\" " + wp + "><wp:extent cx=\"" + cx + "\" cy=\"" + cy + "\"/>"
                            + docPr + "<wp:cNvGraphicFramePr/>" + graphic + "</wp:inline></w:drawing></w:r>";
                    }
                    return "<w:r><w:drawing><wp:anchor distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\" simplePos=\"0\" relativeHeight=\"" + id + "\" behindDoc=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\" " + wp + ">"
                        + "<wp:simplePos x=\"0\" y=\"0\"/><wp:positionH relativeFrom=\"" + HorizontalFrom(s, true) + "\"><wp:posOffset>" + (long)((s.Left + s.DistanceLeft) * 12700) + "</wp:posOffset></wp:positionH>"
                        + "<wp:positionV relativeFrom=\"" + VerticalFrom(s, true) + "\"><wp:posOffset>" + (long)((s.Top + s.DistanceTop) * 12700) + "</wp:posOffset></wp:positionV>"
                        + "<wp:extent cx=\"" + cx + "\" cy=\"" + cy + "\"/><wp:effectExtent l=\"0\" t=\"0\" r=\"0\" b=\"0\"/><wp:wrapNone/>" + docPr + "<wp:cNvGraphicFramePr/>" + graphic + "</wp:anchor></w:drawing></w:r>";
                }
                StringBuilder sb = new StringBuilder();
                // Any shape type other than RoundRectangle is written as a plain rectangle, unlike
                // Aspose.Words, which keeps each shape's own geometry.
                string tag = s.ShapeType == ShapeType.RoundRectangle ? "roundrect" : "rect";
                sb.Append("<w:r><w:pict xmlns:v=\"urn:schemas-microsoft-com:vml\" xmlns:o=\"urn:schemas-microsoft-com:office:office\"><v:").Append(tag)
                    .Append(" id=\"_x0000_s").Append(id).Append("\" style=\"position:absolute;margin-left:").Append(Pt(s.Left)).Append("pt;margin-top:").Append(Pt(s.Top))
                    .Append("pt;width:").Append(Pt(s.Width)).Append("pt;height:").Append(Pt(s.Height)).Append("pt;z-index:").Append(id)
                    .Append(";mso-position-horizontal-relative:").Append(HorizontalFrom(s, false)).Append(";mso-position-vertical-relative:").Append(VerticalFrom(s, false));
                if (s.FlipOrientation == FlipOrientation.Horizontal || s.FlipOrientation == FlipOrientation.Both) { sb.Append(";flip:x"); }
                if (s.FlipOrientation == FlipOrientation.Vertical) { sb.Append(";flip:y"); }
                sb.Append("\"");
                if (tag == "roundrect") { sb.Append(" arcsize=\"10923f\""); }
                bool filled = s.FillColor.A > 0 && s.Fill.Opacity > 0;
                sb.Append(" filled=\"").Append(filled ? "t" : "f").Append("\"");
                if (filled) { sb.Append(" fillcolor=\"#").Append((s.FillColor.ToArgb() & 0xFFFFFF).ToString("x6")).Append("\""); }
                sb.Append(" stroked=\"").Append(s.Stroke.On ? "t" : "f").Append("\">");
                if (filled && s.Fill.Opacity < 1) { sb.Append("<v:fill opacity=\"").Append(Pt(s.Fill.Opacity)).Append("\"/>"); }
                if (s.kids.Count > 0)
                {
                    TextBox tb = s.TextBox;
                    string flow = tb.LayoutFlow == LayoutFlow.BottomToTop ? "layout-flow:vertical;mso-layout-flow-alt:bottom-to-top"
                        : tb.LayoutFlow == LayoutFlow.TopToBottomIdeographic ? "layout-flow:vertical-ideographic"
                        : tb.LayoutFlow == LayoutFlow.TopToBottom ? "layout-flow:vertical" : "";
                    sb.Append("<v:textbox style=\"").Append(flow).Append("\" inset=\"").Append(Pt(tb.InternalMarginLeft)).Append("pt,").Append(Pt(tb.InternalMarginTop))
                        .Append("pt,").Append(Pt(tb.InternalMarginRight)).Append("pt,").Append(Pt(tb.InternalMarginBottom)).Append("pt\"><w:txbxContent>");
                    foreach (Node n in s.kids)
                    {
                        if (n is Paragraph) { sb.Append(ParagraphXml((Paragraph)n)); }
                    }
                    sb.Append("</w:txbxContent></v:textbox>");
                }
                sb.Append("</v:").Append(tag).Append("></w:pict></w:r>");
                return sb.ToString();
            }

            private static string HorizontalFrom(Shape s, bool drawingMl)
            {
                switch (s.RelativeHorizontalPosition)
                {
                    case RelativeHorizontalPosition.Page: return "page";
                    case RelativeHorizontalPosition.Margin: return drawingMl ? "margin" : "margin";
                    case RelativeHorizontalPosition.Character: return drawingMl ? "character" : "char";
                    default: return drawingMl ? "column" : "text";
                }
            }

            private static string VerticalFrom(Shape s, bool drawingMl)
            {
                switch (s.RelativeVerticalPosition)
                {
                    case RelativeVerticalPosition.Page: return "page";
                    case RelativeVerticalPosition.Margin: return "margin";
                    case RelativeVerticalPosition.Line: return "line";
                    default: return drawingMl ? "paragraph" : "text";
                }
            }

            private static string Pt(double v) { return Math.Round(v, 2).ToString(CultureInfo.InvariantCulture); }

            /// <summary>文本框中的段落：对齐方式与文字（字体、字号、粗体）</summary>
            private static string ParagraphXml(Paragraph p)
            {
                StringBuilder sb = new StringBuilder("<w:p>");
                if (p.ParagraphFormat.alignment.HasValue)
                {
                    ParagraphAlignment a = p.ParagraphFormat.Alignment;
                    sb.Append("<w:pPr><w:jc w:val=\"").Append(a == ParagraphAlignment.Center ? "center" : a == ParagraphAlignment.Right ? "right" : a == ParagraphAlignment.Justify ? "both" : "left").Append("\"/></w:pPr>");
                }
                foreach (Node n in p.kids)
                {
                    Run r = n as Run;
                    if (r == null || string.IsNullOrEmpty(r.Text)) { continue; }
                    sb.Append("<w:r><w:rPr>");
                    if (r.Font.name != null || r.Font.nameFarEast != null)
                    {
                        string asciiFont = HtmlWriter.Escape(r.Font.name ?? r.Font.NameFarEast), eastAsiaFont = HtmlWriter.Escape(r.Font.NameFarEast);
                        sb.Append("<w:rFonts w:ascii=\"").Append(asciiFont).Append("\" w:hAnsi=\"").Append(asciiFont).Append("\" w:eastAsia=\"").Append(eastAsiaFont).Append("\"/>");
                    }
                    if (r.Font.Bold) { sb.Append("<w:b/>"); }
                    if (r.Font.size.HasValue) { sb.Append("<w:sz w:val=\"").Append((int)Math.Round(r.Font.Size * 2)).Append("\"/>"); }
                    sb.Append("</w:rPr><w:t xml:space=\"preserve\">").Append(HtmlWriter.Escape(r.Text)).Append("</w:t></w:r>");
                }
                return sb.Append("</w:p>").ToString();
            }
        }
    }
}
