/*
 * Maps one row linking a message-thread event to related records, such as an organisation, a
 * contact and preferred email and phone, onto typed properties. Each getter reads through the base
 * GetValue<T> and each setter writes through the base indexer, both keyed by a column from
 * MsgThreadSrvNawRelatedFields, so the entity itself holds no backing fields.
 */
using QuaraNo.Orm.Entities;
using QuaraNo.Cms.Messaging.Entities;


namespace QuaraNo.NawHelper.Entities
{
	public class MsgThreadSrvNawRelatedEntity : EntityBase, ThreadEventEntity
	{
		/// <summary>
		/// Passing the Fields table to the base binds this entity to that table, which the column
		/// keys below belong to.
		/// </summary>
		public MsgThreadSrvNawRelatedEntity()
			: base(MsgThreadSrvNawRelatedFields.Table)
		{

		}

		public uint Id
		{
			get
			{
				// Id is read as a non-nullable uint, while every other key column is read as
				// uint?.
				return GetValue<uint>(MsgThreadSrvNawRelatedFields.Id.Field);
			}
				set
			{
				this[MsgThreadSrvNawRelatedFields.Id.Field] = value;
			}
		}

		/// <summary>
		/// The nullable foreign keys let any single link be left unset; assigning null passes null
		/// to the indexer.
		/// </summary>
		public uint? FkThreadEvent
		{
			get
			{
				return GetValue<uint?>(MsgThreadSrvNawRelatedFields.FkThreadEvent.Field);
			}
				set
			{
				this[MsgThreadSrvNawRelatedFields.FkThreadEvent.Field] = value;
			}
		}

		public uint? FkSrvNawRelated
		{
			get
			{
				return GetValue<uint?>(MsgThreadSrvNawRelatedFields.FkSrvNawRelated.Field);
			}
				set
			{
				this[MsgThreadSrvNawRelatedFields.FkSrvNawRelated.Field] = value;
			}
		}

		public uint? FkSrvNawOrganisation
		{
			get
			{
				return GetValue<uint?>(MsgThreadSrvNawRelatedFields.FkSrvNawOrganisation.Field);
			}
				set
			{
				this[MsgThreadSrvNawRelatedFields.FkSrvNawOrganisation.Field] = value;
			}
		}

		public uint? FkSrvNawContact
		{
			get
			{
				return GetValue<uint?>(MsgThreadSrvNawRelatedFields.FkSrvNawContact.Field);
			}
				set
			{
				this[MsgThreadSrvNawRelatedFields.FkSrvNawContact.Field] = value;
			}
		}

		public uint? FkPreferredEmail
		{
			get
			{
				return GetValue<uint?>(MsgThreadSrvNawRelatedFields.FkPreferredEmail.Field);
			}
				set
			{
				this[MsgThreadSrvNawRelatedFields.FkPreferredEmail.Field] = value;
			}
		}

		public uint? FkPreferredPhone
		{
			get
			{
				return GetValue<uint?>(MsgThreadSrvNawRelatedFields.FkPreferredPhone.Field);
			}
				set
			{
				this[MsgThreadSrvNawRelatedFields.FkPreferredPhone.Field] = value;
			}
		}

		public string Description
		{
			get
			{
				return GetValue<string>(MsgThreadSrvNawRelatedFields.Description.Field);
			}
				set
			{
				this[MsgThreadSrvNawRelatedFields.Description.Field] = value;
			}
		}

		/// <summary>
		/// State is read as a nullable enum, so a row can carry no state.
		/// </summary>
		public MsgThreadSrvNawRelatedState? State
		{
			get
			{
				return GetValue<MsgThreadSrvNawRelatedState?>(MsgThreadSrvNawRelatedFields.State.Field);
			}
				set
			{
				this[MsgThreadSrvNawRelatedFields.State.Field] = value;
			}
		}
	}
}
