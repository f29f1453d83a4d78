// Stand-in for the maker's control library internals (NationalInstruments.Controls.Internal): value
// conversion, default descriptors and generic-member helpers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using NationalInstruments.DataInfrastructure.Descriptors;

namespace NationalInstruments.Controls.Internal
{
    public static class ConversionUtility
    {
        /// <summary>Parses strings (invariant culture) and converts values through the descriptors.</summary>
        public static ConversionResult TryConvertToType(object value, Type targetType, out object result)
        {
            result = null;
            if (value is string text)
            {
                try
                {
                    result = TypeDescriptor.GetConverter(targetType).ConvertFromInvariantString(text);
                    return result != null && targetType.IsInstanceOfType(result) ? ConversionResult.Success : ConversionResult.Failed;
                }
                catch (Exception e) when (e is FormatException || e is NotSupportedException || e.InnerException is FormatException || e.InnerException is OverflowException)
                {
                    return ConversionResult.Failed;
                }
            }
            return DataTypeDescriptors.Convert(value, targetType, out result);
        }

        public static ConversionResult TryConvertToType<T>(object value, out T result)
        {
            var conversion = TryConvertToType(value, typeof(T), out var converted);
            result = conversion == ConversionResult.Failed ? default(T) : (T)converted;
            return conversion;
        }
    }

    public static class Default<T>
    {
        public static IDataTypeDescriptor<T> Descriptor => DataTypeDescriptors.GetDescriptorInstance<T>();

        public static IOpComparison<T> Comparer => Descriptor as IOpComparison<T>;
    }

    /// <summary>Binds a generic method, named once through an expression, to other type arguments.</summary>
    public interface IGenericMaker<TDelegate>
    {
        TDelegate Make(params Type[] typeArguments);
    }

    /// <summary>The type arguments by which a type closes a generic type definition it derives from or implements.</summary>
    public sealed class GenericTypeArgumentAssignment
    {
        internal GenericTypeArgumentAssignment(Type[] assignments)
        {
            Assignments = assignments;
        }

        public Type[] Assignments { get; }
    }

    public static class GenericMemberUtility
    {
        public static IGenericMaker<Func<TResult>> CreateMethodMaker<TResult>(Expression<Func<TResult>> template)
        {
            return new MethodMaker<Func<TResult>>(template.Body);
        }

        public static IGenericMaker<Func<TArg, TResult>> CreateMethodMaker<TArg, TResult>(Expression<Func<TResult>> template)
        {
            return new MethodMaker<Func<TArg, TResult>>(template.Body);
        }

        /// <summary>One entry for each base type or interface of <paramref name="type"/> that closes <paramref name="genericTypeDefinition"/>.</summary>
        public static IList<GenericTypeArgumentAssignment> GetAssignedTypeArguments(Type genericTypeDefinition, Type type)
        {
            var result = new List<GenericTypeArgumentAssignment>();
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == genericTypeDefinition)
                {
                    result.Add(new GenericTypeArgumentAssignment(t.GetGenericArguments()));
                }
            }
            result.AddRange(type.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericTypeDefinition)
                .Select(i => new GenericTypeArgumentAssignment(i.GetGenericArguments())));
            return result;
        }

        private sealed class MethodMaker<TDelegate> : IGenericMaker<TDelegate>
        {
            private readonly MethodInfo _definition;

            public MethodMaker(Expression body)
            {
                var call = (MethodCallExpression)(body is UnaryExpression unary ? unary.Operand : body);
                _definition = call.Method.GetGenericMethodDefinition();
            }

            public TDelegate Make(params Type[] typeArguments)
            {
                return (TDelegate)(object)Delegate.CreateDelegate(typeof(TDelegate), _definition.MakeGenericMethod(typeArguments));
            }
        }
    }
}
