/*
 * Exception for a request the server understood but could not process, defaulting to status 422;
 * UnsuccessfulException and its subclass derive from it.
 */
using System;


namespace StandardExceptions
{
    public class UnprocessableEntityException : HttpException
    {
        public new const string DefaultMessage = "The server understands the request but was unable to process it";
        public new const int DefaultStatus = 422;


        public UnprocessableEntityException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
