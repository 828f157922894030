/*
 * Wraps a live ETABS session reached through the ETABSv1 API. Connect attaches to an instance that
 * is already running and stores its model in M, and every other method reads through M, so Connect
 * must succeed before any of them is called. Most readers follow the API pattern of passing empty
 * arrays by ref, reading back the filled ones, and copying the results into StoryItem, FrameItem,
 * AreaItem, DbTable or plain collections. Many per-object calls sit in empty catches, so one
 * failing object gets a default value instead of aborting the whole read. The list of table keys
 * is cached and is cleared by Connect or Reset.
 */
using System;
using System.Collections.Generic;
using ETABSv1;

namespace EtabsChecker
{
    // رابط به ETABS در حال اجرا
    public class EtabsLink
    {
        /// <summary>
        /// Model handle from the running instance; it is null until Connect succeeds, and
        /// IsConnected tests exactly that.
        /// </summary>
        public cSapModel M;
        /// <summary>
        /// Cached result of TableKeys; null means the next TableKeys call queries the model again.
        /// </summary>
        private List<string> tableKeys;

        // اتصال به نمونه در حال اجرا — بدون اجرای برنامه دوم
        public string Connect()
        {
            cHelper h = new Helper();
            cOAPI obj = null;
            // GetObject attaches to an existing process by its registered program ID rather than
            // starting one; any exception is rethrown with a Persian message that keeps the
            // original text.
            try { obj = h.GetObject("CSI.ETABS.API.ETABSObject"); }
            catch (Exception e) { throw new Exception("ETABS در حال اجرا پیدا نشد.\r\n" + e.Message); }
            // GetObject can also return null without throwing, so that case gets its own message.
            if (obj == null) throw new Exception("ETABS در حال اجرا پیدا نشد. ابتدا ETABS را باز کنید.");
            M = obj.SapModel;
            // The cache is cleared because the new connection may refer to a different model.
            tableKeys = null;
            // Returns the open model's file name, with true asking for the form that includes the
            // path.
            return M.GetModelFilename(true);
        }

        public bool IsConnected { get { return M != null; } }
        /// <summary>
        /// Reads and changes the model's present units, which later calls through M use.
        /// </summary>
        public eUnits GetUnits() { return M.GetPresentUnits(); }
        public void SetUnits(eUnits u) { M.SetPresentUnits(u); }

        public void Reset() { tableKeys = null; }

        /// <summary>
        /// Queries the model only on the first call after Connect or Reset. Later calls return the
        /// same list object, so a caller that modifies it also changes the cache.
        /// </summary>
        public List<string> TableKeys()
        {
            if (tableKeys == null)
            {
                int n = 0; string[] k = new string[0], d = new string[0]; int[] imp = new int[0];
                // Only the key array k is kept; the descriptions and import flags are discarded.
                M.DatabaseTables.GetAvailableTables(ref n, ref k, ref d, ref imp);
                tableKeys = new List<string>();
                // A null key array leaves an empty list rather than null.
                if (k != null) tableKeys.AddRange(k);
            }
            return tableKeys;
        }

        /// <summary>
        /// Returns the table keys that contain every given word as a substring. Only the keys are
        /// lowercased, so the words must already be in lower case to match. Example: Find("story",
        /// "drift") matches "Story Drifts". With no words, every key is returned.
        /// </summary>
        public List<string> Find(params string[] words)
        {
            var list = new List<string>();
            foreach (string k in TableKeys())
            {
                string kl = k.ToLowerInvariant();
                bool ok = true;
                foreach (string w in words)
                    if (!kl.Contains(w)) { ok = false; break; }
                if (ok) list.Add(k);
            }
            return list;
        }

        /// <summary>
        /// Reads one database table for all groups and passes the flat row-major data and its field
        /// names to DbTable, which splits them into rows.
        /// </summary>
        public DbTable Read(string key)
        {
            // fields goes in empty, and the column names actually returned are read from
            // outFields, which become the table's columns.
            string[] fields = new string[0]; int nrec = 0;
            string[] data = new string[0]; int tableVer = 0;
            string[] outFields = new string[0];
            int ret = M.DatabaseTables.GetTableForDisplayArray(key, ref fields, "All",
                                                               ref tableVer, ref outFields, ref nrec, ref data);
            // A nonzero API return code means failure and becomes an exception that names the
            // table.
            if (ret != 0) throw new Exception("خواندن جدول «" + key + "» ناموفق بود");
            return new DbTable(outFields, nrec, data);
        }

