using System;

namespace NationalInstruments.Internal
{
    /*
     * AssemblyInfo shared accross all MStudio products.
     */

    /// <summary>
	/// Shared version information.
	/// </summary>
	internal class MStudioAssemblyInfo
	{
        public const string Version_Year = "2019";
        public const short MajorVersion = 19;
        public const short MinorVersion = 0;
        public const short MaintVersion = 0;
        internal const int BuildVersion = 23;
        public const string Version = "19.0.45.23";

        internal static readonly DateTime StartDate = new DateTime(2018, 09, 24);
        internal static readonly DateTime ExpireDate = new DateTime(2019, 07, 31);

        public static bool IsBetaExpired()
        {
            // Uses local time, so the boundary moves with the machine's time zone.
            DateTime currentDate = DateTime.Now;
            // The beta window is half-open: StartDate counts as active, ExpireDate counts as
            // expired, and a clock set before StartDate also reports expired.
            return currentDate >= ExpireDate || currentDate < StartDate;
        }
    }
}
