using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using PhoneNumbers;
using System;
using System.ComponentModel.DataAnnotations;
using QuaraNo.Cms;
using QuaraNo.Cms.Iso3166;
using QuaraNo.Cms.Models;
using QuaraNo.Cms.Validation;
using QuaraNo.Common.Lucene;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Models;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;

namespace QuaraNo.NawHelper
{
    /// <summary>
    /// Naw is opgedeeld in 3 modellen, Naw, NawCompanyRelated, en een SearchModel die gebruikt wordt voordat het naw toe komt
    /// </summary>
    public class NawRelatedCompanyModel : SimpleNawModel
    {
        #region Relateion Info

        /// <summary>
        /// De functie van de contact bij de parent company. Ander zaken zoals email/adress etc staan in de kloon Naw
        /// </summary>
        [NawTranslate("naw_company_relation_role")]
        [SrvNawCompanyField(SrvNawCompanyFieldIndex.Role)]
        public string Role { get; set; }

        /// <summary>
        /// welk email adress is bekend bij deze contact wanneer het aan deze bedrijf is geknoopt
        /// </summary>
        [NawTranslate("naw_company_relation_prefered_email")]
        [SrvNawCompanyField(SrvNawCompanyFieldIndex.FkPreferredEmail)]

        public uint? FkPreferredEmail { get; set; }

        /// <summary>
        /// Bak nummer dat bereikbaar is bij het contact
        /// </summary>
        [NawTranslate("naw_company_relation_prefered_phone")]
        [SrvNawCompanyField(SrvNawCompanyFieldIndex.FkPreferredPhone)]

        public uint? FkPreferredPhone { get; set; }


        /// <summary>
        /// Wordt gebruikt voor saven
        /// </summary>
        [BindNever()]
        public string PkId { get; set; }
        #endregion

        /// <summary>
        /// End date of the link to the company; searching with IncludeHistory returns links that
        /// have ended.
        /// </summary>
        [SrvNawCompanyField(SrvNawCompanyFieldIndex.DateEnd)]
        public DateTime? DateEnd { get; set; }

    }
}