        /// <summary>
        /// Restricts database table output to the given load cases, then clears the combination
        /// selection so tables carry case results only.
        /// </summary>
        public void SetDisplayCases(List<string> cases)
        {
            try
            {
                string[] arr = cases.ToArray();
                // A nonzero return is turned into an exception, so the catch below wraps both
                // thrown and reported failures in one message listing the cases.
                if (M.DatabaseTables.SetLoadCasesSelectedForDisplay(ref arr) != 0) throw new Exception();
            }
            catch (Exception e) { throw new Exception("انتخاب حالت بار «" + string.Join("، ", cases) + "» برای نمایش ناموفق بود", e); }
            // Clearing the combination selection is best effort; any failure here is ignored.
            try
            {
                string[] none = new string[0];
                M.DatabaseTables.SetLoadCombinationsSelectedForDisplay(ref none);
            }
            catch { }
        }

        /// <summary>
        /// Returns the stories sorted by ascending elevation, with a Base entry first whose
        /// elevation is the base elevation returned in elev.
        /// </summary>
        public List<StoryItem> Stories()
        {
            double elev = 0; int n = 0;
            string[] names = new string[0];
            double[] h = new double[0], hs = new double[0];
            bool[] master = new bool[0];
            string[] simi = new string[0];
            bool[] splice = new bool[0];
            double[] ss = new double[0];
            int[] col = new int[0];
            M.Story.GetStories_2(ref elev, ref n, ref names, ref h, ref hs, ref master,
                                 ref simi, ref splice, ref ss, ref col);
            var list = new List<StoryItem>();
            // A story named base in any letter case is skipped so Base appears only once. Each
            // elevation comes from h at the same index, or 0 when h is shorter than names.
            for (int i = 0; i < names.Length; i++)
                if (names[i].ToLowerInvariant() != "base")
                    list.Add(new StoryItem { Name = names[i], Elev = i < h.Length ? h[i] : 0 });
            // Sorting happens before Base is inserted, so Base stays first even if a story lies
            // below it.
            list.Sort((a, b) => a.Elev.CompareTo(b.Elev));
            list.Insert(0, new StoryItem { Name = "Base", Elev = elev });
            return list;
        }

        /// <summary>
        /// Fills the caller's dictionaries, keyed by pattern name, with the numeric pattern type
        /// and the self-weight multiplier, overwriting existing entries. A failed lookup leaves
        /// Other as an int and 0 respectively.
        /// </summary>
        public void LoadPatterns(Dictionary<string, int> types, Dictionary<string, double> selfWeight)
        {
            int n = 0; string[] names = new string[0];
            M.LoadPatterns.GetNameList(ref n, ref names);
            foreach (string nm in names)
            {
                eLoadPatternType t = eLoadPatternType.Other;
                try { M.LoadPatterns.GetLoadType(nm, ref t); } catch { }
                types[nm] = (int)t;
                double sw = 0;
                try { M.LoadPatterns.GetSelfWTMultiplier(nm, ref sw); } catch { }
                selfWeight[nm] = sw;
            }
        }

        /// <summary>
        /// Names of all defined load cases, in the order the API returns them.
        /// </summary>
        public List<string> LoadCases()
        {
            int n = 0; string[] names = new string[0];
            M.LoadCases.GetNameList(ref n, ref names);
            return new List<string>(names);
        }

        /// <summary>
        /// Collects the cases whose status code equals 4. An empty set comes back both when none
        /// qualify and when the API call throws.
        /// </summary>
        public HashSet<string> FinishedCases()
        {
            var set = new HashSet<string>();
            try
            {
                int n = 0; string[] names = new string[0]; int[] status = new int[0];
                M.Analyze.GetCaseStatus(ref n, ref names, ref status);
                for (int i = 0; i < names.Length; i++)
                    if (status[i] == 4) set.Add(names[i]);
            }
            catch { }
            return set;
        }

