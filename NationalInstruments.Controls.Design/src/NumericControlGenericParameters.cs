using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// The type arguments the generic numeric controls are closed over, for registering metadata on each closed
    /// type. Pairs give the data type first, then the interval type.
    /// </summary>
    internal static class NumericControlGenericParameters
    {
        public static IEnumerable<Type> SystemNumericTypes { get; } = new[]
        {
            typeof(double), typeof(float), typeof(long), typeof(int), typeof(short),
            typeof(sbyte), typeof(ulong), typeof(uint), typeof(ushort), typeof(byte)
        };

        public static IEnumerable<Type> IntegerTypes { get; } = SystemNumericTypes.Except(new[] { typeof(double), typeof(float) }).ToArray();

        public static IEnumerable<Type> SystemNumericAndTimeSpanTypes { get; } = SystemNumericTypes.Concat(new[] { typeof(TimeSpan), typeof(PrecisionTimeSpan) }).ToArray();

        /// <summary>
        /// The time-stamp types with their span types.
        /// </summary>
        public static IEnumerable<Type[]> TimeTypePairs { get; } = new[]
        {
            new[] { typeof(PrecisionDateTime), typeof(PrecisionTimeSpan) },
            new[] { typeof(DateTime), typeof(TimeSpan) }
        };

        public static IEnumerable<Type[]> NonPrecisionTimeTypePairs { get; } = TimeTypePairs.Where(pair => pair[0] == typeof(DateTime)).ToArray();

        public static IEnumerable<Type[]> SystemNumericAndTimeTypePairs { get; } = SystemNumericAndTimeSpanTypes.Select(type => new[] { type, type }).Concat(TimeTypePairs).ToArray();
    }
}
