/*
 * Attaches to a SAFE instance that is already running and reads its database tables as DbTable
 * objects. Connect must run first, because it sets the model object M that every other member
 * uses. It also clears the cached list of table keys, which TableKeys rebuilds on first use. Find
 * and NonEmptyTables filter that list, while Read fetches one table by key. Reset drops the cache
 * so it is read again.
 */
using System;
using System.Collections.Generic;
using SAFEv1;

namespace EtabsChecker
{
    // رابط به SAFE در حال اجرا
    public class SafeLink
    {
        public cSapModel M;
        private List<string> tableKeys;

        // اتصال به نمونه در حال اجرا — بدون اجرای برنامه دوم
        public string Connect()
        {
            cHelper h = new Helper();
            cOAPI obj = null;
            try { obj = h.GetObject("CSI.SAFE.API.ETABSObject"); }
            catch (Exception e) { throw new Exception("SAFE در حال اجرا پیدا نشد.\r\n" + e.Message); }
            if (obj == null) throw new Exception("SAFE در حال اجرا پیدا نشد. ابتدا SAFE را باز کنید.");
            M = obj.SapModel;
            tableKeys = null;
            return M.GetModelFilename(true);
        }

        public bool IsConnected { get { return M != null; } }
        /// <summary>
        /// The units travel as a plain int cast to and from eUnits, so passing SetUnits the value
        /// GetUnits returned restores the earlier units.
        /// </summary>
        public int GetUnits() { return (int)M.GetPresentUnits(); }
        public void SetUnits(int u) { M.SetPresentUnits((eUnits)u); }

        public void Reset() { tableKeys = null; }

        public List<string> TableKeys()
        {
            if (tableKeys == null)
            {
                // The arrays start empty and are replaced by the call. The return code is not
                // checked, and a null key array leaves the cache as an empty list.
                int n = 0; string[] k = new string[0], d = new string[0]; int[] imp = new int[0];
                M.DatabaseTables.GetAvailableTables(ref n, ref k, ref d, ref imp);
                tableKeys = new List<string>();
                if (k != null) tableKeys.AddRange(k);
            }
            return tableKeys;
        }

        public List<string> Find(params string[] words)
        {
            var list = new List<string>();
            foreach (string k in TableKeys())
            {
                // Only the key is lowered, so each word must already be lower case to match. For
                // example, Find("frame", "design") keeps a key whose lowered text contains both
                // words.
                string kl = k.ToLowerInvariant();
                bool ok = true;
                foreach (string w in words)
                    if (!kl.Contains(w)) { ok = false; break; }
                if (ok) list.Add(k);
            }
            return list;
        }

        public DbTable Read(string key)
        {
            string[] fields = new string[0]; int nrec = 0;
            string[] data = new string[0]; int tableVer = 0;
            string[] outFields = new string[0];
            // Passing "All" as the group returns rows for every object. The flat data array, the
            // returned field list and the row count go to DbTable together.
            int ret = M.DatabaseTables.GetTableForDisplayArray(key, ref fields, "All",
                                                               ref tableVer, ref outFields, ref nrec, ref data);
            if (ret != 0) throw new Exception("خواندن جدول «" + key + "» ناموفق بود");
            return new DbTable(outFields, nrec, data);
        }

        // کلید جداولی که ردیف دارند
        public List<string> NonEmptyTables()
        {
            var list = new List<string>();
            // Each table is read in full just to count its rows. A table that fails to read is
            // skipped, so the scan continues.
            foreach (string k in TableKeys())
                try { if (Read(k).Rows.Count > 0) list.Add(k); }
                catch { }
            return list;
        }

        public void SetDisplayCombos(List<string> combos)
        {
            try
            {
                // Clearing the selected load cases first leaves only the given combinations
                // selected for display. A failure in this step is ignored.
                string[] none = new string[0];
                M.DatabaseTables.SetLoadCasesSelectedForDisplay(ref none);
            }
            catch { }
            try
            {
                string[] arr = combos.ToArray();
                // A non-zero return becomes an exception in the same catch, which rethrows it with
                // the combination names and the original error attached.
                if (M.DatabaseTables.SetLoadCombinationsSelectedForDisplay(ref arr) != 0) throw new Exception();
            }
            catch (Exception e) { throw new Exception("انتخاب ترکیب بار «" + string.Join("، ", combos) + "» برای نمایش ناموفق بود", e); }
        }
    }
}
