/*
 * Collects the outcome of one named sync process: timestamped events, warnings for the user, and
 * flags for errors, fatal failures, lost connection, API exceptions, authorisation failure and
 * cancellation. StartSync creates a status and records a START event, and CompleteSync or SkipSync
 * then record END or SKIPPED. RecordException sets the flags and logs the exception. The +
 * operator merges one status into another by OR-ing the flags and appending the lists. The
 * implicit string conversion gives an empty status to add others to.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MitaNex.Mobile.API;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;

namespace MitaNex.Mobile.Sync
{
    public class SyncStatus
    {
        private string _processName;
        /// <summary>
        /// Pairs of corrected time and event name, kept in the order they were recorded or merged.
        /// </summary>
        private List<Tuple<DateTime, string>> _events = new List<Tuple<DateTime, string>>();
        private List<string> _warnings = new List<string>();
        private bool _cancelled;

        public bool HasWarnings
        {
            get
            {
                return _warnings.Count != 0;
            }
        }

        public List<string> Warnings
        {
            get
            {
                return _warnings;
            }
        }

        public bool HasErrors { get; set; }

        public bool IsFatal { get; set; }

        public bool HasLostConnection { get; set; }
        public bool HasAPIException { get; set; }
        public bool IsUnauthorised { get; set; }
       

        public bool Cancelled
        {
            get => _cancelled;
            set
            {
                // Only a change from false to true records CANCELLED, so repeated cancellation
                // logs one event; setting false records nothing.
                if (!_cancelled && value) // if now cancelled (and previously not cancelled...)
                    RecordEvent("CANCELLED");
                _cancelled = value;
            }
        }

        /// <summary>
        /// HasAPIException is not set here and starts as false; instances come only from StartSync
        /// or the string conversion.
        /// </summary>
        private SyncStatus(string processName)
        {
            HasErrors = false;
            IsFatal = false;
            HasLostConnection = false;
            _cancelled = false;
            IsUnauthorised = false;
            _processName = processName;
        }

        /// Starts the sync.
        public static SyncStatus StartSync(string processName)
        {
            var status = new SyncStatus(processName);
            status.RecordEvent(processName + " START");
            return status;
        }

        public void SkipSync()
        {
            RecordEvent(_processName + " SKIPPED");
        }

        public void CompleteSync(bool HasConnection)
        {
            RecordEvent(_processName + " END");
            // A true HasConnection leaves any earlier lost-connection flag in place, so the flag
            // is never cleared.
            if (!HasConnection)
            {
                HasLostConnection = true;
            }
        }

        /// Record a warning that needs to be shown to the user
        public void RecordWarning(string warning)
        {
            _warnings.Add(warning);
        }

        /// Records an event as having occured right now.
        public void RecordEvent(string eventName)
        {
            _events.Add(new Tuple<DateTime, string>(DateTimeHelper.NowCorrected(), eventName));
        }

        /// Record an exception as having occured
        public void RecordException(Exception ex, bool isFatal = false)
        {
            // Set before the try, so the status counts as failed even if inspecting or logging the
            // exception throws.
            HasErrors = true;
            try
            {
                // An UnauthorizedAccessException is always fatal, even when the caller passed
                // isFatal false.
                if (ex is UnauthorizedAccessException)
                {
                    IsUnauthorised = true;
                    isFatal = true;
                }

                // IsFatal is only ever raised here, never cleared by a non-fatal exception.
                if (isFatal)
                    IsFatal = true;

                HasAPIException = HasAPIException || (ex is APIException);

                // Cancelled tasks still count as errors but are not logged.
                if (!(ex is TaskCanceledException))
                    Logging.LogException(ex);
            }
            catch (Exception e)
            {
                // A failure while handling the exception is logged rather than rethrown.
                Logging.LogException(e);
            }
        }

        /// Record an exception as having occured with addition detail
        public void RecordException(Exception ex, Dictionary<string, string> additionalInfo, bool isFatal = false)
        {
            // Follows the same rules as the first overload, but also passes the extra detail to
            // the logger.
            HasErrors = true;
            try
            {
                if (ex is UnauthorizedAccessException)
                {
                    IsUnauthorised = true;
                    isFatal = true;
                }
                
                if (isFatal)
                    IsFatal = true;

                HasAPIException = HasAPIException || (ex is APIException);

                if (!(ex is TaskCanceledException))
                    Logging.LogException(ex, additionalInfo);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
        }

        /// Adds two statuses together, to be used when 2 seperate processes have run
        public static SyncStatus operator +(SyncStatus source, SyncStatus add)
        {
            // With a null left side, the right operand itself is returned, so a total that starts
            // as null can accumulate statuses.
            if (source == null)
                return add;
            if (add != null)
            {
                // The left status is changed in place and returned, so "total += part" updates
                // total and keeps its process name. Flags are OR-ed, so a failure on either side
                // marks the result.
                source.HasErrors = source.HasErrors || add.HasErrors;
                source.IsFatal = source.IsFatal || add.IsFatal;
                source.HasAPIException = source.HasAPIException || add.HasAPIException;
                source.IsUnauthorised = source.IsUnauthorised || add.IsUnauthorised;
                source.HasLostConnection = source.HasLostConnection || add.HasLostConnection;
                source._cancelled = source._cancelled || add._cancelled;
                // The other status's events go after the source's own, without sorting by time.
                source._events.AddRange(add._events);
                source._warnings.AddRange(add._warnings);
            }
            return source;
        }

        /// A status named after a process with nothing recorded yet, for others to be added to
        public static implicit operator SyncStatus(string processName)
        {
            // Unlike StartSync, this records no START event. For example, `SyncStatus total =
            // "Full";` starts an empty status that later statuses can be added to.
            return new SyncStatus(processName);
        }
    }
}
