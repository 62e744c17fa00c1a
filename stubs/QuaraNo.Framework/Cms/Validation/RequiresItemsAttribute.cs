// Replacement of part of the maker's framework (QuaraNo.Cms.Common): list size validation.
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace QuaraNo.Cms.Common;

/// <summary>A collection holding from Min to Max items; null counts as none.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class RequiresItemsAttribute : ValidationAttribute
{
    public RequiresItemsAttribute(int min, int max) : base("The {0} field must have from {1} to {2} items.")
    {
        Min = min;
        Max = max;
    }

    public int Min { get; }

    public int Max { get; }

    public override string FormatErrorMessage(string name) => string.Format(ErrorMessageString, name, Min, Max);

    public override bool IsValid(object value)
    {
        int? count = value == null ? 0 : (value as ICollection)?.Count;
        return count >= Min && count <= Max;
    }
}
