/*
 * Common base for the HTTP-related exceptions, defaulting to status 500.
 */
using System;
using System.Net;


namespace StandardExceptions
{
    public class HttpException : StandardException
    {
        /// <summary>
        /// Declared new so HttpException.DefaultMessage hides StandardException.DefaultMessage;
        /// subclasses hide it again in turn.
        /// </summary>
        public new const string DefaultMessage = "A server or network or request error occurred that could not be identified";
        public new const int DefaultStatus = (int)HttpStatusCode.InternalServerError;


        public HttpException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
