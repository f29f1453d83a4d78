using System;
using NationalInstruments.Restricted;

namespace NationalInstruments.Internal
{
    /// <summary>
    /// Version numbers are compile-time constants, so any assembly that reads them keeps the values
    /// it was built with until it is rebuilt.
    /// </summary>
    internal class MStudioAssemblyInfo
    {
        public const int MajorVersion = 19;
        public const int MinorVersion = 0;
        public const string MajorMinorVersion = "19.0";
        public static readonly DateTime StartDate = new DateTime(2018, 7, 31);
        public static readonly DateTime ExpireDate = new DateTime(2019, 07, 31);
    }     
}
