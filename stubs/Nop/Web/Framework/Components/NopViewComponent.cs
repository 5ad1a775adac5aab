// Stand-in for nopCommerce (written from the plug-in's calls): base view component.
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework.Components;

/// <summary>
/// Base class of the view components (widgets).
/// </summary>
public abstract class NopViewComponent : ViewComponent
{
}
