// Replacement of part of the maker's framework (QuaraNo.Cms.Messaging): an opened message thread.
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Messaging.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Messaging;

/// <summary>A thread opened on a connection, to which events are added on behalf of an account.</summary>
public class MessageThreadContext : IDisposable
{
    /// <summary>The thread; new and unsaved until the first event (or the caller) saves it.</summary>
    public MsgThreadEntity msgThread;

    /// <summary>The connection the thread was opened on.</summary>
    public EntityHelper entityHelper;

    internal bool OwnsHelper;

    /// <summary>The author of the events added through this context.</summary>
    public iAccountModel Account { get; internal set; }

    /// <summary>The fk_thread_event column of each registered event type.</summary>
    public IReadOnlyDictionary<Type, EntityField> EventColumns { get; internal set; }

    /// <summary>Saves the thread (stamped with the author and time) and one msg_thread_event row plus the typed row per event.</summary>
    public void AddEvent(List<ThreadEventEntity> events)
    {
        EntityField[] columns = events.Select(e => EventColumns.TryGetValue(e.GetType(), out EntityField column) ? column
            : throw new InvalidOperationException($"Thread event type {e.GetType().Name} is not registered")).ToArray();
        DateTime now = DateTime.Now;
        msgThread.ModifiedBy = Account?.Id;
        msgThread.ModifiedOn = now;
        msgThread.Save(entityHelper);
        for (int i = 0; i < events.Count; i++)
        {
            MsgThreadEventEntity row = new() { FkThread = msgThread.Id, EventType = events[i].GetType().Name, FkAccount = Account?.Id, DateCreated = now };
            row.Save(entityHelper);
            EntityBase entity = (EntityBase)events[i];
            entity[columns[i].Field] = row.Id;
            entity.Save(entityHelper);
        }
    }

    /// <summary>Begins a transaction on the context's connection.</summary>
    public void SetTransaction() => entityHelper.Transaction();

    /// <summary>Commits the transaction on the context's connection.</summary>
    public void Commit() => entityHelper.Commit();

    /// <summary>Closes the connection when the context opened it itself.</summary>
    public void Dispose()
    {
        if (OwnsHelper) entityHelper?.Dispose();
        entityHelper = null;
    }
}
