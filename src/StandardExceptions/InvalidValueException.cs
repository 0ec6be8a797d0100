using System;
using System.Net;


namespace StandardExceptions
{
    /// <summary>
    /// Invalid Value Exception
    /// 
    /// Is triggered when an intentionally implemented value is identified to be invalid.
    /// Intended usage:
    /// - validating values,
    /// - 'default' cases in switch statements, if-else-if clauses, etc.
    /// </summary>
    public class InvalidValueException : StandardException
    {
        public new const string DefaultMessage = "The application has failed due to an invalid value";

        /// <summary>
        /// Defaults to 500, so an invalid value reaching a switch default or a validation check is
        /// reported as an application failure.
        /// </summary>
        public InvalidValueException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = (int)HttpStatusCode.InternalServerError)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
