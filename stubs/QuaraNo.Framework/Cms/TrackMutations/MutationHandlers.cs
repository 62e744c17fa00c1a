// Replacement of part of the maker's framework (QuaraNo.Cms.TrackMutations): mutation handlers and the processor that feeds them.
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Session;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.TrackMutations;

/// <summary>A handler that logs mutations of its records and later handles them.</summary>
public interface IMutationHandlerItem
{
    uint? FkSource { get; }

    void AddMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkMutation, TypeOfMutation type);

    bool HandleMutation(CmsRequestContext requestContext, TrackMutationModel mutation);

    bool RecreateFull(CmsRequestContext requestContext);
}

/// <summary>Wakes the mutation processor.</summary>
public interface IMutationHandlerWaitHandler
{
    void Set();
}

/// <summary>Base handler: logs under a source named after the handler's class.</summary>
public abstract class DefaultMutationHandler<T> : IMutationHandlerItem
{
    private uint? _fkSource;

    protected readonly MutationLoggerHelper LoggerHelper;
    protected readonly IServiceScopeFactory ServiceScopeFactory;

    protected DefaultMutationHandler(MutationLoggerHelper loggerHelper, IServiceScopeFactory serviceScopeFactory)
    {
        LoggerHelper = loggerHelper;
        ServiceScopeFactory = serviceScopeFactory;
    }

    /// <summary>The source id of this handler's class name, without the generic arity suffix.</summary>
    public uint? FkSource => _fkSource ??= LoggerHelper.GetSourceId(GetType().Name.Split('`')[0]);

    public void AddMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkMutation, TypeOfMutation type)
    {
        LoggerHelper.Log(entityHelper, FkSource.Value, fkMutation, type);
    }

    public virtual bool HandleMutation(CmsRequestContext requestContext, TrackMutationModel mutation) => false;

    public virtual bool RecreateFull(CmsRequestContext requestContext) => false;
}

/// <summary>Runs the pending mutations through the registered handlers, synchronously, when Set.</summary>
public class MutationProcessor : IMutationHandlerWaitHandler
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly MutationLoggerHelper _loggerHelper;
    private readonly ISessionHelper _sessionHelper;
    private int _running;

    public MutationProcessor(IServiceScopeFactory scopeFactory, MutationLoggerHelper loggerHelper, ISessionHelper sessionHelper)
    {
        _scopeFactory = scopeFactory;
        _loggerHelper = loggerHelper;
        _sessionHelper = sessionHelper;
    }

    /// <summary>Offers each pending mutation to the handlers until one takes it, and marks it handled; returns at once while already running.</summary>
    public void Set()
    {
        if (Interlocked.Exchange(ref _running, 1) == 1) return;
        try
        {
            using IServiceScope scope = _scopeFactory.CreateScope();
            CmsRequestContext requestContext = new(scope.ServiceProvider, _sessionHelper.SessionProvider.SystemAccount);
            List<IMutationHandlerItem> handlers = scope.ServiceProvider.GetServices<IMutationHandlerItem>().ToList();
            foreach (TrackMutationModel mutation in _loggerHelper.Pending())
            {
                _ = handlers.Any(h => h.HandleMutation(requestContext, mutation));
                _loggerHelper.MarkHandled(mutation.Id.Value);
            }
        }
        finally
        {
            Volatile.Write(ref _running, 0);
        }
    }
}
