// The views import these namespaces but call nothing in them; a namespace exists for the compiler
// only once it holds a type.
namespace NationalInstruments.Restricted
{
    internal static class NamespaceMarker
    {
    }
}

namespace TELRAVIK.Utility.Presentation
{
    internal static class NamespaceMarker
    {
    }
}

namespace TELRAVIK.UpdateService.SystemInterface
{
    internal static class NamespaceMarker
    {
    }
}
