using QuaraNo.Cms;

namespace QuaraNo.NawHelper
{
    /// <summary>
    /// Autoload request for the organisations linked to the record given by FkNaw.
    /// </summary>
    public class NawContactAutoloadModel : AutoloadModel<nawContactAutoloadFilterModel>
    {
        /// <summary>
        /// Haalt alle organisatie op die zijn gekoppeld aan deze Naw
        /// </summary>
        public uint? FkNaw { get; set; }
    }

    /// <summary>
    /// IncludeHistory set to true also returns inactive relations.
    /// </summary>
    public class nawContactAutoloadFilterModel
    {
        /// <summary>
        /// Geef aan dat niet actieve relaties ook mee moeten worden geeleverd. entiteiten als Email zijn niet-actieven
        /// </summary>
        public bool? IncludeHistory { get; set; }
    }
}
