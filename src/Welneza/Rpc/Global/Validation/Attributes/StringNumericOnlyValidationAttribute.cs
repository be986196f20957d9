/*
 * Accepts a value whose string form holds only the digits 0 to 9. Null and empty text are allowed
 * unless AllowNull is false. Failure gives a translated message prefixed by the member's
 * translated name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class StringNumericOnlyValidationAttribute : ValidationAttribute
    {
        public bool AllowNull { get; set; }

        /// <summary>
        /// \z anchors at the true end of input, so "123" followed by a newline is rejected where $
        /// would accept it; [0-9] also rejects digits of other scripts that \d would match.
        /// </summary>
        private readonly Regex _regexPattern = new Regex(@"^[0-9]+\z");

        public StringNumericOnlyValidationAttribute(bool allowNull = true)
        {
            AllowNull = allowNull;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (AllowNull)
            {
                // Empty text passes only here; with AllowNull false, the + in the pattern makes
                // empty text fail.
                if (string.IsNullOrEmpty(value?.ToString()))
                {
                    return ValidationResult.Success;
                }
            }

            // Any type is checked through its ToString, so an int 42 passes while -42 fails on the
            // sign.
            if (value == null || !_regexPattern.IsMatch(value.ToString()))
            {
                return new ValidationResult(FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
            }

            return ValidationResult.Success;
        }

        public override string FormatErrorMessage(string name)
        {
            return ValidationHelper.FormatMessage(
                ErrorMessage == null
                    ? Localization.TranslationManager.Translate("Validation", "InvalidNumberSequence")
                    : Localization.TranslationManager.Translate(null, ErrorMessage), name);
        }
    }
}
