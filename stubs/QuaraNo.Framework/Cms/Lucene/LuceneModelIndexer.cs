// Replacement of part of the maker's framework (QuaraNo.Cms.Lucene): indexes and searches models by their [LuceneIndex] properties.
using System.Collections;
using System.Globalization;
using System.Reflection;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.De;
using Lucene.Net.Analysis.En;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Nl;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using QuaraNo.Cms.Lucene.Models;
using QuaraNo.Common.Lucene;
using LuceneDirectory = Lucene.Net.Store.Directory;

namespace QuaraNo.Cms.Lucene;

/// <summary>An indexed model property and the name of its index field.</summary>
public class LuceneModelIndexerField
{
    public PropertyInfo Property { get; set; }

    public string IndexName { get; set; }

    internal LuceneIndexAttribute Index { get; set; }

    internal string ExactName => Index.Analyze ? IndexName + "_exact" : IndexName;

    internal bool Exact => Index.ExactMatch || Index.UniqueInResult || !Index.Analyze;

    internal IEnumerable<string> LanguageNames => !Index.Analyze || Index.Languages == null
        ? Enumerable.Empty<string>()
        : Index.Languages.Where(l => LuceneModelIndexerAnalyzers.ByLanguage.ContainsKey(l.ToUpperInvariant()))
            .Select(l => IndexName + "_" + l.ToLowerInvariant());
}

/// <summary>The analysers used for analysed fields.</summary>
internal static class LuceneModelIndexerAnalyzers
{
    public const LuceneVersion Version = LuceneVersion.LUCENE_48;

    public static readonly Dictionary<string, Func<Analyzer>> ByLanguage = new()
    {
        ["NL"] = () => new DutchAnalyzer(Version),
        ["EN"] = () => new EnglishAnalyzer(Version),
        ["DE"] = () => new GermanAnalyzer(Version)
    };
}

/// <summary>Keeps a Lucene index of models of type T in one folder and queries it by example.</summary>
public class LuceneModelIndexer<T> where T : class, new()
{
    private const string DateFormat = "yyyy-MM-dd";
    private readonly LuceneDirectory _directory;
    private readonly Analyzer _analyzer;
    private readonly List<LuceneModelIndexerField> _fields;
    private readonly LuceneModelIndexerField _key;
    private readonly object _writeLock = new();

    internal LuceneModelIndexer(string folder)
    {
        _directory = FSDirectory.Open(folder);
        _fields = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
            .Select(p => new LuceneModelIndexerField { Property = p, IndexName = p.Name, Index = p.GetCustomAttribute<LuceneIndexAttribute>(true) })
            .Where(f => f.Index != null)
            .DistinctBy(f => f.IndexName)
            .ToList();
        _key = _fields.FirstOrDefault(f => f.Index.UniqueInResult);
        Dictionary<string, Analyzer> perField = new();
        foreach (LuceneModelIndexerField field in _fields.Where(f => f.Index.Analyze && f.Index.Languages != null))
        {
            foreach (string language in field.Index.Languages.Select(l => l.ToUpperInvariant()).Distinct())
            {
                if (LuceneModelIndexerAnalyzers.ByLanguage.TryGetValue(language, out Func<Analyzer> create))
                {
                    perField[field.IndexName + "_" + language.ToLowerInvariant()] = create();
                }
            }
        }
        _analyzer = new PerFieldAnalyzerWrapper(new StandardAnalyzer(LuceneModelIndexerAnalyzers.Version, CharArraySet.Empty), perField);
    }

    /// <summary>The [LuceneIndex] properties of T.</summary>
    public IEnumerable<LuceneModelIndexerField> ModelProperties => _fields;

    /// <summary>Replaces the whole index with these models.</summary>
    public void CreateIndex(List<T> models)
    {
        Write(OpenMode.CREATE, writer =>
        {
            foreach (T model in models)
            {
                writer.AddDocument(ToDocument(model));
            }
        });
    }

