/*
 * Reads a SAFE model's database tables through SafeLink and runs three checks on them: the
 * governing punching shear ratio at each column, a per-combination summary of soil pressure and
 * settlement, and differential settlement between neighbouring columns. Collect must run first. It
 * fills PointXY, Areas, ComboList, Columns, the coordinate tolerance and the punching table, and
 * the two checks read all of these. Column locations from frame objects, joint loads and the
 * punching table are merged by coordinate, so one ColumnPoint gathers every node name found at
 * that spot. Each check returns Result tables whose rows are ordered worst first and tagged "warn"
 * or "caution".
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EtabsChecker
{
    /// <summary>
    /// کنترل‌های واقع در جداول SAFE: برش پانچ، فشار خاک و نشست تفاضلی.
    /// همهٔ پارامترها از مدل واقعی SAFE خوانده می‌شوند و در پیام‌رس فهرست می‌شوند.
    /// </summary>
    public class SafeChecker
    {
        /// <summary>
        /// Every table lookup, table read and combo display setting goes through this link.
        /// </summary>
        public SafeLink S;
        public Action<string> Log;
        private DbTable punchTable;
        public List<string> ComboList = new List<string>();
        /// <summary>
        /// Merged column locations. The index pairs returned by Neighbors are positions in this
        /// list, so it must not be reordered between those two steps.
        /// </summary>
        public List<ColumnPoint> Columns = new List<ColumnPoint>();                 // = محل ستون‌ها
        public List<SafeArea> Areas = new List<SafeArea>();
        /// <summary>
        /// Keyed by the point's unique name, or by its label when a table has no unique-name
        /// column. The value is {X, Y, Z}, with Z set to 0 when no Z column exists.
        /// </summary>
        public Dictionary<string, double[]> PointXY = new Dictionary<string, double[]>();
        /// <summary>
        /// Lets XYOf find coordinates for a point given by its label when PointXY is keyed by the
        /// unique name.
        /// </summary>
        private Dictionary<string, string> labelToUnique = new Dictionary<string, string>();
        public string ForceUnit = "";
        public string LengthUnit = "";
        /// <summary>
        /// Coordinate match tolerance, used on each axis separately. ReadPoints recomputes it from
        /// the model extent.
        /// </summary>
        private double tol = 1e-3;
        /// <summary>
        /// Name of the punching table chosen in FindColumns, kept so Punching can quote it in its
        /// error message.
        /// </summary>
        private string punchKey = "";

        // نام ستون‌های نقاط رئوس سطح در جداول اتصال
        static readonly Regex PointField = new Regex(@"^(unique)?(pt|point|joint)(\d+)$");

        public SafeChecker(SafeLink s, Action<string> log)
        {
            S = s;
            Log = log;
        }

        /// <summary>
        /// For example, ForceUnit "kN" and LengthUnit "m" give "kN/m²".
        /// </summary>
        string PressUnit { get { return ForceUnit + "/" + LengthUnit + "²"; } }

        /// <summary>
        /// Tries a case-insensitive exact name match first, then the first table that S.Find
        /// returns for the keywords, and returns "" when neither gives anything. An empty exactName
        /// never matches a table key, so those calls rely on the keywords alone.
        /// </summary>
        string PickTable(string exactName, params string[] words)
        {
            foreach (string n in S.TableKeys())
                if (string.Equals(n, exactName, StringComparison.OrdinalIgnoreCase))
                    return n;
            List<string> list = S.Find(words);
            return list.Count > 0 ? list[0] : "";
        }

        #region گردآوری

        /// <summary>
        /// The order matters. ReadAreas and FindColumns resolve vertex and end names through
        /// PointXY, so points must be read before them.
        /// </summary>
        public void Collect(Action<string> progress)
        {
            S.Reset();
            List<string> keys = S.NonEmptyTables();
            Log("—— جداول دارای داده در مدل SAFE (" + keys.Count + "):\r\n" + string.Join("\r\n", keys));
            progress("خواندن نقاط…");
            ReadPoints();
            progress("خواندن دال‌ها…");
            ReadAreas();
            progress("خواندن ترکیبات بار…");
            ReadCombos();
            progress("تشخیص ستون‌ها…");
            FindColumns();
        }

        /// <summary>مختصات هر گره از جدول نقاط اتصال (در SAFE هم UniqueName هم Label ثبت است).</summary>
        void ReadPoints()
        {
            PointXY.Clear();
            labelToUnique.Clear();
            foreach (string tname in S.TableKeys())
            {
                string low = tname.ToLowerInvariant();
                // Only tables whose names mention points or joints together with connectivity,
                // coordinates or "objects and elements" are read for coordinates.
                bool connTable =
                    (low.Contains("point") || low.Contains("joint")) &&
                    (low.Contains("connectivity") || low.Contains("coordinat") || low.Contains("objects and elements"));
                if (!connTable) continue;
                DbTable t; try { t = S.Read(tname); } catch { continue; }
                int ix = t.Col(true, "X", "GlobalX", "XCoord");
                int iy = t.Col(true, "Y", "GlobalY", "YCoord");
                int iz = t.Col(true, "Z", "GlobalZ", "ZCoord");
                if (ix < 0 || iy < 0) continue;
                int iu = t.Col(true, "UniqueName", "Name", "Point", "ElmName", "Joint");
                int ib = t.Col(true, "Label");
                // With no name-like column, Label becomes the key and the label-to-unique mapping
                // is turned off for this table.
                if (iu < 0) { iu = ib; ib = -1; }
                if (iu < 0) continue;
                foreach (string[] r in t.Rows)
                {
                    double[] v = new double[] { Util.ToD(r[ix]), Util.ToD(r[iy]), iz >= 0 ? Util.ToD(r[iz]) : 0 };
                    if (double.IsNaN(v[0]) || double.IsNaN(v[1]) || r[iu] == "") continue;
                    // The first table that defines a name wins, and later rows for the same name
                    // are ignored.
                    if (!PointXY.ContainsKey(r[iu])) PointXY[r[iu]] = v;
                    if (ib >= 0 && r[ib] != "" && !labelToUnique.ContainsKey(r[ib]))
                        labelToUnique[r[ib]] = r[iu];
                }
                Log("نقاط از جدول «" + tname + "»: " + t.Rows.Count);
            }
            // تکمیل احتمالی از فشار خاک
            string sp = PickTable("Soil Pressures", "soil", "pressure");
            if (sp != "")
                try
                {
                    DbTable t = S.Read(sp);
                    int ip = t.Col(true, "Joint", "Point", "Node");
                    int ix = t.Col(true, "GlobalX", "X");
                    int iy = t.Col(true, "GlobalY", "Y");
                    int add = 0;
                    if (ip >= 0 && ix >= 0 && iy >= 0)
                        foreach (string[] r in t.Rows)
                        {
                            if (r[ip] == "" || PointXY.ContainsKey(r[ip])) continue;
                            double x = Util.ToD(r[ix]), y = Util.ToD(r[iy]);
                            if (double.IsNaN(x) || double.IsNaN(y)) continue;
                            PointXY[r[ip]] = new double[] { x, y, 0 };
                            add++;
                        }
                    if (add > 0) Log("مختصات " + add + " گره از جدول «" + sp + "»");
                }
                catch { }
            // حداقلی برای هم‌پوشانی ستون‌ها
            double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
            // The tolerance is 1e-5 of the bounding-box diagonal, with a floor of 1e-6. For
            // example, a 30 × 40 extent has a diagonal of 50, giving tol = 5e-4. With fewer than
            // two points, tol keeps its previous value, which starts at 1e-3.
            foreach (double[] v in PointXY.Values)
            {
                minX = Math.Min(minX, v[0]); maxX = Math.Max(maxX, v[0]);
                minY = Math.Min(minY, v[1]); maxY = Math.Max(maxY, v[1]);
            }
            if (PointXY.Count > 1)
                tol = Math.Max(Math.Sqrt((maxX - minX) * (maxX - minX) + (maxY - minY) * (maxY - minY)) * 1e-5, 1e-6);
        }

        void ReadAreas()
        {
            Areas.Clear();
            // Only connectivity tables for slabs, areas, floors, shells or openings are read as
            // polygons.
            foreach (string tname in S.TableKeys())
            {
                string low = tname.ToLowerInvariant();
                if (!low.Contains("connectivity")) continue;
                bool opening = low.Contains("opening");
                if (!opening && !low.Contains("slab") && !low.Contains("area") && !low.Contains("floor") && !low.Contains("shell"))
                    continue;
                DbTable t; try { t = S.Read(tname); } catch { continue; }
                // ستون‌های نقاط رئوس سطح به ترتیب شماره
                SortedDictionary<int, int> ptCols = new SortedDictionary<int, int>();
                for (int f = 0; f < t.Fields.Count; f++)
                {
                    Match m = PointField.Match(Util.Norm(t.Fields[f]));
                    if (m.Success) ptCols[int.Parse(m.Groups[3].Value)] = f;
                }
                // Fewer than three vertex columns cannot form a polygon, so the table is skipped.
                if (ptCols.Count < 3) continue;
                int iname = t.Col(true, "UniqueName", "Name", "Label", "Area", "Slab");
                int iop = t.Col(true, "IsOpening", "Opening");
                int added = 0;
                foreach (string[] r in t.Rows)
                {
                    SafeArea a = new SafeArea();
                    a.Name = iname >= 0 ? r[iname] : "";
                    // An area is an opening if its whole table is an opening table or its own row
                    // flag says so.
                    a.Opening = opening || (iop >= 0 && Util.IsYes(r[iop]));
                    foreach (int k in ptCols.Values)
                    {
                        string p = r[k];
                        // Vertices without known coordinates are dropped. The area is still kept
                        // if at least three vertices remain, which can change its shape.
                        if (p == "" || !PointXY.ContainsKey(p)) continue;
                        a.Xs.Add(PointXY[p][0]);
                        a.Ys.Add(PointXY[p][1]);
                    }
                    if (a.Xs.Count >= 3) { Areas.Add(a); added++; }
                }
                Log("سطوح از جدول «" + tname + "»: " + added + (opening ? " (بازشو)" : ""));
            }
        }

        void ReadCombos()
        {
            ComboList.Clear();
            // Only tables that S.Find returns for "combination" and whose names also contain
            // "definition" are read. Names are de-duplicated and kept in first-seen order.
            foreach (string key in S.Find("combination"))
            {
                if (!key.ToLowerInvariant().Contains("definition")) continue;  // فقط تعریف ترکیب‌ها
                DbTable t; try { t = S.Read(key); } catch { continue; }
                int icol = t.Col(true, "Name", "ComboName", "Combo");
                if (icol < 0) continue;
                foreach (string[] r in t.Rows)
                    if (r[icol] != "" && !ComboList.Contains(r[icol]))
                        ComboList.Add(r[icol]);
            }
            if (ComboList.Count == 0)
                Log("جدول تعریف ترکیبات بار (Load Combination Definitions) پیدا نشد یا خالی است.");
        }

        /// <summary>
        /// Linear scan that returns the first column inside a square box of ±tol on each axis.
        /// </summary>
        ColumnPoint FindByXY(double x, double y)
        {
            foreach (ColumnPoint c in Columns)
                if (Math.Abs(c.X - x) <= tol && Math.Abs(c.Y - y) <= tol) return c;
            return null;
        }

        ColumnPoint FindByName(string name)
        {
            foreach (ColumnPoint c in Columns)
                if (c.Names.Contains(name)) return c;
            return null;
        }

        /// <summary>
        /// Returns the existing column at the same spot when there is one, and then only adds the
        /// name. The label, point and source of the first entry that created the column are kept.
        /// Returns null when either coordinate is NaN.
        /// </summary>
        ColumnPoint AddColumn(string label, string point, double x, double y, string source, bool addName)
        {
            if (double.IsNaN(x) || double.IsNaN(y)) return null;
            ColumnPoint c = FindByXY(x, y);
            if (c == null)
            {
                c = new ColumnPoint();
                c.Label = label;
                c.Point = point;
                c.X = x;
                c.Y = y;
                c.Source = source;
                Columns.Add(c);
            }
            if (addName && point != "") c.Names.Add(point);
            return c;
        }

        /// <summary>
        /// Tries the name as a PointXY key first, then as a label mapped to a unique name. On
        /// failure both outputs are NaN and the result is false.
        /// </summary>
        bool XYOf(string point, out double x, out double y)
        {
            double[] v;
            if (point != null && PointXY.TryGetValue(point, out v)) { x = v[0]; y = v[1]; return true; }
            string un;
            if (point != null && labelToUnique.TryGetValue(point, out un) && PointXY.TryGetValue(un, out v))
            { x = v[0]; y = v[1]; return true; }
            x = y = double.NaN; return false;
        }

        /// <summary>
        /// محل ستون‌ها در مدل SAFE:
        /// — شیء خطی ستون (Connectivity - Column / Frame) هر دو سرش، گره‌های تکیه‌گاهی روی دال هستند؛
        /// — بارهای گرهی قائم (پایه، جک یا ستون بارگیر) روی گره همان ستون هستند.
        /// </summary>
        void FindColumns()
        {
            // Column locations come from three sources in turn: frame or column objects, joint
            // loads, and the punching table. fromFrame counts every accepted row, while fromLoad
            // and fromPunch count only locations that were not already known.
            Columns.Clear();
            int fromFrame = 0, fromLoad = 0;

            // ۱) اشیاء ستون در هندسۀ مدل
            foreach (string tname in S.TableKeys())
            {
                string low = tname.ToLowerInvariant();
                if (!low.Contains("connectivity")) continue;
                if (!(low.Contains("column") || low.Contains("frame"))) continue;
                DbTable t; try { t = S.Read(tname); } catch { continue; }
                int ii = t.Col(true, "UniquePtI", "PointI", "PtI", "JointI", "UniquePointI");
                int ij = t.Col(true, "UniquePtJ", "PointJ", "PtJ", "JointJ", "UniquePointJ");
                int il = t.Col(true, "Label", "UniqueName", "Name", "Column");
                if (ii < 0 || ij < 0) continue;
                bool isCol = low.Contains("column");
                foreach (string[] r in t.Rows)
                {
                    double x1, y1, x2, y2;
                    bool hasI = XYOf(r[ii], out x1, out y1), hasJ = XYOf(r[ij], out x2, out y2);
                    if (!hasI && !hasJ) continue;
                    // Every row of a column table is accepted. In a frame table a row counts only
                    // when both ends share X and Y within tol, that is, a vertical member.
                    bool vert = isCol || (hasI && hasJ && Math.Abs(x1 - x2) <= tol && Math.Abs(y1 - y2) <= tol);
                    if (!vert) continue;
                    string label = il >= 0 ? r[il] : r[ii];
                    ColumnPoint c = hasI ? AddColumn(label, r[ii], x1, y1, "ستون", true)
                                         : AddColumn(label, r[ij], x2, y2, "ستون", true);
                    // Both end names are added, so a later lookup by either end's name finds this
                    // column.
                    if (c != null) { c.Names.Add(r[ii]); c.Names.Add(r[ij]); fromFrame++; }
                }
            }
            // ۲) گره‌های بارگیر (بارهای گرهی قائم)
            foreach (string tname in S.TableKeys())
            {
                string low = tname.ToLowerInvariant();
                if (!low.Contains("load")) continue;
                if (!(low.Contains("point") || low.Contains("joint"))) continue;
                // Excludes loads on areas, frames and lines, as well as pattern, case and
                // combination definition tables, keeping only point load assignments.
                if (low.Contains("area") || low.Contains("frame") || low.Contains("line") ||
                    low.Contains("pattern") || low.Contains("case") || low.Contains("combination")) continue;
                DbTable t; try { t = S.Read(tname); } catch { continue; }
                int ip = t.Col(true, "UniqueName", "Point", "Joint", "Name", "Label");
                // A load pattern column is required; it marks the table as a load assignment
                // rather than some other point table.
                if (ip < 0 || !t.Has("LoadPattern", "Pattern", "LoadPat")) continue;
                int ilab = t.Col(true, "Label");
                foreach (string[] r in t.Rows)
                {
                    double x, y;
                    if (!XYOf(r[ip], out x, out y)) continue;
                    // The count is checked before AddColumn, so only new locations are counted.
                    if (FindByXY(x, y) == null) fromLoad++;
                    string label = ilab >= 0 && r[ilab] != "" ? r[ilab] : r[ip];
                    // The point's name is added only when the table has a UniqueName column. Other
                    // names reach the column through the PointXY pass at the end of this method.
                    AddColumn(label, r[ip], x, y, "بار نقطه‌ای", t.Has("UniqueName"));
                }
            }

            // ۳) نقاط جدول برش پانچ
            punchTable = null;
            // Prefers the exact table name, then a table matching both "punch" and "data", then
            // any table matching "punch".
            punchKey = PickTable("Concrete Slab Design - Punching Shear Data", "punch", "data");
            if (punchKey == "") punchKey = PickTable("", "punch");
            int fromPunch = 0;
            if (punchKey != "")
                try
                {
                    punchTable = S.Read(punchKey);
                    int ip = PunchPointCol(punchTable);
                    int ix = punchTable.Col(true, "GlobalX", "X", "XCoord");
                    int iy = punchTable.Col(true, "GlobalY", "Y", "YCoord");
                    foreach (string[] r in punchTable.Rows)
                    {
                        string p = ip >= 0 ? r[ip] : "";
                        double x = ix >= 0 ? Util.ToD(r[ix]) : double.NaN, y = iy >= 0 ? Util.ToD(r[iy]) : double.NaN;
                        // When a row has no coordinate columns, the point name is resolved through
                        // XYOf. If that also fails, AddColumn rejects the NaN coordinates.
                        if (double.IsNaN(x)) XYOf(p, out x, out y);
                        if (FindByXY(x, y) == null && !double.IsNaN(x)) fromPunch++;
                        AddColumn(p, p, x, y, "جدول پانچ", false);
                    }
                    Log("جدول برش پانچ: «" + punchKey + "» — ستون‌ها: " + string.Join("، ", punchTable.Fields));
                }
                catch (Exception ex) { Log("خواندن جدول پانچ ناموفق: " + ex.Message); }
            // نام هم‌ارز (Label) را به هر ستون می‌افزاید تا واکشی در جدول پانچ پیدا شود
            foreach (KeyValuePair<string, double[]> kv in PointXY)
            {
                ColumnPoint c = FindByXY(kv.Value[0], kv.Value[1]);
                if (c != null) c.Names.Add(kv.Key);
            }
            Log("محل ستون‌ها: " + Columns.Count + "  (اشیاء ستون: " + fromFrame + "، بار نقطه‌ای: " + fromLoad + "، فقط در جدول پانچ: " + fromPunch + ")");
        }

        /// <summary>
        /// Tries the listed field names first, then retries with Col(false, "point").
        /// </summary>
        static int PunchPointCol(DbTable t)
        {
            int c = t.Col(true, "Point", "UniqueName", "PointName", "Label", "Joint", "Column", "PointLabel");
            if (c < 0) c = t.Col(false, "point");
            return c;
        }

        /// <summary>
        /// Returns "" when either coordinate is missing, so Where then shows only the label.
        /// </summary>
        static string XYText(double x, double y)
        {
            if (double.IsNaN(x) || double.IsNaN(y)) return "";
            return "X=" + Util.Fmt(x) + " , Y=" + Util.Fmt(y);
        }

        #endregion

        #region ۱) برش پانچ

        /// <summary>
        /// Requires Collect to have run. Throws when there is no punching table or no ratio column.
        /// Keeps the row with the highest ratio for each column and lists columns missing from the
        /// table as caution rows.
        /// </summary>
        public Result Punching()
        {
            if (punchTable == null)
                throw new Exception("جدول برش پانچ پیدا نشد. در SAFE ابتدا تحلیل و طراحی (Run > Run Design) را اجرا کنید. فهرست جداول موجود در زبانه «پیام‌ها» آمده است.");
            DbTable t = punchTable;
            int ippoint = PunchPointCol(t);
            int iratio = t.Col(true, "Ratio", "ShearRatio", "PunchRatio", "CapRatio", "StressRatio", "DCRatio");
            if (iratio < 0) iratio = t.Col(false, "ratio");
            int icombo = t.Col(true, "Combo", "DesignCombo", "LoadCombo", "OutputCase");
            if (icombo < 0) icombo = t.Col(false, "combo");
            int istat = t.Col(true, "Status", "Result");
            int iloc = t.Col(true, "Location", "Position", "ColumnLocation", "PointType", "Type");
            int idep = t.Col(true, "Depth", "EffDepth", "EffectiveDepth", "SlabDepth", "d");
            int ix = t.Col(true, "GlobalX", "X", "XCoord");
            int iy = t.Col(true, "GlobalY", "Y", "YCoord");
            if (iratio < 0)
                throw new Exception("ستون نسبت (Ratio) در جدول «" + punchKey + "» پیدا نشد. ستون‌ها: " + string.Join("، ", t.Fields));

            // حاکم‌ترین نسبت هر ستون
            Dictionary<ColumnPoint, string[]> best = new Dictionary<ColumnPoint, string[]>();
            Dictionary<ColumnPoint, double> bval = new Dictionary<ColumnPoint, double>();
            foreach (string[] r in t.Rows)
            {
                string p = ippoint >= 0 ? r[ippoint] : "";
                double x = ix >= 0 ? Util.ToD(r[ix]) : double.NaN, y = iy >= 0 ? Util.ToD(r[iy]) : double.NaN;
                if (double.IsNaN(x)) XYOf(p, out x, out y);
                // A row is matched by coordinates first and by name only when that fails. Rows
                // that match no column are ignored.
                ColumnPoint c = !double.IsNaN(x) ? FindByXY(x, y) : null;
                if (c == null) c = FindByName(p);
                if (c == null) continue;
                double rr = Util.ToD(r[iratio]);
                double old;
                // Together these conditions always store the first row, even if its ratio is NaN.
                // A NaN is replaced by any numeric ratio, a numeric ratio is never replaced by
                // NaN, and ties keep the earlier row. For example, NaN, 0.7, 0.95 ends at 0.95.
                if (!bval.TryGetValue(c, out old) || rr > old || double.IsNaN(old))
                    if (!bval.ContainsKey(c) || !double.IsNaN(rr))
                    {
                        bval[c] = rr;
                        string status = istat >= 0 ? r[istat] : "";
                        // When the ratio cell is not numeric and there is no status column, the
                        // raw ratio text is shown as the status.
                        if (double.IsNaN(rr) && status == "") status = r[iratio];
                        best[c] = new string[] { iloc >= 0 ? r[iloc] : "", icombo >= 0 ? r[icombo] : "", status,
                            idep >= 0 ? Util.Fmt(Util.ToD(r[idep])) : "" };
                    }
            }
            // مرتب‌سازی نزولی
            List<object[]> rows = new List<object[]>();
            foreach (ColumnPoint c in Columns)
            {
                // Columns with no punching rows get sort key -1, so they sink to the bottom with a
                // caution tag.
                if (!best.ContainsKey(c))
                    rows.Add(new object[] { -1d, "caution", new string[] { c.Label, Util.Fmt(c.X), Util.Fmt(c.Y), "", "", "—", "", "در جدول پانچ نیست" } });
                else
                {
                    double v = bval[c];
                    string[] b = best[c];
                    // Without a status column, the status is derived: above 1 gives "Failed",
                    // otherwise "OK".
                    string status = b[2] != "" ? b[2] : (v > 1 ? "Failed" : "OK");
                    string sev = "";
                    // A ratio of 1.05, or any status containing "fail", gives "warn". A ratio of
                    // 0.92, or a NaN ratio, gives "caution".
                    if (v > 1 || status.ToLowerInvariant().Contains("fail")) sev = "warn";
                    else if (double.IsNaN(v) || v >= 0.9) sev = "caution";
                    // A NaN ratio gets sort key 99, so rows with unparsed ratios appear at the
                    // top.
                    rows.Add(new object[] { double.IsNaN(v) ? 99 : v, sev, new string[] { c.Label, Util.Fmt(c.X), Util.Fmt(c.Y), b[0], b[3], Util.Fmt(v), b[1], status } });
                }
            }
            // Sorts in descending order of the sort key, so the worst ratio comes first.
            rows.Sort(delegate(object[] a, object[] b) { return ((double)b[0]).CompareTo((double)a[0]); });
            Result res = new Result("ستون / نقطه", "X", "Y", "موقعیت", "عمق مؤثر d (" + LengthUnit + ")", "نسبت برش پانچ (حداکثر)", "ترکیب حاکم", "وضعیت");
            foreach (object[] r in rows) res.Add((string)r[1], (string[])r[2]);
            return res;
        }

        #endregion

        #region ۲) فشار خاک و تنش زیر سازه

        /// <summary>محل گره (X،Y) اگر در مدل باشد.</summary>
        string Where(string point, double x, double y)
        {
            // Coordinates are looked up by name only when the caller passed NaN. The label of a
            // column that owns this name is preferred over the raw name.
            if (double.IsNaN(x)) XYOf(point, out x, out y);
            ColumnPoint c = FindByName(point);
            string label = c != null ? c.Label : point;
            string xy = XYText(x, y);
            return xy == "" ? label : (label + "  (" + xy + ")");
        }

        /// <summary>سطح تماس (پایی دال) با آوردن مختصات سطوح: مجموع مساحت سطوح دارای خاک منهای بازشوها.</summary>
        double FootprintArea(HashSet<string> only)
        {
            // Samples a 400 × 400 grid of cell centres over the bounding box of the soil areas. A
            // cell counts when it lies in any soil polygon and in no opening, and the area is hits
            // × dx × dy. For example, a 10 × 20 box gives cells of 0.025 × 0.05; a fully covered
            // box scores 160000 hits, giving 200. Returns NaN when there are no soil areas or the
            // box has zero width.
            List<SafeArea> soil = new List<SafeArea>();
            List<SafeArea> opening = new List<SafeArea>();
            foreach (SafeArea a in Areas)
                if (a.Opening) opening.Add(a);
                else if (only == null || only.Contains(a.Name)) soil.Add(a);
            if (soil.Count == 0) return double.NaN;
            double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
            foreach (SafeArea a in soil)
                foreach (double x in a.Xs) { minX = Math.Min(minX, x); maxX = Math.Max(maxX, x); }
            foreach (SafeArea a in soil)
                foreach (double y in a.Ys) { minY = Math.Min(minY, y); maxY = Math.Max(maxY, y); }
            double dx = (maxX - minX) / 400, dy = (maxY - minY) / 400;
            if (dx <= 0 || dy <= 0) return double.NaN;
            int hit = 0;
            for (int i = 0; i < 400; i++)
            {
                double x = minX + (i + 0.5) * dx;
                for (int j = 0; j < 400; j++)
                {
                    double y = minY + (j + 0.5) * dy;
                    bool inSoil = false;
                    foreach (SafeArea a in soil)
                        if (Inside(a, x, y)) { inSoil = true; break; }
                    if (!inSoil) continue;
                    foreach (SafeArea a in opening)
                        if (Inside(a, x, y)) { inSoil = false; break; }
                    if (inSoil) hit++;
                }
            }
            return hit * dx * dy;
        }

        /// <summary>الگوریتم پیمایش رئوس چندضلعی.</summary>
        static bool Inside(SafeArea a, double x, double y)
        {
            // Even-odd ray casting toward +X. The first test skips horizontal edges, so the
            // division never has a zero denominator.
            bool inside = false;
            int n = a.Xs.Count;
            for (int i = 0, j = n - 1; i < n; j = i++)
                if ((a.Ys[i] > y) != (a.Ys[j] > y) &&
                    x < (a.Xs[j] - a.Xs[i]) * (y - a.Ys[i]) / (a.Ys[j] - a.Ys[i]) + a.Xs[i])
                    inside = !inside;
            return inside;
        }

        /// <summary>نام سطوح دارای خاک از جدول اختصاص فنر خاک (در صورت وجود).</summary>
        HashSet<string> SoilAreas()
        {
            // Uses the first table matching "soil" whose name contains "assign" and that has a
            // name column and rows. Null means no such table, and FootprintArea then counts all
            // non-opening areas.
            foreach (string n in S.Find("soil"))
            {
                if (!n.ToLowerInvariant().Contains("assign")) continue;
                try
                {
                    DbTable t = S.Read(n);
                    int ia = t.Col(true, "UniqueName", "Area", "AreaName", "Slab", "Name");
                    if (ia < 0 || t.Rows.Count == 0) continue;
                    HashSet<string> h = new HashSet<string>();
                    foreach (string[] r in t.Rows) h.Add(r[ia]);
                    Log("سطح تماس از سطوح دارای خاک (جدول «" + n + "»): " + h.Count + " سطح");
                    return h;
                }
                catch { }
            }
            return null;
        }

        /// <summary>همسایگان بلافصل: هر نقطه به بلافاصله‌ترین همسایه/های خود.</summary>
        static List<int[]> Neighbors(List<ColumnPoint> c)
        {
            // Keeps a pair (i, j) when no third point is closer to both of them than they are to
            // each other. For points on a line at 0, 5 and 10, pair (0, 10) is dropped because 5
            // is nearer to both, while (0, 5) and (5, 10) are kept. The cost is O(n³).
            int n = c.Count;
            double[,] d = new double[n, n];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    d[i, j] = Math.Sqrt((c[i].X - c[j].X) * (c[i].X - c[j].X) + (c[i].Y - c[j].Y) * (c[i].Y - c[j].Y));
            List<int[]> pairs = new List<int[]>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    // Coincident points are never paired, which keeps the distance L in
                    // SoilAndSettlement above zero.
                    if (d[i, j] < 1e-9) continue;
                    bool nb = true;
                    for (int k = 0; k < n && nb; k++)
                        if (k != i && k != j && Math.Max(d[i, k], d[j, k]) < d[i, j] * (1 - 1e-6))
                            nb = false;
                    if (nb) pairs.Add(new int[] { i, j });
                }
            return pairs;
        }

        #endregion

        static int CaseCol(DbTable t)
        {
            // Tries the listed field names first, then retries with Col(false, "case").
            int c = t.Col(true, "OutputCase", "LoadCase", "Combo", "Case", "LoadCombo");
            if (c < 0) c = t.Col(false, "case");
            return c;
        }

        /// <summary>مجموع، تعداد و کرانه‌های یک کمیت همراه با محل آن‌ها.</summary>
        class Extreme
        {
            /// <summary>
            /// NaN values are ignored. Max and Min stay NaN until the first value arrives, and ties
            /// keep the first location because the comparisons are strict.
            /// </summary>
            public double Sum; public int Count; public double Max = double.NaN; public double Min = double.NaN;
            public string MaxAt = ""; public string MinAt = "";
            public void Add(double v, string where) { if (double.IsNaN(v)) return; Sum += v; Count++;
                if (double.IsNaN(Max) || v > Max) { Max = v; MaxAt = where; } if (double.IsNaN(Min) || v < Min) { Min = v; MinAt = where; } }
        }

        public void SoilAndSettlement(List<string> combos, double limitN, Action<string> progress, out Result summary, out Result diff)
        {
            // Throws when no combination is given. Display combos are set on the link before any
            // result table is read, and only rows whose case is in the chosen list are used.
            if (combos.Count == 0) throw new Exception("هیچ ترکیب باری انتخاب نشده است.");
            S.SetDisplayCombos(combos);
            HashSet<string> want = new HashSet<string>(combos);

            // ---------- فشار خاک ----------
            progress("خواندن فشار خاک…");
            Dictionary<string, Extreme> soil = new Dictionary<string, Extreme>();
            string spT = PickTable("Soil Pressures", "soil", "pressure");
            if (spT != "")
            {
                DbTable t = S.Read(spT);
                int ip = t.Col(true, "Joint", "Point", "Node", "PointElm", "UniqueName");
                int ic = CaseCol(t);
                int ix = t.Col(true, "GlobalX", "X"), iy = t.Col(true, "GlobalY", "Y");
                int ipr = t.Col(true, "SoilPressure", "Pressure");
                if (ipr < 0) ipr = t.Col(false, "pressure");
                Log("جدول فشار خاک: «" + spT + "» — ستون‌ها: " + string.Join("، ", t.Fields));
                if (ic >= 0 && ipr >= 0)
                {
                    // علامت غالب مقادیر، فشار به زمین در نظر گرفته می‌شود
                    int neg = 0, pos = 0;
                    foreach (string[] r in t.Rows) { double v = Util.ToD(r[ipr]); if (v < 0) neg++; else if (v > 0) pos++; }
                    double sgn = neg >= pos ? -1 : 1;
                    foreach (string[] r in t.Rows)
                    {
                        if (!want.Contains(r[ic])) continue;
                        double x = ix >= 0 ? Util.ToD(r[ix]) : double.NaN, y = iy >= 0 ? Util.ToD(r[iy]) : double.NaN;
                        if (!soil.ContainsKey(r[ic])) soil[r[ic]] = new Extreme();
                        soil[r[ic]].Add(Util.ToD(r[ipr]) * sgn, Where(ip >= 0 ? r[ip] : "", x, y));
                    }
                }
            }
            else Log("جدول فشار خاک (Soil Pressure) پیدا نشد؛ فهرست جداول در ابتدای همین زبانه آمده است.");

            // ---------- نشست ----------
            progress("خواندن جابه‌جایی گره‌ها…");
            Dictionary<string, Extreme> settle = new Dictionary<string, Extreme>();
            Dictionary<string, Dictionary<string, double>> byPoint = new Dictionary<string, Dictionary<string, double>>();
            Dictionary<string, double[]> pointXYu = new Dictionary<string, double[]>();
            string jdT = PickTable("Joint Displacements", "joint", "displacement");
            if (jdT != "")
            {
                DbTable t = S.Read(jdT);
                int ip = t.Col(true, "UniqueName", "Joint", "Point", "Node", "Label", "PointElm");
                int ic = CaseCol(t);
                int iz = t.Col(true, "Uz", "U3");
                int ixg = t.Col(true, "GlobalX", "X"), iyg = t.Col(true, "GlobalY", "Y");
                if (ip < 0 || ic < 0 || iz < 0) Log("ستون‌های جدول «" + jdT + "»: " + string.Join("، ", t.Fields));
                else
                    foreach (string[] r in t.Rows)
                    {
                        string combo = r[ic];
                        if (!want.Contains(combo)) continue;
                        // Uz is negated so downward movement is a positive settlement and uplift
                        // is negative.
                        double z = -Util.ToD(r[iz]);
                        if (double.IsNaN(z)) continue;
                        double x = ixg >= 0 ? Util.ToD(r[ixg]) : double.NaN, y = iyg >= 0 ? Util.ToD(r[iyg]) : double.NaN;
                        // Coordinates from this table are kept for the coordinate fallback used
                        // when matching columns below.
                        if (!double.IsNaN(x)) pointXYu[r[ip]] = new double[] { x, y };
                        if (!settle.ContainsKey(combo)) settle[combo] = new Extreme();
                        settle[combo].Add(z, Where(r[ip], x, y));
                        if (!byPoint.ContainsKey(combo)) byPoint[combo] = new Dictionary<string, double>();
                        // When a point has several rows for one combination, the largest
                        // settlement is kept.
                        if (!byPoint[combo].ContainsKey(r[ip]) || z > byPoint[combo][r[ip]]) byPoint[combo][r[ip]] = z;
                    }
            }
            else Log("جدول Joint Displacements پیدا نشد.");

            // Each column takes the first of its names found in the displacement results. Failing
            // that, it takes the first result point within 10 × tol on each axis. miss counts
            // column × combination pairs left unmatched, but only for combinations that have
            // results.
            Dictionary<string, Dictionary<ColumnPoint, double>> colDisp = new Dictionary<string, Dictionary<ColumnPoint, double>>();
            int miss = 0;
            foreach (string combo in combos)
            {
                Dictionary<ColumnPoint, double> dict = new Dictionary<ColumnPoint, double>();
                colDisp[combo] = dict;
                if (byPoint.ContainsKey(combo))
                {
                    Dictionary<string, double> all = byPoint[combo];
                    foreach (ColumnPoint c in Columns)
                    {
                        bool found = false;
                        foreach (string nm in c.Names)
                        {
                            double v;
                            if (all.TryGetValue(nm, out v)) { dict[c] = v; found = true; break; }
                        }
                        if (!found)
                        {
                            foreach (KeyValuePair<string, double> kv in all)
                            {
                                double px, py;
                                double[] xy;
                                if (pointXYu.TryGetValue(kv.Key, out xy)) { px = xy[0]; py = xy[1]; }
                                else if (!XYOf(kv.Key, out px, out py)) continue;
                                if (Math.Abs(px - c.X) <= tol * 10 && Math.Abs(py - c.Y) <= tol * 10) { dict[c] = kv.Value; found = true; break; }
                            }
                            if (!found) miss++;
                        }
                    }
                }
            }
            if (miss > 0) Log("نشست برای " + miss + " مورد (ستون × ترکیب) در جدول جابه‌جایی پیدا نشد.");

            // ---------- سطح تماس و تنش متوسط ----------
            Dictionary<string, double> vertical = new Dictionary<string, double>();
            string brT = PickTable("Base Reactions", "base", "reaction");
            if (brT != "")
                try
                {
                    DbTable t = S.Read(brT);
                    int ic = CaseCol(t);
                    int iz = t.Col(true, "FZ", "Fz", "F3");
                    if (ic >= 0 && iz >= 0)
                        foreach (string[] r in t.Rows)
                        {
                            if (!want.Contains(r[ic])) continue;
                            double f = Math.Abs(Util.ToD(r[iz]));
                            // When a combination has several base reaction rows, the largest |FZ|
                            // is used as its total vertical load.
                            if (!vertical.ContainsKey(r[ic]) || f > vertical[r[ic]]) vertical[r[ic]] = f;
                        }
                }
                catch { }
            progress("سطح تماس و تنش متوسط…");
            // The contact area is limited to soil-assigned areas when such an assignment table is
            // found.
            HashSet<string> allow = SoilAreas();
            double foot = FootprintArea(allow);
            if (double.IsNaN(foot))
                Log("مساحت دال‌ها از جداول اتصال سطوح به دست نیامد؛ تنش متوسط = میانگین مقادیر گرهی فشار خاک.");
            string lu = LengthUnit, pu = PressUnit;
            summary = new Result("ترکیب بار", "جمع بار قائم (" + ForceUnit + ")", "سطح تماس (" + lu + "²)",
                "تنش متوسط (" + pu + ")", "تنش حداکثر (" + pu + ")", "محل تنش حداکثر", "نشست حداکثر (" + lu + ")",
                "محل نشست حداکثر", "نشست حداقل (" + lu + ")", "محل نشست حداقل", "وضعیت");
            foreach (string combo in combos)
            {
                double sumF = vertical.ContainsKey(combo) ? vertical[combo] : double.NaN;
                Extreme e = soil.ContainsKey(combo) ? soil[combo] : new Extreme();
                Extreme s = settle.ContainsKey(combo) ? settle[combo] : new Extreme();
                List<string> flags = new List<string>();
                double avg = double.NaN;
                // Average stress is load over contact area. When either is missing, it falls back
                // to the mean nodal pressure, and the row is flagged.
                if (!double.IsNaN(sumF) && foot > 0) avg = sumF / foot;
                else if (e.Count > 0) { avg = e.Sum / e.Count; flags.Add("تنش متوسط = میانگین گرهی"); }
                string sev = "";
                // This section only sets "caution": for uplift, soil tension, or missing pressure
                // or displacement results. It never sets "warn".
                if (!double.IsNaN(s.Min) && s.Min < 0) { flags.Add("بلند شدن (uplift)"); sev = "caution"; }
                if (!double.IsNaN(e.Min) && e.Min < 0) { flags.Add("کشش در خاک"); sev = "caution"; }
                if (e.Count == 0) { flags.Add("نتیجه فشار خاک نیست"); sev = "caution"; }
                if (s.Count == 0) { flags.Add("نتیجه جابه‌جایی نیست"); sev = "caution"; }
                summary.Add(sev, combo, Util.Fmt(sumF), Util.Fmt(foot), Util.Fmt(avg), Util.Fmt(e.Max), e.MaxAt, Util.Fmt(s.Max), s.MaxAt, Util.Fmt(s.Min), s.MinAt,
                    flags.Count == 0 ? "OK" : string.Join(" | ", flags));
            }

            // ---------- نشست تفاضلی ----------
            progress("نشست تفاضلی…");
            List<int[]> pairs = Neighbors(Columns);
            // For example, limitN = 500 gives lim = 0.002. A limitN of zero or less leaves lim NaN
            // and turns off grading.
            double lim = limitN > 0 ? 1.0 / limitN : double.NaN;
            List<object[]> dr = new List<object[]>();
            foreach (int[] pr in pairs)
            {
                ColumnPoint A = Columns[pr[0]], B = Columns[pr[1]];
                double L = Math.Sqrt((A.X - B.X) * (A.X - B.X) + (A.Y - B.Y) * (A.Y - B.Y));
                // worst stays -1 when no combination has results for both columns, and the pair is
                // then skipped.
                double worst = -1, wa = double.NaN, wb = double.NaN;
                string wc = "";
                foreach (string combo in combos)
                {
                    Dictionary<ColumnPoint, double> d = colDisp[combo];
                    if (d.ContainsKey(A) && d.ContainsKey(B))
                    {
                        double dl = Math.Abs(d[A] - d[B]);
                        if (dl > worst) { worst = dl; wa = d[A]; wb = d[B]; wc = combo; }
                    }
                }
                if (worst < 0) continue;
                // For example, L = 6 and δ = 0.012 give rt = 0.002 and the text "1/500". With
                // limitN = 500 this equals the limit, so it is not "warn"; it exceeds 0.8 × lim,
                // so it is "caution".
                double rt = worst / L;
                string ratioText = worst <= 0 ? "0" : ("1/" + Math.Round(L / worst).ToString("#,0"));
                string sev = "";
                string note = "OK";
                if (!double.IsNaN(lim) && rt > lim) { sev = "warn"; note = "بیش از حد مجاز 1/" + limitN; }
                else if (!double.IsNaN(lim) && rt > 0.8 * lim) { sev = "caution"; note = "نزدیک به حد مجاز"; }
                dr.Add(new object[] { rt, sev, new string[] { A.Label, B.Label, Util.Fmt(L), Util.Fmt(wa), Util.Fmt(wb), Util.Fmt(worst), ratioText, wc, note } });
            }
            // Sorts in descending order of δ/L, so the most critical pair comes first.
            dr.Sort(delegate(object[] p, object[] q) { return ((double)q[0]).CompareTo((double)p[0]); });
            diff = new Result("ستون ۱", "ستون ۲", "فاصله L (" + lu + ")", "نشست ستون ۱ (" + lu + ")", "نشست ستون ۲ (" + lu + ")",
                "نشست تفاضلی δ (" + lu + ")", "δ / L", "ترکیب حاکم", "وضعیت");
            foreach (object[] r in dr) diff.Add((string)r[1], (string[])r[2]);
            if (Columns.Count < 2) Log("کمتر از دو محل ستون پیدا شد؛ نشست تفاضلی محاسبه نمی‌شود.");
        }
    }
}
