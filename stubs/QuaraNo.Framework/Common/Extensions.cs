// Replacement of part of the maker's framework (root namespace QuaraNo): collection and string helpers.
using System.Text.RegularExpressions;

namespace QuaraNo;

/// <summary>Null-safe helpers for sequences and lists.</summary>
public static class IEnumerableExtensions
{
    /// <summary>True for null or an empty sequence.</summary>
    public static bool IsEmpty<T>(this IEnumerable<T> list) => list == null || !list.Any();

    /// <summary>Adds the item unless it is null; returns the list.</summary>
    public static List<T> AddNotNull<T>(this List<T> list, T item)
    {
        if (item != null)
        {
            list.Add(item);
        }
        return list;
    }

    /// <summary>Adds each item that is not null; returns the list.</summary>
    public static List<T> AddNotNull<T>(this List<T> list, IEnumerable<T> items)
    {
        if (items != null)
        {
            list.AddRange(items.Where(i => i != null));
        }
        return list;
    }

    /// <summary>Joins the parts that are not null or empty with the separator.</summary>
    public static string Combine(this IEnumerable<string> parts, string separator) =>
        parts == null ? null : string.Join(separator, parts.Where(p => !string.IsNullOrEmpty(p)));
}

/// <summary>String helpers.</summary>
public static partial class StringExtensions
{
    [GeneratedRegex(@"\s+")]
    private static partial Regex WhiteSpace();

    /// <summary>Trims and folds inner white space to one space; null stays null.</summary>
    public static string Slim(this string value) => value == null ? null : WhiteSpace().Replace(value.Trim(), " ");
}
