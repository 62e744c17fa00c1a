/*
 * Base model shared by NawModel and NawRelatedCompanyModel, holding the id, display name, city and
 * NAW type. The type is required, and Name is required only when Nawtype is organisation.
 */
using System.ComponentModel.DataAnnotations;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Iso3166;
using QuaraNo.Cms.Messaging;
using QuaraNo.Common.Lucene;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Models;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper
{
    /// <summary>
    /// Every property is virtual, so derived models can override it while keeping its field
    /// mapping.
    /// </summary>
    public class SimpleNawModel
    {
        #region Id
        /// <summary>
        /// Id van de naw
        /// </summary>
        [EntityProjector(true)]
        [NawTranslate("naw_id")]
        [LuceneIndex(AddToResult = true, UniqueInResult = true)]
        [SrvNawField(SrvNawFieldIndex.Id)]
        public virtual uint? Id { get; set; }
        #endregion

        /// <summary>
        /// Weergave naam, voor een contact is dit Voornaam + achter naam, voor een organisatie bedrijfsnaam
        /// </summary>
        [NawTranslate("naw_name")]
        [RequiredIf("Nawtype", "organisation")]
        [LuceneIndex(AddToResult = true, Analyze = true, Weight = FieldWeight.High, Languages = new[] { "NL", "EN", "DE" })]
        [SrvNawField(SrvNawFieldIndex.Name)]
        public virtual string Name { get; set; }


        /// <summary>
        /// Uses LuceneIndex with default options, unlike the neighbouring properties that set
        /// AddToResult or Analyze.
        /// </summary>
        [NawTranslate("naw_city")]
        [LuceneIndex]
        [SrvNawField(SrvNawFieldIndex.City)]
        public virtual string City { get; set; }

        /// <summary>
        /// Ele Naw moet 1 types hebben
        /// </summary>
        [Required()]
        [NawTranslate("naw_nawtype")]
        [LuceneIndex(AddToResult = true, ExactMatch = true, Analyze = true, Must = true, Filter = true)]
        [Entities.SrvNawField(SrvNawFieldIndex.Nawtype)]
        public virtual SrvNawNawtype? Nawtype { get; set; }
    }

}
