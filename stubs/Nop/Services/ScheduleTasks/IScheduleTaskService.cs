// Stand-in for nopCommerce (written from the plug-in's calls): schedule task service contract.
using Nop.Core.Domain.ScheduleTasks;

namespace Nop.Services.ScheduleTasks;

/// <summary>
/// Scheduled tasks of the store.
/// </summary>
public partial interface IScheduleTaskService
{
    Task<ScheduleTask> GetTaskByTypeAsync(string type);

    Task DeleteTaskAsync(ScheduleTask task);
}
