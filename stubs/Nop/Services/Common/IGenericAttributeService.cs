// Stand-in for nopCommerce (written from the plug-in's calls): generic attribute service contract.
using Nop.Core;

namespace Nop.Services.Common;

/// <summary>
/// Extra key/value data attached to any entity (KeyGroup = the entity's type name).
/// </summary>
public partial interface IGenericAttributeService
{
    Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);

    Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
}
