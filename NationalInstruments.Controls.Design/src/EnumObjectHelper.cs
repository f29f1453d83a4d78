/*
 * Reads the values of an EnumObject type and serializes a single EnumObject. EnumObject.GetValues
 * returns an array that is cast to EnumObject[], and the generic GetValues converts each element
 * to T. TryGetSerializedValue passes ConversionHelper.Serialize to GetValueOrDefault.
 */
using System;
using NationalInstruments.Restricted;

namespace NationalInstruments.Controls.Design
{
    internal static class EnumObjectHelper
    {
        public static EnumObject[] GetValues(Type propertyType)
        {
            return (EnumObject[])EnumObject.GetValues(propertyType);
        }

        public static T[] GetValues<T>() where T : EnumObject
        {
            return Array.ConvertAll(GetValues(typeof(T)), v => (T)v);
        }

        /// <summary>
        /// The as cast turns any argument that is not an EnumObject into null before the typed
        /// overload runs.
        /// </summary>
        public static object TryGetSerializedValue(object enumObject)
        {
            return TryGetSerializedValue(enumObject as EnumObject);
        }

        public static object TryGetSerializedValue(EnumObject enumObject)
        {
            return enumObject.GetValueOrDefault(ConversionHelper.Serialize);
        }
    }
}
