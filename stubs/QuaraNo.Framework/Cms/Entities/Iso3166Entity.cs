// Replacement of part of the maker's framework (QuaraNo.Cms.Entities): the ISO 3166 country table.
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities;

/// <summary>Columns of cms_iso3166; id is the ISO 3166-1 numeric code.</summary>
[EntityTable(TableName = "cms_iso3166")]
public class Iso3166Fields : EntityFieldsBase<Iso3166Fields>
{
    static Iso3166Fields()
    {
        InitFields();
    }

    [EntityFieldDescription(Name = "id", PrimaryKey = true, FieldType = typeof(uint), Null = false)]
    public static EntityField Id { get; private set; }

    [EntityFieldDescription(Name = "name", FieldType = typeof(string), Length = 100)]
    public static EntityField Name { get; private set; }
}

/// <summary>One country.</summary>
public class Iso3166Entity : EntityBase
{
    public Iso3166Entity() : base(Iso3166Fields.Table)
    {
    }

    public uint Id { get => GetValue<uint>(Iso3166Fields.Id.Field); set => this[Iso3166Fields.Id.Field] = value; }

    public string Name { get => GetValue<string>(Iso3166Fields.Name.Field); set => this[Iso3166Fields.Name.Field] = value; }
}
