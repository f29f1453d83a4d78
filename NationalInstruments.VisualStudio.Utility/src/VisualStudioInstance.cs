/*
 * Holds one installation's path, edition and version, plus the range test that decides which
 * installations an operation targets, comparing major and minor only against an exclusive upper
 * bound.
 */
using System;

namespace NationalInstruments.VisualStudio.Utility
{
    public class VisualStudioInstance
    {
        public string Path { get; set; }
        public string Edition { get; set; }
        public Version Version { get; set; }

        public static bool VersionInRange(Version target, Version lowerBound)
        {
            // One-bound form: a lower bound of 15.6 gives the range [15.6, 16.0).
            var upperBound = new Version(lowerBound.Major + 1, 0);
            return VersionInRange(target, lowerBound, upperBound);
        }

        public static bool VersionInRange(Version target, Version lowerBound, Version upperBound)
        {
            // Build and revision are dropped, so 15.9.28307 compares as 15.9.
            var targetReduced = new Version(target.Major, target.Minor);
            var lowerBoundReduced = new Version(lowerBound.Major, lowerBound.Minor);
            var upperBoundReduced = new Version(upperBound.Major, upperBound.Minor);
            bool targetInRange = targetReduced >= lowerBoundReduced && targetReduced < upperBoundReduced;
            return targetInRange;
        }
    }
}
