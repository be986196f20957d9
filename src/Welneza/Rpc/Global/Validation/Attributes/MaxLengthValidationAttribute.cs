/*
 * Applies the framework's maximum length check. On failure it gives a translated message with the
 * limit filled into {0}, prefixed by the member's translated name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class MaxLengthValidationAttribute : MaxLengthAttribute
    {
        public MaxLengthValidationAttribute(int length) : base(length)
        { }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The base check accepts null, so an absent value passes; with a limit of 50, a
            // 51-character string fails.
            if (base.IsValid(value, validationContext) == ValidationResult.Success)
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
        }

        public override string FormatErrorMessage(string name)
        {
            // With a limit of 50, a {0} in the translated text becomes "50".
            return ValidationHelper.FormatMessage(
                ErrorMessage == null
                    ? string.Format(Localization.TranslationManager.Translate("Validation", "MaxLength"), Length)
                    : string.Format(Localization.TranslationManager.Translate(null, ErrorMessage), Length), name);
        }
    }
}