    /// <summary>Replaces the document with the model's key by the model.</summary>
    public void AddOrUpdateDocument(T model)
    {
        Term key = KeyTerm(model);
        Write(OpenMode.CREATE_OR_APPEND, writer =>
        {
            if (key == null)
            {
                writer.AddDocument(ToDocument(model));
            }
            else
            {
                writer.UpdateDocument(key, ToDocument(model));
            }
        });
    }

    /// <summary>Removes the document with the model's key.</summary>
    public void DeleteFromIndex(T model)
    {
        Term key = KeyTerm(model);
        if (key != null)
        {
            Write(OpenMode.CREATE_OR_APPEND, writer => writer.DeleteDocuments(key));
        }
    }

    /// <summary>Every document in the index as a model; empty when there is no index yet.</summary>
    public List<T> ReadIndex()
    {
        List<T> result = new();
        if (!DirectoryReader.IndexExists(_directory))
        {
            return result;
        }
        using DirectoryReader reader = DirectoryReader.Open(_directory);
        IBits live = MultiFields.GetLiveDocs(reader);
        for (int i = 0; i < reader.MaxDoc; i++)
        {
            if (live == null || live.Get(i))
            {
                result.Add(ToModel(reader.Document(i), null));
            }
        }
        return result;
    }

    /// <summary>Models matching the non-empty indexed properties of the query model, best first, with their score.</summary>
    public IEnumerable<T> QueryIndex(T queryModel)
    {
        List<T> result = new();
        BooleanQuery query = new();
        foreach (LuceneModelIndexerField field in _fields)
        {
            List<string> values = Texts(field.Property.GetValue(queryModel));
            bool required = field.Index.Must || field.Index.Filter;
            Query clause = values.Count == 0 ? null : FieldQuery(field, values, required);
            if (clause == null)
            {
                continue;
            }
            if (field.Index.Weight == FieldWeight.High)
            {
                clause.Boost = 3f;
            }
            query.Add(clause, required ? Occur.MUST : Occur.SHOULD);
        }
        if (query.Clauses.Count == 0 || !DirectoryReader.IndexExists(_directory))
        {
            return result;
        }
        if (query.Clauses.Any(c => c.Occur == Occur.SHOULD))
        {
            query.MinimumNumberShouldMatch = 1;
        }
        using DirectoryReader reader = DirectoryReader.Open(_directory);
        IndexSearcher searcher = new(reader);
        foreach (ScoreDoc hit in searcher.Search(query, Math.Max(1, reader.MaxDoc)).ScoreDocs)
        {
            result.Add(ToModel(searcher.Doc(hit.Doc), hit.Score));
        }
        return result;
    }

    private void Write(OpenMode mode, Action<IndexWriter> apply)
    {
        lock (_writeLock)
        {
            using IndexWriter writer = new(_directory, new IndexWriterConfig(LuceneModelIndexerAnalyzers.Version, _analyzer) { OpenMode = mode });
            apply(writer);
            writer.Commit();
        }
    }

    private Term KeyTerm(T model)
    {
        string value = _key == null ? null : Texts(_key.Property.GetValue(model)).FirstOrDefault();
        return value == null ? null : new Term(_key.ExactName, value.ToLowerInvariant());
    }

    private Document ToDocument(T model)
    {
        Document document = new();
        foreach (LuceneModelIndexerField field in _fields)
        {
            foreach (string value in Texts(field.Property.GetValue(model)))
            {
                if (field.Index.Analyze)
                {
                    document.Add(new TextField(field.IndexName, value, Field.Store.NO));
                    foreach (string language in field.LanguageNames)
                    {
                        document.Add(new TextField(language, value, Field.Store.NO));
                    }
                }
                if (field.Exact)
                {
                    document.Add(new StringField(field.ExactName, value.ToLowerInvariant(), Field.Store.NO));
                }
                if (field.Index.AddToResult || field.Index.UniqueInResult)
                {
                    document.Add(new StoredField(field.IndexName, value));
                }
            }
        }
        return document;
    }

