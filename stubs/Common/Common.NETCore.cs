// Stand-in for the maker's Common.NETCore library, which no registry here serves. Only the members
// that src/ calls: a licence check that refuses every activation code, SHA-256, a null guard and an
// invariant-culture date format.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Common.NETCore
{
    /// <summary>
    /// Outcome of a licence check; Value carries the request code of this machine.
    /// </summary>
    public class LicenseResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Licence stand-in: no activation code can be read or checked here, so every code is refused
    /// and no expiry time is known.
    /// </summary>
    public static class License
    {
        public static LicenseResult ValidateApp(string appName, string activationCode) => new()
        {
            Success = false,
            Message = $"The activation code for {appName} is not valid: this build cannot verify activation codes.",
            Value = Helpers.SecurityHelper.HashSHA256($"{appName}|{Environment.MachineName}")[..32].ToUpperInvariant()
        };

        public static DateTime? GetActivationCodeExpireTime(string activationCode) => null;
    }
}

namespace Common.NETCore.Helpers
{
    public static class SecurityHelper
    {
        /// <summary>
        /// Lower-case hex SHA-256 of the UTF-8 text.
        /// </summary>
        public static string HashSHA256(string value) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
    }
}

namespace Common.NETCore.Utility
{
    public static class Guard
    {
        public static void NotNull(object value, string name)
        {
            if (value is null) throw new ArgumentNullException(name);
        }
    }
}

namespace Common.NETCore.Extensions
{
    public static class DateTimeExtensions
    {
        public static string ToDateTimeString(this DateTime dateTime, string format) => dateTime.ToString(format, CultureInfo.InvariantCulture);
    }
}
