// Replacement of part of the maker's framework (QuaraNo.Cms.Lucene.Models): models that receive the search score.
namespace QuaraNo.Cms.Lucene.Models;

/// <summary>A model whose query results get the Lucene score.</summary>
public interface LuceneScoreModel
{
    /// <summary>The score of the hit, set on query results.</summary>
    float? Score { get; set; }
}
