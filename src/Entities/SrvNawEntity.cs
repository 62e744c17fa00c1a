using System;
using System.Data;
using QuaraNo.Orm.Entities;
using QuaraNo.NawHelper.Common;
using QuaraNo.NawHelper.Entities;

namespace QuaraNo.NawHelper.Entities
{
	/// <summary>
	/// Generated entity
	/// </summary>
	public class SrvNawEntity : EntityBase
	{
		/// <summary>
		/// Create an empty instance
		/// </summary>
		public 	SrvNawEntity() : base(SrvNawFields.Table)
		{
		}

		/// <summary>
		/// Property 'Id'
		/// </summary>
		public uint Id			
		{
			// Id is the non-nullable key that other tables reference, such as fk_srv_naw in the
			// email and company room tables.
			get { return GetValue<uint>(SrvNawFields.Id.Field); }
			set { base[SrvNawFields.Id.Field] = value; }
		}

		/// <summary>
		/// Property 'FkSource'
		/// </summary>
		public uint? FkSource			
		{
			get { return GetValue<uint?>(SrvNawFields.FkSource.Field); }
			set { base[SrvNawFields.FkSource.Field] = value; }
		}

		/// <summary>
		/// Property 'Nawtype'
		/// </summary>
		public SrvNawNawtype? Nawtype			
		{
			// Nawtype is stored through the nullable SrvNawNawtype enum. Null is allowed, so
			// readers must handle a missing type.
			get { return GetValue<SrvNawNawtype?>(SrvNawFields.Nawtype.Field); }
			set { base[SrvNawFields.Nawtype.Field] = value; }
		}

		/// <summary>
		/// Property 'PkHistory'
		/// </summary>
		public uint? PkHistory			
		{
			get { return GetValue<uint?>(SrvNawFields.PkHistory.Field); }
			set { base[SrvNawFields.PkHistory.Field] = value; }
		}

		/// <summary>
		/// Property 'Description'
		/// </summary>
		public string Description			
		{
			// The Description property is backed by the Name field descriptor, not by a field
			// called Description.
			get { return GetValue<string>(SrvNawFields.Name.Field); }
			set { base[SrvNawFields.Name.Field] = value; }
		}

		/// <summary>
		/// Property 'Surname'
		/// </summary>
		public string Surname			
		{
			get { return GetValue<string>(SrvNawFields.Surname.Field); }
			set { base[SrvNawFields.Surname.Field] = value; }
		}

		/// <summary>
		/// Property 'Prefix'
		/// </summary>
		public string Prefix			
		{
			get { return GetValue<string>(SrvNawFields.Prefix.Field); }
			set { base[SrvNawFields.Prefix.Field] = value; }
		}

		/// <summary>
		/// Property 'FirstNames'
		/// </summary>
		public string FirstNames			
		{
			get { return GetValue<string>(SrvNawFields.FirstNames.Field); }
			set { base[SrvNawFields.FirstNames.Field] = value; }
		}

		/// <summary>
		/// Property 'Initials'
		/// </summary>
		public string Initials			
		{
			get { return GetValue<string>(SrvNawFields.Initials.Field); }
			set { base[SrvNawFields.Initials.Field] = value; }
		}

		/// <summary>
		/// Property 'Gender'
		/// </summary>
		public SrvNawGender? Gender			
		{
			get { return GetValue<SrvNawGender?>(SrvNawFields.Gender.Field); }
			set { base[SrvNawFields.Gender.Field] = value; }
		}

		/// <summary>
		/// Property 'Address1'
		/// </summary>
		public string Address1			
		{
			get { return GetValue<string>(SrvNawFields.Address1.Field); }
			set { base[SrvNawFields.Address1.Field] = value; }
		}

		/// <summary>
		/// Property 'Address2'
		/// </summary>
		public string Address2			
		{
			get { return GetValue<string>(SrvNawFields.Address2.Field); }
			set { base[SrvNawFields.Address2.Field] = value; }
		}

		/// <summary>
		/// Property 'Zipcode'
		/// </summary>
		public string Zipcode			
		{
			get { return GetValue<string>(SrvNawFields.Zipcode.Field); }
			set { base[SrvNawFields.Zipcode.Field] = value; }
		}

