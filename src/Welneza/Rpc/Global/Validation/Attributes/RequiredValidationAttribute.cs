/*
 * Runs the framework's required check and replaces its message with the translated "Required"
 * text, prefixed by the member's translated name. The enum, Guid and conditional required
 * attributes derive from it and reuse this message.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public class RequiredValidationAttribute : RequiredAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (base.IsValid(value, validationContext) == ValidationResult.Success)
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
        }

        public override string FormatErrorMessage(string name)
        {
            // A set ErrorMessage serves as the translation key instead.
            return ValidationHelper.FormatMessage(
                ErrorMessage == null
                    ? Localization.TranslationManager.Translate("Validation", "Required")
                    : Localization.TranslationManager.Translate(null, ErrorMessage), name);
        }
    }
}
