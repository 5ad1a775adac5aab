// Stand-in for nopCommerce (written from the plug-in's calls): web helper.
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Core;

/// <summary>
/// Request helpers over the current HTTP request.
/// </summary>
public partial class WebHelper : IWebHelper
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IRepository<Store> _storeRepository;

    public WebHelper(IHttpContextAccessor httpContextAccessor, IRepository<Store> storeRepository)
    {
        _httpContextAccessor = httpContextAccessor;
        _storeRepository = storeRepository;
    }

    /// <summary>
    /// Gets "scheme://host/" of the current request (with its path base), or the first store's Url when there is no request.
    /// </summary>
    public string GetStoreLocation()
    {
        var request = _httpContextAccessor?.HttpContext?.Request;
        var location = request != null
            ? $"{request.Scheme}://{request.Host}{request.PathBase}"
            : _storeRepository.Table.OrderBy(store => store.DisplayOrder).ThenBy(store => store.Id).Select(store => store.Url).FirstOrDefault() ?? string.Empty;

        return location.EndsWith('/') ? location : location + "/";
    }
}