		/// <summary>
		/// Property 'City'
		/// </summary>
		public string City			
		{
			get { return GetValue<string>(SrvNawFields.City.Field); }
			set { base[SrvNawFields.City.Field] = value; }
		}

		/// <summary>
		/// Property 'State'
		/// </summary>
		public string State			
		{
			get { return GetValue<string>(SrvNawFields.State.Field); }
			set { base[SrvNawFields.State.Field] = value; }
		}

		/// <summary>
		/// Property 'FkIso3166'
		/// </summary>
		public uint? FkIso3166			
		{
			// The country link for the street address is separate from FkPoIso3166 for the postal
			// address and FkIso3166BirthPlace. Set each one on its own.
			get { return GetValue<uint?>(SrvNawFields.FkIso3166.Field); }
			set { base[SrvNawFields.FkIso3166.Field] = value; }
		}

		/// <summary>
		/// Property 'PoAddress'
		/// </summary>
		public string PoAddress			
		{
			get { return GetValue<string>(SrvNawFields.PoAddress.Field); }
			set { base[SrvNawFields.PoAddress.Field] = value; }
		}

		/// <summary>
		/// Property 'PoZipcode'
		/// </summary>
		public string PoZipcode			
		{
			get { return GetValue<string>(SrvNawFields.PoZipcode.Field); }
			set { base[SrvNawFields.PoZipcode.Field] = value; }
		}

		/// <summary>
		/// Property 'PoCity'
		/// </summary>
		public string PoCity			
		{
			get { return GetValue<string>(SrvNawFields.PoCity.Field); }
			set { base[SrvNawFields.PoCity.Field] = value; }
		}

		/// <summary>
		/// Property 'FkPoIso3166'
		/// </summary>
		public uint? FkPoIso3166			
		{
			get { return GetValue<uint?>(SrvNawFields.FkPoIso3166.Field); }
			set { base[SrvNawFields.FkPoIso3166.Field] = value; }
		}

		/// <summary>
		/// Property 'Phone'
		/// </summary>
		public string Phone			
		{
			get { return GetValue<string>(SrvNawFields.Phone.Field); }
			set { base[SrvNawFields.Phone.Field] = value; }
		}

		/// <summary>
		/// Property 'Phonemob'
		/// </summary>
		public string Phonemob			
		{
			get { return GetValue<string>(SrvNawFields.Phonemob.Field); }
			set { base[SrvNawFields.Phonemob.Field] = value; }
		}

		/// <summary>
		/// Property 'Phonefax'
		/// </summary>
		public string Phonefax			
		{
			get { return GetValue<string>(SrvNawFields.Phonefax.Field); }
			set { base[SrvNawFields.Phonefax.Field] = value; }
		}

		/// <summary>
		/// Property 'Email'
		/// </summary>
		public string Email			
		{
			get { return GetValue<string>(SrvNawFields.Email.Field); }
			set { base[SrvNawFields.Email.Field] = value; }
		}

		/// <summary>
		/// Property 'EmailInvoice'
		/// </summary>
		public string EmailInvoice			
		{
			get { return GetValue<string>(SrvNawFields.EmailInvoice.Field); }
			set { base[SrvNawFields.EmailInvoice.Field] = value; }
		}

		/// <summary>
		/// Property 'Website'
		/// </summary>
		public string Website			
		{
			get { return GetValue<string>(SrvNawFields.Website.Field); }
			set { base[SrvNawFields.Website.Field] = value; }
		}

		/// <summary>
		/// Property 'Datecreated'
		/// </summary>
		public DateTime? Datecreated			
		{
			get { return GetValue<DateTime?>(SrvNawFields.Datecreated.Field); }
			set { base[SrvNawFields.Datecreated.Field] = value; }
		}

		/// <summary>
		/// Property 'DateModified'
		/// </summary>
		public DateTime? DateModified			
		{
			get { return GetValue<DateTime?>(SrvNawFields.DateModified.Field); }
			set { base[SrvNawFields.DateModified.Field] = value; }
		}

		/// <summary>
		/// Property 'Prio'
		/// </summary>
		public int? Prio			
		{
			// Prio is the only signed number among these properties, so negative values can be
			// stored.
			get { return GetValue<int?>(SrvNawFields.Prio.Field); }
			set { base[SrvNawFields.Prio.Field] = value; }
		}

