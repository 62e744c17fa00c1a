// Replacement of part of the maker's framework (QuaraNo.Cms.Validation): validation attributes.
using System.ComponentModel.DataAnnotations;
using System.Numerics;
using PhoneNumbers;
using QuaraNo.Common;
using QuaraNo.Common.Extensions;

namespace QuaraNo.Cms.Validation;

/// <summary>A well-formed e-mail address; empty passes.</summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class CmsEmailAttribute : ValidationAttribute
{
    public CmsEmailAttribute() : base("The {0} field is not a valid e-mail address.")
    {
    }

    public override bool IsValid(object value)
    {
        string text = value as string;
        return value == null || text == "" || (text != null && FormattedAs.EmailAddress(ref text));
    }
}

/// <summary>A valid phone number for the registered PhoneNumberUtilWithCountry; without one only international numbers (+...) can pass. Empty passes.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class CmsPhoneNumberAttribute : ValidationAttribute
{
    public CmsPhoneNumberAttribute() : base("The {0} field is not a valid phone number.")
    {
    }

    public override bool RequiresValidationContext => true;

    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        string text = value as string;
        if (value == null || text == "")
        {
            return ValidationResult.Success;
        }
        PhoneNumberUtilWithCountry util = validationContext.GetService(typeof(PhoneNumberUtilWithCountry)) as PhoneNumberUtilWithCountry;
        bool valid = text != null && (util != null
            ? util.IsValid(text)
            : text.TrimStart().StartsWith('+') && new PhoneNumberUtilWithCountry(PhoneNumberUtil.GetInstance(), null).IsValid(text));
        return valid ? ValidationResult.Success : this.Fail(validationContext);
    }
}

internal static class ValidationAttributeExtensions
{
    /// <summary>The attribute's error for the member being validated.</summary>
    internal static ValidationResult Fail(this ValidationAttribute attribute, ValidationContext context) =>
        new(attribute.FormatErrorMessage(context.DisplayName), context.MemberName == null ? null : new[] { context.MemberName });
}

/// <summary>An IBAN whose ISO 13616 mod-97 check digits are right (spaces and case ignored). Empty passes.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class IBANAttribute : ValidationAttribute
{
    public IBANAttribute() : base("The {0} field is not a valid IBAN.")
    {
    }

    public override bool IsValid(object value)
    {
        if (value == null || value as string == "")
        {
            return true;
        }
        string iban = (value as string)?.Replace(" ", "").ToUpperInvariant();
        if (iban == null || iban.Length < 15 || iban.Length > 34 || !iban[..2].All(char.IsAsciiLetterUpper) || !iban[2..4].All(char.IsAsciiDigit)
            || !iban.All(char.IsAsciiLetterOrDigit))
        {
            return false;
        }
        string digits = string.Concat((iban[4..] + iban[..4]).Select(c => char.IsAsciiDigit(c) ? c.ToString() : (c - 'A' + 10).ToString()));
        return BigInteger.Parse(digits) % 97 == 1;
    }
}

/// <summary>A date without a time of day. Empty passes.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class DateAttribute : ValidationAttribute
{
    public DateAttribute() : base("The {0} field must be a date without a time of day.")
    {
    }

    public override bool IsValid(object value) => value switch
    {
        null or "" => true,
        DateTime d => d.TimeOfDay == TimeSpan.Zero,
        string s => s.To<DateTime?>() is { } d && d.TimeOfDay == TimeSpan.Zero,
        _ => false,
    };
}

/// <summary>A birth date giving an age today, in whole years, from MinimumAge to MaximumAge. Empty passes.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class CmsValidBirthDateAttribute : ValidationAttribute
{
    public CmsValidBirthDateAttribute() : base("The {0} field must give an age from {1} to {2} years.")
    {
    }

    public int MinimumAge { get; set; }

    public int MaximumAge { get; set; } = 150;

    public override string FormatErrorMessage(string name) => string.Format(ErrorMessageString, name, MinimumAge, MaximumAge);

    public override bool IsValid(object value)
    {
        if (value == null || value as string == "")
        {
            return true;
        }
        DateTime? birth = value is DateTime d ? d : (value as string).To<DateTime?>();
        if (birth == null)
        {
            return false;
        }
        DateTime today = DateTime.Today;
        int age = today.Year - birth.Value.Year;
        if (birth.Value.Date > today.AddYears(-age))
        {
            age--;
        }
        return age >= MinimumAge && age <= MaximumAge;
    }
}
