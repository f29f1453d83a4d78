/*
 * Provides default range ends for a range data type: 0 for the minimum and 10 for the maximum.
 * PrecisionDateTime and DateTime are built directly from those numbers. Any other type gets the
 * integer converted by RepresentationConverter.TryConvertPropertyValue, and an InvalidOperation
 * exception is thrown when that conversion fails.
 */
using System;
using NationalInstruments.Restricted;

namespace NationalInstruments.Controls.Design
{
    internal static class FiniteRangeProvider
    {
        public static Object GetDefaultMaximum(Type rangeType)
        {
            if (rangeType == typeof(PrecisionDateTime))
            {
                return new PrecisionDateTime(10d);
            }

            if (rangeType == typeof(DateTime))
            {
                // The DateTime(long) constructor counts ticks, so this maximum is ten
                // 100-nanosecond ticks above the minimum built from 0, not ten seconds.
                return new DateTime(10);
            }

            object result;
            if (!RepresentationConverter.TryConvertPropertyValue(10, rangeType, false, false, out result))
            {
                throw ExceptionBuilderBase.InvalidOperation();
            }
            return result;
        }

        public static Object GetDefaultMinimum(Type rangeType)
        {
            if (rangeType == typeof(PrecisionDateTime))
            {
                return new PrecisionDateTime(0d);
            }

            if (rangeType == typeof(DateTime))
            {
                return new DateTime(0);
            }

            object result;
            if (!RepresentationConverter.TryConvertPropertyValue(0, rangeType, false, false, out result))
            {
                throw ExceptionBuilderBase.InvalidOperation();
            }
            return result;
        }
    }
}
