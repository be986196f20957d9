/*
 * Wraps the framework's range check with the same three ways of giving bounds: ints, doubles, or
 * strings converted to a named type. Failure gives a translated message with {0} set to Minimum
 * and {1} to Maximum, prefixed by the member's translated name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class RangeValidationAttribute : RangeAttribute
    {
        public RangeValidationAttribute(int minimum, int maximum) : base(minimum, maximum)
        { }

        public RangeValidationAttribute(double minimum, double maximum) : base(minimum, maximum)
        { }

        /// <summary>
        /// Both bounds are text converted to the given type, which allows bounds such as decimals
        /// or dates that C# cannot take as attribute arguments.
        /// </summary>
        public RangeValidationAttribute(Type type, string minimum, string maximum) : base(type, minimum, maximum)
        { }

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
            // For bounds 1 and 10, the translated text gets 1 in place of {0} and 10 in place of
            // {1}.
            return ValidationHelper.FormatMessage(
                ErrorMessage == null
                    ? string.Format(Localization.TranslationManager.Translate("Validation", "Range"), Minimum, Maximum)
                    : string.Format(Localization.TranslationManager.Translate(string.Empty, null, ErrorMessage), Minimum, Maximum), name);
        }
    }
}
