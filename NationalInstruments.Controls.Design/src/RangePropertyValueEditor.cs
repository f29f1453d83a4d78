using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Windows.Design.PropertyEditing;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Inline property-grid editor of a Range: a text box holding the range as "minimum, maximum", read and
    /// written through the property's string value, and so through the range's type converter.
    /// </summary>
    internal class RangePropertyValueEditor : PropertyValueEditor
    {
        public RangePropertyValueEditor()
        {
            var textBox = new FrameworkElementFactory(typeof(TextBox));
            textBox.SetBinding(TextBox.TextProperty, new Binding("StringValue") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            InlineEditorTemplate = new DataTemplate { VisualTree = textBox };
        }
    }
}
