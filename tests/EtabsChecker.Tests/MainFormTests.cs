/*
 * Drives MainForm without showing it: Open runs its Load handler by reflection, and the tests then
 * call private handlers and read private controls by name through Model. The tests check that the
 * chosen units are applied to the ETABS and SAFE links and then restored. They check how a drift
 * result feeds the sidebar badges, overview cards and summary line, and how the search box and the
 * warnings-only box hide grid rows. They also check that the theme choice survives into a fresh
 * AppDomain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace EtabsChecker.Tests
{
    // MainForm's own parts, from just behind the licence gate
    public class MainFormTests
    {
        /// <summary>
        /// Calling MainForm_Load directly builds the controls a shown form would build on load,
        /// which every test here relies on.
        /// </summary>
        internal static MainForm Open()
        {
            var form = new MainForm();
            Model.Call(form, "MainForm_Load", form, EventArgs.Empty);
            return form;
        }

        /// <summary>
        /// ShowResult takes the DataGridView itself, so the grid is first looked up by its field
        /// name.
        /// </summary>
        internal static void Show(MainForm form, string grid, Result result)
        {
            Model.Call(form, "ShowResult", Model.Field<DataGridView>(form, grid), result);
        }

        [Fact]
        public void ChecksAreReadInTheChosenUnitsAndTheProgramsOwnAreRestored()
        {
            using (MainForm form = Open())
            {
                // The link reads the model named in ETABS_MODEL, so the variable has to be set
                // before Connect.
                Environment.SetEnvironmentVariable("ETABS_MODEL", Path.Combine(Model.Stubs, "etabs-model.txt"));
                var etabs = Model.Field<EtabsLink>(form, "etabs");
                etabs.Connect();
                // Index 2 gives kN_m_C while a check runs; EndUnits must bring back Ton_m_C, the
                // units the model had before.
                Model.Field<ComboBox>(form, "cmbUnits").SelectedIndex = 2;
                Model.Call(form, "BeginUnits");
                Assert.Equal(ETABSv1.eUnits.kN_m_C, etabs.GetUnits());
                Model.Call(form, "EndUnits");
                Assert.Equal(ETABSv1.eUnits.Ton_m_C, etabs.GetUnits());

                Environment.SetEnvironmentVariable("SAFE_MODEL", Path.Combine(Model.Stubs, "safe-model.txt"));
                // Switching to SAFE mode first makes the same combo index work on the SAFE link,
                // where index 4 gives kgf_cm_C and units come back as int.
                Model.Call(form, "btnModeSafe_Click", form, EventArgs.Empty);
                var safe = Model.Field<SafeLink>(form, "safe");
                safe.Connect();
                Model.Field<ComboBox>(form, "cmbUnits").SelectedIndex = 4;
                Model.Call(form, "BeginUnits");
                Assert.Equal((int)SAFEv1.eUnits.kgf_cm_C, safe.GetUnits());
                Model.Call(form, "EndUnits");
                Assert.Equal((int)SAFEv1.eUnits.Ton_m_C, safe.GetUnits());
            }
        }

        [Fact]
        public void ModeSidebarBadgesCardsAndSegments()
        {
            using (MainForm form = Open())
            {
                var nav = Model.Field<FlowLayoutPanel>(form, "flpNav");
                // Twelve sidebar entries in ETABS mode; switching to SAFE below leaves four.
                Assert.Equal(12, nav.Controls.Count);
                // One EXP drift result with one red and one yellow row should mark the third nav
                // entry and the second card. It should also make the summary counts 1, 0, 0 and 9,
                // ten sections in all.
                Show(form, "dgvDrift", Model.Etabs().Drift(new List<string> { "EXP" }, false));
                var drift = (NavButton)nav.Controls[2];
                Assert.Equal("دریفت طبقات", drift.Text);
                Assert.True(drift.HasData);
                Assert.Equal(new[] { 1, 1 }, new[] { drift.Red, drift.Yellow });
                var card = (StatCard)Model.Field<FlowLayoutPanel>(form, "flpCards").Controls[1];
                Assert.Equal(new[] { 1, 1 }, new[] { card.Red, card.Yellow });
                Assert.Equal("1 بخش نیاز به بررسی      0 بخش قابل توجه      0 بخش بدون مورد      9 بخش اجرا نشده",
                    Model.Field<Label>(form, "lblOverviewSummary").Text);

                // Clicking the card selects the matching nav button and opens tpDrift in tabMain.
                Model.Call(form, "Card_Click", card, EventArgs.Empty);
                Assert.True(drift.Selected);
                Assert.Same(Model.Field<TabPage>(form, "tpDrift"), Model.Field<ViewHost>(form, "tabMain").SelectedTab);

                var mods = Model.Field<ViewHost>(form, "tabMods");
                // The segment buttons are the last child of tabMods' parent; clicking the second
                // selects tpModsEl, toggles it on and toggles the first off.
                var segments = mods.Parent.Controls[mods.Parent.Controls.Count - 1].Controls;
                Model.Call(form, "Segment_Click", segments[1], EventArgs.Empty);
                Assert.Same(Model.Field<TabPage>(form, "tpModsEl"), mods.SelectedTab);
                Assert.True(((ModernButton)segments[1]).Toggled);
                Assert.False(((ModernButton)segments[0]).Toggled);

                // SAFE mode rebuilds the sidebar with four entries, moves the mode toggle and
                // relabels the connect button.
                Model.Call(form, "btnModeSafe_Click", form, EventArgs.Empty);
                Assert.Equal(4, nav.Controls.Count);
                Assert.True(Model.Field<ModernButton>(form, "btnModeSafe").Toggled);
                Assert.False(Model.Field<ModernButton>(form, "btnModeEtabs").Toggled);
                Assert.Equal("اتصال به SAFE", Model.Field<ModernButton>(form, "btnConnect").Text);
            }
        }

        [Fact]
        public void SearchAndOnlyRowsWithAWarningFilterTheTable()
        {
            using (MainForm form = Open())
            {
                Show(form, "dgvDrift", Model.Etabs().Drift(new List<string> { "EXP" }, false));
                var nav = Model.Field<FlowLayoutPanel>(form, "flpNav");
                // Selects the drift entry as a user would, so the filters below apply to dgvDrift.
                Model.Call(form, "Nav_Click", nav.Controls[2], EventArgs.Empty);
                var grid = Model.Field<DataGridView>(form, "dgvDrift");
                Func<int> visible = () => { int n = 0; foreach (DataGridViewRow row in grid.Rows) if (row.Visible) n++; return n; };
                // All four drift rows show at first. Issues-only keeps the two rows with a tag,
                // and adding the search text narrows them to one.
                Assert.Equal(4, visible());
                Model.Field<CheckBox>(form, "chkIssuesOnly").Checked = true;
                Assert.Equal(2, visible());
                Model.Field<TextBox>(form, "txtSearch").Text = "story2";
                Assert.Equal(1, visible());
                Model.Field<CheckBox>(form, "chkIssuesOnly").Checked = false;
                // Clearing issues-only and searching a text shared by every row brings all four
                // back, so neither filter leaves rows hidden.
                Model.Field<TextBox>(form, "txtSearch").Text = "Story";
                Assert.Equal(4, visible());
            }
        }

        /// <summary>
        /// Runs inside the second AppDomain, where Theme's static state starts fresh, and hands
        /// Dark back to the caller through SetData.
        /// </summary>
        static void ReadTheme() { AppDomain.CurrentDomain.SetData("dark", Theme.Dark); }

        [Fact]
        public void TheChosenThemeHoldsAtTheNextStart()
        {
            bool was = Theme.Dark;
            try
            {
                using (MainForm form = Open())
                {
                    Model.Call(form, "btnTheme_Click", form, EventArgs.Empty);
                    Assert.Equal(!was, Theme.Dark);
                    Assert.Equal(was ? "حالت تیره" : "حالت روشن", Model.Field<ModernButton>(form, "btnTheme").Text);
                }
                // A new AppDomain with the same setup loads Theme anew, as the next program start
                // would.
                AppDomain next = AppDomain.CreateDomain("next start", null, AppDomain.CurrentDomain.SetupInformation);
                next.DoCallBack(ReadTheme);
                Assert.Equal(!was, (bool)next.GetData("dark"));
                AppDomain.Unload(next);
            }
            finally
            {
                // Restores, reapplies and saves the starting theme even when an assertion fails,
                // so later runs begin from it.
                Theme.Dark = was;
                Theme.SetPalette();
                Theme.Save();
            }
        }
    }
}
