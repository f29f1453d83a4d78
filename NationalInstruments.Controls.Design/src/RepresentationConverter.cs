/*
 * Converts a single boxed value to a destination type known only at runtime, using the expanding
 * value helper, and reports a missing helper with a false result.
 */
using System;
using NationalInstruments.DataInfrastructure.Descriptors;
using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.Controls.Design
{
	internal static class RepresentationConverter
	{
		[SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate", Justification = "this is used where we cannot access types directly")]
		public static bool TryConvertPropertyValue(object propertyValue, Type destinationType, bool sourceAllowsInfinity, bool targetAllowsInfinity, out object newValue)
		{
			// The helper is chosen from propertyValue's runtime type, so propertyValue must not be
			// null.
			var helper = ValueHelper.CreateExpandingValueHelper(propertyValue.GetType(), destinationType);
			if (helper == null)
			{
				newValue = null;
				return false;
			}
			newValue = helper.ConvertValue(propertyValue, sourceAllowsInfinity, targetAllowsInfinity);
			return true;
		}
	}
}
