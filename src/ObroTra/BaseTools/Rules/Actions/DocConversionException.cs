using System;

namespace ObroTra.BaseTools.Rules.Actions
{
    // Thrown when the free engine failed definitively; carries the last error it met
    public class DocConversionException : Exception
    {
        public DocConversionException(Exception inner)
            : base(inner?.Message, inner)
        {
        }
    }
}
