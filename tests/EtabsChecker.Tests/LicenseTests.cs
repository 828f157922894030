/*
 * Exercises WelnelorLicense and LicenseGateForm against an HttpMessageHandler that counts each
 * request and then throws HttpRequestException, so every server call fails as a refused
 * connection. Each test gives the licence a fresh random folder under the temp path. Private gate
 * members are reached through Model.Field and Model.Call. The handler's call count shows which
 * operations contact the server and which stay local.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EtabsChecker.Licensing;
using Xunit;

namespace EtabsChecker.Tests
{
    // the licence server cannot be reached here: its stand-in refuses every request, as the unreachable host does
    public class LicenseTests
    {
        /// <summary>
        /// Counts every request before failing it, so a test can assert exactly how many network
        /// attempts an operation made.
        /// </summary>
        class Refusing : HttpMessageHandler
        {
            public int Calls;
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
            {
                Calls++;
                throw new HttpRequestException("connection refused");
            }
        }

        /// <summary>
        /// The gate's status label and FriendlyError are both expected to give this text for a
        /// refused connection, and LogoutAsync throws with it as its message.
        /// </summary>
        const string Refusal = "اتصال امن به سایت برقرار نشد. اینترنت را بررسی کنید.";

        /// <summary>
        /// Only a name is produced and nothing is created, so each licence starts with no stored
        /// session unless a test writes one first.
        /// </summary>
        static string Folder() { return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()); }

        [Fact]
        public async Task SigningInOnTheGateEndsInTheRefusalAndNoLease()
        {
            var server = new Refusing();
            using (var license = new WelnelorLicense(Folder(), server))
            using (var gate = new LicenseGateForm(license))
            {
                Model.Field<TextBox>(gate, "email").Text = "user@example.com";
                Model.Field<TextBox>(gate, "password").Text = "secret";
                // SignIn is private and asynchronous; Model.Call returns the Task it produced,
                // which must be awaited before the status label is read.
                await (Task)Model.Call(gate, "SignIn");
                Assert.Equal(Refusal, Model.Field<Label>(gate, "status").Text);
                Assert.NotEqual(DialogResult.OK, gate.DialogResult);
                Assert.False(license.HasValidLease);
                Assert.Equal(1, server.Calls);

                // Starting the device login on the licence directly fails the same way, and its
                // friendly text matches the gate's label.
                var device = await Assert.ThrowsAsync<LicenseException>(() => license.BeginLoginAsync(CancellationToken.None));
                Assert.Equal(Refusal, WelnelorLicense.FriendlyError(device));
            }
        }

        [Fact]
        public async Task ACheckWithoutATokenAsksToSignInWithoutAskingTheServer()
        {
            var server = new Refusing();
            using (var license = new WelnelorLicense(Folder(), server))
            {
                // With no stored token, CheckAsync fails with the login_required code before any
                // request is made, which the zero call count below confirms.
                var e = await Assert.ThrowsAsync<LicenseException>(() => license.CheckAsync(true, CancellationToken.None));
                Assert.Equal("login_required", e.Message);
                Assert.Equal("برای ادامه با حساب سایت وارد شوید.", WelnelorLicense.FriendlyError(e));
                Assert.Throws<LicenseException>(() => license.ThrowIfNoLease());
                await license.LogoutAsync(CancellationToken.None);      // signing out without a token sends nothing
                Assert.Equal(0, server.Calls);
            }
        }

        [Fact]
        public async Task SigningOutWhileTheServerCannotBeReachedStillForgetsTheStoredSession()
        {
            var server = new Refusing();
            string folder = Folder(), session = Path.Combine(folder, "session.dpapi");
            Directory.CreateDirectory(folder);
            // Stores a 64-character ASCII token protected by DPAPI for the current user, so the
            // licence opens with a token to send on logout.
            File.WriteAllBytes(session, ProtectedData.Protect(Encoding.ASCII.GetBytes(new string('a', 64)), null, DataProtectionScope.CurrentUser));
            using (var license = new WelnelorLicense(folder, server))
            {
                var e = await Assert.ThrowsAsync<LicenseException>(() => license.LogoutAsync(CancellationToken.None));
                Assert.Equal(Refusal, e.Message);
                // The session file is deleted even though the server call failed.
                Assert.False(File.Exists(session));
                await license.LogoutAsync(CancellationToken.None);      // the token is forgotten too: nothing more is sent
                Assert.Equal(1, server.Calls);
            }
        }
    }
}
