/*
 * Root of the exception hierarchy: it forwards message and inner exception to Exception and keeps
 * an HTTP-style status code alongside them.
 */
using System;
using System.Net;


namespace StandardExceptions
{
    public class StandardException : Exception
    {
        public const string DefaultMessage = "An error occurred that could not be identified";
        public const int DefaultStatus = (int)HttpStatusCode.InternalServerError;

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public int Status { get; private set; }


        public StandardException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base (aMessage, aInnerException)
        {
            Status = aStatus;
        }
    }
}
