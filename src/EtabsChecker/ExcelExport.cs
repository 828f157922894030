/*
 * Writes each named Result as its own right-to-left worksheet in a new workbook and saves it to
 * path. Each sheet gets a bold, shaded, centred header row from Columns and one data row per entry
 * in Rows, coloured by the tag at the same index in Tags.
 */
using System.Collections.Generic;
using ClosedXML.Excel;

namespace EtabsChecker
{
    public static class ExcelExport
    {
        public static void Save(string path, List<KeyValuePair<string, Result>> sheets)
        {
            using (var wb = new XLWorkbook())
            {
                foreach (var kv in sheets)
                {
                    // Sheet names are cut to 31 characters, the Excel limit for sheet names.
                    string name = kv.Key.Length > 31 ? kv.Key.Substring(0, 31) : kv.Key;
                    var ws = wb.Worksheets.Add(name);
                    ws.RightToLeft = true;
                    var r = kv.Value;
                    for (int c = 0; c < r.Columns.Count; c++)
                    {
                        var h = ws.Cell(1, c + 1);
                        h.Value = r.Columns[c];
                        h.Style.Font.Bold = true;
                        h.Style.Fill.BackgroundColor = XLColor.FromArgb(230, 230, 230);
                        h.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        h.Style.Alignment.WrapText = true;
                    }
                    for (int i = 0; i < r.Rows.Count; i++)
                    {
                        var row = r.Rows[i];
                        for (int c = 0; c < row.Length; c++)
                        {
                            var cell = ws.Cell(i + 2, c + 1);
                            // A cell that parses as an invariant number, after commas are removed,
                            // is stored as a number; the dash that Fmt writes for missing values
                            // stays text.
                            double v = Util.ToD(row[c]);
                            if (!double.IsNaN(v) && row[c] != "—") cell.Value = v;      // عدد، تا Excel مرتب‌سازی عددی انجام دهد
                            else cell.SetValue(row[c]);
                            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        }
                        // The tags warn, caution and info colour the row across its own cells
                        // only; any other tag, including empty, leaves it unfilled.
                        XLColor bg = null;
                        if (r.Tags[i] == "warn") bg = XLColor.FromArgb(248, 215, 218);
                        else if (r.Tags[i] == "caution") bg = XLColor.FromArgb(255, 243, 205);
                        else if (r.Tags[i] == "info") bg = XLColor.FromArgb(227, 240, 255);
                        if (bg != null && row.Length > 0)
                            ws.Range(i + 2, 1, i + 2, row.Length).Style.Fill.BackgroundColor = bg;
                    }
                    // Columns are fitted to their content and then capped at width 70 so long
                    // messages do not make very wide columns, and the header row stays frozen
                    // while scrolling.
                    ws.Columns().AdjustToContents();
                    foreach (var col in ws.ColumnsUsed())
                        if (col.Width > 70) col.Width = 70;
                    ws.SheetView.FreezeRows(1);
                }
                wb.SaveAs(path);
            }
        }
    }
}
