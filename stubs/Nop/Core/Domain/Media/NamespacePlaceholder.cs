// Stand-in for nopCommerce (written from the plug-in's calls): the plug-in imports this namespace but uses nothing from it.
namespace Nop.Core.Domain.Media;

internal static class NamespacePlaceholder
{
}
