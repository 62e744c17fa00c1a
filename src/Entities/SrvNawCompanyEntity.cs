/*
 * Exposes one record of the company table as typed properties over EntityBase, in the same way as
 * SrvNawAddressEntity. Getters read through GetValue<T> and setters write through the base
 * indexer, both keyed by the matching SrvNawCompanyFields descriptor.
 */
using System;
using QuaraNo.NawHelper.Entities;

namespace QuaraNo.NawHelper.Entities
{
  public class SrvNawCompanyEntity : QuaraNo.Orm.Entities.EntityBase
  {
    /// <summary>
    /// Binds each instance to the table descriptor from SrvNawCompanyFields; no other state is set
    /// up here.
    /// </summary>
    public SrvNawCompanyEntity() : base(QuaraNo.NawHelper.Entities.SrvNawCompanyFields.Table) { }

    #region Properties

		public uint Id { get { return GetValue<uint>(QuaraNo.NawHelper.Entities.SrvNawCompanyFields.Id.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawCompanyFields.Id.Field] = value; } }

		public uint? FkSrvNaw { get { return GetValue<uint?>(QuaraNo.NawHelper.Entities.SrvNawCompanyFields.FkSrvNaw.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawCompanyFields.FkSrvNaw.Field] = value; } }

		/// <summary>
		/// FkSrvNawCompany is a nullable uint beside FkSrvNaw; both are plain values, and no
		/// related entity is loaded through them.
		/// </summary>
		public uint? FkSrvNawCompany { get { return GetValue<uint?>(QuaraNo.NawHelper.Entities.SrvNawCompanyFields.FkSrvNawCompany.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawCompanyFields.FkSrvNawCompany.Field] = value; } }

		/// <summary>
		/// Role is held as free text, unlike the uint? FkRole of SrvNawAddressEntity.
		/// </summary>
		public string Role { get { return GetValue<string>(QuaraNo.NawHelper.Entities.SrvNawCompanyFields.Role.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawCompanyFields.Role.Field] = value; } }

		public uint? FkPreferredEmail { get { return GetValue<uint?>(QuaraNo.NawHelper.Entities.SrvNawCompanyFields.FkPreferredEmail.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawCompanyFields.FkPreferredEmail.Field] = value; } }

		public uint? FkPreferredPhone { get { return GetValue<uint?>(QuaraNo.NawHelper.Entities.SrvNawCompanyFields.FkPreferredPhone.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawCompanyFields.FkPreferredPhone.Field] = value; } }

		/// <summary>
		/// DateStart and DateEnd are independent nullable values; this class does not check that
		/// one precedes the other.
		/// </summary>
		public DateTime? DateStart { get { return GetValue<DateTime?>(QuaraNo.NawHelper.Entities.SrvNawCompanyFields.DateStart.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawCompanyFields.DateStart.Field] = value; } }

		public DateTime? DateEnd { get { return GetValue<DateTime?>(QuaraNo.NawHelper.Entities.SrvNawCompanyFields.DateEnd.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawCompanyFields.DateEnd.Field] = value; } }



    #endregion
  }
}
