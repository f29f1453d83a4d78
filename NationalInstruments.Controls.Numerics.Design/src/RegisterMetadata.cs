/*
 * Builds the design-time attribute table for the numeric controls. Each read of AttributeTable
 * starts a fresh AttributeTableBuilder and first adds the assembly-wide attributes, using an
 * embedded XML documentation stream and the toolbox type list. The steps after that register
 * attributes one control family at a time, and each step covers every closed generic form of its
 * open type. Most families are registered twice: once to add property categories, smart tags or
 * context menus, and once to hide every closed type except the one listed in ToolboxTypes. Default
 * sizes come from a lazily built dictionary shared by all reads, and the coercion mode parameter
 * helper is attached last.
 */
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.PropertyEditing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;

namespace NationalInstruments.Controls.Design
{
    [SuppressMessage("NationalInstruments.MeasurementStudio.Libraries", "LRT007:InternalTypesAreInInternalNamespace",
        Justification = "TODO")]
    internal class RegisterMetadata : IProvideAttributeTable
    {
        /// <summary>
        /// Single instance applied to the Interval property of every closed NumericControl type in
        /// AddNumericControlAttributes.
        /// </summary>
        private static readonly NumberRangesAttribute _greaterThanZeroNoSpecialValuesRangeAttribute =
            new NumberRangesAttribute(1e-15, 1, null, double.MaxValue, false);

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs InitializeSizeDictionary once, on the
        /// first read of AttributeTable; later reads reuse the same dictionary.
        /// </summary>
        private static readonly Lazy<Dictionary<Type, Size>> _defaultSizes =
            new Lazy<Dictionary<Type, Size>>(InitializeSizeDictionary);

        /// <summary>
        /// Exactly one closed type per control family. The family registrations below mark every
        /// other closed form of the same open type ToolboxBrowsableAttribute.No, for example every
        /// Knob other than the double form, or every RadixNumericTextBox other than the int form.
        /// </summary>
        public static IReadOnlyCollection<Type> ToolboxTypes { get; } = new[]
        {
            PlatformTypes.KnobDouble,
            PlatformTypes.MeterDouble,
            PlatformTypes.NumericTextBoxDouble,
            PlatformTypes.RadixNumericTextBoxInt32,
            PlatformTypes.TimeStampTextBoxPrecisionDateTime,
            PlatformTypes.SliderDouble,
            PlatformTypes.GaugeDouble,
            PlatformTypes.TankDouble
        };

        public AttributeTable AttributeTable
        {
            get
            {
                // A new builder and table are produced on every get; nothing is cached apart from
                // the size dictionary.
                var builder = new AttributeTableBuilder();
                // The stream is disposed as soon as AddCommonAssemblyAttributes returns, so all
                // reading of it must happen inside that call.
                using (var stream = OpenDocumentation())
                {
                    RegistrationHelpers.AddCommonAssemblyAttributes(builder,
                        PlatformTypes.NumericTextBox_T.Assembly,
                        stream,
                        ToolboxTypes);
                }

                // Several open types are registered by more than one method, such as
                // NumericPointer_T in both AddNumericPointerAttributes and
                // AddLinearNumericPointerAttributes. Each method adds attributes to the builder
                // rather than replacing earlier ones.
                AddNumericControlAttributes(builder);
                AddNumericTextBaseAttributes(builder);
                AddTankAttributes(builder);
                AddSliderAttributes(builder);
                AddRadialNumericPointerAttributes(builder);
                AddRadixNumericTextBoxAttributes(builder);
                AddNumericTextBoxAttributes(builder);
                AddTimeStampTextBoxAttributes(builder);
                AddNumericPointerAttributes(builder);
                RegisterDataTypeMenus(builder);
                AddLinearNumericPointerAttributes(builder);
                AddMeterAttributes(builder);
                AddGaugeAttributes(builder);
                AddKnobAttributes(builder);
                AddINumericScaleAttributes(builder);
                // Uses the same dictionary instance on every read, built by
                // InitializeSizeDictionary on first use.
                RegistrationHelpers.AddDefaultSizes(builder, _defaultSizes.Value);
                AddNumericCoercionModeAttributes(builder);
                return builder.CreateTable();
            }
        }

