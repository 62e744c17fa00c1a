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
		/// Property 'FkSession'
		/// </summary>
		public uint? FkSession
		{
			get { return GetValue<uint?>(SrvNawLeadsFields.FkSession.Field); }
			set { base[SrvNawLeadsFields.FkSession.Field] = value; }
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
		/// Property 'FkNawCompany'
		/// </summary>
		public uint? FkNawCompany
		{
			get { return GetValue<uint?>(SrvNawLeadsFields.FkNawCompany.Field); }
			set { base[SrvNawLeadsFields.FkNawCompany.Field] = value; }
		}

		/// <summary>
		/// Property 'Company'
		/// </summary>
		public string Company
		{
			get { return GetValue<string>(SrvNawLeadsFields.Company.Field); }
			set { base[SrvNawLeadsFields.Company.Field] = value; }
		}

		/// <summary>
		/// Property 'Name'
		/// </summary>
		public string Name
		{
			get { return GetValue<string>(SrvNawLeadsFields.Name.Field); }
			set { base[SrvNawLeadsFields.Name.Field] = value; }
		}

		/// <summary>
		/// Property 'Email'
		/// </summary>
		public string Email
		{
			get { return GetValue<string>(SrvNawLeadsFields.Email.Field); }
			set { base[SrvNawLeadsFields.Email.Field] = value; }
		}

		/// <summary>
		/// Property 'Phone'
		/// </summary>
		public string Phone
		{
			get { return GetValue<string>(SrvNawLeadsFields.Phone.Field); }
			set { base[SrvNawLeadsFields.Phone.Field] = value; }
		}

		/// <summary>
		/// Property 'Newsletter'
		/// </summary>
		public bool? Newsletter
		{
			get { return GetValue<bool?>(SrvNawLeadsFields.Newsletter.Field); }
			set { base[SrvNawLeadsFields.Newsletter.Field] = value; }
		}

		/// <summary>
		/// Property 'Deleted'
		/// </summary>
		public bool? Deleted
		{
			get { return GetValue<bool?>(SrvNawLeadsFields.Deleted.Field); }
			set { base[SrvNawLeadsFields.Deleted.Field] = value; }
		}

		/// <summary>
		/// Property 'DateCreated'
		/// </summary>
		public DateTime? DateCreated
		{
			get { return GetValue<DateTime?>(SrvNawLeadsFields.DateCreated.Field); }
			set { base[SrvNawLeadsFields.DateCreated.Field] = value; }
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
