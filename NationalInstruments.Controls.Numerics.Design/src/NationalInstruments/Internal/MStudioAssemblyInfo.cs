using System;

namespace NationalInstruments.Internal
{
    /// <summary>
    /// List of local data.
    /// </summary>
    internal class MStudioAssemblyInfo
    {
        /// <summary>
        /// The major version of this assembly.
        /// </summary>
        public const int MajorVersion = 19;

        /// <summary>
        /// The minor version of this assembly.
        /// </summary>
        public const int MinorVersion = 0;

        /// <summary>
        /// The complete version of this assembly.
        /// </summary>
        public const string MajorMinorVersion = "19.0";

        /// <summary>
        /// The day that this version of assemblty was begun to ship formly.
        /// </summary>
        public static readonly DateTime StartDate = new DateTime(2018, 7, 31);

        /// <summary>
        /// The Day that this version of assembly should not be used any longer.
        /// </summary>
        public static readonly DateTime ExpireDate = new DateTime(2019, 7, 31);
    }
}
