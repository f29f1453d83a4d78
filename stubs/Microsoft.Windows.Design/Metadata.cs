// Stand-in for the Visual Studio WPF designer host (Microsoft.Windows.Design.Metadata): attribute tables
// that really collect the attributes given to types and their members.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Windows.Design.Metadata
{
    public interface IProvideAttributeTable
    {
        AttributeTable AttributeTable { get; }
    }

    public delegate void AttributeCallback(AttributeCallbackBuilder builder);

    /// <summary>Names a type by its full name, without loading it.</summary>
    public struct TypeIdentifier
    {
        public TypeIdentifier(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public sealed class AttributeCallbackBuilder
    {
        private readonly AttributeTable _table;

        internal AttributeCallbackBuilder(AttributeTable table, Type callbackType)
        {
            _table = table;
            CallbackType = callbackType;
        }

        public Type CallbackType { get; }

        public void AddCustomAttributes(params Attribute[] attributes) => _table.Add(CallbackType, null, attributes);

        public void AddCustomAttributes(string memberName, params Attribute[] attributes) => _table.Add(CallbackType, memberName, attributes);
    }

    public class AttributeTableBuilder
    {
        private readonly List<KeyValuePair<Type, AttributeCallback>> _callbacks = new List<KeyValuePair<Type, AttributeCallback>>();

        public void AddCallback(Type type, AttributeCallback callback)
        {
            _callbacks.Add(new KeyValuePair<Type, AttributeCallback>(type, callback));
        }

        public void AddCustomAttributes(Type type, params Attribute[] attributes)
        {
            AddCallback(type, b => b.AddCustomAttributes(attributes));
        }

        public void AddCustomAttributes(Type ownerType, string memberName, params Attribute[] attributes)
        {
            AddCallback(ownerType, b => b.AddCustomAttributes(memberName, attributes));
        }

        /// <summary>Runs every callback in the order added and returns the attributes they gave.</summary>
        public AttributeTable CreateTable()
        {
            var table = new AttributeTable();
            // Every callback runs here, at once, as soon as the table is built. The designer's
            // table builder instead calls a type's callback only when metadata for that type is
            // first needed. In this stub, a callback that throws therefore makes CreateTable
            // itself fail.
            foreach (var callback in _callbacks)
            {
                callback.Value(new AttributeCallbackBuilder(table, callback.Key));
            }
            return table;
        }
    }

    public sealed class AttributeTable
    {
        private readonly Dictionary<Type, Dictionary<string, List<Attribute>>> _attributes = new Dictionary<Type, Dictionary<string, List<Attribute>>>();

        internal void Add(Type type, string memberName, Attribute[] attributes)
        {
            if (!_attributes.TryGetValue(type, out var members))
            {
                _attributes[type] = members = new Dictionary<string, List<Attribute>>();
            }
            if (!members.TryGetValue(memberName ?? string.Empty, out var list))
            {
                members[memberName ?? string.Empty] = list = new List<Attribute>();
            }
            list.AddRange(attributes);
        }

        public IEnumerable<Type> AttributedTypes => _attributes.Keys;

        public IEnumerable<Attribute> GetCustomAttributes(Type type) => GetCustomAttributes(type, string.Empty);

        public IEnumerable<Attribute> GetCustomAttributes(Type ownerType, string memberName)
        {
            return _attributes.TryGetValue(ownerType, out var members) && members.TryGetValue(memberName, out var list)
                ? list.ToArray()
                : Enumerable.Empty<Attribute>();
        }
    }
}
