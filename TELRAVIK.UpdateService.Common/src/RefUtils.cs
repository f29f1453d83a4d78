using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Null checks for references.
    /// </summary>
    public static class RefUtils
    {
        /// <summary>
        /// Throws ArgumentNullException naming the argument when value is null.
        /// </summary>
        public static T Validate<T>(T value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            return value;
        }

        /// <summary>
        /// Runs action only when value is not null.
        /// </summary>
        public static void DoIfValid<T>(T value, Action action)
        {
            if (value != null)
            {
                action();
            }
        }

        public static IEnumerable<T> EmptyIfNull<T>(IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }
    }

    /// <summary>
    /// The RefUtils checks in extension form (kept apart so that "using static RefUtils" still
    /// gives the plain calls).
    /// </summary>
    public static class RefUtilsExtensions
    {
        public static T Validate<T>(this T value, string name)
        {
            return RefUtils.Validate(value, name);
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> items)
        {
            return RefUtils.EmptyIfNull(items);
        }
    }
}
