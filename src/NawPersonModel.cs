/*
 * Holds a small set of person name fields and derives an informal greeting from them.
 */
using System.Collections.Generic;
using QuaraNo.NawHelper.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper
{
    /// <summary>
    /// Stands alone rather than inheriting the NAW models, repeating the field mappings for Id,
    /// type and names.
    /// </summary>
    public class NawPersonModel
    {
   
     

        /// <summary>
        /// Marked as the projector key with EntityProjector(true), as SimpleNawModel does for Id.
        /// </summary>
        [EntityProjector(true)]
        [SrvNawField(SrvNawFieldIndex.Id)]
        public virtual uint? Id { get; set; }

        [SrvNawField(SrvNawFieldIndex.Nawtype)]
        public virtual SrvNawNawtype? Nawtype { get; set; }
 

        [SrvNawField(SrvNawFieldIndex.Surname)]
        public virtual string Surname { get; set; }

       
        [SrvNawField(SrvNawFieldIndex.Prefix)]
        public virtual string Prefix { get; set; }

        
        [SrvNawField(SrvNawFieldIndex.Initials)]

        public virtual string Initials { get; set; }
        
        [SrvNawField(SrvNawFieldIndex.FirstNames)]
        public virtual string FirstNames { get; set; }

       
        /// <summary>
        /// Inside aanhef_informeel this property is shadowed by a local variable of the same name.
        /// </summary>
        [SrvNawField(SrvNawFieldIndex.Name)]
        public virtual string Name { get; set; }

        /// <summary>
        /// Aanhef informeel
        /// </summary>
        public virtual string aanhef_informeel
        {
            // Prefers first names: FirstNames "Jan" gives "Beste Jan" even when Initials and
            // Surname are filled.
            get
            {
                //Firstname
                if (!string.IsNullOrWhiteSpace(this.FirstNames))
                    return $"Beste {FirstNames}";
                //Initials surname
                var Name = new List<string>().AddNotNull(Initials).AddNotNull(Surname).Combine(" ");
                // Reached only when FirstNames is null or whitespace, using Initials and Surname
                // joined by Combine with a space.
                return $"Beste heer/mevrouw {Name}";
            }
        }
    }
}
