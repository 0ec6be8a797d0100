/*
 * Exception for an unexpected server failure; its default status of 500 equals HttpException's, so
 * only the message and the type distinguish it from its base.
 */
using System;
using System.Net;


namespace StandardExceptions
{
    public class InternalServerErrorException : HttpException
    {
        public new const string DefaultMessage = "The server encountered an unexpected condition that prevented it from fulfilling the request";
        public new const int DefaultStatus = (int)HttpStatusCode.InternalServerError;


        public InternalServerErrorException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
