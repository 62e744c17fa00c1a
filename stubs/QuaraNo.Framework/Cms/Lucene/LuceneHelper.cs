// Replacement of part of the maker's framework (QuaraNo.Cms.Lucene): the registry of per-model Lucene indexes.
namespace QuaraNo.Cms.Lucene;

/// <summary>Gives one cached indexer per model type, each in its own sub-folder of the index folder.</summary>
public class LuceneHelper
{
    private readonly string _indexFolder;
    private readonly Dictionary<Type, object> _indexers = new();

    public LuceneHelper(string indexFolder)
    {
        _indexFolder = indexFolder;
    }

    /// <summary>The indexer of model type T.</summary>
    public LuceneModelIndexer<T> Get<T>() where T : class, new()
    {
        lock (_indexers)
        {
            if (!_indexers.TryGetValue(typeof(T), out object indexer))
            {
                indexer = new LuceneModelIndexer<T>(Path.Combine(_indexFolder, typeof(T).FullName));
                _indexers.Add(typeof(T), indexer);
            }
            return (LuceneModelIndexer<T>)indexer;
        }
    }
}
