/*
 * Checks a member with one PhoneAttribute that each attribute instance keeps and reuses. When that
 * fails, it returns a translated phone-number message prefixed by the member's translated name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class PhoneNumberValidationAttribute : ValidationAttribute
    {
        private readonly PhoneAttribute _internal = new PhoneAttribute();

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // PhoneAttribute accepts null, so an absent value passes and only present text is
            // checked for phone format.
            if (_internal.IsValid(value))
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
        }

        public override string FormatErrorMessage(string name)
        {
            return ValidationHelper.FormatMessage(
                ErrorMessage == null
                    ? Localization.TranslationManager.Translate("Validation", "InvalidPhoneNumber")
                    : Localization.TranslationManager.Translate(null, ErrorMessage), name);
        }
    }
}
