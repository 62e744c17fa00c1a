// Replacement of part of the maker's framework (QuaraNo.Cms): paged list requests.
using QuaraNo.Orm;

namespace QuaraNo.Cms;

/// <summary>A request for one page of a list.</summary>
public interface iPagerModel
{
    int? Page { get; set; }
    int? PageSize { get; set; }
    string SortField { get; set; }
    OrderByDirection SortDirection { get; set; }
}

/// <summary>A paged list request with a filter; pages are counted from 1.</summary>
public class AutoloadModel<TFilter> : iPagerModel
{
    public TFilter Filter { get; set; }
    public int? Page { get; set; } = 1;
    public int? PageSize { get; set; } = 20;
    public string SortField { get; set; }
    public OrderByDirection SortDirection { get; set; }

    /// <summary>The sort field parsed as enum <typeparamref name="T"/> (case ignored), or null.</summary>
    public T SortFieldAs<T>()
    {
        Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        return Enum.TryParse(type, SortField, true, out object value) ? (T)value : default;
    }
}

/// <summary>Applies a pager to a query.</summary>
public static class QueryPagerExtensions
{
    public static Query UsePager(this Query query, iPagerModel pager)
    {
        int size = pager?.PageSize ?? 20;
        query.Limit = size;
        query.Offset = size * Math.Max((pager?.Page ?? 1) - 1, 0);
        return query;
    }
}
