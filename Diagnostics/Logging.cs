/*
 * Sends reports to App Center. Init starts it with the Analytics and Crashes modules. LogEvent and
 * LogException write to LocalDiagnostics and send the name or error with a property dictionary
 * that is stamped with device time, corrected time, time zone and user name. Each method catches
 * its own exceptions and does not pass them on. All LogException overloads lead into the
 * four-argument one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MitaNex.Mobile.Helpers;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace MitaNex.Mobile.Diagnostics
{
	public static class Logging
	{
        #region Init

        public static void Init(string key)
        {
            // If starting fails, the error is ignored and the app continues without reporting.
            try
            {
                AppCenter.Start(key, typeof(Analytics), typeof(Crashes));
            }
            catch
            {

            }
        }

        #endregion

        #region Event and Exception Logging

        public static void LogException(this Exception ex)
        {
            LogException(ex, null, null);
        }

        public static void LogException(this Exception ex, string additionalMessage)
        {
            LogException(ex, additionalMessage, null);
        }

        public static void LogException(this Exception ex, IDictionary<string, string> properties = null)
        {
            LogException(ex, null, properties);
        }

        public static void LogException(this Exception ex, string additionalMessage, IDictionary<string, string> properties)
        {
            try
            {
                // default values
                if (properties == null)
                {
                    properties = new Dictionary<string, string>();
                }
                // Both clocks use the invariant culture and a millisecond format, so reports from
                // different locales read alike.
                properties.Add("DEVICE_TIME", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                properties.Add("DEVICE_TIME_CORRECTED", DateTimeHelper.NowCorrected().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                properties.Add("DEVICE_TIMEZONE", DateTimeHelper.GetCurrentTimeZone());
                properties.Add("USER", ApplicationVariable.CurrentUserName);

                //check for inner exception message
                if (ex.InnerException != null)
                {
                    properties.Add("INNER_EX_1", ex.InnerException.Message);

                    if (ex.InnerException.InnerException != null)
                    {
                        properties.Add("INNER_EX2", ex.InnerException.InnerException.Message);
                    }
                }

                // log to app center
                LocalDiagnostics.LogEvent("EX: " + ex.ToString());
                // With a message, the error is wrapped in a new exception whose inner exception is
                // ex. For example, message "Sync" with ex.Message "Timeout" becomes "Sync:-
                // Timeout".
                if (!string.IsNullOrEmpty(additionalMessage))
                {
                    LocalDiagnostics.LogEvent(additionalMessage);
                    Crashes.TrackError(new Exception(additionalMessage + ":- " + ex.Message, ex), properties);
                }
                else
                {
                    Crashes.TrackError(ex, properties);
                }
            }
            catch
            {
                //some logging message while particular phone is in background, manner mode
            }
        }

        public static void LogEvent(string name, IDictionary<string, string> properties = null)
        {
            try
            {
                // Written before the properties are built, so the local log still gets the name if
                // a later step throws.
                LocalDiagnostics.LogEvent(name);

                // default values
                if (properties == null)
                {
                    properties = new Dictionary<string, string>();
                }
                properties.Add("DEVICE_TIME", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                properties.Add("DEVICE_TIME_CORRECTED", DateTimeHelper.NowCorrected().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                properties.Add("DEVICE_TIMEZONE", DateTimeHelper.GetCurrentTimeZone());
                properties.Add("USER", ApplicationVariable.CurrentUserName);

                Analytics.TrackEvent(name, properties);
            }
            catch
            {
                //some logging message while particular phone is in background, manner mode
            }
        }

        #endregion
    }
}
