// Replacement of part of the maker's framework (QuaraNo.Cms.Entities): mutation kinds and the tag field mapping.
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities;

/// <summary>The kind of change made to a record.</summary>
public enum TypeOfMutation
{
    Create,
    Insert,
    Update,
    Delete,
    Merge,
}

/// <summary>Tag contexts of the CMS.</summary>
public enum TagFieldIndex
{
    Naw,
}

/// <summary>Ties a list of tag strings on a model to the CMS tag storage of a context.</summary>
/// <summary>Ties a model property to the CMS tag text of the given context.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class TagFieldAttribute : EntityFieldReferenceAttribute
{
    public TagFieldAttribute(TagFieldIndex index)
    {
        Index = index;
    }

    public TagFieldIndex Index { get; }

    /// <summary>The tag text column.</summary>
    public override iEntityField Field => TagFields.Tag;
}
