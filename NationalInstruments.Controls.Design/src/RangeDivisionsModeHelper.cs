/*
 * Supplies designer defaults and validation for division interval and interval base properties by
 * working out, from the property tree, which numeric type the owning scale or axis uses.
 * GetOwnerType walks up from a PropertyValue to a divisions object and then to its owner,
 * preferring a numeric pointer control over an axis. The owner's generic arguments give the value
 * and offset types. Those types select generic helpers at runtime through makers that consult each
 * type's descriptor and comparer. When no owner is found, typeof(Object) marks the type as
 * unknown, and the defaults fall back to doubles.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.Windows.Design.PropertyEditing;
using NationalInstruments.DataInfrastructure.Descriptors;
using NationalInstruments.Controls.Internal;
using NationalInstruments.Controls.Primitives;
using System.CodeDom.Compiler;
using Microsoft.Windows.Design.Model;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.Controls.Design
{
	[SuppressMessage("NationalInstruments.MeasurementStudio.Libraries", "LRT007:InternalTypesAreInInternalNamespace", Justification = "Entire assembly is internal")]
	internal static class RangeDivisionsModeHelper
	{
		/// <summary>
		/// Each maker is built from a lambda that calls its generic method with double. Callers
		/// pass a runtime Type to Make to get a delegate for that type, so boxed values of any
		/// numeric type can be handled.
		/// </summary>
		private static readonly IGenericMaker<Func<object>> _defaultIntervalFinder = GenericMemberUtility.CreateMethodMaker<object>(() => GetInterval<double>());
		private static readonly IGenericMaker<Func<object>> _defaultIntervalBaseFinder = GenericMemberUtility.CreateMethodMaker<object>(() => GetIntervalBase<double>());
		private static readonly IGenericMaker<Func<object, bool>> _isValuePositive = GenericMemberUtility.CreateMethodMaker<object, bool>(() => IsValuePositiveImpl<double>(0.0));
		private static readonly IGenericMaker<Func<object, bool>> _isSpecialValue = GenericMemberUtility.CreateMethodMaker<object, bool>(() => IsSpecialValue<double>(0.0));

		/// <summary>
		/// For a numeric owner this is the first type argument of INumericPointerControl&lt;,&gt;,
		/// and for an axis it is the Axis&lt;&gt; type argument. typeof(Object) means no usable
		/// owner was found.
		/// </summary>
		public static Type GetIntervalBaseType(PropertyValue pv)
		{
			Type axisType = GetOwnerType(pv);
			if (axisType != null)
			{
				var typeArgAssignment = GenericMemberUtility.GetAssignedTypeArguments(typeof(INumericPointerControl<,>), axisType);
				if (typeArgAssignment.Count > 0)
				{
					return typeArgAssignment[0].Assignments[0];
				}
				else
				{
					typeArgAssignment = GenericMemberUtility.GetAssignedTypeArguments(typeof(Axis<>), axisType);
					if (typeArgAssignment.Count > 0)
					{
						return typeArgAssignment[0].Assignments[0];
					}
				}
			}
			return typeof(Object);
		}

		/// <summary>
		/// A string must convert to t, and any other value, including null, must already be an
		/// instance of t. The resulting value is then rejected if its comparer reports it as
		/// undefined or infinite.
		/// </summary>
		public static bool IsValidIntervalBase(object value, Type t)
		{
			object conv = value;
			if (value is string)
			{
				if (ConversionUtility.TryConvertToType(value, t, out conv) != ConversionResult.Success)
				{
					return false;
				}
			}
			else if (!t.IsInstanceOfType(value))
			{
				return false;
			}
			return !IsSpecialValue(conv);
		}

		/// <summary>
		/// Uses the same type handling as IsValidIntervalBase, but the value must also be strictly
		/// positive, so a zero or negative interval is invalid.
		/// </summary>
		public static bool IsValidInterval(object value, Type t)
		{
			object conv = value;
			if (value is string)
			{
				if (ConversionUtility.TryConvertToType(value, t, out conv) != ConversionResult.Success)
				{
					return false;
				}
			}
			else if (!t.IsInstanceOfType(value))
			{
				return false;
			}
			return IsValuePositive(conv) && !IsSpecialValue(conv);
		}

		private static bool IsValuePositive(object testValue)
		{
			var valuePositiveFinder = _isValuePositive.Make(testValue.GetType());
			return valuePositiveFinder(testValue);
		}

		private static bool IsSpecialValue(object testValue)
		{
			var specialValueFinder = _isSpecialValue.Make(testValue.GetType());
			return specialValueFinder(testValue);
		}

		/// <summary>
		/// For a numeric owner this is the second type argument. For an axis it is the offset type
		/// that addition pairs with the axis value type.
		/// </summary>
		public static Type GetIntervalType(PropertyValue pv)
		{
			Type axisType = GetOwnerType(pv);
			if (axisType != null)
			{
				var typeArgAssignment = GenericMemberUtility.GetAssignedTypeArguments(typeof(INumericPointerControl<,>), axisType);
				if (typeArgAssignment.Count > 0)
				{
					return typeArgAssignment[0].Assignments[1];
				}
				else
				{
					typeArgAssignment = GenericMemberUtility.GetAssignedTypeArguments(typeof(Axis<>), axisType);
					if (typeArgAssignment.Count > 0)
					{
						return GetOffsetType(typeArgAssignment[0].Assignments[0]);
					}
				}
			}
			return typeof(Object);
		}

		/// <summary>
		/// Returns the interval type's One through its descriptor, or 1.0 when the type is unknown.
		/// </summary>
		public static object GetDefaultInterval(PropertyValue pv)
		{
			var intervalType = GetIntervalType(pv);
			if (intervalType != typeof(Object))
			{
				var intervalFinder = _defaultIntervalFinder.Make(intervalType);
				return intervalFinder();
			}
			else
			{
				return 1.0;
			}
		}

		public static object GetDefaultIntervalBase(PropertyValue pv)
		{
			var intervalBaseType = GetIntervalBaseType(pv);
			if (intervalBaseType != typeof(Object))
			{
				var intervalBaseFinder = _defaultIntervalBaseFinder.Make(intervalBaseType);
				return intervalBaseFinder();
			}
			else
			{
				return 0.0;
			}
		}

		private static object GetInterval<TOffset>()
		{
			return ((IOpNumeric<TOffset>)Default<TOffset>.Descriptor).One;
		}

		private static object GetIntervalBase<TValue>()
		{
			return ((IOpNumeric<TValue>)Default<TValue>.Descriptor).Zero;
		}

		/// <summary>
		/// An undefined value is never positive. A type whose descriptor has no sign operation
		/// counts as positive, so only signed types with Sign(v) &lt;= 0 are rejected.
		/// </summary>
		private static bool IsValuePositiveImpl<TValue>(object value)
		{
			TValue v = (TValue)value;

			var comparer = Default<TValue>.Comparer;

			if (comparer != null && !comparer.IsDefined(v))
			{
				return false;
			}

			var signed = Default<TValue>.Descriptor as IOpSigned<TValue>;
			return signed == null || signed.Sign(v) > 0;
		}

		private static bool IsSpecialValue<TValue>(object value)
		{
			TValue v = (TValue)value;

			var comp = Default<TValue>.Comparer;
			if (comp == null)
			{
				return false;
			}
			return !comp.IsDefined(v) || comp.IsInfinite(v);
		}

		/// <summary>
		/// Searches the IOpAddition&lt;,&gt; implementations on t's descriptor for one whose first
		/// argument is t and returns its second argument. If none matches, it returns
		/// typeof(object), which callers treat as unknown.
		/// </summary>
		private static Type GetOffsetType(Type t)
		{
			var descriptorType = DataTypeDescriptors.GetDescriptorType(t);

			return GenericMemberUtility.GetAssignedTypeArguments(typeof(IOpAddition<,>), descriptorType)
				.FirstOrDefault(typeArg => typeArg.Assignments[0] == t)?
				.Assignments[1] ?? typeof(object);
		}

		/// <summary>
		/// Expects pv to sit two levels below a RangeLabeledDivisions or RangeDivisions property
		/// whose parent property has an Axis&lt;&gt; type. A missing link anywhere in that chain
		/// throws NullReferenceException, which becomes null.
		/// </summary>
		private static Type GetAxisOwnerType(PropertyValue pv)
		{
			try
			{
				var divisionsAxisProperty = pv.ParentProperty.ParentValue.ParentProperty;
				if (divisionsAxisProperty.PropertyType != typeof(RangeLabeledDivisions) && divisionsAxisProperty.PropertyType != typeof(RangeDivisions))
				{
					return null;
				}
				var axisProperty = divisionsAxisProperty.ParentValue.ParentProperty;
				return GenericMemberUtility.GetAssignedTypeArguments(typeof(Axis<>), axisProperty.PropertyType).Any()
					? axisProperty.PropertyType
					: null;
			}
			catch (NullReferenceException) { }
			return null;
		}

		private static Type GetNumericOwnerType(PropertyValue pv)
		{
			try
			{
				var divisionsAxisProperty = pv.ParentProperty.ParentValue.ParentProperty;
				if (divisionsAxisProperty.PropertyType != typeof(RangeLabeledDivisions) && divisionsAxisProperty.PropertyType != typeof(RangeDivisions))
				{
					return null;
				}
				var numericPointerControlProperty = divisionsAxisProperty.ParentValue.ParentProperty;
				if (numericPointerControlProperty.PropertyName != "Scale")
				{
					return null;
				}
				// The control type is the item type of the model item that owns the Scale
				// property. First throws InvalidOperationException when there are no model
				// properties, and that exception is caught below.
				var numericPointerControlType = numericPointerControlProperty.ModelProperties.First().Parent.ItemType;

				if (GenericMemberUtility
						 .GetAssignedTypeArguments(typeof(INumericPointerControl<,>), numericPointerControlType)
						 .Any())
				{
					return numericPointerControlType;
				}
				return null;
			}
			catch (NullReferenceException) { }
			catch (InvalidOperationException) { }
			return null;
		}

		/// <summary>
		/// The numeric control check runs first, so a Scale owner that implements
		/// INumericPointerControl&lt;,&gt; takes precedence over the axis path.
		/// </summary>
		private static Type GetOwnerType(PropertyValue pv)
			=> GetNumericOwnerType(pv) ?? GetAxisOwnerType(pv);
	}
}
