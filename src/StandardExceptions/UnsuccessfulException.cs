/*
 * Exception for a failed operation.
 */
using System;


namespace StandardExceptions
{
    public class UnsuccessfulException : UnprocessableEntityException
    {
        public new const string DefaultMessage = "The requested operation was not successful";

        /// <summary>
        /// Uses literal 422; DefaultStatus is not redeclared here and so still resolves to
        /// UnprocessableEntityException's.
        /// </summary>
        public UnsuccessfulException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = 422)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
