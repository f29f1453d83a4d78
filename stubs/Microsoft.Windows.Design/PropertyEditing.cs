// Stand-in for the Visual Studio WPF designer host (Microsoft.Windows.Design.PropertyEditing): the
// property grid's entries and values, value editors and the editing attributes; plain.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Microsoft.Windows.Design.Model;

namespace Microsoft.Windows.Design.PropertyEditing
{
    /// <summary>A property shown in the property grid.</summary>
    public class PropertyEntry
    {
        public string PropertyName { get; set; }

        public Type PropertyType { get; set; }

        /// <summary>The value this property is a sub-property of, or null at the top level.</summary>
        public PropertyValue ParentValue { get; set; }

        public IEnumerable<ModelProperty> ModelProperties { get; set; } = new ModelProperty[0];
    }

    /// <summary>The value of a property shown in the property grid.</summary>
    public class PropertyValue
    {
        public PropertyEntry ParentProperty { get; set; }

        public object Value { get; set; }

        public string StringValue { get; set; }
    }

    public class PropertyValueEditor
    {
        // Held as object, so the class loads where WPF does not (only the property names DataTemplate).
        private object _inlineEditorTemplate;

        public DataTemplate InlineEditorTemplate
        {
            get { return (DataTemplate)_inlineEditorTemplate; }
            set { _inlineEditorTemplate = value; }
        }

        public static EditorAttribute CreateEditorAttribute(Type propertyValueEditorType)
        {
            return new EditorAttribute(propertyValueEditorType, typeof(PropertyValueEditor));
        }
    }

    /// <summary>The types the property grid offers when a new value is created for the property.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class NewItemTypesAttribute : Attribute
    {
        public NewItemTypesAttribute(params Type[] types)
        {
            Types = types;
        }

        public IEnumerable<Type> Types { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public sealed class NumberRangesAttribute : Attribute
    {
        public NumberRangesAttribute(double? hardMinimum, double? minimum, double? maximum, double? hardMaximum, bool? canBeAuto)
        {
            HardMinimum = hardMinimum;
            Minimum = minimum;
            Maximum = maximum;
            HardMaximum = hardMaximum;
            CanBeAuto = canBeAuto;
        }

        public double? HardMinimum { get; }
        public double? Minimum { get; }
        public double? Maximum { get; }
        public double? HardMaximum { get; }
        public bool? CanBeAuto { get; }
    }
}
