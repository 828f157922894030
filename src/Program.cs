using System;
using System.Windows.Forms;
using EtabsChecker.Licensing;

namespace EtabsChecker
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The one licence object serves the gate and then the main form, and is disposed only
            // after the main form closes.
            using (WelnelorLicense license = new WelnelorLicense())
            {
                // Closing the gate without OK ends the program before any main form exists.
                using (LicenseGateForm gate = new LicenseGateForm(license))
                    if (gate.ShowDialog() != DialogResult.OK) return;
                Application.Run(new MainForm(license));
            }
        }
    }
}
