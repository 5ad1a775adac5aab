// Stand-in for nopCommerce (written from the plug-in's calls): data provider.
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Data;

/// <summary>
/// Access to the store's database.
/// </summary>
public partial interface INopDataProvider
{
    /// <summary>
    /// Gets the entity table as a query.
    /// </summary>
    IQueryable<TEntity> GetTable<TEntity>() where TEntity : BaseEntity;

    /// <summary>
    /// Inserts many entities at once (their Ids are not read back).
    /// </summary>
    void BulkInsertEntities<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity;

    /// <summary>
    /// Inserts the entities in one transaction and sets their Ids.
    /// </summary>
    Task InsertEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity;

    /// <summary>
    /// Updates the entities (by Id) in one transaction.
    /// </summary>
    Task UpdateEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity;

    /// <summary>
    /// Deletes the entities matching the predicate; returns how many were deleted.
    /// </summary>
    Task<int> DeleteEntitiesAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : BaseEntity;
}
