/*
 * Holds a list of naw record ids, typed as unsigned integers.
 */
namespace QuaraNo.NawHelper
{
    public class NawMarkNotEqualViewModel
    {
        public List<uint> Naw { get; set; }
    }
}
