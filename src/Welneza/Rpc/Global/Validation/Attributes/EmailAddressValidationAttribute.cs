/*
 * Checks a member as an email address only when it holds non-blank text, using the framework's
 * EmailAddressAttribute. Failure gives a translated message prefixed by the member's translated
 * name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class EmailAddressValidationAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // Null and any non-string value pass here, so pair this with a required check when an
            // address must be present.
            if (!(value is string email))
            {
                return ValidationResult.Success;
            }

            // Empty or whitespace text also passes, so an optional address field may be left
            // blank.
            if (string.IsNullOrWhiteSpace(email))
            {
                return ValidationResult.Success;
            }

            if (new EmailAddressAttribute().IsValid(email))
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
        }

        public override string FormatErrorMessage(string name)
        {
            return ValidationHelper.FormatMessage(
                ErrorMessage == null
                    ? Localization.TranslationManager.Translate("Validation", "InvalidEmailAddress")
                    : Localization.TranslationManager.Translate(null, ErrorMessage), name);
        }
    }
}
