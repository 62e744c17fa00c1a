// Replacement of part of the maker's framework (QuaraNo.Cms.TrackMutations): writes and reads the mutation log.
using System.Collections.Concurrent;
using QuaraNo.Cms.Entities;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.TrackMutations;

/// <summary>A logged mutation as offered to the handlers.</summary>
public class TrackMutationModel
{
    public uint? Id { get; set; }

    public uint? FkSource { get; set; }

    public TypeOfMutation TypeOfMutation { get; set; }

    public uint? FkMutation { get; set; }
}

/// <summary>The mutation log: sources by name, logged mutations, and their handling.</summary>
public class MutationLoggerHelper
{
    private readonly ConcurrentDictionary<string, uint> _sources = new();

    /// <summary>The id of source <paramref name="name"/>, created when missing.</summary>
    public uint GetSourceId(string name)
    {
        return _sources.GetOrAdd(name, _ =>
        {
            using EntityHelper helper = EntityHelper.Create();
            MutationSourceEntity source = helper.FetchEntity<MutationSourceEntity>(MutationSourceFields.Name == name);
            if (source == null)
            {
                source = new MutationSourceEntity { Name = name };
                source.Save(helper);
            }
            return source.Id;
        });
    }

    /// <summary>Logs a mutation of record <paramref name="fkMutation"/> on the caller's connection.</summary>
    public void Log(EntityHelper entityHelper, uint fkSource, uint fkMutation, TypeOfMutation type)
    {
        new MutationLogEntity { FkSource = fkSource, FkMutation = fkMutation, TypeOfMutation = type, DateLogged = DateTime.Now }.Save(entityHelper);
    }

    /// <summary>The mutations not yet handled, oldest first.</summary>
    public List<TrackMutationModel> Pending()
    {
        using EntityHelper helper = EntityHelper.Create();
        Query query = new Query().SetTable(MutationLogFields.Table).AddCondition(MutationLogFields.DateHandled == null).AddOrder(MutationLogFields.Id);
        return helper.FetchCollection<MutationLogEntity>(query)
            .Select(e => new TrackMutationModel { Id = e.Id, FkSource = e.FkSource, TypeOfMutation = e.TypeOfMutation, FkMutation = e.FkMutation }).ToList();
    }

    /// <summary>Stamps mutation <paramref name="id"/> as handled.</summary>
    public void MarkHandled(uint id)
    {
        using EntityHelper helper = EntityHelper.Create();
        helper.UpdateDirect(new MutationLogEntity { DateHandled = DateTime.Now }, MutationLogFields.Id == id);
    }
}
