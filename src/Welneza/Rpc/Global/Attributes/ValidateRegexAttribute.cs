using System.ComponentModel.DataAnnotations;
using Welneza.Rpc.Global.Helpers;
using Welneza.Rpc.Global.Types;
using Welneza.Rpc.Global.Validation;
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Attributes
{
    public sealed class ValidateRegexAttribute : ValidationAttribute
    {
        public ValidateRegexAttribute(RegexValidationType validationType = RegexValidationType.None, bool allowEmpty = false)
        {
            this.AllowEmpty = allowEmpty;
            this.ValidationType = validationType;
        }

        public bool AllowEmpty { get; }

        public RegexValidationType ValidationType { get; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value is string strVal)
            {
                var isValEmpty = string.IsNullOrWhiteSpace(strVal);
                if (AllowEmpty && isValEmpty)
                {
                    return ValidationResult.Success;
                }

                if (!AllowEmpty && isValEmpty)
                {
                    return new ValidationResult(this.FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
                }

                if (validationContext.ObjectInstance is IRegexValidatable regexValidatable
                    && regexValidatable.ValidationType != RegexValidationType.None
                    && !strVal.ApplyRegexValidation(regexValidatable.ValidationType))
                {
                    return new ValidationResult(this.FormatErrorMessage(ValidationHelper.GetSource(validationContext)) + " " + TranslationManager.Translate("RegexValidationType", regexValidatable.ValidationType.ToString()));
                }

                if (this.ValidationType != RegexValidationType.None
                    && !strVal.ApplyRegexValidation(this.ValidationType))
                {
                    return new ValidationResult(this.FormatErrorMessage(ValidationHelper.GetSource(validationContext)) + " " + TranslationManager.Translate("RegexValidationType", this.ValidationType.ToString()));
                }
            }

            return ValidationResult.Success;
        }
    }
}
