/*
 * Builds the smart tags shared by the pointer-style numeric controls. The radial, slider and tank
 * providers call base.GetSmartTags and append their own tags after these six.
 */
using System;
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Abstract base class for <see cref="NumericPointer"/>-derived designer smart tag providers.
    /// </summary>
    internal abstract class NumericPointerSmartTagProvider : SmartTagAdornerProvider
    {
        /// <inheritdoc />
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            // Tags are yielded lazily in this order, and derived providers keep that order.
            // Properties are looked up by name, so each string must match a property on the
            // control.
            yield return PropertySmartTagViewModelFactory.Create(item.Properties["InteractionMode"]);
            yield return PropertySmartTagViewModelFactory.Create(item.Properties["MechanicalAction"]);
            yield return PropertySmartTagViewModelFactory.Create(item.Properties["CoercionMode"]);
            yield return PropertySmartTagViewModelFactory.Create(item.Properties["Interval"]);
            // Range uses its own view model instead of the factory, with startIsMaximumProperty
            // set to false.
            yield return new RangeSmartTagViewModel(item.Properties["Range"], startIsMaximumProperty: false);
            yield return PropertySmartTagViewModelFactory.Create(item.Properties["Value"]);
        }
    }
}
