// Stand-in for the maker's common library (NationalInstruments.Common): the TDMS code imports these
// namespaces but calls nothing in them; a namespace exists for the compiler only once it holds a type.
namespace NationalInstruments.Common
{
    internal static class NamespaceMarker
    {
    }
}

namespace NationalInstruments.Common.Internal
{
    internal static class NamespaceMarker
    {
    }
}

namespace NationalInstruments.Collections
{
    internal static class NamespaceMarker
    {
    }
}
