/*
 * Drives the main window: it connects to ETABS or SAFE through EtabsLink or SafeLink, runs Checker
 * or SafeChecker checks with the model's units switched for the duration, and shows each Result in
 * a grid whose Tag keeps that Result. Those grid tags are the shared state: Excel export, the
 * printed report, sidebar badges, overview cards and row filtering all read grid.Tag, and a null
 * Tag means the section has not run. The safeMode flag picks the link, navigation list, tab host
 * and report sections. Actions that touch a model run inside ExecuteLicensedAsync, and Progress
 * pumps window messages between their steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ETABSv1;
using System.Drawing.Printing;

namespace EtabsChecker
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// ETABS connection; the constructor hands it to Checker, and its IsConnected gates
        /// reading, drift and shear.
        /// </summary>
        EtabsLink etabs = new EtabsLink();
        Checker checker;
        /// <summary>
        /// Units the ETABS model had before BeginUnits switched them; EndUnits restores from here,
        /// so Begin/End calls must not nest or the first saved value is overwritten.
        /// </summary>
        ETABSv1.eUnits savedUnits;

        SafeLink safe = new SafeLink();
        SafeChecker safeChecker;
        ReportPrinter printer;
        /// <summary>
        /// False for ETABS, true for SAFE; it is assigned only in cmbProgram_SelectedIndexChanged
        /// and read by most actions to pick link, grids and navigation.
        /// </summary>
        bool safeMode;
        /// <summary>
        /// SAFE counterpart of savedUnits, kept as a plain int because SafeLink takes and returns
        /// int unit codes.
        /// </summary>
        int savedSafeUnits;
        /// <summary>
        /// Unit code in which SafeChecker last collected data, or -1 when nothing has been read
        /// since the last SAFE connect; btnSoil_Click refuses to run at -1 and collects again when
        /// the current code differs.
        /// </summary>
        int safeReadUnits = -1;
        /// <summary>
        /// Model names shown in the header and written into reports, one per mode, so switching
        /// modes keeps each connection's name.
        /// </summary>
        string etabsModel = "متصل نیست";
        string safeModel = "متصل نیست";
        /// <summary>
        /// Report item keys the user unchecked in the options dialog, kept for the form's lifetime
        /// so the next print starts with the same choices. Keys are "#info", "#summary", "#legend"
        /// or a section title plus "|" plus a caption.
        /// </summary>
        HashSet<string> reportExcluded = new HashSet<string>();

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox cmbProgram;
        private ModernButton btnConnect;
        private System.Windows.Forms.Label lblUnit;
        private System.Windows.Forms.ComboBox cmbUnits;
        private System.Windows.Forms.Label lblModel;
        private ModernButton btnRead;
        private ModernButton btnExport;
        private ModernButton btnPrint;
        private ModernButton btnPageSetup;
        private System.Windows.Forms.FlowLayoutPanel flpHeaderStart;
        private System.Windows.Forms.FlowLayoutPanel flpHeaderEnd;
        private System.Windows.Forms.Panel pnlHeader;
        private System.Windows.Forms.Label lblBrand;
        private System.Windows.Forms.Label lblBrandSub;
        private ModernButton btnModeEtabs;
        private ModernButton btnModeSafe;
        private System.Windows.Forms.FlowLayoutPanel flpMode;
        private System.Windows.Forms.Label lblNavHeader;
        private System.Windows.Forms.FlowLayoutPanel flpNav;
        private ModernButton btnTheme;
        private System.Windows.Forms.Panel pnlSidebar;
        private System.Windows.Forms.DataGridView dgvSeis;
        private System.Windows.Forms.Label lblNoteSeis;
        private System.Windows.Forms.TabPage tpSeis;
        private System.Windows.Forms.DataGridView dgvDrift;
        private System.Windows.Forms.Label lblNoteDrift;
        private System.Windows.Forms.ListBox lstDriftCases;
        private System.Windows.Forms.CheckBox chkBothDirs;
        private ModernButton btnDrift;
        private System.Windows.Forms.Label lblDriftCases;
        private System.Windows.Forms.Panel pnlDriftSide;
        private System.Windows.Forms.TabPage tpDrift;
        private System.Windows.Forms.DataGridView dgvEcc;
        private System.Windows.Forms.Label lblNoteEcc;
        private System.Windows.Forms.TabPage tpEcc;
        private System.Windows.Forms.DataGridView dgvGrav;
        private System.Windows.Forms.Label lblNoteGrav;
        private System.Windows.Forms.TabPage tpGrav;
        private System.Windows.Forms.DataGridView dgvUnl;
        private System.Windows.Forms.Label lblNoteUnl;
        private System.Windows.Forms.TabPage tpUnl;
        private System.Windows.Forms.DataGridView dgvShear;
        private System.Windows.Forms.Label lblNoteShear;
        private System.Windows.Forms.Label lblX1;
        private System.Windows.Forms.ComboBox cmbX1;
        private System.Windows.Forms.Label lblX2;
        private System.Windows.Forms.ComboBox cmbX2;
        private ModernButton btnShear;
        private System.Windows.Forms.Label lblY1;
        private System.Windows.Forms.ComboBox cmbY1;
        private System.Windows.Forms.Label lblY2;
        private System.Windows.Forms.ComboBox cmbY2;
        private System.Windows.Forms.FlowLayoutPanel flpShearY;
        private System.Windows.Forms.FlowLayoutPanel flpShearX;
        private System.Windows.Forms.TabPage tpShear;
        private System.Windows.Forms.DataGridView dgvModsSec;
        private System.Windows.Forms.DataGridView dgvModsEl;
        private System.Windows.Forms.TabPage tpModsSec;
        private System.Windows.Forms.TabPage tpModsEl;
        private ViewHost tabMods;
        private System.Windows.Forms.Label lblNoteMods;
        private System.Windows.Forms.TabPage tpMods;
        private System.Windows.Forms.DataGridView dgvCombo;
        private System.Windows.Forms.Label lblNoteCombo;
        private System.Windows.Forms.TabPage tpCombo;
        private System.Windows.Forms.DataGridView dgvModalSum;
        private System.Windows.Forms.DataGridView dgvModalModes;
        private System.Windows.Forms.TabPage tpModalSum;
        private System.Windows.Forms.TabPage tpModalModes;
        private ViewHost tabModal;
        private System.Windows.Forms.Label lblNoteModal;
        private System.Windows.Forms.TabPage tpModal;
        private System.Windows.Forms.DataGridView dgvPDelta;
        private System.Windows.Forms.DataGridView dgvDiaph;
        private System.Windows.Forms.DataGridView dgvRigid;
        private System.Windows.Forms.TabPage tpPDelta;
        private System.Windows.Forms.TabPage tpDiaph;
        private System.Windows.Forms.TabPage tpRigid;
        private ViewHost tabSettings;
        private System.Windows.Forms.Label lblNoteSettings;
        private System.Windows.Forms.TabPage tpSettings;
        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.TabPage tpLog;
        private ViewHost tabMain;
        private System.Windows.Forms.DataGridView dgvPunch;
        private System.Windows.Forms.Label lblNotePunch;
        private System.Windows.Forms.TabPage tpPunch;
        private System.Windows.Forms.DataGridView dgvSoil;
        private System.Windows.Forms.DataGridView dgvDiff;
        private System.Windows.Forms.TabPage tpSoilSum;
        private System.Windows.Forms.TabPage tpDiff;
        private ViewHost tabSoil;
        private System.Windows.Forms.Label lblNoteSoil;
        private System.Windows.Forms.CheckedListBox clbCombos;
        private System.Windows.Forms.Label lblSoilCombos;
        private System.Windows.Forms.Label lblLimit;
        private System.Windows.Forms.TextBox txtLimit;
        private System.Windows.Forms.FlowLayoutPanel flpLimit;
        private ModernButton btnSoil;
        private System.Windows.Forms.Panel pnlSoilSide;
        private System.Windows.Forms.TabPage tpSoil;
        private System.Windows.Forms.TextBox txtSafeLog;
        private System.Windows.Forms.TabPage tpSafeLog;
        private ViewHost tabSafe;
        private System.Windows.Forms.Label lblSectionTitle;
        private System.Windows.Forms.Label lblSectionNote;
        private System.Windows.Forms.TextBox txtSearch;
        private System.Windows.Forms.CheckBox chkIssuesOnly;
        private System.Windows.Forms.FlowLayoutPanel flpTools;
        private System.Windows.Forms.Panel pnlSectionHead;
        private System.Windows.Forms.Label lblOverviewSummary;
        /// <summary>
        /// Cancelled when the form starts closing; its token goes to every license check and logout
        /// so pending requests end with the window.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource
            licenseCancellation = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// Null when the form is built with the parameterless constructor; UpdateLicenseControls
        /// then keeps model actions disabled and ExecuteLicensedAsync reports that login is needed.
        /// </summary>
        private Licensing.WelnelorLicense licenseClient;
        private System.Windows.Forms.Timer licenseTimer;
        private System.Windows.Forms.ToolStripStatusLabel licenseLabel;
        /// <summary>
        /// licenseOperation, checkingLicense and showingLicense block one another: each license
        /// entry point returns early while any of them is set. licenseCalculating is set only while
        /// the operation delegate runs, and FormClosing cancels the close while it is true.
        /// </summary>
        private bool licenseOperation;
        private bool licenseCalculating;
        private bool checkingLicense;
        private bool showingLicense;
        private System.Windows.Forms.FlowLayoutPanel flpCards;
        private System.Windows.Forms.Panel pnlOverview;
        private System.Windows.Forms.Panel pnlContent;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.ToolStripProgressBar tspBusy;
        private System.Windows.Forms.StatusStrip statusStrip;

        /// <summary>
        /// Builds the controls and gives both checkers the Log method as their message callback;
        /// the licensed constructor chains to this one through this().
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            Icon = AppIcon.Create();
            checker = new Checker(etabs, Log);
            safeChecker = new SafeChecker(safe, Log);
        }

        /// <summary>
        /// Order matters: InitUi fills the navigation lists before setting cmbProgram.SelectedIndex
        /// fires cmbProgram_SelectedIndexChanged, which navigates to CurrentNavList[0]; cmbUnits is
        /// set first so that handler sees a unit selection.
        /// </summary>
        void MainForm_Load(object sender, EventArgs e)
        {
            InitUi();
            cmbUnits.SelectedIndex = 0;
            cmbProgram.SelectedIndex = 0;
            // Nothing is connected yet, so reading stays off until a connect succeeds;
            // UpdateLicenseControls then applies the license state on top.
            btnRead.Enabled = false;
            UpdateLicenseControls();
        }

        /// <summary>
        /// Every message goes to both log boxes, so the messages tab of either mode shows the full
        /// history whichever mode produced it.
        /// </summary>
        void Log(string msg)
        {
            txtLog.AppendText(msg + Environment.NewLine);
            txtSafeLog.AppendText(msg + Environment.NewLine);
        }

        /// <summary>
        /// Status update passed as the progress callback to long synchronous work. Inside a
        /// licensed operation the lease check runs both before and after DoEvents, so
        /// ThrowIfNoLease gets a chance to stop the work at each step; clicks handled by DoEvents
        /// that reach ExecuteLicensedAsync return early because licenseOperation is set.
        /// </summary>
        void Progress(string msg)
        {
            if (licenseOperation) licenseClient.ThrowIfNoLease();
            lblStatus.Text = msg;
            // The strip is repainted at once because the caller keeps the UI thread busy until the
            // whole read ends.
            statusStrip.Refresh();
            Application.DoEvents();
            if (licenseOperation) licenseClient.ThrowIfNoLease();
        }

        // ---------- واحدها ----------
        int UnitCode()
        {
            // Maps the unit combo index to an eUnits code; the cases follow the item order set in
            // InitializeComponent, so reordering items requires changing this switch. Index 0 and
            // no selection (-1) both fall to kgf_m_C; index 3, "N - mm", gives N_mm_C.
            switch (cmbUnits.SelectedIndex)
            {
                case 1: return (int)eUnits.Ton_m_C;
                case 2: return (int)eUnits.kN_m_C;
                case 3: return (int)eUnits.N_mm_C;
                case 4: return (int)eUnits.kgf_cm_C;
                default: return (int)eUnits.kgf_m_C;
            }
        }

        /// <summary>
        /// Same choice typed for the ETABS API; the cast holds because UnitCode returns eUnits
        /// values.
        /// </summary>
        eUnits SelectedUnits() { return (eUnits)UnitCode(); }

        /// <summary>
        /// Splits the unit text at '-' into display names: "kN - m" gives force "kN" and length
        /// "m". Text without a dash becomes the force and leaves length empty.
        /// </summary>
        void UnitNames(out string force, out string length)
        {
            string[] parts = cmbUnits.Text.Split('-');
            force = parts[0].Trim();
            length = parts.Length > 1 ? parts[1].Trim() : "";
        }

        /// <summary>
        /// Switches the connected model to the chosen units and remembers the previous ones. Call
        /// it once before reading and pair it with EndUnits in a finally; safeMode cannot change in
        /// between during a licensed operation because the mode controls are disabled then.
        /// </summary>
        void BeginUnits()
        {
            if (safeMode)
            {
                savedSafeUnits = safe.GetUnits();
                safe.SetUnits(UnitCode());
                return;
            }
            savedUnits = etabs.GetUnits();
            etabs.SetUnits(SelectedUnits());
        }

        /// <summary>
        /// Restores the units saved by BeginUnits for the same mode. Errors are swallowed so a
        /// failed restore inside a finally block cannot replace an exception that is already
        /// propagating.
        /// </summary>
        void EndUnits()
        {
            try
            {
                if (safeMode) safe.SetUnits(savedSafeUnits);
                else etabs.SetUnits(savedUnits);
            }
            catch { }
        }

        // ---------- نمایش نتایج ----------
        void ShowResult(DataGridView grid, Result res)
        {
            // Rebuilds the grid from a Result: old rows and columns go, one text column per Result
            // column is added, and each row keeps its tag string in Row.Tag so filtering and theme
            // changes can find it later. res.Tags must hold one entry per row.
            grid.SuspendLayout();
            grid.Rows.Clear();
            grid.Columns.Clear();
            for (int i = 0; i < res.Columns.Count; i++)
            {
                DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
                column.HeaderText = res.Columns[i];
                column.Name = "c" + i;
                // Sorting is off so rows keep the order the Result gives them.
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
                column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                grid.Columns.Add(column);
            }
            for (int r = 0; r < res.Rows.Count; r++)
            {
                int index = grid.Rows.Add(res.Rows[r]);
                grid.Rows[index].Tag = res.Tags[r];
                // Rows with an empty tag keep the default background; any other tag gets the
                // theme's color for it.
                if (res.Tags[r] != "")
                    grid.Rows[index].DefaultCellStyle.BackColor = Theme.TagBack(res.Tags[r]);
            }
            // Columns size to their content, then anything wider than 500 px is capped so one long
            // cell cannot push the rest off screen.
            grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            foreach (DataGridViewColumn column in grid.Columns)
                if (column.Width > 500) column.Width = 500;
            // Storing the Result in grid.Tag is what marks the section as having data for badges,
            // export and printing.
            grid.Tag = res;
            grid.ResumeLayout();
            // Reapplies the current search filter and refreshes the badge counts.
            OnResultShown(grid);
        }

        /// <summary>
        /// Runs one check and shows its Result. License exceptions are rethrown so they never
        /// appear as an error row; any other exception becomes an error Result in this grid plus a
        /// log entry, so one failing check does not stop the checks after it.
        /// </summary>
        void Run(DataGridView grid, string title, Func<Result> check)
        {
            try
            {
                if (licenseClient == null) throw new Licensing.LicenseException("ابتدا وارد حساب سایت شوید.");
                // The lease check runs on both sides of the check, so a result is shown only if
                // the check after it also passes.
                licenseClient.ThrowIfNoLease();
                Result result = check();
                licenseClient.ThrowIfNoLease();
                ShowResult(grid, result);
            }
            catch (Licensing.LicenseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ShowResult(grid, Result.Error(ex.Message));
                Log("[" + title + "] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // ---------- ETABS ----------
        async void btnConnect_Click(object sender, EventArgs e)
        {
            // Connects to the program of the current mode inside a licensed operation. Connection
            // errors are shown here with ShowError rather than by the license message box.
            await ExecuteLicensedAsync(() =>
            {
                try
                {
                    string model = safeMode ? safe.Connect() : etabs.Connect();
                    // An empty name from Connect is replaced by a placeholder label for a model
                    // without a file name.
                    if (string.IsNullOrEmpty(model)) model = "مدل ذخیره\u200Cنشده";
                    if (safeMode)
                    {
                        safeModel = model;
                        // A new SAFE connection invalidates earlier reads; -1 forces a fresh read
                        // before the soil calculation.
                        safeReadUnits = -1;
                    }
                    else etabsModel = model;
                    SetModelStatus();
                    btnRead.Enabled = true;
                    Progress("متصل شد. «خواندن همه اطلاعات» را بزنید.");
                }
                catch (Exception ex)
                {
                    ShowError("اتصال", ex.Message);
                }
            });
        }

        /// <summary>
        /// Reads the whole ETABS model in a fixed order: collect data, run the model-definition
        /// checks, fill the case pickers, then run the analysis-dependent checks only if at least
        /// one load case finished. SAFE mode hands off to ReadSafe, and everything runs between
        /// BeginUnits and EndUnits.
        /// </summary>
        async void btnRead_Click(object sender, EventArgs e)
        {
            await ExecuteLicensedAsync(() =>
            {
                if (safeMode) { ReadSafe(); return; }
                if (!etabs.IsConnected) return;
                SetBusy(true);
                btnRead.Enabled = false;
                try
                {
                    BeginUnits();
                    try
                    {
                        // Collect must come first; every check below reads what it gathered, and
                        // Cases and Finished drive the pickers.
                        checker.Collect(Progress);
                        if (checker.Finished.Count == 0)
                            Log("مدل تحلیل نشده است؛ بخش\u200Cهای دریفت، مودال، خروج از مرکزیت و برش پایه خالی می\u200Cمانند.");
                        Progress("ضرایب زلزله…");
                        Run(dgvSeis, "seis", checker.Seismic);
                        Progress("بارهای ثقلی…");
                        Run(dgvGrav, "grav", checker.GravityLoads);
                        Run(dgvUnl, "unl", checker.UnloadedAreas);
                        Progress("ضرایب اصلاح سختی…");
                        // Modifiers returns two Results, so it gets its own try instead of Run; on
                        // failure both grids show the error.
                        try
                        {
                            Result bySection, byElement;
                            checker.Modifiers(out bySection, out byElement);
                            ShowResult(dgvModsSec, bySection);
                            ShowResult(dgvModsEl, byElement);
                        }
                        catch (Exception ex)
                        {
                            ShowResult(dgvModsSec, Result.Error(ex.Message));
                            ShowResult(dgvModsEl, Result.Error(ex.Message));
                            Log("[mods] " + ex.Message);
                        }
                        Progress("ترکیبات طراحی…");
                        Run(dgvCombo, "combo", checker.DesignCombos);
                        Progress("تنظیمات تحلیل…");
                        Run(dgvPDelta, "pdelta", checker.PDelta);
                        Run(dgvRigid, "rigid", checker.RigidZones);
                        Run(dgvDiaph, "diaph", checker.Diaphragms);

                        // Load cases in checker.Cases order that also appear in checker.Finished;
                        // Cases {Dead, EX, EY} with Finished {EX} give {EX}.
                        List<string> analyzed = new List<string>();
                        foreach (string loadCase in checker.Cases)
                            if (checker.Finished.Contains(loadCase)) analyzed.Add(loadCase);
                        lstDriftCases.Items.Clear();
                        foreach (ComboBox combo in new ComboBox[] { cmbX1, cmbX2, cmbY1, cmbY2 })
                        {
                            combo.Items.Clear();
                            // A leading empty item lets a shear slot be left blank; RunShear
                            // passes it on as "".
                            combo.Items.Add("");
                            foreach (string loadCase in analyzed) combo.Items.Add(loadCase);
                        }
                        foreach (string loadCase in analyzed) lstDriftCases.Items.Add(loadCase);

                        // Modal, eccentricity, drift and shear need analysis results, so they run
                        // only when some case finished.
                        if (analyzed.Count > 0)
                        {
                            Progress("مودال…");
                            try
                            {
                                Result summary, modes;
                                checker.Modal(out summary, out modes);
                                ShowResult(dgvModalSum, summary);
                                ShowResult(dgvModalModes, modes);
                            }
                            catch (Exception ex)
                            {
                                ShowResult(dgvModalSum, Result.Error(ex.Message));
                                ShowResult(dgvModalModes, Result.Error(ex.Message));
                                Log("[modal] " + ex.Message);
                            }
                            Progress("خروج از مرکزیت…");
                            Run(dgvEcc, "ecc", checker.Eccentricity);
                            Progress("دریفت…");
                            // The default drift cases are selected in the list for later reruns,
                            // but this run passes defaults directly, so a default case absent from
                            // the list still reaches Drift.
                            List<string> defaults = checker.DefaultDriftCases();
                            for (int i = 0; i < lstDriftCases.Items.Count; i++)
                                if (defaults.Contains((string)lstDriftCases.Items[i])) lstDriftCases.SetSelected(i, true);
                            // Read before the lambda so Drift gets the checkbox state of this
                            // moment.
                            bool both = chkBothDirs.Checked;
                            Run(dgvDrift, "drift", () => checker.Drift(defaults, both));
                            Progress("برش پایه…");
                            string first, second;
                            // Default pairs come from Checker and are selected by value in the
                            // four combos before RunShear reads them.
                            checker.DefaultShearPair("X", out first, out second);
                            cmbX1.SelectedItem = first;
                            cmbX2.SelectedItem = second;
                            checker.DefaultShearPair("Y", out first, out second);
                            cmbY1.SelectedItem = first;
                            cmbY2.SelectedItem = second;
                            RunShear();
                        }
                        else
                            foreach (DataGridView grid in new DataGridView[] { dgvModalSum, dgvModalModes, dgvEcc, dgvDrift, dgvShear })
                            {
                                grid.Rows.Clear();
                                grid.Columns.Clear();
                                // A null Tag marks these sections as not run, so badges, cards,
                                // export and printing skip them instead of keeping results from an
                                // earlier read.
                                grid.Tag = null;
                                OnResultShown(grid);
                            }
                    }
                    finally
                    {
                        // Units go back even when a step threw, before the final status message or
                        // the error dialog.
                        EndUnits();
                    }
                    Progress("انجام شد.");
                }
                catch (Exception ex)
                {
                    // Any exception reaching here, including a license exception rethrown by Run,
                    // is logged in full and shown, and the read stops.
                    Log(ex.ToString());
                    ShowError("خطا", ex.Message);
                    Progress("خطا — زبانه «پیام\u200Cها» را ببینید.");
                }
                finally
                {
                    // Busy state and the read button are reset however the read ended.
                    SetBusy(false);
                    btnRead.Enabled = true;
                }
            });
        }

        /// <summary>
        /// Reruns only the drift check for the cases now selected in the list, in the chosen units;
        /// an empty selection is passed as an empty list.
        /// </summary>
        async void btnDrift_Click(object sender, EventArgs e)
        {
            await ExecuteLicensedAsync(() =>
            {
                if (!etabs.IsConnected) return;
                List<string> cases = new List<string>();
                foreach (object item in lstDriftCases.SelectedItems) cases.Add((string)item);
                bool both = chkBothDirs.Checked;
                BeginUnits();
                try
                {
                    Run(dgvDrift, "drift", () => checker.Drift(cases, both));
                }
                finally
                {
                    EndUnits();
                }
            });
        }

        /// <summary>
        /// Reruns the base shear ratio with the current combo choices, in the chosen units.
        /// </summary>
        async void btnShear_Click(object sender, EventArgs e)
        {
            await ExecuteLicensedAsync(() =>
            {
                if (!etabs.IsConnected) return;
                BeginUnits();
                try
                {
                    RunShear();
                }
                finally
                {
                    EndUnits();
                }
            });
        }

        /// <summary>
        /// Maps each missing selection to "" and runs ShearRatio; callers must already have
        /// switched units with BeginUnits.
        /// </summary>
        void RunShear()
        {
            string x1 = cmbX1.SelectedItem as string ?? "";
            string x2 = cmbX2.SelectedItem as string ?? "";
            string y1 = cmbY1.SelectedItem as string ?? "";
            string y2 = cmbY2.SelectedItem as string ?? "";
            Run(dgvShear, "shear", () => checker.ShearRatio(x1, x2, y1, y2));
        }

        // ---------- Excel ----------
        void btnExport_Click(object sender, EventArgs e)
        {
            // Export runs outside the licensed wrapper and works only from results already shown
            // in the grids, so it needs no open connection.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Excel|*.xlsx";
            dialog.FileName = safeMode ? "SAFE_Check.xlsx" : "ETABS_Check.xlsx";
            if (dialog.ShowDialog() != DialogResult.OK) return;

            List<KeyValuePair<string, DataGridView>> grids = new List<KeyValuePair<string, DataGridView>>();
            // Sheet list per mode; each key becomes the sheet name.
            if (safeMode)
            {
                grids.Add(new KeyValuePair<string, DataGridView>("برش پانچ", dgvPunch));
                grids.Add(new KeyValuePair<string, DataGridView>("تنش خاک و نشست", dgvSoil));
                grids.Add(new KeyValuePair<string, DataGridView>("نشست تفاضلی", dgvDiff));
            }
            else
            {
                grids.Add(new KeyValuePair<string, DataGridView>("ضرایب زلزله", dgvSeis));
                grids.Add(new KeyValuePair<string, DataGridView>("دریفت", dgvDrift));
                grids.Add(new KeyValuePair<string, DataGridView>("خروج از مرکزیت", dgvEcc));
                grids.Add(new KeyValuePair<string, DataGridView>("بارهای ثقلی", dgvGrav));
                grids.Add(new KeyValuePair<string, DataGridView>("سطوح بدون بار", dgvUnl));
                grids.Add(new KeyValuePair<string, DataGridView>("نسبت برش پایه", dgvShear));
                grids.Add(new KeyValuePair<string, DataGridView>("اصلاح سختی-مقطع", dgvModsSec));
                grids.Add(new KeyValuePair<string, DataGridView>("اصلاح سختی-المان", dgvModsEl));
                grids.Add(new KeyValuePair<string, DataGridView>("ترکیبات طراحی", dgvCombo));
                grids.Add(new KeyValuePair<string, DataGridView>("مودال-خلاصه", dgvModalSum));
                grids.Add(new KeyValuePair<string, DataGridView>("مودال-مودها", dgvModalModes));
                grids.Add(new KeyValuePair<string, DataGridView>("P-Delta", dgvPDelta));
                grids.Add(new KeyValuePair<string, DataGridView>("دیافراگم", dgvDiaph));
                grids.Add(new KeyValuePair<string, DataGridView>("ناحیه صلب", dgvRigid));
            }

            List<KeyValuePair<string, Result>> sheets = new List<KeyValuePair<string, Result>>();
            foreach (KeyValuePair<string, DataGridView> pair in grids)
            {
                // Grids whose Tag holds no Result, such as sections never run or cleared, are left
                // out of the workbook.
                Result result = pair.Value.Tag as Result;
                if (result != null) sheets.Add(new KeyValuePair<string, Result>(pair.Key, result));
            }
            try
            {
                ExcelExport.Save(dialog.FileName, sheets);
                Progress("ذخیره شد: " + dialog.FileName);
            }
            catch (Exception ex)
            {
                ShowError("Excel", ex.Message);
            }
        }

        // ---------- گزارش چاپی ----------
        static void AddTable(ReportSection sec, string caption, DataGridView grid, bool counted)
        {
            // Only grids holding a Result add a table; the three lists are appended together so
            // Captions, Tables and Counted stay index-aligned.
            Result result = grid.Tag as Result;
            if (result == null) return;
            sec.Captions.Add(caption);
            sec.Tables.Add(result);
            // Counted false marks a detail table whose tags are left out of the red and yellow
            // counts of the summary.
            sec.Counted.Add(counted);
        }

        static ReportSection NewSection(string title, Label note)
        {
            // The note is the label's current text; a null label gives an empty note, which
            // ComposeReport treats as no note.
            return new ReportSection { Title = title, Note = note == null ? "" : note.Text };
        }

        static string PersianNow()
        {
            // Report date in the Persian calendar as year/month/day, month and day padded to two
            // digits, followed by the local time in 24-hour form.
            DateTime now = DateTime.Now;
            System.Globalization.PersianCalendar calendar = new System.Globalization.PersianCalendar();
            return calendar.GetYear(now) + "/" + calendar.GetMonth(now).ToString("00") + "/" +
                calendar.GetDayOfMonth(now).ToString("00") + "  ساعت " + now.ToString("HH:mm");
        }

        /// <summary>
        /// Builds the ETABS report sections in page order from the grids' stored Results, plus the
        /// model info table returned through info. Sections whose grids hold no Result end up with
        /// no tables.
        /// </summary>
        List<ReportSection> EtabsSections(string date, out Result info)
        {
            List<ReportSection> sections = new List<ReportSection>();
            ReportSection sec = NewSection("ضرایب زلزله و محدوده طبقات", lblNoteSeis);
            AddTable(sec, "", dgvSeis, true);
            sections.Add(sec);
            sec = NewSection("دریفت حداکثر و متوسط طبقات", lblNoteDrift);
            AddTable(sec, "", dgvDrift, true);
            sections.Add(sec);
            sec = NewSection("خروج از مرکزیت طبقات", lblNoteEcc);
            AddTable(sec, "", dgvEcc, true);
            sections.Add(sec);
            sec = NewSection("الگوهای بار ثقلی در طبقات", lblNoteGrav);
            AddTable(sec, "", dgvGrav, true);
            sections.Add(sec);
            sec = NewSection("سطوح بدون بار", lblNoteUnl);
            AddTable(sec, "", dgvUnl, true);
            sections.Add(sec);
            sec = NewSection("نسبت برش پایه", lblNoteShear);
            AddTable(sec, "", dgvShear, true);
            sections.Add(sec);
            sec = NewSection("ضرایب اصلاح سختی", lblNoteMods);
            AddTable(sec, "در سطح تعریف مقطع", dgvModsSec, true);
            AddTable(sec, "در سطح المان (گروه\u200Cبندی\u200Cشده)", dgvModsEl, false);
            sections.Add(sec);
            sec = NewSection("ترکیبات بار طراحی", lblNoteCombo);
            AddTable(sec, "", dgvCombo, true);
            sections.Add(sec);
            sec = NewSection("تحلیل مودال و پریودها", lblNoteModal);
            AddTable(sec, "خلاصه", dgvModalSum, true);
            AddTable(sec, "همه مودها", dgvModalModes, false);
            sections.Add(sec);
            sec = NewSection("تنظیمات تحلیل", lblNoteSettings);
            AddTable(sec, "P-Delta", dgvPDelta, true);
            AddTable(sec, "دیافراگم طبقات", dgvDiaph, true);
            AddTable(sec, "ناحیه صلب انتهای اعضا", dgvRigid, true);
            sections.Add(sec);

            info = new Result(new string[] { "مشخصه", "مقدار" });
            info.Add("", new string[] { "فایل مدل", CurrentModel });
            info.Add("", new string[] { "تاریخ گزارش", date });
            info.Add("", new string[] { "واحد", cmbUnits.Text });
            // Story count is one less than the entries in checker.Stories, and 0 for an empty
            // list: 6 entries report 5.
            info.Add("", new string[] { "تعداد طبقات", (checker.Stories.Count > 0 ? checker.Stories.Count - 1 : 0).ToString() });
            info.Add("", new string[] { "تعداد قاب\u200Cها / سطوح", checker.Frames.Count + " / " + checker.Areas.Count });
            info.Add("", new string[] { "حالات بار تحلیل\u200Cشده", checker.Finished.Count.ToString() });
            return sections;
        }

        /// <summary>
        /// Turns sections into a flat list of ReportBlocks: the title, then the optional front-page
        /// parts, then each section with its note and tables. The summary is computed from every
        /// section whether or not it is shown.
        /// </summary>
        static List<ReportBlock> ComposeReport(string title, Result info, List<ReportSection> sections,
            bool showInfo, bool showSummary, bool showLegend)
        {
            List<ReportBlock> blocks = new List<ReportBlock>();
            blocks.Add(new ReportBlock(0, title, null));
            if (showInfo)
            {
                blocks.Add(new ReportBlock(1, "مشخصات مدل", null));
                blocks.Add(new ReportBlock(4, "", info));
            }

            Result summary = new Result(new string[] { "ردیف", "بخش", "موارد قرمز", "موارد زرد", "وضعیت" });
            for (int i = 0; i < sections.Count; i++)
            {
                ReportSection sec = sections[i];
                // A section with no tables is listed as not run in the summary and skipped in the
                // body.
                if (sec.Tables.Count == 0)
                {
                    summary.Add("", new string[] { (i + 1).ToString(), sec.Title, "—", "—", "اجرا نشده" });
                    continue;
                }
                // Counted tags {warn, caution, caution} plus an uncounted table tagged {warn} give
                // red 1 and yellow 2, so the row reads as needing review and is itself tagged
                // warn.
                int red = 0, yellow = 0;
                for (int t = 0; t < sec.Tables.Count; t++)
                {
                    if (!sec.Counted[t]) continue;
                    foreach (string tag in sec.Tables[t].Tags)
                    {
                        if (tag == "warn") red++;
                        else if (tag == "caution") yellow++;
                    }
                }
                string state = red > 0 ? "نیاز به بررسی" : yellow > 0 ? "قابل توجه" : "بدون مورد";
                summary.Add(red > 0 ? "warn" : yellow > 0 ? "caution" : "",
                    new string[] { (i + 1).ToString(), sec.Title, red.ToString(), yellow.ToString(), state });
            }
            if (showSummary)
            {
                blocks.Add(new ReportBlock(1, "خلاصه وضعیت", null));
                blocks.Add(new ReportBlock(4, "خلاصه وضعیت", summary));
            }

            Result legend = new Result(new string[] { "رنگ", "مفهوم" });
            legend.Add("warn", new string[] { "قرمز", "خطا، عدم انطباق یا موردی که باید اصلاح شود" });
            legend.Add("caution", new string[] { "زرد", "مورد قابل توجه که باید کنترل شود" });
            legend.Add("info", new string[] { "آبی", "اطلاعات متمایز (مثلاً مقادیر متفاوت یا تخصیص جداگانه)" });
            if (showLegend)
            {
                blocks.Add(new ReportBlock(1, "راهنمای رنگ\u200Cها", null));
                blocks.Add(new ReportBlock(4, "", legend));
            }
            // The block with code 5 follows the front-page parts only when at least one of them is
            // present.
            if (showInfo | showSummary | showLegend) blocks.Add(new ReportBlock(5, "", null));

            // Headings number sections by their index in the full list, so body numbers match the
            // summary rows even when empty sections are skipped.
            for (int i = 0; i < sections.Count; i++)
            {
                ReportSection sec = sections[i];
                if (sec.Tables.Count == 0) continue;
                string heading = (i + 1) + ". " + sec.Title;
                blocks.Add(new ReportBlock(1, heading, null));
                if (sec.Note != "") blocks.Add(new ReportBlock(3, sec.Note, null));
                for (int t = 0; t < sec.Tables.Count; t++)
                {
                    string caption = sec.Captions[t];
                    if (caption != "") blocks.Add(new ReportBlock(2, caption, null));
                    // Each table block carries the heading, plus " - " and the caption when there
                    // is one.
                    blocks.Add(new ReportBlock(4, caption == "" ? heading : heading + " - " + caption, sec.Tables[t]));
                }
            }
            return blocks;
        }

        /// <summary>
        /// SAFE report sections and info table; the differential settlement section has no note
        /// label, so its note is built from the limit box text.
        /// </summary>
        List<ReportSection> SafeSections(string date, out Result info)
        {
            List<ReportSection> sections = new List<ReportSection>();
            ReportSection sec = NewSection("برش پانچ ستون\u200Cها", lblNotePunch);
            AddTable(sec, "", dgvPunch, true);
            sections.Add(sec);
            sec = NewSection("تنش خاک و نشست", lblNoteSoil);
            AddTable(sec, "", dgvSoil, true);
            sections.Add(sec);
            sec = NewSection("نشست تفاضلی ستون\u200Cهای مجاور", null);
            sec.Note = "حد مجاز δ/L = 1/" + txtLimit.Text.Trim();
            AddTable(sec, "", dgvDiff, true);
            sections.Add(sec);

            List<string> combos = new List<string>();
            foreach (object item in clbCombos.CheckedItems) combos.Add(item.ToString());

            info = new Result(new string[] { "مشخصه", "مقدار" });
            info.Add("", new string[] { "فایل مدل", CurrentModel });
            info.Add("", new string[] { "تاریخ گزارش", date });
            info.Add("", new string[] { "واحد", cmbUnits.Text });
            info.Add("", new string[] { "تعداد ستون\u200Cها", safeChecker.Columns.Count.ToString() });
            info.Add("", new string[] { "ترکیبات بار سرویس انتخاب\u200Cشده", combos.Count == 0 ? "—" : string.Join("، ", combos) });
            return sections;
        }

        /// <summary>
        /// Shows the report options dialog seeded from reportExcluded, writes the user's choices
        /// back into it and returns filtered copies of the sections, or null on cancel.
        /// </summary>
        List<ReportSection> ChooseReportItems(List<ReportSection> sections,
            out bool showInfo, out bool showSummary, out bool showLegend)
        {
            // The out flags get a value up front because the method can return null before the
            // dialog's choices are read.
            showInfo = showSummary = showLegend = true;
            List<string> keys = new List<string>();
            using (ReportOptionsForm dialog = new ReportOptionsForm())
            {
                // keys is filled in the same order as the dialog items, so keys[i] names dialog
                // item i when the checks are read back.
                string[] pageKeys = { "#info", "#summary", "#legend" };
                string[] pageTitles = { "صفحه اول: مشخصات مدل", "صفحه اول: خلاصه وضعیت", "صفحه اول: راهنمای رنگ\u200Cها" };
                for (int i = 0; i < pageKeys.Length; i++)
                {
                    keys.Add(pageKeys[i]);
                    dialog.AddItem(pageTitles[i], !reportExcluded.Contains(pageKeys[i]));
                }
                foreach (ReportSection sec in sections)
                {
                    for (int t = 0; t < sec.Tables.Count; t++)
                    {
                        string caption = sec.Captions[t];
                        // Key is title plus '|' plus caption; an empty caption leaves the title
                        // with a trailing '|'.
                        string key = sec.Title + "|" + caption;
                        keys.Add(key);
                        dialog.AddItem(caption == "" ? sec.Title : sec.Title + " — " + caption, !reportExcluded.Contains(key));
                    }
                }
                if (dialog.ShowDialog(this) != DialogResult.OK) return null;
                for (int i = 0; i < keys.Count; i++)
                {
                    if (dialog.IsItemChecked(i)) reportExcluded.Remove(keys[i]);
                    else reportExcluded.Add(keys[i]);
                }
            }
            showInfo = !reportExcluded.Contains("#info");
            showSummary = !reportExcluded.Contains("#summary");
            showLegend = !reportExcluded.Contains("#legend");

            List<ReportSection> chosen = new List<ReportSection>();
            foreach (ReportSection sec in sections)
            {
                // Sections that never ran are kept as they are so the summary still lists them as
                // not run.
                if (sec.Tables.Count == 0)
                {
                    chosen.Add(sec);
                    continue;
                }
                // A filtered copy leaves the original lists untouched; a section whose every table
                // was unchecked is dropped, which removes it from the summary and shifts the
                // numbers after it.
                ReportSection copy = new ReportSection();
                copy.Title = sec.Title;
                copy.Note = sec.Note;
                for (int t = 0; t < sec.Tables.Count; t++)
                {
                    if (reportExcluded.Contains(sec.Title + "|" + sec.Captions[t])) continue;
                    copy.Captions.Add(sec.Captions[t]);
                    copy.Tables.Add(sec.Tables[t]);
                    copy.Counted.Add(sec.Counted[t]);
                }
                if (copy.Tables.Count > 0) chosen.Add(copy);
            }
            return chosen;
        }

        /// <summary>
        /// One printer is made on first use and reused, so page settings chosen in
        /// btnPageSetup_Click apply to later prints through the same Document.
        /// </summary>
        ReportPrinter GetPrinter()
        {
            if (printer == null) printer = new ReportPrinter();
            return printer;
        }

        void ShowError(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error,
                MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
        }

        void btnPrint_Click(object sender, EventArgs e)
        {
            // The report is refused only when all of these key grids lack a Result; other sections
            // may still be empty and then appear as not run.
            bool empty = safeMode
                ? dgvPunch.Tag == null && dgvSoil.Tag == null
                : dgvSeis.Tag == null && dgvGrav.Tag == null && dgvModsSec.Tag == null;
            if (empty)
            {
                ShowError("چاپ گزارش", "ابتدا «خواندن همه اطلاعات» را بزنید.");
                return;
            }
            string date = PersianNow();
            string modelName = CurrentModel;
            // Falls back to the full model string when it is not a valid path.
            try { modelName = Path.GetFileName(CurrentModel); } catch { }

            Result info;
            List<ReportSection> sections = safeMode ? SafeSections(date, out info) : EtabsSections(date, out info);
            string title = safeMode ? "گزارش بررسی مدل SAFE" : "گزارش بررسی مدل ETABS";
            bool showInfo, showSummary, showLegend;
            // A null list means the options dialog was cancelled.
            sections = ChooseReportItems(sections, out showInfo, out showSummary, out showLegend);
            if (sections == null) return;

            ReportPrinter report = GetPrinter();
            report.SetContent(ComposeReport(title, info, sections, showInfo, showSummary, showLegend), title, modelName, date);
            try
            {
                // Prepare runs before the preview, and its return value is reported as the page
                // count.
                int pages = report.Prepare();
                Progress("گزارش آماده شد: " + pages + " صفحه");
                using (PrintPreviewDialog preview = new PrintPreviewDialog())
                {
                    preview.Document = report.Document;
                    preview.WindowState = FormWindowState.Maximized;
                    preview.UseAntiAlias = true;
                    preview.Text = "پیش\u200Cنمایش گزارش";
                    // Mono's preview: its Print button (the first) prints nothing and the document keeps the preview's controller
                    foreach (Control bar in preview.Controls)
                        if (bar is ToolBar) ((ToolBar)bar).ButtonClick += (s, a) =>
                        {
                            // Only the first toolbar button is handled; the document gets a
                            // StandardPrintController before printing.
                            if (((ToolBar)s).Buttons.IndexOf(a.Button) != 0) return;
                            report.Document.PrintController = new StandardPrintController();
                            report.Document.Print();
                        };
                    preview.ShowDialog(this);
                }
            }
            catch (InvalidPrinterException)
            {
                // Raised when no printer is installed; the message points to enabling a PDF
                // printer.
                ShowError("چاپ گزارش", "هیچ چاپگری در ویندوز تعریف نشده است.\r\nبرای ساخت PDF، چاپگر «Microsoft Print to PDF» را از تنظیمات ویندوز (Printers & scanners) فعال کنید.");
            }
            catch (Exception ex)
            {
                Log("[print] " + ex);
                ShowError("چاپ گزارش", ex.Message);
            }
        }

        /// <summary>
        /// Edits the shared printer's Document, so the chosen paper and margins stay for later
        /// prints.
        /// </summary>
        void btnPageSetup_Click(object sender, EventArgs e)
        {
            try
            {
                using (PageSetupDialog dialog = new PageSetupDialog())
                {
                    dialog.Document = GetPrinter().Document;
                    // EnableMetric converts margins between millimetres and hundredths of an inch
                    // when shown in millimetres.
                    dialog.EnableMetric = true;
                    dialog.AllowPrinter = true;
                    dialog.ShowDialog(this);
                }
            }
            catch (InvalidPrinterException)
            {
                ShowError("تنظیمات صفحه", "هیچ چاپگری در ویندوز تعریف نشده است.");
            }
        }

        // ---------- SAFE ----------
        void cmbProgram_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 1 is SAFE; anything else, including -1, is ETABS.
            safeMode = cmbProgram.SelectedIndex == 1;
            btnConnect.Text = "اتصال به " + (safeMode ? "SAFE" : "ETABS");
            bool connected = safeMode ? safe.IsConnected : etabs.IsConnected;
            btnRead.Enabled = connected;
            SetModelStatus();
            // Entering SAFE mode while the first unit is chosen moves to the last item, "kgf -
            // cm"; any other unit choice is kept.
            if (safeMode && cmbUnits.SelectedIndex == 0) cmbUnits.SelectedIndex = 4;
            // Here Progress only updates the status text, because the mode controls are disabled
            // during a licensed operation.
            Progress(connected ? "" : "ابتدا " + cmbProgram.Text + " را باز کرده و «اتصال» را بزنید.");
            // Rebuilds navigation and cards for the new mode and shows its overview.
            OnModeChanged();
            UpdateLicenseControls();
        }

        /// <summary>
        /// Reads the SAFE model: collects data in the chosen units, records that read's unit code,
        /// runs the punching check and fills the service combination list. Called only from
        /// btnRead_Click, so it runs inside that licensed operation.
        /// </summary>
        void ReadSafe()
        {
            if (!safe.IsConnected) return;
            SetBusy(true);
            btnRead.Enabled = false;
            try
            {
                BeginUnits();
                try
                {
                    string force, length;
                    UnitNames(out force, out length);
                    // Unit names reach SafeChecker before Collect runs.
                    safeChecker.ForceUnit = force;
                    safeChecker.LengthUnit = length;
                    safeChecker.Collect(Progress);
                    // Recorded only after Collect returns, so a failed collect leaves the previous
                    // value.
                    safeReadUnits = UnitCode();
                    Progress("برش پانچ…");
                    Run(dgvPunch, "punch", safeChecker.Punching);
                    clbCombos.Items.Clear();
                    // Combinations whose name contains "serv" or "sls" in any letter case, or the
                    // Persian term, start checked: "SERV-1" is checked, "ULS1" is not.
                    Regex service = new Regex("serv|sls|بهره", RegexOptions.IgnoreCase);
                    foreach (string combo in safeChecker.ComboList)
                    {
                        int index = clbCombos.Items.Add(combo);
                        if (service.IsMatch(combo)) clbCombos.SetItemChecked(index, true);
                    }
                }
                finally
                {
                    EndUnits();
                }
                Progress("انجام شد. ترکیبات سرویس را در زبانه «خاک و نشست» انتخاب کرده و «محاسبه» را بزنید.");
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                ShowError("خطا", ex.Message);
                Progress("خطا — زبانه «پیام\u200Cها» را ببینید.");
            }
            finally
            {
                SetBusy(false);
                btnRead.Enabled = true;
            }
        }

        /// <summary>
        /// Soil pressure and settlement for the checked combinations; it needs a SAFE read since
        /// the last connect, at least one checked combination and a limit value.
        /// </summary>
        async void btnSoil_Click(object sender, EventArgs e)
        {
            await ExecuteLicensedAsync(() =>
            {
                if (!safe.IsConnected || safeReadUnits < 0)
                {
                    ShowError("خاک و نشست", "ابتدا به SAFE متصل شده و «خواندن همه اطلاعات» را بزنید.");
                    return;
                }
                List<string> combos = new List<string>();
                foreach (object item in clbCombos.CheckedItems) combos.Add(item.ToString());
                if (combos.Count == 0)
                {
                    ShowError("خاک و نشست", "حداقل یک ترکیب بار سرویس را انتخاب کنید.");
                    return;
                }
                double limit;
                // The limit is parsed with the invariant culture: "500" gives 500, while "1/500"
                // or an empty box fail and give 0.
                if (!double.TryParse(txtLimit.Text.Trim(), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out limit))
                    limit = 0;

                SetBusy(true);
                try
                {
                    BeginUnits();
                    try
                    {
                        string force, length;
                        UnitNames(out force, out length);
                        safeChecker.ForceUnit = force;
                        safeChecker.LengthUnit = length;
                        // If the unit choice changed since the last read, the data is collected
                        // again so the results match the units shown.
                        if (safeReadUnits != UnitCode())
                        {
                            safeChecker.Collect(Progress);
                            safeReadUnits = UnitCode();
                        }
                        Result soil, diff;
                        safeChecker.SoilAndSettlement(combos, limit, Progress, out soil, out diff);
                        // Results go straight to the grids rather than through Run, so the catch
                        // below puts the error into both grids.
                        ShowResult(dgvSoil, soil);
                        ShowResult(dgvDiff, diff);
                        Progress("انجام شد.");
                    }
                    finally
                    {
                        EndUnits();
                    }
                }
                catch (Exception ex)
                {
                    ShowResult(dgvSoil, Result.Error(ex.Message));
                    ShowResult(dgvDiff, Result.Error(ex.Message));
                    Log("[soil] " + ex);
                    Progress("خطا — زبانه «پیام\u200Cها» را ببینید.");
                }
                finally
                {
                    SetBusy(false);
                }
            });
        }

        // ---------- حالت‌های نرم‌افزار و منوی پهلویی ----------
        class NavItem
        {
            /// <summary>
            /// One sidebar entry with its title, icon glyph, tab page, note label, lazily created
            /// button and card, badge counts and the grids it owns.
            /// </summary>
            public string Title;
            public string Glyph;
            /// <summary>
            /// Null marks the overview entry, which shows the cards panel instead of a tab page.
            /// </summary>
            public TabPage Page;
            public Label Note;
            public NavButton Button;
            public StatCard Card;
            /// <summary>
            /// Counts of warn and caution tags over counted grids, recomputed by UpdateBadges;
            /// HasData turns true once any grid holds a Result.
            /// </summary>
            public int Red, Yellow;
            public bool HasData;
            /// <summary>
            /// Grids and Counted are parallel lists; AddGrid appends to both.
            /// </summary>
            public List<DataGridView> Grids = new List<DataGridView>();
            public List<bool> Counted = new List<bool>();
        }

        class ReportSection
        {
            /// <summary>
            /// Report section built from grids; Captions, Tables and Counted are parallel, and an
            /// empty Tables list means the section did not run.
            /// </summary>
            public string Title;
            public string Note;
            public List<string> Captions = new List<string>();
            public List<Result> Tables = new List<Result>();
            public List<bool> Counted = new List<bool>();
        }

        /// <summary>
        /// Entries for each mode, built once by InitUi; currentNav is the entry on screen and
        /// decides which grids the filter touches.
        /// </summary>
        List<NavItem> etabsNav = new List<NavItem>();
        List<NavItem> safeNav = new List<NavItem>();
        NavItem currentNav;
        /// <summary>
        /// Both properties follow safeMode at each call.
        /// </summary>
        List<NavItem> CurrentNavList { get { return safeMode ? safeNav : etabsNav; } }
        string CurrentModel { get { return safeMode ? safeModel : etabsModel; } }

        /// <summary>
        /// Creates an entry and appends it, so list order is sidebar order.
        /// </summary>
        static NavItem Nav(List<NavItem> list, string title, string glyph, TabPage page, Label note)
        {
            NavItem n = new NavItem();
            n.Title = title; n.Glyph = glyph; n.Page = page; n.Note = note;
            list.Add(n);
            return n;
        }

        // A page may show several grids, so each nav item owns a list.
        static void AddGrid(NavItem n, DataGridView g, bool counted)
        {
            n.Grids.Add(g);
            n.Counted.Add(counted);
        }

        /// <summary>
        /// Builds both navigation lists, adds segment bars to the nested hosts, wires paint and
        /// resize handlers and applies the theme. The first entry of each list has no page and is
        /// the overview; the message entries have no grids, so they get no card and no search
        /// tools.
        /// </summary>
        void InitUi()
        {
            Nav(etabsNav, "نمای کلی", "\uE80F", null, null);
            AddGrid(Nav(etabsNav, "ضرایب زلزله", "\uE945", tpSeis, lblNoteSeis), dgvSeis, true);
            AddGrid(Nav(etabsNav, "دریفت طبقات", "\uE7AD", tpDrift, lblNoteDrift), dgvDrift, true);
            AddGrid(Nav(etabsNav, "خروج از مرکزیت", "\uE707", tpEcc, lblNoteEcc), dgvEcc, true);
            AddGrid(Nav(etabsNav, "بارهای ثقلی", "\uE74B", tpGrav, lblNoteGrav), dgvGrav, true);
            AddGrid(Nav(etabsNav, "سطوح بدون بار", "\uE7C3", tpUnl, lblNoteUnl), dgvUnl, true);
            AddGrid(Nav(etabsNav, "نسبت برش پایه", "\uE9D2", tpShear, lblNoteShear), dgvShear, true);
            NavItem mods = Nav(etabsNav, "ضرایب اصلاح سختی", "\uE70F", tpMods, lblNoteMods);
            AddGrid(mods, dgvModsSec, true);
            AddGrid(mods, dgvModsEl, false);
            AddGrid(Nav(etabsNav, "ترکیبات طراحی", "\uE8FD", tpCombo, lblNoteCombo), dgvCombo, true);
            NavItem modal = Nav(etabsNav, "مودال و پریود", "\uE8D6", tpModal, lblNoteModal);
            AddGrid(modal, dgvModalSum, true);
            AddGrid(modal, dgvModalModes, false);
            NavItem settings = Nav(etabsNav, "تنظیمات تحلیل", "\uE713", tpSettings, lblNoteSettings);
            AddGrid(settings, dgvPDelta, true);
            AddGrid(settings, dgvDiaph, true);
            AddGrid(settings, dgvRigid, true);
            Nav(etabsNav, "پیام\u200Cها", "\uE8BD", tpLog, null);

            Nav(safeNav, "نمای کلی", "\uE80F", null, null);
            AddGrid(Nav(safeNav, "برش پانچ ستون\u200Cها", "\uE8B3", tpPunch, lblNotePunch), dgvPunch, true);
            NavItem soil = Nav(safeNav, "خاک و نشست", "\uE81D", tpSoil, lblNoteSoil);
            AddGrid(soil, dgvSoil, true);
            AddGrid(soil, dgvDiff, true);
            Nav(safeNav, "پیام\u200Cها", "\uE8BD", tpSafeLog, null);

            AddSegments(tabMods);
            AddSegments(tabModal);
            AddSegments(tabSettings);
            AddSegments(tabSoil);
            pnlSidebar.Paint += pnlSidebar_Paint;
            pnlHeader.Paint += pnlHeader_Paint;
            flpNav.Resize += flpNav_Resize;
            Theme.Cue(txtSearch, "جستجو در جدول…   (Ctrl+F)");
            ApplyTheme();
        }

        // Inner tab pages are switched by a row of toggle buttons above the host.
        void AddSegments(ViewHost host)
        {
            // The bar goes into the host's parent, above the host.
            Control parent = host.Parent;
            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Top;
            bar.Height = 44;
            bar.WrapContents = false;
            bar.Padding = new Padding(0, 0, 0, 8);
            foreach (TabPage page in host.TabPages)
            {
                ModernButton segment = new ModernButton();
                segment.Text = page.Text;
                segment.AutoSize = true;
                segment.Margin = new Padding(0, 0, 6, 0);
                segment.Tag = page;
                // The button for the host's selected page starts toggled.
                segment.Toggled = page == host.SelectedTab;
                segment.Click += Segment_Click;
                bar.Controls.Add(segment);
            }
            parent.Controls.Add(bar);
            // BringToFront puts the Fill-docked host at the top of the z-order, so it is laid out
            // after the Top-docked bar and fills only the remaining space.
            host.BringToFront();
        }

        void Segment_Click(object sender, EventArgs e)
        {
            ModernButton clicked = (ModernButton)sender;
            // The page travels in the button's Tag, and its parent host is selected through
            // TabControl.
            TabPage page = (TabPage)clicked.Tag;
            ((TabControl)page.Parent).SelectedTab = page;
            // Only buttons in the clicked button's own bar are updated, so other segment bars keep
            // their state.
            foreach (Control control in clicked.Parent.Controls)
            {
                ModernButton segment = control as ModernButton;
                if (segment == null) continue;
                segment.Toggled = segment == clicked;
                segment.Invalidate();
            }
        }

        /// <summary>
        /// Mode buttons only set the hidden combo; its change handler performs the switch.
        /// </summary>
        void btnModeEtabs_Click(object sender, EventArgs e) { cmbProgram.SelectedIndex = 0; }

        void btnModeSafe_Click(object sender, EventArgs e) { cmbProgram.SelectedIndex = 1; }

        /// <summary>
        /// Shows the mode on the toggle buttons, rebuilds sidebar and cards from the mode's list,
        /// recounts badges and opens the overview.
        /// </summary>
        void OnModeChanged()
        {
            btnModeEtabs.Toggled = !safeMode;
            btnModeSafe.Toggled = safeMode;
            btnModeEtabs.Invalidate();
            btnModeSafe.Invalidate();
            BuildNav();
            BuildCards();
            UpdateBadges();
            Navigate(CurrentNavList[0]);
        }

        void SetModelStatus()
        {
            // Shows just the file name of the current mode's model when connected; a name that is
            // not a valid path is shown whole.
            bool connected = safeMode ? safe.IsConnected : etabs.IsConnected;
            string name = CurrentModel;
            try { name = Path.GetFileName(CurrentModel); } catch { }
            lblModel.Text = "●  " + (connected ? name : "متصل نیست");
            lblModel.ForeColor = connected ? Theme.Success : Theme.Muted;
        }

        void BuildNav()
        {
            flpNav.SuspendLayout();
            flpNav.Controls.Clear();
            foreach (NavItem item in CurrentNavList)
            {
                // Buttons are created once per entry and reused on later mode switches, so each
                // Click handler is attached only once.
                if (item.Button == null)
                {
                    item.Button = new NavButton();
                    item.Button.Text = item.Title;
                    item.Button.Glyph = item.Glyph;
                    item.Button.Item = item;
                    item.Button.RightToLeft = RightToLeft.Yes;
                    item.Button.Click += Nav_Click;
                }
                // Width follows the panel, never below 120 px.
                item.Button.Width = Math.Max(120, flpNav.ClientSize.Width - 2);
                flpNav.Controls.Add(item.Button);
            }
            flpNav.ResumeLayout();
        }

        /// <summary>
        /// Keeps nav buttons as wide as the panel after resizes, with the same 120 px floor as
        /// BuildNav.
        /// </summary>
        void flpNav_Resize(object sender, EventArgs e)
        {
            foreach (Control control in flpNav.Controls)
                control.Width = Math.Max(120, flpNav.ClientSize.Width - 2);
        }

        void BuildCards()
        {
            flpCards.SuspendLayout();
            flpCards.Controls.Clear();
            foreach (NavItem item in CurrentNavList)
            {
                // Cards exist only for entries with a page and grids, which leaves out the
                // overview and the message pages.
                if (item.Page == null || item.Grids.Count == 0) continue;
                if (item.Card == null)
                {
                    item.Card = new StatCard();
                    item.Card.Text = item.Title;
                    item.Card.Glyph = item.Glyph;
                    item.Card.Item = item;
                    item.Card.Click += Card_Click;
                }
                flpCards.Controls.Add(item.Card);
            }
            flpCards.ResumeLayout();
        }

        void Nav_Click(object sender, EventArgs e) { Navigate((NavItem)((NavButton)sender).Item); }

        void Card_Click(object sender, EventArgs e) { Navigate((NavItem)((StatCard)sender).Item); }

        /// <summary>
        /// Shows one entry: marks its button, shows either the overview panel or the mode's tab
        /// host with its page, sets the section title and note, and reapplies the filter to the
        /// entry's grids.
        /// </summary>
        void Navigate(NavItem item)
        {
            currentNav = item;
            foreach (NavItem other in CurrentNavList)
            {
                if (other.Button == null) continue;
                other.Button.Selected = other == item;
                other.Button.Invalidate();
            }
            bool overview = item.Page == null;
            pnlOverview.Visible = overview;
            // Only one of the overview panel, the ETABS host and the SAFE host is visible at a
            // time.
            tabMain.Visible = !overview && !safeMode;
            tabSafe.Visible = !overview && safeMode;
            if (!overview) (safeMode ? tabSafe : tabMain).SelectedTab = item.Page;
            lblSectionTitle.Text = item.Title;
            if (item.Note != null) lblSectionNote.Text = item.Note.Text;
            else if (overview) lblSectionNote.Text = "وضعیت هر بخش از آخرین خواندن مدل. برای دیدن جزئیات روی هر کارت کلیک کنید.";
            else lblSectionNote.Text = "";
            // Search tools are shown only for entries with grids.
            flpTools.Visible = item.Grids.Count > 0;
            ApplyFilter();
        }

        /// <summary>
        /// Recounts badges for both modes' entries so switching modes shows current values, then
        /// writes the overview summary for the current mode only.
        /// </summary>
        void UpdateBadges()
        {
            List<NavItem> all = new List<NavItem>(etabsNav);
            all.AddRange(safeNav);
            foreach (NavItem item in all)
            {
                item.Red = 0;
                item.Yellow = 0;
                item.HasData = false;
                for (int i = 0; i < item.Grids.Count; i++)
                {
                    Result result = item.Grids[i].Tag as Result;
                    if (result == null) continue;
                    item.HasData = true;
                    // An uncounted grid still marks the entry as having data but adds nothing to
                    // the counts.
                    if (!item.Counted[i]) continue;
                    foreach (string tag in result.Tags)
                    {
                        if (tag == "warn") item.Red++;
                        else if (tag == "caution") item.Yellow++;
                    }
                }
                if (item.Button != null)
                {
                    item.Button.Red = item.Red;
                    item.Button.Yellow = item.Yellow;
                    item.Button.HasData = item.HasData;
                    item.Button.Invalidate();
                }
                if (item.Card != null)
                {
                    item.Card.Red = item.Red;
                    item.Card.Yellow = item.Yellow;
                    item.Card.HasData = item.HasData;
                    item.Card.Invalidate();
                }
            }

            // Each section counts once, by its worst state: red beats yellow beats clean. Entries
            // with 2 red, with 0 red and 3 yellow, with none, and one without data give 1, 1, 1
            // and 1 not run.
            int red = 0, yellow = 0, clean = 0, notRun = 0;
            foreach (NavItem item in CurrentNavList)
            {
                if (item.Page == null || item.Grids.Count == 0) continue;
                if (!item.HasData) notRun++;
                else if (item.Red > 0) red++;
                else if (item.Yellow > 0) yellow++;
                else clean++;
            }
            // When no section has data, a hint replaces the counts.
            if (red + yellow + clean == 0)
            {
                lblOverviewSummary.Text = "هنوز اطلاعاتی خوانده نشده است: «اتصال» و سپس «خواندن همه اطلاعات» را بزنید (F5).";
                return;
            }
            lblOverviewSummary.Text = red + " بخش نیاز به بررسی      " + yellow + " بخش قابل توجه      " + clean + " بخش بدون مورد" +
                (notRun > 0 ? "      " + notRun + " بخش اجرا نشده" : "");
        }

        /// <summary>
        /// Called whenever a grid gets a new Result: refilters it only if it belongs to the shown
        /// entry, then updates all badges.
        /// </summary>
        void OnResultShown(DataGridView g)
        {
            if (currentNav != null && currentNav.Grids.Contains(g)) FilterGrid(g);
            UpdateBadges();
        }

        // ---------- جستجو و فیلتر ----------
        void txtSearch_TextChanged(object sender, EventArgs e)
        {
            // Shared by the search box and the issues-only checkbox, whose CheckedChanged is wired
            // to this handler too.
            ApplyFilter();
        }

        void ApplyFilter()
        {
            if (currentNav == null) return;
            foreach (DataGridView grid in currentNav.Grids) FilterGrid(grid);
        }

        /// <summary>
        /// Hides rows that fail the filter. With issues-only on, only rows tagged warn or caution
        /// stay; a non-empty search text also needs a case-insensitive match in some string cell,
        /// so "ex" keeps a row containing "EX".
        /// </summary>
        void FilterGrid(DataGridView g)
        {
            string text = txtSearch.Text.Trim();
            bool issuesOnly = chkIssuesOnly.Checked;
            // The current cell is cleared first because a DataGridView cannot hide the row holding
            // its current cell.
            g.CurrentCell = null;
            foreach (DataGridViewRow row in g.Rows)
            {
                string tag = row.Tag as string ?? "";
                bool visible = !issuesOnly || tag == "warn" || tag == "caution";
                if (visible && text != "")
                {
                    visible = false;
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        // Only string cell values are searched; other values never match.
                        string value = cell.Value as string;
                        if (value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            visible = true;
                            break;
                        }
                    }
                }
                // Visible is assigned only when it changes, which avoids needless relayout.
                if (row.Visible != visible) row.Visible = visible;
            }
        }

        // ---------- ظاهر ----------
        void btnTheme_Click(object sender, EventArgs e)
        {
            // Flips the palette, saves the choice and repaints.
            Theme.Dark = !Theme.Dark;
            Theme.SetPalette();
            Theme.Save();
            ApplyTheme();
        }

        /// <summary>
        /// Applies the palette to the whole form, then sets surface colors, fonts and label colors
        /// explicitly and refreshes the model label.
        /// </summary>
        void ApplyTheme()
        {
            this.SuspendLayout();
            Theme.Apply(this);
            foreach (Control surface in new Control[] { pnlSidebar, flpNav, flpMode, pnlHeader, flpHeaderStart, flpHeaderEnd })
                surface.BackColor = Theme.Surface;
            lblBrand.Font = Theme.Brand;
            lblBrandSub.Font = Theme.Small;
            lblBrandSub.ForeColor = Theme.Muted;
            lblNavHeader.Font = Theme.SmallBold;
            lblNavHeader.ForeColor = Theme.Muted;
            lblSectionTitle.Font = Theme.Title;
            lblSectionNote.ForeColor = Theme.Muted;
            lblOverviewSummary.Font = Theme.UIBold;
            lblUnit.ForeColor = Theme.Muted;
            lblModel.Font = Theme.UIBold;
            SetModelStatus();
            btnTheme.Text = Theme.Dark ? "حالت روشن" : "حالت تیره";
            btnTheme.Glyph = Theme.Dark ? "\uE706" : "\uE708";

            List<NavItem> all = new List<NavItem>(etabsNav);
            all.AddRange(safeNav);
            foreach (NavItem item in all)
                foreach (DataGridView grid in item.Grids)
                    foreach (DataGridViewRow row in grid.Rows)
                    {
                        // Row backgrounds were fixed when rows were added, so each tagged row is
                        // recolored for the new palette.
                        string tag = row.Tag as string;
                        if (!string.IsNullOrEmpty(tag)) row.DefaultCellStyle.BackColor = Theme.TagBack(tag);
                    }
            Theme.TitleBar(this);
            this.ResumeLayout();
            this.Invalidate(true);
        }

        void pnlSidebar_Paint(object sender, PaintEventArgs e)
        {
            // Draws a one-pixel border at the sidebar's left edge.
            using (Pen pen = new Pen(Theme.Border))
                e.Graphics.DrawLine(pen, 0, 0, 0, pnlSidebar.Height);
        }

        void pnlHeader_Paint(object sender, PaintEventArgs e)
        {
            // Draws the header's bottom border on its last pixel row.
            using (Pen pen = new Pen(Theme.Border))
                e.Graphics.DrawLine(pen, 0, pnlHeader.Height - 1, pnlHeader.Width, pnlHeader.Height - 1);
        }

        /// <summary>
        /// Wait cursor and marquee bar; Refresh shows the bar at once, since the work that follows
        /// runs on the UI thread.
        /// </summary>
        void SetBusy(bool on)
        {
            this.Cursor = on ? Cursors.WaitCursor : Cursors.Default;
            tspBusy.Visible = on;
            statusStrip.Refresh();
        }

        void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so these shortcuts work whichever control has focus. Ctrl+F
            // focuses search only when the tools are shown, F5 reads only when reading is enabled,
            // Ctrl+P prints, and Esc clears a non-empty search box that has focus.
            if (e.Control && e.KeyCode == Keys.F && flpTools.Visible)
            {
                txtSearch.Focus();
                txtSearch.SelectAll();
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.F5 && btnRead.Enabled)
            {
                btnRead.PerformClick();
                e.Handled = true;
                return;
            }
            if (e.Control && e.KeyCode == Keys.P)
            {
                btnPrint.PerformClick();
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Escape && txtSearch.Focused && txtSearch.Text != "")
            {
                txtSearch.Text = "";
                e.Handled = true;
            }
        }
    }
}
