// Stand-in for nopCommerce (written from the plug-in's calls): entity repository.
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Data;

/// <summary>
/// Reads and writes one entity table.
/// </summary>
public partial interface IRepository<TEntity> where TEntity : BaseEntity
{
    /// <summary>
    /// Gets the table as a query.
    /// </summary>
    IQueryable<TEntity> Table { get; }

    /// <summary>
    /// Gets an entity by id (null when missing, or when soft-deleted and includeDeleted is false).
    /// </summary>
    Task<TEntity> GetByIdAsync(int? id, bool includeDeleted = true);

    /// <summary>
    /// Inserts the entity and sets its Id (publishEvent: no entity events are published by this host).
    /// </summary>
    Task InsertAsync(TEntity entity, bool publishEvent = true);

    /// <summary>
    /// Inserts the entities in one transaction and sets their Ids.
    /// </summary>
    Task InsertAsync(IList<TEntity> entities, bool publishEvent = true);

    Task UpdateAsync(TEntity entity, bool publishEvent = true);

    Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true);

    Task DeleteAsync(TEntity entity, bool publishEvent = true);

    /// <summary>
    /// Deletes the entities matching the predicate; returns how many were deleted.
    /// </summary>
    Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate);
}
