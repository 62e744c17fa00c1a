// Replacement of part of the maker's framework (QuaraNo.Common.Toolkix): Dutch postcode and address parsing.
using System.Text.RegularExpressions;

namespace QuaraNo.Common.Toolkix;

/// <summary>Outcome of a Toolkix lookup.</summary>
public enum KixStatus
{
    Success,
    InvalidPostcode,
    InvalidAddress,
}

/// <summary>A Dutch postcode with street name and house number.</summary>
public class KixModel
{
    public KixStatus Status { get; set; }
    public string Postcode { get; set; }
    public string Straatnaam { get; set; }
    public string Huisnummer { get; set; }
}

/// <summary>Reads a Dutch postcode and an address line ("street number[addition]").</summary>
public partial class Toolkix
{
    [GeneratedRegex(@"^([1-9][0-9]{3}) ?([A-Za-z]{2})$")]
    private static partial Regex PostcodePattern();

    // The street is greedy, so the last number on the line is the house number ("Plein 1940 3").
    [GeneratedRegex(@"^(?<street>.*\p{L}.*),?\s+(?<nr>[1-9][0-9]{0,5})(?<add>(?:\s*[-/]?\s*[\p{L}\d]{1,6}){0,2})$")]
    private static partial Regex AddressPattern();

    /// <summary>Parses both parts; Status is Success only when postcode, street and house number all parse.</summary>
    public KixModel Set(string zipcode, string address)
    {
        KixModel kix = new();
        Match pc = PostcodePattern().Match(zipcode.Slim() ?? "");
        Match ad = AddressPattern().Match(address.Slim() ?? "");
        if (pc.Success)
        {
            kix.Postcode = pc.Groups[1].Value + pc.Groups[2].Value.ToUpperInvariant();
        }
        if (ad.Success)
        {
            kix.Straatnaam = ad.Groups["street"].Value.TrimEnd(',');
            kix.Huisnummer = (ad.Groups["nr"].Value + ad.Groups["add"].Value).Slim();
        }
        kix.Status = !pc.Success ? KixStatus.InvalidPostcode : !ad.Success ? KixStatus.InvalidAddress : KixStatus.Success;
        return kix;
    }
}
