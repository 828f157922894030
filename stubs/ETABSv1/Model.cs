// Stand-in for the ETABS API (ETABSv1): not the real API. The object calls answer from the tables of
// the model file (README.md lists their keys and fields); a name that is not there answers non-zero.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ETABSv1
{
    public enum eLoadPatternType { Dead = 1, SuperDead = 2, Live = 3, ReduceLive = 4, Quake = 5, Other = 8, RoofLive = 11 }
    public enum eAreaDesignOrientation { Wall = 1, Floor = 2, Ramp_DO_NOT_USE = 3, Null = 4, Other = 5 }
    public enum eMatType { Steel = 1, Concrete = 2, NoDesign = 3, Aluminum = 4, ColdFormed = 5, Masonry = 8 }
    public enum eShellType { ShellThin = 1 }
    public enum eSlabType { Slab = 0 }
    public enum eWallPropType { Specified = 1 }

    public partial class cSapModel
    {
        public cStory Story { get { return new cStory { m = this }; } }
        public cLoadPatterns LoadPatterns { get { return new cLoadPatterns { m = this }; } }
        public cLoadCases LoadCases { get { return new cLoadCases { m = this }; } }
        public cAnalyze Analyze { get { return new cAnalyze { m = this }; } }
        cAnalysisResults results;
        public cAnalysisResults Results { get { return results ?? (results = new cAnalysisResults { m = this }); } }
        public cFrameObj FrameObj { get { return new cFrameObj { m = this }; } }
        public cPropFrame PropFrame { get { return new cPropFrame { m = this }; } }
        public cPointObj PointObj { get { return new cPointObj { m = this }; } }
        public cAreaObj AreaObj { get { return new cAreaObj { m = this }; } }
        public cPropArea PropArea { get { return new cPropArea { m = this }; } }
        public cPropMaterial PropMaterial { get { return new cPropMaterial { m = this }; } }
        public cDiaphragm Diaphragm { get { return new cDiaphragm { m = this }; } }
        public cDesignConcrete DesignConcrete { get { return new cDesignConcrete { m = this }; } }
        public cDesignSteel DesignSteel { get { return new cDesignSteel { m = this }; } }

        internal string[] Column(string table, string field)
        {
            var list = new List<string>();
            int f = Field(table, field);
            foreach (string[] r in Rows(table, null, null)) list.Add(r[f]);
            return list.ToArray();
        }

        internal int NameList(string table, string field, ref int numberNames, ref string[] myName)
        {
            myName = Column(table, field);
            numberNames = myName.Length;
            return 0;
        }

        internal double[] Numbers(string table, string field)
        {
            return Array.ConvertAll(Column(table, field), ToD);
        }

        internal static double ToD(string s) { return s == "" ? 0 : double.Parse(s, CultureInfo.InvariantCulture); }

        // modifiers written as numbers separated by spaces; an empty cell (or no row) answers non-zero
        internal int Mods(string table, string keyField, string name, ref double[] values)
        {
            string text = Cell(table, keyField, name, "Modifiers");
            if (string.IsNullOrEmpty(text)) return 1;
            values = Array.ConvertAll(text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), ToD);
            return 0;
        }

        internal static T Parse<T>(string s) { return (T)Enum.Parse(typeof(T), s); }
    }

    public class cPart { internal cSapModel m; }

    public class cStory : cPart
    {
        public int GetStories_2(ref double baseElevation, ref int numberStories, ref string[] storyNames, ref double[] storyElevations,
            ref double[] storyHeights, ref bool[] isMasterStory, ref string[] similarToStory, ref bool[] spliceAbove,
            ref double[] spliceHeight, ref int[] color)
        {
            var names = new List<string>();
            var elev = new List<double>();
            const string T = "Story Definitions";
            foreach (string[] r in m.Rows(T, null, null))
            {
                double z = cSapModel.ToD(r[m.Field(T, "Elevation")]);
                if (r[m.Field(T, "Story")] == "Base") { baseElevation = z; continue; }
                names.Add(r[m.Field(T, "Story")]);
                elev.Add(z);
            }
            numberStories = names.Count;
            storyNames = names.ToArray();
            storyElevations = elev.ToArray();
            storyHeights = new double[numberStories];
            for (int i = 0; i < numberStories; i++) storyHeights[i] = elev[i] - (i == 0 ? baseElevation : elev[i - 1]);
            // These five arrays come back default-filled in this stub, unlike ETABS, which reports
            // each story's own master, similar-to, splice and color settings.
            isMasterStory = new bool[numberStories];
            similarToStory = new string[numberStories];
            spliceAbove = new bool[numberStories];
            spliceHeight = new double[numberStories];
            color = new int[numberStories];
            return 0;
        }
    }

    public class cLoadPatterns : cPart
    {
        const string T = "Load Pattern Definitions";

        public int GetNameList(ref int numberNames, ref string[] myName) { return m.NameList(T, "Name", ref numberNames, ref myName); }

        public int GetLoadType(string name, ref eLoadPatternType myType)
        {
            string t = m.Cell(T, "Name", name, "Type");
            if (t == null) return 1;
            myType = cSapModel.Parse<eLoadPatternType>(t);
            return 0;
        }

        public int GetSelfWTMultiplier(string name, ref double selfWTMultiplier)
        {
            string v = m.Cell(T, "Name", name, "SelfWtMult");
            if (v == null) return 1;
            selfWTMultiplier = cSapModel.ToD(v);
            return 0;
        }
    }

    public class cLoadCases : cPart
    {
        public cCaseModal ModalEigen { get { return new cCaseModal { m = m, Kind = "ModalEigen" }; } }
        public cCaseModal ModalRitz { get { return new cCaseModal { m = m, Kind = "ModalRitz" }; } }

        public int GetNameList(ref int numberNames, ref string[] myName) { return m.NameList("Load Case Definitions", "Name", ref numberNames, ref myName); }
    }

    public class cCaseModal : cPart
    {
        internal string Kind;

        public int GetNumberModes(string name, ref int maxModes, ref int minModes)
        {
            const string T = "Load Case Definitions";
            if (m.Cell(T, "Name", name, "Type") != Kind) return 1;
            maxModes = (int)cSapModel.ToD(m.Cell(T, "Name", name, "MaxModes"));
            minModes = (int)cSapModel.ToD(m.Cell(T, "Name", name, "MinModes"));
            return 0;
        }
    }

    public class cAnalyze : cPart
    {
        // 4 = finished, 1 = not run
        public int GetCaseStatus(ref int numberItems, ref string[] caseName, ref int[] status)
        {
            caseName = m.Column("Load Case Definitions", "Name");
            // This stub gives only two status codes, 4 for a Finished row and 1 for any other
            // text. ETABS also reports 2 (could not start) and 3 (not finished).
            status = Array.ConvertAll(m.Column("Load Case Definitions", "Status"), s => s == "Finished" ? 4 : 1);
            numberItems = caseName.Length;
            return 0;
        }
    }

    public class cAnalysisResults
    {
        public cAnalysisResultsSetup Setup { get; } = new cAnalysisResultsSetup();
        internal cSapModel m;

        public int BaseReact(ref int numberResults, ref string[] loadCase, ref string[] stepType, ref double[] stepNum,
            ref double[] fx, ref double[] fy, ref double[] fz, ref double[] mx, ref double[] my, ref double[] mz,
            ref double gx, ref double gy, ref double gz)
        {
            const string T = "Base Reactions";
            var rows = new List<string[]>();
            foreach (string[] r in m.Rows(T, null, null))
                if (Setup.Selected.Contains(r[m.Field(T, "OutputCase")])) rows.Add(r);
            numberResults = rows.Count;
            Func<string, double[]> col = f => rows.ConvertAll(r => cSapModel.ToD(r[m.Field(T, f)])).ToArray();
            loadCase = rows.ConvertAll(r => r[m.Field(T, "OutputCase")]).ToArray();
            // stepType and stepNum hold only nulls and zeros in this stub, unlike ETABS, which
            // fills both for each result row.
            stepType = new string[numberResults];
            stepNum = new double[numberResults];
            fx = col("FX"); fy = col("FY"); fz = col("FZ");
            mx = col("MX"); my = col("MY"); mz = col("MZ");
            // gx, gy and gz are always zero in this stub. ETABS returns the global coordinates of
            // the point at which it reports the base reactions.
            gx = gy = gz = 0;
            return 0;
        }
    }

    public class cAnalysisResultsSetup
    {
        internal readonly HashSet<string> Selected = new HashSet<string>();

        public int DeselectAllCasesAndCombosForOutput() { Selected.Clear(); return 0; }

        public int SetCaseSelectedForOutput(string name, bool selected)
        {
            if (selected) Selected.Add(name); else Selected.Remove(name);
            return 0;
        }
    }

    public class cFrameObj : cPart
    {
        const string T = "Frame Object Connectivity";

        public int GetAllFrames(ref int numberNames, ref string[] myName, ref string[] propName, ref string[] storyName,
            ref string[] pointName1, ref string[] pointName2, ref double[] point1X, ref double[] point1Y, ref double[] point1Z,
            ref double[] point2X, ref double[] point2Y, ref double[] point2Z, ref double[] angle,
            ref double[] offset1X, ref double[] offset2X, ref double[] offset1Y, ref double[] offset2Y,
            ref double[] offset1Z, ref double[] offset2Z, ref int[] cardinalPoint, string csys)
        {
            myName = m.Column(T, "UniqueName");
            numberNames = myName.Length;
            propName = m.Column(T, "Section");
            storyName = m.Column(T, "Story");
            pointName1 = m.Column(T, "UniquePtI");
            pointName2 = m.Column(T, "UniquePtJ");
            double[][] p1 = Array.ConvertAll(pointName1, Point), p2 = Array.ConvertAll(pointName2, Point);
            point1X = Array.ConvertAll(p1, p => p[0]); point1Y = Array.ConvertAll(p1, p => p[1]); point1Z = Array.ConvertAll(p1, p => p[2]);
            point2X = Array.ConvertAll(p2, p => p[0]); point2Y = Array.ConvertAll(p2, p => p[1]); point2Z = Array.ConvertAll(p2, p => p[2]);
            // Local axis angle, end offsets and cardinal point are zero-filled in this stub, and
            // csys is ignored. ETABS instead returns each frame's assigned values in the named
            // coordinate system.
            angle = new double[numberNames];
            offset1X = new double[numberNames]; offset2X = new double[numberNames];
            offset1Y = new double[numberNames]; offset2Y = new double[numberNames];
            offset1Z = new double[numberNames]; offset2Z = new double[numberNames];
            cardinalPoint = new int[numberNames];
            return 0;
        }

        double[] Point(string name)
        {
            const string P = "Point Object Connectivity";
            return Array.ConvertAll(new[] { "X", "Y", "Z" }, f => cSapModel.ToD(m.Cell(P, "UniqueName", name, f) ?? ""));
        }

        public int GetModifiers(string name, ref double[] value) { return m.Mods(T, "UniqueName", name, ref value); }

        // OffsetOption Auto or User; an empty cell answers non-zero
        public int GetEndLengthOffset(string name, ref bool autoOffset, ref double length1, ref double length2, ref double rz)
        {
            string option = m.Cell(T, "UniqueName", name, "OffsetOption");
            if (string.IsNullOrEmpty(option)) return 1;
            autoOffset = option == "Auto";
            length1 = cSapModel.ToD(m.Cell(T, "UniqueName", name, "OffsetI"));
            length2 = cSapModel.ToD(m.Cell(T, "UniqueName", name, "OffsetJ"));
            rz = cSapModel.ToD(m.Cell(T, "UniqueName", name, "RigidFactor"));
            return 0;
        }
    }

    public class cPropFrame : cPart
    {
        const string T = "Frame Section Definitions";

        public int GetModifiers(string name, ref double[] value) { return m.Mods(T, "Name", name, ref value); }

        public int GetMaterial(string name, ref string propName)
        {
            string v = m.Cell(T, "Name", name, "Material");
            if (v == null) return 1;
            propName = v;
            return 0;
        }
    }

    public class cPointObj : cPart
    {
        public int GetAllPoints(ref int numberNames, ref string[] myName, ref double[] x, ref double[] y, ref double[] z, string csys)
        {
            const string T = "Point Object Connectivity";
            myName = m.Column(T, "UniqueName");
            numberNames = myName.Length;
            // The csys argument is ignored in this stub, whereas ETABS returns the coordinates in
            // the named coordinate system.
            x = m.Numbers(T, "X"); y = m.Numbers(T, "Y"); z = m.Numbers(T, "Z");
            return 0;
        }
    }

    public class cAreaObj : cPart
    {
        const string T = "Area Object Connectivity";

        public int GetLabelNameList(ref int numberNames, ref string[] myName, ref string[] myLabel, ref string[] myStory)
        {
            myName = m.Column(T, "UniqueName");
            myLabel = m.Column(T, "Label");
            myStory = m.Column(T, "Story");
            numberNames = myName.Length;
            return 0;
        }

        public int GetNameList(ref int numberNames, ref string[] myName) { return m.NameList(T, "UniqueName", ref numberNames, ref myName); }

        public int GetLabelFromName(string name, ref string label, ref string story)
        {
            if (m.Cell(T, "UniqueName", name, "Label") == null) return 1;
            label = m.Cell(T, "UniqueName", name, "Label");
            story = m.Cell(T, "UniqueName", name, "Story");
            return 0;
        }

        public int GetDesignOrientation(string name, ref eAreaDesignOrientation designOrientation)
        {
            string v = m.Cell(T, "UniqueName", name, "Orientation");
            if (v == null) return 1;
            designOrientation = cSapModel.Parse<eAreaDesignOrientation>(v);
            return 0;
        }

        // point names separated by spaces
        public int GetPoints(string name, ref int numberPoints, ref string[] point)
        {
            string v = m.Cell(T, "UniqueName", name, "Points");
            if (v == null) return 1;
            point = v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            numberPoints = point.Length;
            return 0;
        }

        public int GetProperty(string name, ref string propName)
        {
            string v = m.Cell(T, "UniqueName", name, "Section");
            if (v == null) return 1;
            propName = v;
            return 0;
        }

        public int GetOpening(string name, ref bool isOpening)
        {
            string v = m.Cell(T, "UniqueName", name, "IsOpening");
            if (v == null) return 1;
            isOpening = v == "Yes";
            return 0;
        }

        public int GetModifiers(string name, ref double[] value) { return m.Mods(T, "UniqueName", name, ref value); }

        public int GetDiaphragm(string name, ref string diaphragmName)
        {
            string v = m.Cell(T, "UniqueName", name, "Diaphragm");
            if (v == null) return 1;
            diaphragmName = v;
            return 0;
        }
    }

    public class cPropArea : cPart
    {
        const string T = "Area Section Definitions";

        public int GetModifiers(string name, ref double[] value) { return m.Mods(T, "Name", name, ref value); }

        public int GetSlab(string name, ref eSlabType slabType, ref eShellType shellType, ref string matProp, ref double thickness,
            ref int color, ref string notes, ref string guid)
        {
            // Only matProp and thickness are filled here, and the other outputs keep the caller's
            // values. ETABS also sets the slab type, shell type, color, notes and GUID, and does
            // the same for walls.
            return Section(name, "Slab", ref matProp, ref thickness);
        }

        public int GetWall(string name, ref eWallPropType wallPropType, ref eShellType shellType, ref string matProp, ref double thickness,
            ref int color, ref string notes, ref string guid)
        {
            return Section(name, "Wall", ref matProp, ref thickness);
        }

        int Section(string name, string type, ref string matProp, ref double thickness)
        {
            if (m.Cell(T, "Name", name, "Type") != type) return 1;
            matProp = m.Cell(T, "Name", name, "Material");
            thickness = cSapModel.ToD(m.Cell(T, "Name", name, "Thickness"));
            return 0;
        }
    }

    public class cPropMaterial : cPart
    {
        public int GetTypeOAPI(string name, ref eMatType matType, ref int color)
        {
            string v = m.Cell("Material Properties", "Name", name, "Type");
            if (v == null) return 1;
            // color is left untouched in this stub, whereas ETABS returns the material's display
            // color.
            matType = cSapModel.Parse<eMatType>(v);
            return 0;
        }
    }

    public class cDiaphragm : cPart
    {
        const string T = "Diaphragm Definitions";

        public int GetNameList(ref int numberNames, ref string[] myName) { return m.NameList(T, "Name", ref numberNames, ref myName); }

        public int GetDiaphragm(string name, ref bool semiRigid)
        {
            string v = m.Cell(T, "Name", name, "SemiRigid");
            if (v == null) return 1;
            semiRigid = v == "Yes";
            return 0;
        }
    }

    public class cDesignConcrete : cPart
    {
        public int GetCode(ref string codeName) { return Code(m, "Concrete", ref codeName); }

        internal static int Code(cSapModel m, string design, ref string codeName)
        {
            string v = m.Cell("Design Preferences", "Design", design, "Code");
            if (v == null) return 1;
            codeName = v;
            return 0;
        }
    }

    public class cDesignSteel : cPart
    {
        public int GetCode(ref string codeName) { return cDesignConcrete.Code(m, "Steel", ref codeName); }
    }
}
