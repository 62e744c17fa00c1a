// Replacement of part of the maker's framework (QuaraNo.Cms.Session): session services.
using QuaraNo.Cms.Common;

namespace QuaraNo.Cms.Session;

/// <summary>Gives access to the session provider.</summary>
public interface ISessionHelper
{
    ISessionProvider SessionProvider { get; }
}

/// <summary>Session facts such as the system account.</summary>
public interface ISessionProvider
{
    /// <summary>The author of work done without a logged-in user.</summary>
    iAccountModel SystemAccount { get; }
}

/// <summary>Session helper built from the host's setting of the system account.</summary>
public class SessionHelper : ISessionHelper, ISessionProvider
{
    public SessionHelper(iAccountModel systemAccount)
    {
        SystemAccount = systemAccount;
    }

    public ISessionProvider SessionProvider => this;

    public iAccountModel SystemAccount { get; }
}