        private static void AddNumericCoercionModeAttributes(AttributeTableBuilder builder)
        {
            // One attribute instance is shared by both coercion mode types. It names the helper
            // type, not the static Instance.
            var parameterHelperAttribute = new ParameterHelperAttribute(typeof(NumericCoercionModeParameterHelper));
            builder.AddCustomAttributes(PlatformTypes.NumericCoercionMode, parameterHelperAttribute);
            builder.AddCustomAttributes(PlatformTypes.NumericPointerCoercionMode, parameterHelperAttribute);
        }

        private static Stream OpenDocumentation()
        {
            // The resource name must match the embedded resource's logical name exactly. For an
            // unknown name GetManifestResourceStream returns null, which the using block in
            // AttributeTable accepts without throwing.
            return typeof(RegisterMetadata).Assembly.GetManifestResourceStream(@"NationalInstruments.Controls.Design.Resources.NationalInstruments.Controls.Numerics.xml");
        }

        private static Dictionary<Type, Size> InitializeSizeDictionary()
        {
            // Holds one entry for each of the eight ToolboxTypes entries, keyed by the same closed
            // types, so the two lists should be kept in step. Sizes are WPF device-independent
            // units; for example, the time stamp box is 202 wide against 120 for the other text
            // boxes.
            return new Dictionary<Type, Size>
            {
                { PlatformTypes.NumericTextBoxDouble, new Size(120, 24) },
                { PlatformTypes.RadixNumericTextBoxInt32, new Size(120, 24) },
                { PlatformTypes.TimeStampTextBoxPrecisionDateTime, new Size(202, 24) },
                { PlatformTypes.SliderDouble, new Size(110, 56) },
                { PlatformTypes.TankDouble, new Size(120, 180) },
                { PlatformTypes.KnobDouble, new Size(172, 172) },
                { PlatformTypes.MeterDouble, new Size(180, 100) },
                { PlatformTypes.GaugeDouble, new Size(200, 200) }
            };
        }

