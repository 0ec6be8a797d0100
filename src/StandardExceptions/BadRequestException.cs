/*
 * Exception for a request rejected as malformed; with no arguments it carries its own message and
 * status 400, which are passed unchanged up to StandardException.
 */
using System;
using System.Net;


namespace StandardExceptions
{
    public class BadRequestException : HttpException
    {
        public new const string DefaultMessage = "The request was not processed due to a syntax error in the request";
        public new const int DefaultStatus = (int)HttpStatusCode.BadRequest;


        public BadRequestException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
