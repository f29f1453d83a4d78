/*
 * Builds one TypeIdentifier per control type from a namespace prefix plus a type name, so designer
 * code can hand identifiers to model calls such as ModelFactory.CreateItem or
 * ModelFactory.ResolveType. Each generic definition, whose name ends in a backtick and its
 * type-parameter count, is followed by its closed forms, which are separate non-generic names.
 * Gauge, Knob, Meter, Slider and Tank have ten numeric forms each. NumericTextBox has those ten
 * plus two span forms, RadixNumericTextBox has eight integer forms, and TimeStampTextBox has two
 * time-stamp forms. Such pairs fit DataTypeContextMenuProvider, which reads an item's type
 * argument through a definition and creates the replacement from a closed form.
 */
using Microsoft.Windows.Design.Metadata;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Names the control types by their full names, so the designer can refer to a type (also one it does not
    /// load itself, such as each closed form a data-type menu swaps to) without binding to it. Generic type
    /// definitions carry their arity (Gauge`1).
    /// </summary>
    internal static class TypeConstants
    {
        /// <summary>
        /// A const, so each Controls + name below is a constant expression joined at compile time;
        /// every full name therefore starts with this namespace and its trailing dot, for example
        /// NationalInstruments.Controls.Switch.
        /// </summary>
        private const string Controls = "NationalInstruments.Controls.";

        /// <summary>
        /// The four boolean buttons are not generic, so their names carry no arity suffix and each
        /// stands for exactly one type.
        /// </summary>
        public static readonly TypeConstant ArrowButton = new TypeConstant(Controls + "ArrowButton");
        public static readonly TypeConstant BooleanContentButton = new TypeConstant(Controls + "BooleanContentButton");
        public static readonly TypeConstant PowerButton = new TypeConstant(Controls + "PowerButton");
        public static readonly TypeConstant Switch = new TypeConstant(Controls + "Switch");
        /// <summary>
        /// The `1 suffix is how the runtime names a generic type definition with one type
        /// parameter, so this identifier stands for Gauge&lt;T&gt; itself; a name without the
        /// suffix would not match the definition.
        /// </summary>
        public static readonly TypeConstant Gauge = new TypeConstant(Controls + "Gauge`1");
        /// <summary>
        /// The ten closed forms follow the order of
        /// NumericControlGenericParameters.SystemNumericTypes (double, float, long, int, short,
        /// sbyte, ulong, uint, ushort, byte): floating point first, then signed and unsigned
        /// integers, widest first.
        /// </summary>
        public static readonly TypeConstant GaugeDouble = new TypeConstant(Controls + "GaugeDouble");
        public static readonly TypeConstant GaugeSingle = new TypeConstant(Controls + "GaugeSingle");
        public static readonly TypeConstant GaugeInt64 = new TypeConstant(Controls + "GaugeInt64");
        public static readonly TypeConstant GaugeInt32 = new TypeConstant(Controls + "GaugeInt32");
        public static readonly TypeConstant GaugeInt16 = new TypeConstant(Controls + "GaugeInt16");
        public static readonly TypeConstant GaugeInt8 = new TypeConstant(Controls + "GaugeInt8");
        public static readonly TypeConstant GaugeUInt64 = new TypeConstant(Controls + "GaugeUInt64");
        public static readonly TypeConstant GaugeUInt32 = new TypeConstant(Controls + "GaugeUInt32");
        public static readonly TypeConstant GaugeUInt16 = new TypeConstant(Controls + "GaugeUInt16");
        public static readonly TypeConstant GaugeUInt8 = new TypeConstant(Controls + "GaugeUInt8");
        /// <summary>
        /// Knob, like Meter, Slider and Tank below, repeats Gauge's layout: one `1 definition and
        /// then ten closed forms, eleven fields in all.
        /// </summary>
        public static readonly TypeConstant Knob = new TypeConstant(Controls + "Knob`1");
        public static readonly TypeConstant KnobDouble = new TypeConstant(Controls + "KnobDouble");
        public static readonly TypeConstant KnobSingle = new TypeConstant(Controls + "KnobSingle");
        public static readonly TypeConstant KnobInt64 = new TypeConstant(Controls + "KnobInt64");
        public static readonly TypeConstant KnobInt32 = new TypeConstant(Controls + "KnobInt32");
        public static readonly TypeConstant KnobInt16 = new TypeConstant(Controls + "KnobInt16");
        public static readonly TypeConstant KnobInt8 = new TypeConstant(Controls + "KnobInt8");
        public static readonly TypeConstant KnobUInt64 = new TypeConstant(Controls + "KnobUInt64");
        public static readonly TypeConstant KnobUInt32 = new TypeConstant(Controls + "KnobUInt32");
        public static readonly TypeConstant KnobUInt16 = new TypeConstant(Controls + "KnobUInt16");
        public static readonly TypeConstant KnobUInt8 = new TypeConstant(Controls + "KnobUInt8");
        /// <summary>
        /// Each closed name is the definition's name without `1, plus the data-type ending.
        /// </summary>
        public static readonly TypeConstant Meter = new TypeConstant(Controls + "Meter`1");
        public static readonly TypeConstant MeterDouble = new TypeConstant(Controls + "MeterDouble");
        public static readonly TypeConstant MeterSingle = new TypeConstant(Controls + "MeterSingle");
        public static readonly TypeConstant MeterInt64 = new TypeConstant(Controls + "MeterInt64");
        public static readonly TypeConstant MeterInt32 = new TypeConstant(Controls + "MeterInt32");
        public static readonly TypeConstant MeterInt16 = new TypeConstant(Controls + "MeterInt16");
        public static readonly TypeConstant MeterInt8 = new TypeConstant(Controls + "MeterInt8");
        public static readonly TypeConstant MeterUInt64 = new TypeConstant(Controls + "MeterUInt64");
        public static readonly TypeConstant MeterUInt32 = new TypeConstant(Controls + "MeterUInt32");
        public static readonly TypeConstant MeterUInt16 = new TypeConstant(Controls + "MeterUInt16");
        public static readonly TypeConstant MeterUInt8 = new TypeConstant(Controls + "MeterUInt8");
        public static readonly TypeConstant Slider = new TypeConstant(Controls + "Slider`1");
        public static readonly TypeConstant SliderDouble = new TypeConstant(Controls + "SliderDouble");
        public static readonly TypeConstant SliderSingle = new TypeConstant(Controls + "SliderSingle");
        public static readonly TypeConstant SliderInt64 = new TypeConstant(Controls + "SliderInt64");
        public static readonly TypeConstant SliderInt32 = new TypeConstant(Controls + "SliderInt32");
        public static readonly TypeConstant SliderInt16 = new TypeConstant(Controls + "SliderInt16");
        public static readonly TypeConstant SliderInt8 = new TypeConstant(Controls + "SliderInt8");
        public static readonly TypeConstant SliderUInt64 = new TypeConstant(Controls + "SliderUInt64");
        public static readonly TypeConstant SliderUInt32 = new TypeConstant(Controls + "SliderUInt32");
        public static readonly TypeConstant SliderUInt16 = new TypeConstant(Controls + "SliderUInt16");
        public static readonly TypeConstant SliderUInt8 = new TypeConstant(Controls + "SliderUInt8");
        /// <summary>
        /// Tank ends the run of controls whose closed forms cover exactly the ten numeric types;
        /// the text boxes below each cover a different set.
        /// </summary>
        public static readonly TypeConstant Tank = new TypeConstant(Controls + "Tank`1");
        public static readonly TypeConstant TankDouble = new TypeConstant(Controls + "TankDouble");
        public static readonly TypeConstant TankSingle = new TypeConstant(Controls + "TankSingle");
        public static readonly TypeConstant TankInt64 = new TypeConstant(Controls + "TankInt64");
        public static readonly TypeConstant TankInt32 = new TypeConstant(Controls + "TankInt32");
        public static readonly TypeConstant TankInt16 = new TypeConstant(Controls + "TankInt16");
        public static readonly TypeConstant TankInt8 = new TypeConstant(Controls + "TankInt8");
        public static readonly TypeConstant TankUInt64 = new TypeConstant(Controls + "TankUInt64");
        public static readonly TypeConstant TankUInt32 = new TypeConstant(Controls + "TankUInt32");
        public static readonly TypeConstant TankUInt16 = new TypeConstant(Controls + "TankUInt16");
        public static readonly TypeConstant TankUInt8 = new TypeConstant(Controls + "TankUInt8");
        /// <summary>
        /// NumericTextBox has the ten numeric forms and then two span forms, the same twelve types
        /// in the same order as NumericControlGenericParameters.SystemNumericAndTimeSpanTypes.
        /// </summary>
        public static readonly TypeConstant NumericTextBox = new TypeConstant(Controls + "NumericTextBox`1");
        public static readonly TypeConstant NumericTextBoxDouble = new TypeConstant(Controls + "NumericTextBoxDouble");
        public static readonly TypeConstant NumericTextBoxSingle = new TypeConstant(Controls + "NumericTextBoxSingle");
        public static readonly TypeConstant NumericTextBoxInt64 = new TypeConstant(Controls + "NumericTextBoxInt64");
        public static readonly TypeConstant NumericTextBoxInt32 = new TypeConstant(Controls + "NumericTextBoxInt32");
        public static readonly TypeConstant NumericTextBoxInt16 = new TypeConstant(Controls + "NumericTextBoxInt16");
        public static readonly TypeConstant NumericTextBoxInt8 = new TypeConstant(Controls + "NumericTextBoxInt8");
        public static readonly TypeConstant NumericTextBoxUInt64 = new TypeConstant(Controls + "NumericTextBoxUInt64");
        public static readonly TypeConstant NumericTextBoxUInt32 = new TypeConstant(Controls + "NumericTextBoxUInt32");
        public static readonly TypeConstant NumericTextBoxUInt16 = new TypeConstant(Controls + "NumericTextBoxUInt16");
        public static readonly TypeConstant NumericTextBoxUInt8 = new TypeConstant(Controls + "NumericTextBoxUInt8");
        /// <summary>
        /// These are the span forms; unlike every other closed NumericTextBox name, their data
        /// types are not numeric primitives.
        /// </summary>
        public static readonly TypeConstant NumericTextBoxTimeSpan = new TypeConstant(Controls + "NumericTextBoxTimeSpan");
        public static readonly TypeConstant NumericTextBoxPrecisionTimeSpan = new TypeConstant(Controls + "NumericTextBoxPrecisionTimeSpan");
        /// <summary>
        /// RadixNumericTextBox has no Double or Single form, only the eight integer ones, matching
        /// NumericControlGenericParameters.IntegerTypes in members and order.
        /// </summary>
        public static readonly TypeConstant RadixNumericTextBox = new TypeConstant(Controls + "RadixNumericTextBox`1");
        public static readonly TypeConstant RadixNumericTextBoxInt64 = new TypeConstant(Controls + "RadixNumericTextBoxInt64");
        public static readonly TypeConstant RadixNumericTextBoxInt32 = new TypeConstant(Controls + "RadixNumericTextBoxInt32");
        public static readonly TypeConstant RadixNumericTextBoxInt16 = new TypeConstant(Controls + "RadixNumericTextBoxInt16");
        public static readonly TypeConstant RadixNumericTextBoxInt8 = new TypeConstant(Controls + "RadixNumericTextBoxInt8");
        public static readonly TypeConstant RadixNumericTextBoxUInt64 = new TypeConstant(Controls + "RadixNumericTextBoxUInt64");
        public static readonly TypeConstant RadixNumericTextBoxUInt32 = new TypeConstant(Controls + "RadixNumericTextBoxUInt32");
        public static readonly TypeConstant RadixNumericTextBoxUInt16 = new TypeConstant(Controls + "RadixNumericTextBoxUInt16");
        public static readonly TypeConstant RadixNumericTextBoxUInt8 = new TypeConstant(Controls + "RadixNumericTextBoxUInt8");
        /// <summary>
        /// `2 marks two type parameters. NumericControlGenericParameters.TimeTypePairs pairs each
        /// time-stamp type with its span type, yet each closed form here is named by the time-stamp
        /// type alone.
        /// </summary>
        public static readonly TypeConstant TimeStampTextBox = new TypeConstant(Controls + "TimeStampTextBox`2");
        /// <summary>
        /// The order follows TimeTypePairs: the precision pair comes before the framework DateTime
        /// pair.
        /// </summary>
        public static readonly TypeConstant TimeStampTextBoxPrecisionDateTime = new TypeConstant(Controls + "TimeStampTextBoxPrecisionDateTime");
        public static readonly TypeConstant TimeStampTextBoxDateTime = new TypeConstant(Controls + "TimeStampTextBoxDateTime");
        /// <summary>
        /// The Primitives segment puts this definition in the sub-namespace, giving the full name
        /// NationalInstruments.Controls.Primitives.RadialNumericPointer`2; no closed forms of it
        /// are listed.
        /// </summary>
        public static readonly TypeConstant RadialNumericPointer = new TypeConstant(Controls + "Primitives.RadialNumericPointer`2");
    }

    /// <summary>
    /// One named control type.
    /// </summary>
    internal sealed class TypeConstant
    {
        /// <summary>
        /// The identifier is built once, when the static field holding this constant initializes,
        /// and every read of TypeId returns that same object.
        /// </summary>
        public TypeConstant(string fullName)
        {
            TypeId = new TypeIdentifier(fullName);
        }

        /// <summary>
        /// Get-only and set only by the constructor, so a constant's identifier cannot be swapped
        /// after the class initializes.
        /// </summary>
        public TypeIdentifier TypeId { get; }
    }
}
