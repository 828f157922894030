/*
 * Reads a structural model through the link E and turns its tables into Result grids for a set of
 * model checks, each row tagged "warn", "caution", "info" or left empty. Collect must run first:
 * it fills Stories, storyOrder, Patterns, SelfWeight, Cases, Finished, Frames and Areas, which
 * every report method reads. Some reports depend on state that others leave behind. Seismic fills
 * SeisAxis for DefaultShearPair, ReadLoads fills LoadedAreas for UnloadedAreas, and Modifiers
 * fills FrameMatCount for the empty-category warning in DesignCombos. Story ordering comes from
 * each story's index in Stories, so output is sorted from the highest index down.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EtabsChecker
{
    /// <summary>
    /// Keeps the model snapshot taken by Collect plus the side tables built by individual reports,
    /// so the order in which reports are called changes some results.
    /// </summary>
    public class Checker
    {
        /// <summary>
        /// Every table lookup, table read and per-object query goes through this link.
        /// </summary>
        public EtabsLink E;
        /// <summary>
        /// Receives diagnostic messages, such as missing drift cases or a missing rigidity center,
        /// that are not written into Result rows.
        /// </summary>
        public Action<string> Log;
        /// <summary>
        /// Index 0 is treated as the base level: AllStoriesDesc and Compress skip it, and Collect
        /// logs Count - 1 stories. Seismic takes the last entry as the top story.
        /// </summary>
        public List<StoryItem> Stories = new List<StoryItem>();
        /// <summary>
        /// Maps a load pattern name to its type code. Codes 1, 2, 3, 4 and 11 count as gravity
        /// types in GravityLoads, and Quake (5) marks seismic patterns for DefaultDriftCases.
        /// </summary>
        public Dictionary<string, int> Patterns = new Dictionary<string, int>();
        /// <summary>
        /// Filled together with Patterns by E.LoadPatterns. GravityLoads adds a self-weight note to
        /// a pattern's header only when the stored value here is above zero.
        /// </summary>
        public Dictionary<string, double> SelfWeight = new Dictionary<string, double>();   // الگوهای دارای وزن مخصوص غیرصفر
        /// <summary>
        /// All load case names from the model. DefaultDriftCases and DefaultShearPair scan this
        /// list, keeping only the names that also appear in Finished.
        /// </summary>
        public List<string> Cases = new List<string>();
        /// <summary>
        /// Names of analyzed cases. Several reports skip result lookups for names not in this set,
        /// and Diaphragms reads the results table only when it is non-empty.
        /// </summary>
        public HashSet<string> Finished = new HashSet<string>();
        public List<FrameItem> Frames = new List<FrameItem>();
        public List<AreaItem> Areas = new List<AreaItem>();
        /// <summary>
        /// Keyed by seismic pattern name and filled only by Seismic, so DefaultShearPair finds
        /// nothing for its second case until Seismic has run.
        /// </summary>
        public Dictionary<string, SeisInfo> SeisAxis = new Dictionary<string, SeisInfo>();
        /// <summary>
        /// Rebuilt by ReadLoads from area load assignment rows. Collect clears it, which makes the
        /// next UnloadedAreas call read the load tables again.
        /// </summary>
        public HashSet<string> LoadedAreas = new HashSet<string>();   // همان سطوحی که بار توزیعی گرفته اند
        /// <summary>
        /// Keyed by the material type string returned by E.MaterialType and filled at the end of
        /// Modifiers. DesignCombos reads it, so the no-combination warning needs Modifiers to have
        /// run first.
        /// </summary>
        public Dictionary<string, int> FrameMatCount = new Dictionary<string, int>();  // تعداد قاب به تفکیک مصالح برای هشدار تطابق با ترکیب ها

        /// <summary>
        /// Maps a story name to its index in Stories. It is rebuilt in Collect and is the sort key
        /// behind SOrder.
        /// </summary>
        Dictionary<string, int> storyOrder = new Dictionary<string, int>();

        public Checker(EtabsLink e, Action<string> log) { E = e; Log = log; }

        /// <summary>
        /// Returns an empty string for any code outside the gravity set; GravityLoads uses that
        /// empty result to filter out non-gravity patterns.
        /// </summary>
        public static string LoadTypeName(int t)
        {
            switch (t)
            {
                case 1: return "مرده";
                case 2: return "مرده اضافی";
                case 3: return "زنده";
                case 4: return "زنده کاهش\u200Cپذیر";
                case 11: return "زنده بام";
                default: return "";
            }
        }

        /// <summary>
        /// Position of a gravity type code in the fixed list 1, 2, 3, 4, 11, used as the primary
        /// column order in GravityLoads. Any other code gives -1.
        /// </summary>
        static int LoadTypeOrder(int t) { return Array.IndexOf(new int[] { 1, 2, 3, 4, 11 }, t); }
        /// <summary>
        /// Codes 3, 4 and 11 count as live; GravityLoads downgrades a story to "caution" when none
        /// of its loaded patterns is live.
        /// </summary>
        static bool IsLive(int t) { return t == 3 || t == 4 || t == 11; }

        /// <summary>
        /// Maps area orientation codes to labels. Codes 2, 3 and 4 are the horizontal kinds that
        /// PlanDims and UnloadedAreas filter on, and any other code falls into the default label.
        /// </summary>
        public static string OrientName(int o)
        {
            switch (o)
            {
                case 1: return "دیوار";
                case 2: return "کف";
                case 3: return "رمپ";
                case 4: return "Null";
                default: return "سایر";
            }
        }

        /// <summary>
        /// Classifies a frame by its end coordinates with a tolerance of 0.1% of its length. For
        /// example, with dx = dy = 0 and dz = 3, the horizontal projection 0 is below 0.003, giving
        /// the column label. With dz = 0 the frame is a beam, any other slope is a brace, and a
        /// zero-length frame gets the default label.
        /// </summary>
        public static string FrameKind(FrameItem f)
        {
            double dx = f.X2 - f.X1, dy = f.Y2 - f.Y1, dz = f.Z2 - f.Z1;
            double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (len < 1e-9) return "سایر";
            if (Math.Sqrt(dx * dx + dy * dy) < 0.001 * len) return "ستون";
            if (Math.Abs(dz) < 0.001 * len) return "تیر";
            return "مهاربند";
        }

        /// <summary>
        /// Labels for the frame modifier arrays. Util.ModsText and AddGroup receive them together
        /// with a modifier array, so position i names entry i.
        /// </summary>
        public static readonly string[] FrameModNames = { "A", "As2", "As3", "J", "I22", "I33", "Mass", "Weight" };
        /// <summary>
        /// Labels for the area modifier arrays, paired by position in the same way as
        /// FrameModNames.
        /// </summary>
        public static readonly string[] AreaModNames = { "f11", "f22", "f12", "m11", "m22", "m12", "v13", "v23", "Mass", "Weight" };

        /// <summary>
        /// The first column is a lower-case substring searched for in design table keys, and the
        /// first matching row wins. The row index also sets the category sort order in CatOrder,
        /// and the "shear wall" and "wall" rows share one label.
        /// </summary>
        static readonly string[,] CatMap =
        {
            {"concrete frame", "قاب بتنی"}, {"steel frame", "قاب فولادی"}, {"slab", "دال"},
            {"shear wall", "دیوار برشی"}, {"wall", "دیوار برشی"}, {"composite beam", "تیر مختلط"},
            {"composite column", "ستون مختلط"}, {"joist", "تیرچه فولادی"}, {"connection", "اتصالات"},
        };

        /// <summary>
        /// Sort rank for element kind labels: columns, then beams, braces, then the area kinds.
        /// Unknown labels get 99 and sort last.
        /// </summary>
        static int KindOrder(string k)
        {
            int x = Array.IndexOf(new string[] { "ستون", "تیر", "مهاربند", "دیوار", "کف", "رمپ", "Null", "سایر" }, k);
            return x >= 0 ? x : 99;
        }

        /// <summary>
        /// A null or unknown story gives -1, which sends such stories to the end of descending
        /// sorts and makes Seismic report them as missing from the model.
        /// </summary>
        int SOrder(string story)
        {
            int n;
            return storyOrder.TryGetValue(story ?? "", out n) ? n : -1;
        }

        /// <summary>
        /// Sorts a copy of the names from the highest story index down. Names not in the model all
        /// share -1 and land after the known stories.
        /// </summary>
        List<string> SortStoriesDesc(IEnumerable<string> names)
        {
            var l = new List<string>(names);
            l.Sort((a, b) => SOrder(b).CompareTo(SOrder(a)));
            return l;
        }

        /// <summary>
        /// Starts at 1 so the base entry at index 0 never gets a row in per-story reports.
        /// </summary>
        List<string> AllStoriesDesc()
        {
            var l = new List<string>();
            for (int i = 1; i < Stories.Count; i++) l.Add(Stories[i].Name);
            return SortStoriesDesc(l);
        }

        /// <summary>
        /// Shortens a story set for display. With Stories [Base, S1, S2, S3, S4] and names {S1, S2,
        /// S4}, the indices 1, 2 and 4 become "S1 to S2" and "S4". If every story from index 1 up
        /// is present, the whole text is the all-stories label instead.
        /// </summary>
        string Compress(HashSet<string> names)
        {
            // Requiring more than one entry keeps a model with only the base level from reporting
            // "all stories" for an empty set.
            bool all = Stories.Count > 1;
            for (int i = 1; i < Stories.Count; i++)
                if (!names.Contains(Stories[i].Name)) { all = false; break; }
            if (all) return "همه طبقات";
            var idx = new List<int>();
            var other = new List<string>();
            foreach (var nm in names)
            {
                int o = SOrder(nm);
                if (o >= 0) idx.Add(o); else other.Add(nm);
            }
            idx.Sort();
            var ranges = new List<string>();
            for (int i = 0; i < idx.Count; i++)
            {
                int lo = idx[i], hi = lo;
                // Extends the current range while the next sorted index is exactly one higher, so
                // a gap starts a new range.
                while (i + 1 < idx.Count && idx[i + 1] == hi + 1) { i++; hi = idx[i]; }
                ranges.Add(lo == hi ? Stories[lo].Name : Stories[lo].Name + " تا " + Stories[hi].Name);
            }
            other.Sort(Util.NaturalCompare);
            ranges.AddRange(other);            // طبقات ناشناخته در مدل پس از بازه ها
            return string.Join("، ", ranges);
        }

        /// <summary>
        /// Rebuilds the whole model snapshot in a fixed order. Stories and storyOrder come first
        /// because the later area story assignment reads Stories, and E.Reset runs before any read.
        /// The progress callback receives status text throughout.
        /// </summary>
        public void Collect(Action<string> progress)
        {
            E.Reset();
            progress("خواندن طبقات و الگوهای بار…");
            Stories = E.Stories();
            storyOrder.Clear();
            // Indices follow the order returned by E.Stories, and a repeated name keeps its last
            // index.
            for (int i = 0; i < Stories.Count; i++) storyOrder[Stories[i].Name] = i;

            Patterns.Clear(); SelfWeight.Clear(); E.LoadPatterns(Patterns, SelfWeight);
            Cases = E.LoadCases();
            Finished = E.FinishedCases();

            progress("خواندن قاب\u200Cها…");
            Frames = E.Frames();
            for (int i = 0; i < Frames.Count; i++)
            {
                var f = Frames[i];
                f.Kind = FrameKind(f);
                // A failure for one frame does not stop the scan. Mods becomes null, which
                // Util.ModsKey and ModsText then receive in Modifiers, and a failed offset read
                // sets HasOffset to false, which RigidZones reports as unknown.
                try { f.Mods = E.FrameMods(f.Name); } catch { f.Mods = null; }
                try { E.FrameOffset(f); } catch { f.HasOffset = false; }
                // Reports progress once every 200 frames, at indices 0, 200, 400 and so on.
                if (i % 200 == 0) progress("خواندن قاب\u200Cها " + i + "/" + Frames.Count);
            }

            progress("خواندن سطوح…");
            Areas = E.Areas(progress);
            // سطوح بدون طبقه به طبقه ای که ترازش به بالاترین راس آن نزدیک تر است منتسب می شوند
            foreach (var a in Areas)
            {
                // Example: an area with vertex z values 3.0 and 6.1 and stories at 3 and 6 has a
                // max z of 6.1, so it goes to the story at 6. Because the comparison is strict, a
                // tie keeps the earlier story.
                if (string.IsNullOrEmpty(a.Story) && a.Zs.Count > 0)
                {
                    double maxz = double.MinValue;
                    foreach (double z in a.Zs) maxz = Math.Max(maxz, z);
                    // Starts from Stories[0], so this loop needs at least one story to exist
                    // whenever an area lacks a story.
                    StoryItem best = Stories[0];
                    foreach (var s in Stories)
                        if (Math.Abs(s.Elev - maxz) < Math.Abs(best.Elev - maxz)) best = s;
                    a.Story = best.Name;
                }
            }

            // Cleared so that UnloadedAreas does not reuse assignments from a previously loaded
            // model.
            LoadedAreas.Clear();
            Log("طبقات: " + (Stories.Count - 1) + " | قاب\u200Cها: " + Frames.Count + " | سطوح: " + Areas.Count +
                " | حالات بار تحلیل\u200Cشده: " + Finished.Count);
        }

        /// <summary>
        /// Builds one row per seismic pattern from the auto seismic tables. Each row holds its
        /// direction flags, eccentricity, the remaining columns as raw coefficients, its story
        /// range and, when analyzed, its base shear. It also records each pattern's axis in
        /// SeisAxis.
        /// </summary>
        public Result Seismic()
        {
            var names = E.Find("auto seismic");
            var defs = new List<string>();
            // Prefers tables whose names contain "definition" and falls back to every match. It
            // throws only when no table name matched at all.
            foreach (string n in names) if (n.ToLowerInvariant().Contains("definition")) defs.Add(n);
            if (defs.Count == 0) defs = names;
            if (defs.Count == 0) throw new Exception("جدول الگوهای زلزله خودکار (Auto Seismic) پیدا نشد.");

            // ستون های اختصاصی هر الگو، بقیه را به عنوان ضریب خام می آوریم
            var fixedCol = new HashSet<string> { "name", "isauto", "xdir", "xdirpluse", "xdirminuse",
                "ydir", "ydirpluse", "ydirminuse", "eccratio", "ecc", "eccentricity",
                "topstory", "botstory", "bottomstory", "overstory", "overdiaph", "overecc",
                "guid", "userz", "topz", "botz", "bottomz", "dir", "direction", "ecctype" };
            // Each pair holds a flag column name and the short label shown for it when that column
            // reads yes.
            string[,] dirs = { { "XDir", "X" }, { "XDirPlusE", "X+e" }, { "XDirMinusE", "X-e" },
                               { "YDir", "Y" }, { "YDirPlusE", "Y+e" }, { "YDirMinusE", "Y-e" } };
            // Stories is assumed bottom to top, so the last entry is the top story used both for
            // the range count and for the top-level check.
            string top = Stories[Stories.Count - 1].Name;
            int topIdx = Stories.Count - 1;
            SeisAxis.Clear();

            // جمع آوری ابتدا و مرتب سازی بر اساس راستا سپس نام الگو
            var rows = new List<object[]>();
            foreach (string src in defs)
            {
                var tb = E.Read(src);
                // Takes the text after the last " - " in the table name, or the whole name if
                // there is none, and shows it as the code column.
                string srcCase = src.Split(new[] { " - " }, StringSplitOptions.None)[src.Split(new[] { " - " }, StringSplitOptions.None).Length - 1];
                foreach (var row in tb.Rows)
                {
                    string nm = tb.Get(row, "Name");
                    var selected = new List<string>();
                    for (int d = 0; d < dirs.GetLength(0); d++)
                        if (Util.IsYes(tb.Get(row, dirs[d, 0]))) selected.Add(dirs[d, 1]);
                    // When no direction flag column is set, falls back to a single free-text Dir
                    // or Direction value, if one is present.
                    if (selected.Count == 0)
                    {
                        string x = tb.Get(row, "Dir", "Direction");
                        if (x != "") selected.Add(x);
                    }
                    string axis = "";
                    // X wins over Y when both are selected, so a pattern marked for X and Y gets
                    // axis X.
                    foreach (string s in selected) if (s.ToUpperInvariant().StartsWith("X")) { axis = "X"; break; }
                    if (axis == "") foreach (string s in selected) if (s.ToUpperInvariant().StartsWith("Y")) { axis = "Y"; break; }
                    var info = new SeisInfo();
                    info.Axis = axis;
                    // Pure means exactly one plain X or Y direction with no eccentric variant.
                    // DefaultShearPair tries these patterns first.
                    info.Pure = selected.Count == 1 && (selected[0] == "X" || selected[0] == "Y");
                    // A pattern name that appears in more than one table or row keeps the info
                    // from the last row read.
                    SeisAxis[nm] = info;

                    double ratio = Util.ToD(tb.Get(row, "EccRatio", "Ecc Ratio", "Eccentricity"));
                    string tStory = tb.Get(row, "TopStory");
                    string bStory = tb.Get(row, "BotStory", "BottomStory");
                    var coef = new List<string>();
                    for (int f = 0; f < tb.Fields.Count; f++)
                    {
                        string val = f < row.Length ? row[f].Trim() : "";
                        // Fixed columns are matched by their Util.Norm form, and empty or "None"
                        // values are dropped, so the coefficient text only lists columns that
                        // carry a value.
                        if (fixedCol.Contains(Util.Norm(tb.Fields[f])) || val == "" || val == "None") continue;
                        coef.Add(tb.Fields[f] + "=" + val);
                    }

                    // بازه اعمال الگو
                    var notes = new List<string>();
                    string range = "—";
                    // Counts story steps between the bottom and top indices. With the bottom at
                    // index 0 and the top at index 10 in an 11-entry list, the column reads "10 of
                    // 10".
                    if (SOrder(tStory) >= 0 && SOrder(bStory) >= 0)
                    {
                        range = (SOrder(tStory) - SOrder(bStory)) + " از " + topIdx;
                        if (tStory != top)
                            notes.Add("تراز بالا «" + tStory + "» ≠ آخرین طبقه «" + top + "»");
                        // The bottom level is compared with the literal name "Base", so a base
                        // story with another name is always noted.
                        if (bStory != "Base") notes.Add("تراز پایین «" + bStory + "» ≠ Base");
                    }
                    else notes.Add("طبقه بالا/پایین در مدل وجود ندارد");

                    // Stays NaN unless the pattern is analyzed and has an axis. A failing
                    // BaseShear call is swallowed, so the row still shows with an empty shear.
                    double shear = double.NaN;
                    if (Finished.Contains(nm) && axis != "")
                    {
                        try
                        {
                            double bx, by;
                            if (E.BaseShear(nm, out bx, out by)) shear = axis == "X" ? bx : by;
                        }
                        catch { }
                    }
                    // v[1] carries a question-mark label in place of an empty axis, and that
                    // display value is also the first sort key below.
                    var v = new string[] { nm, axis == "" ? "؟" : axis, string.Join("، ", selected),
                        Util.Fmt(ratio), string.Join("، ", coef), srcCase,
                        bStory + " ← " + tStory, range, Util.Fmt(shear),
                        notes.Count == 0 ? "✓" : string.Join(" | ", notes) };
                    // Wraps each row as axis, name, severity and cells, so sorting can run by axis
                    // and then by natural name order before the rows are added.
                    rows.Add(new object[] { v[1], nm, notes.Count > 0 ? "warn" : "", v });
                }
            }
            rows.Sort((a, b) =>
            {
                int c = string.CompareOrdinal((string)a[0], (string)b[0]);
                return c != 0 ? c : Util.NaturalCompare((string)a[1], (string)b[1]);
            });
            var res = new Result("الگوی بار", "راستا", "جهت/خروج از مرکزیت", "نسبت خروج از مرکزیت", "ضرایب",
                "نوع آیین\u200Cنامه", "محدوده طبقات (پایین ← بالا)", "تعداد طبقات اعمال", "برش پایه V", "وضعیت محدوده");
            foreach (var o in rows) res.Add((string)o[2], (string[])o[3]);
            return res;
        }

        /// <summary>
        /// Drift ratio thresholds: a ratio above Torsion1 gets "caution" and a ratio above Torsion2
        /// gets "warn".
        /// </summary>
        public const double Torsion1 = 1.2;
        public const double Torsion2 = 1.4;
        /// <summary>
        /// Pattern type code that DefaultDriftCases treats as a seismic pattern.
        /// </summary>
        public const int Quake = 5;

        /// <summary>
        /// Picks analyzed seismic-type patterns first, then appends any analyzed case whose name
        /// matches the spectrum regex. The Contains check keeps a name from being added twice.
        /// </summary>
        public List<string> DefaultDriftCases()
        {
            var cases = new List<string>();
            foreach (var kv in Patterns)
                if (kv.Value == Quake && Finished.Contains(kv.Key)) cases.Add(kv.Key);
            var re = new Regex(@"spec|^rs|_rs|rsp|طیف|^sp", RegexOptions.IgnoreCase);
            foreach (string c in Cases)
                if (Finished.Contains(c) && !cases.Contains(c) && re.IsMatch(c)) cases.Add(c);
            return cases;
        }

        /// <summary>
        /// Reads the story max-over-average drift table and keeps one row per case, direction and
        /// story, optionally reduced to each case's governing direction. It flags rows by torsional
        /// irregularity and logs any requested case that has no rows. It throws when the table is
        /// missing or cases is empty.
        /// </summary>
        public Result Drift(List<string> cases, bool bothDirs)
        {
            string src = null;
            // Uses the first table whose name contains both "drift" and "avg".
            foreach (var n in E.Find("drift"))
                if (n.ToLowerInvariant().Contains("avg")) { src = n; break; }
            if (src == null) throw new Exception("جدول Story Max Over Avg Drifts پیدا نشد (آیا مدل تحلیل شده است؟)");
            if (cases.Count == 0) throw new Exception("هیچ حالت باری برای دریفت انتخاب نشده است.");
            // Sets the display case selection to the requested cases before the table is read.
            E.SetDisplayCases(cases);

            var tb = E.Read(src);
            // در صورت تکرار حالت، راستا و طبقه، ردیفی که بیشترین نسبت را دارد نگه داشته می شود
            var data = new Dictionary<string, double[]>();   // case|dir|story -> max, avg, ratio
            foreach (var row in tb.Rows)
            {
                string story = tb.Get(row, "Story");
                string lc = tb.Get(row, "OutputCase", "LoadCase", "Case");
                string dir = tb.Get(row, "Direction", "Dir").Trim().ToUpperInvariant();
                double mx = Util.ToD(tb.Get(row, "MaxDrift", "Max Drift", "Maximum"));
                double av = Util.ToD(tb.Get(row, "AvgDrift", "Avg Drift", "Average"));
                double rr = Util.ToD(tb.Get(row, "Ratio"));
                // Fills a missing ratio from the two drifts. For example, a max of 0.012 and an
                // average of 0.010 give 1.2; a zero average leaves it NaN.
                if (double.IsNaN(rr) && !double.IsNaN(mx) && !double.IsNaN(av) && av != 0) rr = mx / av;
                string key = lc + "|" + dir + "|" + story;
                double[] old;
                // On a repeated key, the row with the larger ratio replaces the stored one, with
                // NaN counting as 0. A stored NaN ratio is therefore replaced by any later
                // positive ratio.
                if (!data.TryGetValue(key, out old) ||
                    ((double.IsNaN(rr) ? 0 : rr) > (double.IsNaN(old[2]) ? 0 : old[2])))
                    data[key] = new double[] { mx, av, rr };
            }

            // Per case, keeps only the direction whose summed absolute average drift over all
            // stories is largest. For example, sums of 0.03 for X and 0.05 for Y keep only the Y
            // rows. On a tie, the direction met first stays, because the comparison is strict.
            if (!bothDirs)
            {
                // فقط راستایی که مجموع دریفت متوسط آن بیشتر است
                var sum = new Dictionary<string, double>();
                foreach (var kv in data)
                {
                    var p = kv.Key.Split('|');
                    string k = p[0] + "|" + p[1];
                    double v = double.IsNaN(kv.Value[1]) ? 0 : Math.Abs(kv.Value[1]);
                    sum[k] = (sum.ContainsKey(k) ? sum[k] : 0) + v;
                }
                var best = new Dictionary<string, string>();
                var bestv = new Dictionary<string, double>();
                foreach (var kv in sum)
                {
                    var p = kv.Key.Split('|');
                    if (!best.ContainsKey(p[0]) || kv.Value > bestv[p[0]]) { best[p[0]] = p[1]; bestv[p[0]] = kv.Value; }
                }
                var keep = new Dictionary<string, double[]>();
                foreach (var kv in data)
                {
                    var p = kv.Key.Split('|');
                    if (best.ContainsKey(p[0]) && best[p[0]] == p[1]) keep[kv.Key] = kv.Value;
                }
                data = keep;
            }

            var res = new Result("حالت بار", "راستا", "طبقه", "دریفت حداکثر", "دریفت متوسط", "نسبت حداکثر/متوسط", "وضعیت");
            var sortedKeys = new List<string>(data.Keys);
            // Orders rows by case in natural order, then direction ordinally, then story from top
            // to bottom.
            sortedKeys.Sort((a, b) =>
            {
                var pa = a.Split('|'); var pb = b.Split('|');
                int c = Util.NaturalCompare(pa[0], pb[0]);
                if (c != 0) return c;
                c = string.CompareOrdinal(pa[1], pb[1]);
                return c != 0 ? c : SOrder(pb[2]).CompareTo(SOrder(pa[2]));
            });
            var lcSet = new HashSet<string>();
            foreach (string key in sortedKeys)
            {
                var p = key.Split('|');
                var v = data[key];
                lcSet.Add(p[0]);
                string note = "", sev = "";
                // A ratio of 1.3 gets "caution" and 1.5 gets "warn". A ratio of exactly 1.2 or 1.4
                // stays in the lower band because both comparisons are strict.
                if (!double.IsNaN(v[2]) && v[2] > Torsion2)
                { note = "نامنظمی پیچشی شدید (> 1.4)"; sev = "warn"; }
                else if (!double.IsNaN(v[2]) && v[2] > Torsion1)
                { note = "نامنظمی پیچشی (> 1.2)"; sev = "caution"; }
                res.Add(sev, p[0], p[1], p[2], Util.Fmt(v[0]), Util.Fmt(v[1]), Util.Fmt(v[2]), note);
            }
            // Requested cases with no row in the table are logged rather than added as rows.
            var unknown = new List<string>();
            foreach (string c in cases) if (!lcSet.Contains(c)) unknown.Add(c);
            if (unknown.Count > 0)
                Log("دریفت برای این حالات در جدول نبود: " + string.Join("، ", unknown));
            return res;
        }

        /// <summary>
        /// Gives the plan size per story as width in X and width in Y. It uses the vertex bounding
        /// box of the story's non-opening areas with orientation 2, 3 or 4. Stories with no such
        /// areas fall back to the end-point bounding box of their beams.
        /// </summary>
        Dictionary<string, double[]> PlanDims()
        {
            var xy = new Dictionary<string, double[]>();
            foreach (var a in Areas)
            {
                if (a.Orient != 2 && a.Orient != 3 && a.Orient != 4) continue;
                if (a.Opening || a.Xs.Count == 0) continue;
                double[] mm;
                // Each story's array holds min X, max X, min Y and max Y, starting from extreme
                // values so the first vertex sets them.
                if (!xy.TryGetValue(a.Story, out mm)) { mm = new double[] { double.MaxValue, double.MinValue, double.MaxValue, double.MinValue }; xy[a.Story] = mm; }
                foreach (double x in a.Xs) { mm[0] = Math.Min(mm[0], x); mm[1] = Math.Max(mm[1], x); }
                foreach (double y in a.Ys) { mm[2] = Math.Min(mm[2], y); mm[3] = Math.Max(mm[3], y); }
            }
            var fr = new Dictionary<string, double[]>();
            foreach (var f in Frames)
            {
                // Skips beams on stories that already have an area-based box, so beams only fill
                // gaps.
                if (xy.ContainsKey(f.Story) || f.Kind != "تیر") continue;
                double[] mm;
                if (!fr.TryGetValue(f.Story, out mm)) { mm = new double[] { double.MaxValue, double.MinValue, double.MaxValue, double.MinValue }; fr[f.Story] = mm; }
                mm[0] = Math.Min(mm[0], Math.Min(f.X1, f.X2)); mm[1] = Math.Max(mm[1], Math.Max(f.X1, f.X2));
                mm[2] = Math.Min(mm[2], Math.Min(f.Y1, f.Y2)); mm[3] = Math.Max(mm[3], Math.Max(f.Y1, f.Y2));
            }
            foreach (var kv in fr) xy[kv.Key] = kv.Value;
            var res = new Dictionary<string, double[]>();
            // For example, an X range from 2 to 22 gives Lx = 20.
            foreach (var kv in xy) res[kv.Key] = new double[] { kv.Value[1] - kv.Value[0], kv.Value[3] - kv.Value[2] };
            return res;
        }

        /// <summary>
        /// Computes each story's mass-to-rigidity offsets ex and ey from the centers table and
        /// expresses each as a percent of the plan size from PlanDims. It throws when no matching
        /// table exists.
        /// </summary>
        public Result Eccentricity()
        {
            var names = E.Find("rigidity");
            // Falls back to a table found by "center" and "mass" when no table name mentions
            // rigidity.
            if (names.Count == 0) names = E.Find("center", "mass");
            if (names.Count == 0) throw new Exception("جدول Centers of Mass and Rigidity پیدا نشد (آیا مدل تحلیل شده است؟)");
            var tb = E.Read(names[0]);
            var dims = PlanDims();

            int cStory = tb.Col(false, "Story"), cDia = tb.Col(false, "Diaphragm");
            int cXm = tb.Col(true, "XCM"), cYm = tb.Col(true, "YCM");
            int cXr = tb.Col(true, "XCR"), cYr = tb.Col(true, "YCR");

            // ابتدا تمام ردیف ها را با کلید عددی طبقه می سازیم و در پایان مرتب می کنیم
            var rows = new List<object[]>();
            bool anyR = false;
            foreach (var row in tb.Rows)
            {
                string story = cStory >= 0 ? row[cStory] : "";
                string dia = cDia >= 0 ? row[cDia] : "";
                double xcm = cXm >= 0 ? Util.ToD(row[cXm]) : double.NaN, ycm = cYm >= 0 ? Util.ToD(row[cYm]) : double.NaN;
                double xcr = cXr >= 0 ? Util.ToD(row[cXr]) : double.NaN, ycr = cYr >= 0 ? Util.ToD(row[cYr]) : double.NaN;
                // Rows without any mass center coordinate are dropped entirely.
                if (double.IsNaN(xcm) && double.IsNaN(ycm)) continue;
                bool hasR = !double.IsNaN(xcm) && !double.IsNaN(ycm) && !double.IsNaN(xcr) && !double.IsNaN(ycr);
                if (hasR) anyR = true;
                double ex = hasR ? xcm - xcr : double.NaN, ey = hasR ? ycm - ycr : double.NaN;
                double lx = double.NaN, ly = double.NaN;
                if (dims.ContainsKey(story)) { lx = dims[story][0]; ly = dims[story][1]; }
                // For example, ex = -0.6 with Lx = 20 gives 3. A missing plan size, or a zero one,
                // leaves the percent as NaN.
                double px = hasR && lx > 0 ? Math.Abs(ex) / lx * 100 : double.NaN;
                double py = hasR && ly > 0 ? Math.Abs(ey) / ly * 100 : double.NaN;
                var v = new string[] { story, dia, Util.Fmt(xcm), Util.Fmt(ycm), Util.Fmt(xcr), Util.Fmt(ycr),
                    Util.Fmt(ex), Util.Fmt(ey), Util.Fmt(lx), Util.Fmt(ly), Util.Fmt(px), Util.Fmt(py) };
                rows.Add(new object[] { SOrder(story), v });
            }
            // Orders rows by story index, highest first; stories unknown to the model have index
            // -1 and come last.
            rows.Sort((a, b) => ((int)b[0]).CompareTo((int)a[0]));
            var res = new Result("طبقه", "دیافراگم", "XCM", "YCM", "XCR", "YCR", "ex = XCM-XCR", "ey = YCM-YCR",
                "Lx پلان", "Ly پلان", "|ex|/Lx (%)", "|ey|/Ly (%)");
            // If no row had all four coordinates, the table only holds mass centers. A single
            // warning row goes first and every data row is marked "caution".
            if (!anyR && rows.Count > 0)
            {
                // نتایج بدون مرکز سختی (تنها مرکز جرم): هشدار
                string msg = "مرکز سختی (XCR/YCR) در نتایج نیست. در ETABS از منوی Analyze > Set Load Cases to Run گزینه «Calculate Diaphragm Centers of Rigidity» را فعال و مدل را دوباره تحلیل کنید.";
                Log(msg + "  ستون\u200Cهای جدول: " + string.Join("، ", tb.Fields));
                res.Add("warn", "⚠ " + msg);
            }
            else if (rows.Count == 0)
                Log("جدول مرکز جرم و سختی ردیفی نداشت. ستون\u200Cها: " + string.Join("، ", tb.Fields));
            foreach (var o in rows) res.Add(anyR ? "" : "caution", (string[])o[1]);
            return res;
        }

        /// <summary>
        /// Collects load assignments per story and pattern. It scans every table key containing
        /// "load" and one of the element kinds, skipping combination, case, pattern-definition,
        /// mass-source and design tables. Tables with an element name and a pattern or set column
        /// become assignment tables, and "set" tables with Name and pattern columns give each set's
        /// member patterns. The result fills used (story|pattern to "F" or "S"), svals (area load
        /// values) and LoadedAreas.
        /// </summary>
        void ReadLoads(Dictionary<string, HashSet<string>> used, Dictionary<string, HashSet<double>> svals)
        {
            var loadTables = new List<KeyValuePair<string, DbTable>>();
            var setMembers = new Dictionary<string, List<KeyValuePair<string, double>>>();
            string[] kinds = { "frame", "area", "shell", "floor", "wall" };
            string[] skip = { "combination", "case", "pattern definition", "mass source", "design" };
            foreach (var key in E.TableKeys())
            {
                string k = key.ToLowerInvariant();
                if (!k.Contains("load")) continue;
                bool isAssign = false;
                foreach (string w in kinds) if (k.Contains(w)) isAssign = true;
                if (!isAssign) continue;
                bool bad = false;
                foreach (string w in skip) if (k.Contains(w)) bad = true;
                if (bad) continue;
                DbTable tb;
                // A table that fails to read is skipped, not reported.
                try { tb = E.Read(key); } catch { continue; }
                // The assignment test runs first, so a table that fits both shapes is never read
                // as a set definition.
                if (tb.Has("UniqueName", "Label") && tb.Has("LoadPattern", "Pattern", "LoadPat", "LoadSet", "Load Set"))
                    loadTables.Add(new KeyValuePair<string, DbTable>(key, tb));
                else if (k.Contains("set") && tb.Has("Name") && tb.Has("LoadPattern", "Pattern", "LoadPat"))
                {
                    foreach (string[] r in tb.Rows)
                    {
                        string nm = tb.Get(r, "Name"), pat = tb.Get(r, "LoadPattern", "Pattern", "LoadPat");
                        double lv = Util.ToD(tb.Get(r, "LoadValue", "Value", "Load"));
                        if (!setMembers.ContainsKey(nm)) setMembers[nm] = new List<KeyValuePair<string, double>>();
                        setMembers[nm].Add(new KeyValuePair<string, double>(pat, lv));
                    }
                }
            }
            // Name-to-story lookups fill the story for load rows whose table has no Story column.
            var areaStory = new Dictionary<string, string>();
            foreach (var a in Areas) areaStory[a.Name] = a.Story;
            var frameStory = new Dictionary<string, string>();
            foreach (var f in Frames) frameStory[f.Name] = f.Story;
            LoadedAreas.Clear();
            foreach (var lt in loadTables)
            {
                var tb = lt.Value;
                // Tables whose key contains "frame" mark frame loads as "F"; every other kept
                // table counts as an area load "S".
                string typ = lt.Key.ToLowerInvariant().Contains("frame") ? "F" : "S";
                foreach (var r in tb.Rows)
                {
                    string nm = tb.Get(r, "UniqueName");
                    // Falls back to Label when UniqueName is empty or absent.
                    if (nm == "") nm = tb.Get(r, "Label");
                    string story = tb.Get(r, "Story");
                    if (story == "")
                    {
                        var d = typ == "F" ? frameStory : areaStory;
                        if (d.ContainsKey(nm)) story = d[nm];
                    }
                    string pat = tb.Get(r, "LoadPattern", "Pattern", "LoadPat");
                    string set = tb.Get(r, "LoadSet", "Load Set");
                    var members = new List<KeyValuePair<string, double>>();
                    // A row can contribute both its own pattern, with its load value, and every
                    // pattern in its load set, each with the set's value. A set name not found in
                    // setMembers adds nothing.
                    if (pat != "") members.Add(new KeyValuePair<string, double>(pat, Util.ToD(tb.Get(r, "Load", "UnifLoad", "Value", "LoadValue", "UniformLoad"))));
                    if (set != "" && setMembers.ContainsKey(set)) members.AddRange(setMembers[set]);
                    // An area counts as loaded only when the row yielded at least one pattern.
                    if (typ == "S" && members.Count > 0) LoadedAreas.Add(nm);
                    foreach (var m in members)
                    {
                        string k = story + "|" + m.Key;
                        if (!used.ContainsKey(k)) used[k] = new HashSet<string>();
                        used[k].Add(typ);
                        if (typ == "S" && !double.IsNaN(m.Value))
                        {
                            if (!svals.ContainsKey(k)) svals[k] = new HashSet<double>();
                            // Rounding to six decimals merges values that differ only by floating
                            // noise, so the report shows distinct values once.
                            svals[k].Add(Math.Round(m.Value, 6));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a story-by-pattern grid of gravity load assignments. Each cell shows up to three
        /// area load values, a beam marker, both or nothing. Each row is flagged when a story has
        /// no gravity load at all or has no live load.
        /// </summary>
        public Result GravityLoads()
        {
            var used = new Dictionary<string, HashSet<string>>();
            var svals = new Dictionary<string, HashSet<double>>();
            ReadLoads(used, svals);

            var load = new List<string>();                 // لیست الگوهای بار عمودی
            // Keeps only patterns with a gravity type code and sorts them by type order, then by
            // natural name.
            foreach (var kv in Patterns) if (LoadTypeName(kv.Value) != "") load.Add(kv.Key);
            load.Sort((a, b) =>
            {
                int c = LoadTypeOrder(Patterns[a]).CompareTo(LoadTypeOrder(Patterns[b]));
                return c != 0 ? c : Util.NaturalCompare(a, b);
            });

            var cols = new List<string>();
            cols.Add("طبقه");
            foreach (string nm in load)
            {
                string t = nm + " (" + LoadTypeName(Patterns[nm]) + ")";
                if (SelfWeight.ContainsKey(nm) && SelfWeight[nm] > 0) t += " + وزن خودی";
                cols.Add(t);
            }
            var res = new Result(cols.ToArray());
            // One row per story from the top down, the base excluded, even when the story has no
            // loads.
            foreach (string story in AllStoriesDesc())
            {
                var vals = new List<string>();
                vals.Add(story);
                bool any = false, live = false;
                foreach (string nm in load)
                {
                    string p = story + "|" + nm;
                    var u = used.ContainsKey(p) ? used[p] : new HashSet<string>();
                    var names = new List<string>();
                    if (u.Contains("S"))
                    {
                        var sv = svals.ContainsKey(p) ? new List<double>(svals[p]) : new List<double>();
                        sv.Sort();
                        var shown = new List<string>();
                        // Shows the three smallest distinct area values and marks more with "/…".
                        // For example, values 2, 3, 5 and 7 show as 2/3/5/….
                        for (int i = 0; i < sv.Count && i < 3; i++) shown.Add(Util.Fmt(sv[i]));
                        string extra = sv.Count > 3 ? "/…" : "";
                        names.Add(("سطح " + string.Join("/", shown) + extra).Trim());
                    }
                    if (u.Contains("F")) names.Add("تیر");
                    vals.Add(string.Join(" + ", names));
                    if (names.Count > 0) { any = true; if (IsLive(Patterns[nm])) live = true; }
                }
                // A story with no gravity cell is "warn". One with loads but no live-type pattern
                // is "caution".
                res.Add(!any ? "warn" : (!live ? "caution" : ""), vals.ToArray());
            }
            return res;
        }

        /// <summary>
        /// Lists floor, ramp and null areas that are not openings and have no load assignment,
        /// grouped by story from the top down.
        /// </summary>
        public Result UnloadedAreas()
        {
            // Reads the load tables again when LoadedAreas is empty, for example after Collect has
            // cleared it.
            if (LoadedAreas.Count == 0)
                ReadLoads(new Dictionary<string, HashSet<string>>(), new Dictionary<string, HashSet<double>>());
            var miss = new Dictionary<string, List<string>>();
            foreach (var a in Areas)
            {
                if (a.Orient != 2 && a.Orient != 3 && a.Orient != 4) continue;
                if (a.Opening || LoadedAreas.Contains(a.Name)) continue;
                // Floors appear with their label alone, while other kinds get their orientation
                // label appended so they can be told apart.
                string suf = a.Orient == 2 ? "" : " (" + OrientName(a.Orient) + ")";
                if (!miss.ContainsKey(a.Story)) miss[a.Story] = new List<string>();
                miss[a.Story].Add(a.Label + suf);
            }
            var res = new Result("طبقه", "تعداد", "برچسب سطوح بدون بار");
            foreach (string story in SortStoriesDesc(miss.Keys))
            {
                var names = miss[story];
                names.Sort(Util.NaturalCompare);
                res.Add("warn", story, names.Count.ToString(), string.Join("، ", names));
            }
            return res;
        }

        /// <summary>
        /// Proposes two cases for a base shear comparison on one axis. c1 is the first analyzed
        /// case whose name matches the spectrum regex and contains the axis letter. c2 is an
        /// analyzed seismic pattern from SeisAxis on that axis, a pure one if possible. Either
        /// output stays empty when nothing qualifies.
        /// </summary>
        public void DefaultShearPair(string axis, out string c1, out string c2)
        {
            c1 = ""; c2 = "";
            // This regex is looser than the one in DefaultDriftCases: "rs" and "sp" match anywhere
            // in the name.
            var re = new Regex(@"spec|rs|طیف|sp", RegexOptions.IgnoreCase);
            foreach (string c in Cases)
                if (Finished.Contains(c) && re.IsMatch(c) && c.ToLowerInvariant().Contains(axis.ToLowerInvariant())) { c1 = c; break; }
            foreach (var kv in SeisAxis)
                if (kv.Value.Axis == axis && kv.Value.Pure && Finished.Contains(kv.Key)) { c2 = kv.Key; break; }
            if (c2 == "") foreach (var kv in SeisAxis)
                    if (kv.Value.Axis == axis && Finished.Contains(kv.Key)) { c2 = kv.Key; break; }
        }

        /// <summary>
        /// Compares the base shear of two cases per axis as case 1 divided by case 2. For example,
        /// 850 over 1000 gives 0.85. A missing case name gives a "caution" row of dashes. A NaN or
        /// zero second shear gives a NaN ratio and "caution".
        /// </summary>
        public Result ShearRatio(string x1, string x2, string y1, string y2)
        {
            var res = new Result("راستا", "حالت ۱", "برش پایه ۱", "حالت ۲", "برش پایه ۲", "نسبت ۱/۲");
            string[,] defs = { { "X", x1, x2 }, { "Y", y1, y2 } };
            for (int i = 0; i < 2; i++)
            {
                string axis = defs[i, 0], c1 = defs[i, 1] ?? "", c2 = defs[i, 2] ?? "";
                if (c1 == "" || c2 == "") { res.Add("caution", axis, c1, "—", c2, "—", "—"); continue; }
                double bx1, by1, bx2, by2;
                // The boolean result of BaseShear is not checked here; the NaN tests below decide
                // whether the ratio is shown.
                E.BaseShear(c1, out bx1, out by1);
                E.BaseShear(c2, out bx2, out by2);
                double v1 = axis == "X" ? bx1 : by1, v2 = axis == "X" ? bx2 : by2;
                double ratio = !double.IsNaN(v1) && !double.IsNaN(v2) && v2 != 0 ? v1 / v2 : double.NaN;
                res.Add(double.IsNaN(ratio) ? "caution" : "", axis, c1, Util.Fmt(v1), c2, Util.Fmt(v2), Util.Fmt(ratio));
            }
            return res;
        }

        /// <summary>
        /// Per-section tally: element count, section modifiers, the set of kinds using it and the
        /// material type.
        /// </summary>
        class SecInfo { public int Count; public double[] Mods; public HashSet<string> Kinds = new HashSet<string>(); public string Mat = ""; }
        /// <summary>
        /// One group of elements sharing a kind, a section and the same element modifier key, with
        /// the stories they occur on.
        /// </summary>
        class ModGroup { public string Kind; public string Prop; public double[] ElemMods, SecMods; public string[] Names; public int Count; public HashSet<string> Stories = new HashSet<string>(); }

        /// <summary>
        /// Produces two tables. The first lists each frame and area section with its material, its
        /// uses, its count and its section modifiers. The second groups elements by kind, section
        /// and assigned modifiers and shows the effective section-times-element product. Afterwards
        /// FrameMatCount holds frame counts per material type for DesignCombos.
        /// </summary>
        public void Modifiers(out Result secResult, out Result elemResult)
        {
            var frameSec = new Dictionary<string, SecInfo>();
            var areaSec = new Dictionary<string, SecInfo>();
            foreach (var f in Frames)
            {
                if (!frameSec.ContainsKey(f.Prop)) frameSec[f.Prop] = new SecInfo();
                frameSec[f.Prop].Count++;
                frameSec[f.Prop].Kinds.Add(f.Kind);
            }
            foreach (var a in Areas)
            {
                // Openings, areas without a section and sections named "none" in any case are left
                // out of the section table.
                if (a.Opening || string.IsNullOrEmpty(a.Prop) || a.Prop.ToLowerInvariant() == "none") continue;
                if (!areaSec.ContainsKey(a.Prop)) areaSec[a.Prop] = new SecInfo();
                areaSec[a.Prop].Count++;
                areaSec[a.Prop].Kinds.Add(OrientName(a.Orient));
            }
            var secMat = new Dictionary<string, string>();
            foreach (var kv in frameSec)
            {
                double[] m; string mat;
                E.FrameSectionInfo(kv.Key, out m, out mat);
                kv.Value.Mods = m;
                // Caches E.MaterialType per material name, so sections sharing a material trigger
                // one query, shared across frames and areas.
                if (!secMat.ContainsKey(mat)) secMat[mat] = E.MaterialType(mat);
                kv.Value.Mat = secMat[mat];
            }
            foreach (var kv in areaSec)
            {
                double[] m; string mat;
                E.AreaSectionInfo(kv.Key, out m, out mat);
                kv.Value.Mods = m;
                if (!secMat.ContainsKey(mat)) secMat[mat] = E.MaterialType(mat);
                kv.Value.Mat = secMat[mat];
            }

            secResult = new Result("نوع", "مقطع", "مصالح", "کاربرد", "تعداد المان", "ضرایب اصلاح مقطع (غیر از ۱)");
            AddSectionRows(secResult, "قاب", frameSec, FrameModNames);
            AddSectionRows(secResult, "سطح", areaSec, AreaModNames);

            var groups = new Dictionary<string, ModGroup>();
            // Every frame's section was added to frameSec above, so this lookup cannot miss. Areas
            // use the containment check because areaSec skipped some of them.
            foreach (var f in Frames) AddGroup(groups, f.Kind, f.Prop, f.Mods, frameSec[f.Prop].Mods, f.Story, FrameModNames);
            foreach (var a in Areas)
                if (areaSec.ContainsKey(a.Prop)) AddGroup(groups, OrientName(a.Orient), a.Prop, a.Mods, areaSec[a.Prop].Mods, a.Story, AreaModNames);

            var list = new List<ModGroup>(groups.Values);
            list.Sort((a, b) =>
            {
                int c = KindOrder(a.Kind).CompareTo(KindOrder(b.Kind));
                return c != 0 ? c : Util.NaturalCompare(a.Prop, b.Prop);
            });
            elemResult = new Result("نوع المان", "مقطع", "تعداد", "طبقات",
                "ضرایب تخصیص\u200Cیافته به المان", "ضریب مؤثر (مقطع × المان)");
            foreach (var g in list)
            {
                double[] combined = null;
                // The product is taken entry by entry over the shorter array. For example, a
                // section I33 of 0.7 times an element I33 of 0.5 gives 0.35. If either array is
                // null, the column shows whatever ModsText gives for null.
                if (g.SecMods != null && g.ElemMods != null)
                {
                    int n = Math.Min(g.SecMods.Length, g.ElemMods.Length);
                    combined = new double[n];
                    for (int i = 0; i < n; i++) combined[i] = g.SecMods[i] * g.ElemMods[i];
                }
                bool unusual = false;
                // Marks a group "info" when any assigned element modifier differs from 1 by more
                // than 1e-6.
                if (g.ElemMods != null) foreach (double v in g.ElemMods) if (Math.Abs(v - 1) > 1e-6) unusual = true;
                elemResult.Add(unusual ? "info" : "", g.Kind, g.Prop, g.Count.ToString(),
                    Compress(g.Stories), Util.ModsText(g.ElemMods, g.Names), Util.ModsText(combined, g.Names));
            }
            FrameMatCount.Clear();
            // Adds up element counts over sections, keyed by the material type string cached
            // above.
            foreach (var kv in frameSec)
            {
                if (!FrameMatCount.ContainsKey(kv.Value.Mat)) FrameMatCount[kv.Value.Mat] = 0;
                FrameMatCount[kv.Value.Mat] += kv.Value.Count;
            }
        }

        /// <summary>
        /// Adds one row per section in natural name order, with kinds sorted and joined. A section
        /// whose modifiers could not be read (null) is marked "caution".
        /// </summary>
        static void AddSectionRows(Result res, string title, Dictionary<string, SecInfo> secs, string[] names)
        {
            var keys = new List<string>(secs.Keys);
            keys.Sort(Util.NaturalCompare);
            foreach (string p in keys)
            {
                var info = secs[p];
                var kinds = new List<string>(info.Kinds);
                kinds.Sort();
                res.Add(info.Mods == null ? "caution" : "", title, p, info.Mat,
                    string.Join("، ", kinds), info.Count.ToString(), Util.ModsText(info.Mods, names));
            }
        }

        /// <summary>
        /// The group key includes Util.ModsKey of the element modifiers, so elements of one kind
        /// and section but with different assigned modifiers form separate groups. Section
        /// modifiers and labels come from the first element seen.
        /// </summary>
        static void AddGroup(Dictionary<string, ModGroup> groups, string kind, string prop,
            double[] elemMods, double[] secMods, string story, string[] names)
        {
            string k = kind + "|" + prop + "|" + Util.ModsKey(elemMods);
            ModGroup g;
            if (!groups.TryGetValue(k, out g))
            {
                g = new ModGroup(); g.Kind = kind; g.Prop = prop; g.ElemMods = elemMods; g.SecMods = secMods; g.Names = names;
                groups[k] = g;
            }
            g.Count++;
            g.Stories.Add(story);
        }

        /// <summary>
        /// Combo names of one design category split by combo type, with the category's design code.
        /// Sets drop repeated names.
        /// </summary>
        class ComboCat { public string Code = ""; public Dictionary<string, HashSet<string>> Types = new Dictionary<string, HashSet<string>>(); public void AddCombo(string type, string combo) { if (!Types.ContainsKey(type)) Types[type] = new HashSet<string>(); Types[type].Add(combo); } }

        /// <summary>
        /// Returns the CatMap row index of a category label, 99 for labels outside the map. For the
        /// label shared by two rows, it returns the first.
        /// </summary>
        static int CatOrder(string cat)
        {
            for (int i = 0; i < CatMap.GetLength(0); i++) if (CatMap[i, 1] == cat) return i;
            return 99;
        }

        /// <summary>
        /// Maps the normalized strength, deflection and service types to labels and returns any
        /// other type unchanged.
        /// </summary>
        static string TypeFa(string t)
        {
            string n = Util.Norm(t);
            if (n == "strength") return "مقاومت";
            if (n == "deflection") return "تغییرشکل";
            if (n == "service") return "بهره\u200Cبرداری";
            return t;
        }

        public Result DesignCombos()
        {
            var cats = new Dictionary<string, ComboCat>();
            foreach (var key in E.TableKeys())
            {
                string k = key.ToLowerInvariant();
                if (!(k.Contains("design") && k.Contains("combination"))) continue;
                string cat = null;
                for (int i = 0; i < CatMap.GetLength(0); i++) if (k.Contains(CatMap[i, 0])) { cat = CatMap[i, 1]; break; }
                if (cat == null)
                {
                    // For keys matching no CatMap entry, the category is the text before "
                    // Design", or the whole key when that text is missing or at position 0.
                    int p = key.IndexOf(" Design");
                    cat = p > 0 ? key.Substring(0, p) : key;
                }
                DbTable tb;
                try { tb = E.Read(key); } catch { continue; }
                int ci = tb.Col(true, "ComboName", "Combo", "LoadCombo", "Combination", "Name");
                // Second lookup for the Combo column with the other Col mode; tables with neither
                // column are skipped.
                if (ci < 0) ci = tb.Col(false, "Combo");
                if (ci < 0) continue;
                if (!cats.ContainsKey(cat)) cats[cat] = new ComboCat();
                foreach (var r in tb.Rows)
                {
                    string ct = tb.Get(r, "ComboType", "Type", "DesignType");
                    // Rows without a type column or value count as Strength.
                    if (ct == "") ct = "Strength";
                    cats[cat].AddCombo(ct, r[ci]);
                }
            }
            // Ensures both frame categories exist and asks E.DesignCode for each, so an empty one
            // can still be reported below.
            foreach (string frameCat in new string[] { "قاب بتنی", "قاب فولادی" })
            {
                if (!cats.ContainsKey(frameCat)) cats[frameCat] = new ComboCat();
                cats[frameCat].Code = E.DesignCode(frameCat);
            }
            // Matches names such as "DStlS2": a D, one of the listed prefixes, any word
            // characters, then trailing digits.
            var defAuto = new Regex(@"^D(Con|Stl|Wal|Slb|Cmp|Comp|StlD|ConD)\w*\d+$", RegexOptions.IgnoreCase);
            var ordered = new List<string>(cats.Keys);
            ordered.Sort((a, b) => CatOrder(a).CompareTo(CatOrder(b)));
            var res = new Result("دسته طراحی", "آیین\u200Cنامه", "نوع ترکیب", "تعداد", "ترکیبات انتخاب\u200Cشده");
            foreach (string cat in ordered)
            {
                var c = cats[cat];
                int total = 0;
                foreach (var kv in c.Types) total += kv.Value.Count;
                // An empty category makes a "warn" row only when FrameMatCount shows frames of the
                // matching material; other empty categories produce no row.
                if (total == 0)
                {
                    string mat = cat == "قاب بتنی" ? "بتن" : cat == "قاب فولادی" ? "فولاد" : null;
                    if (mat != null && FrameMatCount.ContainsKey(mat) && FrameMatCount[mat] > 0)
                        res.Add("warn", cat, c.Code, "—", "0", "هیچ ترکیبی انتخاب نشده (" + FrameMatCount[mat] + " المان " + mat + "ی)");
                    continue;
                }
                var types = new List<string>(c.Types.Keys);
                // Strength types first, then the rest in ordinal order.
                types.Sort((a, b) =>
                {
                    bool ws = Util.Norm(a) == "strength", xs = Util.Norm(b) == "strength";
                    if (ws != xs) return ws ? -1 : 1;
                    return string.CompareOrdinal(a, b);
                });
                foreach (string t in types)
                {
                    if (c.Types[t].Count == 0) continue;
                    var ar = new List<string>(c.Types[t]);
                    ar.Sort(Util.NaturalCompare);
                    bool auto = false;
                    foreach (string s in ar) if (defAuto.IsMatch(s)) auto = true;
                    res.Add(auto ? "caution" : "", cat, c.Code, TypeFa(t), ar.Count.ToString(), string.Join("، ", ar));
                }
            }
            return res;
        }

        /// <summary>
        /// One modal table row: mode number, period, mass ratios in UX, UY and RZ, and their
        /// running sums.
        /// </summary>
        class ModeRow { public int Mode; public double T, UX, UY, RZ, SX, SY, SR; }

        /// <summary>
        /// Summarizes each modal case: mode count against its defined limits, first period, the
        /// mode with the largest ratio in X, Y and torsion, the final cumulative sums, and the
        /// first mode reaching 90% per direction. It also lists every mode with its dominant
        /// direction. It throws when no participating mass ratio table exists.
        /// </summary>
        public void Modal(out Result summary, out Result modesResult)
        {
            string src = null;
            foreach (var n in E.Find("modal", "mass"))
            {
                string k = n.ToLowerInvariant();
                // Takes the first table whose name contains "modal", "mass" and "ratio" but not
                // "load".
                if (k.Contains("ratio") && !k.Contains("load")) { src = n; break; }
            }
            if (src == null) throw new Exception("جدول Modal Participating Mass Ratios پیدا نشد (آیا تحلیل مودال انجام شده است؟)");
            // Puts all analyzed cases in the display selection before the table is read.
            E.SetDisplayCases(new List<string>(Finished));
            var tb = E.Read(src);
            var cases = new Dictionary<string, List<ModeRow>>();
            foreach (var row in tb.Rows)
            {
                string lc = tb.Get(row, "Case", "OutputCase", "LoadCase");
                var m = new ModeRow();
                double mo = Util.ToD(tb.Get(row, "Mode"));
                // A missing or unreadable mode number becomes 0, which sorts such rows first.
                m.Mode = double.IsNaN(mo) ? 0 : (int)mo;
                m.T = Z(Util.ToD(tb.Get(row, "Period")));
                m.UX = Z(Util.ToD(tb.Get(row, "UX")));
                m.UY = Z(Util.ToD(tb.Get(row, "UY")));
                m.RZ = Z(Util.ToD(tb.Get(row, "RZ")));
                m.SX = Z(Util.ToD(tb.Get(row, "SumUX")));
                m.SY = Z(Util.ToD(tb.Get(row, "SumUY")));
                m.SR = Z(Util.ToD(tb.Get(row, "SumRZ")));
                if (!cases.ContainsKey(lc)) cases[lc] = new List<ModeRow>();
                cases[lc].Add(m);
            }
            summary = new Result("حالت مودال", "نوع", "تعداد مود حداقل / حداکثر", "تعداد مود محاسبه\u200Cشده", "پریود مود اول",
                "مود غالب X", "مود غالب Y", "مود غالب پیچشی", "ΣUX", "ΣUY", "ΣRZ", "مود رسیدن به ۹۰٪ (X / Y)", "وضعیت");
            modesResult = new Result("حالت", "مود", "پریود T", "UX", "UY", "RZ", "ΣUX", "ΣUY", "ΣRZ", "راستای غالب");
            var names = new List<string>(cases.Keys);
            names.Sort(Util.NaturalCompare);
            foreach (string lc in names)
            {
                var modes = cases[lc];
                modes.Sort((a, b) => a.Mode.CompareTo(b.Mode));
                int maxModes, minModes;
                string mtype = E.ModalModes(lc, out maxModes, out minModes);
                // Each case list was created when its first row arrived, so it always has at least
                // one mode.
                var first = modes[0]; var last = modes[modes.Count - 1];
                var bx = first; var by = first; var bt = first;
                int sx = 0, sy = 0;
                foreach (var m in modes)
                {
                    if (m.UX > bx.UX) bx = m;
                    if (m.UY > by.UY) by = m;
                    if (m.RZ > bt.RZ) bt = m;
                    // After the ascending sort, sx is the first mode whose cumulative UX reaches
                    // 0.9, and 0 means none did. sy works the same for UY.
                    if (sx == 0 && m.SX >= 0.9) sx = m.Mode;
                    if (sy == 0 && m.SY >= 0.9) sy = m.Mode;
                }
                var notes = new List<string>();
                // Checks the last mode's sums, so a case ending at 0.88 in either direction gets
                // this note.
                if (last.SX < 0.9 || last.SY < 0.9) notes.Add("مجموع جرم مؤثر یک راستا < ۹۰٪");
                if (first.RZ > Math.Max(first.UX, first.UY)) notes.Add("مود اول پیچشی است");
                // The mode count is compared with minModes only when it is positive.
                if (minModes > 0 && modes.Count < minModes) notes.Add("تعداد مود محاسبه\u200Cشده کمتر از حداقل تعریف\u200Cشده");
                // A negative maxModes from E.ModalModes shows as a dash in the mode-limit column.
                summary.Add(notes.Count > 0 ? "warn" : "", lc, mtype == "" ? "—" : mtype,
                    maxModes >= 0 ? minModes + " / " + maxModes : "—", modes.Count.ToString(), Util.Fmt(first.T),
                    "مود " + bx.Mode + ": T=" + Util.Fmt(bx.T) + " (" + Util.Pct(bx.UX) + ")",
                    "مود " + by.Mode + ": T=" + Util.Fmt(by.T) + " (" + Util.Pct(by.UY) + ")",
                    "مود " + bt.Mode + ": T=" + Util.Fmt(bt.T) + " (" + Util.Pct(bt.RZ) + ")",
                    Util.Pct(last.SX), Util.Pct(last.SY), Util.Pct(last.SR),
                    (sx > 0 ? sx.ToString() : "—") + " / " + (sy > 0 ? sy.ToString() : "—"),
                    notes.Count == 0 ? "✓" : string.Join(" | ", notes));
                foreach (var m in modes)
                {
                    string dom = "X";
                    // Y needs UY above UX and at least RZ, and torsion needs RZ above both. For
                    // example, UX = UY = 0.3 with RZ = 0.1 is labeled X, since ties go to X.
                    if (m.UY > m.UX && m.UY >= m.RZ) dom = "Y";
                    else if (m.RZ > m.UX && m.RZ > m.UY) dom = "پیچشی";
                    // Highlights the dominant X, Y and torsion modes as "info" and the 90% modes
                    // as "caution". The first check wins when a mode is both.
                    string sev = (m.Mode == bx.Mode || m.Mode == by.Mode || m.Mode == bt.Mode) ? "info" :
                                 (m.Mode == sx || m.Mode == sy) ? "caution" : "";
                    modesResult.Add(sev, lc, m.Mode.ToString(), Util.Fmt(m.T), F3(m.UX), F3(m.UY), F3(m.RZ), F3(m.SX), F3(m.SY), F3(m.SR), dom);
                }
            }
        }

        /// <summary>
        /// Treats a missing number as zero so comparisons and sums in Modal never see NaN.
        /// </summary>
        static double Z(double v) { return double.IsNaN(v) ? 0 : v; }
        /// <summary>
        /// Three decimals with Util.Inv as the format provider.
        /// </summary>
        static string F3(double v) { return v.ToString("0.000", Util.Inv); }

        /// <summary>
        /// Shows every table whose name matches P-Delta, with all columns except GUID. A row is
        /// marked "warn", and logged, when a method or option column reads none, no or off. With no
        /// such table, a single "caution" row is returned.
        /// </summary>
        public Result PDelta()
        {
            var re = new Regex(@"p\s*-?\s*delta", RegexOptions.IgnoreCase);
            var pdNames = new List<string>();
            foreach (var n in E.TableKeys()) if (re.IsMatch(n)) pdNames.Add(n);
            if (pdNames.Count == 0)
            {
                var r = new Result("وضعیت");
                r.Add("caution", "جدول تنظیمات P-Delta در مدل پیدا نشد (Define > P-Delta Options را دستی کنترل کنید).");
                return r;
            }
            Result res = null;
            foreach (var name in pdNames)
            {
                var tb = E.Read(name);
                var useCols = new List<int>();
                for (int i = 0; i < tb.Fields.Count; i++)
                    if (Util.Norm(tb.Fields[i]) != "guid") useCols.Add(i);
                if (res == null)
                {
                    var hdr = new List<string>();
                    hdr.Add("جدول");
                    foreach (int i in useCols) hdr.Add(tb.Fields[i]);
                    // The header comes from the first table's columns only; later tables add rows
                    // under it.
                    res = new Result(hdr.ToArray());
                }
                foreach (var row in tb.Rows)
                {
                    var vals = new List<string>();
                    vals.Add(name);
                    bool off = false;
                    foreach (int i in useCols)
                    {
                        vals.Add(row[i]);
                        string f = Util.Norm(tb.Fields[i]), v = Util.Norm(row[i]);
                        if (f.Contains("method") || f.Contains("option"))
                            if (v == "none" || v == "no" || v == "off") off = true;
                    }
                    res.Add(off ? "warn" : "", vals.ToArray());
                    if (off) Log("P-Delta غیرفعال است.");
                }
                // A table with no rows still gets a "caution" row naming it.
                if (tb.Rows.Count == 0) res.Add("caution", name, "(خالی)");
            }
            return res;
        }

        /// <summary>
        /// Per story: the count of floor and ramp areas, the labels of those known to have no
        /// diaphragm, and the area count per diaphragm name, sorted by name.
        /// </summary>
        class DiaphStory { public int Count; public List<string> None = new List<string>(); public SortedDictionary<string, int> Dia = new SortedDictionary<string, int>(); }

        /// <summary>
        /// Compares the diaphragm assignments on floor and ramp areas per story with the diaphragms
        /// in the analysis centers table, and flags stories with none, partial, multiple or no
        /// floor areas.
        /// </summary>
        public Result Diaphragms()
        {
            var defs = E.DiaphragmDefs();
            var used = new Dictionary<string, HashSet<string>>();
            // رابطهٔ دیافراگم ↔ طبقه از جدول مرکز جرم و سختی نتایج
            try
            {
                List<string> names = E.Find("rigidity");
                if (names.Count == 0) names = E.Find("center", "mass");
                // The results table is read only when some case is analyzed. Any failure leaves
                // used empty, and the results column then shows a dash.
                if (names.Count > 0 && Finished.Count > 0)
                {
                    var tb = E.Read(names[0]);
                    foreach (var row in tb.Rows)
                    {
                        string st = tb.Get(row, "Story");
                        if (!used.ContainsKey(st)) used[st] = new HashSet<string>();
                        used[st].Add(tb.Get(row, "Diaphragm"));
                    }
                }
            }
            catch { }
            var byStory = new Dictionary<string, DiaphStory>();
            foreach (var a in Areas)
            {
                // Only floors and ramps count here, unlike PlanDims and UnloadedAreas, which also
                // take orientation 4.
                if (a.Orient != 2 && a.Orient != 3) continue;
                if (a.Opening) continue;
                if (!byStory.ContainsKey(a.Story)) byStory[a.Story] = new DiaphStory();
                var d = byStory[a.Story];
                d.Count++;
                if (a.Diaph != "")
                {
                    if (!d.Dia.ContainsKey(a.Diaph)) d.Dia[a.Diaph] = 0;
                    d.Dia[a.Diaph]++;
                }
                else if (a.DiaphKnown) d.None.Add(a.Label);
            }
            var res = new Result("طبقه", "دیافراگم سطوح (نوع)", "دیافراگم در نتایج تحلیل", "تعداد سطوح کف", "بدون دیافراگم", "برچسب سطوح بدون دیافراگم", "وضعیت");
            foreach (string story in AllStoriesDesc())
            {
                var d = byStory.ContainsKey(story) ? byStory[story] : new DiaphStory();
                var parts = new List<string>();
                foreach (var kv in d.Dia)
                {
                    string typ = defs.ContainsKey(kv.Key) ? defs[kv.Key] : "?";
                    // Per-diaphragm counts are appended only when a story has more than one
                    // diaphragm.
                    parts.Add(kv.Key + " (" + typ + ")" + (d.Dia.Count > 1 ? " ×" + kv.Value : ""));
                }
                string inResults = "—";
                if (used.Count > 0)
                {
                    var l = used.ContainsKey(story) ? new List<string>(used[story]) : new List<string>();
                    l.Sort();
                    inResults = string.Join("، ", l);
                }
                d.None.Sort(Util.NaturalCompare);
                bool hasOut = used.ContainsKey(story) && used[story].Count > 0;
                string note, sev;
                // The checks run in order and the first that applies decides. A story whose areas
                // have no diaphragm but that shows one in results is not "warn".
                if (d.Count > 0 && d.Dia.Count == 0 && !hasOut) { note = "هیچ دیافراگمی اختصاص داده نشده"; sev = "warn"; }
                else if (d.None.Count > 0) { note = "برخی سطوح بدون دیافراگم"; sev = "caution"; }
                else if (d.Dia.Count > 1) { note = "چند دیافراگم در یک طبقه"; sev = "info"; }
                else if (d.Count == 0) { note = "طبقه بدون سطح کف"; sev = "caution"; }
                else { note = "✓"; sev = ""; }
                var head = new List<string>();
                // Lists at most 15 labels. For example, 20 labels show the first 15 followed by
                // "(+5)".
                for (int i = 0; i < d.None.Count && i < 15; i++) head.Add(d.None[i]);
                string none = string.Join("، ", head) + (d.None.Count > 15 ? " … (+" + (d.None.Count - 15) + ")" : "");
                res.Add(sev, story, parts.Count == 0 ? "—" : string.Join("، ", parts), inResults, d.Count.ToString(), d.None.Count.ToString(), none, note);
            }
            return res;
        }

        /// <summary>
        /// Frames sharing kind, rigid zone mode, RZ factor and manual end lengths. Unknown marks
        /// groups whose offsets could not be read.
        /// </summary>
        class RigidGroup { public string Kind, Mode, RZ, Lens; public int Count; public HashSet<string> Stories = new HashSet<string>(); public bool Unknown; }

        /// <summary>
        /// Groups frames by rigid end zone settings, showing stories compactly with Compress.
        /// Groups with unread offsets are "caution", and kinds whose frames split into several
        /// groups are "info".
        /// </summary>
        public Result RigidZones()
        {
            var groups = new Dictionary<string, RigidGroup>();
            foreach (var f in Frames)
            {
                string mode = "؟", rz = "؟", lens = "—";
                if (f.HasOffset)
                {
                    mode = f.AutoOffset ? "خودکار" : "دستی";
                    rz = Util.Fmt(f.RZ);
                    // End lengths are part of the key only for manual offsets; automatic ones
                    // share the dash.
                    if (!f.AutoOffset) lens = Util.Fmt(f.Len1) + " / " + Util.Fmt(f.Len2);
                }
                string k = f.Kind + "|" + mode + "|" + rz + "|" + lens;
                RigidGroup g;
                if (!groups.TryGetValue(k, out g))
                {
                    g = new RigidGroup(); g.Kind = f.Kind; g.Mode = mode; g.RZ = rz; g.Lens = lens; g.Unknown = !f.HasOffset;
                    groups[k] = g;
                }
                g.Count++; g.Stories.Add(f.Story);
            }
            var kinds = new Dictionary<string, int>();
            // Counts groups per kind, so a count above 1 means that kind's frames use differing
            // rigid zone settings.
            foreach (var g in groups.Values) kinds[g.Kind] = (kinds.ContainsKey(g.Kind) ? kinds[g.Kind] : 0) + 1;
            var list = new List<RigidGroup>(groups.Values);
            // Orders by kind rank, then mode, then the formatted RZ text compared ordinally.
            list.Sort((a, b) =>
            {
                int c = KindOrder(a.Kind).CompareTo(KindOrder(b.Kind));
                if (c != 0) return c;
                c = string.CompareOrdinal(a.Mode, b.Mode);
                return c != 0 ? c : string.CompareOrdinal(a.RZ, b.RZ);
            });
            var res = new Result("نوع المان", "طول ناحیه صلب", "ضریب ناحیه صلب (RZ)", "طول انتها i / j (دستی)", "تعداد", "طبقات");
            foreach (var g in list)
            {
                string sev = g.Unknown ? "caution" : (kinds[g.Kind] > 1 ? "info" : "");
                res.Add(sev, g.Kind, g.Mode, g.RZ, g.Lens, g.Count.ToString(), Compress(g.Stories));
            }
            return res;
        }
    }
}