        /// <summary>
        /// Selects only the given case for output, reads the base reactions, and reports the
        /// largest absolute FX and FY over all returned rows; for example, FX rows of -120 and 95
        /// give 120. Returns false with both values NaN when the call fails or returns no rows.
        /// </summary>
        public bool BaseShear(string loadCase, out double fx, out double fy)
        {
            fx = double.NaN; fy = double.NaN;
            // Output selection persists in the model, so everything is deselected first; otherwise
            // cases selected earlier would add rows.
            M.Results.Setup.DeselectAllCasesAndCombosForOutput();
            M.Results.Setup.SetCaseSelectedForOutput(loadCase, true);
            int n = 0; string[] set = new string[0], cas = new string[0];
            double[] sx = new double[0], vx = new double[0], vy = new double[0], vz = new double[0];
            double[] mx = new double[0], my = new double[0], mz = new double[0];
            double gx = 0, gy = 0, gz = 0;
            int ret = M.Results.BaseReact(ref n, ref set, ref cas, ref sx, ref vx, ref vy, ref vz,
                                          ref mx, ref my, ref mz, ref gx, ref gy, ref gz);
            if (ret != 0 || n == 0) return false;
            fx = 0; fy = 0;
            for (int i = 0; i < n; i++)
            {
                fx = Math.Max(fx, Math.Abs(vx[i]));
                fy = Math.Max(fy, Math.Abs(vy[i]));
            }
            return true;
        }

        /// <summary>
        /// Reads all frame objects with global end coordinates in one call. Only the name, section
        /// property, story and the two end points are copied; Kind, Mods and the offset fields keep
        /// their defaults here.
        /// </summary>
        public List<FrameItem> Frames()
        {
            int n = 0;
            string[] names = new string[0], props = new string[0], story = new string[0], pt1 = new string[0], pt2 = new string[0];
            double[] x1 = new double[0], y1 = new double[0], z1 = new double[0], x2 = new double[0], y2 = new double[0], z2 = new double[0];
            double[] ang = new double[0];
            double[] o1x = new double[0], o2x = new double[0], o1y = new double[0], o2y = new double[0], o1z = new double[0], o2z = new double[0];
            int[] card = new int[0];
            M.FrameObj.GetAllFrames(ref n, ref names, ref props, ref story, ref pt1, ref pt2,
                                    ref x1, ref y1, ref z1, ref x2, ref y2, ref z2,
                                    ref ang, ref o1x, ref o2x, ref o1y, ref o2y, ref o1z, ref o2z,
                                    ref card, "Global");
            var list = new List<FrameItem>();
            for (int i = 0; i < n; i++)
                list.Add(new FrameItem
                {
                    Name = names[i], Prop = props[i], Story = story[i],
                    X1 = x1[i], Y1 = y1[i], Z1 = z1[i], X2 = x2[i], Y2 = y2[i], Z2 = z2[i]
                });
            return list;
        }

        /// <summary>
        /// Returns one frame's object-level modifier array, or null when the API reports failure;
        /// FrameItem.Mods reads null as not set.
        /// </summary>
        public double[] FrameMods(string name)
        {
            double[] m = new double[0];
            int ret = M.FrameObj.GetModifiers(name, ref m);
            return ret == 0 ? m : null;
        }

        /// <summary>
        /// Fills the offset fields of f in place. HasOffset records only whether the query
        /// succeeded, not whether any length is nonzero.
        /// </summary>
        public void FrameOffset(FrameItem f)
        {
            bool auto = false;
            double l1 = 0, l2 = 0, rz = 0;
            int ret = M.FrameObj.GetEndLengthOffset(f.Name, ref auto, ref l1, ref l2, ref rz);
            f.HasOffset = ret == 0;
            f.AutoOffset = auto; f.Len1 = l1; f.Len2 = l2; f.RZ = rz;
        }

