/*
 * Signs the desktop app in to a licensing web API and keeps a short-lived licence lease in memory.
 * A random per-installation device id and a bearer token are stored in a per-user folder, with the
 * token encrypted by Windows DPAPI for the current user. Login either posts credentials directly
 * or runs a device-code flow, where BeginLoginAsync is followed by WaitLoginAsync polling; both
 * paths save the token and clear the lease. CheckAsync sends the token and caches an active status
 * until a monotonic deadline, which HasValidLease and ThrowIfNoLease read. The semaphore
 * serialises token writes, checks and logout, while stateLock guards only the lease fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace EtabsChecker.Licensing
{
    /// <summary>
    /// Owns an HttpClient and a semaphore, which are released only by Dispose.
    /// </summary>
    public sealed class WelnelorLicense : IDisposable
    {
        public const string AppId = "etabs-checker";
        public const string AccountUrl = "https://www.welnelor.example/desktop.php?app=" + AppId;
        private const string ApiUrl = "https://www.welnelor.example/desktop-api.php";
        /// <summary>
        /// With the default handler, redirects are not followed, so a redirect reaches RequestAsync
        /// as a non-success response.
        /// </summary>
        private readonly HttpClient http;
        /// <summary>
        /// Allows one holder at a time, so a check, a logout and a token save never overlap.
        /// </summary>
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards lease and leaseUntil together, so HasValidLease can read them while a check holds
        /// the gate.
        /// </summary>
        private readonly object stateLock = new object();
        private readonly string folder, tokenPath, deviceId;
        private string token;
        private LicenseStatus lease;
        /// <summary>
        /// Deadline in Clock seconds; 0 whenever there is no lease.
        /// </summary>
        private double leaseUntil;
        private bool disposed;
        /// <summary>
        /// Seconds from the Stopwatch counter. It does not follow wall-clock changes and is only
        /// compared with other Clock values in this process.
        /// </summary>
        private static double Clock { get { return (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency; } }

        public WelnelorLicense()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welnelor", AppId), new HttpClientHandler { AllowAutoRedirect = false })
        { }

        /// <summary>
        /// The public constructor supplies the per-user LocalApplicationData path and a handler
        /// that does not follow redirects.
        /// </summary>
        internal WelnelorLicense(string storageFolder, HttpMessageHandler handler)
        {
            folder = storageFolder;
            Directory.CreateDirectory(folder);
            tokenPath = Path.Combine(folder, "session.dpapi");
            var identityPath = Path.Combine(folder, "installation.txt");
            if (!File.Exists(identityPath))
            {
                try { using (var writer = new StreamWriter(new FileStream(identityPath, FileMode.CreateNew, FileAccess.Write))) writer.Write(RandomHex(32)); }
                catch (IOException) when (File.Exists(identityPath)) { }
            }
            deviceId = File.ReadAllText(identityPath).Trim();
            // A damaged id file makes construction fail rather than sending a malformed
            // fingerprint.
            if (!Regex.IsMatch(deviceId, @"\A[a-f0-9]{64}\z")) throw new LicenseException("شناسه نصب معتبر نیست؛ با پشتیبانی تماس بگیرید.");
            if (File.Exists(tokenPath))
            {
                try
                {
                    // Decryption only works for the same Windows user. A file from another user
                    // throws CryptographicException, and a decrypted value that is not 64
                    // lowercase hex is ignored; either way token stays null and a new login is
                    // needed.
                    var raw = Encoding.ASCII.GetString(ProtectedData.Unprotect(File.ReadAllBytes(tokenPath), null, DataProtectionScope.CurrentUser));
                    if (Regex.IsMatch(raw, @"\A[a-f0-9]{64}\z")) token = raw;
                }
                catch (CryptographicException) { token = null; }
            }
            // A timeout surfaces as TaskCanceledException, which RequestAsync turns into its own
            // message.
            http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(20) };
        }

        /// <summary>
        /// Returns twice as many lowercase hex characters as bytes; for example, 8 bytes give 16
        /// characters. The dashes that BitConverter puts between bytes are removed.
        /// </summary>
        private static string RandomHex(int bytes)
        {
            var data = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(data);
            return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
        }
        /// <summary>
        /// Returns null for a missing key or JSON null, but throws for any non-string value, such
        /// as a number.
        /// </summary>
        private static string Text(Dictionary<string, object> data, string key)
        {
            object value;
            if (!data.TryGetValue(key, out value) || value == null) return null;
            if (!(value is string)) throw new LicenseException("پاسخ سایت معتبر نیست.");
            return (string)value;
        }
        /// <summary>
        /// Accepts only values the serializer produced as int, so a quoted number or a fraction is
        /// rejected.
        /// </summary>
        private static int Number(Dictionary<string, object> data, string key)
        {
            object value;
            if (!data.TryGetValue(key, out value) || !(value is int)) throw new LicenseException("پاسخ سایت معتبر نیست.");
            return (int)value;
        }
        /// <summary>
        /// Posts body as JSON and returns the top-level object of a success response. For an error
        /// status, the server's "error" string becomes the exception message. That is how codes
        /// such as authorization_pending, slow_down and invalid_credentials reach WaitLoginAsync
        /// and FriendlyError.
        /// </summary>
        private async Task<Dictionary<string, object>> RequestAsync(object body, bool authenticated, CancellationToken ct)
        {
            var serializer = new JavaScriptSerializer { MaxJsonLength = 64 * 1024, RecursionLimit = 16 };
            using (var request = new HttpRequestMessage(HttpMethod.Post, ApiUrl))
            {
                request.Content = new StringContent(serializer.Serialize(body), Encoding.UTF8, "application/json");
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                if (authenticated)
                {
                    // This code is turned into a sign-in prompt by FriendlyError.
                    if (token == null) throw new LicenseException("login_required");
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                try
                {
                    using (var response = await http.SendAsync(request, ct).ConfigureAwait(false))
                    {
                        var raw = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (raw.Length > 64 * 1024) throw new LicenseException("پاسخ سایت معتبر نیست.");
                        Dictionary<string, object> data;
                        // The cast yields null for a JSON array or scalar, and both serializer
                        // exceptions produce the same retry message.
                        try { data = serializer.DeserializeObject(raw) as Dictionary<string, object>; }
                        catch (ArgumentException) { throw new LicenseException("پاسخ سایت معتبر نیست؛ دوباره تلاش کنید."); }
                        catch (InvalidOperationException) { throw new LicenseException("پاسخ سایت معتبر نیست؛ دوباره تلاش کنید."); }
                        // Error responses must also be JSON objects; a non-JSON error body gives
                        // this generic message instead of the status.
                        if (data == null) throw new LicenseException("پاسخ سایت معتبر نیست.");
                        if (!response.IsSuccessStatusCode) throw new LicenseException(Text(data, "error") ?? "خطا در بررسی مجوز سایت.");
                        return data;
                    }
                }
                catch (HttpRequestException) { throw new LicenseException("اتصال امن به سایت برقرار نشد. اینترنت را بررسی کنید."); }
                catch (TaskCanceledException) when (!ct.IsCancellationRequested) { throw new LicenseException("پاسخ سایت در زمان مقرر دریافت نشد؛ دوباره تلاش کنید."); }
            }
        }

        public bool HasValidLease { get { lock (stateLock) return lease != null && lease.Active && Clock < leaseUntil; } }
        public void ThrowIfNoLease() { if (!HasValidLease) throw new LicenseException("اعتبار دسترسی نیاز به بررسی مجدد دارد. از منوی «حساب و اشتراک» اقدام کنید."); }
        /// <summary>
        /// Zeroing leaseUntil keeps the deadline test failing until a new check sets it.
        /// </summary>
        private void ClearLease() { lock (stateLock) { lease = null; leaseUntil = 0; } }

        /// <summary>
        /// The network call runs outside the gate; only the token save waits for it.
        /// </summary>
        public async Task LoginAsync(string email, string password, CancellationToken ct)
        {
            var data = await RequestAsync(new
            {
                purpose = "login", app_id = AppId, email = email.Trim(), password,
                device_fingerprint = deviceId, device_name = Environment.MachineName
            }, false, ct).ConfigureAwait(false);
            var value = Text(data, "access_token");
            // Uses the same 64-lowercase-hex rule as the constructor, so a saved token is always
            // accepted when reloaded.
            if (value == null || !Regex.IsMatch(value, @"\A[a-f0-9]{64}\z")) throw new LicenseException("پاسخ ورود سایت معتبر نیست.");
            await gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var protectedData = ProtectedData.Protect(Encoding.ASCII.GetBytes(value), null, DataProtectionScope.CurrentUser);
                // The token is written to a random temp file in the same folder and then swapped
                // in with Replace or Move, so tokenPath is never half-written. The finally block
                // removes the temp file if the swap failed.
                var temp = Path.Combine(folder, RandomHex(8) + ".tmp");
                try
                {
                    File.WriteAllBytes(temp, protectedData);
                    if (File.Exists(tokenPath)) File.Replace(temp, tokenPath, null); else File.Move(temp, tokenPath);
                }
                finally { if (File.Exists(temp)) File.Delete(temp); }
                token = value;
                // Clearing the lease forces the next CheckAsync to ask the server with the new
                // token.
                ClearLease();
            }
            finally { gate.Release(); }
        }

        /// <summary>
        /// Starts the device-code login. The machine name is cut to 100 characters before it is
        /// sent.
        /// </summary>
        public async Task<LoginRequest> BeginLoginAsync(CancellationToken ct)
        {
            var name = Environment.MachineName;
            var data = await RequestAsync(new
            {
                purpose = "start", app_id = AppId,
                device_fingerprint = deviceId,
                device_name = name.Substring(0, Math.Min(100, name.Length))
            }, false, ct).ConfigureAwait(false);
            var code = Text(data, "user_code");
            var url = Text(data, "verification_uri_complete");
            var secret = Text(data, "device_code");
            // The URL must equal the fixed authorize page followed by the returned code, so no
            // other address from the server is handed to the caller.
            if (code == null || !Regex.IsMatch(code, @"\A[A-F0-9]{10}\z") || secret == null || !Regex.IsMatch(secret, @"\A[a-f0-9]{64}\z") || url != "https://www.welnelor.example/desktop-authorize.php?code=" + code)
                throw new LicenseException("پاسخ ورود سایت معتبر نیست.");
            // Caps ExpiresIn at 600 and raises Interval to at least 5; for example, expires_in 900
            // and interval 2 give 600 and 5.
            return new LoginRequest { DeviceCode = secret, UserCode = code, VerificationUrl = url, ExpiresIn = Math.Min(600, Number(data, "expires_in")), Interval = Math.Max(5, Number(data, "interval")) };
        }

        /// <summary>
        /// Waits before each poll and rechecks the deadline, so no request is sent after expiry.
        /// Codes other than pending and slow_down, such as access_denied, propagate to the caller.
        /// </summary>
        public async Task WaitLoginAsync(LoginRequest request, CancellationToken ct)
        {
            var until = Clock + request.ExpiresIn;
            var interval = request.Interval;
            while (Clock < until)
            {
                await Task.Delay(TimeSpan.FromSeconds(interval), ct).ConfigureAwait(false);
                if (Clock >= until) break;
                Dictionary<string, object> data;
                try { data = await RequestAsync(new { purpose = "token", device_code = request.DeviceCode }, false, ct).ConfigureAwait(false); }
                catch (LicenseException ex) when (ex.Message == "authorization_pending") { continue; }
                catch (LicenseException ex) when (ex.Message == "slow_down") { interval += 5; continue; }
                var value = Text(data, "access_token");
                if (value == null || !Regex.IsMatch(value, @"\A[a-f0-9]{64}\z")) throw new LicenseException("پاسخ ورود سایت معتبر نیست.");
                // Saves the token and clears the lease in the same way as LoginAsync.
                await gate.WaitAsync(ct).ConfigureAwait(false);
                try
                {
                    var protectedData = ProtectedData.Protect(Encoding.ASCII.GetBytes(value), null, DataProtectionScope.CurrentUser);
                    var temp = Path.Combine(folder, RandomHex(8) + ".tmp");
                    try { File.WriteAllBytes(temp, protectedData); if (File.Exists(tokenPath)) File.Replace(temp, tokenPath, null); else File.Move(temp, tokenPath); }
                    finally { if (File.Exists(temp)) File.Delete(temp); }
                    token = value; ClearLease();
                }
                finally { gate.Release(); }
                return;
            }
            throw new LicenseException("expired_token");
        }

        /// <summary>
        /// Because this runs under the gate, concurrent callers wait, and an unforced caller then
        /// gets the lease the first one stored.
        /// </summary>
        public async Task<LicenseStatus> CheckAsync(bool force, CancellationToken ct)
        {
            await gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                lock (stateLock) if (!force && lease != null && Clock < leaseUntil) return lease;
                // Clearing the lease before the request means a failed check leaves no lease
                // behind.
                ClearLease();
                // Recorded before sending, so the time the request takes counts against the lease.
                var started = Clock;
                var data = await RequestAsync(new { purpose = "check", app_id = AppId }, true, ct).ConfigureAwait(false);
                // The response must echo AppId and carry a JSON boolean "active".
                if (Text(data, "app_id") != AppId || !data.ContainsKey("active") || !(data["active"] is bool))
                    throw new LicenseException("پاسخ مجوز سایت معتبر نیست.");
                var status = new LicenseStatus
                {
                    Active = (bool)data["active"], Source = Text(data, "source"), ExpiresAt = Text(data, "expires_at"),
                    PurchaseUrl = Text(data, "purchase_url"), SubscriptionMode = Text(data, "subscription_mode"),
                    RecheckAfterSeconds = Math.Max(0, Math.Min(900, Number(data, "recheck_after_seconds")))
                };
                if (status.Active)
                {
                    // An active status is cached only if its window is still open. For example,
                    // started at 100.0 with recheck 30 and a reply at 131 throws. An inactive
                    // status is returned but never cached.
                    if (status.RecheckAfterSeconds <= 0 || started + status.RecheckAfterSeconds <= Clock)
                        throw new LicenseException("اعتبار پاسخ بررسی به پایان رسید؛ دوباره تلاش کنید.");
                    lock (stateLock) { lease = status; leaseUntil = started + status.RecheckAfterSeconds; }
                }
                return status;
            }
            finally { gate.Release(); }
        }

        /// <summary>
        /// The finally block drops the token and deletes its file even when the server call fails
        /// or is cancelled; the exception still propagates after that.
        /// </summary>
        public async Task LogoutAsync(CancellationToken ct)
        {
            await gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                ClearLease();
                try { if (token != null) await RequestAsync(new { purpose = "logout" }, true, ct).ConfigureAwait(false); }
                finally { token = null; if (File.Exists(tokenPath)) File.Delete(tokenPath); }
            }
            finally { gate.Release(); }
        }

        /// <summary>
        /// Maps server codes to messages, checking cancellation before the general LicenseException
        /// case. Other LicenseException messages are shown as they are, and any other exception
        /// gets a generic retry message.
        /// </summary>
        public static string FriendlyError(Exception error)
        {
            if (error.Message == "invalid_credentials") return "ایمیل یا رمز عبور صحیح نیست.";
            if (error.Message == "email_not_verified") return "ابتدا ایمیل حساب خود را در سایت تأیید کنید.";
            if (error is OperationCanceledException) return "ورود لغو شد.";
            if (error.Message == "login_required" || error.Message == "invalid_token") return "برای ادامه با حساب سایت وارد شوید.";
            if (error.Message == "device_limit") return "تعداد دستگاه‌های متصل به سقف مجاز رسیده است؛ دستگاه قبلی را از صفحه حساب سایت لغو کنید.";
            if (error.Message == "expired_token") return "کد ورود منقضی شده است؛ دوباره «ورود / ثبت‌نام» را بزنید.";
            if (error.Message == "access_denied") return "ورود برنامه تأیید نشد؛ دوباره تلاش کنید.";
            if (error is LicenseException) return error.Message;
            return "بررسی اشتراک انجام نشد؛ دوباره تلاش کنید. در صورت تکرار با پشتیبانی تماس بگیرید.";
        }
        /// <summary>
        /// Mode "global" leads to the site-wide subscriptions page; any other mode, including null,
        /// leads to this app's page.
        /// </summary>
        public static string RenewalUrl(LicenseStatus status)
        {
            return status.SubscriptionMode == "global" ? "https://www.welnelor.example/subscriptions.php" : "https://www.welnelor.example/desktop.php?app=etabs-checker#app-etabs-checker";
        }
        public static string RenewalText(LicenseStatus status)
        {
            // "global", "independent" and any other value, including null, each select a different
            // paragraph.
            var mode = status.SubscriptionMode == "global"
                ? "برای ادامه، اشتراک سراسری سایت را خریداری یا تمدید کنید؛ این اشتراک دسترسی این برنامه را هم فعال می‌کند."
                : status.SubscriptionMode == "independent"
                    ? "برای ادامه، اشتراک مخصوص همین برنامه را خریداری یا تمدید کنید. اشتراک سراسری سایت به‌تنهایی برای این برنامه کافی نیست."
                    : "برای ادامه، اشتراک سراسری سایت یا اشتراک مستقل همین برنامه را خریداری یا تمدید کنید؛ یکی از این دو کافی است. در صفحه بازشده، هر دو مسیر خرید در دسترس است.";
            return "دسترسی فعلی شما برای استفاده از این برنامه معتبر نیست.\r\n" + mode + "\r\nپس از خرید، به این پنجره برگردید و «ورود» را بزنید.";
        }
        public static string Describe(LicenseStatus status)
        {
            // For an active status, a known Source value picks its label and anything else gets
            // the default label. An ExpiresAt that parses with the invariant culture is shown in
            // local time as yyyy/MM/dd HH:mm; null or an unparsable value shows the active suffix
            // instead.
            if (!status.Active) return "اشتراک معتبر برای این برنامه ندارید. از «خرید / تمدید» اقدام کنید و سپس «بررسی مجدد» را بزنید.";
            DateTimeOffset expiry;
            var source = status.Source == "admin" ? "حساب مدیر" : status.Source == "trial" ? "دوره آزمایشی" : status.Source == "independent" ? "اشتراک مستقل" : status.Source == "free" ? "دسترسی رایگان" : "اشتراک سایت";
            return source + (DateTimeOffset.TryParse(status.ExpiresAt, CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry) ? " — معتبر تا " + expiry.ToLocalTime().ToString("yyyy/MM/dd HH:mm") : " — فعال");
        }
        public void Dispose()
        {
            // The flag makes repeated calls do nothing. Clearing the lease makes HasValidLease
            // false from then on.
            if (disposed) return;
            disposed = true;
            ClearLease();
            http.Dispose();
            gate.Dispose();
        }
    }
}
