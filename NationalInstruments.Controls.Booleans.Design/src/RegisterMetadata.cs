/*
 * Builds the designer attribute table for the Boolean controls assembly. The AttributeTable getter
 * starts with shared assembly attributes read together with the embedded XML documentation. It
 * then registers, type by type, smart tag providers, default initializers, default events and
 * property categories, and adds default design sizes last. Per-type attributes are added through
 * callbacks keyed by control type, and several callbacks may target the same type. The size table
 * is built lazily once per instance and reused on later reads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Metadata;

namespace NationalInstruments.Controls.Design
{
    #pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
    #pragma warning disable CA1052
    internal class RegisterMetadata : IProvideAttributeTable
    {
        /// <summary>
        /// Lists the six control types passed to the shared helper. The sizes dictionary covers the
        /// same six, so a new control needs an entry in both.
        /// </summary>
        internal static IReadOnlyCollection<Type> ToolboxTypes { get; } = new Type[]
        {
            PlatformTypes.ArrowButton,
			PlatformTypes.BooleanButton,
			PlatformTypes.BooleanContentButton,
			PlatformTypes.Switch,
			PlatformTypes.LED,
			PlatformTypes.PowerButton
        };

        /// <summary>
        /// Each read creates a new builder and a new table. The documentation stream is scoped by
        /// using and disposed right after the common attributes are added, before the per-type
        /// steps run.
        /// </summary>
        public AttributeTable AttributeTable
        {
            get
            {
                var builder = new AttributeTableBuilder();

                using (var docStream = OpenDocumentation())
                {
                    RegistrationHelpers.AddCommonAssemblyAttributes(builder, PlatformTypes.BooleanButton.Assembly, docStream, ToolboxTypes);
                }
                AddBooleanButtonAttributes(builder);
                AddArrowButtonAttributes(builder);
                AddSwitchAttributes(builder);
                AddLedAttributes(builder);
                AddBooleanContentButtonAttributes(builder);
                AddPowerButtonAttributes(builder);
                // Reading _defaultSizes.Value here builds the size dictionary on the first read of
                // this instance only; later reads reuse it.
                RegistrationHelpers.AddDefaultSizes(builder, _defaultSizes.Value);
                return builder.CreateTable();
            }
        }

        /// <summary>
        /// Returns the embedded XML documentation by its full manifest name, which must match the
        /// resource's name exactly. GetManifestResourceStream returns null when no resource has
        /// that name.
        /// </summary>
        private static System.IO.Stream OpenDocumentation()
        {
            return typeof(RegisterMetadata).Assembly.GetManifestResourceStream("NationalInstruments.Controls.Design.Resources.NationalInstruments.Controls.Booleans.xml");
        }

        /// <summary>
        /// This is an instance field, so each RegisterMetadata builds its own dictionary once. The
        /// Lazy defers InitializeSizeDictionary until AttributeTable first reads Value.
        /// </summary>
        private readonly Lazy<Dictionary<Type, Size>> _defaultSizes = new Lazy<Dictionary<Type, Size>>(InitializeSizeDictionary);
        
        /// <summary>
        /// Sets the default width and height per control. All three buttons are 75 by 23 and the
        /// switch is wider at 100 by 23. The LED is a 23 by 23 square and the power button is 32 by
        /// 32.
        /// </summary>
        private static Dictionary<Type, Size> InitializeSizeDictionary()
        {
            return new Dictionary<Type, Size>()
            {
                 [PlatformTypes.BooleanButton] = new Size(75, 23),
                 [PlatformTypes.BooleanContentButton] = new Size(75, 23),
                 [PlatformTypes.ArrowButton] = new Size(75, 23),
                 [PlatformTypes.Switch] = new Size(100, 23),
                 [PlatformTypes.LED] = new Size(23, 23),
                 [PlatformTypes.PowerButton] = new Size(32, 32)
            };
        }
        
        /// <summary>
        /// Uses one callback for Switch. It adds the smart tag provider, ValueChanged as the
        /// default event and the default initializer, then places Orientation in the common
        /// property category.
        /// </summary>
        private static void AddSwitchAttributes(AttributeTableBuilder builder)
        {
            builder.AddCallback(
                PlatformTypes.Switch,
                b =>
                {
                    b.AddCustomAttributes
                    (
                        new FeatureAttribute(typeof(SwitchSmartTagAdornerProvider)),
                        new DefaultEventAttribute("ValueChanged"),
                        new FeatureAttribute(typeof(SwitchDefaultInitializer))
                    );

                    b.AddCustomAttributes("Orientation", new Attribute[] { PropertyEditorResources.CommonCategory });
                }
            );
        }

        /// <summary>
        /// The LED gets the same three class-level attributes as the switch, but no property
        /// categories.
        /// </summary>
        private static void AddLedAttributes(AttributeTableBuilder builder)
        {
            builder.AddCallback(
                PlatformTypes.LED,
                b =>
                {
                    b.AddCustomAttributes
                    (
                        new FeatureAttribute(typeof(LedSmartTagAdornerProvider)),
                        new DefaultEventAttribute("ValueChanged"),
                        new FeatureAttribute(typeof(LedDefaultInitializer))
                    );
                }
            );
        }

        /// <summary>
        /// Registers two separate callbacks for ArrowButton. One attaches the smart tag provider
        /// and the other puts Direction in the common category.
        /// </summary>
        private static void AddArrowButtonAttributes(AttributeTableBuilder builder)
        {
            builder.AddCallback(
                PlatformTypes.ArrowButton,
                b => b.AddCustomAttributes
                (
                    new FeatureAttribute(typeof(ArrowButtonSmartTagAdornerProvider))
                )
            );
            builder.AddCallback(
                PlatformTypes.ArrowButton,
                b => b.AddCustomAttributes("Direction", new Attribute[] { PropertyEditorResources.CommonCategory })
            );
        }

        /// <summary>
        /// Registers six callbacks for BooleanButton. They attach the smart tag provider, put
        /// Value, ContentVisibility and IsReadOnly in the common category and IsMomentary under
        /// miscellaneous, and add the default initializer that sets the Content text.
        /// </summary>
        private static void AddBooleanButtonAttributes(AttributeTableBuilder builder)
        {
            builder.AddCallback(
                PlatformTypes.BooleanButton,
                b => b.AddCustomAttributes
                (
                    new FeatureAttribute(typeof(BooleanButtonSmartTagAdornerProvider))
                )
            );
            
            builder.AddCallback(
                PlatformTypes.BooleanButton,
                b => b.AddCustomAttributes("Value", new Attribute[] { PropertyEditorResources.CommonCategory })
            );
            
            builder.AddCallback(
                PlatformTypes.BooleanButton,
                b => b.AddCustomAttributes("IsMomentary", new Attribute[] { PropertyEditorResources.MiscellaneousCategory })
            );

            builder.AddCallback(
                PlatformTypes.BooleanButton,
                b => b.AddCustomAttributes("ContentVisibility", new Attribute[] { PropertyEditorResources.CommonCategory })
            );

            builder.AddCallback(
                PlatformTypes.BooleanButton,
                b => b.AddCustomAttributes("IsReadOnly", new Attribute[] { PropertyEditorResources.CommonCategory })            
            );
            builder.AddCallback(
                PlatformTypes.BooleanButton,
                b => b.AddCustomAttributes
                (
                    new FeatureAttribute(typeof(BooleanButtonDefaultInitializer))
                )
            );
        }

        /// <summary>
        /// Registers the content button's provider and puts both state brushes in the brushes
        /// category and both state captions in the common category. It also hides Content and adds
        /// the default initializer.
        /// </summary>
        private static void AddBooleanContentButtonAttributes(AttributeTableBuilder builder)
        {
            builder.AddCallback(
                PlatformTypes.BooleanContentButton,
                b => b.AddCustomAttributes
                (
                    new FeatureAttribute(typeof(BooleanContentButtonSmartTagAdornerProvider))
                )
            );

            builder.AddCallback(
                PlatformTypes.BooleanContentButton,
                b => b.AddCustomAttributes("FalseBrush", new Attribute[] { PropertyEditorResources.BrushesCategory })
            );

            builder.AddCallback(
                PlatformTypes.BooleanContentButton,
                b => b.AddCustomAttributes("TrueBrush", new Attribute[] { PropertyEditorResources.BrushesCategory })
            );

            // StringConverter has the property editor convert the caption as text, so a typed
            // value is handled as a string.
            builder.AddCallback(
                PlatformTypes.BooleanContentButton,
                b => b.AddCustomAttributes("TrueContent", new Attribute[] { PropertyEditorResources.CommonCategory, new TypeConverterAttribute(typeof(StringConverter)) })
            );

            builder.AddCallback(
                PlatformTypes.BooleanContentButton,
                b => b.AddCustomAttributes("FalseContent", new Attribute[] { PropertyEditorResources.CommonCategory, new TypeConverterAttribute(typeof(StringConverter)) })
            );

            // BrowsableAttribute.No hides the single Content property from the property browser,
            // leaving TrueContent and FalseContent as the editable captions.
            builder.AddCallback(
                PlatformTypes.BooleanContentButton,
                b => b.AddCustomAttributes("Content", new Attribute[] { BrowsableAttribute.No })
            );

            builder.AddCallback(
                PlatformTypes.BooleanContentButton,
                b => b.AddCustomAttributes
                (
                    new FeatureAttribute(typeof(BooleanContentButtonDefaultInitializer))
                )
            );
        }

        /// <summary>
        /// The power button gets only its smart tag provider and ValueChanged as the default event,
        /// with no initializer or property categories.
        /// </summary>
        private static void AddPowerButtonAttributes(AttributeTableBuilder builder)
        {
            builder.AddCallback(
                PlatformTypes.PowerButton,
                b => b.AddCustomAttributes
                (
                    new FeatureAttribute(typeof(PowerButtonSmartTagAdornerProvider)),
                    new DefaultEventAttribute("ValueChanged")
                )
            );
        }
    }
    #pragma warning restore CA1052
    #pragma warning restore 1591
}
