/*
 * Exception for a refused authorization; the defaults give status 403, but any caller may pass
 * another status, which StandardException stores without checking it.
 */
using System;
using System.Net;


namespace StandardExceptions
{
    public class ForbiddenException : HttpException
    {
        public new const string DefaultMessage = "The server understood the request but refuses to authorize it";
        public new const int DefaultStatus = (int)HttpStatusCode.Forbidden;


        public ForbiddenException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
