/*
 * Lays out a list of report blocks (titles, headings, notes, page breaks and tables) into pages of
 * positioned items, and then draws those pages through a PrintDocument. SetContent stores the
 * blocks and the header and footer text. Prepare, or the BeginPrint event, runs Paginate, which
 * rebuilds the pages list by measuring text on an off-screen 600 dpi graphics in points. Layout
 * methods share the cursor state cur, y and content, which is valid only while Paginate runs.
 * PrintPage then draws one stored page per call, with the header and footer, and advances
 * pageIndex. Tables are placed right to left and split across pages, with the header row repeated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace EtabsChecker
{
    // Pages are pre-laid-out in points, so the same layout serves both printing and preview.
    public class ReportPrinter
    {
        /// <summary>
        /// Its default page settings are read by Paginate, so changing the paper or margins before
        /// Prepare or printing changes the layout.
        /// </summary>
        public PrintDocument Document = new PrintDocument();

        private List<ReportBlock> blocks = new List<ReportBlock>();
        private string headerTitle = "";
        private string modelName = "";
        private string dateText = "";

        /// <summary>
        /// Each inner list holds one page's items in drawing order, and cur is the page currently
        /// being filled.
        /// </summary>
        private List<List<PrintItem>> pages = new List<List<PrintItem>>();
        private List<PrintItem> cur;
        /// <summary>
        /// y is the layout cursor in points. It starts at content.Top on each new page and moves
        /// down as items are added.
        /// </summary>
        private float y;
        /// <summary>
        /// content is the area between the header and footer bands, while pageTop and pageBottom
        /// are the bare margin edges where the header and footer are drawn.
        /// </summary>
        private RectangleF content;
        private float pageTop, pageBottom;
        /// <summary>
        /// pageIndex is the next page to draw. OnBeginPrint resets it, and OnPrintPage advances it.
        /// </summary>
        private int pageIndex;

        private Font fTitle, fHeading, fSub, fNote, fCell, fHead, fSmall, fSmallBold;
        private StringFormat sfCellCenter, sfCellNear, sfText, sfTextCenter, sfTextFar;

        private static readonly Color Accent = Color.FromArgb(31, 78, 121);
        private static readonly Color GridColor = Color.FromArgb(150, 150, 150);
        private static readonly Color HeadBack = Color.FromArgb(222, 230, 240);
        private static readonly Color NoteColor = Color.FromArgb(90, 90, 90);
        /// <summary>
        /// Page settings are in hundredths of an inch and there are 72 points per inch, so 72/100 =
        /// 0.72; a 50-hundredth margin becomes 36 points.
        /// </summary>
        private const float K = 0.72f;          // hundredths of an inch -> points
        /// <summary>
        /// PadX and PadY are used both when measuring (RowHeight, ColumnWidths) and when drawing
        /// inset cells (DrawItem), so they have to stay in step.
        /// </summary>
        private const float PadX = 3f;
        private const float PadY = 2.5f;

        public ReportPrinter()
        {
            fTitle = new Font("Tahoma", 16f, FontStyle.Bold);
            fHeading = new Font("Tahoma", 12f, FontStyle.Bold);
            fSub = new Font("Tahoma", 9.5f, FontStyle.Bold);
            fNote = new Font("Tahoma", 8f);
            fCell = new Font("Tahoma", 7.5f);
            fHead = new Font("Tahoma", 7.5f, FontStyle.Bold);
            fSmall = new Font("Tahoma", 7f);
            fSmallBold = new Font("Tahoma", 7.5f, FontStyle.Bold);
            sfCellCenter = MakeFormat(StringAlignment.Center, StringAlignment.Center);
            sfCellNear = MakeFormat(StringAlignment.Near, StringAlignment.Center);
            sfText = MakeFormat(StringAlignment.Near, StringAlignment.Near);
            sfTextCenter = MakeFormat(StringAlignment.Center, StringAlignment.Near);
            sfTextFar = MakeFormat(StringAlignment.Far, StringAlignment.Near);

            Document.DocumentName = "گزارش بررسی مدل ETABS";
            Document.DefaultPageSettings.Landscape = true;
            // The margins are in hundredths of an inch: 50 on the left and right and 45 on the top
            // and bottom.
            Document.DefaultPageSettings.Margins = new Margins(50, 50, 45, 45);
            // If enumerating the printer's paper sizes throws, the exception is swallowed and the
            // default paper size stays in place.
            try
            {
                foreach (PaperSize ps in Document.PrinterSettings.PaperSizes)
                {
                    if (ps.Kind == PaperKind.A4)
                    {
                        Document.DefaultPageSettings.PaperSize = ps;
                        break;
                    }
                }
            }
            catch { }
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono hands CUPS a landscape page turned once more; a wide A4 sheet prints the same layout
                Document.DefaultPageSettings.Landscape = false;
                // 1169 by 827 hundredths of an inch is A4 with the long side across, so the
                // portrait page has the same width as the landscape layout elsewhere.
                Document.DefaultPageSettings.PaperSize = new PaperSize("A4", 1169, 827);
            }
            // BeginPrint repaginates before every print or preview run, so the pages always match
            // the current content and page settings.
            Document.BeginPrint += OnBeginPrint;
            Document.PrintPage += OnPrintPage;
        }

        /// <summary>
        /// Every format is right to left, so Near means the right edge and Far means the left edge;
        /// sfText therefore right-aligns and sfTextFar left-aligns.
        /// </summary>
        private static StringFormat MakeFormat(StringAlignment h, StringAlignment v)
        {
            return new StringFormat
            {
                FormatFlags = StringFormatFlags.DirectionRightToLeft,
                Alignment = h,
                LineAlignment = v,
                Trimming = StringTrimming.None
            };
        }

        /// <summary>
        /// Stores the list reference itself. Nothing is laid out until Prepare is called or
        /// printing begins.
        /// </summary>
        public void SetContent(List<ReportBlock> reportBlocks, string title, string model, string date)
        {
            blocks = reportBlocks;
            headerTitle = title;
            modelName = model;
            dateText = date;
        }

        /// <summary>
        /// Lays the content out immediately and returns the page count, using the same Paginate
        /// that printing runs again.
        /// </summary>
        public int Prepare()
        {
            Paginate();
            return pages.Count;
        }

        /// <summary>
        /// Also used when sizing columns, so the widths are measured on exactly the text that is
        /// later drawn.
        /// </summary>
        public static string Clean(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            s = s.Replace("⚠ ", "").Replace("⚠", "");
            s = s.Replace("✓", "OK");
            s = s.Replace(" ← ", " تا ");
            s = s.Replace(" ≠ ", " به جای ");
            return s;
        }

        // ---------------- pagination -----------------

        private void Paginate()
        {
            pages.Clear();
            PageSettings ps = Document.DefaultPageSettings;
            Rectangle bounds = ps.Bounds;
            Margins m = ps.Margins;
            // With Bounds starting at 0, a landscape A4 page of 1169 hundredths and 50-hundredth
            // margins gives left = 36 and right = 1119 × 0.72 ≈ 805.7 points.
            float left = (bounds.Left + m.Left) * K, right = (bounds.Right - m.Right) * K;
            pageTop = (bounds.Top + m.Top) * K;
            pageBottom = (bounds.Bottom - m.Bottom) * K;
            // Reserves 24 points under the top margin for the header band and 20 points above the
            // bottom margin for the footer band.
            content = RectangleF.FromLTRB(left, pageTop + 24f, right, pageBottom - 20f);

            // A 1×1 bitmap at 600 dpi, using point units and anti-aliased text like the print
            // graphics, gives measurements without needing a printer graphics.
            using (Bitmap bmp = new Bitmap(1, 1))
            {
                bmp.SetResolution(600f, 600f);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.PageUnit = GraphicsUnit.Point;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    // Opens the first page before any block so that cur is never null while blocks
                    // are laid out.
                    NewPage();
                    foreach (ReportBlock bl in blocks)
                        LayoutBlock(g, bl);
                }
            }
        }

        private void NewPage()
        {
            cur = new List<PrintItem>();
            pages.Add(cur);
            y = content.Top;
        }

        /// <summary>
        /// True when nothing has moved the cursor on this page yet. The 0.1 tolerance absorbs float
        /// error, and the check prevents blank pages and extra top spacing.
        /// </summary>
        private bool Fresh() { return y <= content.Top + 0.1f; }

        private float TextHeight(Graphics g, string text, Font f, float width)
        {
            if (string.IsNullOrEmpty(text)) return 0f;
            // Bounds the width and leaves the height practically unlimited, so the text wraps to
            // the width and the full wrapped height is returned.
            return g.MeasureString(text, f, new SizeF(width, 100000f), sfText).Height;
        }

        private float LineWidth(Graphics g, string text, Font f)
        {
            if (string.IsNullOrEmpty(text)) return 0f;
            // An effectively unlimited width keeps the text on one line, giving its natural width.
            return g.MeasureString(text, f, new SizeF(100000f, 1000f), sfText).Width;
        }

        /// <summary>
        /// Places the item at the current y across the full content width. The caller advances y
        /// afterwards.
        /// </summary>
        private void AddText(string text, Font f, float h, Color fore, StringFormat fmt)
        {
            PrintItem it = new PrintItem();
            it.Rect = new RectangleF(content.Left, y, content.Width, h);
            it.Text = text; it.Font = f; it.Fore = fore; it.Format = fmt;
            cur.Add(it);
        }

        private void AddBar(float height, Color color)
        {
            PrintItem it = new PrintItem();
            it.Rect = new RectangleF(content.Left, y, content.Width, height);
            it.HasBack = true; it.Back = color;
            cur.Add(it);
        }

        /// <summary>
        /// Kind codes: 5 forces a page break unless the page is still empty; 0 is a centred title;
        /// 1 is a heading with a rule; 2 is a subheading; 3 is a note; 4 is a table. Any other kind
        /// adds nothing.
        /// </summary>
        private void LayoutBlock(Graphics g, ReportBlock bl)
        {
            float w = content.Width;
            switch (bl.Kind)
            {
                case 5:
                    if (!Fresh()) NewPage();
                    break;
                case 0:
                {
                    float h = TextHeight(g, bl.Text, fTitle, w);
                    if (!Fresh() && y + h > content.Bottom) NewPage();
                    y += 6f;
                    AddText(bl.Text, fTitle, h, Accent, sfTextCenter);
                    y += h + 14f;
                    break;
                }
                case 1:
                {
                    float h = TextHeight(g, bl.Text, fHeading, w);
                    // A heading needs its own height plus 80 points of space so that it isn't left
                    // alone at the page bottom. Otherwise it gets a 12-point gap from the previous
                    // content.
                    if (!Fresh() && y + h + 80f > content.Bottom) NewPage();
                    else if (!Fresh()) y += 12f;
                    AddText(bl.Text, fHeading, h, Accent, sfText);
                    y += h + 2f;
                    AddBar(1.2f, Accent);
                    y += 6f;
                    break;
                }
                case 2:
                {
                    float h = TextHeight(g, bl.Text, fSub, w);
                    // Same keep-with-next rule as headings, but with 60 points of room and a
                    // 4-point gap.
                    if (!Fresh() && y + h + 60f > content.Bottom) NewPage();
                    else if (!Fresh()) y += 4f;
                    AddText(bl.Text, fSub, h, Color.Black, sfText);
                    y += h + 3f;
                    break;
                }
                case 3:
                {
                    float h = TextHeight(g, bl.Text, fNote, w);
                    if (!Fresh() && y + h > content.Bottom) NewPage();
                    AddText(bl.Text, fNote, h, NoteColor, sfText);
                    y += h + 4f;
                    break;
                }
                case 4:
                    LayoutTable(g, bl);
                    break;
            }
        }

        /// <summary>
        /// Sizes the columns once for the whole table and then places rows one by one, breaking
        /// pages and repeating the header row on each continuation page.
        /// </summary>
        private void LayoutTable(Graphics g, ReportBlock bl)
        {
            Result r = bl.Data;
            // Null data or zero columns produce nothing at all, not even the spacing after the
            // table.
            if (r == null || r.Columns.Count == 0) return;
            int nc = r.Columns.Count;
            string[] header = new string[nc];
            for (int i = 0; i < nc; i++) header[i] = Clean(r.Columns[i]);
            bool[] wraps;
            float[] w = ColumnWidths(g, r, header, out wraps);
            float hh = RowHeight(g, header, w, fHead);

            // With no rows, the header is drawn with the placeholder note under it, and room is
            // required for twice the header height.
            if (r.Rows.Count == 0)
            {
                if (!Fresh() && y + hh * 2 > content.Bottom) NewPage();
                AddRow(header, w, hh, fHead, true, HeadBack, null); y += hh;
                float nh = TextHeight(g, "(بدون مورد)", fNote, content.Width) + 4;
                AddText("(بدون مورد)", fNote, nh, NoteColor, sfText); y += nh + 10f;
                return;
            }

            string[] first = CleanRow(r.Rows[0], nc);
            float fh = RowHeight(g, first, w, fCell);
            // The header is measured together with the first row so that it never ends a page
            // alone.
            if (!Fresh() && y + hh + fh > content.Bottom) NewPage();
            AddRow(header, w, hh, fHead, true, HeadBack, null);
            y += hh;

            for (int i = 0; i < r.Rows.Count; i++)
            {
                string[] cells = (i == 0) ? first : CleanRow(r.Rows[i], nc);
                float rh = (i == 0) ? fh : RowHeight(g, cells, w, fCell);
                // When a row overflows, a new page is started with an optional caption built from
                // the block text plus a suffix, followed by a repeated header.
                if (y + rh > content.Bottom)
                {
                    NewPage();
                    if (bl.Text != "")
                    {
                        string cont = bl.Text + " (ادامه)";
                        float ch = TextHeight(g, cont, fSmallBold, content.Width);
                        AddText(cont, fSmallBold, ch, Accent, sfText); y += ch + 3f;
                    }
                    AddRow(header, w, hh, fHead, true, HeadBack, null); y += hh;
                    // A row taller than a whole page has its rectangle shortened to the space left
                    // below the repeated header.
                    if (y + rh > content.Bottom) rh = content.Bottom - y;
                }
                // Tags is indexed by row, so it needs an entry for every row. White means the row
                // gets no background fill.
                Color t = TagColor(r.Tags[i]);
                AddRow(cells, w, rh, fCell, t != Color.White, t, wraps);
                y += rh;
            }
            y += 10f;
        }

        // RTL table: the first column sits on the right edge
        private void AddRow(string[] cells, float[] w, float h, Font f, bool hasBack, Color back, bool[] wraps)
        {
            float right = content.Right;
            for (int i = 0; i < w.Length; i++)
            {
                PrintItem it = new PrintItem();
                it.Rect = new RectangleF(right - w[i], y, w[i], h);
                it.Text = cells[i]; it.Font = f;
                it.HasBack = hasBack; it.Back = back;
                it.Border = true; it.Inset = true;
                it.Format = (wraps != null && wraps[i]) ? sfCellNear : sfCellCenter;
                cur.Add(it);
                right -= w[i];
            }
        }

        /// <summary>
        /// Pads a short row with empty strings and drops any cells beyond nc, so every row matches
        /// the column count.
        /// </summary>
        private static string[] CleanRow(string[] row, int nc)
        {
            string[] o = new string[nc];
            for (int i = 0; i < nc; i++) o[i] = (i < row.Length) ? Clean(row[i]) : "";
            return o;
        }

        private static Color TagColor(string tag)
        {
            switch (tag)
            {
                case "warn":    return Color.FromArgb(248, 215, 218);
                case "caution": return Color.FromArgb(255, 243, 205);
                case "info":    return Color.FromArgb(227, 240, 255);
                default:        return Color.White;
            }
        }

        /// <summary>
        /// The height is at least one font line. Each cell is measured in its width minus the
        /// padding and 1.5 points of slack (never under 4), and the vertical padding is added at
        /// the end.
        /// </summary>
        private float RowHeight(Graphics g, string[] cells, float[] w, Font f)
        {
            float h = f.GetHeight(g);
            for (int i = 0; i < w.Length; i++)
            {
                if (string.IsNullOrEmpty(cells[i])) continue;
                float tw = Math.Max(4f, w[i] - PadX * 2 - 1.5f);   // text box inside the padding
                float th = g.MeasureString(cells[i], f, new SizeF(tw, 100000f), sfText).Height;
                if (th > h) h = th;
            }
            return h + PadY * 2;
        }

        /// <summary>
        /// need is each column's single-line width and minw is its widest token. Both are taken
        /// from the header and at most the first 300 rows.
        /// </summary>
        private float[] ColumnWidths(Graphics g, Result r, string[] header, out bool[] wraps)
        {
            int nc = header.Length;
            float W = content.Width;
            float[] need = new float[nc];     // natural width, single line
            float[] minw = new float[nc];     // narrowest width (largest token / word)
            char[] sep = new char[] { ' ', '،', ',', '/', '|' };

            for (int c = 0; c < nc; c++)
            {
                // Each measured width adds the horizontal padding on both sides plus 2 points of
                // slack.
                need[c] = LineWidth(g, header[c], fHead) + PadX * 2 + 2;
                foreach (string tok in header[c].Split(sep, StringSplitOptions.RemoveEmptyEntries))
                    minw[c] = Math.Max(minw[c], LineWidth(g, tok, fHead) + PadX * 2 + 2);
            }
            int n = Math.Min(r.Rows.Count, 300);
            for (int i = 0; i < n; i++)
                for (int c = 0; c < nc && c < r.Rows[i].Length; c++)
                {
                    string t = Clean(r.Rows[i][c]);
                    if (t == "") continue;
                    need[c] = Math.Max(need[c], LineWidth(g, t, fCell) + PadX * 2 + 2);
                    foreach (string tok in t.Split(sep, StringSplitOptions.RemoveEmptyEntries))
                        minw[c] = Math.Max(minw[c], LineWidth(g, tok, fCell) + PadX * 2 + 2);
                }

            // Every column is at least 24 points wide. minw is capped at 30% of the width so that
            // one long token cannot claim the table, and it never exceeds need.
            float floor = 24f;
            float need_sum = 0f;
            for (int c = 0; c < nc; c++)
            {
                need[c] = Math.Max(need[c], floor);
                minw[c] = Math.Min(Math.Max(minw[c], floor), W * 0.3f);
                if (minw[c] > need[c]) minw[c] = need[c];
                need_sum += need[c];
            }

            float[] wd = new float[nc];
            // Example with W = 770: need_sum 500 is at least 462 (60%), so grow = 1.54 and the
            // table fills W; need_sum 400 gets 1.15 and becomes 460.
            if (need_sum <= W)
            {
                // fits as is - scale up so the table spans more of the content width
                float grow = (need_sum >= W * 0.6f) ? W / need_sum : 1.15f;
                for (int c = 0; c < nc; c++) wd[c] = need[c] * grow;
            }
            else
            {
                // water-fill: columns shorter than the share keep their natural width,
                // the rest share the remainder; never fits -> wrap where possible
                float lo = 0f, hi = 0;
                for (int c = 0; c < nc; c++) hi = Math.Max(hi, need[c]);
                // Forty bisection steps search for the cap mid at which the clamped widths sum to
                // W. With W = 600 and needs of 100, 200 and 500, this gives 100 + 200 + 300.
                for (int it = 0; it < 40; it++)
                {
                    float mid = (lo + hi) / 2;
                    float sum = 0;
                    for (int c = 0; c < nc; c++) sum += Math.Max(minw[c], Math.Min(need[c], mid));
                    if (sum > W) hi = mid; else lo = mid;
                }
                float total = 0;
                for (int c = 0; c < nc; c++) { wd[c] = Math.Max(minw[c], Math.Min(need[c], lo)); total += wd[c]; }
                // The final scale makes the columns sum exactly to W, which can shrink them below
                // minw when the minimums alone exceed W.
                float f = W / total;
                for (int c = 0; c < nc; c++) wd[c] *= f;
            }

            // A column wraps when its single-line width is more than half a point over its
            // assigned width.
            wraps = new bool[nc];
            for (int c = 0; c < nc; c++)
                wraps[c] = need[c] > wd[c] + 0.5f;   // text wraps at this width
            return wd;
        }

        // ---------------- output -----------------

        private void OnBeginPrint(object sender, PrintEventArgs e)
        {
            // Rebuilds the pages for every print run and restarts drawing from the first page.
            Paginate();
            pageIndex = 0;
        }

        /// <summary>
        /// Draws one stored page per event and sets HasMorePages until pageIndex reaches the page
        /// count.
        /// </summary>
        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            g.PageUnit = GraphicsUnit.Point;
            // HardMarginX/Y is the printer's unprintable offset; shift back so the
            // layout stays in page coordinates (not applied to the preview).
            if (!Document.PrintController.IsPreview)
                g.TranslateTransform(-e.PageSettings.HardMarginX * K, -e.PageSettings.HardMarginY * K);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // With no pages, nothing is drawn and the job stops at once.
            if (pages.Count == 0) { e.HasMorePages = false; return; }
            DrawHeaderFooter(g, pageIndex + 1, pages.Count);

            foreach (PrintItem it in pages[pageIndex])
                DrawItem(g, it);

            pageIndex++;
            e.HasMorePages = (pageIndex < pages.Count);
        }

        /// <summary>
        /// Right to left, the title sits on the right and the model name on the left, above a rule
        /// at pageTop + 15. The footer centres "page of total" and puts the date on the right.
        /// </summary>
        private void DrawHeaderFooter(Graphics g, int page, int total)
        {
            float width = content.Width;
            using (Brush accent = new SolidBrush(Accent))
            using (Brush gray = new SolidBrush(NoteColor))
            using (Pen accPen = new Pen(Accent, 0.8f))
            using (Pen thin = new Pen(GridColor, 0.5f))
            {
                RectangleF hdr = new RectangleF(content.Left, pageTop, width, 14f);
                g.DrawString(headerTitle, fSmallBold, accent, hdr, sfText);
                g.DrawString(modelName, fSmall, gray, hdr, sfTextFar);
                g.DrawLine(accPen, content.Left, pageTop + 15f, content.Right, pageTop + 15f);

                float bottomY = pageBottom - 12f;
                g.DrawLine(thin, content.Left, bottomY - 3f, content.Right, bottomY - 3f);
                RectangleF ftr = new RectangleF(content.Left, bottomY, width, 12f);
                g.DrawString("صفحه " + page + " از " + total, fSmall, gray, ftr, sfTextCenter);
                g.DrawString(dateText, fSmall, gray, ftr, sfText);
            }
        }

        /// <summary>
        /// Fills first, then draws the border, then the text, so the text sits on top. Inset text
        /// is shrunk by the same padding that RowHeight measured with.
        /// </summary>
        private void DrawItem(Graphics g, PrintItem it)
        {
            if (it.HasBack)
                using (Brush b = new SolidBrush(it.Back))
                    g.FillRectangle(b, it.Rect);
            if (it.Border)
                using (Pen p = new Pen(GridColor, 0.5f))
                    g.DrawRectangle(p, it.Rect.X, it.Rect.Y, it.Rect.Width, it.Rect.Height);
            if (!string.IsNullOrEmpty(it.Text))
            {
                RectangleF tr = it.Rect;
                if (it.Inset) tr = new RectangleF(tr.X + PadX, tr.Y + PadY, tr.Width - PadX * 2, tr.Height - PadY * 2);
                using (Brush b = new SolidBrush(it.Fore))
                    g.DrawString(it.Text, it.Font, b, tr, it.Format);
            }
        }
    }
}
