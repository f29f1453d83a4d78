// Stand-in for the maker's common library (NationalInstruments.Common): DataConverter, converting a
// value or an array element by element to another type.
using System;
using System.Globalization;

namespace NationalInstruments
{
    public static class DataConverter
    {
        /// <summary>Converts value to T; arrays are converted element by element (for example bool[] to byte[]).</summary>
        public static T Convert<T>(object value)
        {
            return (T)Convert(value, typeof(T));
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsArray && value is Array source)
            {
                Type elementType = type.GetElementType();
                Array result = Array.CreateInstance(elementType, source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    result.SetValue(Convert(source.GetValue(i), elementType), i);
                }
                return result;
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
