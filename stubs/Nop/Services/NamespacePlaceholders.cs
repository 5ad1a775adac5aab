// Stand-in for nopCommerce (written from the plug-in's calls): namespaces the plug-in imports but takes nothing from.
namespace Nop.Services.Attributes
{
    internal static class NamespacePlaceholder;
}

namespace Nop.Services.Media
{
    internal static class NamespacePlaceholder;
}

namespace Nop.Services.Seo
{
    internal static class NamespacePlaceholder;
}

namespace Nop.Services.Tax
{
    internal static class NamespacePlaceholder;
}

namespace Nop.Services.Vendors
{
    internal static class NamespacePlaceholder;
}

namespace Nop.Services.Shipping.Date
{
    internal static class NamespacePlaceholder;
}
