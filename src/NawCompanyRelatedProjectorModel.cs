using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Collections.Generic;
using QuaraNo.NawHelper.Models;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper
{


    /// <summary>
    /// Naw is opgedeeld in 3 modellen, Naw, NawCompanyRelated, en een SearchModel die gebruikt wordt voordat het naw toe komt
    /// </summary>
    public class NawCompanyRelatedProjectorModel : NawCompanyRelatedModel
    {
        /// <summary>
        /// Het email adress van de relatie
        /// </summary>
        [BindNever()]
        [EntityProjector()]
        public List<NawEmailModel> Email { get; set; }

        /// <summary>
        /// Het telefoon nummer die bekend is met deze relatie
        /// </summary>
        [BindNever()]
        [EntityProjector()]
        public List<NawPhonenumberModel> Phone { get; set; }



    }
}
