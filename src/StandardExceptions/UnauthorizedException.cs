/*
 * Exception for a request lacking acceptable authentication; with defaults it carries status 401,
 * and any status passed in replaces that without validation.
 */
using System;
using System.Net;


namespace StandardExceptions
{
    public class UnauthorizedException : HttpException
    {
        public new const string DefaultMessage = "The request was not processed because it lacked acceptable authentication";
        public new const int DefaultStatus = (int)HttpStatusCode.Unauthorized;


        public UnauthorizedException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
