/*
 * A fixed-size right-to-left dialog that holds the user until a license check passes. When first
 * shown it asks the client for status without input. The login button either signs in with the
 * typed credentials or, once a check has succeeded and the password box is empty, just checks
 * again. The shared busy and signedIn flags stop clicks from overlapping async work and decide
 * whether credentials are needed. An active status with a valid lease closes the dialog with OK;
 * any other status enlarges the dialog and reveals a renewal link, and closing the form cancels
 * the shared token.
 */
using EtabsChecker.Licensing;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EtabsChecker
{
    sealed class LicenseGateForm : Form
    {
        readonly WelnelorLicense client;
        readonly TextBox email = new TextBox();
        readonly TextBox password = new TextBox();
        readonly Label status = new Label();
        readonly Button login = new Button();
        readonly Button register = new Button();
        /// <summary>
        /// One token is passed to every client call, and FormClosing cancels it so pending checks
        /// or logins stop when the dialog goes away.
        /// </summary>
        readonly System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource();
        readonly LinkLabel renewal = new LinkLabel();
        /// <summary>
        /// busy blocks a second sign-in while a call is in flight; signedIn records that a check
        /// returned, so later clicks may skip LoginAsync.
        /// </summary>
        bool busy, signedIn;
        /// <summary>
        /// Assigned in ShowStatus before the renewal link becomes visible, so the click handler
        /// always reads a value set for the latest status.
        /// </summary>
        string renewalUrl;

        public LicenseGateForm(WelnelorLicense client)
        {
            this.client = client;
            Icon = AppIcon.Create();
            Text = "ورود | کنترل مدلسازی در ETABS";
            Font = new Font("Tahoma", 10F);
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(470, 360);
            var title = new Label { Text = "کنترل مدلسازی در ETABS", Font = new Font("Tahoma", 14F, FontStyle.Bold), Bounds = new Rectangle(24, 24, 420, 42) };
            var emailLabel = new Label { Text = "ایمیل حساب سایت", Bounds = new Rectangle(24, 78, 420, 25) };
            email.SetBounds(24, 105, 420, 30); email.RightToLeft = RightToLeft.No; email.MaxLength = 254;
            var passwordLabel = new Label { Text = "رمز عبور", Bounds = new Rectangle(24, 147, 420, 25) };
            password.SetBounds(24, 174, 420, 30); password.RightToLeft = RightToLeft.No; password.UseSystemPasswordChar = true; password.MaxLength = 4096;
            login.Text = "ورود"; login.SetBounds(244, 224, 200, 42);
            register.Text = "ثبت\u200Cنام"; register.SetBounds(24, 224, 200, 42);
            var site = new LinkLabel { Text = "www.product-site.example", Bounds = new Rectangle(24, 276, 420, 26), TextAlign = ContentAlignment.MiddleCenter, RightToLeft = RightToLeft.No, AccessibleName = "وب\u200Cسایت فروشنده" };
            site.LinkClicked += (s, e) =>
            {
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.product-site.example/") { UseShellExecute = true }); }
                catch { status.Text = "نشانی سایت: https://www.product-site.example/"; }
            };
            status.SetBounds(24, 310, 420, 46); status.ForeColor = Color.Firebrick;
            // At y=456 the link lies below the initial 360-pixel client height; it can only be
            // seen after ShowStatus grows the client area to 510.
            renewal.SetBounds(24, 456, 420, 32); renewal.TextAlign = ContentAlignment.MiddleCenter;
            renewal.Visible = false;
            renewal.LinkClicked += (s, e) =>
            {
                // If the shell cannot open the renewal address, the address is shown in the status
                // label so the user can copy it.
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(renewalUrl) { UseShellExecute = true }); }
                catch { status.Text = "نشانی تمدید: " + renewalUrl; }
            };
            Controls.AddRange(new Control[] { title, emailLabel, email, passwordLabel, password, login, register, site, status, renewal });
            AcceptButton = login;
            // SignIn catches its own exceptions, so this async event handler does not let them
            // escape.
            login.Click += async (s, e) => await SignIn();
            register.Click += (s, e) =>
            {
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.product-site.example/register.php") { UseShellExecute = true }); }
                catch { status.Text = "صفحه ثبت\u200Cنام سایت را در مرورگر باز کنید."; }
            };
            // The automatic check on first show swallows any exception, for example when there is
            // no stored session, and leaves the manual login available; signedIn is set only when
            // the check returns.
            Shown += async (s, e) =>
            {
                busy = true;
                login.Enabled = register.Enabled = false;
                try
                {
                    var result = await client.CheckAsync(true, cancel.Token);
                    // The form may have closed while awaiting, so its controls are touched only if
                    // it still exists.
                    if (!IsDisposed) { signedIn = true; ShowStatus(result); }
                }
                catch { }
                finally
                {
                    busy = false;
                    if (!IsDisposed) login.Enabled = register.Enabled = true;
                }
            };
            FormClosing += (s, e) => cancel.Cancel();
        }

        private async Task SignIn()
        {
            if (busy) return;
            // Credentials are required unless a check has already succeeded. In that case a blank
            // password means the click only re-checks, while typing a password forces a full
            // login.
            if (!signedIn || password.Text.Length > 0)
            {
                if (string.IsNullOrWhiteSpace(email.Text) || password.Text.Length == 0) { status.Text = "ایمیل و رمز عبور را وارد کنید."; return; }
            }
            busy = true; login.Enabled = register.Enabled = false; status.Text = "در حال ورود…";
            try
            {
                if (!signedIn || password.Text.Length > 0) await client.LoginAsync(email.Text, password.Text, cancel.Token);
                if (IsDisposed) return;
                password.Clear();
                var result = await client.CheckAsync(true, cancel.Token);
                if (IsDisposed) return; signedIn = true; ShowStatus(result);
            }
            catch (Exception ex)
            {
                if (!IsDisposed)
                {
                    // These two messages mean the session is no longer usable, so the next click
                    // must ask for credentials again; other errors keep signedIn as it was.
                    if (ex.Message == "invalid_token" || ex.Message == "login_required") signedIn = false;
                    password.Clear();
                    status.Text = WelnelorLicense.FriendlyError(ex);
                }
            }
            finally
            {
                busy = false;
                if (!IsDisposed) login.Enabled = register.Enabled = true;
            }
        }

        private void ShowStatus(LicenseStatus result)
        {
            // Both conditions must hold: a status reporting Active without a valid lease on the
            // client still falls through to the renewal view.
            if (result.Active && client.HasValidLease)
            {
                DialogResult = DialogResult.OK; Close(); return;
            }
            ClientSize = new Size(470, 510);
            status.Height = 140;
            status.Text = WelnelorLicense.RenewalText(result);
            renewalUrl = WelnelorLicense.RenewalUrl(result);
            // The link caption follows SubscriptionMode: "global", "independent", or any other
            // value, which gets a caption offering both choices.
            renewal.Text = result.SubscriptionMode == "global" ? "خرید / تمدید اشتراک سراسری سایت" : result.SubscriptionMode == "independent" ? "خرید / تمدید اشتراک همین برنامه" : "انتخاب اشتراک سایت یا اشتراک همین برنامه";
            renewal.Visible = true;
        }
    }
}
