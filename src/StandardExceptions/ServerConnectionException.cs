/*
 * Exception for an unreachable or silent server; it shares default status 410 with
 * NoNetworkException, so only type and message tell them apart.
 */
using System;


namespace StandardExceptions
{
    public class ServerConnectionException : HttpException
    {
        public new const string DefaultMessage = "The server could not be reached or did not respond";
        public new const int DefaultStatus = 410;
        // NOTE: 410 Gone does not seem like a good fitting!


        public ServerConnectionException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = DefaultStatus)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
