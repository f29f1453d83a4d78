// Stand-in for the Visual Studio WPF designer host (Microsoft.Windows.Design.Model): plain in-memory model
// items whose properties hold what is set on them, and default initializers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Metadata;

namespace Microsoft.Windows.Design.Model
{
    /// <summary>Sets property values on an item the user just dropped on the design surface.</summary>
    public abstract class DefaultInitializer : FeatureProvider
    {
        public virtual void InitializeDefaults(ModelItem item)
        {
        }

        public virtual void InitializeDefaults(ModelItem item, EditingContext context)
        {
            InitializeDefaults(item);
        }
    }

    public class ModelItem
    {
        public ModelItem(EditingContext context, Type itemType)
        {
            Context = context;
            ItemType = itemType;
            Properties = new ModelPropertyCollection(this);
        }

        public EditingContext Context { get; }

        public Type ItemType { get; }

        public string Name { get; set; }

        public ModelPropertyCollection Properties { get; }

        /// <summary>The property that holds this item, or null for the root.</summary>
        public ModelProperty Source { get; internal set; }

        public ModelItem Parent => Source?.Parent;

        public ModelItem Root => Parent == null ? this : Parent.Root;

        public bool IsItemOfType(TypeIdentifier typeIdentifier)
        {
            var type = ModelFactory.ResolveType(Context, typeIdentifier);
            return type != null && type.IsAssignableFrom(ItemType);
        }
    }

    public class ModelPropertyCollection : IEnumerable<ModelProperty>
    {
        private readonly ModelItem _parent;
        private readonly Dictionary<string, ModelProperty> _properties = new Dictionary<string, ModelProperty>();

        internal ModelPropertyCollection(ModelItem parent)
        {
            _parent = parent;
        }

        public ModelProperty this[string propertyName]
        {
            get
            {
                if (!_properties.TryGetValue(propertyName, out var property))
                {
                    _properties[propertyName] = property = new ModelProperty(_parent, propertyName);
                }
                return property;
            }
        }

        public IEnumerator<ModelProperty> GetEnumerator() => _properties.Values.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ModelProperty
    {
        internal ModelProperty(ModelItem parent, string name)
        {
            Parent = parent;
            Name = name;
            Collection = new ModelItemCollection(this);
        }

        public ModelItem Parent { get; }

        public string Name { get; }

        public bool IsSet { get; private set; }

        /// <summary>
        /// Holds only what SetValue stored, and is null before any set or after ClearValue. The
        /// designer's ComputedValue is instead the value the runtime sees, defaults included.
        /// </summary>
        public object ComputedValue { get; private set; }

        public ModelItem Value => ComputedValue as ModelItem;

        /// <summary>The items held when this is a collection property (such as a panel's Children).</summary>
        public ModelItemCollection Collection { get; }

        public ModelItem SetValue(object value)
        {
            ComputedValue = value;
            IsSet = true;
            var item = value as ModelItem;
            if (item != null)
            {
                item.Source = this;
            }
            return item;
        }

        public void ClearValue()
        {
            ComputedValue = null;
            IsSet = false;
        }
    }

    public class ModelItemCollection : Collection<ModelItem>
    {
        private readonly ModelProperty _owner;

        internal ModelItemCollection(ModelProperty owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, ModelItem item)
        {
            item.Source = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, ModelItem item)
        {
            item.Source = _owner;
            base.SetItem(index, item);
        }
    }

    public static class ModelFactory
    {
        /// <summary>Finds the named type among the loaded assemblies.</summary>
        public static Type ResolveType(EditingContext context, TypeIdentifier typeIdentifier)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(typeIdentifier.Name, false))
                .FirstOrDefault(t => t != null);
        }

        public static ModelItem CreateItem(EditingContext context, TypeIdentifier typeIdentifier, params object[] arguments)
        {
            // The arguments are ignored and no instance is built; the item only records its type.
            // The designer's factory instead passes them to the item's constructor.
            return new ModelItem(context, ResolveType(context, typeIdentifier));
        }
    }
}
