using System;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper.Entities
{
	/// <summary>
	/// Generated entity of the srv_naw_leads table
	/// </summary>
	public class SrvNawLeadsEntity : EntityBase
	{
		/// <summary>
		/// Create an empty instance
		/// </summary>
		public SrvNawLeadsEntity() : base(SrvNawLeadsFields.Table)
		{
		}

		/// <summary>
		/// Property 'Id'
		/// </summary>
		public uint Id
		{
			get { return GetValue<uint>(SrvNawLeadsFields.Id.Field); }
			set { base[SrvNawLeadsFields.Id.Field] = value; }
		}

		/// <summary>
		/// Property 'FkNaw'
		/// </summary>
		public uint? FkNaw
		{
			get { return GetValue<uint?>(SrvNawLeadsFields.FkNaw.Field); }
			set { base[SrvNawLeadsFields.FkNaw.Field] = value; }
		}

		/// <summary>
		/// Property 'DateModified'
		/// </summary>
		public DateTime? DateModified
		{
			get { return GetValue<DateTime?>(SrvNawLeadsFields.DateModified.Field); }
			set { base[SrvNawLeadsFields.DateModified.Field] = value; }
		}
	}
}
