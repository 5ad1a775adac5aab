// Stand-in for nopCommerce (written from the plug-in's calls): namespaces the plug-in imports but takes nothing from.
namespace Nop.Web.Framework.Controllers
{
    internal static class NamespacePlaceholder;
}

namespace Nop.Web.Framework.Factories
{
    internal static class NamespacePlaceholder;
}

namespace Nop.Web.Framework.Models.DataTables
{
    internal static class NamespacePlaceholder;
}

namespace Nop.Web.Areas.Admin.Models.Localization
{
    internal static class NamespacePlaceholder;
}

namespace Nop.Web.Models.Catalog
{
    internal static class NamespacePlaceholder;
}

namespace Nop.Web.Models.Media
{
    internal static class NamespacePlaceholder;
}
