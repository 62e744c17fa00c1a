// Replacement of part of the maker's framework (QuaraNo.Cms.Iso3166): the cached country list.
using QuaraNo.Cms.Entities;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Iso3166;

/// <summary>A country: ISO 3166-1 numeric code and English name.</summary>
public class Iso3166Model
{
    public uint Id { get; set; }

    public string Name { get; set; }
}

/// <summary>The countries of cms_iso3166, read once and kept until ForceUpdate.</summary>
public class Iso3166CacheHelper
{
    private List<Iso3166Model> _current;

    public static Iso3166CacheHelper Instance { get; } = new();

    /// <summary>All countries, ordered by name.</summary>
    public List<Iso3166Model> Current => _current ??= Load();

    /// <summary>Drops the cached list; the next read loads it again.</summary>
    public void ForceUpdate() => _current = null;

    private static List<Iso3166Model> Load()
    {
        using EntityHelper helper = EntityHelper.Create();
        Query query = new Query().SetTable(Iso3166Fields.Table).AddOrder(Iso3166Fields.Name);
        return helper.FetchCollection<Iso3166Entity>(query).Select(e => new Iso3166Model { Id = e.Id, Name = e.Name }).ToList();
    }
}
