/*
 * Validation failure exception with default status 422 that carries keyed error texts.
 */
using System;
using System.Collections.Generic;


namespace StandardExceptions
{
    public class ValidationUnsuccessfulException : UnsuccessfulException
    {
        public new const string DefaultMessage = "The requested operation was not successful due to validation errors";

        /// <summary>
        /// Starts empty so entries can be added after construction; the public setter can still
        /// replace it.
        /// </summary>
        public Dictionary<string, string> Errors { get; set; } = new Dictionary<string, string>();


        public ValidationUnsuccessfulException(string aMessage = DefaultMessage, Exception aInnerException = null, int aStatus = 422)
            : base(aMessage, aInnerException, aStatus)
        {
        }
    }
}
