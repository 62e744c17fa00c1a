/*
 * Keeps the Lucene index for T in step with tracked mutations from one source. HandleMutation
 * drops other sources, sends create, insert, update and merge to HandleNawMutation, and removes
 * deletes by key. HandleNawMutation loads the record through INawHelper and adds or updates it, or
 * removes it when it is gone, has a PkHistory or is inactive. RecreateFull rebuilds the whole
 * index from all active records inside the shared lock.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Security.Principal;
using QuaraNo.Cms;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Lucene;
using QuaraNo.Cms.Session;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Common.Threading;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper;

/// <summary>
/// Handler that rebuilds Lucene index of naw entities on track mutation
/// </summary>
public class NawMutationHandler<T> : DefaultMutationHandler<T>, INawMutationHandler<T> where T : class, INawModel, new()
{
    /// <summary>
    /// Shared by every RecreateFull call on this instance; each rebuild runs inside its Execute.
    /// </summary>
    private Interlocker _recreateLock = new Interlocker();

    public readonly LuceneHelper LuceneHelper;

    public NawMutationHandler(MutationLoggerHelper loggerHelper, LuceneHelper luceneHelper, IServiceScopeFactory serviceScopeFactory) : base(loggerHelper, serviceScopeFactory)
    {
        LuceneHelper = luceneHelper;
    }

    public override bool HandleMutation(CmsRequestContext requestContext, TrackMutationModel mutation)
    {
        if (mutation.FkSource != FkSource)
            return false;

        switch (mutation.TypeOfMutation)
        {
            case TypeOfMutation.Create:
            case TypeOfMutation.Insert:
            case TypeOfMutation.Update:
            case TypeOfMutation.Merge:
                // Assumes FkMutation has a value on create, insert, update and merge. A null value
                // makes Value throw. A merged-away record has a PkHistory and leaves the index.
                return HandleNawMutation(requestContext, mutation.FkMutation.Value);
            // Removes by key without loading the record.
            case TypeOfMutation.Delete:
                DeleteNaw(mutation.FkMutation.Value);
                return true;
            default:
                return false;
        }
    }

    public virtual bool HandleNawMutation(CmsRequestContext requestContext, uint fkNaw)
    {
        using (var entityHelper = EntityHelper.Create())
            return HandleNawMutation(requestContext, entityHelper, fkNaw);
    }

    /// <summary>
    /// Returns true in every branch. Example: id 42 loaded with PkHistory set is removed via the
    /// loaded model; id 42 not found is removed via a new T carrying only Id 42.
    /// </summary>
    public virtual bool HandleNawMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkNaw)
    {
        var naw = (T)requestContext.GetService<INawHelper>().GetDetailsSearch(entityHelper, fkNaw);
        if (naw != null && null == naw.PkHistory)
        {
            HandleNaw(naw);
        }
        else
        {
            if (naw != null)
                DeleteNaw(naw);
            else
                DeleteNaw(fkNaw);
        }
        return true;
    }

    public LuceneModelIndexer<T> LuceneIndexer
    {
        get
        {
            // Fetched from LuceneHelper on each access, not cached.
            return LuceneHelper.Get<T>();
        }
    }

    public List<T> ReadIndex()
    {
        var indexer = LuceneIndexer;
        return indexer.ReadIndex();
    }

    public override bool RecreateFull(CmsRequestContext requestContext)
    {
        _recreateLock.Execute(() =>
        {
            var toIndex = requestContext.GetService<INawHelper>().GetAllActiveForIndexing().Cast<T>().ToList();
            LuceneIndexer.CreateIndex(toIndex);
            requestContext.GetService<Cms.Logging.ApplicationLogging>().Log(LoggerKey, $"Recreated index with {toIndex.Count} records");
        });
        return true;
    }

    /// <summary>
    /// Builds a fresh T with only Id set so a record can be removed without loading it.
    /// </summary>
    public void DeleteNaw(uint fkNaw)
    {
        LuceneIndexer.DeleteFromIndex( new T() {  Id = fkNaw }); 
    }

    public void DeleteNaw(T naw)
    {
        LuceneIndexer.DeleteFromIndex(naw); 
    }

    /// <summary>
    /// A null Inactive counts as active, since GetValueOrDefault yields false.
    /// </summary>
    public void HandleNaw(T naw)
    {
        if (naw.Inactive.GetValueOrDefault())
        {
            DeleteNaw(naw);
        }
        else
        {
            LuceneIndexer.AddOrUpdateDocument(naw);
        }
    }

    /// <summary>
    /// Key under which RecreateFull logs its record count.
    /// </summary>
    public const string LoggerKey = "NawMutationHandler";
}
