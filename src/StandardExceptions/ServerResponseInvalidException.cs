/*
 * Exception for a server reply judged invalid; its default status 422 matches
 * UnprocessableEntityException, although it derives directly from HttpException.
 */
using System;


namespace StandardExceptions
{
    public class ServerResponseInvalidException : HttpException
    {
        public new const string DefaultMessage = "The server response was invalid";
        public new const int DefaultStatus = 422;


        public ServerResponseInvalidException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
