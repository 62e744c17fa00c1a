// Replacement of part of the maker's framework (QuaraNo.Cms.Entities): conditional required validation.
using System.Collections;
using System.ComponentModel.DataAnnotations;
using QuaraNo.Cms.Validation;

namespace QuaraNo.Cms.Entities;

/// <summary>Required (not null, not blank, not an empty list) when another property's value has the same name as Value.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public class RequiredIfAttribute : ValidationAttribute
{
    public RequiredIfAttribute(string otherProperty, object value) : base("The {0} field is required.")
    {
        OtherProperty = otherProperty;
        Value = value;
    }

    public string OtherProperty { get; }

    public object Value { get; }

    public override bool RequiresValidationContext => true;

    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        object other = validationContext.ObjectType.GetProperty(OtherProperty)?.GetValue(validationContext.ObjectInstance);
        bool applies = string.Equals(other?.ToString(), Value?.ToString(), StringComparison.Ordinal);
        bool empty = value switch
        {
            null => true,
            string s => string.IsNullOrWhiteSpace(s),
            ICollection c => c.Count == 0,
            _ => false,
        };
        return applies && empty ? this.Fail(validationContext) : ValidationResult.Success;
    }
}
