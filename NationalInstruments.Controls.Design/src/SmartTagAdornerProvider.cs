using System.Collections.Generic;
using System.Linq;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Base of the smart-tag (quick edit) panels: when an item is selected, the panel shows the view models
    /// the derived provider gives for it, if the item is one it serves.
    /// </summary>
    internal abstract class SmartTagAdornerProvider : PrimarySelectionAdornerProvider
    {
        private static readonly SmartTagViewModel[] _none = new SmartTagViewModel[0];

        /// <summary>
        /// The entries of the panel for the selected item, in display order.
        /// </summary>
        public IList<SmartTagViewModel> SmartTags { get; private set; } = _none;

        public override void Activate(ModelItem item)
        {
            base.Activate(item);
            SmartTags = IsValidForModelItem(item) ? GetSmartTags(item).ToList() : (IList<SmartTagViewModel>)_none;
        }

        public override void Deactivate()
        {
            SmartTags = _none;
            base.Deactivate();
        }

        protected abstract IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item);

        protected abstract bool IsValidForModelItem(ModelItem item);
    }
}
