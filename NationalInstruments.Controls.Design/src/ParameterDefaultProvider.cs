using System;
using System.Linq;
using System.Reflection;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Default values and validity rules for parameters of the factory methods by which a property editor
    /// creates a value of a type (such as a coercion mode).
    /// </summary>
    internal abstract class ParameterDefaultProvider
    {
        private readonly ISingleParameterHelper[] _helpers;

        protected ParameterDefaultProvider(params ISingleParameterHelper[] helpers)
        {
            _helpers = helpers;
        }

        /// <summary>
        /// Covers one parameter of one method of one type.
        /// </summary>
        public interface ISingleParameterHelper
        {
            bool Handles(ParameterInfo parameter);

            object DefaultValue { get; }

            bool IsValid(object value);
        }

        public bool TryGetDefaultValue(ParameterInfo parameter, out object value)
        {
            var helper = _helpers.FirstOrDefault(h => h.Handles(parameter));
            value = helper?.DefaultValue;
            return helper != null;
        }

        /// <summary>
        /// False only for a value that the parameter's helper rejects.
        /// </summary>
        public bool IsValidValue(ParameterInfo parameter, object value)
        {
            var helper = _helpers.FirstOrDefault(h => h.Handles(parameter));
            return helper == null || helper.IsValid(value);
        }

        public static ISingleParameterHelper CreateSingleParameterHelper<T>(Type declaringType, string methodName, string parameterName, T defaultValue, Func<T, bool> isValid)
        {
            return new SingleParameterHelper<T>(declaringType, methodName, parameterName, defaultValue, isValid);
        }

        private sealed class SingleParameterHelper<T> : ISingleParameterHelper
        {
            private readonly Type _declaringType;
            private readonly string _methodName;
            private readonly string _parameterName;
            private readonly Func<T, bool> _isValid;

            public SingleParameterHelper(Type declaringType, string methodName, string parameterName, T defaultValue, Func<T, bool> isValid)
            {
                _declaringType = declaringType;
                _methodName = methodName;
                _parameterName = parameterName;
                DefaultValue = defaultValue;
                _isValid = isValid;
            }

            public object DefaultValue { get; }

            public bool Handles(ParameterInfo parameter)
            {
                return parameter.Member.DeclaringType == _declaringType && parameter.Member.Name == _methodName
                    && parameter.Name == _parameterName && parameter.ParameterType == typeof(T);
            }

            public bool IsValid(object value)
            {
                return value is T && _isValid((T)value);
            }
        }
    }

    /// <summary>
    /// Names the ParameterDefaultProvider of the attributed type's factory methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    internal sealed class ParameterHelperAttribute : Attribute
    {
        public ParameterHelperAttribute(Type parameterHelperType)
        {
            ParameterHelperType = parameterHelperType;
        }

        public Type ParameterHelperType { get; }
    }
}
