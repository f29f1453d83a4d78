// Stand-in for the Visual Studio WPF designer host (Microsoft.Windows.Design): the editing context, the
// toolbox attribute and the assembly attribute by which the host finds a design assembly's metadata.
using System;

namespace Microsoft.Windows.Design
{
    /// <summary>The designer's editing session; the plain host keeps no services in it.</summary>
    public class EditingContext
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ToolboxBrowsableAttribute : Attribute
    {
        public static readonly ToolboxBrowsableAttribute Yes = new ToolboxBrowsableAttribute(true);
        public static readonly ToolboxBrowsableAttribute No = new ToolboxBrowsableAttribute(false);

        public ToolboxBrowsableAttribute(bool browsable)
        {
            Browsable = browsable;
        }

        public bool Browsable { get; }
    }

    /// <summary>Names the type (an IProvideAttributeTable) whose table the host reads from this assembly.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ProvideMetadataAttribute : Attribute
    {
        public ProvideMetadataAttribute(Type metadataProviderType)
        {
            MetadataProviderType = metadataProviderType;
        }

        public Type MetadataProviderType { get; }
    }
}

namespace Microsoft.Windows.Design.Features
{
    /// <summary>Names a feature provider (initializer, adorner, menu) the host creates for the attributed type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class FeatureAttribute : Attribute
    {
        public FeatureAttribute(Type featureProviderType)
        {
            FeatureProviderType = featureProviderType;
        }

        public Type FeatureProviderType { get; }

        public override object TypeId => this;
    }

    public abstract class FeatureProvider
    {
    }
}
