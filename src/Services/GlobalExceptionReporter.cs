/*
 * Abstract base for a process-wide exception reporter; subclasses supply Attach and Detach.
 * Initialise first tears down any previous instance, then Setup rebuilds the handler chain and
 * attaches the new one. Receive passes an exception through the Handlers in list order and logs
 * whatever is left, and a null result means the exception is dropped. ApiSafetyWrapper runs an
 * async call, rethrows mapped exceptions and, for suppressed ones, asks AppExceptionHandler
 * whether to retry.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BralaVik.Helpers;

namespace BralaVik.Services
{
    public abstract class GlobalExceptionReporter
    {
        public static GlobalExceptionReporter Instance { get; private set; }
        /// <summary>
        /// Each handler gets the previous handler's output. Returning null stops the chain and
        /// suppresses the exception.
        /// </summary>
        public List<Func<Exception, Exception>> Handlers { get; } = new List<Func<Exception, Exception>>();
        public Func<Exception, Task<bool>> AppExceptionHandler { get; set; }


        protected GlobalExceptionReporter() { }
        public static void Initialise(GlobalExceptionReporter aGlobalExceptionReporter)
        {
            // The previous instance is detached before the new one replaces it, so two reporters
            // never stay attached at once.
            Dispose();
            Instance = aGlobalExceptionReporter;
            Instance.Setup();
        }

        public static void Dispose()
        {
            if (Instance != null)
            {
                Instance.Teardown();
            }
            Instance = null;
        }

        public virtual void Setup()
        {
            ResetHandlers();
            Attach();
        }

        public virtual void Teardown()
        {
            Detach();
        }

        public abstract void Attach();

        public abstract void Detach();

        /// <summary>
        /// The base version returns the exception unchanged; overrides can map platform-specific
        /// exceptions before the typical filter runs.
        /// </summary>
        public virtual Exception RegulateNativeException(Exception exception)
        {
            return exception;
        }

        public virtual void ResetHandlers()
        {
            this.Handlers.Clear();
            // Order matters: native mapping runs first, then the typical filter.
            this.Handlers.Add(RegulateNativeException);
            this.Handlers.Add(RegulateTypicalExceptionsFilter);
        }

        public Exception RegulateException(Exception exception)
        {
            // Example: an OperationCanceledException passes the native handler, the typical filter
            // returns null, the loop breaks, and Receive returns without reporting.
            foreach (Func<Exception, Exception> handler in this.Handlers)
            {
                exception = handler(exception);
                if (exception == null)
                {
                    break;
                }
            }
            return exception;
        }

        public virtual void Receive(Exception aException, bool unhandled = false)
        {
            aException = RegulateException(aException);
            if (aException == null)
            {
                return;
            }

            Report(aException, unhandled);
        }

        public virtual void Report(Exception aException, bool unhandled = false)
        {
            if (unhandled)
            {
                var info =
                    new Dictionary<string, string> {{"UnhandledException", "True"}};
            }

            // Logged at Error level whether or not the exception was unhandled.
            Logging.GetInstance().Log(Logging.Level.Error, aException.Message, aException.StackTrace);
        }


        public virtual Exception RegulateTypicalExceptionsFilter(Exception e)
        {
            if (e is AggregateException)
            {
                var ie = e.InnerException;
                // Follows InnerException to the deepest one. For example, AggregateException(A(B))
                // becomes B.
                for (; ie != null && ie.InnerException != null; ie = ie.InnerException) ;

                // An AggregateException with no inner exception is replaced by UnknownException.
                if (ie == null)
                {
                    ie = new StandardExceptions.UnknownException("null exception was thrown");
                }

                e = ie;
            }

            if (e == null)
            {
                return e;
            }


            switch (e)
            {
                case OperationCanceledException _: return null;

                case HttpRequestException _:

                    // Reads the digits at the start of the message as an HTTP status. With no
                    // leading digits, TryParse leaves errorCode at 0.
                    var match = Regex.Match(e.Message, @"^\d+").Value;
                    int.TryParse(match, out var errorCode);

                    // Rounds down to the status class: 404 gives 400, 503 gives 500, and a message
                    // without a number gives 0.
                    switch (errorCode - (errorCode % 100))
                    {
                        case 0:
                            // A status-0 message only becomes NoNetworkException when it contains
                            // this text. Any other status-0 message is returned unchanged.
                            if (e.Message.Contains("Not connected to the internet"))
                                return new StandardExceptions.NoNetworkException(e.Message, e);
                            break;

                        case 200:
                            // A 2xx status is not treated as a failure and is suppressed.
                            return null;

                        case 500:
                            return new StandardExceptions.InternalServerErrorException(e.Message, e);

                        case 400:

                            // Unlisted 4xx codes such as 409 break out and return the original
                            // exception.
                            switch (errorCode)
                            {
                                case 400: return new StandardExceptions.UserErrorException("The server rejected that request due to bad data format", e);

                                case 401: return new StandardExceptions.UnauthorizedException(e.Message, e);

                                case 403: return new StandardExceptions.ForbiddenException(e.Message, e);

                                case 404: return new StandardExceptions.NotFoundException("Something was not found on the server", e);

                                case 422: return new StandardExceptions.UnsuccessfulException("That operation did not succeed on the server. Please check the details entered", e);
                            }

                            break;
                    }

                    break;

                // IOException and WebException both map to the same connection exception.
                case System.IO.IOException _ : return new StandardExceptions.ServerConnectionException("The server could not be reached or did not respond", e);

                case System.Net.WebException _ : return new StandardExceptions.ServerConnectionException("The server could not be reached or did not respond", e);
            }


            return e;

        }

        public async Task ApiSafetyWrapper(Func<Task> aInner, Func<Exception, Exception> aExceptionFilter = null)
        {
            // If no filter is given, the typical filter is used.
            if (aExceptionFilter == null)
            {
                aExceptionFilter = RegulateTypicalExceptionsFilter;
            }

            bool retry = false;
            do
            {
                try
                {
                    await aInner();
                    retry = false;
                }
                catch (Exception e)
                {
                    var filteredException = aExceptionFilter == null ? e : aExceptionFilter(e);
                    // Reference equality means the filter left the exception unchanged. A bare
                    // throw then rethrows it with its original stack trace.
                    if (filteredException == e)
                    {
                        throw;
                    }

                    if (filteredException != null)
                    {
                        // A mapped exception is thrown as a new exception object.
                        throw filteredException;
                    }

                    // Reaching here means the filter suppressed the exception. AppExceptionHandler
                    // receives the original exception, and returning true runs aInner again.
                    // Without a handler the loop ends and the call returns normally.
                    if (AppExceptionHandler != null)
                        retry = await AppExceptionHandler(e);
                    else
                        retry = false;
                }
            } while (retry);
        }
    }

}
