// Stand-in for the maker's control libraries (NationalInstruments.Controls.Booleans, .Numerics, .Graphs):
// the types the designer parts name, with their generic arity and hierarchy, as plain classes (the designer
// reaches their properties only by name); the range, scale-arc and enum-object values they build.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using NationalInstruments.Controls.Primitives;

namespace NationalInstruments.Controls
{
    /// <summary>An inclusive range of values.</summary>
    public sealed class Range<T>
    {
        public Range(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; }
        public T Maximum { get; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Minimum, Maximum);
    }

    /// <summary>A class with a fixed set of named values, held in its public static fields.</summary>
    public abstract class EnumObject
    {
        protected EnumObject(object value)
        {
            Value = value;
        }

        /// <summary>The value this object wraps; null for a value-less one.</summary>
        public object Value { get; }

        public static Array GetValues(Type enumObjectType)
        {
            var values = enumObjectType.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => enumObjectType.IsAssignableFrom(f.FieldType)).Select(f => f.GetValue(null)).ToArray();
            var result = Array.CreateInstance(enumObjectType, values.Length);
            Array.Copy(values, result, values.Length);
            return result;
        }

        public object GetValueOrDefault(Func<object, string> serialize) => Value == null ? null : serialize(Value);
    }

    public class NumericCoercionMode : EnumObject
    {
        public static readonly NumericCoercionMode None = new NumericCoercionMode(null);

        protected NumericCoercionMode(object intervalBase) : base(intervalBase) { }

        /// <summary>Coerces values to whole intervals counted from <paramref name="intervalBase"/>.</summary>
        public static NumericCoercionMode CreateToIntervalFromBaseMode(double intervalBase) => new NumericCoercionMode(intervalBase);
    }

    public class NumericPointerCoercionMode : NumericCoercionMode
    {
        public static readonly new NumericPointerCoercionMode None = new NumericPointerCoercionMode(null);

        protected NumericPointerCoercionMode(object intervalBase) : base(intervalBase) { }

        public static new NumericPointerCoercionMode CreateToIntervalFromBaseMode(double intervalBase) => new NumericPointerCoercionMode(intervalBase);
    }

    /// <summary>The arc a radial scale covers: start angle and sweep, in degrees.</summary>
    public struct ArcSweep
    {
        public ArcSweep(double startAngle, double sweepAngle)
        {
            StartAngle = startAngle;
            SweepAngle = sweepAngle;
        }

        public double StartAngle { get; }
        public double SweepAngle { get; }
    }

    public interface INumericPointerControl<TData, TInterval> { }
    public interface INumericScale { }
    public class Scale { }
    public class NumericScale : Scale, INumericScale { }
    public class CustomDivision { }
    public class RangeDivisionsMode { }
    public class RangeScaleKind { }

    public class BooleanButton { }
    public class ArrowButton : BooleanButton { }
    public class BooleanContentButton : BooleanButton { }
    public class Switch : BooleanContentButton { }
    public class LED : BooleanContentButton { }
    public class PowerButton : BooleanContentButton { }

    /// <summary>
    /// These control classes have empty bodies in this stub, unlike the library, where they are WPF
    /// controls carrying dependency properties such as their value and range.
    /// </summary>
    public class Knob<TData> : RadialNumericPointer<TData, TData> { }
    public class Meter<TData> : RadialNumericPointer<TData, TData> { }
    public class Gauge<TData> : RadialNumericPointer<TData, TData> { }
    public class Slider<TData> : LinearNumericPointer<TData, TData> { }
    public class Tank<TData> : LinearNumericPointer<TData, TData> { }
    public class NumericTextBox<TData> : NumericTextBase<TData, TData> { }
    public class RadixNumericTextBox<TData> : NumericTextBase<TData, TData> { }
    public class TimeStampTextBox<TData, TInterval> : NumericTextBase<TData, TInterval> { }

    public class KnobDouble : Knob<double> { }
    public class KnobSingle : Knob<float> { }
    public class KnobInt64 : Knob<long> { }
    public class KnobInt32 : Knob<int> { }
    public class KnobInt16 : Knob<short> { }
    public class KnobInt8 : Knob<sbyte> { }
    public class KnobUInt64 : Knob<ulong> { }
    public class KnobUInt32 : Knob<uint> { }
    public class KnobUInt16 : Knob<ushort> { }
    public class KnobUInt8 : Knob<byte> { }
    public class MeterDouble : Meter<double> { }
    public class MeterSingle : Meter<float> { }
    public class MeterInt64 : Meter<long> { }
    public class MeterInt32 : Meter<int> { }
    public class MeterInt16 : Meter<short> { }
    public class MeterInt8 : Meter<sbyte> { }
    public class MeterUInt64 : Meter<ulong> { }
    public class MeterUInt32 : Meter<uint> { }
    public class MeterUInt16 : Meter<ushort> { }
    public class MeterUInt8 : Meter<byte> { }
    public class GaugeDouble : Gauge<double> { }
    public class GaugeSingle : Gauge<float> { }
    public class GaugeInt64 : Gauge<long> { }
    public class GaugeInt32 : Gauge<int> { }
    public class GaugeInt16 : Gauge<short> { }
    public class GaugeInt8 : Gauge<sbyte> { }
    public class GaugeUInt64 : Gauge<ulong> { }
    public class GaugeUInt32 : Gauge<uint> { }
    public class GaugeUInt16 : Gauge<ushort> { }
    public class GaugeUInt8 : Gauge<byte> { }
    public class SliderDouble : Slider<double> { }
    public class SliderSingle : Slider<float> { }
    public class SliderInt64 : Slider<long> { }
    public class SliderInt32 : Slider<int> { }
    public class SliderInt16 : Slider<short> { }
    public class SliderInt8 : Slider<sbyte> { }
    public class SliderUInt64 : Slider<ulong> { }
    public class SliderUInt32 : Slider<uint> { }
    public class SliderUInt16 : Slider<ushort> { }
    public class SliderUInt8 : Slider<byte> { }
    public class TankDouble : Tank<double> { }
    public class TankSingle : Tank<float> { }
    public class TankInt64 : Tank<long> { }
    public class TankInt32 : Tank<int> { }
    public class TankInt16 : Tank<short> { }
    public class TankInt8 : Tank<sbyte> { }
    public class TankUInt64 : Tank<ulong> { }
    public class TankUInt32 : Tank<uint> { }
    public class TankUInt16 : Tank<ushort> { }
    public class TankUInt8 : Tank<byte> { }
    public class NumericTextBoxDouble : NumericTextBox<double> { }
    public class NumericTextBoxSingle : NumericTextBox<float> { }
    public class NumericTextBoxInt64 : NumericTextBox<long> { }
    public class NumericTextBoxInt32 : NumericTextBox<int> { }
    public class NumericTextBoxInt16 : NumericTextBox<short> { }
    public class NumericTextBoxInt8 : NumericTextBox<sbyte> { }
    public class NumericTextBoxUInt64 : NumericTextBox<ulong> { }
    public class NumericTextBoxUInt32 : NumericTextBox<uint> { }
    public class NumericTextBoxUInt16 : NumericTextBox<ushort> { }
    public class NumericTextBoxUInt8 : NumericTextBox<byte> { }
    public class NumericTextBoxTimeSpan : NumericTextBox<TimeSpan> { }
    public class NumericTextBoxPrecisionTimeSpan : NumericTextBox<PrecisionTimeSpan> { }
    public class RadixNumericTextBoxInt64 : RadixNumericTextBox<long> { }
    public class RadixNumericTextBoxInt32 : RadixNumericTextBox<int> { }
    public class RadixNumericTextBoxInt16 : RadixNumericTextBox<short> { }
    public class RadixNumericTextBoxInt8 : RadixNumericTextBox<sbyte> { }
    public class RadixNumericTextBoxUInt64 : RadixNumericTextBox<ulong> { }
    public class RadixNumericTextBoxUInt32 : RadixNumericTextBox<uint> { }
    public class RadixNumericTextBoxUInt16 : RadixNumericTextBox<ushort> { }
    public class RadixNumericTextBoxUInt8 : RadixNumericTextBox<byte> { }
    public class TimeStampTextBoxPrecisionDateTime : TimeStampTextBox<PrecisionDateTime, PrecisionTimeSpan> { }
    public class TimeStampTextBoxDateTime : TimeStampTextBox<DateTime, TimeSpan> { }

    /// <summary>
    /// The axis, graph, plot, cursor and annotation classes from here down are empty in this stub,
    /// while in the library they are WPF elements with their own properties.
    /// </summary>
    public class Axis<TData> { }
    public class AxisDouble : Axis<double> { }
    public class DigitalAxis { }
    public class AxisCollection { }
    public class Legend { }
    public class GraphInteractionPalette { }
    public class GraphInteractionCollection { }
    public class GraphThumbnail { }
    public class GraphBase { }
    public class WritableGraph : GraphBase { }
    public class LayeredGraph : WritableGraph { }
    public class Graph : LayeredGraph { }
    public class PolarGraph : LayeredGraph { }
    public class IntensityGraph : LayeredGraph { }
    public class DigitalGraph : LayeredGraph { }
    public class MixedGraph : LayeredGraph { }
    public class PlotBase { }
    public class Plot : PlotBase { }
    public class PolarPlot : PlotBase { }
    public class DigitalPlot : PlotBase { }
    public class DigitalSignalPlot : PlotBase { }
    public class MixedPlot : PlotBase { }
    public class PlotCollection { }
    public class DigitalPlotCollection { }
    public class MixedPlotCollection { }
    public class PolarAngularAxis { }
    public class PolarRadiusAxis { }
    public class CursorBase { }
    public class Cursor : CursorBase { }
    public class RangeCursor : CursorBase { }
    public class MultiPlotCursor : CursorBase { }
    public class Annotation { }
    public class PointAnnotation : Annotation { }
    public class RangeAnnotation : Annotation { }
    public class AnnotationLabelAlignment { }
    public class BoundsAlignment { }
}

