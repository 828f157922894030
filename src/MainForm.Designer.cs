using EtabsChecker.Licensing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EtabsChecker
{
    public partial class MainForm : Form
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.cmbProgram = new System.Windows.Forms.ComboBox();
            this.btnConnect = new ModernButton();
            this.lblUnit = new System.Windows.Forms.Label();
            this.cmbUnits = new System.Windows.Forms.ComboBox();
            this.lblModel = new System.Windows.Forms.Label();
            this.btnRead = new ModernButton();
            this.btnExport = new ModernButton();
            this.btnPrint = new ModernButton();
            this.btnPageSetup = new ModernButton();
            this.flpHeaderStart = new System.Windows.Forms.FlowLayoutPanel();
            this.flpHeaderEnd = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.lblBrand = new System.Windows.Forms.Label();
            this.lblBrandSub = new System.Windows.Forms.Label();
            this.btnModeEtabs = new ModernButton();
            this.btnModeSafe = new ModernButton();
            this.flpMode = new System.Windows.Forms.FlowLayoutPanel();
            this.lblNavHeader = new System.Windows.Forms.Label();
            this.flpNav = new System.Windows.Forms.FlowLayoutPanel();
            this.btnTheme = new ModernButton();
            this.pnlSidebar = new System.Windows.Forms.Panel();
            this.dgvSeis = new System.Windows.Forms.DataGridView();
            this.lblNoteSeis = new System.Windows.Forms.Label();
            this.tpSeis = new System.Windows.Forms.TabPage();
            this.dgvDrift = new System.Windows.Forms.DataGridView();
            this.lblNoteDrift = new System.Windows.Forms.Label();
            this.lstDriftCases = new System.Windows.Forms.ListBox();
            this.chkBothDirs = new System.Windows.Forms.CheckBox();
            this.btnDrift = new ModernButton();
            this.lblDriftCases = new System.Windows.Forms.Label();
            this.pnlDriftSide = new System.Windows.Forms.Panel();
            this.tpDrift = new System.Windows.Forms.TabPage();
            this.dgvEcc = new System.Windows.Forms.DataGridView();
            this.lblNoteEcc = new System.Windows.Forms.Label();
            this.tpEcc = new System.Windows.Forms.TabPage();
            this.dgvGrav = new System.Windows.Forms.DataGridView();
            this.lblNoteGrav = new System.Windows.Forms.Label();
            this.tpGrav = new System.Windows.Forms.TabPage();
            this.dgvUnl = new System.Windows.Forms.DataGridView();
            this.lblNoteUnl = new System.Windows.Forms.Label();
            this.tpUnl = new System.Windows.Forms.TabPage();
            this.dgvShear = new System.Windows.Forms.DataGridView();
            this.lblNoteShear = new System.Windows.Forms.Label();
            this.lblX1 = new System.Windows.Forms.Label();
            this.cmbX1 = new System.Windows.Forms.ComboBox();
            this.lblX2 = new System.Windows.Forms.Label();
            this.cmbX2 = new System.Windows.Forms.ComboBox();
            this.btnShear = new ModernButton();
            this.lblY1 = new System.Windows.Forms.Label();
            this.cmbY1 = new System.Windows.Forms.ComboBox();
            this.lblY2 = new System.Windows.Forms.Label();
            this.cmbY2 = new System.Windows.Forms.ComboBox();
            this.flpShearY = new System.Windows.Forms.FlowLayoutPanel();
            this.flpShearX = new System.Windows.Forms.FlowLayoutPanel();
            this.tpShear = new System.Windows.Forms.TabPage();
            this.dgvModsSec = new System.Windows.Forms.DataGridView();
            this.dgvModsEl = new System.Windows.Forms.DataGridView();
            this.tpModsSec = new System.Windows.Forms.TabPage();
            this.tpModsEl = new System.Windows.Forms.TabPage();
            this.tabMods = new ViewHost();
            this.lblNoteMods = new System.Windows.Forms.Label();
            this.tpMods = new System.Windows.Forms.TabPage();
            this.dgvCombo = new System.Windows.Forms.DataGridView();
            this.lblNoteCombo = new System.Windows.Forms.Label();
            this.tpCombo = new System.Windows.Forms.TabPage();
            this.dgvModalSum = new System.Windows.Forms.DataGridView();
            this.dgvModalModes = new System.Windows.Forms.DataGridView();
            this.tpModalSum = new System.Windows.Forms.TabPage();
            this.tpModalModes = new System.Windows.Forms.TabPage();
            this.tabModal = new ViewHost();
            this.lblNoteModal = new System.Windows.Forms.Label();
            this.tpModal = new System.Windows.Forms.TabPage();
            this.dgvPDelta = new System.Windows.Forms.DataGridView();
            this.dgvDiaph = new System.Windows.Forms.DataGridView();
            this.dgvRigid = new System.Windows.Forms.DataGridView();
            this.tpPDelta = new System.Windows.Forms.TabPage();
            this.tpDiaph = new System.Windows.Forms.TabPage();
            this.tpRigid = new System.Windows.Forms.TabPage();
            this.tabSettings = new ViewHost();
            this.lblNoteSettings = new System.Windows.Forms.Label();
            this.tpSettings = new System.Windows.Forms.TabPage();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.tpLog = new System.Windows.Forms.TabPage();
            this.tabMain = new ViewHost();
            this.dgvPunch = new System.Windows.Forms.DataGridView();
            this.lblNotePunch = new System.Windows.Forms.Label();
            this.tpPunch = new System.Windows.Forms.TabPage();
            this.dgvSoil = new System.Windows.Forms.DataGridView();
            this.dgvDiff = new System.Windows.Forms.DataGridView();
            this.tpSoilSum = new System.Windows.Forms.TabPage();
            this.tpDiff = new System.Windows.Forms.TabPage();
            this.tabSoil = new ViewHost();
            this.lblNoteSoil = new System.Windows.Forms.Label();
            this.clbCombos = new System.Windows.Forms.CheckedListBox();
            this.lblSoilCombos = new System.Windows.Forms.Label();
            this.lblLimit = new System.Windows.Forms.Label();
            this.txtLimit = new System.Windows.Forms.TextBox();
            this.flpLimit = new System.Windows.Forms.FlowLayoutPanel();
            this.btnSoil = new ModernButton();
            this.pnlSoilSide = new System.Windows.Forms.Panel();
            this.tpSoil = new System.Windows.Forms.TabPage();
            this.txtSafeLog = new System.Windows.Forms.TextBox();
            this.tpSafeLog = new System.Windows.Forms.TabPage();
            this.tabSafe = new ViewHost();
            this.lblSectionTitle = new System.Windows.Forms.Label();
            this.lblSectionNote = new System.Windows.Forms.Label();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.chkIssuesOnly = new System.Windows.Forms.CheckBox();
            this.flpTools = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlSectionHead = new System.Windows.Forms.Panel();
            this.lblOverviewSummary = new System.Windows.Forms.Label();
            this.flpCards = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlOverview = new System.Windows.Forms.Panel();
            this.pnlContent = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.tspBusy = new System.Windows.Forms.ToolStripProgressBar();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.flpHeaderStart.SuspendLayout();
            this.flpHeaderEnd.SuspendLayout();
            this.pnlHeader.SuspendLayout();
            this.flpMode.SuspendLayout();
            this.flpNav.SuspendLayout();
            this.pnlSidebar.SuspendLayout();
            this.tpSeis.SuspendLayout();
            this.pnlDriftSide.SuspendLayout();
            this.tpDrift.SuspendLayout();
            this.tpEcc.SuspendLayout();
            this.tpGrav.SuspendLayout();
            this.tpUnl.SuspendLayout();
            this.flpShearY.SuspendLayout();
            this.flpShearX.SuspendLayout();
            this.tpShear.SuspendLayout();
            this.tpModsSec.SuspendLayout();
            this.tpModsEl.SuspendLayout();
            this.tabMods.SuspendLayout();
            this.tpMods.SuspendLayout();
            this.tpCombo.SuspendLayout();
            this.tpModalSum.SuspendLayout();
            this.tpModalModes.SuspendLayout();
            this.tabModal.SuspendLayout();
            this.tpModal.SuspendLayout();
            this.tpPDelta.SuspendLayout();
            this.tpDiaph.SuspendLayout();
            this.tpRigid.SuspendLayout();
            this.tabSettings.SuspendLayout();
            this.tpSettings.SuspendLayout();
            this.tpLog.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tpPunch.SuspendLayout();
            this.tpSoilSum.SuspendLayout();
            this.tpDiff.SuspendLayout();
            this.tabSoil.SuspendLayout();
            this.flpLimit.SuspendLayout();
            this.pnlSoilSide.SuspendLayout();
            this.tpSoil.SuspendLayout();
            this.tpSafeLog.SuspendLayout();
            this.tabSafe.SuspendLayout();
            this.flpTools.SuspendLayout();
            this.pnlSectionHead.SuspendLayout();
            this.flpCards.SuspendLayout();
            this.pnlOverview.SuspendLayout();
            this.pnlContent.SuspendLayout();
            this.statusStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSeis)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDrift)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvEcc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvGrav)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvUnl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvShear)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvModsSec)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvModsEl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCombo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvModalSum)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvModalModes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPDelta)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDiaph)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRigid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPunch)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSoil)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDiff)).BeginInit();
            this.SuspendLayout();
            // 
            // cmbProgram
            // 
            this.cmbProgram.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProgram.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbProgram.Items.AddRange(new object[] { "ETABS", "SAFE" });
            this.cmbProgram.Margin = new System.Windows.Forms.Padding(4, 7, 4, 3);
            this.cmbProgram.Name = "cmbProgram";
            this.cmbProgram.Size = new System.Drawing.Size(80, 22);
            this.cmbProgram.SelectedIndexChanged += new System.EventHandler(this.cmbProgram_SelectedIndexChanged);
            this.cmbProgram.Visible = false;
            // 
            // btnConnect
            // 
            this.btnConnect.AutoSize = true;
            this.btnConnect.Glyph = "\uE703";
            this.btnConnect.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(120, 34);
            this.btnConnect.Text = "اتصال به ETABS";
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // lblUnit
            // 
            this.lblUnit.AutoSize = true;
            this.lblUnit.Margin = new System.Windows.Forms.Padding(8, 11, 3, 0);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Text = "واحد";
            // 
            // cmbUnits
            // 
            this.cmbUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbUnits.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbUnits.Items.AddRange(new object[] {
            "kgf - m",
            "Ton - m",
            "kN - m",
            "N - mm",
            "kgf - cm"});
            this.cmbUnits.Margin = new System.Windows.Forms.Padding(4, 7, 4, 3);
            this.cmbUnits.Name = "cmbUnits";
            this.cmbUnits.Size = new System.Drawing.Size(96, 22);
            // 
            // lblModel
            // 
            this.lblModel.AutoSize = true;
            this.lblModel.Margin = new System.Windows.Forms.Padding(14, 11, 3, 0);
            this.lblModel.Name = "lblModel";
            this.lblModel.Text = "● متصل نیست";
            // 
            // btnRead
            // 
            this.btnRead.AutoSize = true;
            this.btnRead.Glyph = "\uE72C";
            this.btnRead.Primary = true;
            this.btnRead.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(150, 34);
            this.btnRead.Text = "خواندن همه اطلاعات";
            this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
            // 
            // btnExport
            // 
            this.btnExport.AutoSize = true;
            this.btnExport.Glyph = "\uE896";
            this.btnExport.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(90, 34);
            this.btnExport.Text = "Excel";
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.AutoSize = true;
            this.btnPrint.Glyph = "\uE749";
            this.btnPrint.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(110, 34);
            this.btnPrint.Text = "چاپ گزارش";
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnPageSetup
            // 
            this.btnPageSetup.AutoSize = true;
            this.btnPageSetup.Glyph = "\uE713";
            this.btnPageSetup.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnPageSetup.Name = "btnPageSetup";
            this.btnPageSetup.Size = new System.Drawing.Size(40, 34);
            this.btnPageSetup.Text = "";
            this.btnPageSetup.Click += new System.EventHandler(this.btnPageSetup_Click);
            // 
            // flpHeaderStart
            // 
            this.flpHeaderStart.Controls.Add(this.lblModel);
            this.flpHeaderStart.Controls.Add(this.btnConnect);
            this.flpHeaderStart.Controls.Add(this.lblUnit);
            this.flpHeaderStart.Controls.Add(this.cmbUnits);
            this.flpHeaderStart.AutoSize = true;
            this.flpHeaderStart.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpHeaderStart.Dock = System.Windows.Forms.DockStyle.Right;
            this.flpHeaderStart.Name = "flpHeaderStart";
            this.flpHeaderStart.WrapContents = false;
            // 
            // flpHeaderEnd
            // 
            this.flpHeaderEnd.Controls.Add(this.btnRead);
            this.flpHeaderEnd.Controls.Add(this.btnExport);
            this.flpHeaderEnd.Controls.Add(this.btnPrint);
            this.flpHeaderEnd.Controls.Add(this.btnPageSetup);
            this.flpHeaderEnd.AutoSize = true;
            this.flpHeaderEnd.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpHeaderEnd.Dock = System.Windows.Forms.DockStyle.Left;
            this.flpHeaderEnd.Name = "flpHeaderEnd";
            this.flpHeaderEnd.WrapContents = false;
            // 
            // pnlHeader
            // 
            this.pnlHeader.Controls.Add(this.flpHeaderEnd);
            this.pnlHeader.Controls.Add(this.flpHeaderStart);
            this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Padding = new System.Windows.Forms.Padding(16, 12, 16, 10);
            this.pnlHeader.Size = new System.Drawing.Size(1100, 62);
            // 
            // lblBrand
            // 
            this.lblBrand.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblBrand.Name = "lblBrand";
            this.lblBrand.Padding = new System.Windows.Forms.Padding(4, 6, 4, 0);
            this.lblBrand.Size = new System.Drawing.Size(224, 34);
            this.lblBrand.Text = "Model Checker";
            // 
            // lblBrandSub
            // 
            this.lblBrandSub.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblBrandSub.Name = "lblBrandSub";
            this.lblBrandSub.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblBrandSub.Size = new System.Drawing.Size(224, 30);
            this.lblBrandSub.Text = "بررسی مدل\u200Cهای ETABS و SAFE";
            // 
            // btnModeEtabs
            // 
            this.btnModeEtabs.AutoSize = true;
            this.btnModeEtabs.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnModeEtabs.Name = "btnModeEtabs";
            this.btnModeEtabs.Size = new System.Drawing.Size(108, 34);
            this.btnModeEtabs.Text = "ETABS";
            this.btnModeEtabs.Click += new System.EventHandler(this.btnModeEtabs_Click);
            // 
            // btnModeSafe
            // 
            this.btnModeSafe.AutoSize = true;
            this.btnModeSafe.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnModeSafe.Name = "btnModeSafe";
            this.btnModeSafe.Size = new System.Drawing.Size(108, 34);
            this.btnModeSafe.Text = "SAFE";
            this.btnModeSafe.Click += new System.EventHandler(this.btnModeSafe_Click);
            this.btnModeEtabs.AutoSize = false;
            this.btnModeSafe.AutoSize = false;
            // 
            // flpMode
            // 
            this.flpMode.Controls.Add(this.btnModeEtabs);
            this.flpMode.Controls.Add(this.btnModeSafe);
            this.flpMode.Dock = System.Windows.Forms.DockStyle.Top;
            this.flpMode.Name = "flpMode";
            this.flpMode.Size = new System.Drawing.Size(224, 44);
            this.flpMode.WrapContents = false;
            // 
            // lblNavHeader
            // 
            this.lblNavHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNavHeader.Name = "lblNavHeader";
            this.lblNavHeader.Padding = new System.Windows.Forms.Padding(4, 12, 4, 0);
            this.lblNavHeader.Size = new System.Drawing.Size(224, 34);
            this.lblNavHeader.Text = "بخش\u200Cها";
            // 
            // flpNav
            // 
            this.flpNav.AutoScroll = true;
            this.flpNav.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpNav.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpNav.Name = "flpNav";
            this.flpNav.WrapContents = false;
            // 
            // btnTheme
            // 
            this.btnTheme.AutoSize = true;
            this.btnTheme.Glyph = "\uE708";
            this.btnTheme.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnTheme.Name = "btnTheme";
            this.btnTheme.Size = new System.Drawing.Size(224, 34);
            this.btnTheme.Text = "حالت تیره";
            this.btnTheme.Click += new System.EventHandler(this.btnTheme_Click);
            this.btnTheme.AutoSize = false;
            this.btnTheme.Dock = System.Windows.Forms.DockStyle.Bottom;
            // 
            // pnlSidebar
            // 
            this.pnlSidebar.Controls.Add(this.flpNav);
            this.pnlSidebar.Controls.Add(this.btnTheme);
            this.pnlSidebar.Controls.Add(this.lblNavHeader);
            this.pnlSidebar.Controls.Add(this.flpMode);
            this.pnlSidebar.Controls.Add(this.lblBrandSub);
            this.pnlSidebar.Controls.Add(this.lblBrand);
            this.pnlSidebar.Controls.Add(this.cmbProgram);
            this.pnlSidebar.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlSidebar.Name = "pnlSidebar";
            this.pnlSidebar.Padding = new System.Windows.Forms.Padding(12, 14, 12, 12);
            this.pnlSidebar.Size = new System.Drawing.Size(248, 760);
            // 
            // dgvSeis
            // 
            this.dgvSeis.AllowUserToAddRows = false;
            this.dgvSeis.AllowUserToDeleteRows = false;
            this.dgvSeis.AllowUserToResizeRows = false;
            this.dgvSeis.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvSeis.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSeis.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvSeis.Name = "dgvSeis";
            this.dgvSeis.ReadOnly = true;
            this.dgvSeis.RowHeadersVisible = false;
            this.dgvSeis.TabIndex = 0;
            // 
            // lblNoteSeis
            // 
            this.lblNoteSeis.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteSeis.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteSeis.Name = "lblNoteSeis";
            this.lblNoteSeis.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteSeis.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteSeis.Text = "ردیف قرمز: محدوده طبقات اعمال بار زلزله با طبقات واقعی مدل (Base تا آخرین طبقه) یکسان نیست.";
            this.lblNoteSeis.Visible = false;
            // 
            // tpSeis
            // 
            this.tpSeis.Controls.Add(this.dgvSeis);
            this.tpSeis.Controls.Add(this.lblNoteSeis);
            this.tpSeis.Name = "tpSeis";
            this.tpSeis.Padding = new System.Windows.Forms.Padding(0);
            this.tpSeis.Text = "ضرایب زلزله";
            this.tpSeis.UseVisualStyleBackColor = false;
            // 
            // dgvDrift
            // 
            this.dgvDrift.AllowUserToAddRows = false;
            this.dgvDrift.AllowUserToDeleteRows = false;
            this.dgvDrift.AllowUserToResizeRows = false;
            this.dgvDrift.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvDrift.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDrift.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvDrift.Name = "dgvDrift";
            this.dgvDrift.ReadOnly = true;
            this.dgvDrift.RowHeadersVisible = false;
            this.dgvDrift.TabIndex = 0;
            // 
            // lblNoteDrift
            // 
            this.lblNoteDrift.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteDrift.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteDrift.Name = "lblNoteDrift";
            this.lblNoteDrift.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteDrift.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteDrift.Text = "زرد: نسبت > 1.2 (نامنظمی پیچشی) ، قرمز: نسبت > 1.4 (شدید). پیش\u200Cفرض فقط راستای غالب هر حالت بار نمایش داده می\u200Cشود.";
            this.lblNoteDrift.Visible = false;
            // 
            // lstDriftCases
            // 
            this.lstDriftCases.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstDriftCases.IntegralHeight = false;
            this.lstDriftCases.Name = "lstDriftCases";
            this.lstDriftCases.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            // 
            // chkBothDirs
            // 
            this.chkBothDirs.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.chkBothDirs.Name = "chkBothDirs";
            this.chkBothDirs.Size = new System.Drawing.Size(200, 26);
            this.chkBothDirs.Text = "نمایش هر دو راستا";
            this.chkBothDirs.UseVisualStyleBackColor = true;
            // 
            // btnDrift
            // 
            this.btnDrift.AutoSize = true;
            this.btnDrift.Glyph = "\uE72C";
            this.btnDrift.Primary = true;
            this.btnDrift.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnDrift.Name = "btnDrift";
            this.btnDrift.Size = new System.Drawing.Size(200, 34);
            this.btnDrift.Text = "نمایش دریفت";
            this.btnDrift.Click += new System.EventHandler(this.btnDrift_Click);
            this.btnDrift.AutoSize = false;
            this.btnDrift.Dock = System.Windows.Forms.DockStyle.Bottom;
            // 
            // lblDriftCases
            // 
            this.lblDriftCases.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblDriftCases.Name = "lblDriftCases";
            this.lblDriftCases.Size = new System.Drawing.Size(200, 22);
            this.lblDriftCases.Text = "حالات بار:";
            // 
            // pnlDriftSide
            // 
            this.pnlDriftSide.Controls.Add(this.lstDriftCases);
            this.pnlDriftSide.Controls.Add(this.chkBothDirs);
            this.pnlDriftSide.Controls.Add(this.btnDrift);
            this.pnlDriftSide.Controls.Add(this.lblDriftCases);
            this.pnlDriftSide.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlDriftSide.Name = "pnlDriftSide";
            this.pnlDriftSide.Padding = new System.Windows.Forms.Padding(0, 0, 14, 0);
            this.pnlDriftSide.Size = new System.Drawing.Size(220, 500);
            // 
            // tpDrift
            // 
            this.tpDrift.Controls.Add(this.dgvDrift);
            this.tpDrift.Controls.Add(this.pnlDriftSide);
            this.tpDrift.Controls.Add(this.lblNoteDrift);
            this.tpDrift.Name = "tpDrift";
            this.tpDrift.Padding = new System.Windows.Forms.Padding(0);
            this.tpDrift.Text = "دریفت";
            this.tpDrift.UseVisualStyleBackColor = false;
            // 
            // dgvEcc
            // 
            this.dgvEcc.AllowUserToAddRows = false;
            this.dgvEcc.AllowUserToDeleteRows = false;
            this.dgvEcc.AllowUserToResizeRows = false;
            this.dgvEcc.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvEcc.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvEcc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvEcc.Name = "dgvEcc";
            this.dgvEcc.ReadOnly = true;
            this.dgvEcc.RowHeadersVisible = false;
            this.dgvEcc.TabIndex = 0;
            // 
            // lblNoteEcc
            // 
            this.lblNoteEcc.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteEcc.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteEcc.Name = "lblNoteEcc";
            this.lblNoteEcc.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteEcc.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteEcc.Text = "ابعاد پلان از محدوده سطوح کف هر طبقه (یا تیرها) محاسبه شده است.";
            this.lblNoteEcc.Visible = false;
            // 
            // tpEcc
            // 
            this.tpEcc.Controls.Add(this.dgvEcc);
            this.tpEcc.Controls.Add(this.lblNoteEcc);
            this.tpEcc.Name = "tpEcc";
            this.tpEcc.Padding = new System.Windows.Forms.Padding(0);
            this.tpEcc.Text = "خروج از مرکزیت";
            this.tpEcc.UseVisualStyleBackColor = false;
            // 
            // dgvGrav
            // 
            this.dgvGrav.AllowUserToAddRows = false;
            this.dgvGrav.AllowUserToDeleteRows = false;
            this.dgvGrav.AllowUserToResizeRows = false;
            this.dgvGrav.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvGrav.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvGrav.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvGrav.Name = "dgvGrav";
            this.dgvGrav.ReadOnly = true;
            this.dgvGrav.RowHeadersVisible = false;
            this.dgvGrav.TabIndex = 0;
            // 
            // lblNoteGrav
            // 
            this.lblNoteGrav.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteGrav.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteGrav.Name = "lblNoteGrav";
            this.lblNoteGrav.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteGrav.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteGrav.Text = "«سطح» = بار روی سطوح (اعداد: مقادیر بار یکنواخت)، «تیر» = بار مستقیم روی قاب. قرمز: طبقه بدون بار ثقلی؛ زرد: طبقه بدون هیچ بار زنده.";
            this.lblNoteGrav.Visible = false;
            // 
            // tpGrav
            // 
            this.tpGrav.Controls.Add(this.dgvGrav);
            this.tpGrav.Controls.Add(this.lblNoteGrav);
            this.tpGrav.Name = "tpGrav";
            this.tpGrav.Padding = new System.Windows.Forms.Padding(0);
            this.tpGrav.Text = "بارهای ثقلی";
            this.tpGrav.UseVisualStyleBackColor = false;
            // 
            // dgvUnl
            // 
            this.dgvUnl.AllowUserToAddRows = false;
            this.dgvUnl.AllowUserToDeleteRows = false;
            this.dgvUnl.AllowUserToResizeRows = false;
            this.dgvUnl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvUnl.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvUnl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvUnl.Name = "dgvUnl";
            this.dgvUnl.ReadOnly = true;
            this.dgvUnl.RowHeadersVisible = false;
            this.dgvUnl.TabIndex = 0;
            // 
            // lblNoteUnl
            // 
            this.lblNoteUnl.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteUnl.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteUnl.Name = "lblNoteUnl";
            this.lblNoteUnl.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteUnl.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteUnl.Text = "سطوح کف، رمپ و Null که هیچ باری (در هیچ الگویی) ندارند؛ بازشوها و دیوارها حذف شده\u200Cاند.";
            this.lblNoteUnl.Visible = false;
            // 
            // tpUnl
            // 
            this.tpUnl.Controls.Add(this.dgvUnl);
            this.tpUnl.Controls.Add(this.lblNoteUnl);
            this.tpUnl.Name = "tpUnl";
            this.tpUnl.Padding = new System.Windows.Forms.Padding(0);
            this.tpUnl.Text = "سطوح بدون بار";
            this.tpUnl.UseVisualStyleBackColor = false;
            // 
            // dgvShear
            // 
            this.dgvShear.AllowUserToAddRows = false;
            this.dgvShear.AllowUserToDeleteRows = false;
            this.dgvShear.AllowUserToResizeRows = false;
            this.dgvShear.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvShear.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvShear.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvShear.Name = "dgvShear";
            this.dgvShear.ReadOnly = true;
            this.dgvShear.RowHeadersVisible = false;
            this.dgvShear.TabIndex = 0;
            // 
            // lblNoteShear
            // 
            this.lblNoteShear.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteShear.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteShear.Name = "lblNoteShear";
            this.lblNoteShear.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteShear.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteShear.Text = "برش پایه از Base Reactions؛ برای حالات طیفی مقدار حداکثر قدرمطلق درنظر گرفته شده است.";
            this.lblNoteShear.Visible = false;
            // 
            // lblX1
            // 
            this.lblX1.AutoSize = true;
            this.lblX1.Margin = new System.Windows.Forms.Padding(8, 11, 3, 0);
            this.lblX1.Name = "lblX1";
            this.lblX1.Text = "راستای X:  حالت ۱";
            // 
            // cmbX1
            // 
            this.cmbX1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbX1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbX1.Margin = new System.Windows.Forms.Padding(4, 7, 4, 3);
            this.cmbX1.Name = "cmbX1";
            this.cmbX1.Size = new System.Drawing.Size(180, 22);
            // 
            // lblX2
            // 
            this.lblX2.AutoSize = true;
            this.lblX2.Margin = new System.Windows.Forms.Padding(8, 11, 3, 0);
            this.lblX2.Name = "lblX2";
            this.lblX2.Text = "حالت ۲";
            // 
            // cmbX2
            // 
            this.cmbX2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbX2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbX2.Margin = new System.Windows.Forms.Padding(4, 7, 4, 3);
            this.cmbX2.Name = "cmbX2";
            this.cmbX2.Size = new System.Drawing.Size(180, 22);
            // 
            // btnShear
            // 
            this.btnShear.AutoSize = true;
            this.btnShear.Glyph = "\uE8EF";
            this.btnShear.Primary = true;
            this.btnShear.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnShear.Name = "btnShear";
            this.btnShear.Size = new System.Drawing.Size(90, 34);
            this.btnShear.Text = "محاسبه";
            this.btnShear.Click += new System.EventHandler(this.btnShear_Click);
            // 
            // lblY1
            // 
            this.lblY1.AutoSize = true;
            this.lblY1.Margin = new System.Windows.Forms.Padding(8, 11, 3, 0);
            this.lblY1.Name = "lblY1";
            this.lblY1.Text = "راستای Y:  حالت ۱";
            // 
            // cmbY1
            // 
            this.cmbY1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbY1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbY1.Margin = new System.Windows.Forms.Padding(4, 7, 4, 3);
            this.cmbY1.Name = "cmbY1";
            this.cmbY1.Size = new System.Drawing.Size(180, 22);
            // 
            // lblY2
            // 
            this.lblY2.AutoSize = true;
            this.lblY2.Margin = new System.Windows.Forms.Padding(8, 11, 3, 0);
            this.lblY2.Name = "lblY2";
            this.lblY2.Text = "حالت ۲";
            // 
            // cmbY2
            // 
            this.cmbY2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbY2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbY2.Margin = new System.Windows.Forms.Padding(4, 7, 4, 3);
            this.cmbY2.Name = "cmbY2";
            this.cmbY2.Size = new System.Drawing.Size(180, 22);
            // 
            // flpShearY
            // 
            this.flpShearY.Controls.Add(this.lblY1);
            this.flpShearY.Controls.Add(this.cmbY1);
            this.flpShearY.Controls.Add(this.lblY2);
            this.flpShearY.Controls.Add(this.cmbY2);
            this.flpShearY.Dock = System.Windows.Forms.DockStyle.Top;
            this.flpShearY.Name = "flpShearY";
            this.flpShearY.Padding = new System.Windows.Forms.Padding(3);
            this.flpShearY.Size = new System.Drawing.Size(1200, 36);
            this.flpShearY.WrapContents = false;
            // 
            // flpShearX
            // 
            this.flpShearX.Controls.Add(this.lblX1);
            this.flpShearX.Controls.Add(this.cmbX1);
            this.flpShearX.Controls.Add(this.lblX2);
            this.flpShearX.Controls.Add(this.cmbX2);
            this.flpShearX.Controls.Add(this.btnShear);
            this.flpShearX.Dock = System.Windows.Forms.DockStyle.Top;
            this.flpShearX.Name = "flpShearX";
            this.flpShearX.Padding = new System.Windows.Forms.Padding(3);
            this.flpShearX.Size = new System.Drawing.Size(1200, 36);
            this.flpShearX.WrapContents = false;
            // 
            // tpShear
            // 
            this.tpShear.Controls.Add(this.dgvShear);
            this.tpShear.Controls.Add(this.lblNoteShear);
            this.tpShear.Controls.Add(this.flpShearY);
            this.tpShear.Controls.Add(this.flpShearX);
            this.tpShear.Name = "tpShear";
            this.tpShear.Padding = new System.Windows.Forms.Padding(0);
            this.tpShear.Text = "نسبت برش پایه";
            this.tpShear.UseVisualStyleBackColor = false;
            // 
            // dgvModsSec
            // 
            this.dgvModsSec.AllowUserToAddRows = false;
            this.dgvModsSec.AllowUserToDeleteRows = false;
            this.dgvModsSec.AllowUserToResizeRows = false;
            this.dgvModsSec.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvModsSec.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvModsSec.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvModsSec.Name = "dgvModsSec";
            this.dgvModsSec.ReadOnly = true;
            this.dgvModsSec.RowHeadersVisible = false;
            this.dgvModsSec.TabIndex = 0;
            // 
            // dgvModsEl
            // 
            this.dgvModsEl.AllowUserToAddRows = false;
            this.dgvModsEl.AllowUserToDeleteRows = false;
            this.dgvModsEl.AllowUserToResizeRows = false;
            this.dgvModsEl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvModsEl.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvModsEl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvModsEl.Name = "dgvModsEl";
            this.dgvModsEl.ReadOnly = true;
            this.dgvModsEl.RowHeadersVisible = false;
            this.dgvModsEl.TabIndex = 0;
            // 
            // tpModsSec
            // 
            this.tpModsSec.Controls.Add(this.dgvModsSec);
            this.tpModsSec.Name = "tpModsSec";
            this.tpModsSec.Padding = new System.Windows.Forms.Padding(0);
            this.tpModsSec.Text = "در سطح تعریف مقطع";
            this.tpModsSec.UseVisualStyleBackColor = false;
            // 
            // tpModsEl
            // 
            this.tpModsEl.Controls.Add(this.dgvModsEl);
            this.tpModsEl.Name = "tpModsEl";
            this.tpModsEl.Padding = new System.Windows.Forms.Padding(0);
            this.tpModsEl.Text = "در سطح المان (گروه\u200Cبندی\u200Cشده)";
            this.tpModsEl.UseVisualStyleBackColor = false;
            // 
            // tabMods
            // 
            this.tabMods.Controls.Add(this.tpModsSec);
            this.tabMods.Controls.Add(this.tpModsEl);
            this.tabMods.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMods.Name = "tabMods";
            this.tabMods.SelectedIndex = 0;
            // 
            // lblNoteMods
            // 
            this.lblNoteMods.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteMods.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteMods.Name = "lblNoteMods";
            this.lblNoteMods.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteMods.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteMods.Text = "فقط ضرایب غیر از ۱ نمایش داده می\u200Cشوند. ضریب مؤثر = ضریب مقطع × ضریب المان. آبی: المان\u200Cهایی که ضریب جداگانه گرفته\u200Cاند.";
            this.lblNoteMods.Visible = false;
            // 
            // tpMods
            // 
            this.tpMods.Controls.Add(this.tabMods);
            this.tpMods.Controls.Add(this.lblNoteMods);
            this.tpMods.Name = "tpMods";
            this.tpMods.Padding = new System.Windows.Forms.Padding(0);
            this.tpMods.Text = "ضرایب اصلاح سختی";
            this.tpMods.UseVisualStyleBackColor = false;
            // 
            // dgvCombo
            // 
            this.dgvCombo.AllowUserToAddRows = false;
            this.dgvCombo.AllowUserToDeleteRows = false;
            this.dgvCombo.AllowUserToResizeRows = false;
            this.dgvCombo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvCombo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvCombo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvCombo.Name = "dgvCombo";
            this.dgvCombo.ReadOnly = true;
            this.dgvCombo.RowHeadersVisible = false;
            this.dgvCombo.TabIndex = 0;
            // 
            // lblNoteCombo
            // 
            this.lblNoteCombo.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteCombo.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteCombo.Name = "lblNoteCombo";
            this.lblNoteCombo.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteCombo.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteCombo.Text = "ترکیبات بار انتخاب\u200Cشده برای طراحی هر دسته. زرد: شامل ترکیبات پیش\u200Cفرض ETABS (DCon/DStl/...)؛ قرمز: برای این نوع المان هیچ ترکیبی انتخاب نشده است.";
            this.lblNoteCombo.Visible = false;
            // 
            // tpCombo
            // 
            this.tpCombo.Controls.Add(this.dgvCombo);
            this.tpCombo.Controls.Add(this.lblNoteCombo);
            this.tpCombo.Name = "tpCombo";
            this.tpCombo.Padding = new System.Windows.Forms.Padding(0);
            this.tpCombo.Text = "ترکیبات طراحی";
            this.tpCombo.UseVisualStyleBackColor = false;
            // 
            // dgvModalSum
            // 
            this.dgvModalSum.AllowUserToAddRows = false;
            this.dgvModalSum.AllowUserToDeleteRows = false;
            this.dgvModalSum.AllowUserToResizeRows = false;
            this.dgvModalSum.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvModalSum.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvModalSum.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvModalSum.Name = "dgvModalSum";
            this.dgvModalSum.ReadOnly = true;
            this.dgvModalSum.RowHeadersVisible = false;
            this.dgvModalSum.TabIndex = 0;
            // 
            // dgvModalModes
            // 
            this.dgvModalModes.AllowUserToAddRows = false;
            this.dgvModalModes.AllowUserToDeleteRows = false;
            this.dgvModalModes.AllowUserToResizeRows = false;
            this.dgvModalModes.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvModalModes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvModalModes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvModalModes.Name = "dgvModalModes";
            this.dgvModalModes.ReadOnly = true;
            this.dgvModalModes.RowHeadersVisible = false;
            this.dgvModalModes.TabIndex = 0;
            // 
            // tpModalSum
            // 
            this.tpModalSum.Controls.Add(this.dgvModalSum);
            this.tpModalSum.Name = "tpModalSum";
            this.tpModalSum.Padding = new System.Windows.Forms.Padding(0);
            this.tpModalSum.Text = "خلاصه";
            this.tpModalSum.UseVisualStyleBackColor = false;
            // 
            // tpModalModes
            // 
            this.tpModalModes.Controls.Add(this.dgvModalModes);
            this.tpModalModes.Name = "tpModalModes";
            this.tpModalModes.Padding = new System.Windows.Forms.Padding(0);
            this.tpModalModes.Text = "همه مودها";
            this.tpModalModes.UseVisualStyleBackColor = false;
            // 
            // tabModal
            // 
            this.tabModal.Controls.Add(this.tpModalSum);
            this.tabModal.Controls.Add(this.tpModalModes);
            this.tabModal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabModal.Name = "tabModal";
            this.tabModal.SelectedIndex = 0;
            // 
            // lblNoteModal
            // 
            this.lblNoteModal.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteModal.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteModal.Name = "lblNoteModal";
            this.lblNoteModal.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteModal.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteModal.Text = "قرمز: مجموع جرم مؤثر کمتر از ۹۰٪ یا مود اول پیچشی. در جدول مودها، آبی: مود غالب هر راستا؛ زرد: مودی که جرم تجمعی در آن به ۹۰٪ می\u200Cرسد.";
            this.lblNoteModal.Visible = false;
            // 
            // tpModal
            // 
            this.tpModal.Controls.Add(this.tabModal);
            this.tpModal.Controls.Add(this.lblNoteModal);
            this.tpModal.Name = "tpModal";
            this.tpModal.Padding = new System.Windows.Forms.Padding(0);
            this.tpModal.Text = "مودال و پریود";
            this.tpModal.UseVisualStyleBackColor = false;
            // 
            // dgvPDelta
            // 
            this.dgvPDelta.AllowUserToAddRows = false;
            this.dgvPDelta.AllowUserToDeleteRows = false;
            this.dgvPDelta.AllowUserToResizeRows = false;
            this.dgvPDelta.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvPDelta.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvPDelta.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvPDelta.Name = "dgvPDelta";
            this.dgvPDelta.ReadOnly = true;
            this.dgvPDelta.RowHeadersVisible = false;
            this.dgvPDelta.TabIndex = 0;
            // 
            // dgvDiaph
            // 
            this.dgvDiaph.AllowUserToAddRows = false;
            this.dgvDiaph.AllowUserToDeleteRows = false;
            this.dgvDiaph.AllowUserToResizeRows = false;
            this.dgvDiaph.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvDiaph.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDiaph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvDiaph.Name = "dgvDiaph";
            this.dgvDiaph.ReadOnly = true;
            this.dgvDiaph.RowHeadersVisible = false;
            this.dgvDiaph.TabIndex = 0;
            // 
            // dgvRigid
            // 
            this.dgvRigid.AllowUserToAddRows = false;
            this.dgvRigid.AllowUserToDeleteRows = false;
            this.dgvRigid.AllowUserToResizeRows = false;
            this.dgvRigid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvRigid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvRigid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvRigid.Name = "dgvRigid";
            this.dgvRigid.ReadOnly = true;
            this.dgvRigid.RowHeadersVisible = false;
            this.dgvRigid.TabIndex = 0;
            // 
            // tpPDelta
            // 
            this.tpPDelta.Controls.Add(this.dgvPDelta);
            this.tpPDelta.Name = "tpPDelta";
            this.tpPDelta.Padding = new System.Windows.Forms.Padding(0);
            this.tpPDelta.Text = "P-Delta";
            this.tpPDelta.UseVisualStyleBackColor = false;
            // 
            // tpDiaph
            // 
            this.tpDiaph.Controls.Add(this.dgvDiaph);
            this.tpDiaph.Name = "tpDiaph";
            this.tpDiaph.Padding = new System.Windows.Forms.Padding(0);
            this.tpDiaph.Text = "دیافراگم طبقات";
            this.tpDiaph.UseVisualStyleBackColor = false;
            // 
            // tpRigid
            // 
            this.tpRigid.Controls.Add(this.dgvRigid);
            this.tpRigid.Name = "tpRigid";
            this.tpRigid.Padding = new System.Windows.Forms.Padding(0);
            this.tpRigid.Text = "ناحیه صلب انتهای اعضا";
            this.tpRigid.UseVisualStyleBackColor = false;
            // 
            // tabSettings
            // 
            this.tabSettings.Controls.Add(this.tpPDelta);
            this.tabSettings.Controls.Add(this.tpDiaph);
            this.tabSettings.Controls.Add(this.tpRigid);
            this.tabSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabSettings.Name = "tabSettings";
            this.tabSettings.SelectedIndex = 0;
            // 
            // lblNoteSettings
            // 
            this.lblNoteSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteSettings.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteSettings.Name = "lblNoteSettings";
            this.lblNoteSettings.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteSettings.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteSettings.Text = "قرمز: P-Delta غیرفعال یا طبقه بدون دیافراگم؛ زرد: برخی سطوح بدون دیافراگم؛ آبی: مقادیر متفاوت در یک نوع المان.";
            this.lblNoteSettings.Visible = false;
            // 
            // tpSettings
            // 
            this.tpSettings.Controls.Add(this.tabSettings);
            this.tpSettings.Controls.Add(this.lblNoteSettings);
            this.tpSettings.Name = "tpSettings";
            this.tpSettings.Padding = new System.Windows.Forms.Padding(0);
            this.tpSettings.Text = "تنظیمات تحلیل";
            this.tpSettings.UseVisualStyleBackColor = false;
            // 
            // txtLog
            // 
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.WordWrap = false;
            // 
            // tpLog
            // 
            this.tpLog.Controls.Add(this.txtLog);
            this.tpLog.Name = "tpLog";
            this.tpLog.Padding = new System.Windows.Forms.Padding(0);
            this.tpLog.Text = "پیام\u200Cها";
            this.tpLog.UseVisualStyleBackColor = false;
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tpSeis);
            this.tabMain.Controls.Add(this.tpDrift);
            this.tabMain.Controls.Add(this.tpEcc);
            this.tabMain.Controls.Add(this.tpGrav);
            this.tabMain.Controls.Add(this.tpUnl);
            this.tabMain.Controls.Add(this.tpShear);
            this.tabMain.Controls.Add(this.tpMods);
            this.tabMain.Controls.Add(this.tpCombo);
            this.tabMain.Controls.Add(this.tpModal);
            this.tabMain.Controls.Add(this.tpSettings);
            this.tabMain.Controls.Add(this.tpLog);
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            // 
            // dgvPunch
            // 
            this.dgvPunch.AllowUserToAddRows = false;
            this.dgvPunch.AllowUserToDeleteRows = false;
            this.dgvPunch.AllowUserToResizeRows = false;
            this.dgvPunch.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvPunch.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvPunch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvPunch.Name = "dgvPunch";
            this.dgvPunch.ReadOnly = true;
            this.dgvPunch.RowHeadersVisible = false;
            this.dgvPunch.TabIndex = 0;
            // 
            // lblNotePunch
            // 
            this.lblNotePunch.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNotePunch.ForeColor = System.Drawing.Color.DimGray;
            this.lblNotePunch.Name = "lblNotePunch";
            this.lblNotePunch.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNotePunch.Size = new System.Drawing.Size(1200, 36);
            this.lblNotePunch.Text = "حداکثر نسبت برش پانچ هر ستون در بین ترکیبات طراحی (مرتب از بیشترین). قرمز: نسبت بیشتر از 1 ؛ زرد: نسبت بین 0.9 و 1 یا ستونی که در جدول پانچ نیست.";
            this.lblNotePunch.Visible = false;
            // 
            // tpPunch
            // 
            this.tpPunch.Controls.Add(this.dgvPunch);
            this.tpPunch.Controls.Add(this.lblNotePunch);
            this.tpPunch.Name = "tpPunch";
            this.tpPunch.Padding = new System.Windows.Forms.Padding(0);
            this.tpPunch.Text = "برش پانچ ستون\u200Cها";
            this.tpPunch.UseVisualStyleBackColor = false;
            // 
            // dgvSoil
            // 
            this.dgvSoil.AllowUserToAddRows = false;
            this.dgvSoil.AllowUserToDeleteRows = false;
            this.dgvSoil.AllowUserToResizeRows = false;
            this.dgvSoil.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvSoil.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSoil.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvSoil.Name = "dgvSoil";
            this.dgvSoil.ReadOnly = true;
            this.dgvSoil.RowHeadersVisible = false;
            this.dgvSoil.TabIndex = 0;
            // 
            // dgvDiff
            // 
            this.dgvDiff.AllowUserToAddRows = false;
            this.dgvDiff.AllowUserToDeleteRows = false;
            this.dgvDiff.AllowUserToResizeRows = false;
            this.dgvDiff.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvDiff.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDiff.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvDiff.Name = "dgvDiff";
            this.dgvDiff.ReadOnly = true;
            this.dgvDiff.RowHeadersVisible = false;
            this.dgvDiff.TabIndex = 0;
            // 
            // tpSoilSum
            // 
            this.tpSoilSum.Controls.Add(this.dgvSoil);
            this.tpSoilSum.Name = "tpSoilSum";
            this.tpSoilSum.Padding = new System.Windows.Forms.Padding(0);
            this.tpSoilSum.Text = "تنش خاک و نشست";
            this.tpSoilSum.UseVisualStyleBackColor = false;
            // 
            // tpDiff
            // 
            this.tpDiff.Controls.Add(this.dgvDiff);
            this.tpDiff.Name = "tpDiff";
            this.tpDiff.Padding = new System.Windows.Forms.Padding(0);
            this.tpDiff.Text = "نشست تفاضلی ستون\u200Cهای مجاور";
            this.tpDiff.UseVisualStyleBackColor = false;
            // 
            // tabSoil
            // 
            this.tabSoil.Controls.Add(this.tpSoilSum);
            this.tabSoil.Controls.Add(this.tpDiff);
            this.tabSoil.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabSoil.Name = "tabSoil";
            this.tabSoil.SelectedIndex = 0;
            // 
            // lblNoteSoil
            // 
            this.lblNoteSoil.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoteSoil.ForeColor = System.Drawing.Color.DimGray;
            this.lblNoteSoil.Name = "lblNoteSoil";
            this.lblNoteSoil.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.lblNoteSoil.Size = new System.Drawing.Size(1200, 36);
            this.lblNoteSoil.Text = "تنش متوسط = جمع بار قائم تقسیم بر سطح تماس دال\u200Cها. نشست = جابه\u200Cجایی رو به پایین. ستون\u200Cهای مجاور به\u200Cصورت خودکار از روی پلان تعیین می\u200Cشوند؛ نشست تفاضلی هر جفت برای بدترین ترکیب انتخابی گزارش می\u200Cشود.";
            this.lblNoteSoil.Visible = false;
            // 
            // clbCombos
            // 
            this.clbCombos.CheckOnClick = true;
            this.clbCombos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clbCombos.IntegralHeight = false;
            this.clbCombos.Name = "clbCombos";
            // 
            // lblSoilCombos
            // 
            this.lblSoilCombos.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblSoilCombos.Name = "lblSoilCombos";
            this.lblSoilCombos.Size = new System.Drawing.Size(220, 22);
            this.lblSoilCombos.Text = "ترکیبات بار سرویس:";
            // 
            // lblLimit
            // 
            this.lblLimit.AutoSize = true;
            this.lblLimit.Margin = new System.Windows.Forms.Padding(8, 11, 3, 0);
            this.lblLimit.Name = "lblLimit";
            this.lblLimit.Text = "حد مجاز δ/L = 1/";
            // 
            // txtLimit
            // 
            this.txtLimit.Margin = new System.Windows.Forms.Padding(3, 5, 3, 3);
            this.txtLimit.Name = "txtLimit";
            this.txtLimit.Size = new System.Drawing.Size(60, 22);
            this.txtLimit.Text = "500";
            // 
            // flpLimit
            // 
            this.flpLimit.Controls.Add(this.lblLimit);
            this.flpLimit.Controls.Add(this.txtLimit);
            this.flpLimit.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flpLimit.Name = "flpLimit";
            this.flpLimit.Padding = new System.Windows.Forms.Padding(3);
            this.flpLimit.Size = new System.Drawing.Size(1200, 34);
            this.flpLimit.WrapContents = false;
            // 
            // btnSoil
            // 
            this.btnSoil.AutoSize = true;
            this.btnSoil.Glyph = "\uE8EF";
            this.btnSoil.Primary = true;
            this.btnSoil.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnSoil.Name = "btnSoil";
            this.btnSoil.Size = new System.Drawing.Size(220, 34);
            this.btnSoil.Text = "محاسبه";
            this.btnSoil.Click += new System.EventHandler(this.btnSoil_Click);
            this.btnSoil.AutoSize = false;
            this.btnSoil.Dock = System.Windows.Forms.DockStyle.Bottom;
            // 
            // pnlSoilSide
            // 
            this.pnlSoilSide.Controls.Add(this.clbCombos);
            this.pnlSoilSide.Controls.Add(this.flpLimit);
            this.pnlSoilSide.Controls.Add(this.btnSoil);
            this.pnlSoilSide.Controls.Add(this.lblSoilCombos);
            this.pnlSoilSide.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlSoilSide.Name = "pnlSoilSide";
            this.pnlSoilSide.Padding = new System.Windows.Forms.Padding(0, 0, 14, 0);
            this.pnlSoilSide.Size = new System.Drawing.Size(240, 500);
            // 
            // tpSoil
            // 
            this.tpSoil.Controls.Add(this.tabSoil);
            this.tpSoil.Controls.Add(this.pnlSoilSide);
            this.tpSoil.Controls.Add(this.lblNoteSoil);
            this.tpSoil.Name = "tpSoil";
            this.tpSoil.Padding = new System.Windows.Forms.Padding(0);
            this.tpSoil.Text = "خاک و نشست";
            this.tpSoil.UseVisualStyleBackColor = false;
            // 
            // txtSafeLog
            // 
            this.txtSafeLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSafeLog.Multiline = true;
            this.txtSafeLog.Name = "txtSafeLog";
            this.txtSafeLog.ReadOnly = true;
            this.txtSafeLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtSafeLog.WordWrap = false;
            // 
            // tpSafeLog
            // 
            this.tpSafeLog.Controls.Add(this.txtSafeLog);
            this.tpSafeLog.Name = "tpSafeLog";
            this.tpSafeLog.Padding = new System.Windows.Forms.Padding(0);
            this.tpSafeLog.Text = "پیام\u200Cها";
            this.tpSafeLog.UseVisualStyleBackColor = false;
            // 
            // tabSafe
            // 
            this.tabSafe.Controls.Add(this.tpPunch);
            this.tabSafe.Controls.Add(this.tpSoil);
            this.tabSafe.Controls.Add(this.tpSafeLog);
            this.tabSafe.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabSafe.Name = "tabSafe";
            this.tabSafe.SelectedIndex = 0;
            this.tabSafe.Visible = false;
            // 
            // lblSectionTitle
            // 
            this.lblSectionTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblSectionTitle.Name = "lblSectionTitle";
            this.lblSectionTitle.Size = new System.Drawing.Size(700, 36);
            this.lblSectionTitle.Text = "نمای کلی";
            // 
            // lblSectionNote
            // 
            this.lblSectionNote.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSectionNote.Name = "lblSectionNote";
            this.lblSectionNote.Text = "";
            // 
            // txtSearch
            // 
            this.txtSearch.Margin = new System.Windows.Forms.Padding(4, 8, 4, 3);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(220, 26);
            this.txtSearch.TextChanged += new System.EventHandler(this.txtSearch_TextChanged);
            // 
            // chkIssuesOnly
            // 
            this.chkIssuesOnly.AutoSize = true;
            this.chkIssuesOnly.Margin = new System.Windows.Forms.Padding(12, 11, 4, 3);
            this.chkIssuesOnly.Name = "chkIssuesOnly";
            this.chkIssuesOnly.Text = "فقط موارد دارای هشدار";
            this.chkIssuesOnly.CheckedChanged += new System.EventHandler(this.txtSearch_TextChanged);
            // 
            // flpTools
            // 
            this.flpTools.Controls.Add(this.txtSearch);
            this.flpTools.Controls.Add(this.chkIssuesOnly);
            this.flpTools.AutoSize = true;
            this.flpTools.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpTools.Dock = System.Windows.Forms.DockStyle.Left;
            this.flpTools.Name = "flpTools";
            this.flpTools.WrapContents = false;
            // 
            // pnlSectionHead
            // 
            this.pnlSectionHead.Controls.Add(this.lblSectionNote);
            this.pnlSectionHead.Controls.Add(this.lblSectionTitle);
            this.pnlSectionHead.Controls.Add(this.flpTools);
            this.pnlSectionHead.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSectionHead.Name = "pnlSectionHead";
            this.pnlSectionHead.Padding = new System.Windows.Forms.Padding(0, 6, 0, 10);
            this.pnlSectionHead.Size = new System.Drawing.Size(1000, 84);
            // 
            // lblOverviewSummary
            // 
            this.lblOverviewSummary.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblOverviewSummary.Name = "lblOverviewSummary";
            this.lblOverviewSummary.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblOverviewSummary.Size = new System.Drawing.Size(1000, 34);
            this.lblOverviewSummary.Text = "";
            // 
            // flpCards
            // 
            this.flpCards.AutoScroll = true;
            this.flpCards.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpCards.Name = "flpCards";
            // 
            // pnlOverview
            // 
            this.pnlOverview.Controls.Add(this.flpCards);
            this.pnlOverview.Controls.Add(this.lblOverviewSummary);
            this.pnlOverview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlOverview.Name = "pnlOverview";
            // 
            // pnlContent
            // 
            this.pnlContent.Controls.Add(this.pnlOverview);
            this.pnlContent.Controls.Add(this.tabMain);
            this.pnlContent.Controls.Add(this.tabSafe);
            this.pnlContent.Controls.Add(this.pnlSectionHead);
            this.pnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContent.Name = "pnlContent";
            this.pnlContent.Padding = new System.Windows.Forms.Padding(20, 4, 20, 16);
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Spring = true;
            this.lblStatus.Text = "ابتدا ETABS را باز کرده و «اتصال» را بزنید.";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tspBusy
            // 
            this.tspBusy.MarqueeAnimationSpeed = 30;
            this.tspBusy.Name = "tspBusy";
            this.tspBusy.Size = new System.Drawing.Size(140, 16);
            this.tspBusy.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.tspBusy.Visible = false;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus,
            this.tspBusy});
            this.statusStrip.SizingGrip = false;
            this.statusStrip.Name = "statusStrip";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1360, 800);
            this.Controls.Add(this.pnlContent);
            this.Controls.Add(this.pnlHeader);
            this.Controls.Add(this.pnlSidebar);
            this.Controls.Add(this.statusStrip);
            this.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(1040, 640);
            this.Name = "MainForm";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "بررسی مدل ETABS / SAFE";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSeis)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDrift)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvEcc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvGrav)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvUnl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvShear)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvModsSec)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvModsEl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCombo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvModalSum)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvModalModes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPDelta)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDiaph)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRigid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPunch)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSoil)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDiff)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.pnlContent.ResumeLayout(false);
            this.pnlContent.PerformLayout();
            this.pnlOverview.ResumeLayout(false);
            this.pnlOverview.PerformLayout();
            this.flpCards.ResumeLayout(false);
            this.flpCards.PerformLayout();
            this.pnlSectionHead.ResumeLayout(false);
            this.pnlSectionHead.PerformLayout();
            this.flpTools.ResumeLayout(false);
            this.flpTools.PerformLayout();
            this.tabSafe.ResumeLayout(false);
            this.tpSafeLog.ResumeLayout(false);
            this.tpSafeLog.PerformLayout();
            this.tpSoil.ResumeLayout(false);
            this.tpSoil.PerformLayout();
            this.pnlSoilSide.ResumeLayout(false);
            this.pnlSoilSide.PerformLayout();
            this.flpLimit.ResumeLayout(false);
            this.flpLimit.PerformLayout();
            this.tabSoil.ResumeLayout(false);
            this.tpDiff.ResumeLayout(false);
            this.tpDiff.PerformLayout();
            this.tpSoilSum.ResumeLayout(false);
            this.tpSoilSum.PerformLayout();
            this.tpPunch.ResumeLayout(false);
            this.tpPunch.PerformLayout();
            this.tabMain.ResumeLayout(false);
            this.tpLog.ResumeLayout(false);
            this.tpLog.PerformLayout();
            this.tpSettings.ResumeLayout(false);
            this.tpSettings.PerformLayout();
            this.tabSettings.ResumeLayout(false);
            this.tpRigid.ResumeLayout(false);
            this.tpRigid.PerformLayout();
            this.tpDiaph.ResumeLayout(false);
            this.tpDiaph.PerformLayout();
            this.tpPDelta.ResumeLayout(false);
            this.tpPDelta.PerformLayout();
            this.tpModal.ResumeLayout(false);
            this.tpModal.PerformLayout();
            this.tabModal.ResumeLayout(false);
            this.tpModalModes.ResumeLayout(false);
            this.tpModalModes.PerformLayout();
            this.tpModalSum.ResumeLayout(false);
            this.tpModalSum.PerformLayout();
            this.tpCombo.ResumeLayout(false);
            this.tpCombo.PerformLayout();
            this.tpMods.ResumeLayout(false);
            this.tpMods.PerformLayout();
            this.tabMods.ResumeLayout(false);
            this.tpModsEl.ResumeLayout(false);
            this.tpModsEl.PerformLayout();
            this.tpModsSec.ResumeLayout(false);
            this.tpModsSec.PerformLayout();
            this.tpShear.ResumeLayout(false);
            this.tpShear.PerformLayout();
            this.flpShearX.ResumeLayout(false);
            this.flpShearX.PerformLayout();
            this.flpShearY.ResumeLayout(false);
            this.flpShearY.PerformLayout();
            this.tpUnl.ResumeLayout(false);
            this.tpUnl.PerformLayout();
            this.tpGrav.ResumeLayout(false);
            this.tpGrav.PerformLayout();
            this.tpEcc.ResumeLayout(false);
            this.tpEcc.PerformLayout();
            this.tpDrift.ResumeLayout(false);
            this.tpDrift.PerformLayout();
            this.pnlDriftSide.ResumeLayout(false);
            this.pnlDriftSide.PerformLayout();
            this.tpSeis.ResumeLayout(false);
            this.tpSeis.PerformLayout();
            this.pnlSidebar.ResumeLayout(false);
            this.pnlSidebar.PerformLayout();
            this.flpNav.ResumeLayout(false);
            this.flpNav.PerformLayout();
            this.flpMode.ResumeLayout(false);
            this.flpMode.PerformLayout();
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            this.flpHeaderEnd.ResumeLayout(false);
            this.flpHeaderEnd.PerformLayout();
            this.flpHeaderStart.ResumeLayout(false);
            this.flpHeaderStart.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Licensing context

        public MainForm(WelnelorLicense client) : this()
        {
            licenseClient = client;
            this.Shown += delegate { InitializeLicensing(); };
            this.FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                if (licenseCalculating) { e.Cancel = true; return; }
                licenseCancellation.Cancel();
                if (licenseTimer != null) licenseTimer.Stop();
            };
            this.FormClosed += delegate
            {
                if (licenseTimer != null) licenseTimer.Dispose();
            };
        }

        void InitializeLicensing()
        {
            licenseLabel = new ToolStripStatusLabel("اشتراک فعال") { ForeColor = System.Drawing.Color.DarkGreen };
            ToolStripDropDownButton accountButton = new ToolStripDropDownButton("حساب و اشتراک");
            accountButton.DropDownItems.Add("ورود / بررسی اشتراک", null, delegate { ShowLicenseDialog(); });
            accountButton.DropDownItems.Add("خرید، تمدید و دستگاه\u200Cها", null, delegate
            {
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                        "https://account.example/desktop.php?app=etabs-checker") { UseShellExecute = true });
                }
                catch { MessageBox.Show("https://account.example/desktop.php?app=etabs-checker", "نشانی حساب سایت"); }
            });
            accountButton.DropDownItems.Add("خروج از حساب برنامه", null, async delegate { await LogoutLicenseAsync(); });
            statusStrip.Items.Add(new ToolStripSeparator());
            statusStrip.Items.Add(accountButton);
            statusStrip.Items.Add(licenseLabel);
            licenseTimer = new System.Windows.Forms.Timer { Interval = 30000 };
            licenseTimer.Tick += async delegate { await MonitorLicenseAsync(); };
            licenseTimer.Start();
            UpdateLicenseControls();
        }

        void UpdateLicenseControls()
        {
            if (this.IsDisposed) return;
            bool allowed = licenseClient != null && licenseClient.HasValidLease &&
                !licenseOperation && !checkingLicense && !showingLicense;
            btnConnect.Enabled = allowed;
            btnRead.Enabled = allowed && (safeMode ? safe.IsConnected : etabs.IsConnected);
            btnDrift.Enabled = btnShear.Enabled = allowed && etabs.IsConnected;
            btnSoil.Enabled = allowed && safe.IsConnected;
            cmbProgram.Enabled = cmbUnits.Enabled = !licenseOperation;
            btnModeEtabs.Enabled = btnModeSafe.Enabled = !licenseOperation;
            if (licenseLabel != null)
            {
                bool active = licenseClient != null && licenseClient.HasValidLease;
                licenseLabel.ForeColor = active ? System.Drawing.Color.DarkGreen : System.Drawing.Color.Firebrick;
                licenseLabel.Text = active ? "اشتراک فعال" : "بررسی اشتراک لازم است";
            }
        }

        async Task ExecuteLicensedAsync(Action operation)
        {
            if (licenseOperation || checkingLicense || showingLicense) return;
            licenseOperation = true;
            UpdateLicenseControls();
            try
            {
                if (licenseClient == null) throw new LicenseException("ابتدا با حساب سایت وارد شوید.");
                LicenseStatus status = await licenseClient.CheckAsync(false, licenseCancellation.Token);
                if (this.IsDisposed) return;
                if (!status.Active) throw new LicenseException(WelnelorLicense.Describe(status));
                licenseClient.ThrowIfNoLease();
                licenseCalculating = true;
                operation();
            }
            catch (Exception exception)
            {
                if (!this.IsDisposed && !(exception is OperationCanceledException))
                    MessageBox.Show(WelnelorLicense.FriendlyError(exception), "حساب و اشتراک",
                        MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
            finally
            {
                licenseCalculating = false;
                licenseOperation = false;
                if (!this.IsDisposed) UpdateLicenseControls();
            }
        }

        async Task MonitorLicenseAsync()
        {
            if (licenseOperation || checkingLicense || showingLicense || this.IsDisposed) return;
            checkingLicense = true;
            UpdateLicenseControls();
            try
            {
                await licenseClient.CheckAsync(false, licenseCancellation.Token);
            }
            catch (Exception exception)
            {
                if (!this.IsDisposed && licenseLabel != null)
                    licenseLabel.ToolTipText = WelnelorLicense.FriendlyError(exception);
            }
            finally
            {
                checkingLicense = false;
                if (!this.IsDisposed) UpdateLicenseControls();
            }
        }

        void ShowLicenseDialog()
        {
            if (licenseOperation || checkingLicense || showingLicense) return;
            showingLicense = true;
            UpdateLicenseControls();
            try
            {
                using (LicenseGateForm form = new LicenseGateForm(licenseClient)) form.ShowDialog(this);
            }
            finally
            {
                showingLicense = false;
                UpdateLicenseControls();
            }
        }

        async Task LogoutLicenseAsync()
        {
            if (licenseOperation || checkingLicense || showingLicense) return;
            if (MessageBox.Show("از حساب این برنامه خارج شوید؟ نتایج موجود برای ذخیره و چاپ باقی می\u200Cمانند.",
                    "خروج از حساب", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) != DialogResult.Yes) return;
            checkingLicense = true;
            UpdateLicenseControls();
            try
            {
                await licenseClient.LogoutAsync(licenseCancellation.Token);
            }
            catch (Exception exception)
            {
                if (!this.IsDisposed) MessageBox.Show(WelnelorLicense.FriendlyError(exception), "خروج از حساب");
            }
            finally
            {
                checkingLicense = false;
                if (!this.IsDisposed) UpdateLicenseControls();
            }
        }

        #endregion
    }
}
