using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace EtabsChecker.Tests
{
    // the results leave the program as an Excel workbook and as a printed report
    public class ExportReportTests
    {
        [Fact]
        public void ExportWritesOneSheetPerTableWithNumbersAndRowColours()
        {
            Checker checker = Model.Etabs();
            const string longName = "ضرایب اصلاح سختی در سطح المان، گروه‌بندی‌شده بر اساس مقطع";
            Result modalSummary, modalModes;
            checker.Modal(out modalSummary, out modalModes);
            var sheets = new List<KeyValuePair<string, Result>>
            {
                new KeyValuePair<string, Result>("دریفت", checker.Drift(new List<string> { "EXP" }, false)),
                new KeyValuePair<string, Result>("ناحیه صلب", checker.RigidZones()),
                new KeyValuePair<string, Result>(longName, checker.RigidZones()),
                new KeyValuePair<string, Result>("مودال-خلاصه", modalSummary),
            };
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            ExcelExport.Save(path, sheets);
            using (var wb = new XLWorkbook(path))
            {
                // Excel limits sheet names to 31 characters, so the long name is cut to that
                // length.
                Assert.Equal(new[] { "دریفت", "ناحیه صلب", longName.Substring(0, 31), "مودال-خلاصه" }, wb.Worksheets.Select(w => w.Name).ToArray());
                IXLWorksheet drift = wb.Worksheet("دریفت");
                Assert.True(drift.Cell(1, 1).Style.Font.Bold);
                Assert.Equal("حالت بار", drift.Cell(1, 1).GetString());
                // Row 1 is the header, and rows run Story4 to Story1, so row 4 is Story2. Numeric
                // text is written as a number.
                IXLCell ratio = drift.Cell(4, 6);                         // EXP X Story2, red
                Assert.Equal(XLDataType.Number, ratio.DataType);
                Assert.Equal(1.45, ratio.GetDouble());
                // Red fill marks a warn row, and yellow fill on row 5 (Story1, 1.25) marks a
                // caution row.
                Assert.Equal(XLColor.FromArgb(248, 215, 218), ratio.Style.Fill.BackgroundColor);
                Assert.Equal(XLColor.FromArgb(255, 243, 205), drift.Cell(5, 1).Style.Fill.BackgroundColor);
                IXLWorksheet rigid = wb.Worksheet("ناحیه صلب");
                // "—" is not a number and stays text.
                Assert.Equal(XLDataType.Text, rigid.Cell(2, 4).DataType);
                Assert.Equal("—", rigid.Cell(2, 4).GetString());
                // Blue fill marks an info row.
                Assert.Equal(XLColor.FromArgb(227, 240, 255), rigid.Cell(3, 1).Style.Fill.BackgroundColor);
                Assert.Equal("1 / 12", wb.Worksheet("مودال-خلاصه").Cell(2, 3).GetString());   // Modal's mode counts stay text
            }
            File.Delete(path);
        }

        [Fact]
        public void ReportComposedByMainFormIsLaidOutIntoPagesAndPrinted()
        {
            using (MainForm form = MainFormTests.Open())
            {
                Environment.SetEnvironmentVariable("ETABS_MODEL", Path.Combine(Model.Stubs, "etabs-model.txt"));
                Model.Field<EtabsLink>(form, "etabs").Connect();
                var checker = Model.Field<Checker>(form, "checker");
                checker.Collect(s => { });
                MainFormTests.Show(form, "dgvSeis", checker.Seismic());
                MainFormTests.Show(form, "dgvDrift", checker.Drift(checker.DefaultDriftCases(), true));
                // The second element receives the method's out result after the reflected call.
                object[] args = { "1405/09/19", null };
                object sections = Model.Call(form, "EtabsSections", args);
                var info = (Result)args[1];
                var blocks = (List<ReportBlock>)Model.Call(typeof(MainForm), "ComposeReport", "گزارش بررسی مدل ETABS", info, sections, true, true, true);

                // Only Seismic and Drift were shown, so the remaining checks appear in the summary
                // as not run.
                Assert.Equal(new[] { 0, 1, 4, 1, 4, 1, 4, 5, 1, 3, 4, 1, 3, 4 }, blocks.Select(b => b.Kind).ToArray());
                Assert.Equal("گزارش بررسی مدل ETABS", blocks[0].Text);
                Assert.Equal(new[] { "", "تعداد طبقات", "4" }, Model.Row(blocks[2].Data, "تعداد طبقات"));
                Result summary = blocks[4].Data;
                Assert.Equal(new[] { "warn", "2", "دریفت حداکثر و متوسط طبقات", "21", "1", "نیاز به بررسی" }, Model.Row(summary, "2"));
                Assert.Equal(new[] { "", "3", "خروج از مرکزیت طبقات", "—", "—", "اجرا نشده" }, Model.Row(summary, "3"));
                Assert.Equal("2. دریفت حداکثر و متوسط طبقات", blocks[11].Text);
                // Both directions: 5 cases × 2 directions × 4 stories = 40 rows.
                Assert.Equal(40, blocks[13].Data.Rows.Count);

                var printer = new ReportPrinter();
                printer.SetContent(blocks, "گزارش بررسی مدل ETABS", "etabs-model.txt", "1405/09/19");
                int pages = printer.Prepare();
                Assert.True(pages >= 3);
                var laid = Model.Field<IList>(printer, "pages").Cast<List<PrintItem>>().ToList();
                // The drift table runs past one page, and its continuation is titled with
                // "(ادامه)".
                int page = laid.FindIndex(p => p.Any(it => it.Text == "2. دریفت حداکثر و متوسط طبقات (ادامه)"));
                Assert.True(page > 0);
                Assert.Contains(laid[page], it => it.Text == "نسبت حداکثر/متوسط");   // the header again

                var preview = new PreviewPrintController();
                printer.Document.PrintController = preview;
                printer.Document.Print();
                // The preview must render exactly as many pages as Prepare laid out.
                Assert.Equal(pages, preview.GetPreviewPageInfo().Length);
            }
        }
    }
}
