// Replacement of part of the maker's framework (QuaraNo.Cms): the request context.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using QuaraNo.Cms.Common;

namespace QuaraNo.Cms;

/// <summary>A request: its services and the logged-in account (null for system or background work).</summary>
public class CmsRequestContext
{
    private readonly IServiceProvider _services;

    public CmsRequestContext(IServiceProvider services, iAccountModel account = null)
    {
        _services = services;
        Account = account;
    }

    public iAccountModel Account { get; }

    /// <summary>A service from the request's provider; throws when it isn't registered.</summary>
    public T GetService<T>() => _services.GetRequiredService<T>();

    /// <summary>The localizer for resource marker type T.</summary>
    public IStringLocalizer<T> StringLocalizer<T>() => _services.GetRequiredService<IStringLocalizer<T>>();
}
