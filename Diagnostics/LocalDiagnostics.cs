using System.Globalization;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;

namespace MitaNex.Mobile.Diagnostics
{
    /// <summary>
    /// Writes the local diagnostics log of the current user, which the support log and the diagnostics e-mail carry.
    /// </summary>
    public static class LocalDiagnostics
    {
        /// <summary>
        /// Each entry is prefixed with the corrected local time to the millisecond, in invariant
        /// format, and filed under the current user's name.
        /// </summary>
        public static void LogEvent(string text)
        {
            try
            {
                // Without a storage service, the entry is dropped silently.
                var storageService = DependencyService.Get<IStorageService>();
                storageService?.AppendToDiagnosticsLog(ApplicationVariable.CurrentUserName,
                    $"{DateTimeHelper.NowCorrected().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} {text}");
            }
            catch
            {
                // diagnostics must never break the app
            }
        }
    }
}
