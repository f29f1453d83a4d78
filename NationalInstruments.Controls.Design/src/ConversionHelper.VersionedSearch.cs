/*
 * Converts and serializes property values. Both TryConvertToType overloads forward to
 * ConversionUtility and return true only when it reports ConversionResult.Success. The Serialize
 * overloads write a value as a culture-invariant string using the TypeDescriptor converter, found
 * either from a given type or from the value itself.
 */
using System;
using System.ComponentModel;

namespace NationalInstruments.Controls.Design
{
    internal static class ConversionHelper
    {
        public static bool TryConvertToType(object source, Type targetType, out object result)
        {
            return Controls.Internal.ConversionUtility.TryConvertToType(source, targetType, out result) == DataInfrastructure.Descriptors.ConversionResult.Success;
        }

        public static bool TryConvertToType<T>(object source, out T result)
        {
            return Controls.Internal.ConversionUtility.TryConvertToType(source, out result) == DataInfrastructure.Descriptors.ConversionResult.Success;
        }

        public static string Serialize(object value, Type valueType)
        {
            return TypeDescriptor.GetConverter(valueType).ConvertToInvariantString(value);
        }

        /// <summary>
        /// Chooses the converter from the value's own runtime type, whereas the overload above uses
        /// the valueType passed in.
        /// </summary>
        public static string Serialize(object value)
        {
            return TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
        }
    }
}