		/// <summary>
		/// Property 'Company'
		/// </summary>
		public uint? Company			
		{
			// Company holds an unsigned, nullable number. Null means no value is set.
			get { return GetValue<uint?>(SrvNawFields.Company.Field); }
			set { base[SrvNawFields.Company.Field] = value; }
		}

		/// <summary>
		/// Property 'ChamberOfCommerce'
		/// </summary>
		public string ChamberOfCommerce			
		{
			get { return GetValue<string>(SrvNawFields.ChamberOfCommerce.Field); }
			set { base[SrvNawFields.ChamberOfCommerce.Field] = value; }
		}

		/// <summary>
		/// Property 'TaxNumber'
		/// </summary>
		public string TaxNumber			
		{
			get { return GetValue<string>(SrvNawFields.TaxNumber.Field); }
			set { base[SrvNawFields.TaxNumber.Field] = value; }
		}

		/// <summary>
		/// Property 'Iban'
		/// </summary>
		public string Iban			
		{
			get { return GetValue<string>(SrvNawFields.Iban.Field); }
			set { base[SrvNawFields.Iban.Field] = value; }
		}

		/// <summary>
		/// Property 'BIC'
		/// </summary>
		public string BIC			
		{
			get { return GetValue<string>(SrvNawFields.BIC.Field); }
			set { base[SrvNawFields.BIC.Field] = value; }
		}

		/// <summary>
		/// Property 'CreditorNumber'
		/// </summary>
		public uint? CreditorNumber			
		{
			// Creditor and customer numbers are unsigned and nullable; zero and null are distinct
			// values.
			get { return GetValue<uint?>(SrvNawFields.CreditorNumber.Field); }
			set { base[SrvNawFields.CreditorNumber.Field] = value; }
		}

		/// <summary>
		/// Property 'CustomerNumber'
		/// </summary>
		public uint? CustomerNumber			
		{
			get { return GetValue<uint?>(SrvNawFields.CustomerNumber.Field); }
			set { base[SrvNawFields.CustomerNumber.Field] = value; }
		}

		/// <summary>
		/// Property 'Inactive'
		/// </summary>
		public bool? Inactive			
		{
			// Inactive is nullable, so readers must treat null separately from false.
			get { return GetValue<bool?>(SrvNawFields.Inactive.Field); }
			set { base[SrvNawFields.Inactive.Field] = value; }
		}

		/// <summary>
		/// Property 'BirthDate'
		/// </summary>
		public DateTime? BirthDate			
		{
			// BirthDate is nullable and carries a time part from DateTime, which callers may need
			// to ignore.
			get { return GetValue<DateTime?>(SrvNawFields.BirthDate.Field); }
			set { base[SrvNawFields.BirthDate.Field] = value; }
		}

		/// <summary>
		/// Property 'BirthPlace'
		/// </summary>
		public string BirthPlace			
		{
			get { return GetValue<string>(SrvNawFields.BirthPlace.Field); }
			set { base[SrvNawFields.BirthPlace.Field] = value; }
		}

		/// <summary>
		/// Property 'FkIso3166BirthPlace'
		/// </summary>
		public uint? FkIso3166BirthPlace			
		{
			get { return GetValue<uint?>(SrvNawFields.FkIso3166BirthPlace.Field); }
			set { base[SrvNawFields.FkIso3166BirthPlace.Field] = value; }
		}

		/// <summary>
		/// Property 'Comment'
		/// </summary>
		public string Comment			
		{
			get { return GetValue<string>(SrvNawFields.Comment.Field); }
			set { base[SrvNawFields.Comment.Field] = value; }
		}

		/// <summary>
		/// Property 'FkAccountExam'
		/// </summary>
		public uint? FkAccountExam			
		{
			get { return GetValue<uint?>(SrvNawFields.FkAccountExam.Field); }
			set { base[SrvNawFields.FkAccountExam.Field] = value; }
		}

		/// <summary>
		/// Property 'Blacklisted'
		/// </summary>
		public bool? Blacklisted			
		{
			// Blacklisted is nullable, so readers must treat null separately from false.
			get { return GetValue<bool?>(SrvNawFields.Blacklisted.Field); }
			set { base[SrvNawFields.Blacklisted.Field] = value; }
		}
	}

}
