// Replacement of part of the maker's framework (QuaraNo.Cms.Messaging): finds or starts the thread of a record.
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Messaging.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Messaging;

/// <summary>Opens threads that hang on the primary key of one table, and knows the event types that can be added to them.</summary>
public abstract class MessageThreadFactoryBase<TContext> where TContext : MessageThreadContext, new()
{
    private readonly Dictionary<Type, EntityField> _eventColumns = new();

    /// <summary>The access of a new thread.</summary>
    public MsgThreadAccess DefaultValueThreadAccess { get; set; }

    /// <summary>Creates the origin row when it is missing.</summary>
    public bool CreateOriginOnNewThread { get; set; }

    public bool RequiresLockOnNewThread { get; set; }

    public iAccountModel PrivilegedAccount { get; set; }

    /// <summary>Throws ArgumentException unless the field is the primary key of its table.</summary>
    public void ValidateOrigin(iEntityField field) => Meta(field);

    /// <summary>Remembers the fk_thread_event column of event type <typeparamref name="TEvent"/>.</summary>
    public void Register<TEvent>(EntityField fkThreadEvent) where TEvent : EntityBase, ThreadEventEntity
    {
        _eventColumns[typeof(TEvent)] = fkThreadEvent;
    }

    /// <summary>The origin row of the field's table and column, on a connection of its own.</summary>
    public MsgThreadOriginEntity GetOriginByField(iEntityField field)
    {
        using EntityHelper helper = EntityHelper.Create();
        return GetOriginByField(helper, field);
    }

    public TContext GetThreadByOrigin(iEntityField field, iAccountModel account) => GetThreadByOrigin(field, account, null);

    /// <summary>The thread of record <paramref name="originId"/>, on a connection that the context closes on Dispose.</summary>
    public TContext GetThreadByOrigin(iEntityField field, iAccountModel account, uint? originId)
    {
        EntityHelper helper = EntityHelper.Create();
        try
        {
            TContext context = GetThreadByOriginWithExistingHelper(helper, field, account, originId);
            context.OwnsHelper = true;
            return context;
        }
        catch
        {
            helper.Dispose();
            throw;
        }
    }

    /// <summary>The existing thread of record <paramref name="originId"/>, or a new unsaved one bound to it, on the caller's connection.</summary>
    public TContext GetThreadByOriginWithExistingHelper(EntityHelper entityHelper, iEntityField field, iAccountModel account, uint? originId)
    {
        MsgThreadOriginEntity origin = GetOriginByField(entityHelper, field)
            ?? throw new InvalidOperationException($"No thread origin for {Meta(field)}");
        MsgThreadEntity thread = originId == null ? null
            : entityHelper.FetchEntity<MsgThreadEntity>(MsgThreadFields.FkOrigin == origin.Id & MsgThreadFields.FkOriginId == originId);
        thread ??= new MsgThreadEntity { FkOrigin = origin.Id, FkOriginId = originId, Access = DefaultValueThreadAccess };
        return new TContext { msgThread = thread, entityHelper = entityHelper, Account = account, EventColumns = _eventColumns };
    }

    private MsgThreadOriginEntity GetOriginByField(EntityHelper helper, iEntityField field)
    {
        MetaDataField meta = Meta(field);
        MsgThreadOriginEntity origin = helper.FetchEntity<MsgThreadOriginEntity>(MsgThreadOriginFields.TableName == meta.Table.Name & MsgThreadOriginFields.FieldName == meta.Name);
        if (origin == null && CreateOriginOnNewThread)
        {
            origin = new MsgThreadOriginEntity { TableName = meta.Table.Name, FieldName = meta.Name };
            origin.Save(helper);
        }
        return origin;
    }

    private static MetaDataField Meta(iEntityField field)
    {
        return field is EntityField { Field: MetaDataField meta } && meta.PrimaryKey ? meta
            : throw new ArgumentException("A thread origin must be the primary key field of its table", nameof(field));
    }
}
