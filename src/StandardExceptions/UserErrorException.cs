/*
 * Exception for an error blamed on user input, defaulting to status 400 like BadRequestException
 * but deriving from StandardException rather than HttpException.
 */
using System;
using System.Net;


namespace StandardExceptions
{
    public class UserErrorException : StandardException
    {
        public new const string DefaultMessage = "The request was not processed due to a syntax error";

        public UserErrorException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = (int)HttpStatusCode.BadRequest)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
