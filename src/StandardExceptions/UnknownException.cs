/*
 * Catch-all exception deriving straight from StandardException; it declares no DefaultStatus
 * constant and instead uses 500 directly as its default parameter.
 */
using System;
using System.Net;


namespace StandardExceptions
{
    public class UnknownException : StandardException
    {
        public new const string DefaultMessage = "An unidentifiable error occurred";


        public UnknownException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = (int)HttpStatusCode.InternalServerError)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
