// Files import these namespaces but use no type from them; each needs one type to exist.
// (TalroVia.Views.System must NOT exist: it would capture "System." inside TalroVia.Views.)
namespace TalroVia.Resources
{
    internal static class NamespacePlaceholder { }
}

namespace TalroVia.Lbs.Views
{
    internal static class NamespacePlaceholder { }
}

namespace TalroVia.ServiceRef
{
    internal static class NamespacePlaceholder { }
}

namespace TalroVia.Service.Entity.RRDelivery
{
    internal static class NamespacePlaceholder { }
}

namespace TalroVia.Service.Model
{
    internal static class NamespacePlaceholder { }
}

namespace TalroVia.Common
{
    internal static class NamespacePlaceholder { }
}

namespace TalroVia.Repositorys
{
    internal static class NamespacePlaceholder { }
}

// Imported by the Android head (MainActivity)
namespace TalroVia.Models.Wallet
{
    internal static class NamespacePlaceholder { }
}

namespace TalroVia.Models.Shop
{
    internal static class NamespacePlaceholder { }
}

namespace TalroVia.Models.Logistics
{
    internal static class NamespacePlaceholder { }
}
