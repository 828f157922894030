/*
 * Holds the plain records filled from the model, the Result table that ExcelExport turns into one
 * sheet, DbTable, which splits the API's flat table data into rows and finds columns by normalised
 * name, and shared Util helpers for parsing, formatting and natural ordering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EtabsChecker
{
    // رکوردهای خوانده شده از مدل
    public class StoryItem { public string Name; public double Elev; }

    public class FrameItem
    {
        public string Name, Prop, Story, Kind;
        public double X1, Y1, Z1, X2, Y2, Z2;
        public double[] Mods;        // null = تعیین نشده
        /// <summary>
        /// HasOffset records that the offset query succeeded; Len1, Len2 and RZ are meaningful only
        /// then.
        /// </summary>
        public bool HasOffset, AutoOffset;
        public double Len1, Len2, RZ;
    }

    public class AreaItem
    {
        /// <summary>
        /// Diaph holds the diaphragm name, or empty for none, and is meaningful only when
        /// DiaphKnown is true.
        /// </summary>
        public string Name, Label, Story, Prop, Diaph = "";
        public int Orient;
        public bool Opening, DiaphKnown;
        public double[] Mods;
        /// <summary>
        /// Parallel coordinate lists of the corner points, in the order the API lists them.
        /// </summary>
        public List<double> Xs = new List<double>(), Ys = new List<double>(), Zs = new List<double>();
    }

    public class SeisInfo { public string Axis; public bool Pure; }

    // یک نتیجه = شیت Excel
    public class Result
    {
        public List<string> Columns = new List<string>();
        public List<string[]> Rows = new List<string[]>();
        public List<string> Tags = new List<string>();   // "" / "info" / "warn" / "caution"

        public Result(params string[] columns) { Columns.AddRange(columns); }

        /// <summary>
        /// Pads or truncates the cells to the column count and turns nulls into empty strings, so
        /// every row has exactly Columns.Count entries. Tags gets one entry per row, keeping both
        /// lists index-aligned as ExcelExport expects. Example: with three columns, Add("warn",
        /// "A") stores A, "", "".
        /// </summary>
        public void Add(string tag, params string[] cells)
        {
            var row = new string[Columns.Count];
            for (int i = 0; i < row.Length; i++) row[i] = i < cells.Length ? (cells[i] ?? "") : "";
            Rows.Add(row); Tags.Add(tag ?? "");
        }

        /// <summary>
        /// Builds a one-column sheet holding the message as a single warn row.
        /// </summary>
        public static Result Error(string message)
        {
            var r = new Result("خطا");
            r.Add("warn", message);
            return r;
        }
    }

    // جدول خوانده شده با پشتیبانی از نام‌های مستعار ستون
    public class DbTable
    {
        public List<string> Fields = new List<string>();
        public List<string[]> Rows = new List<string[]>();
        private Dictionary<string, int> index = new Dictionary<string, int>();

        /// <summary>
        /// data is read row-major, with cell (r, c) at r * cols + c, and cells past the array end
        /// become empty. Example: three fields and data of length 5 make the second row the values
        /// at 3 and 4 plus an empty cell.
        /// </summary>
        public DbTable(string[] fields, int numberRecords, string[] data)
        {
            if (fields != null) Fields.AddRange(fields);
            for (int i = 0; i < Fields.Count; i++)
            {
                string k = Util.Norm(Fields[i]);
                // When two fields normalise to the same key, the first one keeps it.
                if (!index.ContainsKey(k)) index[k] = i;
            }
            int cols = Fields.Count;
            if (cols == 0 || data == null) return;
            for (int r = 0; r < numberRecords; r++)
            {
                var row = new string[cols];
                for (int c = 0; c < cols; c++)
                {
                    int k = r * cols + c;
                    row[c] = k < data.Length ? (data[k] ?? "") : "";
                }
                Rows.Add(row);
            }
        }

        /// <summary>
        /// First tries each candidate in order for an exact normalised match. If exact is false, it
        /// then accepts a field whose normalised name contains a candidate, so story can match
        /// storyname. Returns -1 when nothing matches.
        /// </summary>
        public int Col(bool exact, params string[] candidates)
        {
            foreach (string c in candidates)
            {
                string k = Util.Norm(c);
                if (index.ContainsKey(k)) return index[k];
            }
            if (!exact)
                foreach (string c in candidates)
                {
                    string k = Util.Norm(c);
                    // An empty normalised candidate would be contained in every key, so it is
                    // skipped.
                    if (k == "") continue;
                    foreach (var kv in index)
                        if (kv.Key.Contains(k)) return kv.Value;
                }
            return -1;
        }

        /// <summary>
        /// Uses exact matching only; a missing column or a short row gives an empty string.
        /// </summary>
        public string Get(string[] row, params string[] candidates)
        {
            int i = Col(true, candidates);
            return (i >= 0 && i < row.Length) ? row[i] : "";
        }

        public bool Has(params string[] candidates) { return Col(true, candidates) >= 0; }
    }

    public static class Util
    {
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // نرمال‌سازی نام ستون (فقط حروف و ارقام انگلیسی، با حروف کوچک)
        public static string Norm(string s)
        {
            if (s == null) return "";
            var sb = new System.Text.StringBuilder();
            string low = s.ToLowerInvariant();
            for (int i = 0; i < low.Length; i++)
            {
                char ch = low[i];
                // Example: "Story Drift (X)" becomes storydriftx; non-ASCII letters are dropped.
                if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) sb.Append(ch);
            }
            return sb.ToString();
        }

        // تبدیل متن داخل جدول به عدد (برگردانده‌ها به انگلیسی هستند)
        public static double ToD(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return double.NaN;
            double v;
            // Commas are removed as thousand separators before parsing, so 1,234.5 becomes 1234.5;
            // unparseable text gives NaN.
            return double.TryParse(s.Replace(",", "").Trim(), NumberStyles.Float, Inv, out v) ? v : double.NaN;
        }

        /// <summary>
        /// NaN and infinities become a dash. Magnitudes of 1000 or more get digit grouping and one
        /// decimal, so 12345.67 gives 12,345.7. Smaller values keep four significant digits,
        /// switching to fixed notation when G4 would use an exponent: 0.00001234 gives 1.234E-05
        /// under G4 and is rewritten as 0.00001234.
        /// </summary>
        public static string Fmt(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) return "—";
            if (v == 0) return "0";
            if (Math.Abs(v) >= 1000) return v.ToString("#,0.0", Inv);
            string s = v.ToString("G4", Inv);
            if (s.Contains("E")) s = v.ToString("0.0#########", Inv);
            return s;
        }

        /// <summary>
        /// Takes a fraction: 0.125 gives 12.5%.
        /// </summary>
        public static string Pct(double v) { return double.IsNaN(v) ? "—" : (v * 100).ToString("0.0", Inv) + "%"; }

        // ضرایب اصلاحی غیرپیش‌فرض یک مقطع
        public static string ModsText(double[] vals, string[] names)
        {
            // Null means unknown and shows a question mark. Only entries differing from 1 by more
            // than 1e-6 are listed, with the Persian default text when none differ.
            if (vals == null) return "؟";
            var parts = new List<string>();
            for (int i = 0; i < vals.Length && i < names.Length; i++)
                if (Math.Abs(vals[i] - 1.0) > 1e-6)
                    parts.Add(names[i] + "=" + vals[i].ToString("G3", Inv));
            return parts.Count > 0 ? string.Join("، ", parts) : "۱ (پیش‌فرض)";
        }

        // کلید تفکیک مقاطع بر اساس ضرایب
        public static string ModsKey(double[] vals)
        {
            // Rounding to six places lets nearly equal arrays share a key; null gets its own key.
            if (vals == null) return "null";
            var parts = new List<string>();
            foreach (double v in vals) parts.Add(Math.Round(v, 6).ToString(Inv));
            return string.Join(",", parts);
        }

        // مرتب‌سازی طبیعی نام: "B10" بعد از "B2"
        public static int NaturalCompare(string a, string b)
        {
            // Digit runs are compared by value without parsing, so their length is unlimited, and
            // other characters compare case-insensitively. Example: for B2 against B10 the runs 2
            // and 10 differ in length, so B2 sorts first.
            a = a ?? ""; b = b ?? "";
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    // Leading zeros are dropped, so 007 and 7 compare equal and scanning
                    // continues.
                    string na = a.Substring(si, i - si).TrimStart('0');
                    string nb = b.Substring(sj, j - sj).TrimStart('0');
                    if (na.Length != nb.Length) return na.Length.CompareTo(nb.Length);
                    int c = string.CompareOrdinal(na, nb);
                    if (c != 0) return c;
                }
                else
                {
                    int c = char.ToLowerInvariant(a[i]).CompareTo(char.ToLowerInvariant(b[j]));
                    if (c != 0) return c;
                    i++; j++;
                }
            }
            // When one string runs out first, the one with fewer characters left sorts first.
            return (a.Length - i).CompareTo(b.Length - j);
        }

        /// <summary>
        /// Accepts yes, true or 1 in any letter case and with surrounding spaces; anything else,
        /// including null, gives false.
        /// </summary>
        public static bool IsYes(string s)
        {
            string v = (s ?? "").Trim().ToLowerInvariant();
            return v == "yes" || v == "true" || v == "1";
        }
    }
}
