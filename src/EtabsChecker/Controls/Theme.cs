/*
 * Holds the application's colors and fonts for a light and a dark mode as shared static values,
 * and paints them onto controls. The static constructor reads the saved mode from a small text
 * file and fills the palette. Changing Dark has no effect until SetPalette recomputes the colors,
 * and controls keep their old colors until Apply runs on them. Save writes the mode back for the
 * next run. TitleBar and Cue make native Windows calls and do nothing on other platforms.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EtabsChecker
{
    // رنگ‌ها و قلم‌های برنامه در دو حالت روشن و تیره؛ حالت انتخابی برای اجرای بعد نگه داشته می‌شود
    public static class Theme
    {
        public static bool Dark;
        public static Color Back, Surface, Border, Text, Muted, Accent, Hover, Success, Red, Yellow;
        public static readonly Font UI = new Font("Segoe UI", 9.5f);
        public static readonly Font UIBold = new Font("Segoe UI", 9.5f, FontStyle.Bold);
        public static readonly Font Brand = new Font("Segoe UI", 15f, FontStyle.Bold);
        public static readonly Font Title = new Font("Segoe UI", 14f, FontStyle.Bold);
        public static readonly Font Small = new Font("Segoe UI", 8.5f);
        public static readonly Font SmallBold = new Font("Segoe UI", 8.5f, FontStyle.Bold);
        public static readonly Font Glyph = new Font("Segoe MDL2 Assets", 11f);

        /// <summary>
        /// The mode file is in an EtabsChecker folder under the per-user local application data
        /// folder, and Save creates that folder when it is missing.
        /// </summary>
        static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EtabsChecker", "theme.txt");

        static Theme()
        {
            // Dark mode needs the exact text dark after trimming. A missing file, any other
            // content or a read error all give light mode.
            try { Dark = File.Exists(SettingsPath) && File.ReadAllText(SettingsPath).Trim() == "dark"; }
            catch { Dark = false; }
            SetPalette();
        }

        public static void SetPalette()
        {
            Back = Dark ? Color.FromArgb(30, 31, 34) : Color.FromArgb(245, 246, 248);
            Surface = Dark ? Color.FromArgb(43, 45, 49) : Color.White;
            Border = Dark ? Color.FromArgb(70, 72, 78) : Color.FromArgb(222, 225, 230);
            Text = Dark ? Color.FromArgb(230, 231, 235) : Color.FromArgb(33, 37, 41);
            Muted = Dark ? Color.FromArgb(150, 153, 160) : Color.FromArgb(108, 117, 125);
            Accent = Dark ? Color.FromArgb(76, 141, 214) : Color.FromArgb(31, 78, 121);
            Hover = Dark ? Color.FromArgb(56, 59, 66) : Color.FromArgb(232, 238, 245);
            Success = Dark ? Color.FromArgb(92, 184, 120) : Color.FromArgb(25, 135, 84);
            // Red and Yellow are the same in both modes.
            Red = Color.FromArgb(220, 53, 69);
            Yellow = Color.FromArgb(230, 170, 20);
        }

        public static void Save()
        {
            try
            {
                // Any failure to create the folder or write the file is swallowed, so the choice
                // is simply not kept for the next run.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
                File.WriteAllText(SettingsPath, Dark ? "dark" : "light");
            }
            catch { }
        }

        // رنگ ردیف‌های قرمز/زرد/آبی (در حالت روشن همان رنگ‌های Excel و گزارش)
        public static Color TagBack(string tag)
        {
            // Any other tag, null included, falls to the default case and gives Surface, so
            // untagged rows match the grid's cell background.
            switch (tag)
            {
                case "warn": return Dark ? Color.FromArgb(94, 44, 50) : Color.FromArgb(248, 215, 218);
                case "caution": return Dark ? Color.FromArgb(90, 76, 36) : Color.FromArgb(255, 243, 205);
                case "info": return Dark ? Color.FromArgb(36, 62, 94) : Color.FromArgb(227, 240, 255);
                default: return Surface;
            }
        }

        public static void Apply(Control root)
        {
            // The test runs on each control as the method recurses: text boxes, list boxes, combo
            // boxes and status strips get Surface, and every other control, containers included,
            // gets Back.
            root.BackColor = root is TextBoxBase || root is ListBox || root is ComboBox || root is StatusStrip ? Surface : Back;
            root.ForeColor = Text;
            DataGridView grid = root as DataGridView;
            if (grid != null)
            {
                grid.BackgroundColor = Surface;
                grid.GridColor = Border;
                // With header visual styles on, the system theme draws the column headers and
                // ignores the header colors set below.
                grid.EnableHeadersVisualStyles = false;
                grid.DefaultCellStyle.BackColor = Surface;
                grid.DefaultCellStyle.ForeColor = Text;
                grid.DefaultCellStyle.SelectionBackColor = Hover;
                grid.DefaultCellStyle.SelectionForeColor = Text;
                grid.ColumnHeadersDefaultCellStyle.BackColor = Back;
                grid.ColumnHeadersDefaultCellStyle.ForeColor = Text;
                grid.ColumnHeadersDefaultCellStyle.Font = UIBold;
            }
            // The recursion covers the whole child tree, so one call on a form themes everything
            // in it, but controls added afterwards need their own call.
            foreach (Control child in root.Controls) Apply(child);
            root.Invalidate();
        }

        static bool Windows { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        // نوار عنوان تیره (فقط ویندوز ۱۰ به بعد)
        public static void TitleBar(Form form)
        {
            if (!Windows) return;
            // The flag goes by reference as a four-byte int, 1 for dark and 0 for light. The
            // returned status is not checked, and reading form.Handle creates the window handle if
            // it does not exist yet.
            try { int on = Dark ? 1 : 0; DwmSetWindowAttribute(form.Handle, 20, ref on, 4); }
            catch { }
        }

        // متن راهنمای داخل جعبه متن (EM_SETCUEBANNER، فقط ویندوز)
        public static void Cue(TextBox box, string text)
        {
            if (!Windows) return;
            // A wParam of 1 keeps the cue text visible even while the box has focus, until the
            // user types.
            try { SendMessage(box.Handle, 0x1501, (IntPtr)1, text); }
            catch { }
        }
    }
}
