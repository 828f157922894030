/*
 * Checks SafeChecker results on the example SAFE model that Model.Safe opens in Ton and metres.
 * Each row is compared through Model.Row as its tag, which is warn, caution or empty, followed by
 * its cells. Punching should list the columns by their governing ratio, worst first.
 * SoilAndSettlement fills a soil table for each chosen service combo and a table of
 * neighbouring-column differential settlements, judged against a limit of one over the given
 * number. The error cases cover an empty combo list, a combo the model lacks, and a model whose
 * punching table heading has been renamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EtabsChecker.Tests
{
    // the SAFE checks on the example model, through SafeLink.Connect and SafeChecker as MainForm joins them
    public class SafeCheckTests
    {
        [Fact]
        public void PunchingGivesTheGoverningRatioOfEachColumnWorstFirst()
        {
            SafeChecker checker = Model.Safe();
            Assert.Equal(6, checker.Columns.Count);
            Assert.Equal(new[] { "ULT1", "SERV1", "SERV2" }, checker.ComboList);
            Result r = checker.Punching();
            // C2 at 1.12 leads and C3 at 0.93 follows; C6 has no punching row and comes last, with
            // a dash for its ratio.
            Assert.Equal(new[] { "C2", "C3", "C5", "C4", "C1", "C6" }, r.Rows.ConvertAll(x => x[0]).ToArray());
            // A ratio above 1 is tagged warn and marked Failed, 0.93 is near enough to 1 for
            // caution, and 0.55 gets no tag.
            Assert.Equal(new[] { "warn", "C2", "6", "1", "Interior", "0.45", "1.12", "ULT1", "Failed" }, Model.Row(r, "C2"));
            Assert.Equal(new[] { "caution", "C3", "11", "1", "Interior", "0.45", "0.93", "ULT1", "OK" }, Model.Row(r, "C3"));
            Assert.Equal(new[] { "", "C1", "1", "1", "Interior", "0.45", "0.55", "ULT1", "OK" }, Model.Row(r, "C1"));
            Assert.Equal(new[] { "caution", "C6", "11", "9", "", "", "—", "", "در جدول پانچ نیست" }, Model.Row(r, "C6"));
        }

        [Fact]
        public void SoilPressureAndSettlementForTheChosenServiceCombos()
        {
            Result soil, diff;
            // 500 is the denominator of the allowed differential settlement, so the limit here is
            // 1/500.
            Model.Safe().SoilAndSettlement(new List<string> { "SERV1", "SERV2" }, 500, s => { }, out soil, out diff);
            Assert.Equal(2, soil.Rows.Count);
            Assert.Equal(new[] { "", "SERV1", "1,180.0", "118", "9.998", "14", "C5  (X=6 , Y=9)", "0.025", "C6  (X=11 , Y=9)", "0.006", "1  (X=0 , Y=0)", "OK" },
                Model.Row(soil, "SERV1"));
            string[] serv2 = Model.Row(soil, "SERV2");
            // SERV2's minimum pressure is negative at point 3, so that row is tagged caution and
            // notes uplift.
            Assert.Equal(new[] { "caution", "-0.001", "3  (X=12 , Y=10)", "بلند شدن (uplift) | کشش در خاک" }, new[] { serv2[0], serv2[9], serv2[10], serv2[11] });
        }

        [Fact]
        public void DifferentialSettlementOfNeighbouringColumnsAgainstTheLimit()
        {
            Result soil, diff;
            Model.Safe().SoilAndSettlement(new List<string> { "SERV1", "SERV2" }, 500, s => { }, out soil, out diff);
            Assert.Equal(7, diff.Rows.Count);        // neighbours on the 2 x 3 grid, no diagonals
            // Worked case: C4 and C5 are 5 apart and settle 0.009 and 0.024, a difference of
            // 0.015. 5 / 0.015 ≈ 333, and 1/333 exceeds 1/500, so the pair is tagged warn.
            Assert.Equal(new[] { "warn", "C4", "C5", "5", "0.009", "0.024", "0.015", "1/333", "SERV1", "بیش از حد مجاز 1/500" }, Model.Row(diff, "C4", "C5"));
            // C3–C6 gives 8 / 0.014 ≈ 571, within 1/500 but close, so caution. C1–C2 gives 5 /
            // 0.002 = 2,500 and passes.
            Assert.Equal(new[] { "caution", "C3", "C6", "8", "0.011", "0.025", "0.014", "1/571", "SERV1", "نزدیک به حد مجاز" }, Model.Row(diff, "C3", "C6"));
            Assert.Equal(new[] { "", "C1", "C2", "5", "0.01", "0.012", "0.002", "1/2,500", "SERV1", "OK" }, Model.Row(diff, "C1", "C2"));

            // With SERV2 alone and a limit of 1/200, C4–C5 gives 5 / 0.012 ≈ 417, which passes.
            Model.Safe().SoilAndSettlement(new List<string> { "SERV2" }, 200, s => { }, out soil, out diff);
            Assert.Equal(new[] { "", "C4", "C5", "5", "0.007", "0.019", "0.012", "1/417", "SERV2", "OK" }, Model.Row(diff, "C4", "C5"));
        }

        [Fact]
        public void ErrorPaths()
        {
            Result soil, diff;
            // An empty combo list is rejected before any results are read.
            Assert.Equal("هیچ ترکیب باری انتخاب نشده است.",
                Assert.Throws<Exception>(() => Model.Safe().SoilAndSettlement(new List<string>(), 500, s => { }, out soil, out diff)).Message);
            // SAFE refuses a combo it does not define: no results of the combos selected before
            Assert.Equal("انتخاب ترکیب بار «SERV2، SERV3» برای نمایش ناموفق بود",
                Assert.Throws<Exception>(() => Model.Safe().SoilAndSettlement(new List<string> { "SERV2", "SERV3" }, 500, s => { }, out soil, out diff)).Message);

            // Copies the model with the punching table's heading renamed, so that table cannot be
            // found while the rest still loads.
            string file = Path.GetTempFileName();
            string text = File.ReadAllText(Path.Combine(Model.Stubs, "safe-model.txt"));
            File.WriteAllText(file, text.Replace("TABLE: Concrete Slab Design - Punching Shear Data", "TABLE: Slab Strip Data"));
            Environment.SetEnvironmentVariable("SAFE_MODEL", file);
            var link = new SafeLink();
            link.Connect();
            var checker = new SafeChecker(link, s => { });
            checker.Collect(s => { });
            // Punching fails with a message starting as expected, while Collect has still filled
            // the column list.
            Assert.StartsWith("جدول برش پانچ پیدا نشد.", Assert.Throws<Exception>(() => checker.Punching()).Message);
            Assert.Equal(6, checker.Columns.Count);     // C1..C6 still come from the column objects
            File.Delete(file);
        }
    }
}
