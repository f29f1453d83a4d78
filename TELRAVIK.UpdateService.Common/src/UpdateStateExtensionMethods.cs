using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Extension methods for UpdateState.
    /// </summary>
    public static class UpdateStateExtensionMethods
    {
        /// <summary>
        /// If UpdateState value follows another UpdateState it will be greater that other.
        /// </summary>
        /// <param name="that">Update State compared.</param>
        /// <param name="other">Update State to compare with.</param>
        /// <returns>Boolean, is value greater than other.</returns>
        public static bool Follows(this UpdateState that, UpdateState other)
        {
            // Relies on UpdateState values being declared in lifecycle order; reordering the enum
            // changes this result.
            return that > other;
        }
    }
}
