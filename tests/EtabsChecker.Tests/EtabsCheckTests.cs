using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EtabsChecker.Tests
{
    // each ETABS check on the example model, through EtabsLink.Connect and Checker.Collect as MainForm joins them
    public class EtabsCheckTests
    {
        [Fact]
        public void SeismicFlagsAPatternThatStopsBelowTheTopStory()
        {
            Result r = Model.Etabs().Seismic();
            // EX covers every story from the base to the top, so its row carries no flag.
            Assert.Equal(new[] { "", "EX", "X", "X", "0.05", "C=0.12، K=1", "User Coefficient", "Base ← Story4", "4 از 4", "120", "✓" }, Model.Row(r, "EX"));
            Assert.Equal(new[] { "X", "X+e" }, new[] { Model.Row(r, "EXP")[2], Model.Row(r, "EXP")[3] });
            string[] ey = Model.Row(r, "EY");
            // EY stops at Story3 while the model's top story is Story4, which is what turns the
            // row red.
            Assert.Equal("warn", ey[0]);
            Assert.Equal("3 از 4", ey[8]);
            Assert.Equal("تراز بالا «Story3» ≠ آخرین طبقه «Story4»", ey[10]);
        }

        [Fact]
        public void GravityLoadsByStoryFlagNoLoadRedAndNoLiveYellow()
        {
            Result r = Model.Etabs().GravityLoads();
            Assert.Equal(new[] { "طبقه", "Dead (مرده) + وزن خودی", "SDead (مرده اضافی)", "Live (زنده)", "LiveR (زنده بام)" }, r.Columns);
            // Story4 carries no gravity load of any kind and is red; Story3 has dead load but no
            // live load and is only yellow.
            Assert.Equal(new[] { "warn", "Story4", "", "", "", "" }, Model.Row(r, "Story4"));
            Assert.Equal(new[] { "caution", "Story3", "", "سطح 0.15", "", "" }, Model.Row(r, "Story3"));
            Assert.Equal(new[] { "", "Story2", "", "سطح 0.15", "سطح 0.2/0.5", "" }, Model.Row(r, "Story2"));
            Assert.Equal(new[] { "", "Story1", "تیر", "سطح 0.15", "سطح 0.2", "" }, Model.Row(r, "Story1"));
        }

        [Fact]
        public void UnloadedAreasListFloorsWithoutLoadButNotOpeningsOrWalls()
        {
            Result r = Model.Etabs().UnloadedAreas();
            // Only two floors lack load: openings and walls with no load are not listed.
            Assert.Equal(2, r.Rows.Count);
            Assert.Equal(new[] { "warn", "Story4", "1", "F4" }, Model.Row(r, "Story4"));
            Assert.Equal(new[] { "warn", "Story3", "1", "F3B" }, Model.Row(r, "Story3"));
        }

        [Fact]
        public void ModifiersBySectionAndByElementWithTheEffectiveProduct()
        {
            Result sec, elem;
            Model.Etabs().Modifiers(out sec, out elem);
            Assert.Equal(new[] { "", "قاب", "C50X50", "بتن", "ستون", "16", "I22=0.7، I33=0.7" }, Model.Row(sec, "قاب", "C50X50"));
            // The brace section's modifiers come back as "؟", which marks the row as caution.
            Assert.Equal(new[] { "caution", "قاب", "BOX150", "فولاد", "مهاربند", "1", "؟" }, Model.Row(sec, "قاب", "BOX150"));
            Assert.Equal("m11=0.25، m22=0.25، m12=0.25", Model.Row(sec, "سطح", "SLAB15")[6]);
            // The effective value is the section modifier times the element modifier: 0.35 × 0.5 =
            // 0.175 on Story4.
            Assert.Equal(new[] { "info", "تیر", "B30X50", "4", "Story4", "I22=0.5، I33=0.5", "I22=0.175، I33=0.175" }, Model.Row(elem, "تیر", "B30X50", "4"));
            // Elements without their own modifier keep 1, so the product stays at the section's
            // 0.35.
            Assert.Equal(new[] { "", "تیر", "B30X50", "12", "Story1 تا Story3", "۱ (پیش‌فرض)", "I22=0.35، I33=0.35" }, Model.Row(elem, "تیر", "B30X50", "12"));
            Assert.Equal("همه طبقات", Model.Row(elem, "ستون")[4]);
        }

        [Fact]
        public void DesignCombosFlagAutoCombosAndSteelFramesWithoutCombos()
        {
            var checker = Model.Etabs();
            Result unused1, unused2;
            checker.Modifiers(out unused1, out unused2);     // counts frames by material, as MainForm runs it first
            Result r = checker.DesignCombos();
            Assert.Equal(new[] { "", "قاب بتنی", "ACI 318-19", "مقاومت", "3", "1.2D+1.0L+1.0EX، 1.2D+1.6L، 1.4D" }, Model.Row(r, "قاب بتنی", "ACI 318-19", "مقاومت"));
            Assert.Equal("D+L", Model.Row(r, "قاب بتنی", "ACI 318-19", "تغییرشکل")[5]);
            // The steel element count in this row comes from the Modifiers run above.
            Assert.Equal(new[] { "warn", "قاب فولادی", "AISC 360-16", "—", "0", "هیچ ترکیبی انتخاب نشده (1 المان فولادی)" }, Model.Row(r, "قاب فولادی"));
            // The slab's combos are automatic ones, so they are flagged yellow rather than red.
            Assert.Equal(new[] { "caution", "دال", "", "مقاومت", "2", "DConS1، DConS2" }, Model.Row(r, "دال"));
        }

        [Fact]
        public void PDeltaSwitchedOffIsRed()
        {
            Result r = Model.Etabs().PDelta();
            Assert.Equal(new[] { "جدول", "Method", "MaxIterations", "Tolerance" }, r.Columns);
            // Method None means P-Delta is off: the row is red and the same fact is also logged.
            Assert.Equal(new[] { "warn", "P-Delta Options", "None", "1", "0.001" }, Model.Row(r, "P-Delta Options"));
            Assert.Contains("P-Delta غیرفعال است.", Model.Logged);
        }

        [Fact]
        public void RigidZonesGroupFramesAndMarkUnknownOffsets()
        {
            Result r = Model.Etabs().RigidZones();
            Assert.Equal(new[] { "", "ستون", "خودکار", "0.5", "—", "16", "همه طبقات" }, Model.Row(r, "ستون"));
            Assert.Equal(new[] { "info", "تیر", "خودکار", "0.5", "—", "12", "Story1 تا Story3" }, Model.Row(r, "تیر", "خودکار"));
            // Manual rigid zones show their end offsets, and automatic ones show "—".
            Assert.Equal(new[] { "info", "تیر", "دستی", "0", "0.25 / 0.25", "4", "Story4" }, Model.Row(r, "تیر", "دستی"));
            // The brace's rigid-zone settings are unknown, so both fields read "؟" and the row is
            // yellow.
            Assert.Equal(new[] { "caution", "مهاربند", "؟", "؟", "—", "1", "Story1" }, Model.Row(r, "مهاربند"));
        }

        [Fact]
        public void DiaphragmsByStory()
        {
            Result r = Model.Etabs().Diaphragms();
            Assert.Equal(new[] { "warn", "Story4", "—", "", "1", "1", "F4", "هیچ دیافراگمی اختصاص داده نشده" }, Model.Row(r, "Story4"));
            // Two diaphragms on one story is only informational, not an error.
            Assert.Equal(new[] { "info", "Story3", "D1 (صلب) ×1، D2 (نیمه‌صلب) ×1", "D1، D2", "2", "0", "", "چند دیافراگم در یک طبقه" }, Model.Row(r, "Story3"));
            Assert.Equal(new[] { "caution", "Story2", "D1 (صلب)", "D1", "2", "1", "F2B", "برخی سطوح بدون دیافراگم" }, Model.Row(r, "Story2"));
            Assert.Equal("✓", Model.Row(r, "Story1")[7]);
        }

        [Fact]
        public void ModalSummaryAndModes()
        {
            Result summary, modes;
            Model.Etabs().Modal(out summary, out modes);
            Assert.Equal(new[] { "", "Modal", "Eigen", "1 / 12", "6", "0.62", "مود 1: T=0.62 (72.0%)", "مود 2: T=0.55 (70.0%)",
                "مود 3: T=0.45 (68.0%)", "92.0%", "92.0%", "93.0%", "5 / 5", "✓" }, Model.Row(summary, "Modal"));
            string[] ritz = Model.Row(summary, "ModalR");
            // The Ritz case stays below 90% effective mass in one direction, so it is red.
            Assert.Equal(new[] { "warn", "Ritz", "— / —", "مجموع جرم مؤثر یک راستا < ۹۰٪" }, new[] { ritz[0], ritz[2], ritz[12], ritz[13] });
            Assert.Equal("info", Model.Row(modes, "Modal", "3")[0]);
            Assert.Equal(new[] { "caution", "Modal", "5", "0.18", "0.010", "0.140", "0.020", "0.900", "0.900", "0.780", "Y" }, Model.Row(modes, "Modal", "5"));
            Assert.Equal("", Model.Row(modes, "Modal", "6")[0]);
        }

        [Fact]
        public void EccentricityAgainstThePlanDimensions()
        {
            Result r = Model.Etabs().Eccentricity();
            // Story3 appears twice because it holds two diaphragms, and rows run from the top
            // story down.
            Assert.Equal(new[] { "Story3", "Story3", "Story2", "Story1" }, r.Rows.ConvertAll(x => x[0]).ToArray());
            // The expected numbers agree: 3 − 2.4 = 0.6, 2.5 − 2 = 0.5, and 0.6 / 6 and 0.5 / 5
            // are both 10 percent.
            Assert.Equal(new[] { "", "Story1", "D1", "3", "2.5", "2.4", "2", "0.6", "0.5", "6", "5", "10", "10" }, Model.Row(r, "Story1"));
            Assert.Equal("7.5", Model.Row(r, "Story2")[9]);       // the balcony slab widens the plan
        }

        [Fact]
        public void DriftFlagsTorsionalIrregularityInTheDominantDirection()
        {
            var checker = Model.Etabs();
            List<string> cases = checker.DefaultDriftCases();
            Assert.Equal(new[] { "EX", "EY", "EXP", "SPECX", "SPECY" }, cases);
            Result r = checker.Drift(cases, false);
            // Without both directions each of the 5 cases keeps only its dominant direction: 5 × 4
            // stories = 20 rows.
            Assert.Equal(20, r.Rows.Count);
            // 0.00725 / 0.005 = 1.45, above 1.4, so the row is red.
            Assert.Equal(new[] { "warn", "EXP", "X", "Story2", "0.00725", "0.005", "1.45", "نامنظمی پیچشی شدید (> 1.4)" }, Model.Row(r, "EXP", "X", "Story2"));
            // 0.005 / 0.004 = 1.25, above 1.2 but not 1.4, so the row is yellow.
            Assert.Equal(new[] { "caution", "EXP", "X", "Story1", "0.005", "0.004", "1.25", "نامنظمی پیچشی (> 1.2)" }, Model.Row(r, "EXP", "X", "Story1"));
            Assert.DoesNotContain(r.Rows, x => x[0] == "EX" && x[1] == "Y");

            Result both = checker.Drift(new List<string> { "EX" }, true);
            // With both directions one case gives 2 × 4 stories = 8 rows.
            Assert.Equal(8, both.Rows.Count);
            Assert.All(both.Rows, x => Assert.Equal("EX", x[0]));
            Assert.Equal("warn", Model.Row(both, "EX", "Y", "Story4")[0]);
        }

        [Fact]
        public void ShearRatioForTheDefaultPairsAndForChosenCases()
        {
            var checker = Model.Etabs();
            // DefaultShearPair reads directions that only Seismic collects, so Seismic must run
            // before it.
            checker.Seismic();                       // the seismic directions the default pairs rest on
            string x1, x2, y1, y2;
            checker.DefaultShearPair("X", out x1, out x2);
            checker.DefaultShearPair("Y", out y1, out y2);
            Assert.Equal(new[] { "SPECX", "EX", "SPECY", "EY" }, new[] { x1, x2, y1, y2 });
            Result r = checker.ShearRatio(x1, x2, y1, y2);
            Assert.Equal(new[] { "", "X", "SPECX", "98", "EX", "120", "0.8167" }, Model.Row(r, "X"));
            Assert.Equal(new[] { "", "Y", "SPECY", "80", "EY", "110", "0.7273" }, Model.Row(r, "Y"));

            r = checker.ShearRatio("EXP", "EX", "", "EY");
            Assert.Equal("1", Model.Row(r, "X")[6]);
            // An empty case name yields no shear and no ratio; the row shows "—" and is yellow.
            Assert.Equal(new[] { "caution", "Y", "", "—", "EY", "—", "—" }, Model.Row(r, "Y"));
        }

        [Fact]
        public void ErrorPaths()
        {
            var checker = Model.Etabs();
            // An empty case list is refused before ETABS is asked for anything.
            Assert.Equal("هیچ حالت باری برای دریفت انتخاب نشده است.", Assert.Throws<Exception>(() => checker.Drift(new List<string>(), false)).Message);
            // ETABS refuses a case it does not define: no drifts of the cases selected before
            Assert.Equal("انتخاب حالت بار «EX، PushY» برای نمایش ناموفق بود", Assert.Throws<Exception>(() => checker.Drift(new List<string> { "EX", "PushY" }, true)).Message);

            string file = Path.GetTempFileName();
            string text = File.ReadAllText(Path.Combine(Model.Stubs, "etabs-model.txt"));
            int from = text.IndexOf("TABLE: Load Pattern Definitions - Auto Seismic");
            // The Auto Seismic table is cut out from its heading up to the next "TABLE:" heading.
            File.WriteAllText(file, text.Remove(from, text.IndexOf("TABLE:", from + 1) - from));
            Assert.Equal("جدول الگوهای زلزله خودکار (Auto Seismic) پیدا نشد.", Assert.Throws<Exception>(() => Model.Etabs(file).Seismic()).Message);
            File.Delete(file);

            // With no model path, Helper.GetObject returns null, and Connect reports that ETABS is
            // not running.
            Environment.SetEnvironmentVariable("ETABS_MODEL", null);
            Assert.Equal("ETABS در حال اجرا پیدا نشد. ابتدا ETABS را باز کنید.", Assert.Throws<Exception>(() => new EtabsLink().Connect()).Message);
        }
    }
}
