using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Adds the metadata that the design assemblies register in the same way: toolbox entries, descriptions
    /// from the runtime assembly's documentation, default sizes, and attributes for each closed form of a
    /// generic control.
    /// </summary>
    internal static class RegistrationHelpers
    {
        private static readonly ConcurrentDictionary<Type, Size> _defaultSizes = new ConcurrentDictionary<Type, Size>();

        /// <summary>
        /// Marks the toolbox types browsable in the toolbox and gives the types and properties of
        /// <paramref name="runtimeAssembly"/> the summaries of its XML documentation (if any) as descriptions.
        /// The documentation is read completely before this returns.
        /// </summary>
        public static void AddCommonAssemblyAttributes(AttributeTableBuilder builder, Assembly runtimeAssembly, Stream documentation, IEnumerable<Type> toolboxTypes)
        {
            foreach (var type in toolboxTypes)
            {
                builder.AddCustomAttributes(type, ToolboxBrowsableAttribute.Yes);
            }
            if (documentation == null)
            {
                return;
            }
            foreach (var member in XDocument.Load(documentation).Descendants("member"))
            {
                var name = (string)member.Attribute("name") ?? string.Empty;
                var summary = Regex.Replace(((string)member.Element("summary") ?? string.Empty).Trim(), @"\s+", " ");
                int dot = name.LastIndexOf('.');
                if (summary.Length == 0 || dot < 2)
                {
                    continue;
                }
                if (name.StartsWith("T:", StringComparison.Ordinal) && runtimeAssembly.GetType(name.Substring(2)) != null)
                {
                    builder.AddCustomAttributes(runtimeAssembly.GetType(name.Substring(2)), new DescriptionAttribute(summary));
                }
                else if (name.StartsWith("P:", StringComparison.Ordinal) && runtimeAssembly.GetType(name.Substring(2, dot - 2)) != null)
                {
                    builder.AddCustomAttributes(runtimeAssembly.GetType(name.Substring(2, dot - 2)), name.Substring(dot + 1), new DescriptionAttribute(summary));
                }
            }
        }

        /// <summary>
        /// Gives each type an initializer that sets Width and Height to its size when the control is dropped.
        /// </summary>
        public static void AddDefaultSizes(AttributeTableBuilder builder, Dictionary<Type, Size> defaultSizes)
        {
            foreach (var pair in defaultSizes)
            {
                _defaultSizes[pair.Key] = pair.Value;
                builder.AddCustomAttributes(pair.Key, new FeatureAttribute(typeof(DefaultSizeInitializer)));
            }
        }

        public static void AddCallbackForEachClosedGenericType(AttributeTableBuilder builder, Type genericTypeDefinition, IEnumerable<Type> typeArguments, AttributeCallback callback)
        {
            AddCallbackForEachMultiParamClosedGenericType(builder, genericTypeDefinition, typeArguments.Select(type => new[] { type }), callback);
        }

        /// <summary>
        /// Closes a definition of two type parameters with the same type for both.
        /// </summary>
        public static void AddCallbackForEachTwoParamClosedGenericType(AttributeTableBuilder builder, Type genericTypeDefinition, IEnumerable<Type> typeArguments, AttributeCallback callback)
        {
            AddCallbackForEachMultiParamClosedGenericType(builder, genericTypeDefinition, typeArguments.Select(type => new[] { type, type }), callback);
        }

        public static void AddCallbackForEachMultiParamClosedGenericType(AttributeTableBuilder builder, Type genericTypeDefinition, IEnumerable<Type[]> typeArgumentLists, AttributeCallback callback)
        {
            foreach (var typeArguments in typeArgumentLists)
            {
                builder.AddCallback(genericTypeDefinition.MakeGenericType(typeArguments), callback);
            }
        }

        public static void AddAttributesForEachClosedGenericType(AttributeTableBuilder builder, Type genericTypeDefinition, IEnumerable<Type> typeArguments, params Attribute[] attributes)
        {
            AddCallbackForEachClosedGenericType(builder, genericTypeDefinition, typeArguments, b => b.AddCustomAttributes(attributes));
        }

        /// <summary>
        /// Sets the registered default size on a new control of a type given one.
        /// </summary>
        internal class DefaultSizeInitializer : DefaultInitializer
        {
            public override void InitializeDefaults(ModelItem item)
            {
                base.InitializeDefaults(item);
                Size size;
                if (_defaultSizes.TryGetValue(item.ItemType, out size))
                {
                    item.Properties["Width"].SetValue(size.Width);
                    item.Properties["Height"].SetValue(size.Height);
                }
            }
        }
    }
}
