// Stand-in for Aspose.Words page layout (paid licence, not served): there is no layout engine here,
// so pages are estimated. Text runs along lines of the column width (a CJK character as wide as the
// font size, others half of it), lines are as high as the paragraph's font size and line spacing,
// columns and pages fill up to the page height less the margins, and page breaks before a
// paragraph start a new page.
using System;
using System.Collections.Generic;
using Aspose.Words.Drawing;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    internal static class PageEstimator
    {
        private class State
        {
            internal int page = 1, col, cols = 1;
            internal double y, height;

            internal void Advance(double h)
            {
                if (y > 0 && y + h > height)
                {
                    col++;
                    y = 0;
                    if (col >= cols) { col = 0; page++; }
                }
                y += h;
            }

            internal void NewPage()
            {
                page++;
                col = 0;
                y = 0;
            }
        }

        internal static Dictionary<Node, int[]> Run(Document d)
        {
            Dictionary<Node, int[]> map = new Dictionary<Node, int[]>();
            State st = new State();
            bool first = true;
            foreach (Section s in d.Sections)
            {
                PageSetup ps = s.PageSetup;
                // Every section after the first starts a new page here, whatever its start type.
                // In Word, a section set to start continuous goes on down the same page.
                if (!first) { st.NewPage(); }
                first = false;
                st.cols = ps.TextColumns.Count;
                st.height = Math.Max(72, ps.PageHeight - ps.TopMargin - ps.BottomMargin);
                double width = Math.Max(36, (ps.PageWidth - ps.LeftMargin - ps.RightMargin - (st.cols - 1) * ps.TextColumns.Spacing) / st.cols);
                map[s] = new int[] { st.page, st.page };
                foreach (Node n in s.Body.kids.ToArray())
                {
                    Block(n, st, map, width);
                }
                map[s][1] = st.page;
                map[s.Body] = map[s];
            }
            return map;
        }

        private static void Block(Node n, State st, Dictionary<Node, int[]> map, double width)
        {
            int start = st.page;
            Paragraph p = n as Paragraph;
            if (p != null)
            {
                if (p.ParagraphFormat.PageBreakBefore && (st.y > 0 || st.col > 0)) { st.NewPage(); start = st.page; }
                double lineHeight = LineHeight(p);
                st.y += p.ParagraphFormat.SpaceBefore;
                st.Advance(lineHeight);
                double x = 0;
                foreach (Node c in p.kids.ToArray())
                {
                    int childStart = st.page;
                    Run r = c as Run;
                    Shape sh = c as Shape;
                    if (r != null)
                    {
                        foreach (char ch in r.Text ?? "")
                        {
                            // Only line feeds and vertical tabs start a new line. A page break
                            // character ('\f') in a run is counted here as a half-width character,
                            // whereas Word starts a new page at it.
                            if (ch == '\n' || ch == '\v') { x = 0; st.Advance(lineHeight); continue; }
                            x += ch >= 0x2E80 ? r.Font.Size : r.Font.Size * 0.5;
                            if (x > width) { x -= width; st.Advance(lineHeight); }
                        }
                    }
                    else if (sh != null && sh.WrapType == WrapType.Inline)
                    {
                        x += sh.Width;
                        if (x > width) { x = sh.Width; st.Advance(lineHeight); }
                        if (sh.Height > lineHeight) { st.Advance(sh.Height - lineHeight); }
                    }
                    Mark(c, childStart, st.page, map);
                }
                st.y += p.ParagraphFormat.SpaceAfter;
                map[p] = new int[] { start, st.page };
                return;
            }
            Table t = n as Table;
            if (t != null)
            {
                foreach (Row row in t.Rows)
                {
                    int rowStart = st.page;
                    double rowHeight = 0;
                    int cells = Math.Max(1, row.Cells.Count);
                    foreach (Cell cell in row.Cells)
                    {
                        double cellHeight = 0;
                        foreach (Node descendant in cell.Descendants())
                        {
                            Paragraph para = descendant as Paragraph;
                            if (para == null) { continue; }
                            double chars = 0;
                            foreach (Run r in para.Runs) { chars += Width(r.Text, r.Font.Size); }
                            cellHeight += LineHeight(para) * Math.Max(1, Math.Ceiling(chars / (width / cells)));
                        }
                        rowHeight = Math.Max(rowHeight, cellHeight);
                    }
                    // A row moves on as one block, so a row taller than the column still lands on
                    // one page. Word breaks a row across pages unless the row forbids it.
                    st.Advance(rowHeight);
                    Mark(row, rowStart, st.page, map);
                }
            }
            Mark(n, start, st.page, map);
        }

        /// <summary>节点及其后代都记为 [from,to] 页</summary>
        private static void Mark(Node n, int from, int to, Dictionary<Node, int[]> map)
        {
            map[n] = new int[] { from, to };
            CompositeNode c = n as CompositeNode;
            if (c == null) { return; }
            foreach (Node d in c.Descendants())
            {
                if (!map.ContainsKey(d) || n is Shape) { map[d] = new int[] { from, to }; }
            }
        }

        private static double Width(string s, double size)
        {
            double w = 0;
            foreach (char ch in s ?? "") { w += ch >= 0x2E80 ? size : size * 0.5; }
            return w;
        }

        private static double LineHeight(Paragraph p)
        {
            double size = 0;
            foreach (Run r in p.Runs) { size = Math.Max(size, r.Font.Size); }
            if (size == 0) { size = 10.5; }
            double line = size * 1.3;
            ParagraphFormat f = p.ParagraphFormat;
            switch (f.LineSpacingRule)
            {
                case LineSpacingRule.Exactly: return f.LineSpacing;
                case LineSpacingRule.AtLeast: return Math.Max(line, f.LineSpacing);
                default: return line * f.LineSpacing / 12;
            }
        }
    }
}