namespace NationalInstruments.Controls.Primitives
{
    public class NumericControl<TData, TInterval> { }
    public class NumericPointer<TData, TInterval> : NumericControl<TData, TInterval>, INumericPointerControl<TData, TInterval> { }
    public class RadialNumericPointer<TData, TInterval> : NumericPointer<TData, TInterval> { }
    public class LinearNumericPointer<TData, TInterval> : NumericPointer<TData, TInterval> { }
    public class NumericTextBase<TData, TInterval> : NumericControl<TData, TInterval> { }
    public class RangeDivisions { }
    public class RangeLabeledDivisions : RangeDivisions { }
    public class AngularRangeLabeledDivisions : RangeLabeledDivisions { }
}

namespace NationalInstruments.Controls.Rendering
{
    using System.Collections.ObjectModel;
    using System.Windows.Media;

    public abstract class PlotRenderer { }
    /// <summary>
    /// Each renderer here holds at most one brush property, unlike the library's renderers, which
    /// are WPF objects with more properties than these.
    /// </summary>
    public class LinePlotRenderer : PlotRenderer { public Brush Stroke { get; set; } }
    public class PointPlotRenderer : PlotRenderer { public Brush Fill { get; set; } }
    public class BarPlotRenderer : PlotRenderer { public Brush Fill { get; set; } }
    public class AreaPlotRenderer : PlotRenderer { public Brush Fill { get; set; } }
    public class PlotRendererCollection : Collection<PlotRenderer> { }
    public class PlotRendererGroup : PlotRenderer { public PlotRendererCollection PlotRenderers { get; } = new PlotRendererCollection(); }
    public class DigitalPlotRendererCollection : Collection<PlotRenderer> { }
    public class DigitalPlotRendererPair { }
}
