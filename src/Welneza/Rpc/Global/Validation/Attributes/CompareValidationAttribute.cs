/*
 * Runs the framework check that a member equals another named property. On mismatch it returns the
 * translated "Compare" text, prefixed by the member's translated name, in place of the framework
 * message.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class CompareValidationAttribute : CompareAttribute
    {
        public CompareValidationAttribute(string otherProperty) : base(otherProperty)
        {
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // On success null is returned, which is the value of ValidationResult.Success, so
            // callers see the same outcome.
            if (base.IsValid(value, validationContext) != ValidationResult.Success)
            {
                return new ValidationResult(FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
            }

            return null;
        }

        public override string FormatErrorMessage(string name)
        {
            // A set ErrorMessage is used as the translation key instead of the default one.
            return ValidationHelper.FormatMessage(
                ErrorMessage == null
                    ? Localization.TranslationManager.Translate("Validation", "Compare")
                    : Localization.TranslationManager.Translate(null, ErrorMessage), name);
        }
    }
}
