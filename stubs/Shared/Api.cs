// Stand-in for the CSI API (ETABSv1 / SAFEv1): not the real API. ETABS and SAFE are host programs
// these machines lack; this serves a model from the text file named by ETABS_MODEL (or SAFE_MODEL).
// The same source is compiled into both stand-ins; the symbol SAFE picks the namespace.
using System;
using System.Collections.Generic;
using System.IO;

#if SAFE
namespace SAFEv1
#else
namespace ETABSv1
#endif
{
    public enum eUnits { kN_m_C = 6, kgf_m_C = 8, N_mm_C = 9, Ton_m_C = 12, kgf_cm_C = 14 }

    public interface cHelper { cOAPI GetObject(string typeName); }

    public class Helper : cHelper
    {
#if SAFE
        const string ProgId = "CSI.SAFE.API.ETABSObject", ModelVariable = "SAFE_MODEL";
#else
        const string ProgId = "CSI.ETABS.API.ETABSObject", ModelVariable = "ETABS_MODEL";
#endif
        // the running program: the model file, or null when nothing is running
        public cOAPI GetObject(string typeName)
        {
            string path = Environment.GetEnvironmentVariable(ModelVariable);
            if (typeName != ProgId || string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            return new cOAPI(new cSapModel(Path.GetFullPath(path)));
        }
    }

    public class cOAPI
    {
        public cOAPI(cSapModel model) { SapModel = model; }
        public cSapModel SapModel { get; private set; }
    }

    public partial class cSapModel
    {
        readonly string path;
        // table key -> field names, rows
        internal readonly Dictionary<string, KeyValuePair<string[], List<string[]>>> Tables =
            new Dictionary<string, KeyValuePair<string[], List<string[]>>>();
        internal readonly List<string> Keys = new List<string>();
        eUnits units;

        internal cSapModel(string file)
        {
            path = file;
            string key = null;
            string[] fields = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.TrimEnd('\r');
                if (line.StartsWith("TABLE: ")) { key = line.Substring(7).Trim(); fields = null; continue; }
                if (key == null) continue;
                if (line.Trim() == "") { key = null; continue; }
                string[] cells = line.Split('\t');
                if (fields == null)
                {
                    fields = cells;
                    Tables[key] = new KeyValuePair<string[], List<string[]>>(fields, new List<string[]>());
                    Keys.Add(key);
                    continue;
                }
                var row = new string[fields.Length];
                for (int i = 0; i < row.Length; i++) row[i] = i < cells.Length ? cells[i] : "";
                Tables[key].Value.Add(row);
            }
            units = (eUnits)Enum.Parse(typeof(eUnits), Cell("Program Control", null, null, "CurrUnits"));
            DatabaseTables = new cDatabaseTables(this);
        }

        public cDatabaseTables DatabaseTables { get; private set; }

        public string GetModelFilename(bool includePath) { return includePath ? path : Path.GetFileName(path); }
        public eUnits GetPresentUnits() { return units; }
        public int SetPresentUnits(eUnits u) { units = u; return 0; }

        // rows of a table whose key field holds the value (all rows when keyField is null)
        internal List<string[]> Rows(string table, string keyField, string value)
        {
            var list = new List<string[]>();
            KeyValuePair<string[], List<string[]>> t;
            if (!Tables.TryGetValue(table, out t)) return list;
            int k = keyField == null ? -1 : Array.IndexOf(t.Key, keyField);
            foreach (string[] r in t.Value) if (k < 0 || r[k] == value) list.Add(r);
            return list;
        }

        internal int Field(string table, string field)
        {
            KeyValuePair<string[], List<string[]>> t;
            return Tables.TryGetValue(table, out t) ? Array.IndexOf(t.Key, field) : -1;
        }

        // one field of the first row whose key field holds the value; null when there is none
        internal string Cell(string table, string keyField, string value, string field)
        {
            int f = Field(table, field);
            List<string[]> rows = Rows(table, keyField, value);
            return f < 0 || rows.Count == 0 ? null : rows[0][f];
        }
    }

    public class cDatabaseTables
    {
        readonly cSapModel model;
        HashSet<string> cases, combos;      // selected for display; none set = all

        internal cDatabaseTables(cSapModel m) { model = m; }

        public int GetAvailableTables(ref int numberTables, ref string[] tableKey, ref string[] tableName, ref int[] importType)
        {
            numberTables = model.Keys.Count;
            tableKey = model.Keys.ToArray();
            tableName = model.Keys.ToArray();
            importType = new int[numberTables];
            return 0;
        }

        public int GetTableForDisplayArray(string tableKey, ref string[] fieldKeyList, string groupName, ref int tableVersion,
            ref string[] fieldsKeysIncluded, ref int numberRecords, ref string[] tableData)
        {
            KeyValuePair<string[], List<string[]>> t;
            if (!model.Tables.TryGetValue(tableKey, out t)) return 1;
            int c = Array.IndexOf(t.Key, "OutputCase");
            if (c < 0) c = Array.IndexOf(t.Key, "Case");
            var data = new List<string>();
            numberRecords = 0;
            foreach (string[] r in t.Value)
            {
                if (c >= 0 && !Shown(r[c])) continue;
                data.AddRange(r);
                numberRecords++;
            }
            fieldsKeysIncluded = t.Key;
            tableData = data.ToArray();
            tableVersion = 1;
            return 0;
        }

        public int SetLoadCasesSelectedForDisplay(ref string[] names) { return Select(ref cases, names, "Load Case Definitions"); }

        public int SetLoadCombinationsSelectedForDisplay(ref string[] names) { return Select(ref combos, names, "Load Combination Definitions"); }

        // a name that the model does not define is refused, and the selection stays as it was
        int Select(ref HashSet<string> selected, string[] names, string table)
        {
            foreach (string n in names) if (model.Rows(table, "Name", n).Count == 0) return 1;
            selected = new HashSet<string>(names);
            return 0;
        }

        bool Shown(string name)
        {
            return (cases == null && combos == null) || (cases != null && cases.Contains(name)) || (combos != null && combos.Contains(name));
        }
    }
}
