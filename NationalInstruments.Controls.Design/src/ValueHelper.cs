/*
 * Bridges runtime Type objects to strongly typed conversions. Callers hold the non-generic
 * ValueHelper base, whose factory methods close ExpandingValueHelper<,> or
 * MaintainingValueHelper<,> over the source and destination types and create an instance by
 * reflection. The generic layer unboxes ranges and single values and hands each element to
 * ConvertValueImpl. Subclasses get the descriptors and the converter, which are fetched lazily.
 */
using System;
using NationalInstruments.DataInfrastructure.Descriptors;

namespace NationalInstruments.Controls.Design
{
	internal abstract class ValueHelper
	{
		#region Abstract Class Members
		public abstract object ConvertRange(object propertyValue, bool sourceAllowsInfinity, bool targetAllowsInfinity);

		public abstract object ConvertValue(object propertyValue, bool sourceAllowsInfinity, bool targetAllowsInfinity);
		#endregion

		public static ValueHelper CreateExpandingValueHelper(Type sourceType, Type destinationType)
		{
			return CreateHelper(typeof(ExpandingValueHelper<,>), sourceType, destinationType);
		}

		public static ValueHelper CreateMaintainingValueHelper(Type sourceType, Type destinationType)
		{
			return CreateHelper(typeof(MaintainingValueHelper<,>), sourceType, destinationType);
		}

		private static ValueHelper CreateHelper(Type helperType, Type sourceType, Type destinationType)
		{
			return Activator.CreateInstance(helperType.MakeGenericType(sourceType, destinationType)) as ValueHelper;
		}
	}

	internal abstract class ValueHelper<TSource, TTarget> : ValueHelper
	{
		#region Convenience Members - Anything using conversion already shouldn't care about the actual logistics of the descriptors
		/// <summary>
		/// Static fields exist separately for each closed TSource/TTarget pair, so each cache holds
		/// the converter or descriptor for that pair only and is filled on first use.
		/// </summary>
		private static IOpConversion<TSource, TTarget> _conversion;
		private static IDataTypeDescriptor<TSource> _descriptorSource;
		private static IDataTypeDescriptor<TTarget> _descriptorTarget;

		protected static IOpConversion<TSource, TTarget> ConversionOps
		{
			get { return _conversion ?? (_conversion = DataTypeDescriptors.GetConverter<TSource, TTarget>()); }
		}

		protected static IDataTypeDescriptor<TSource> DescriptorSource
		{
			get { return _descriptorSource ?? (_descriptorSource = DataTypeDescriptors.GetDescriptorInstance<TSource>()); }
		}

		protected static IDataTypeDescriptor<TTarget> DescriptorTarget
		{
			get { return _descriptorTarget ?? (_descriptorTarget = DataTypeDescriptors.GetDescriptorInstance<TTarget>()); }
		}
		#endregion

		#region ValueHelper logic
		protected abstract TTarget ConvertValueImpl(TSource oldValue, bool sourceAllowsInfinity, bool targetAllowsInfinity);

		/// <summary>
		/// Minimum and Maximum are converted separately with the same infinity flags. propertyValue
		/// must be a Range&lt;TSource&gt;, or the cast throws InvalidCastException.
		/// </summary>
		public override object ConvertRange(object propertyValue, bool sourceAllowsInfinity, bool targetAllowsInfinity)
		{
			var propRange = (Range<TSource>)propertyValue;
			var min = ConvertValueImpl(propRange.Minimum, sourceAllowsInfinity, targetAllowsInfinity);
			var max = ConvertValueImpl(propRange.Maximum, sourceAllowsInfinity, targetAllowsInfinity);
			return new Range<TTarget>(min, max);
		}

		/// <summary>
		/// Unboxes to TSource, so a value of any other type throws InvalidCastException.
		/// </summary>
		public override object ConvertValue(object propertyValue, bool sourceAllowsInfinity, bool targetAllowsInfinity)
		{
			return ConvertValueImpl((TSource)propertyValue, sourceAllowsInfinity, targetAllowsInfinity);
		}
		#endregion
	}
}
