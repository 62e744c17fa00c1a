/*
 * Sets up message threads whose origin is a naw record, keyed by SrvNawFields.Id. The constructor
 * registers the thread-event entity types, then sets public default access, origin creation on a
 * new thread, no lock on a new thread and the session's system account as privileged account. Each
 * GetThread overload resolves a thread through the stored origin field, optionally for one naw id
 * or on a caller's EntityHelper.
 */
using QuaraNo.Cms.Session;
using QuaraNo.Cms.Messaging;
using QuaraNo.Cms.Messaging.Entities;
using QuaraNo.NawHelper.Entities;
using QuaraNo.Orm.Entities;
using QuaraNo.Cms.Common;

namespace QuaraNo.NawHelper.Thread
{
    public class NawMessageThreadService : MessageThreadFactoryBase<NawMessageThreadContext>
    {
        public readonly ISessionHelper SessionHelper;
        /// <summary>
        /// Set in RegisterEventEntities and read by Origin and every GetThread overload; an
        /// override that skips the assignment leaves it null.
        /// </summary>
        private iEntityField OriginField;

        public NawMessageThreadService(ISessionHelper sessionHelper)
        {
            SessionHelper = sessionHelper;
            RegisterEventEntities();
            DefaultValueThreadAccess = MsgThreadAccess.Public;
            CreateOriginOnNewThread = true;
            RequiresLockOnNewThread = false;
            PrivilegedAccount = sessionHelper.SessionProvider.SystemAccount;
        }

        protected virtual void RegisterEventEntities()
        {
            // Assigns the origin field inside the validation call, so it is stored before the
            // event types are registered.
            ValidateOrigin(OriginField = SrvNawFields.Id);

            Register<MsgThreadMessageEntity>(MsgThreadMessageFields.FkThreadEvent);
            Register<MsgThreadSrvNawLeadEntity>(MsgThreadSrvNawLeadFields.FkThreadEvent);
            Register<MsgThreadSrvNawMergedEntity>(MsgThreadSrvNawMergedFields.FkThreadEvent);
            Register<MsgThreadSrvNawEntity>(MsgThreadSrvNawFields.FkThreadEvent);
            Register<MsgThreadSrvNawFollowupEntity>(MsgThreadSrvNawFollowupFields.FkThreadEvent);
            Register<MsgThreadSrvNawContactEntity>(MsgThreadSrvNawContactFields.FkThreadEvent);
            Register<MsgThreadSrvNawRelatedEntity>(MsgThreadSrvNawRelatedFields.FkThreadEvent);
        }

        public virtual MsgThreadOriginEntity Origin
        {
            get
            {
                return GetOriginByField(OriginField);
            }
        }

        public virtual NawMessageThreadContext GetThread(iAccountModel account)
        {
            return GetThreadByOrigin(OriginField, account);
        }

        public virtual NawMessageThreadContext GetThread(iAccountModel account, uint? fkNaw)
        {
            return GetThreadByOrigin(OriginField, account, fkNaw);
        }

        public virtual NawMessageThreadContext GetThread(EntityHelper entityHelper, iAccountModel account, uint? fkNaw)
        {
            return GetThreadByOriginWithExistingHelper(entityHelper, OriginField, account, fkNaw);
        }

        /// <summary>
        /// Same call as the EntityHelper overload of GetThread, but not virtual, so subclasses
        /// cannot change it.
        /// </summary>
        public NawMessageThreadContext GetThreadByOriginWithExistingHelper(EntityHelper entityHelper, iAccountModel account, uint? fkNaw)
        {
            return GetThreadByOriginWithExistingHelper(entityHelper, OriginField, account, fkNaw);
        }
    }
}
