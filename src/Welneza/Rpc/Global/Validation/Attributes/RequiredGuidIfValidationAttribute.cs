/*
 * Applies the non-empty Guid check only while another property of the same object, read by
 * reflection, matches DesiredValue; otherwise the member passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    public sealed class RequiredGuidIfValidationAttribute : RequiredGuidValidationAttribute
    {
        private object DesiredValue { get; }
        private string PropertyName { get; }

        public override bool RequiresValidationContext { get; } = true;

        public RequiredGuidIfValidationAttribute(
            string propertyName,
            object desiredValue)
        {
            PropertyName = propertyName;
            DesiredValue = desiredValue;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var instance = validationContext.ObjectInstance;
            var dependentValue = instance.GetType().GetProperty(PropertyName)?.GetValue(instance, null)?.ToString();

            // Both sides are compared as strings, so a DesiredValue of true matches a bool
            // property holding true, since both print "True". A missing property reads as null and
            // skips the check.
            if (dependentValue == DesiredValue.ToString())
            {
                return base.IsValid(value, validationContext);
            }

            return ValidationResult.Success;
        }
    }
}
