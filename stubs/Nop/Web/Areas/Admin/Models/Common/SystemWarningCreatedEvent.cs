// Stand-in for nopCommerce (written from the plug-in's calls): event published when the system warnings are gathered.
namespace Nop.Web.Areas.Admin.Models.Common;

/// <summary>
/// Published while the admin system warnings are gathered, so that consumers can add theirs.
/// </summary>
public class SystemWarningCreatedEvent
{
    public ICollection<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
}
