// Replacement of part of the maker's framework (QuaraNo.Common.Lucene): the attribute that marks model properties for the Lucene index.
namespace QuaraNo.Common.Lucene;

/// <summary>How much a matching field counts in a query.</summary>
public enum FieldWeight
{
    Normal,
    High
}

/// <summary>Marks a model property as indexed by LuceneModelIndexer and says how.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class LuceneIndexAttribute : Attribute
{
    /// <summary>Stores the value so that results carry it.</summary>
    public bool AddToResult { get; set; }

    /// <summary>The value is the document's key (stored, exact).</summary>
    public bool UniqueInResult { get; set; }

    /// <summary>Indexes the value as analysed text.</summary>
    public bool Analyze { get; set; }

    /// <summary>Indexes the whole value as one lower-cased term.</summary>
    public bool ExactMatch { get; set; }

    /// <summary>A query value for this property must match.</summary>
    public bool Must { get; set; }

    /// <summary>A query value for this property filters the result (must match).</summary>
    public bool Filter { get; set; }

    /// <summary>Weight of a match on this property.</summary>
    public FieldWeight Weight { get; set; }

    /// <summary>Languages ("NL", "EN", "DE") whose analysers also index the analysed value.</summary>
    public string[] Languages { get; set; }
}
