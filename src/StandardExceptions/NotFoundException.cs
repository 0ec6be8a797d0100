/*
 * Exception for a request whose target was not found; calling it with no arguments yields status
 * 404 and the default message below.
 */
using System;
using System.Net;


namespace StandardExceptions
{
    public class NotFoundException : HttpException
    {
        public new const string DefaultMessage = "The server did not find what was requested";
        public new const int DefaultStatus = (int)HttpStatusCode.NotFound;


        public NotFoundException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
