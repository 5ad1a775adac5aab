// Stand-in for nopCommerce (written from the plug-in's calls): entity repository over the data provider.
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Data;

/// <summary>
/// Reads and writes one entity table through the data provider.
/// </summary>
public partial class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
{
    #region Fields

    private static readonly System.Reflection.PropertyInfo _deletedProperty =
        typeof(TEntity).GetProperty("Deleted") is { PropertyType: var type } property && type == typeof(bool) ? property : null;

    private readonly INopDataProvider _dataProvider;

    #endregion

    #region Ctor

    public EntityRepository(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    #endregion

    #region Methods

    public IQueryable<TEntity> Table => _dataProvider.GetTable<TEntity>();

    public Task<TEntity> GetByIdAsync(int? id, bool includeDeleted = true)
    {
        if (!id.HasValue || id.Value == 0)
            return Task.FromResult<TEntity>(null);

        var entity = Table.FirstOrDefault(e => e.Id == id.Value);

        if (entity != null && !includeDeleted && _deletedProperty?.GetValue(entity) is true)
            entity = null;

        return Task.FromResult(entity);
    }

    /// <summary>
    /// publishEvent is ignored here and in the other writes; nopCommerce publishes an entity
    /// inserted, updated or deleted event when it is true.
    /// </summary>
    public Task InsertAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        return _dataProvider.InsertEntitiesAsync(new[] { entity });
    }

    public Task InsertAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);

        return _dataProvider.InsertEntitiesAsync(entities);
    }

    public Task UpdateAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        return _dataProvider.UpdateEntitiesAsync(new[] { entity });
    }

    public Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);

        return _dataProvider.UpdateEntitiesAsync(entities);
    }

    public Task DeleteAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        var id = entity.Id;

        // Always deletes the row; nopCommerce instead sets Deleted on soft-deletable entities and
        // updates them.
        return _dataProvider.DeleteEntitiesAsync<TEntity>(e => e.Id == id);
    }

    public Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);

        return _dataProvider.DeleteEntitiesAsync(predicate);
    }

    #endregion
}
