using System;
using System.Linq;
using NationalInstruments.Restricted;
using NationalInstruments.DataInfrastructure.Descriptors;

namespace NationalInstruments.Controls.Design
{
	internal static class RangeConverter
	{
		/// <summary>
		/// Convert the Property value to the range type needed by the Destination Type.
		/// </summary>
		/// <param name="propertyValue">Value to convert.</param>
		/// <param name="targetType">Destination Type to convert to.</param>
		/// <param name="sourceAllowsInfinity"><c>True</c> if the value can contain values that represent infinity.</param>
		/// <param name="targetAllowsInfinity"><c>True</c> if the result can contain values that represent infinity.</param>
		/// <returns>The converted value.</returns>
		public static object ConvertRange(object propertyValue, Type targetType, bool sourceAllowsInfinity, bool targetAllowsInfinity)
		{
			// A null value is rejected here, because its runtime type is needed below to find the
			// source element type.
			NIValidation.NotNull(NIValidation.GuardParam(propertyValue, "propertyValue"));
			// Both types must be closed Range<T>; only their element types are passed on, so
			// Range<int> to Range<double> builds an int-to-double helper.
			var sourceType = GetUnderlyingRangeType(propertyValue.GetType());
			var underlyingTargetType = GetUnderlyingRangeType(targetType);

			// The expanding helper is used; ConvertRangeMaintaining differs only in building the
			// maintaining helper.
			return ValueHelper.CreateExpandingValueHelper(sourceType, underlyingTargetType).ConvertRange(propertyValue, sourceAllowsInfinity, targetAllowsInfinity);
		}

		public static object ConvertRangeMaintaining(object propertyValue, Type targetType, bool sourceAllowsInfinity, bool targetAllowsInfinity)
		{
			NIValidation.NotNull(NIValidation.GuardParam(propertyValue, "propertyValue"));
			var sourceType = GetUnderlyingRangeType(propertyValue.GetType());
			var underlyingTargetType = GetUnderlyingRangeType(targetType);

			return ValueHelper.CreateMaintainingValueHelper(sourceType, underlyingTargetType).ConvertRange(propertyValue, sourceAllowsInfinity, targetAllowsInfinity);
		}

		private static Type GetUnderlyingRangeType(Type rangeType)
		{
			NIValidation.NotNull(NIValidation.GuardParam(rangeType, "rangeType"));
			// Throws for anything that is not a closed Range<T>, including Range<> itself or a
			// subclass of Range<T>.
			NIValidation.GuardParam(rangeType, "rangeType").Satisfies(rangeType.IsGenericType && rangeType.GetGenericTypeDefinition() == typeof(Range<>), "Type {0} is not a Range type", rangeType.Name);
			return rangeType.GetGenericArguments().First();
		}
	}
}
