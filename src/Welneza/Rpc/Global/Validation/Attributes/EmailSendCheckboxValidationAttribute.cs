/*
 * Makes an email address mandatory and well formed only while another property of the same object,
 * read by reflection, differs from DayFlags.None. IsValid sets the error key in _key, and
 * FormatErrorMessage reads it, so the message tells a missing address from a malformed one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Welneza.Rpc.Global.Types;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class EmailSendCheckBoxValidationAttribute : RequiredAttribute
    {
        private readonly string _property;

        /// <summary>
        /// Set in IsValid just before FormatErrorMessage runs; the starting value matches the
        /// malformed-address case.
        /// </summary>
        private string _key = "InvalidEmailAddress";

        /// <summary>
        /// True because IsValid reads ObjectInstance from the context to find the other property.
        /// </summary>
        public override bool RequiresValidationContext { get; } = true;

        public EmailSendCheckBoxValidationAttribute(string property)
        {
            _property = property;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var instance = validationContext.ObjectInstance;
            var checkbox = instance.GetType().GetProperty(_property)?.GetValue(instance, null);

            var email = value as string;
            // A non-null value that is not a string is accepted with no further checks.
            if (value != null && email == null)
            {
                return ValidationResult.Success;
            }

            // The check compares string forms: when the other property prints as DayFlags.None's
            // name, no address is needed.
            if (checkbox.ToString() == DayFlags.None.ToString())
            {
                return ValidationResult.Success;
            }

            // EmailAddressAttribute passes null, so a missing address is checked first.
            if (email != null && new EmailAddressAttribute().IsValid(email))
            {
                return ValidationResult.Success;
            }

            // Blank text here means a needed address is absent, so the "Required" key is used; any
            // other text got here by failing the format check.
            if (string.IsNullOrWhiteSpace(email))
            {
                _key = "Required";

                return new ValidationResult(FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
            }

            _key = "InvalidEmailAddress";
            return new ValidationResult(FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
        }

        public override string FormatErrorMessage(string name)
        {
            return ValidationHelper.FormatMessage(
                ErrorMessage == null
                    ? Localization.TranslationManager.Translate("Validation", _key)
                    : Localization.TranslationManager.Translate(null, ErrorMessage), name);
        }
    }
}