    private Query FieldQuery(LuceneModelIndexerField field, List<string> values, bool required)
    {
        // Any value may match; per value either the analysed or the exact form may match.
        BooleanQuery anyValue = new();
        foreach (string value in values)
        {
            BooleanQuery eitherForm = new();
            if (field.Index.Analyze)
            {
                // Required: every word of the value as a whole word. Optional: any word or start of a word.
                BooleanQuery words = new();
                foreach (string token in Tokens(field.IndexName, value))
                {
                    Term term = new(field.IndexName, token);
                    words.Add(required ? new TermQuery(term) : new PrefixQuery(term), required ? Occur.MUST : Occur.SHOULD);
                }
                if (!required)
                {
                    foreach (string language in field.LanguageNames)
                    {
                        foreach (string token in Tokens(language, value))
                        {
                            words.Add(new TermQuery(new Term(language, token)), Occur.SHOULD);
                        }
                    }
                }
                if (words.Clauses.Count > 0)
                {
                    eitherForm.Add(words, Occur.SHOULD);
                }
            }
            if (field.Exact)
            {
                eitherForm.Add(new TermQuery(new Term(field.ExactName, value.ToLowerInvariant())), Occur.SHOULD);
            }
            if (eitherForm.Clauses.Count > 0)
            {
                anyValue.Add(eitherForm, Occur.SHOULD);
            }
        }
        return anyValue.Clauses.Count > 0 ? anyValue : null;
    }

    private List<string> Tokens(string fieldName, string text)
    {
        List<string> tokens = new();
        using TokenStream stream = _analyzer.GetTokenStream(fieldName, text);
        ICharTermAttribute term = stream.AddAttribute<ICharTermAttribute>();
        stream.Reset();
        while (stream.IncrementToken())
        {
            tokens.Add(term.ToString());
        }
        stream.End();
        return tokens;
    }

    private T ToModel(Document document, float? score)
    {
        T model = new();
        foreach (LuceneModelIndexerField field in _fields.Where(f => (f.Index.AddToResult || f.Index.UniqueInResult) && f.Property.GetSetMethod() != null))
        {
            string[] values = document.GetValues(field.IndexName);
            if (values.Length > 0)
            {
                field.Property.SetValue(model, FromTexts(field.Property.PropertyType, values));
            }
        }
        if (score != null && model is LuceneScoreModel scored)
        {
            scored.Score = score;
        }
        return model;
    }

    /// <summary>The non-empty text values of a property value: one per list item.</summary>
    private static List<string> Texts(object value)
    {
        IEnumerable items = value is string or null || value is not IEnumerable list ? new[] { value } : list;
        return items.Cast<object>().Select(Text).Where(t => !string.IsNullOrEmpty(t)).ToList();
    }

    private static string Text(object value) => value switch
    {
        null or DBNull => null,
        DateTime date => date.ToString(DateFormat, CultureInfo.InvariantCulture),
        bool flag => flag ? "true" : "false",
        Enum => value.ToString(),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString()
    };

    private static object FromTexts(Type type, string[] values)
    {
        if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
        {
            Type itemType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(string);
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (string value in values)
            {
                list.Add(FromText(itemType, value));
            }
            return list;
        }
        return FromText(type, values[0]);
    }

    private static object FromText(Type type, string value)
    {
        Type target = Nullable.GetUnderlyingType(type) ?? type;
        if (target == typeof(string))
        {
            return value;
        }
        if (target.IsEnum)
        {
            return Enum.Parse(target, value, true);
        }
        if (target == typeof(DateTime))
        {
            return DateTime.ParseExact(value, DateFormat, CultureInfo.InvariantCulture);
        }
        return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
    }
}
