// Stand-in for nopCommerce (written from the plug-in's calls): generic attribute service over the GenericAttribute table.
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Services.Configuration;

namespace Nop.Services.Common;

/// <summary>
/// Reads and writes GenericAttribute rows; saving an empty value deletes the row.
/// </summary>
public partial class GenericAttributeService : IGenericAttributeService
{
    #region Fields

    private readonly IRepository<GenericAttribute> _genericAttributeRepository;

    #endregion

    #region Ctor

    public GenericAttributeService(IRepository<GenericAttribute> genericAttributeRepository)
    {
        _genericAttributeRepository = genericAttributeRepository;
    }

    #endregion

    #region Utilities

    private async Task<GenericAttribute> FindAsync(BaseEntity entity, string key, int storeId)
    {
        var keyGroup = entity.GetType().Name;

        // Every call queries the table; nopCommerce reads an entity's attributes through a
        // short-term cache instead.
        return await _genericAttributeRepository.Table
            .Where(attribute => attribute.EntityId == entity.Id && attribute.KeyGroup == keyGroup && attribute.Key == key && attribute.StoreId == storeId)
            .FirstOrDefaultAsync();
    }

    #endregion

    #region Methods

    public virtual async Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
    {
        ArgumentNullException.ThrowIfNull(entity);

        var attribute = await FindAsync(entity, key, storeId);
        if (string.IsNullOrEmpty(attribute?.Value))
            return defaultValue;

        return (TPropType)SettingService.FromText(attribute.Value, typeof(TPropType));
    }

    public virtual async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
    {
        ArgumentNullException.ThrowIfNull(entity);
        ArgumentException.ThrowIfNullOrEmpty(key);

        var text = SettingService.ToText(value, typeof(TPropType));
        var attribute = await FindAsync(entity, key, storeId);

        if (attribute != null && string.IsNullOrWhiteSpace(text))
            await _genericAttributeRepository.DeleteAsync(attribute);
        else if (attribute != null)
        {
            attribute.Value = text;
            attribute.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
            await _genericAttributeRepository.UpdateAsync(attribute);
        }
        else if (!string.IsNullOrWhiteSpace(text))
        {
            await _genericAttributeRepository.InsertAsync(new GenericAttribute
            {
                EntityId = entity.Id,
                KeyGroup = entity.GetType().Name,
                Key = key,
                Value = text,
                StoreId = storeId,
                CreatedOrUpdatedDateUTC = DateTime.UtcNow
            });
        }
    }

    #endregion
}
