/*
 * Provides the view models behind a designer smart-tag panel. Each entry reads the current value
 * of a model item's property and writes changes back through SetValue, then raises PropertyChanged
 * so the bound editor refreshes. The property-based entries keep a ModelProperty and build on the
 * Value setter of PropertySmartTagViewModel. The click-mode and style entries work on the whole
 * ModelItem instead, because they touch more than one property or set a computed reference. Range
 * and arc entries split one structured value into two editable parts and rebuild the whole value
 * on each edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.Model;
using NationalInstruments.Controls.Internal;

namespace NationalInstruments.Controls.Design.ViewModels
{
    /// <summary>
    /// One entry of a smart-tag panel.
    /// </summary>
    internal abstract class SmartTagViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The display name is fixed at construction, and the panel shows it as the entry's label.
        /// </summary>
        protected SmartTagViewModel(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is the only place PropertyChanged is raised, so derived setters must call it after
        /// writing, or bound editors keep the old value.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Edits one property of the item with the property's own editor.
    /// </summary>
    internal class PropertySmartTagViewModel : SmartTagViewModel
    {
        /// <summary>
        /// The property's own name becomes the label.
        /// </summary>
        public PropertySmartTagViewModel(ModelProperty property)
            : base(property.Name)
        {
            Property = property;
        }

        protected ModelProperty Property { get; }

        public object Value
        {
            get { return Property.ComputedValue; }
            // The value is written to the model first and then announced, so listeners that
            // re-read Value see the new computed value.
            set
            {
                Property.SetValue(value);
                OnPropertyChanged(nameof(Value));
            }
        }
    }

    internal static class PropertySmartTagViewModelFactory
    {
        /// <summary>
        /// Every property gets the plain editor view model here, whatever its type.
        /// </summary>
        public static SmartTagViewModel Create(ModelProperty property)
        {
            return new PropertySmartTagViewModel(property);
        }
    }

    /// <summary>
    /// Edits a content property as text.
    /// </summary>
    internal class ContentSmartTagViewModel : PropertySmartTagViewModel
    {
        public ContentSmartTagViewModel(ModelProperty property)
            : base(property)
        {
        }

        /// <summary>
        /// Reads as null when the property has no computed value. Writing goes through Value, so
        /// the change is raised under the name Value.
        /// </summary>
        public string Text
        {
            get { return Property.ComputedValue?.ToString(); }
            set { Value = value; }
        }
    }

    /// <summary>
    /// Edits the two ends of a Range property; the first editor (Start) edits the maximum when
    /// startIsMaximumProperty is set, else the minimum. An unset range starts from the finite default range.
    /// </summary>
    internal class RangeSmartTagViewModel : PropertySmartTagViewModel
    {
        /// <summary>
        /// When true, Start maps to Maximum and End to Minimum; when false, Start is Minimum and
        /// End is Maximum.
        /// </summary>
        private readonly bool _startIsMaximumProperty;

        public RangeSmartTagViewModel(ModelProperty property, bool startIsMaximumProperty)
            : base(property)
        {
            _startIsMaximumProperty = startIsMaximumProperty;
        }

        public object Start
        {
            get { return GetEnd(_startIsMaximumProperty); }
            set { SetEnd(_startIsMaximumProperty, value); }
        }

        public object End
        {
            get { return GetEnd(!_startIsMaximumProperty); }
            set { SetEnd(!_startIsMaximumProperty, value); }
        }

        /// <summary>
        /// Falls back to a fresh Range of the control's numeric type when the property has no
        /// computed value. That type is the argument the item's type assigns to NumericControl_T,
        /// and the ends are that type's default finite minimum and maximum. This lets both ends be
        /// shown and edited before any range is set.
        /// </summary>
        private object Range
        {
            get
            {
                if (Property.ComputedValue != null)
                {
                    return Property.ComputedValue;
                }
                var dataType = GenericMemberUtility.GetAssignedTypeArguments(PlatformTypes.NumericControl_T, Property.Parent.ItemType).First().Assignments[0];
                return Activator.CreateInstance(PlatformTypes.Range_T.MakeGenericType(dataType), FiniteRangeProvider.GetDefaultMinimum(dataType), FiniteRangeProvider.GetDefaultMaximum(dataType));
            }
        }

        private object GetEnd(bool maximum)
        {
            var range = Range;
            // The range type is only known at run time, so the end is read by reflection through
            // its Minimum or Maximum property.
            return range.GetType().GetProperty(maximum ? "Maximum" : "Minimum").GetValue(range);
        }

        /// <summary>
        /// Example: with _startIsMaximumProperty true and a range of 0..10, setting Start to 5
        /// gives maximum = true. The new range is Range(0, 5), because the current Minimum is kept,
        /// and Start is announced. If the value does not convert to the range's element type,
        /// nothing is written and nothing is announced.
        /// </summary>
        private void SetEnd(bool maximum, object value)
        {
            var rangeType = Range.GetType();
            object converted;
            if (ConversionHelper.TryConvertToType(value, rangeType.GetGenericArguments()[0], out converted))
            {
                Value = Activator.CreateInstance(rangeType, maximum ? GetEnd(false) : converted, maximum ? converted : GetEnd(true));
                OnPropertyChanged(maximum == _startIsMaximumProperty ? nameof(Start) : nameof(End));
            }
        }
    }

    /// <summary>
    /// Picks how a Boolean button switches: when pressed, when released, or until released (momentary); this
    /// sets ClickMode and IsMomentary together.
    /// </summary>
    internal class BooleanClickModeSmartTagViewModel : SmartTagViewModel
    {
        /// <summary>
        /// The order matters: the getter and setter use index 0 for press, 1 for release and 2 for
        /// momentary.
        /// </summary>
        public static readonly IList<string> Modes = new[] { "Switch when pressed", "Switch when released", "Switch until released" };

        private readonly ModelItem _item;

        public BooleanClickModeSmartTagViewModel(ModelItem item)
            : base("Mechanical action")
        {
            _item = item;
        }

        public string Mode
        {
            get
            {
                // IsMomentary wins over ClickMode, so a momentary button reads as mode 2 whatever
                // its ClickMode is.
                if (true.Equals(_item.Properties["IsMomentary"].ComputedValue))
                {
                    return Modes[2];
                }
                return ClickMode.Press.Equals(_item.Properties["ClickMode"].ComputedValue) ? Modes[0] : Modes[1];
            }
            set
            {
                // A string not in Modes gives index -1, which is written the same as mode 0: Press
                // and not momentary. Mode 2 also writes Press, with IsMomentary true.
                int index = Modes.IndexOf(value);
                _item.Properties["ClickMode"].SetValue(index == 1 ? ClickMode.Release : ClickMode.Press);
                _item.Properties["IsMomentary"].SetValue(index == 2);
                OnPropertyChanged(nameof(Mode));
            }
        }
    }

    /// <summary>
    /// A named style the style picker offers.
    /// </summary>
    internal abstract class ControlStyleElement
    {
        protected ControlStyleElement(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The value the item's Style property is set to.
        /// </summary>
        public abstract object CreateStyleReference();
    }

    /// <summary>
    /// A style kept in the control library's theme under a component resource key.
    /// </summary>
    internal class ComponentResourceKeyStyleElement : ControlStyleElement
    {
        private readonly Type _ownerType;
        private readonly object _resourceId;

        public ComponentResourceKeyStyleElement(string name, Type ownerType, object resourceId)
            : base(name)
        {
            _ownerType = ownerType;
            _resourceId = resourceId;
        }

        /// <summary>
        /// Builds a dynamic resource reference, not a style instance, so the item's Style follows
        /// the resource found under the owner type and id when it is resolved.
        /// </summary>
        public override object CreateStyleReference()
        {
            return new DynamicResourceExtension(new ComponentResourceKey(_ownerType, _resourceId));
        }
    }

    /// <summary>
    /// Picks one of the item's styles.
    /// </summary>
    internal class StyleSmartTagViewModel : SmartTagViewModel
    {
        private readonly ModelItem _item;
        /// <summary>
        /// Starts as null and is not read back from the item's Style, so the picker shows no
        /// selection until one is made here.
        /// </summary>
        private ControlStyleElement _selectedStyle;

        public StyleSmartTagViewModel(ModelItem item, IEnumerable<ControlStyleElement> styles)
            : base("Style")
        {
            _item = item;
            Styles = styles.ToList();
        }

        public IList<ControlStyleElement> Styles { get; }

        public ControlStyleElement SelectedStyle
        {
            get { return _selectedStyle; }
            set
            {
                _selectedStyle = value;
                // Clearing the selection writes null to Style.
                _item.Properties["Style"].SetValue(value?.CreateStyleReference());
                OnPropertyChanged(nameof(SelectedStyle));
            }
        }
    }

    /// <summary>
    /// Edits the start and sweep angles of a radial scale's arc.
    /// </summary>
    internal class ArcSweepSmartTagViewModel : PropertySmartTagViewModel
    {
        public ArcSweepSmartTagViewModel(IModelService service, ModelProperty property)
            : base(property)
        {
            Service = service;
        }

        internal IModelService Service { get; }

        /// <summary>
        /// Uses a default ArcSweep, with both angles zero, when the property's value is unset or
        /// not an ArcSweep.
        /// </summary>
        private ArcSweep Arc => Property.ComputedValue is ArcSweep ? (ArcSweep)Property.ComputedValue : default(ArcSweep);

        public double StartAngle
        {
            get { return Arc.StartAngle; }
            // Each angle is edited by building a new ArcSweep that keeps the other angle's current
            // value.
            set { Value = new ArcSweep(value, Arc.SweepAngle); }
        }

        public double SweepAngle
        {
            get { return Arc.SweepAngle; }
            set { Value = new ArcSweep(Arc.StartAngle, value); }
        }
    }
}
