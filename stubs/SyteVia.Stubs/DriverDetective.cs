// Stand-in for the maker's DriverDetective libraries: extra properties for the exception log
// and the registration key's exception.
using System;
using System.Collections.Generic;

namespace SyteVia.DriverDetective.ExceptionLogging
{
    public class ExtendedPropertyCollection : Dictionary<string, string>
    {
    }
}

namespace SyteVia.DriverDetective.ExceptionLogging.CustomExceptions
{
    public class KeyException : Exception
    {
        public enum FaultCodes
        {
            None
        }

        public FaultCodes FaultCode { get; set; }
    }
}
