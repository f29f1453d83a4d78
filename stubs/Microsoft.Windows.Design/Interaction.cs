// Stand-in for the Visual Studio WPF designer host (Microsoft.Windows.Design.Interaction): adorner and
// context-menu providers for the selected item; plain: the host calls Activate and raises the menu events.
using System;
using System.Collections.ObjectModel;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Model;

namespace Microsoft.Windows.Design.Interaction
{
    public abstract class AdornerProvider : FeatureProvider
    {
        /// <summary>Called by the host when the provider's item is selected.</summary>
        public virtual void Activate(ModelItem item)
        {
        }

        public virtual void Deactivate()
        {
        }
    }

    public abstract class PrimarySelectionAdornerProvider : AdornerProvider
    {
    }

    public class Selection
    {
        public Selection(ModelItem primarySelection)
        {
            PrimarySelection = primarySelection;
        }

        public ModelItem PrimarySelection { get; }
    }

    public class MenuActionEventArgs : EventArgs
    {
        public MenuActionEventArgs(EditingContext context, ModelItem primarySelection)
        {
            Context = context;
            Selection = new Selection(primarySelection);
        }

        public EditingContext Context { get; }

        public Selection Selection { get; }
    }

    public abstract class MenuBase
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
    }

    public class MenuAction : MenuBase
    {
        public MenuAction(string displayName)
        {
            DisplayName = displayName;
        }

        public bool Checkable { get; set; }
        public bool Checked { get; set; }

        public event EventHandler<MenuActionEventArgs> Execute;

        /// <summary>Called by the host when the user picks this entry.</summary>
        public void Invoke(MenuActionEventArgs e) => Execute?.Invoke(this, e);
    }

    public class MenuGroup : MenuBase
    {
        public MenuGroup(string groupName, string displayName)
        {
            Name = groupName;
            DisplayName = displayName;
        }

        public bool HasDropDown { get; set; }

        public ObservableCollection<MenuBase> Items { get; } = new ObservableCollection<MenuBase>();
    }

    public abstract class ContextMenuProvider : FeatureProvider
    {
        public ObservableCollection<MenuBase> Items { get; } = new ObservableCollection<MenuBase>();
    }

    public abstract class PrimarySelectionContextMenuProvider : ContextMenuProvider
    {
        public event EventHandler<MenuActionEventArgs> UpdateItemStatus;

        /// <summary>Called by the host before it shows the menu for the selected item.</summary>
        public void RaiseUpdateItemStatus(MenuActionEventArgs e) => UpdateItemStatus?.Invoke(this, e);
    }
}
