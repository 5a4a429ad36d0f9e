// Stand-in for the DevKit framework: the email validation attribute.
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Core.Attributes;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class ValidateEmailAttribute : ValidationAttribute
{
    // A missing value passes; Required reports it.
    public override bool IsValid(object? value) => value is null || InputValidator.IsValidEmail(value.ToString()!);
}
