// Replacement of part of the maker's framework (QuaraNo.Common): format checks, cached method output, enum aliases.
using System.Net.Mail;

namespace QuaraNo.Common;

/// <summary>Checks whether text has a given format.</summary>
public static class FormattedAs
{
    /// <summary>True for a well-formed e-mail address (its domain has a dot); the value is trimmed in place.</summary>
    public static bool EmailAddress(ref string value)
    {
        value = value?.Trim();
        if (string.IsNullOrEmpty(value) || value.Any(char.IsWhiteSpace) || !MailAddress.TryCreate(value, out MailAddress mail) || mail.Address != value)
        {
            return false;
        }
        string[] labels = mail.Host.Split('.');
        return labels.Length > 1 && labels.All(l => l.Length > 0) && labels[^1].Length > 1;
    }
}

/// <summary>Computes a value on first use and keeps it until ForceUpdate; thread-safe.</summary>
public class CacheMethodOutput<T> : Caching.ICacheControl
{
    private readonly Func<T> _method;
    private readonly object _sync = new();
    private bool _hasValue;
    private T _value;

    public CacheMethodOutput(Func<T> method)
    {
        _method = method;
    }

    /// <summary>The cached value, computed when there is none.</summary>
    public T GetObject()
    {
        lock (_sync)
        {
            if (!_hasValue)
            {
                _value = _method();
                _hasValue = true;
            }
            return _value;
        }
    }

    /// <summary>Drops the cached value so the next GetObject computes it again.</summary>
    public void ForceUpdate()
    {
        lock (_sync)
        {
            _hasValue = false;
            _value = default;
        }
    }
}

/// <summary>Other spellings accepted for an enum member.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnumAlternativeNamesAttribute : Attribute
{
    public EnumAlternativeNamesAttribute(params string[] names)
    {
        Names = names;
    }

    public string[] Names { get; }
}
