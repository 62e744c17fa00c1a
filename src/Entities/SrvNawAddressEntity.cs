/*
 * Exposes one record of the address table as typed properties on top of QuaraNo.Orm's EntityBase.
 * Every getter calls the base GetValue<T> with a column descriptor from SrvNawAddressFields. Every
 * setter writes through the base indexer keyed by that same descriptor, so the class declares no
 * fields of its own.
 */
using System;
using QuaraNo.NawHelper.Entities;

namespace QuaraNo.NawHelper.Entities
{
  public class SrvNawAddressEntity : QuaraNo.Orm.Entities.EntityBase
  {
    /// <summary>
    /// Hands the table descriptor to the base class, so every instance is built against the same
    /// table; the constructor takes no values, so properties are filled afterwards through the
    /// setters.
    /// </summary>
    public SrvNawAddressEntity() : base(QuaraNo.NawHelper.Entities.SrvNawAddressFields.Table) { }

    #region Properties

		/// <summary>
		/// Id is the only non-nullable property here; the foreign keys and dates below are nullable
		/// types, so their getters can hand back null.
		/// </summary>
		public uint Id { get { return GetValue<uint>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.Id.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.Id.Field] = value; } }

		/// <summary>
		/// FkSrvNaw is typed int? here, while SrvNawCompanyEntity types its FkSrvNaw as uint?, so a
		/// value moved between the two needs a conversion.
		/// </summary>
		public int? FkSrvNaw { get { return GetValue<int?>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.FkSrvNaw.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.FkSrvNaw.Field] = value; } }

		public uint? FkRole { get { return GetValue<uint?>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.FkRole.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.FkRole.Field] = value; } }

		public uint? FkSource { get { return GetValue<uint?>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.FkSource.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.FkSource.Field] = value; } }

		/// <summary>
		/// The string properties from Address1 through City follow the same read/write pattern;
		/// getter and setter must name the same descriptor, or a value written would be read back
		/// from a different column.
		/// </summary>
		public string Address1 { get { return GetValue<string>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.Address1.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.Address1.Field] = value; } }

		public string Address2 { get { return GetValue<string>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.Address2.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.Address2.Field] = value; } }

		public string Zipcode { get { return GetValue<string>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.Zipcode.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.Zipcode.Field] = value; } }

		public string State { get { return GetValue<string>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.State.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.State.Field] = value; } }

		public string City { get { return GetValue<string>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.City.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.City.Field] = value; } }

		public uint? FkIso3166 { get { return GetValue<uint?>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.FkIso3166.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.FkIso3166.Field] = value; } }

		public DateTime? DateModified { get { return GetValue<DateTime?>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.DateModified.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.DateModified.Field] = value; } }

		/// <summary>
		/// DateRemoved is a nullable timestamp beside DateModified; nothing in this class reads or
		/// filters on it, so callers decide what a set value means.
		/// </summary>
		public DateTime? DateRemoved { get { return GetValue<DateTime?>(QuaraNo.NawHelper.Entities.SrvNawAddressFields.DateRemoved.Field); } set { this[QuaraNo.NawHelper.Entities.SrvNawAddressFields.DateRemoved.Field] = value; } }



    #endregion
  }
}
