/*
 * A message object pairing a string kind with an optional untyped payload, which defaults to null.
 */
using System;

namespace BralaVik.Infrastructure
{
    public class DaltavoMessage
    {
        #region Instance Fields

        public String Kind;
        public Object Data;

        #endregion

        #region Constructors

        public DaltavoMessage(Object sender, 
            String aKind, 
            Object aData = null)
        {
            Kind = aKind;
            Data = aData;
        }


        #endregion
    }
}
