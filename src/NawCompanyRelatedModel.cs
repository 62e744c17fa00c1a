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


namespace QuaraNo.NawHelper
{
    /// <summary>
    /// Naw is opgedeeld in 3 modellen, Naw, NawCompanyRelated, en een SearchModel die gebruikt wordt voordat het naw toe komt
    /// </summary>
    public class NawCompanyRelatedModel : NawRelatedCompanyModel
    {
      
        /// <summary>
        /// Id of the relation row itself, as opposed to the Id of the linked record.
        /// </summary>
        [SrvNawCompanyField(SrvNawCompanyFieldIndex.Id)]
        public virtual uint? FkSrvNawRelated { get; set; }

        #region Person Info
     

        /// <summary>
        /// De geboortedatum van de contact
        /// </summary>
        [NawTranslate("naw_birthday")]
        [Entities.SrvNawField(SrvNawFieldIndex.BirthDate)]
        public virtual DateTime? Birthday { get; set; }

        /// <summary>
        /// De plaats van waar de met wie de NAW is geboren
        /// </summary>
        [NawTranslate("naw_birthplace")]
        [Entities.SrvNawField(SrvNawFieldIndex.BirthPlace)]
        public virtual string BirthPlace { get; set; }


        #endregion

        /// <summary>
        /// Not mapped with a field attribute here, unlike Birthday and BirthPlace.
        /// </summary>
        public virtual bool? Inactive { get; set; }
    }
}
