/*
 * Holds a free-text query and an optional NAW type filter.
 */
using QuaraNo.NawHelper.Entities;

namespace QuaraNo.NawHelper
{
    public class SearchModel 
    {
        public string Query { get; set; }

        public SrvNawNawtype? Nawtype { get; set; }
    }
}
