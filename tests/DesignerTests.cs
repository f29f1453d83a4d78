using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.PropertyEditing;
using NationalInstruments;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Design;
using NationalInstruments.Controls.Primitives;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The designer add-ins (010, 012, 015) as far as they load without WPF: the attribute tables the host
    /// reads through ProvideMetadata, the features those tables name, and the value and range helpers.
    /// </summary>
    public class DesignerTests
    {
        private const string Booleans = "NationalInstruments.Controls.Booleans.Design";
        private const string Numerics = "NationalInstruments.Controls.Numerics.Design";

        private static AttributeTable Table(string assembly)
        {
            // Single throws unless the assembly carries exactly one ProvideMetadataAttribute.
            var provider = Assembly.Load(assembly).GetCustomAttributes<ProvideMetadataAttribute>().Single().MetadataProviderType;
            // Passing true lets Activator use a non-public constructor.
            return ((IProvideAttributeTable)Activator.CreateInstance(provider, true)).AttributeTable;
        }

        private static IEnumerable<T> Features<T>(string assembly, Type type)
        {
            // Features whose provider is not a T are filtered out, not cast.
            return Table(assembly).GetCustomAttributes(type).OfType<FeatureAttribute>().Select(f => Activator.CreateInstance(f.FeatureProviderType, true)).OfType<T>();
        }

        private static string Name(Type type)
        {
            // Generic names are rebuilt from their arguments, so Knob<float> becomes
            // "Knob<Single>". This lets the expected strings name generic converters.
            return type.IsGenericType ? type.Name.Split('`')[0] + "<" + string.Join(",", type.GetGenericArguments().Select(Name)) + ">" : type.Name;
        }

        private static string Describe(Attribute a)
        {
            // FeatureAttribute is tested first, and any attribute not matched here is shown by its
            // type name. Type.GetType must resolve the converter name, or Name gets null.
            return a is FeatureAttribute f ? "Feature:" + f.FeatureProviderType.Name
                : a is DefaultEventAttribute e ? "DefaultEvent:" + e.Name
                : a is CategoryAttribute c ? "Category:" + c.Category
                : a is ToolboxBrowsableAttribute t ? "Toolbox:" + t.Browsable
                : a is TypeConverterAttribute tc ? "Converter:" + Name(Type.GetType(tc.ConverterTypeName))
                : a.GetType().Name;
        }

        /// <summary>
        /// An empty member asks for the type's own attributes. The expected text keeps the order
        /// the table returns them in.
        /// </summary>
        [Theory]
        [InlineData(Booleans, typeof(Switch), "", "Toolbox:True|Feature:SwitchSmartTagAdornerProvider|DefaultEvent:ValueChanged|Feature:SwitchDefaultInitializer|Feature:DefaultSizeInitializer")]
        [InlineData(Booleans, typeof(BooleanContentButton), "TrueContent", "Category:Common|Converter:StringConverter")]
        [InlineData(Numerics, typeof(Knob<float>), "", "Feature:KnobDataTypeContextMenuProvider|Toolbox:False")]
        [InlineData(Numerics, typeof(NumericTextBase<DateTime, TimeSpan>), "Range", "Category:Common|Converter:DesignerRangeConverter<DateTime>")]
        public void AttributeTableGivesEachTypeItsAttributes(string assembly, Type type, string member, string expected)
        {
            Assert.Equal(expected, string.Join("|", Table(assembly).GetCustomAttributes(type, member).Select(Describe)));
        }

        [Theory]
        [InlineData(typeof(LED), "TrueContent=On|FalseContent=Off|Width=23|Height=23|Name=led2")]
        [InlineData(typeof(Switch), "TrueContent=On|FalseContent=Off|Width=100|Height=23|Name=")]
        [InlineData(typeof(BooleanButton), "Content=Button|Width=75|Height=23|Name=")]
        [InlineData(typeof(PowerButton), "Width=32|Height=32|Name=")]
        public void DroppedControlGetsItsDefaults(Type type, string expected)
        {
            var context = new EditingContext();
            var panel = new ModelItem(context, typeof(object));
            var item = new ModelItem(context, type);
            // A sibling named led1 already exists, so the LED initializer names the new one led2.
            // Switch and the buttons leave Name empty.
            panel.Properties["Children"].Collection.Add(new ModelItem(context, typeof(LED)) { Name = "led1" });
            panel.Properties["Children"].Collection.Add(item);
            foreach (var initializer in Features<DefaultInitializer>(Booleans, type))
            {
                initializer.InitializeDefaults(item, context);
            }
            // Only properties the initializers set are listed, then Name is appended.
            Assert.Equal(expected, string.Join("|", item.Properties.Where(p => p.IsSet).Select(p => p.Name + "=" + p.ComputedValue)) + "|Name=" + item.Name);
        }

        [Theory]
        [InlineData(typeof(NumericTextBox<double>), typeof(NumericTextBoxDouble), "CoercionMode|Interval|Range|Value|AllowUndefinedValues|InteractionMode|ButtonsLocation")]
        [InlineData(typeof(NumericTextBox<int>), typeof(NumericTextBoxInt32), "CoercionMode|Interval|Range|Value|InteractionMode|ButtonsLocation")]
        [InlineData(typeof(RadialNumericPointer<int, int>), typeof(KnobInt32), "InteractionMode|MechanicalAction|CoercionMode|Interval|Range|Value|AllowValueWraparound|ScaleArc")]
        [InlineData(typeof(Slider<int>), typeof(TankInt32), "")]
        public void SmartTagPanelListsTheItemsProperties(Type registeredType, Type itemType, string expected)
        {
            var provider = Features<SmartTagAdornerProvider>(Numerics, registeredType).Single();
            provider.Activate(new ModelItem(new EditingContext(), itemType));
            Assert.Equal(expected, string.Join("|", provider.SmartTags.Select(t => t.DisplayName)));
        }

        [Fact]
        public void DataTypeMenuSwapsTheControlConvertingValueAndRange()
        {
            var menu = Features<PrimarySelectionContextMenuProvider>(Numerics, typeof(Knob<double>)).Single();
            var context = new EditingContext();
            var panel = new ModelItem(context, typeof(object));
            var knob = new ModelItem(context, typeof(KnobDouble)) { Name = "knob" };
            panel.Properties["Children"].Collection.Add(knob);
            // Switching to Byte must clamp both. 300.7 becomes 255, -5 becomes 0 and +infinity
            // becomes 255, giving 0..255.
            knob.Properties["Value"].SetValue(300.7);
            knob.Properties["Range"].SetValue(new Range<double>(-5, double.PositiveInfinity));
            var args = new MenuActionEventArgs(context, knob);
            menu.RaiseUpdateItemStatus(args);
            var actions = ((MenuGroup)menu.Items.Single()).Items.Cast<MenuAction>().ToList();
            Assert.Equal("Double", actions.Single(a => a.Checked).DisplayName);
            actions.Single(a => a.DisplayName == "Byte").Invoke(args);
            // The swapped control replaces the knob in the panel and keeps its name.
            var swapped = panel.Properties["Children"].Collection.Single();
            var range = (Range<byte>)swapped.Properties["Range"].ComputedValue;
            Assert.Equal("KnobUInt8 knob 255 0..255", $"{swapped.ItemType.Name} {swapped.Name} {swapped.Properties["Value"].ComputedValue} {range.Minimum}..{range.Maximum}");
        }

        [Fact]
        public void CoercionModeFactoryParameterDefaultsToAFiniteZero()
        {
            var attribute = Table(Numerics).GetCustomAttributes(typeof(NumericPointerCoercionMode)).OfType<ParameterHelperAttribute>().Single();
            var provider = (ParameterDefaultProvider)Activator.CreateInstance(attribute.ParameterHelperType);
            var intervalBase = typeof(NumericPointerCoercionMode).GetMethod("CreateToIntervalFromBaseMode").GetParameters().Single();
            object value;
            Assert.True(provider.TryGetDefaultValue(intervalBase, out value));
            // The default is 0. A finite negative such as -2.5 is valid, while NaN and negative
            // infinity are not.
            Assert.Equal("0 True False False", $"{value} {provider.IsValidValue(intervalBase, -2.5)} {provider.IsValidValue(intervalBase, double.NaN)} {provider.IsValidValue(intervalBase, double.NegativeInfinity)}");
        }

        [Fact]
        public void RangeConverterOfTheTableWritesLiteralEnds()
        {
            var attribute = Table(Numerics).GetCustomAttributes(typeof(NumericPointer<float, float>), "Range").OfType<TypeConverterAttribute>().Single();
            var converter = (TypeConverter)Activator.CreateInstance(Type.GetType(attribute.ConverterTypeName));
            // Ends are separated by a comma, and a semicolon throws FormatException. ConvertTo
            // gives the two ends as constructor arguments, with float.MinValue written out as a
            // number.
            var range = (Range<float>)converter.ConvertFromInvariantString("-1.5, 3E+38");
            var code = (InstanceDescriptor)converter.ConvertTo(new Range<float>(float.MinValue, 5), typeof(InstanceDescriptor));
            Assert.Equal("-1.5..3E+38 -3.402823E+38,5", $"{range.Minimum.ToString(CultureInfo.InvariantCulture)}..{range.Maximum.ToString(CultureInfo.InvariantCulture)} " + string.Join(",", code.Arguments.Cast<float>().Select(v => v.ToString(CultureInfo.InvariantCulture))));
            Assert.Throws<FormatException>(() => converter.ConvertFromInvariantString("1; 2"));
        }

        [Fact]
        public void NumericHelperStepsComparesAndKnowsInfinity()
        {
            // Increment(5) is 6. Incrementing PrecisionDateTime 0 adds one second. Compare(2u, 3u)
            // is -1.
            Assert.Equal("True False -Infinity True 6 00:00:01 -1", string.Join(" ", NumericHelper.TypeSupportsInfinity(typeof(float)), NumericHelper.TypeSupportsInfinity(typeof(int)),
                ((double)NumericHelper.GetNegativeInfinity(typeof(double))).ToString(CultureInfo.InvariantCulture), NumericHelper.IsInfinite(float.PositiveInfinity),
                NumericHelper.Increment(5), ((PrecisionDateTime)NumericHelper.Increment(new PrecisionDateTime(0d))).ToDateTime().TimeOfDay, NumericHelper.Compare(2u, 3u)));
            Assert.Throws<NotSupportedException>(() => NumericHelper.GetInfinity(typeof(int)));
            // For a type with no numbers, the InvalidOperationException comes wrapped in two
            // TargetInvocationExceptions.
            Assert.IsType<InvalidOperationException>(Assert.Throws<TargetInvocationException>(() => NumericHelper.TypeSupportsInfinity(typeof(string))).InnerException.InnerException);
            // Comparing an int with a double throws rather than converting.
            Assert.Throws<InvalidCastException>(() => NumericHelper.Compare(1, 2.0));
        }

        [Fact]
        public void RangeConverterExpandsExtremesOrKeepsValues()
        {
            // int.MinValue..int.MaxValue converted to double becomes -Infinity..Infinity.
            // -Infinity..1e10 converted to int becomes int.MinValue..int.MaxValue.
            // ConvertRangeMaintaining keeps int.MinValue as a number.
            var expanded = (Range<double>)RangeConverter.ConvertRange(new Range<int>(int.MinValue, int.MaxValue), typeof(Range<double>), false, true);
            var coerced = (Range<int>)RangeConverter.ConvertRange(new Range<double>(double.NegativeInfinity, 1e10), typeof(Range<int>), true, false);
            var kept = (Range<double>)RangeConverter.ConvertRangeMaintaining(new Range<int>(int.MinValue, 5), typeof(Range<double>), false, true);
            // The Replace depends on Range printing as "min, max".
            Assert.Equal("-Infinity..Infinity -2147483648..2147483647 -2147483648..5", string.Join(" ", new object[] { expanded, coerced, kept }).Replace(", ", ".."));
            Assert.Throws<ArgumentNullException>(() => RangeConverter.ConvertRange(null, typeof(Range<int>), false, false));
            Assert.Throws<ArgumentException>(() => RangeConverter.ConvertRange(5, typeof(Range<int>), false, false));
        }

        /// <summary>
        /// An interval must be positive, so "0" is only a valid base. Strings are parsed for
        /// double. NaN, text and a fractional value for int are invalid both ways.
        /// </summary>
        [Theory]
        [InlineData("2.5", typeof(double), true, true)]
        [InlineData("0", typeof(double), false, true)]
        [InlineData(3, typeof(int), true, true)]
        [InlineData("NaN", typeof(double), false, false)]
        [InlineData("abc", typeof(double), false, false)]
        [InlineData(2.5, typeof(int), false, false)]
        public void IntervalAndOriginValidity(object value, Type type, bool validInterval, bool validBase)
        {
            Assert.Equal(validInterval + " " + validBase, RangeDivisionsModeHelper.IsValidInterval(value, type) + " " + RangeDivisionsModeHelper.IsValidIntervalBase(value, type));
        }

        private static PropertyValue IntervalUnder(string ownerProperty, Type ownerType, ModelItem owner)
        {
            // With no owner item, ModelProperties is empty and only PropertyType names the data
            // type.
            var ownerEntry = new PropertyEntry { PropertyName = ownerProperty, PropertyType = ownerType, ModelProperties = owner == null ? new ModelProperty[0] : new[] { owner.Properties[ownerProperty] } };
            var divisions = new PropertyEntry { PropertyType = typeof(RangeLabeledDivisions), ParentValue = new PropertyValue { ParentProperty = ownerEntry } };
            // The helpers walk from Interval up through the divisions entry to the owner's
            // property, and read the data type there.
            return new PropertyValue { ParentProperty = new PropertyEntry { PropertyName = "Interval", ParentValue = new PropertyValue { ParentProperty = divisions } } };
        }

        [Fact]
        public void DefaultIntervalFollowsTheOwnersDataType()
        {
            var knobInterval = IntervalUnder("Scale", typeof(NumericScale), new ModelItem(new EditingContext(), typeof(Knob<int>)));
            var axisInterval = IntervalUnder("Axis", typeof(Axis<DateTime>), null);
            // An int knob gets interval 1 and base 0 of Int32. A DateTime axis gets one second and
            // DateTime.MinValue. An empty value falls back to 1 and 0.
            Assert.Equal("1 0 Int32", $"{RangeDivisionsModeHelper.GetDefaultInterval(knobInterval)} {RangeDivisionsModeHelper.GetDefaultIntervalBase(knobInterval)} {RangeDivisionsModeHelper.GetIntervalBaseType(knobInterval).Name}");
            Assert.Equal(TimeSpan.FromSeconds(1), RangeDivisionsModeHelper.GetDefaultInterval(axisInterval));
            Assert.Equal(DateTime.MinValue, RangeDivisionsModeHelper.GetDefaultIntervalBase(axisInterval));
            Assert.Equal("1 0", $"{RangeDivisionsModeHelper.GetDefaultInterval(new PropertyValue())} {RangeDivisionsModeHelper.GetDefaultIntervalBase(new PropertyValue())}");
        }

        [Theory]
        [InlineData(typeof(int), "Int32 0..10")]
        [InlineData(typeof(DateTime), "DateTime 0t..10t")]
        [InlineData(typeof(PrecisionDateTime), "PrecisionDateTime 0001-01-01T00:00:00.0000000..0001-01-01T00:00:10.0000000")]
        public void FiniteRangeIsZeroToTenInTheTypesUnits(Type type, string expected)
        {
            // DateTime is shown in ticks, so its default runs 0 to 10 ticks, while
            // PrecisionDateTime runs 0 to 10 seconds.
            Func<object, string> show = v => v is DateTime ? ((DateTime)v).Ticks + "t" : Convert.ToString(v, CultureInfo.InvariantCulture);
            var minimum = FiniteRangeProvider.GetDefaultMinimum(type);
            Assert.Equal(expected, $"{minimum.GetType().Name} {show(minimum)}..{show(FiniteRangeProvider.GetDefaultMaximum(type))}");
        }

        [Fact]
        public void FiniteRangeOfATypeWithoutNumbersThrows()
        {
            Assert.Throws<NotSupportedException>(() => FiniteRangeProvider.GetDefaultMaximum(typeof(string)));
        }
    }
}
