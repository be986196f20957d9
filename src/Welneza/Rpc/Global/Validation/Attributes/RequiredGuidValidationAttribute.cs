/*
 * Passes only a boxed Guid other than Guid.Empty; null, an empty Guid or any other type fails with
 * the required message from the base class.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    public class RequiredGuidValidationAttribute : RequiredValidationAttribute
    {
        public override bool RequiresValidationContext { get; } = true;

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value is Guid guid && guid != Guid.Empty)
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
        }
    }
}
