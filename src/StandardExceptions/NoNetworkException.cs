/*
 * Exception for a missing network connection, typed as an HttpException.
 */
using System;


namespace StandardExceptions
{
    public class NoNetworkException : HttpException
    {
        public new const string DefaultMessage = "No Network Connection";
        /// <summary>
        /// A literal, not an HttpStatusCode member, used as the constructor's default status.
        /// </summary>
        public new const int DefaultStatus = 410;
        // NOTE: 410 Gone does not seem like a good fitting!


        public NoNetworkException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
