using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Internal;

namespace NationalInstruments.Controls.Design.Model
{
    /// <summary>
    /// Resolves type names of the design model into types.
    /// </summary>
    internal interface IModelService
    {
        Type ResolveType(EditingContext context, TypeIdentifier typeIdentifier);
    }

    /// <summary>
    /// Resolves through the designer's model factory.
    /// </summary>
    internal sealed class ModelFactoryModelService : IModelService
    {
        public static readonly ModelFactoryModelService Instance = new ModelFactoryModelService();

        public Type ResolveType(EditingContext context, TypeIdentifier typeIdentifier)
        {
            return ModelFactory.ResolveType(context, typeIdentifier);
        }
    }

    internal static class ModelItemExtensions
    {
        /// <summary>
        /// True when the item's type is, or derives from, a closed form of the named generic type definition.
        /// </summary>
        public static bool IsItemOfGenericType(this ModelItem item, IModelService service, TypeIdentifier genericTypeDefinition)
        {
            var definition = service.ResolveType(item.Context, genericTypeDefinition);
            return definition != null && GenericMemberUtility.GetAssignedTypeArguments(definition, item.ItemType).Any();
        }

        /// <summary>
        /// The first of baseName1, baseName2, … that no item under <paramref name="root"/> is named.
        /// </summary>
        public static string GetUniqueName(this ModelItem root, string baseName)
        {
            var names = new HashSet<string>(StringComparer.Ordinal);
            CollectNames(root, names);
            int number = 1;
            while (names.Contains(baseName + number))
            {
                number++;
            }
            return baseName + number;
        }

        private static void CollectNames(ModelItem item, HashSet<string> names)
        {
            if (item.Name != null)
            {
                names.Add(item.Name);
            }
            foreach (var property in item.Properties)
            {
                foreach (var child in property.Collection.Concat(property.Value == null ? new ModelItem[0] : new[] { property.Value }))
                {
                    CollectNames(child, names);
                }
            }
        }
    }

    internal static class ModelPropertyExtensions
    {
        /// <summary>
        /// The first type argument by which <paramref name="type"/> closes the named generic type definition,
        /// or null.
        /// </summary>
        public static Type GetGenericTypeArgumentAssignment(TypeIdentifier genericTypeDefinition, Type type, IModelService service, EditingContext context)
        {
            var definition = service.ResolveType(context, genericTypeDefinition);
            return definition == null ? null : GenericMemberUtility.GetAssignedTypeArguments(definition, type).FirstOrDefault()?.Assignments[0];
        }
    }
}