        private static void AddINumericScaleAttributes(AttributeTableBuilder builder)
        {
            // The callback is registered on the interface type itself. ExpandableObjectConverter
            // lets a property grid expand a scale value into its own sub-properties.
            builder.AddCallback(
                PlatformTypes.INumericScale,
                b =>
                {
                    b.AddCustomAttributes(new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
                });
        }

        private static void AddKnobAttributes(AttributeTableBuilder builder)
        {
            // Hides every closed Knob except Knob of double from the toolbox. For example, Knob of
            // int is hidden, while Knob of double stays as listed in ToolboxTypes.
            RegistrationHelpers.AddCallbackForEachClosedGenericType(
                builder,
                PlatformTypes.Knob_T,
                NumericControlGenericParameters.SystemNumericTypes.Except(new[] { typeof(double) }),
                b => { b.AddCustomAttributes(ToolboxBrowsableAttribute.No); });
        }

        private static void AddGaugeAttributes(AttributeTableBuilder builder)
        {
            // Same pattern as Knob: only the double-valued Gauge stays visible in the toolbox.
            RegistrationHelpers.AddCallbackForEachClosedGenericType(
                builder,
                PlatformTypes.Gauge_T,
                NumericControlGenericParameters.SystemNumericTypes.Except(new[] { typeof(double) }),
                b => { b.AddCustomAttributes(ToolboxBrowsableAttribute.No); });
        }

        private static void AddMeterAttributes(AttributeTableBuilder builder)
        {
            // Same pattern as Knob: only the double-valued Meter stays visible in the toolbox.
            RegistrationHelpers.AddCallbackForEachClosedGenericType(
                builder,
                PlatformTypes.Meter_T,
                NumericControlGenericParameters.SystemNumericTypes.Except(new[] { typeof(double) }),
                b => { b.AddCustomAttributes(ToolboxBrowsableAttribute.No); });
        }

        private static void AddNumericPointerAttributes(AttributeTableBuilder builder)
        {
            // Category assignments for every closed NumericPointer, one per system numeric type.
            // The Range converter is attached separately in the loop below.
            RegistrationHelpers.AddCallbackForEachTwoParamClosedGenericType(
                builder,
                PlatformTypes.NumericPointer_T,
                NumericControlGenericParameters.SystemNumericTypes,
                b =>
                {
                    b.AddCustomAttributes("MechanicalAction", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("CoercionMode", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("PointerBrush", PropertyEditorResources.BrushesCategory);
                    b.AddCustomAttributes("InteractionMode", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("Scale", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("Range", PropertyEditorResources.CommonCategory);
                    // Scale gets a second attribute beside its category: NewItemTypesAttribute
                    // names NumericScale as the type the designer offers when a new Scale value is
                    // created.
                    b.AddCustomAttributes("Scale", new NewItemTypesAttribute(PlatformTypes.NumericScale));
                    b.AddCustomAttributes("PointerTemplate", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("TrackDecorations", PropertyEditorResources.CommonCategory);
                });

            // NumericPointer_T includes a Range property. We cannot just use the generic value converter because the default
            // values of the range are properties such as "double.MinValue", which the generic CodeDom converter will convert to
            //
            // Range = new System.Windows.Rect(System.Single.MinValue, System.Single.MaxValue, 0D, 100D);
            //
            // which breaks compilation because of the implicit leading "(double)" in front of the floats.
            //
            // To get around this we attach a specialized type converter for the each closed generic type. (We can't
            // just attach one converter for all of them because they need to know the real value type.)
            foreach (var type in NumericControlGenericParameters.SystemNumericTypes)
            {
                // The foreach variable is scoped to one iteration, so each callback captures its
                // own type. The closed type uses the same numeric type for both generic arguments,
                // for example NumericPointer of int and int with DesignerRangeConverter of int.
                builder.AddCallback(
                    PlatformTypes.NumericPointer_T.MakeGenericType(type, type),
                    b =>
                    {
                        b.AddCustomAttributes(
                            "Range",
                            new TypeConverterAttribute(typeof(Converters.DesignerRangeConverter<>)
                                .MakeGenericType(type)));
                    });
            }
        }

        private static void AddNumericControlAttributes(AttributeTableBuilder builder)
        {
            // Each entry of SystemNumericAndTimeTypePairs is a type array that closes
            // NumericControl_T, so this reaches the numeric controls and the time-based controls
            // alike.
            RegistrationHelpers.AddCallbackForEachMultiParamClosedGenericType(
                builder,
                PlatformTypes.NumericControl_T,
                NumericControlGenericParameters.SystemNumericAndTimeTypePairs,
                b =>
                {
                    b.AddCustomAttributes("Value", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("Interval", PropertyEditorResources.CommonCategory);
                    // Adds the shared range attribute to Interval on top of its category.
                    b.AddCustomAttributes("Interval", _greaterThanZeroNoSpecialValuesRangeAttribute);
                    // DefaultEventAttribute makes ValueChanged the event the designer picks by
                    // default, for example when it creates a handler.
                    b.AddCustomAttributes(new DefaultEventAttribute("ValueChanged"));
                });
        }

        private static void AddNumericTextBaseAttributes(AttributeTableBuilder builder)
        {
            RegistrationHelpers.AddCallbackForEachMultiParamClosedGenericType(
                builder,
                PlatformTypes.NumericTextBase_T,
                NumericControlGenericParameters.SystemNumericAndTimeTypePairs,
                b =>
                {
                    b.AddCustomAttributes("Range", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("ButtonsLocation", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("CoercionMode", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("TextAlignment", PropertyEditorResources.TextCategory);
                    b.AddCustomAttributes("SelectOnFocus", PropertyEditorResources.CommonCategory);
                });

            // Similar to the closed generic numeric pointer, we cannot just use the generic value converter because the
            // default values for the numeric range aren't valid to the designer.. they are properties such as
            // "double.MinValue", which the generic CodeDom converter will convert to
            //
            // Range = new NationalInstruments.Controls.Range<System.Single>(System.Single.MinValue, System.Single.MaxValue);
            //
            // which breaks compilation because of the implicit leading "(float)" in front of the float.
            //
            // To get around this we attach a specialized type converter for the each closed generic type. (We can't just use one converter
            // for all of them because they need to know the real value type.)
            foreach (var types in NumericControlGenericParameters.SystemNumericAndTimeTypePairs)
            {
                // The first element of the pair is the value type used for the converter. It is
                // copied to a local so that the callback captures this iteration's value rather
                // than the array.
                var elementType = types[0];
                builder.AddCallback(
                    PlatformTypes.NumericTextBase_T.MakeGenericType(types),
                    b => { b.AddCustomAttributes("Range", new TypeConverterAttribute(typeof(Converters.DesignerRangeConverter<>).MakeGenericType(elementType))); });
            }
        }

        private static void AddTankAttributes(AttributeTableBuilder builder)
        {
            // Adds the smart tag to every closed Tank, including the double form. The next call
            // then hides the non-double forms.
            RegistrationHelpers.AddCallbackForEachClosedGenericType(
                builder,
                PlatformTypes.Tank_T,
                NumericControlGenericParameters.SystemNumericTypes,
                b => { b.AddCustomAttributes(new FeatureAttribute(typeof(TankSmartTagAdornerProvider))); });

            RegistrationHelpers.AddCallbackForEachClosedGenericType(
                builder,
                PlatformTypes.Tank_T,
                NumericControlGenericParameters.SystemNumericTypes.Except(new[] { typeof(double) }),
                b => { b.AddCustomAttributes(ToolboxBrowsableAttribute.No); });
        }

        private static void AddSliderAttributes(AttributeTableBuilder builder)
        {
            // Unlike the Tank registration, this passes one FeatureAttribute instance directly,
            // and that instance is shared by every closed Slider type.
            RegistrationHelpers.AddAttributesForEachClosedGenericType(
                builder,
                PlatformTypes.Slider_T,
                NumericControlGenericParameters.SystemNumericTypes,
                new FeatureAttribute(typeof(SliderSmartTagAdornerProvider)));

            RegistrationHelpers.AddCallbackForEachClosedGenericType(
                builder,
                PlatformTypes.Slider_T,
                NumericControlGenericParameters.SystemNumericTypes.Except(new[] { typeof(double) }),
                b => { b.AddCustomAttributes(ToolboxBrowsableAttribute.No); });
        }

        private static void AddRadialNumericPointerAttributes(AttributeTableBuilder builder)
        {
            // Covers RadialNumericPointer_T closed over each system numeric type, which adds a
            // smart tag and categories for the arc and wraparound properties.
            RegistrationHelpers.AddCallbackForEachTwoParamClosedGenericType(
                builder,
                PlatformTypes.RadialNumericPointer_T,
                NumericControlGenericParameters.SystemNumericTypes,
                b =>
                {
                    b.AddCustomAttributes(new FeatureAttribute(typeof(RadialNumericPointerSmartTagAdornerProvider)));
                    b.AddCustomAttributes("ScaleArc", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("AllowValueWraparound", PropertyEditorResources.CommonCategory);
                });
        }

        private static void AddLinearNumericPointerAttributes(AttributeTableBuilder builder)
        {
            // Adds layout and fill categories to every closed LinearNumericPointer. Fill is
            // grouped with brushes, and the remaining properties go under the common category.
            RegistrationHelpers.AddCallbackForEachTwoParamClosedGenericType(
                builder,
                PlatformTypes.LinearNumericPointer_T,
                NumericControlGenericParameters.SystemNumericTypes,
                b =>
                {
                    b.AddCustomAttributes("Orientation", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("IsInverted", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("Fill", PropertyEditorResources.BrushesCategory);
                    b.AddCustomAttributes("ScaleLocation", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("FillMode", PropertyEditorResources.CommonCategory);
                });
        }

        private static void AddNumericTextBoxAttributes(AttributeTableBuilder builder)
        {
            // Covers the system numeric types plus TimeSpan. Range is given an inline
            // RangePropertyValueEditor here, while the converter for Range comes from
            // AddNumericTextBaseAttributes.
            RegistrationHelpers.AddCallbackForEachClosedGenericType(
                builder,
                PlatformTypes.NumericTextBox_T,
                NumericControlGenericParameters.SystemNumericAndTimeSpanTypes,
                b =>
                {
                    b.AddCustomAttributes(new FeatureAttribute(typeof(NumericTextBoxDataTypeContextMenuProvider)));
                    b.AddCustomAttributes(new FeatureAttribute(typeof(NumericTextBoxSmartTagAdornerProvider)));
                    b.AddCustomAttributes("InteractionMode", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("AllowUndefinedValues", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("Range", PropertyValueEditor.CreateEditorAttribute(typeof(RangePropertyValueEditor)));
                    b.AddCustomAttributes("ValueFormatter", PropertyEditorResources.CommonCategory);
                });
            // TimeSpan is not excluded, so it is hidden from the toolbox along with every numeric
            // type other than double.
            RegistrationHelpers.AddCallbackForEachClosedGenericType(
                builder,
                PlatformTypes.NumericTextBox_T,
                NumericControlGenericParameters.SystemNumericAndTimeSpanTypes.Except(new[] { typeof(double) }),
                b => { b.AddCustomAttributes(ToolboxBrowsableAttribute.No); });
        }

        private static void AddTimeStampTextBoxAttributes(AttributeTableBuilder builder)
        {
            // Adds the context menu, the smart tag and categories to each pair in TimeTypePairs.
            // IsPopupOpen is grouped under layout rather than common.
            RegistrationHelpers.AddCallbackForEachMultiParamClosedGenericType(
                builder,
                PlatformTypes.TimeStampTextBox_T,
                NumericControlGenericParameters.TimeTypePairs,
                b =>
                {
                    b.AddCustomAttributes(new FeatureAttribute(typeof(TimeStampTextBoxDataTypeContextMenuProvider)));
                    b.AddCustomAttributes(new FeatureAttribute(typeof(TimeStampTextBoxSmartTagAdornerProvider)));
                    b.AddCustomAttributes("DisplayKind", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("ValueFormatter", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("InteractionMode", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("IsPopupOpen", PropertyEditorResources.LayoutCategory);
                });

            // Only pairs outside NonPrecisionTimeTypePairs stay browsable in the toolbox.
            RegistrationHelpers.AddCallbackForEachMultiParamClosedGenericType(
                builder,
                PlatformTypes.TimeStampTextBox_T,
                NumericControlGenericParameters.NonPrecisionTimeTypePairs,
                b => { b.AddCustomAttributes(ToolboxBrowsableAttribute.No); });
        }

        private static void AddRadixNumericTextBoxAttributes(AttributeTableBuilder builder)
        {
            // Restricted to integer types, since the registration is keyed on IntegerTypes.
            RegistrationHelpers.AddCallbackForEachClosedGenericType(
                builder,
                PlatformTypes.RadixNumericTextBox_T,
                NumericControlGenericParameters.IntegerTypes,
                b =>
                {
                    b.AddCustomAttributes(new FeatureAttribute(typeof(RadixNumericTextBoxDataTypeContextMenuProvider)));
                    b.AddCustomAttributes(new FeatureAttribute(typeof(RadixNumericTextBoxSmartTagAdornerProvider)));
                    b.AddCustomAttributes("InteractionMode", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("RadixBase", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("RadixVisibility", PropertyEditorResources.CommonCategory);
                    b.AddCustomAttributes("IsRadixEnabled", PropertyEditorResources.CommonCategory);
                });

            // Keeps only RadixNumericTextBox of int in the toolbox, matching
            // RadixNumericTextBoxInt32 in ToolboxTypes.
            RegistrationHelpers.AddCallbackForEachClosedGenericType(
                builder,
                PlatformTypes.RadixNumericTextBox_T,
                NumericControlGenericParameters.IntegerTypes.Except(new[] { typeof(int) }),
                b => { b.AddCustomAttributes(ToolboxBrowsableAttribute.No); });
        }

        private static void RegisterDataTypeMenus(AttributeTableBuilder builder)
        {
            // The dictionary only serves as a list of open-type and provider pairs and is rebuilt
            // on each call. Each key must be an open generic type with a single type parameter.
            foreach (var controlTypeAndFeaturetype in new Dictionary<Type, Type>
            {
                { PlatformTypes.Gauge_T, typeof(GaugeDataTypeContextMenuProvider) },
                { PlatformTypes.Knob_T, typeof(KnobDataTypeContextMenuProvider) },
                { PlatformTypes.Meter_T, typeof(MeterDataTypeContextMenuProvider) },
                { PlatformTypes.Slider_T, typeof(SliderDataTypeContextMenuProvider) },
                { PlatformTypes.Tank_T, typeof(TankDataTypeContextMenuProvider) }
            })
            {
                // Attaches one shared FeatureAttribute to every closed form of the open type over
                // the system numeric types. For example, every closed Gauge gets
                // GaugeDataTypeContextMenuProvider.
                RegistrationHelpers.AddAttributesForEachClosedGenericType(
                    builder,
                    controlTypeAndFeaturetype.Key,
                    NumericControlGenericParameters.SystemNumericTypes,
                    new FeatureAttribute(controlTypeAndFeaturetype.Value));
            }
        }
    }
}