        /// <summary>
        /// Reads the section-level modifiers and material name of a frame property. Each query is
        /// separate, so a failure leaves mods null or mat empty without affecting the other.
        /// </summary>
        public void FrameSectionInfo(string prop, out double[] mods, out string mat)
        {
            mods = null; mat = "";
            try
            {
                double[] m = new double[0];
                if (M.PropFrame.GetModifiers(prop, ref m) == 0) mods = m;
            }
            catch { }
            try
            {
                string mt = "";
                if (M.PropFrame.GetMaterial(prop, ref mt) == 0) mat = mt;
            }
            catch { }
        }

        /// <summary>
        /// Builds one AreaItem per area object with its corner coordinates, label, story,
        /// orientation, property, opening flag, modifiers and diaphragm. It reports progress at
        /// indices 0, 200, 400 and so on when a callback is given.
        /// </summary>
        public List<AreaItem> Areas(Action<string> progress)
        {
            int n = 0;
            string[] pn = new string[0];
            double[] px = new double[0], py = new double[0], pz = new double[0];
            // All point coordinates are fetched once and indexed by name, so each corner is found
            // through a dictionary lookup instead of a separate API call.
            M.PointObj.GetAllPoints(ref n, ref pn, ref px, ref py, ref pz, "Global");
            var idx = new Dictionary<string, int>();
            for (int i = 0; i < n; i++) idx[pn[i]] = i;

            // Labels and stories for all areas are read in bulk when that call works; areas
            // missing from the result fall back to a per-object lookup below.
            var labels = new Dictionary<string, string[]>();
            try
            {
                int m = 0;
                string[] lname = new string[0], llabel = new string[0], lstory = new string[0];
                M.AreaObj.GetLabelNameList(ref m, ref lname, ref llabel, ref lstory);
                for (int i = 0; i < m; i++) labels[lname[i]] = new string[] { llabel[i], lstory[i] };
            }
            catch { }

            int na = 0; string[] names = new string[0];
            M.AreaObj.GetNameList(ref na, ref names);
            var list = new List<AreaItem>();
            for (int i = 0; i < na; i++)
            {
                var a = new AreaItem { Name = names[i] };
                if (labels.ContainsKey(a.Name)) { a.Label = labels[a.Name][0]; a.Story = labels[a.Name][1]; }
                else
                {
                    string lb = "", st = "";
                    try { M.AreaObj.GetLabelFromName(a.Name, ref lb, ref st); } catch { }
                    // When no label comes back, the object name serves as the label.
                    a.Label = lb == "" ? a.Name : lb; a.Story = st;
                }
                eAreaDesignOrientation ori = eAreaDesignOrientation.Other;
                try { M.AreaObj.GetDesignOrientation(a.Name, ref ori); } catch { }
                a.Orient = (int)ori;

                int np = 0; string[] plist = new string[0];
                try { M.AreaObj.GetPoints(a.Name, ref np, ref plist); } catch { }
                // Corner points missing from the index are skipped, so Xs, Ys and Zs can hold
                // fewer entries than the area has points, but the three lists always stay the same
                // length.
                foreach (string p in plist)
                    if (idx.ContainsKey(p))
                    {
                        int k = idx[p];
                        a.Xs.Add(px[k]); a.Ys.Add(py[k]); a.Zs.Add(pz[k]);
                    }

                string prop = "";
                try { M.AreaObj.GetProperty(a.Name, ref prop); } catch { }
                a.Prop = prop;
                bool op = false;
                try { M.AreaObj.GetOpening(a.Name, ref op); } catch { }
                a.Opening = op;
                try
                {
                    double[] mods = new double[0];
                    // Mods stays null when the query fails, and ModsText shows that as unknown.
                    if (M.AreaObj.GetModifiers(a.Name, ref mods) == 0) a.Mods = mods;
                }
                catch { }
                // DiaphKnown marks a successful query; a null name, or none in any letter case, is
                // stored as an empty string.
                try { string d = ""; if (M.AreaObj.GetDiaphragm(a.Name, ref d) == 0) { a.DiaphKnown = true; a.Diaph = (d == null || d.ToLowerInvariant() == "none") ? "" : d; } }
                catch { }
                list.Add(a);
                if (progress != null && i % 200 == 0) progress("خواندن سطوح " + i + "/" + na);
            }
            return list;
        }

