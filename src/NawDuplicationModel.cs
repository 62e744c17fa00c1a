using System.Collections.Generic;

namespace QuaraNo.NawHelper
{
    /// <summary>
    /// One group of record ids that an analysis marked as likely duplicates, with a name saying
    /// what they share.
    /// </summary>
    public class NawDuplicationModel
    {
        /// <summary>
        /// De Omschrijving voor wat het verzamelde is
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// De naw ids die dmv een analyse aan elkaar zijn gekoppel
        /// </summary>
        public List<uint> Naw { get; set; }
    }
}
