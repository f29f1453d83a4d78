/*
 * Answers numeric questions for values whose type is known only at run time: whether infinity is
 * supported, whether a value is infinite, how two values compare, and what one step up or down
 * gives. Each public method calls CreateNumericHelper, which closes NumericHelperImpl over the
 * data type and an offset type by reflection, and then forwards the call through INumericHelper.
 * The implementation keeps no instance state. It looks up the type's data descriptor once per
 * closed type and reaches each operation by casting that descriptor to an IOp interface.
 * Undefined-value support is answered from a fixed set instead.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.DataInfrastructure.Descriptors;
using NationalInstruments.Restricted;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Helper methods for numeric data types.
    /// </summary>
    internal abstract class NumericHelper
    {

        /// <summary>
        /// Lets the non-generic static methods call into the generic implementation, whose type
        /// arguments are chosen only at run time.
        /// </summary>
        interface INumericHelper
        {
            Boolean IsInfinite(object propertyValue);
            Boolean InfinitySupported { get; }
            Object Infinity { get; }
            Object NegativeInfinity { get; }
            int CompareCore(Object a, Object b);
            Object IncrementCore(Object a);
            Object DecrementCore(Object a);
        }

        /// <summary>
        /// True only for Double and Single, the two members of the set at the end of the class.
        /// </summary>
        public static Boolean TypeSupportsUndefinedValues(Type numericType)
        {
            return _typesWithUndefinedValues.Contains(numericType);
        }


        public static Boolean TypeSupportsInfinity(Type numericType)
        { 
            return CreateNumericHelper(numericType).InfinitySupported;
        }

        public static Boolean IsInfinite(Object propertyValue)
        {
            return CreateNumericHelper(propertyValue.GetType()).IsInfinite(propertyValue);
        }

        public static Object GetInfinity(Type numericType)
        {
            return CreateNumericHelper(numericType).Infinity;
        }

        public static Object GetNegativeInfinity(Type numericType)
        {
            return CreateNumericHelper(numericType).NegativeInfinity;
        }

        /// <summary>
        /// The helper is chosen by a's runtime type and b is unboxed to that same type, so both
        /// must match exactly; for example, Compare(1, 2L) throws InvalidCastException.
        /// </summary>
        public static int Compare(Object a, Object b)
        {
            return CreateNumericHelper(a.GetType()).CompareCore(a, b);
        }

        public static Object Increment(Object a)
        {
            return CreateNumericHelper(a.GetType()).IncrementCore(a);
        }

        public static Object Decrement(Object a)
        {
            return CreateNumericHelper(a.GetType()).DecrementCore(a);
        }
        
        private class NumericHelperImpl<TData, TOffset> : INumericHelper
        {
            /// <summary>
            /// Runs once per closed type, before any of its members is used, so the descriptor
            /// lookup and its check happen ahead of every operation.
            /// </summary>
            static NumericHelperImpl()
            {
                NIValidation.NotNull(NIValidation.GuardValue(Descriptor, "Descriptor"));
            }

            public Boolean InfinitySupported { get { return OpInfinity != null; } }



            private static Boolean IsInfinite(TData propertyValue)
            {
                return OpCompare.IsInfinite(propertyValue);
            }
            Boolean INumericHelper.IsInfinite(Object propertyValue)
            {
                return IsInfinite((TData) propertyValue);
            }

            public int CompareCore(Object a, Object b)
            {
                return Compare((TData) a, (TData) b);
            }
            private static int Compare(TData a, TData b)
            {
                return OpCompare.Compare(a, b);
            }



            /// <summary>
            /// Adds One of the offset type, so a DateTime value steps by the descriptor's TimeSpan
            /// One rather than by a DateTime.
            /// </summary>
            public Object IncrementCore(Object a)
            {
                return OpAddition.Add((TData)a, One);
            }

            public Object DecrementCore(Object a)
            {
                return OpSubtraction.Subtract((TData)a, One);
            }


            public Object Infinity
            {

                get
                {
                    if (!InfinitySupported)
                        throw ExceptionBuilderBase.NotSupported();
                    return OpInfinity.Infinity;
                }
            }

            public Object NegativeInfinity
            {
                get
                {
                    if (!InfinitySupported)
                        throw ExceptionBuilderBase.NotSupported();
                    // Negative infinity is Infinity negated; the direct cast throws
                    // InvalidCastException when the descriptor lacks the signed operation.
                    return ((IOpSigned<TData>)Descriptor).Negate(OpInfinity.Infinity);
                }
            }



            /// <summary>
            /// Static, so each closed type such as NumericHelperImpl&lt;double, double&gt; caches
            /// its own descriptor, filled on first access.
            /// </summary>
            private static IDataTypeDescriptor<TData> _descriptor;
            private static IDataTypeDescriptor<TData> Descriptor
            {
                get { return _descriptor ?? (_descriptor = DataTypeDescriptors.GetDescriptorInstance<TData>()); }
            }

            private static IOpComparison<TData> OpCompare
            {
                get { return Descriptor as IOpComparison<TData>; }
            }
            private static IOpInfinity<TData> OpInfinity
            {
                get { return Descriptor as IOpInfinity<TData>; }
            }
            private static IOpAddition<TData, TOffset> OpAddition
            {
                get { return Descriptor as IOpAddition<TData, TOffset>; }
            }
            private static IOpSubtraction<TData, TOffset> OpSubtraction
            {
                get { return Descriptor as IOpSubtraction<TData, TOffset>; }
            }
            private static TOffset One
            {
                get
                {
                    // The data type's descriptor itself is cast to IOpNumeric of the offset type.
                    // For DateTime, the DateTime descriptor therefore has to provide a TimeSpan
                    // One, or the direct cast throws.
                    return ((IOpNumeric<TOffset>)Descriptor).One;
                }
            }
        }


        /// <summary>
        /// For example, typeof(DateTime) yields NumericHelperImpl&lt;DateTime, TimeSpan&gt; and
        /// typeof(int) yields NumericHelperImpl&lt;int, int&gt;. A new instance is created on every
        /// call, but all data lives in static members.
        /// </summary>
        private static INumericHelper CreateNumericHelper(Type numericType)
        {
            //for DateTime, you need a different type of arithmetic
            Type offsetType = numericType;
            if (numericType == typeof(DateTime))
                offsetType = typeof(TimeSpan);
            else if (numericType == typeof(PrecisionDateTime))
                offsetType = typeof(PrecisionTimeSpan);

            return (Activator.CreateInstance(typeof(NumericHelperImpl<,>).MakeGenericType(new[] { numericType, offsetType })) as INumericHelper);
        }
        
        readonly static HashSet<Type> _typesWithUndefinedValues = new HashSet<Type>
        {
            typeof(Double),
            typeof(Single)
           
        };

    }
}