        /// <summary>
        /// Reads the modifiers, then tries the property as a slab and, only if that fails, as a
        /// wall, taking the material from whichever succeeds. If neither succeeds, mat stays empty.
        /// </summary>
        public void AreaSectionInfo(string prop, out double[] mods, out string mat)
        {
            mods = null; mat = "";
            try { double[] m = new double[0]; if (M.PropArea.GetModifiers(prop, ref m) == 0) mods = m; }
            catch { }
            // These buffers are shared by the slab and wall calls; only matName is used
            // afterwards.
            string matName = "", reinf = "", reinfB = "";
            double th = 0; int col = 0; eShellType sh = eShellType.ShellThin;
            try
            {
                eSlabType st = eSlabType.Slab;
                if (M.PropArea.GetSlab(prop, ref st, ref sh, ref matName, ref th, ref col, ref reinf, ref reinfB) == 0)
                { mat = matName; return; }
            }
            catch { }
            try
            {
                eWallPropType wt = eWallPropType.Specified;
                if (M.PropArea.GetWall(prop, ref wt, ref sh, ref matName, ref th, ref col, ref reinf, ref reinfB) == 0)
                    mat = matName;
            }
            catch { }
        }

        /// <summary>
        /// Maps a material's type to a Persian label. An empty name, a failed query, an exception
        /// or an unlisted type all give an empty string.
        /// </summary>
        public string MaterialType(string mat)
        {
            if (string.IsNullOrEmpty(mat)) return "";
            try
            {
                eMatType t = eMatType.NoDesign; int color = 0;
                if (M.PropMaterial.GetTypeOAPI(mat, ref t, ref color) != 0) return "";
                switch (t)
                {
                    case eMatType.Steel: return "فولاد";
                    case eMatType.Concrete: return "بتن";
                    case eMatType.NoDesign: return "بدون طراحی";
                    case eMatType.Aluminum: return "آلومینیوم";
                    case eMatType.ColdFormed: return "سرد نورد";
                    case eMatType.Masonry: return "بنایی";
                    default: return "";
                }
            }
            catch { return ""; }
        }

        /// <summary>
        /// Maps each diaphragm name to a Persian label for semi-rigid or rigid, depending on the
        /// returned flag. A name whose query throws maps to an empty string, and a failed name list
        /// gives an empty dictionary.
        /// </summary>
        public Dictionary<string, string> DiaphragmDefs()
        {
            var d = new Dictionary<string, string>();
            try
            {
                int n = 0; string[] names = new string[0];
                M.Diaphragm.GetNameList(ref n, ref names);
                foreach (string nm in names)
                {
                    bool semi = false;
                    try { M.Diaphragm.GetDiaphragm(nm, ref semi); d[nm] = semi ? "نیمه‌صلب" : "صلب"; }
                    catch { d[nm] = ""; }
                }
            }
            catch { }
            return d;
        }

        /// <summary>
        /// Returns the active design code for the concrete-frame or steel-frame category, given by
        /// its Persian name; any other category or an exception gives an empty string.
        /// </summary>
        public string DesignCode(string category)
        {
            string code = "";
            try
            {
                if (category == "قاب بتنی") M.DesignConcrete.GetCode(ref code);
                else if (category == "قاب فولادی") M.DesignSteel.GetCode(ref code);
            }
            catch { }
            return code ?? "";
        }

        /// <summary>
        /// Tries the case first as an eigen modal case, then as a Ritz case, and returns which one
        /// answered together with its maximum and minimum mode counts. If neither succeeds, both
        /// counts stay -1 and the result is empty.
        /// </summary>
        public string ModalModes(string loadCase, out int maxModes, out int minModes)
        {
            maxModes = -1; minModes = -1;
            int mx = 0, mn = 0;
            try { if (M.LoadCases.ModalEigen.GetNumberModes(loadCase, ref mx, ref mn) == 0) { maxModes = mx; minModes = mn; return "Eigen"; } }
            catch { }
            try { if (M.LoadCases.ModalRitz.GetNumberModes(loadCase, ref mx, ref mn) == 0) { maxModes = mx; minModes = mn; return "Ritz"; } }
            catch { }
            return "";
        }
    }
}
