// Replacement of part of the maker's framework (QuaraNo.Common.Caching): cache control contract.
namespace QuaraNo.Common.Caching;

/// <summary>Something that caches data and can be told to reload it.</summary>
public interface ICacheControl
{
    void ForceUpdate();
}
