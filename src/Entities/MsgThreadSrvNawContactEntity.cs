/*
 * Maps one row of the MsgThreadSrvNawContactFields table to typed properties so a contact event
 * can hang off a message thread. Every property reads its column through GetValue and writes
 * through the base indexer keyed by the field descriptor, so the base entity holds all values.
 */
using QuaraNo.Cms.Messaging.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper.Entities
{
    public class MsgThreadSrvNawContactEntity : EntityBase, ThreadEventEntity
    {
        /// <summary>
        /// Binds the entity to its table descriptor; all properties below are columns of that
        /// table.
        /// </summary>
        public MsgThreadSrvNawContactEntity() : base(MsgThreadSrvNawContactFields.Table)
        {
        }

        public uint Id { get => GetValue<uint>(MsgThreadSrvNawContactFields.Id.Field); set => this[MsgThreadSrvNawContactFields.Id.Field] = value; }
        /// <summary>
        /// Nullable link to the thread event; NawMessageThreadService registers this entity by this
        /// column.
        /// </summary>
        public uint? FkThreadEvent { get => GetValue<uint?>(MsgThreadSrvNawContactFields.FkThreadEvent.Field); set => this[MsgThreadSrvNawContactFields.FkThreadEvent.Field] = value; }
        public MsgThreadSrvNawContactContactType? ContactType { get => GetValue<MsgThreadSrvNawContactContactType?>(MsgThreadSrvNawContactFields.ContactType.Field); set => this[MsgThreadSrvNawContactFields.ContactType.Field] = value; }
        public string Msgid { get => GetValue<string>(MsgThreadSrvNawContactFields.Msgid.Field); set => this[MsgThreadSrvNawContactFields.Msgid.Field] = value; }
        public string Subject { get => GetValue<string>(MsgThreadSrvNawContactFields.Subject.Field); set => this[MsgThreadSrvNawContactFields.Subject.Field] = value; }
        public string Address { get => GetValue<string>(MsgThreadSrvNawContactFields.Address.Field); set => this[MsgThreadSrvNawContactFields.Address.Field] = value; }
        public MsgThreadSrvNawContactState? State { get => GetValue<MsgThreadSrvNawContactState?>(MsgThreadSrvNawContactFields.State.Field); set => this[MsgThreadSrvNawContactFields.State.Field] = value; }
    }
}
