// Stand-in for the maker's restricted helpers (NationalInstruments.Restricted): argument and value guards,
// and the test for special floating-point values.
using System;
using System.Globalization;

namespace NationalInstruments.Restricted
{
    public static class NIValidation
    {
        /// <summary>Guards a method argument: failures throw argument exceptions naming it.</summary>
        public static Guard<T> GuardParam<T>(T value, string name) => new Guard<T>(value, name, true);

        /// <summary>Guards a value the code depends on: failures throw InvalidOperationException.</summary>
        public static Guard<T> GuardValue<T>(T value, string name) => new Guard<T>(value, name, false);

        public static Guard<T> NotNull<T>(Guard<T> guard)
        {
            if ((object)guard.Value == null)
            {
                throw guard.IsParameter ? new ArgumentNullException(guard.Name) : (Exception)new InvalidOperationException(guard.Name + " is null.");
            }
            return guard;
        }
    }

    public struct Guard<T>
    {
        internal Guard(T value, string name, bool isParameter)
        {
            Value = value;
            Name = name;
            IsParameter = isParameter;
        }

        public T Value { get; }
        public string Name { get; }
        public bool IsParameter { get; }

        public Guard<T> Satisfies(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                string message = string.Format(CultureInfo.CurrentCulture, format, args);
                throw IsParameter ? new ArgumentException(message, Name) : (Exception)new InvalidOperationException(message);
            }
            return this;
        }
    }

    public static class DoubleExtensions
    {
        /// <summary>True for NaN and both infinities.</summary>
        public static bool IsSpecialValue(this double value) => double.IsNaN(value) || double.IsInfinity(value);
    }
}
