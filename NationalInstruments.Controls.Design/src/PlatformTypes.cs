/*
 * Gives design-time code Type objects for controls, graphs, plots, axes, cursors, annotations and
 * related types through one static class. Each property returns typeof of the type with the same
 * name. Properties ending in _T return open generic definitions, such as Slider<> with one type
 * parameter or NumericTextBase<,> with two. These must be closed with MakeGenericType, or compared
 * against GetGenericTypeDefinition() of a closed type. RangeDataTypes lists fourteen element types
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Rendering;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Provide access to the <see cref="Type"/>s in a platform agnostic way.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Just a way to access types in a platform agnostic way")]
    static class PlatformTypes
    {
        #region NumericTextBox

        /// <summary>
        /// Inside typeof the name resolves to the type rather than to this same-named property,
        /// because typeof accepts only type names; the same holds for every getter below.
        /// </summary>
        public static Type RadixNumericTextBoxInt32
        {
            get { return typeof(RadixNumericTextBoxInt32); }
        }

        /// <summary>
        /// Two type parameters here, unlike NumericTextBox&lt;&gt; and RadixNumericTextBox&lt;&gt;
        /// below, which take one; MakeGenericType throws ArgumentException unless it gets exactly
        /// as many arguments as the definition has.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type NumericTextBase_T
        {
            get { return typeof(NumericTextBase<,>); }
        }

        /// <summary>
        /// A non-generic type, so it can be compared directly with an object's GetType(), in
        /// contrast with the open definitions around it.
        /// </summary>
        public static Type NumericTextBoxDouble
        {
            get { return typeof(NumericTextBoxDouble); }
        }

        /// <summary>
        /// Open definition with one parameter;
        /// typeof(NumericTextBox&lt;&gt;).MakeGenericType(typeof(double)) gives
        /// NumericTextBox&lt;double&gt;, and an instance of that closed type matches this value
        /// only after GetGenericTypeDefinition().
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type NumericTextBox_T
        {
            get { return typeof(NumericTextBox<>); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type RadixNumericTextBox_T
        {
            get { return typeof(RadixNumericTextBox<>); }
        }
        #endregion

        #region Numeric Control

        /// <summary>
        /// Two type parameters, the same count as RadialNumericPointer&lt;,&gt; and
        /// LinearNumericPointer&lt;,&gt; further down.
        /// </summary>
        public static Type NumericPointer_T
        {
            get { return typeof(NumericPointer<,>); }
        }

        /// <summary>
        /// One type parameter, so it closes with a single argument such as typeof(double).
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type Range_T
        {
            get { return typeof(Range<>); }
        }

        /// <summary>
        /// Slider&lt;&gt;, Gauge&lt;&gt;, Knob&lt;&gt;, Meter&lt;&gt; and Tank&lt;&gt; in this
        /// region each take one type parameter, and each is followed by a property for a
        /// non-generic type with a Double suffix.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type Slider_T
        {
            get { return typeof(Slider<>); }
        }

        public static Type SliderDouble
        {
            get { return typeof(SliderDouble); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type Gauge_T
        {
            get { return typeof(Gauge<>); }
        }

        public static Type GaugeDouble
        {
            get { return typeof(GaugeDouble); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type Knob_T
        {
            get { return typeof(Knob<>); }
        }

        public static Type KnobDouble
        {
            get { return typeof(KnobDouble); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type Meter_T
        {
            get { return typeof(Meter<>); }
        }

        public static Type MeterDouble
        {
            get { return typeof(MeterDouble); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type Tank_T
        {
            get { return typeof(Tank<>); }
        }

        public static Type TankDouble
        {
            get { return typeof(TankDouble); }
        }
        #endregion

        #region TimeStampTextBox

        /// <summary>
        /// TimeStampTextBox takes two type parameters, while TimeStampTextBoxPrecisionDateTime
        /// below is non-generic.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type TimeStampTextBox_T
        {
            get { return typeof(TimeStampTextBox<,>); }
        }

        public static Type TimeStampTextBoxPrecisionDateTime
        {
            get { return typeof(TimeStampTextBoxPrecisionDateTime); }
        }
        #endregion

        /// <summary>
        /// Two type parameters, like NumericTextBase&lt;,&gt;; no instance's GetType() is ever an
        /// open definition, so an equality check against this value needs
        /// GetGenericTypeDefinition() on the object's type first.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type NumericControl_T
        {
            get { return typeof(NumericControl<,>); }
        }

        public static Type NumericCoercionMode
        {
            get { return typeof(NumericCoercionMode); }
        }

        public static Type NumericPointerCoercionMode
        {
            get { return typeof(NumericPointerCoercionMode); }
        }

        public static Type ArcSweep
        {
            get { return typeof(ArcSweep); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type RadialNumericPointer_T
        {
            get { return typeof(RadialNumericPointer<,>); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Cannot use backtick in property name")]
        public static Type LinearNumericPointer_T
        {
            get { return typeof(LinearNumericPointer<,>); }
        }

        public static Type RangeDivisionsMode
        {
            get { return typeof(RangeDivisionsMode); }
        }

        public static Type RangeScaleKind
        {
            get { return typeof(RangeScaleKind); }
        }

        public static Type INumericScale
        {
            get { return typeof(INumericScale); }
        }

        /// <summary>
        /// Type equality with this value matches NumericScale itself only; objects of derived types
        /// need IsAssignableFrom instead.
        /// </summary>
        public static Type NumericScale
        {
            get { return typeof(NumericScale); }
        }

        public static Type Scale
        {
            get { return typeof(Scale); }
        }

        public static Type CustomDivision
        {
            get { return typeof(CustomDivision); }
        }

        #region BooleanButton

        /// <summary>
        /// The six properties in this region each return a non-generic type, so a direct comparison
        /// or IsAssignableFrom works without closing anything.
        /// </summary>
        public static Type BooleanButton
        {
            get { return typeof(BooleanButton); }
        }

        public static Type BooleanContentButton
        {
            get { return typeof(BooleanContentButton); }
        }

        public static Type PowerButton
        {
            get { return typeof(PowerButton); }
        }

        public static Type ArrowButton
        {
            get { return typeof(ArrowButton); }
        }

        public static Type Switch
        {
            get { return typeof(Switch); }
        }

        public static Type LED
        {
            get { return typeof(LED); }
        }
        #endregion

        #region Graph

        public static Type Legend
        {
            get { return typeof(Legend); }
        }

        public static Type GraphInteractionPalette
        {
            get { return typeof(GraphInteractionPalette); }
        }

        public static Type GraphInteractionCollection
        {
            get { return typeof(GraphInteractionCollection); }
        }

        public static Type GraphThumbnail
        {
            get { return typeof(GraphThumbnail); }
        }

        public static Type WritableGraph
        {
            get { return typeof(WritableGraph); }
        }

        public static Type LayeredGraph
        {
            get { return typeof(LayeredGraph); }
        }

        public static Type GraphBase
        {
            get { return typeof(GraphBase); }
        }

        public static Type Graph
        {
            get { return typeof(Graph); }
        }

        public static Type PolarGraph
        {
            get { return typeof(PolarGraph); }
        }
        #endregion

        #region Plot

        /// <summary>
        /// PlotBase, Plot, PolarPlot, DigitalPlot, DigitalSignalPlot and MixedPlot are distinct
        /// Type objects; an exact comparison with one of them does not accept the others.
        /// </summary>
        public static Type PlotBase
        {
            get { return typeof(PlotBase); }
        }

        public static Type Plot
        {
            get { return typeof(Plot); }
        }

        public static Type PolarPlot
        {
            get { return typeof(PolarPlot); }
        }

        public static Type DigitalPlot
        {
            get { return typeof(DigitalPlot); }
        }

        public static Type DigitalSignalPlot
        {
            get { return typeof(DigitalSignalPlot); }
        }

        public static Type MixedPlot
        {
            get { return typeof(MixedPlot); }
        }

        public static Type AngularRangeLabeledDivisions
        {
            get { return typeof(AngularRangeLabeledDivisions); }
        }

        public static Type PolarAngularAxis
        {
            get { return typeof(PolarAngularAxis); }
        }

        public static Type PolarRadiusAxis
        {
            get { return typeof(PolarRadiusAxis); }
        }

        public static Type DigitalPlotRendererPair
        {
            get { return typeof(DigitalPlotRendererPair); }
        }

        public static Type LinePlotRenderer
        {
            get { return typeof(LinePlotRenderer); }
        }

        public static Type AreaPlotRenderer
        {
            get { return typeof(AreaPlotRenderer); }
        }

        public static Type PointPlotRenderer
        {
            get { return typeof(PointPlotRenderer); }
        }

        public static Type BarPlotRenderer
        {
            get { return typeof(BarPlotRenderer); }
        }

        public static Type PlotRendererGroup
        {
            get { return typeof(PlotRendererGroup); }
        }

        public static Type PlotRendererCollection
        {
            get { return typeof(PlotRendererCollection); }
        }

        public static Type DigitalPlotRendererCollection
        {
            get { return typeof(DigitalPlotRendererCollection); }
        }

        public static Type CursorBase
        {
            get { return typeof(CursorBase); }
        }

        public static Type Cursor
        {
            get { return typeof(Cursor); }
        }

        public static Type RangeCursor
        {
            get { return typeof(RangeCursor); }
        }

        public static Type PointAnnotation
        {
            get { return typeof(PointAnnotation); }
        }

        public static Type RangeAnnotation
        {
            get { return typeof(RangeAnnotation); }
        }

        public static Type MultiPlotCursor
        {
            get { return typeof(MultiPlotCursor); }
        }
        #endregion

        public static Type UIElement
        {
            get { return typeof(UIElement); }
        }

        public static Type EnumObject
        {
            get { return typeof(EnumObject); }
        }

        /// <summary>
        /// One type parameter, with the non-generic AxisDouble and DigitalAxis returned separately
        /// just below.
        /// </summary>
        public static Type Axis_T
        {
            get { return typeof(Axis<>); }
        }

        public static Type AxisDouble
        {
            get { return typeof(AxisDouble); }
        }

        public static Type DigitalAxis
        {
            get { return typeof(DigitalAxis); }
        }

        /// <summary>
        /// AxisCollection and the three plot collection types that follow are non-generic, in
        /// contrast with Axis&lt;&gt; above.
        /// </summary>
        public static Type AxisCollection
        {
            get { return typeof(AxisCollection); }
        }

        public static Type PlotCollection
        {
            get { return typeof(PlotCollection); }
        }

        public static Type DigitalPlotCollection
        {
            get { return typeof(DigitalPlotCollection); }
        }

        public static Type MixedPlotCollection
        {
            get { return typeof(MixedPlotCollection); }
        }

        public static Type IntensityGraph
        {
            get { return typeof(IntensityGraph); }
        }

        public static Type DigitalGraph
        {
            get { return typeof(DigitalGraph); }
        }

        public static Type MixedGraph
        {
            get { return typeof(MixedGraph); }
        }

        public static Type Annotation
        {
            get { return typeof(Annotation); }
        }

        public static Type AnnotationLabelAlignment
        {
            get { return typeof(AnnotationLabelAlignment); }
        }

        public static Type BoundsAlignment
        {
            get { return typeof(BoundsAlignment); }
        }

        /// <summary>
        /// Fourteen types in a fixed order: Double and Single, then the signed integers from Int64
        /// down to SByte, then the unsigned ones from UInt64 down to Byte, then PrecisionTimeSpan,
        /// TimeSpan, PrecisionDateTime and DateTime. The array is created once when the class
        /// initializes, and every read returns that same instance.
        /// </summary>
        public static IEnumerable<Type> RangeDataTypes { get; } = new[]
        {
            typeof(Double),
            typeof(Single),
            typeof(Int64),
            typeof(Int32),
            typeof(Int16),
            typeof(SByte),
            typeof(UInt64),
            typeof(UInt32),
            typeof(UInt16),
            typeof(Byte),
            typeof(PrecisionTimeSpan),
            typeof(TimeSpan),
            typeof(PrecisionDateTime),
            typeof(DateTime),
        };
    }
}
