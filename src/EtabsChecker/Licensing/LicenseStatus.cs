/*
 * Field-only holders for a subscription check result and a device-code sign-in request, plus an
 * exception type that carries just a message.
 */
using System;

namespace EtabsChecker.Licensing
{
    // پاسخ بررسی اشتراک از سایت
    public sealed class LicenseStatus
    {
        public bool Active;
        public string Source, ExpiresAt, PurchaseUrl, SubscriptionMode;
        public int RecheckAfterSeconds;
    }

    public sealed class LicenseException : Exception
    {
        public LicenseException(string message) : base(message) { }
    }

    // درخواست ورود با کد دستگاه
    public sealed class LoginRequest
    {
        public string DeviceCode, UserCode, VerificationUrl;
        public int ExpiresIn, Interval;
    }
}
