/*
 * Sends Error and Fatal log entries to App Center Crashes as handled errors; Debug, Info and
 * Warning entries are accepted but not recorded anywhere by this code. Callers get one shared
 * instance from GetInstance and call Log, and the caller attributes fill in the source file,
 * member name and line number.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BralaVik.Helpers
{
    public class Logging
    {
        /// <summary>
        /// Reports the log content as its stack trace, so the crash report shows the caller's
        /// content text in place of a real trace.
        /// </summary>
        private class TrackerException : Exception
        {
            private string _trackerStackTrace;
            public TrackerException(string message, string stackTrace) : base(message)
            {
                _trackerStackTrace = stackTrace;
            }
            public override string StackTrace
            {
                get
                {
                    return _trackerStackTrace;
                }
            }
        }

        public enum Level
        {
            Debug = 0,
            Info = 1,
            Warning = 2,
            Error = 3,
            Fatal = 4
        }

        private static readonly object _loggingLock = new object();

        private static Logging _loggingInstance;
        private Logging()
        {
        }

        public static Logging GetInstance()
        {
            if (_loggingInstance == null)
            {
                _loggingInstance = new Logging();
            }
            return _loggingInstance;
        }

        public void Log(Level level, string header, string content = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string methodName = "")
        {
            // Any failure while building or sending the report is caught and discarded, so Log
            // never throws to its caller.
            try
            {
                // Source reads like "path:Method#42"; the timestamp's FFF part leaves out trailing
                // zeros in the fraction of a second.
                var source = $"{filePath}:{methodName}#{lineNumber}";
                var timeStamp = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.FFF");
                lock (_loggingLock)
                {
                    if (level == Level.Error || level == Level.Fatal)
                    {
                        Crashes.TrackError(new TrackerException(header, content),
                            new Dictionary<string, string> {
                            {"Timestamp",  timeStamp },
                            { "Source", source },
                            { "Account#", SessionInfo.PrimaryAccountNumber ?? "no account number available" },
                            { "Error level", level.ToString() }}
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                var exceptionMessage = ex.Message;
            }
        }
    }
}
