/*
 * Defines the abstract full NAW record, extending SimpleNawModel with person, address, postal,
 * financial, birth, tag and contact data. Each stored property is tied to a NAW field by
 * SrvNawField, given a label key by NawTranslate and indexed for search as its LuceneIndex options
 * say. A few read-only properties are computed from stored ones: Country and BirthCountry look up
 * names in the cached ISO 3166 list, and HasBirthDay depends on Nawtype. SearchPhonenumbers and
 * SearchEmailAddresses turn the projected phone and email lists into flat string lists for
 * exact-match indexing, unless a list was assigned through their setters.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using QuaraNo.Cms;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Iso3166;
using QuaraNo.Cms.Lucene.Models;
using QuaraNo.Cms.Messaging;
using QuaraNo.Cms.Models;
using QuaraNo.Cms.Validation;
using QuaraNo.Common.Lucene;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Models;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper
{
    /// <summary>
    /// Because C# allows only one base class, LuceneScoreModel here is an interface alongside
    /// INawModel. Being abstract, only subclasses of this model can be instantiated.
    /// </summary>
    public abstract class NawModel :  SimpleNawModel,LuceneScoreModel, INawModel
    {

#pragma warning disable IDE1006 // Benennungsstile
        /// <summary>
        /// Backing store for SearchPhonenumbers; once a non-null list is stored here the getter
        /// returns it unchanged instead of building one from Phonenumbers.
        /// </summary>
        private List<string> _SearchPhonenumbers;
        /// <summary>
        /// Heeft de NAWP van de opgegeven client gehad. Betrekking heeft op de laatste belwens, afspraak, of facebook id
        /// </summary>
        [NawTranslate("naw_pk_history")]
        [Entities.SrvNawField(SrvNawFieldIndex.PkHistory)]
        public virtual uint? PkHistory { get; set; }



        /// <summary>
        /// Source waar de Naw is binnengekomen. ORobot of Externe Relatie.
        /// </summary>
        [NawTranslate("naw_source")]
        [Entities.SrvNawField(SrvNawFieldIndex.FkSource)]
        [LuceneIndex(AddToResult = true, Filter = true, Analyze = true)]

        public virtual uint? FkSource { get; set; }

        /// <summary>
        /// Unlike FkSource, this carries a SrvNawPropertySourceField attribute with the Label index
        /// rather than a SrvNawField attribute.
        /// </summary>
        [SrvNawPropertySourceField(SrvNawPropertySourceFieldIndex.Label)]
        public virtual string Source { get; set; }

        /// <summary>
        /// Indexed as an exact match and, unlike most properties here, not virtual, so subclasses
        /// cannot override it.
        /// </summary>
        [NawTranslate("naw_creditor_number")]
        [LuceneIndex(AddToResult = true, ExactMatch = true,Analyze =true)]
        [Entities.SrvNawField(SrvNawFieldIndex.CreditorNumber)]
        public uint? CreditorNumber { get; set; }

        /// <summary>
        /// Klant nummer voor integratie met vervolg systemen
        /// </summary>
        [NawTranslate("naw_customer_number")]
        [LuceneIndex(AddToResult = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.CustomerNumber)]
        public virtual uint? CustomerNumber { get; set; }

        /// <summary>
        /// Achternaam
        /// </summary>
        [NawTranslate("naw_surname")]
        [RequiredIf("Nawtype", SrvNawNawtype.contact)]
        [LuceneIndex(AddToResult = true, Analyze = true, Weight = FieldWeight.High, Languages = new[] { "NL", "EN", "DE" })]
        [Entities.SrvNawField(SrvNawFieldIndex.Surname)]
        public virtual string Surname { get; set; }

        /// <summary>
        /// Voorvoegsel
        /// </summary>
        [NawTranslate("naw_prefix")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Prefix)]
        public virtual string Prefix { get; set; }

        /// <summary>
        /// Voornamen
        /// </summary>
        [NawTranslate("naw_firstnames")]
        [LuceneIndex(AddToResult = true, Analyze = true, Languages = new[] { "NL", "EN", "DE" })]
        [Entities.SrvNawField(SrvNawFieldIndex.FirstNames)]
        public virtual string FirstNames { get; set; }

        /// <summary>
        /// Initialen
        /// </summary>
        [NawTranslate("naw_initials")]
        [RequiredIf("Nawtype", SrvNawNawtype.contact)]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Initials)]
        public virtual string Initials { get; set; }

        /// <summary>
        /// Postadres of straat + huis nummer
        /// </summary>
        [NawTranslate("naw_address1")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Address1)]
        public virtual string Address1 { get; set; }


        /// <summary>
        /// Adres regel tot 2
        /// </summary>
        [NawTranslate("naw_address2")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Address2)]
        public virtual string Address2 { get; set; }

        /// <summary>
        /// Postcode
        /// </summary>
        [NawTranslate("naw_zipcode")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Zipcode)]
        public virtual string Zipcode { get; set; }

        /// <summary>
        /// Provincie, optioneel
        /// </summary>
        [NawTranslate("naw_state")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.State)]
        public virtual string State { get; set; }

        /// <summary>
        /// Land
        /// </summary>
        [NawTranslate("naw_land")]
        [LuceneIndex(AddToResult = true, Analyze = true, ExactMatch = true,Must =true)]
        [Entities.SrvNawField(SrvNawFieldIndex.FkIso3166)]
        public virtual uint? FkIso3166 { get; set; }

        /// <summary>
        /// Read-only and computed from FkIso3166, so it is never set from request data and always
        /// follows the current country id.
        /// </summary>
        [NawTranslate("naw_land")]
        public virtual string Country
        {
            // Each read searches the cache again; the name is not stored on the model.
            get
            {
                // Returns early when no country is set, so no cache lookup is made.
                if (FkIso3166 == null)
                    return null;

                // Finds the first cached entry whose Id equals FkIso3166; for an id with no cached
                // entry, FirstOrDefault gives null and ?. turns that into a null name rather than
                // an exception.
                return Iso3166CacheHelper.Instance.Current.FirstOrDefault(c => c.Id == FkIso3166)?.Name;
            }
        }

        /// <summary>
        /// Postadres als PO Box
        /// </summary>
        [NawTranslate("naw_po_address")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.PoAddress)]
        public virtual string PoAddress { get; set; }


        /// <summary>
        /// Postcode van het post adres
        /// </summary>
        [NawTranslate("naw_po_zipcode")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.PoZipcode)]
        public virtual string PoZipcode { get; set; }

        /// <summary>
        /// Plaats van het postadres
        /// </summary>
        [NawTranslate("naw_po_city")]
        [LuceneIndex(Languages = new[] { "NL", "EN", "DE" })]
        [Entities.SrvNawField(SrvNawFieldIndex.PoCity)]
        public virtual string PoCity { get; set; }

        /// <summary>
        /// Land ingeval van post adres
        /// </summary>
        [NawTranslate("naw_po_land")]
        [LuceneIndex(AddToResult = true, Analyze = true, ExactMatch = true, Must = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.FkPoIso3166)]
        public virtual uint? FkPoIso3166 { get; set; }

        #region Phones
        /// <summary>
        /// Marked obsolete, so code that uses it gets a compiler warning; IgnoreDataMember keeps it
        /// out of data-contract serialization while SrvNawField still maps it.
        /// </summary>
        [Obsolete()]
        [Entities.SrvNawField(SrvNawFieldIndex.Phone)]
        [IgnoreDataMember()]
        public virtual string Phone { get; set; }

        /// <summary>
        /// Obsolete mobile number with the same warning and serialization exclusion as Phone.
        /// </summary>
        [Obsolete()]
        [Entities.SrvNawField(SrvNawFieldIndex.Phonemob)]
        [IgnoreDataMember()]
        public virtual string Mobile { get; set; }

        /// <summary>
        /// Obsolete fax number with the same warning and serialization exclusion as Phone.
        /// </summary>
        [Obsolete()]
        [Entities.SrvNawField(SrvNawFieldIndex.Phonefax)]
        [IgnoreDataMember()]
        public virtual string PhoneFax { get; set; }
        #endregion


        /// <summary>
        /// E-mailadres waar Facturen naar moeten worden verzonden indien heeft andere E-mail dan hoofdmail
        /// </summary>
        [CmsEmail()]
        [NawTranslate("naw_email_invoice")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.EmailInvoice)]
        public virtual string InvoiceEmail { get; set; }

        /// <summary>
        /// De aanhef die wordt gebruikt bij het aanschrijven van de klant.
        /// </summary>
        [NawTranslate("naw_gender")]
        [LuceneIndex(ExactMatch = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Gender)]
        public virtual SrvNawGender? Gender { get; set; }

        /// <summary>
        /// De website van de NAW
        /// </summary>
        [Url()]
        [NawTranslate("naw_website")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Website)]
        public virtual string Website { get; set; }

        /// <summary>
        /// Btw nummer van de NAW
        /// </summary>
        [NawTranslate("naw_taxnumber")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.TaxNumber)]
        public virtual string TaxNumber { get; set; }

        /// <summary>
        /// KvK nummer
        /// </summary>
        [NawTranslate("naw_chamber_of_commerce")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.ChamberOfCommerce)]
        [RegularExpression("^\\s{0,}[0-9]{1,10}\\s{0,}$",ErrorMessage ="KvK nummer moet een getal zijn")]
        public virtual string ChamberOfCommerce { get; set; }

        /// <summary>
        /// IBAN van de NAW
        /// </summary>
        [IBAN()]
        [NawTranslate("naw_iban")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Iban)]
        public virtual string Iban { get; set; }

        /// <summary>
        /// BIC van de NAW
        /// </summary>
        [NawTranslate("naw_bic")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.BIC)]
        public virtual string BIC { get; set; }

        /// <summary>
        /// Indicator die is Naw is in actief is
        /// </summary>
        [NawTranslate("naw_inactive")]
        [Entities.SrvNawField(SrvNawFieldIndex.Inactive)]
        public virtual bool? Inactive { get; set; }

        #region Birthday
        /// <summary>
        /// De geboortedatum van de contact
        /// </summary>
        [Date()]
        [NawTranslate("naw_birthday")]
        [LuceneIndex(AddToResult = true, Analyze = true, ExactMatch = true, Must = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.BirthDate)]
        [CmsValidBirthDate(MinimumAge = 1, MaximumAge = 100)]
        public virtual DateTime? BirthDay { get; set; }


        /// <summary>
        /// De plaats van waar de met wie de NAW is geboren
        /// </summary>
        [NawTranslate("naw_birthplace")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.BirthPlace)]
        public virtual string BirthPlace { get; set; }


        /// <summary>
        /// Stores only the country id; BirthCountry turns it into a name.
        /// </summary>
        [NawTranslate("naw_birthcountry")]
        [LuceneIndex(AddToResult = true, Analyze = true, ExactMatch = true, Must = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.FkIso3166BirthPlace)]
        public virtual uint? FkBirthCountry { get; set; }


        /// <summary>
        /// Read-only and computed, resolving FkBirthCountry to a name only when the record counts
        /// as having birth information.
        /// </summary>
        [NawTranslate("naw_birthcountry")]
        public virtual string BirthCountry
        {
            // Each read searches the cache again; the name is not stored on the model.
            get
            {
                // HasBirthDay != true is true for both false and null, so an organisation, or a
                // contact without BirthDay, gets null even when FkBirthCountry holds an id.
                if (HasBirthDay != true || FkBirthCountry == null)
                    return null;

                // Same lookup as Country: the first cached entry with a matching Id, or null when
                // none matches.
                return Iso3166CacheHelper.Instance.Current.FirstOrDefault(c => c.Id == FkBirthCountry)?.Name;
            }
        }

        /// <summary>
        /// Heeft de Naw een Geboren info?
        /// </summary>
        [NawTranslate("naw_has_birthday")]
        public virtual bool? HasBirthDay
        {
            // Three-valued result: null for any type other than contact, otherwise true or false
            // depending on whether BirthDay is set.
            get
            {
                // Example: a contact with BirthDay set gives true, a contact without it gives
                // false, and an organisation gives null whatever BirthDay holds.
                if (Nawtype == SrvNawNawtype.contact)
                    return BirthDay != null;
                else
                    return null;
            }
        }
        #endregion

        #region Related

        /// <summary>
        /// Filled through EntityProjector with NawRelatedCompanyModel entries, each carrying a
        /// role, preferred email and phone ids, and an end date for one company link.
        /// </summary>
        [EntityProjector()]
        [NawTranslate("naw_companies")]
        /// <summary>
        /// Geeft de bedrijven aan het is gerelateerd aan
        /// </summary>
        public virtual List<NawRelatedCompanyModel> Companies { get; set; }


        #endregion

        #region Tags
        /// <summary>
        /// Tags are indexed as exact, required and filterable terms, and TagField links them to the
        /// tag storage for the Naw index.
        /// </summary>
        [NawTranslate("naw_tags")]
        [TagField(TagFieldIndex.Naw)]
        [LuceneIndex(AddToResult = true, ExactMatch = true, Must = true, Analyze = true, Filter = true)]
        public virtual List<string> Tags { get; set; }
        #endregion

        #region Email/Telefoonnummers


        /// <summary>
        /// Email addressen van deze naw, eerder bekend en contact wegen
        /// </summary>
        [EntityProjector()]
        [NawTranslate("naw_email_addresses")]
        public virtual List<NawEmailModel> EmailAddresses { get; set; }

        /// <summary>
        /// De telefoon nummers van de Naw, mobiel, privaat, vast etc
        /// </summary>
        [EntityProjector()]
        [NawTranslate("naw_telefoonnummer")]
        public virtual List<NawPhonenumberModel> Phonenumbers { get; set; }



        /// <summary>
        /// BindNever keeps model binding from filling this; it is either assigned by code or
        /// derived from Phonenumbers.
        /// </summary>
        [BindNever()]
        [LuceneIndex(AddToResult = true, ExactMatch = true)]
        public virtual List<string> SearchPhonenumbers
        {
            // An explicitly assigned list takes precedence over the derived one.
            get
            {
                if (_SearchPhonenumbers != null)
                    return _SearchPhonenumbers;

                // Returns null rather than an empty list when there are no phone numbers.
                if (Phonenumbers.IsEmpty())
                    return null;

                // Builds a new list of the raw Phonenumber strings in their original order,
                // keeping duplicates; the result is not cached in _SearchPhonenumbers, so every
                // read rebuilds it.
                return Phonenumbers.Select(p => p.Phonenumber).ToList();
            }
            // Assigning null switches the getter back to deriving the list from Phonenumbers.
            set { _SearchPhonenumbers = value; }
        }

        /// <summary>
        /// It shares the naw_email_addresses label key with EmailAddresses and, like
        /// SearchPhonenumbers, cannot be set by model binding.
        /// </summary>
        [BindNever()]
        [NawTranslate("naw_email_addresses")]
        [LuceneIndex(AddToResult = true, ExactMatch = true)]
        public virtual List<string> SearchEmailAddresses
        {
            get
            {
                // A stored list wins; otherwise CollectEmailAddresses builds a new list on every
                // read.
                return _SearchEmailAddresses ?? CollectEmailAddresses();
            }
            set
            {
                // Assigning null switches the getter back to CollectEmailAddresses.
                _SearchEmailAddresses = value;
            }
        }

#pragma warning restore IDE1006 // Benennungsstile
        /// <summary>
        /// Backing store for SearchEmailAddresses, overriding the collected list while it is
        /// non-null.
        /// </summary>
        private List<string> _SearchEmailAddresses;

        /// <summary>
        /// Verzameld alle Email addressen voor de zoek velden
        /// </summary>
        /// <returns></returns>
        protected virtual List<string> CollectEmailAddresses()
        {
            // Sorts addresses flagged IsDefault == true to the front with a key of 1 against 0 for
            // the rest; OrderByDescending is stable, so [a, b (default), c] becomes [b, a, c].
            // result stays null when EmailAddresses is null.
            var result = EmailAddresses?.OrderByDescending(e => e.IsDefault == true ? 1 : 0).Select(e => e.Email).ToList();

            // Adds the invoice address last, creating the list first when EmailAddresses was null;
            // duplicates are not removed, so an invoice address equal to a stored address appears
            // twice.
            if (!string.IsNullOrWhiteSpace(this.InvoiceEmail))
                (result ?? (result = new List<string>())).Add(InvoiceEmail);

            // An empty outcome is reported as null, matching SearchPhonenumbers.
            if (result.IsEmpty())
                return null;

            // The list is built fresh on each call, so callers may change it without affecting the
            // model.
            return result;
        }

        #endregion



        /// <summary>
        /// Opmerkingen voor de NAW
        /// </summary>
        [NawTranslate("naw_comment")]
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Comment)]
        public virtual string Comment { get; set; }


        /// <summary>
        /// Has no SrvNawField or LuceneIndex attribute, so none of the field mappings in this model
        /// cover it.
        /// </summary>
        public virtual float? Score { get; set; }

        /// <summary>
        /// Mapped to the Blacklisted field and indexed analyzed and returned with search results.
        /// </summary>
        [LuceneIndex(AddToResult = true, Analyze = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Blacklisted)]
        public virtual bool? Blacklisted { get; set; }
    }
}
