/*
 * Exception with one fixed message and no constructor taking a message or an inner exception.
 */
using System;

namespace BralaVik.RestClient.Clients
{
    public class NotAuthorizedException : Exception
    {
        public NotAuthorizedException() : base("REST call not authorized")
        {
            
        }
    }
}
