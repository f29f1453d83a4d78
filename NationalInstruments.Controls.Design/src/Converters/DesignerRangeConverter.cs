/*
 * Serves the designer's property grid and code generator for Range<T>. Text comes in through
 * ConvertFrom, which splits on one comma and parses each trimmed end with ConversionHelper. Output
 * leaves through ConvertTo, which joins the two serialized ends with a comma and a space, or
 * builds an InstanceDescriptor over Range<T>'s (T, T) constructor. Other sources and destinations
 * go to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace NationalInstruments.Controls.Design.Converters
{
    /// <summary>
    /// Converts a Range of <typeparamref name="T"/> to and from the text "minimum, maximum" (invariant), and to
    /// a constructor call with the two end values as literals of <typeparamref name="T"/>, so generated code
    /// holds no field references such as float.MinValue.
    /// </summary>
    internal class DesignerRangeConverter<T> : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// String is already allowed by the base class; adding InstanceDescriptor lets the code
        /// serializer ask ConvertTo for a constructor call.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            // Exactly two pieces are needed: '0, 10' splits into '0' and ' 10', which trim to 0
            // and 10, while '1, 2, 3' gives three pieces and throws.
            var ends = text.Split(',');
            T minimum, maximum;
            if (ends.Length != 2 || !ConversionHelper.TryConvertToType(ends[0].Trim(), out minimum) || !ConversionHelper.TryConvertToType(ends[1].Trim(), out maximum))
            {
                throw new FormatException(string.Format(CultureInfo.CurrentCulture, "'{0}' is not a range of {1} written as 'minimum, maximum'.", text, typeof(T).Name));
            }
            return new Range<T>(minimum, maximum);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Null, or a value of another type, is left to the base conversion.
            var range = value as Range<T>;
            if (range != null && destinationType == typeof(string))
            {
                return ConversionHelper.Serialize(range.Minimum, typeof(T)) + ", " + ConversionHelper.Serialize(range.Maximum, typeof(T));
            }
            if (range != null && destinationType == typeof(InstanceDescriptor))
            {
                return new InstanceDescriptor(typeof(Range<T>).GetConstructor(new[] { typeof(T), typeof(T) }), new object[] { range.Minimum, range.Maximum });
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
