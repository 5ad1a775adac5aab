// Stand-in for nopCommerce (written from the plug-in's calls): schedule task entity.
namespace Nop.Core.Domain.ScheduleTasks;

/// <summary>
/// A scheduled task (Type = the task class's type name).
/// </summary>
public partial class ScheduleTask : BaseEntity
{
    public string Type { get; set; }
}
