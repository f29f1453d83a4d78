// Stand-in for the maker's data infrastructure (NationalInstruments.DataInfrastructure.Descriptors): per-type
// descriptors with the comparison, bounds, infinity, sign, step and conversion operations of the numeric,
// time-span and time-stamp types the controls take.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NationalInstruments.DataInfrastructure.Descriptors
{
    public enum ConversionResult
    {
        Success,
        Coerced,
        Failed
    }

    public interface IDataTypeDescriptor<T>
    {
    }

    public interface IOpComparison<T>
    {
        int Compare(T a, T b);
        bool IsInfinite(T value);
        bool IsDefined(T value);
    }

    public interface IOpInfinity<T>
    {
        T Infinity { get; }
    }

    public interface IOpSigned<T>
    {
        T Negate(T value);
        int Sign(T value);
    }

    public interface IOpBounded<T>
    {
        T MinValue { get; }
        T MaxValue { get; }
    }

    public interface IOpNumeric<T>
    {
        T One { get; }
        T Zero { get; }
    }

    public interface IOpAddition<T, TOperand>
    {
        T Add(T a, TOperand b);
    }

    public interface IOpSubtraction<T, TOperand>
    {
        T Subtract(T a, TOperand b);
    }

    public interface IOpConversion<TSource, TTarget>
    {
        ConversionResult TryConvert(TSource source, out TTarget target);
    }

    /// <summary>Operations every descriptor has; TOffset is the type added in a step (a span for time stamps).</summary>
    public class DataTypeDescriptor<T, TOffset> : IDataTypeDescriptor<T>, IOpComparison<T>, IOpBounded<T>, IOpAddition<T, TOffset>, IOpSubtraction<T, TOffset>
    {
        private readonly Func<T, TOffset, T> _add;
        private readonly Func<T, TOffset, T> _subtract;

        internal DataTypeDescriptor(T min, T max, TOffset zero, TOffset one, Func<T, TOffset, T> add, Func<T, TOffset, T> subtract)
        {
            MinValue = min;
            MaxValue = max;
            Zero = zero;
            One = one;
            _add = add;
            _subtract = subtract;
        }

        internal Func<T, bool> Undefined { get; set; } = v => false;
        internal Func<T, bool> Infinite { get; set; } = v => false;

        public T MinValue { get; }
        public T MaxValue { get; }
        public TOffset Zero { get; }
        public TOffset One { get; }

        public int Compare(T a, T b) => Comparer<T>.Default.Compare(a, b);
        public bool IsInfinite(T value) => Infinite(value);
        public bool IsDefined(T value) => !Undefined(value);
        public T Add(T a, TOffset b) => _add(a, b);
        public T Subtract(T a, TOffset b) => _subtract(a, b);
    }

    public class UnsignedDescriptor<T> : DataTypeDescriptor<T, T>, IOpNumeric<T>
    {
        internal UnsignedDescriptor(T min, T max, T zero, T one, Func<T, T, T> add, Func<T, T, T> subtract)
            : base(min, max, zero, one, add, subtract)
        {
        }
    }

    public class SignedDescriptor<T> : UnsignedDescriptor<T>, IOpSigned<T>
    {
        private readonly Func<T, T> _negate;

        internal SignedDescriptor(T min, T max, T zero, T one, Func<T, T, T> add, Func<T, T, T> subtract, Func<T, T> negate)
            : base(min, max, zero, one, add, subtract)
        {
            _negate = negate;
        }

        public T Negate(T value) => _negate(value);
        public int Sign(T value) => Math.Sign(Compare(value, Zero));
    }

    public class FloatDescriptor<T> : SignedDescriptor<T>, IOpInfinity<T>
    {
        internal FloatDescriptor(T min, T max, T zero, T one, T infinity, Func<T, T, T> add, Func<T, T, T> subtract, Func<T, T> negate)
            : base(min, max, zero, one, add, subtract, negate)
        {
            Infinity = infinity;
        }

        public T Infinity { get; }
    }

    /// <summary>A time stamp: stepped by its span type; its zero is its earliest value.</summary>
    public class TimeStampDescriptor<T, TSpan> : DataTypeDescriptor<T, TSpan>, IOpNumeric<TSpan>
    {
        internal TimeStampDescriptor(T min, T max, TSpan zero, TSpan one, Func<T, TSpan, T> add, Func<T, TSpan, T> subtract)
            : base(min, max, zero, one, add, subtract)
        {
        }
    }

    public sealed class DateTimeDescriptor : TimeStampDescriptor<DateTime, TimeSpan>, IOpNumeric<DateTime>
    {
        internal DateTimeDescriptor()
            : base(DateTime.MinValue, DateTime.MaxValue, TimeSpan.Zero, TimeSpan.FromSeconds(1), (a, b) => a + b, (a, b) => a - b)
        {
        }

        DateTime IOpNumeric<DateTime>.Zero => MinValue;
        DateTime IOpNumeric<DateTime>.One => MinValue + One;
    }

    public sealed class PrecisionDateTimeDescriptor : TimeStampDescriptor<PrecisionDateTime, PrecisionTimeSpan>, IOpNumeric<PrecisionDateTime>
    {
        internal PrecisionDateTimeDescriptor()
            : base(new PrecisionDateTime(0d), new PrecisionDateTime(DateTime.MaxValue.Ticks / TimeSpan.TicksPerSecond), PrecisionTimeSpan.FromSeconds(0), PrecisionTimeSpan.FromSeconds(1), (a, b) => a + b, (a, b) => a - b)
        {
        }

        PrecisionDateTime IOpNumeric<PrecisionDateTime>.Zero => MinValue;
        PrecisionDateTime IOpNumeric<PrecisionDateTime>.One => MinValue + One;
    }

    public static class DataTypeDescriptors
    {
        private static readonly PrecisionTimeSpan _precisionSpanMax = PrecisionTimeSpan.FromSeconds(TimeSpan.MaxValue.TotalSeconds);

        private static readonly Dictionary<Type, object> _descriptors = new Dictionary<Type, object>
        {
            [typeof(double)] = new FloatDescriptor<double>(double.MinValue, double.MaxValue, 0, 1, double.PositiveInfinity, (a, b) => a + b, (a, b) => a - b, a => -a) { Undefined = double.IsNaN, Infinite = double.IsInfinity },
            [typeof(float)] = new FloatDescriptor<float>(float.MinValue, float.MaxValue, 0, 1, float.PositiveInfinity, (a, b) => a + b, (a, b) => a - b, a => -a) { Undefined = float.IsNaN, Infinite = float.IsInfinity },
            [typeof(long)] = new SignedDescriptor<long>(long.MinValue, long.MaxValue, 0, 1, (a, b) => a + b, (a, b) => a - b, a => -a),
            [typeof(int)] = new SignedDescriptor<int>(int.MinValue, int.MaxValue, 0, 1, (a, b) => a + b, (a, b) => a - b, a => -a),
            [typeof(short)] = new SignedDescriptor<short>(short.MinValue, short.MaxValue, 0, 1, (a, b) => (short)(a + b), (a, b) => (short)(a - b), a => (short)-a),
            [typeof(sbyte)] = new SignedDescriptor<sbyte>(sbyte.MinValue, sbyte.MaxValue, 0, 1, (a, b) => (sbyte)(a + b), (a, b) => (sbyte)(a - b), a => (sbyte)-a),
            [typeof(ulong)] = new UnsignedDescriptor<ulong>(ulong.MinValue, ulong.MaxValue, 0, 1, (a, b) => a + b, (a, b) => a - b),
            [typeof(uint)] = new UnsignedDescriptor<uint>(uint.MinValue, uint.MaxValue, 0, 1, (a, b) => a + b, (a, b) => a - b),
            [typeof(ushort)] = new UnsignedDescriptor<ushort>(ushort.MinValue, ushort.MaxValue, 0, 1, (a, b) => (ushort)(a + b), (a, b) => (ushort)(a - b)),
            [typeof(byte)] = new UnsignedDescriptor<byte>(byte.MinValue, byte.MaxValue, 0, 1, (a, b) => (byte)(a + b), (a, b) => (byte)(a - b)),
            [typeof(TimeSpan)] = new SignedDescriptor<TimeSpan>(TimeSpan.MinValue, TimeSpan.MaxValue, TimeSpan.Zero, TimeSpan.FromSeconds(1), (a, b) => a + b, (a, b) => a - b, a => -a),
            [typeof(PrecisionTimeSpan)] = new SignedDescriptor<PrecisionTimeSpan>(-_precisionSpanMax, _precisionSpanMax, PrecisionTimeSpan.FromSeconds(0), PrecisionTimeSpan.FromSeconds(1), (a, b) => a + b, (a, b) => a - b, a => -a),
            [typeof(DateTime)] = new DateTimeDescriptor(),
            [typeof(PrecisionDateTime)] = new PrecisionDateTimeDescriptor(),
        };

        /// <summary>The descriptor of <typeparamref name="T"/>, or null for a type without one.</summary>
        public static IDataTypeDescriptor<T> GetDescriptorInstance<T>()
        {
            _descriptors.TryGetValue(typeof(T), out var descriptor);
            return descriptor as IDataTypeDescriptor<T>;
        }

        public static Type GetDescriptorType(Type dataType)
        {
            _descriptors.TryGetValue(dataType, out var descriptor);
            return descriptor?.GetType();
        }

        /// <summary>Throws NotSupportedException when either type has no descriptor.</summary>
        public static IOpConversion<TSource, TTarget> GetConverter<TSource, TTarget>()
        {
            if (!_descriptors.ContainsKey(typeof(TSource)) || !_descriptors.ContainsKey(typeof(TTarget)))
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "No conversion from {0} to {1}.", typeof(TSource), typeof(TTarget)));
            }
            return new Converter<TSource, TTarget>();
        }

        private sealed class Converter<TSource, TTarget> : IOpConversion<TSource, TTarget>
        {
            public ConversionResult TryConvert(TSource source, out TTarget target)
            {
                var result = Convert(source, typeof(TTarget), out var value);
                target = result == ConversionResult.Failed ? default(TTarget) : (TTarget)value;
                return result;
            }
        }

        /// <summary>
        /// Numbers convert as numbers; spans and stamps as seconds (stamps since 0001-01-01). A value out of the
        /// target's range is coerced to its nearest bound.
        /// </summary>
        internal static ConversionResult Convert(object value, Type targetType, out object result)
        {
            result = null;
            if (value == null || !_descriptors.ContainsKey(value.GetType()) || !_descriptors.ContainsKey(targetType))
            {
                return ConversionResult.Failed;
            }
            if (targetType == value.GetType())
            {
                result = value;
                return ConversionResult.Success;
            }
            double? seconds = ToSeconds(value);
            if (seconds == null && ToSeconds(Activator.CreateInstance(targetType)) == null)
            {
                try
                {
                    result = System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
                    return ConversionResult.Success;
                }
                catch (OverflowException)
                {
                }
            }
            double number = seconds ?? System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return FromDouble(number, targetType, out result);
        }

        private static double? ToSeconds(object value)
        {
            if (value is TimeSpan span) return span.TotalSeconds;
            if (value is PrecisionTimeSpan precisionSpan) return precisionSpan.TotalSeconds;
            if (value is DateTime time) return time.Ticks / 1e7;
            if (value is PrecisionDateTime precisionTime) return (precisionTime - new PrecisionDateTime(0d)).TotalSeconds;
            return null;
        }

        private static ConversionResult FromDouble(double number, Type targetType, out object result)
        {
            var descriptor = _descriptors[targetType];
            object minValue = descriptor.GetType().GetProperty("MinValue").GetValue(descriptor);
            object maxValue = descriptor.GetType().GetProperty("MaxValue").GetValue(descriptor);
            bool floating = targetType == typeof(double) || targetType == typeof(float);
            result = Activator.CreateInstance(targetType);
            if (double.IsNaN(number) && !floating)
            {
                return ConversionResult.Failed;
            }
            try
            {
                if (floating || (number >= (ToSeconds(minValue) ?? System.Convert.ToDouble(minValue)) && number <= (ToSeconds(maxValue) ?? System.Convert.ToDouble(maxValue))))
                {
                    if (targetType == typeof(TimeSpan)) result = TimeSpan.FromTicks(checked((long)(number * 1e7)));
                    else if (targetType == typeof(PrecisionTimeSpan)) result = PrecisionTimeSpan.FromSeconds(number);
                    else if (targetType == typeof(DateTime)) result = new DateTime(checked((long)(number * 1e7)));
                    else if (targetType == typeof(PrecisionDateTime)) result = new PrecisionDateTime(number);
                    else result = System.Convert.ChangeType(number, targetType, CultureInfo.InvariantCulture);
                    return ConversionResult.Success;
                }
            }
            catch (Exception e) when (e is OverflowException || e is ArgumentOutOfRangeException)
            {
            }
            result = number < 0 ? minValue : maxValue;
            return ConversionResult.Coerced;
        }
    }
}
