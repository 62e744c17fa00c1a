// Replacement of part of the maker's framework (QuaraNo.Cms.Validation): phone numbers for the configured country.
using PhoneNumbers;

namespace QuaraNo.Cms.Validation;

/// <summary>libphonenumber with the country (ISO 3166 alpha-2, e.g. "NL") whose national form is accepted.</summary>
public class PhoneNumberUtilWithCountry
{
    public PhoneNumberUtilWithCountry(PhoneNumberUtil util, string country)
    {
        Util = util;
        Country = country;
    }

    public PhoneNumberUtil Util { get; }

    public string Country { get; }

    /// <summary>E.164 when the number is valid, else the input slimmed.</summary>
    public string Normalize(string number) => NormalizeOrNull(number) ?? number.Slim();

    /// <summary>E.164 when the number is valid, else null.</summary>
    public string NormalizeOrNull(string number) => TryParse(number) is { } phone ? Util.Format(phone, PhoneNumberFormat.E164) : null;

    /// <summary>True when the number parses and is valid.</summary>
    public bool IsValid(string number) => TryParse(number) != null;

    private PhoneNumber TryParse(string number)
    {
        if (string.IsNullOrWhiteSpace(number))
        {
            return null;
        }
        try
        {
            PhoneNumber phone = Util.Parse(number, Country);
            return Util.IsValidNumber(phone) ? phone : null;
        }
        catch (NumberParseException)
        {
            return null;
        }
    }
}
