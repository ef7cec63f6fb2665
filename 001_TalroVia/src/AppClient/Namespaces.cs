// Files import these namespaces but use no type from them; each needs one type to exist.
namespace AppClient.Exceptions
{
    internal static class NamespacePlaceholder { }
}

namespace AppClient.Types
{
    internal static class NamespacePlaceholder { }
}

namespace AppClient.Extends
{
    internal static class NamespacePlaceholder { }
}
