using System;
using System.Collections.Generic;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.Model;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// The DataTypes command of a generic control's context menu: one entry per data type of
    /// TypeToClosedTypeMap (the current one checked); picking one replaces the control with the closed type
    /// for that data type, carrying over every property set on it and converting the values and ranges of
    /// the old data type to the new one.
    /// </summary>
    internal abstract class DataTypeContextMenuProvider : PrimarySelectionContextMenuProvider
    {
        private readonly MenuGroup _dataTypes = new MenuGroup("DataTypes", "Data Type") { HasDropDown = true };

        protected DataTypeContextMenuProvider()
        {
            Items.Add(_dataTypes);
            UpdateItemStatus += OnUpdateItemStatus;
        }

        protected abstract TypeIdentifier GenericTypeDefinition { get; }

        protected abstract IReadOnlyDictionary<Type, TypeIdentifier> TypeToClosedTypeMap { get; }

        /// <summary>
        /// Whether the control's values may be infinite (the same for the old and the new data type).
        /// </summary>
        public virtual bool TargetControlSupportsInfinity => false;

        protected abstract object ConvertValue(object value, Type targetType);

        protected abstract object ConvertRange(object range, Type targetType);

        private void OnUpdateItemStatus(object sender, MenuActionEventArgs e)
        {
            var item = e.Selection.PrimarySelection;
            var dataType = ModelPropertyExtensions.GetGenericTypeArgumentAssignment(GenericTypeDefinition, item.ItemType, ModelFactoryModelService.Instance, e.Context);
            _dataTypes.Items.Clear();
            foreach (var pair in TypeToClosedTypeMap)
            {
                var action = new MenuAction(pair.Key.Name) { Checkable = true, Checked = pair.Key == dataType };
                var targetType = pair.Key;
                var closedType = pair.Value;
                action.Execute += (s, args) => SwapDataType(args.Selection.PrimarySelection, dataType, targetType, closedType);
                _dataTypes.Items.Add(action);
            }
        }

        private void SwapDataType(ModelItem item, Type dataType, Type targetType, TypeIdentifier closedType)
        {
            if (dataType == targetType || item.Source == null)
            {
                return;
            }
            var newItem = ModelFactory.CreateItem(item.Context, closedType);
            var rangeType = PlatformTypes.Range_T.MakeGenericType(dataType);
            foreach (var property in item.Properties)
            {
                if (property.IsSet)
                {
                    var value = property.ComputedValue;
                    if (dataType.IsInstanceOfType(value))
                    {
                        value = ConvertValue(value, targetType);
                    }
                    else if (rangeType.IsInstanceOfType(value))
                    {
                        value = ConvertRange(value, PlatformTypes.Range_T.MakeGenericType(targetType));
                    }
                    newItem.Properties[property.Name].SetValue(value);
                }
            }
            newItem.Name = item.Name;
            int index = item.Source.Collection.IndexOf(item);
            if (index >= 0)
            {
                item.Source.Collection[index] = newItem;
            }
            else
            {
                item.Source.SetValue(newItem);
            }
        }
    }

    /// <summary>
    /// Swaps the data type keeping each value's meaning (an infinite value becomes the new type's bound only
    /// where the control allows no infinity).
    /// </summary>
    internal abstract class MaintainingDataTypeContextMenuProvider : DataTypeContextMenuProvider
    {
        protected override object ConvertValue(object value, Type targetType)
        {
            return ValueHelper.CreateMaintainingValueHelper(value.GetType(), targetType).ConvertValue(value, TargetControlSupportsInfinity, TargetControlSupportsInfinity);
        }

        protected override object ConvertRange(object range, Type targetType)
        {
            return RangeConverter.ConvertRangeMaintaining(range, targetType, TargetControlSupportsInfinity, TargetControlSupportsInfinity);
        }
    }

    /// <summary>
    /// Swaps the data type carrying extremes across: a value at the old type's limit becomes the new type's
    /// limit.
    /// </summary>
    internal abstract class ExpandingDataTypeContextMenuProvider : DataTypeContextMenuProvider
    {
        protected override object ConvertValue(object value, Type targetType)
        {
            return ValueHelper.CreateExpandingValueHelper(value.GetType(), targetType).ConvertValue(value, TargetControlSupportsInfinity, TargetControlSupportsInfinity);
        }

        protected override object ConvertRange(object range, Type targetType)
        {
            return RangeConverter.ConvertRange(range, targetType, TargetControlSupportsInfinity, TargetControlSupportsInfinity);
        }
    }
}
