/*
 * Contract for a NAW record as exchanged by the helper's save, search, merge and overview methods.
 * Nearly every member is nullable or a reference type, so a model may be only partly filled. A few
 * display values are get-only, next to the ids that can be set.
 */
using System;
using System.Collections.Generic;
using QuaraNo.NawHelper.Entities;

namespace QuaraNo.NawHelper
{
    public interface INawModel
    {
        uint? Id { get; set; }
        string Name { get; set; }
        SrvNawNawtype? Nawtype { get; set; }

        uint? PkHistory { get; set; }

        uint? FkSource { get; set; }
        string Source { get; set; }

        uint? CreditorNumber { get; set; }

        uint? CustomerNumber { get; set; }

        string Surname { get; set; }
        string Prefix { get; set; }
        string FirstNames { get; set; }
        string Initials { get; set; }

        string Address1 { get; set; }
        string Address2 { get; set; }
        string Zipcode { get; set; }
        string State { get; set; }
        string City { get; set; }
        uint? FkIso3166 { get; set; }

        /// <summary>
        /// Get-only, unlike the FkIso3166 id beside it, so implementations supply it without a
        /// setter.
        /// </summary>
        string Country { get; }
        string Phone { get; set; }
        string Mobile { get; set; }
        string PhoneFax { get; set; }
        string InvoiceEmail { get; set; }

        SrvNawGender? Gender { get; set; }
        string Website { get; set; }

        string TaxNumber { get; set; }
        string ChamberOfCommerce { get; set; }
        string Iban { get; set; }
        string BIC { get; set; }
        bool? Inactive { get; set; }

        DateTime? BirthDay { get; set; }
        string BirthPlace { get; set; }
        uint? FkBirthCountry { get; set; }
        /// <summary>
        /// BirthCountry and HasBirthDay are get-only, like Country.
        /// </summary>
        string BirthCountry { get; }
        bool? HasBirthDay { get; }

        List<NawRelatedCompanyModel> Companies { get; set; }

        List<string> Tags { get; set; }

        List<NawEmailModel> EmailAddresses { get; set; }

        List<NawPhonenumberModel> Phonenumbers { get; set; }

        /// <summary>
        /// Plain string lists kept separately from the structured Phonenumbers and EmailAddresses
        /// lists.
        /// </summary>
        List<string> SearchPhonenumbers { get; set; }

        List<string> SearchEmailAddresses { get; set; }

        string Comment { get; set; }
        float? Score { get; set; }
        bool? Blacklisted { get; set; }
    }
}
