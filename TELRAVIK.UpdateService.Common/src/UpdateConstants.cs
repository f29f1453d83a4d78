namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Product codes that name the update service's own catalog entries (updateProductCode in a
    /// catalog). The values are this build's own choice.
    /// </summary>
    public static class UpdateConstants
    {
        /// <summary>The update service itself.</summary>
        public static readonly AstGuid UpdateServiceUpc = new AstGuid("{5D0F3C44-7C1B-4E7C-9B0E-1A6E2B7F0001}");

        /// <summary>The launch-conditions package.</summary>
        public static readonly AstGuid LaunchConditionsUpc = new AstGuid("{5D0F3C44-7C1B-4E7C-9B0E-1A6E2B7F0002}");

        /// <summary>The entry that forces the "updates available" toast.</summary>
        public static readonly AstGuid ForceToastUpc = new AstGuid("{5D0F3C44-7C1B-4E7C-9B0E-1A6E2B7F0003}");

        /// <summary>A target that applies to every system (no installed product needed).</summary>
        public static readonly AstGuid UniversalQueryUpc = new AstGuid("{5D0F3C44-7C1B-4E7C-9B0E-1A6E2B7F0004}");
    }

    /// <summary>
    /// Engine components when no plugin supplies any: no forced toast.
    /// </summary>
    public sealed class EmptyEngineComponents : IEngineComponents
    {
        public static readonly EmptyEngineComponents Instance = new EmptyEngineComponents();

        private EmptyEngineComponents()
        {
        }

        public ForceToastInfo ForceToastInfo => ForceToastInfo.None;
    }
}
