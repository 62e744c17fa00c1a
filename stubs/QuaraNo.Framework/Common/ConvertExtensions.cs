// Replacement of part of the maker's framework (QuaraNo.Common.Extensions): tolerant conversions.
using System.Globalization;

namespace QuaraNo.Common.Extensions;

/// <summary>Tolerant parsing and small value helpers.</summary>
public static class ConvertExtensions
{
    private static readonly string[] DateFormats =
    {
        "yyyy-M-d", "d-M-yyyy", "d/M/yyyy", "d.M.yyyy", "yyyy/M/d",
        "yyyy-M-d H:m", "yyyy-M-d H:m:s", "yyyy-M-dTH:m", "yyyy-M-dTH:m:s", "yyyy-M-dTH:m:s.FFFFFFF", "yyyy-M-dTH:m:sK", "yyyy-M-dTH:m:s.FFFFFFFK",
        "d-M-yyyy H:m", "d-M-yyyy H:m:s", "d/M/yyyy H:m", "d/M/yyyy H:m:s",
    };

    /// <summary>Parses the text as T (numbers, dates, bool, enums, Guid, nullable or not); default(T) when it doesn't parse.</summary>
    public static T To<T>(this string value)
    {
        object result = Parse(value?.Trim(), Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        return result is T t ? t : default;
    }

    private static object Parse(string s, Type type)
    {
        if (type == typeof(string))
        {
            return s;
        }
        if (string.IsNullOrEmpty(s))
        {
            return null;
        }
        CultureInfo inv = CultureInfo.InvariantCulture;
        if (type == typeof(DateTime))
        {
            return DateTime.TryParseExact(s, DateFormats, inv, DateTimeStyles.AllowWhiteSpaces, out DateTime d) ? d : null;
        }
        if (type.IsEnum)
        {
            return Enum.TryParse(type, s, true, out object e) && Enum.IsDefined(type, e) ? e : null;
        }
        if (type == typeof(bool))
        {
            return bool.TryParse(s, out bool b) ? b : s == "1" ? true : s == "0" ? false : null;
        }
        if (type == typeof(Guid))
        {
            return Guid.TryParse(s, out Guid g) ? g : null;
        }
        if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
        {
            // A lone comma is taken as the decimal separator ("12,5").
            if (s.Contains(',') && !s.Contains('.'))
            {
                s = s.Replace(',', '.');
            }
            return decimal.TryParse(s, NumberStyles.Number, inv, out decimal m) ? Convert.ChangeType(m, type, inv) : null;
        }
        if (type.IsPrimitive)
        {
            try
            {
                return Convert.ChangeType(decimal.Parse(s, NumberStyles.Integer, inv), type, inv);
            }
            catch (Exception ex) when (ex is FormatException or OverflowException or InvalidCastException)
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>The date part, or null.</summary>
    public static DateTime? Date(this DateTime? value) => value?.Date;

    /// <summary>Union of both lists, ignoring case (first spelling wins); null when both are empty.</summary>
    public static List<string> CombineIgnoreCase(this List<string> list, List<string> other)
    {
        List<string> result = (list ?? new()).Concat(other ?? new()).Where(s => !string.IsNullOrEmpty(s))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        return result.Count == 0 ? null : result;
    }
}
