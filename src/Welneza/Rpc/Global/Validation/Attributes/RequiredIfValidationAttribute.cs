/*
 * Applies the required check only while another named property of the same object, read by
 * reflection, has the same string form as DesiredValue; otherwise the member passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    public class RequiredIfValidationAttribute : RequiredValidationAttribute
    {
        private object DesiredValue { get; }

        private string PropertyName { get; }

        public override bool RequiresValidationContext { get; } = true;

        public RequiredIfValidationAttribute(string propertyName, object desiredvalue)
        {
            PropertyName = propertyName;
            DesiredValue = desiredvalue;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var instance = validationContext.ObjectInstance;
            var dependentValue = instance.GetType().GetProperty(PropertyName)?.GetValue(instance, null)?.ToString();

            if (dependentValue == DesiredValue.ToString())
            {
                // The base required check then fails null and, with default settings, empty or
                // whitespace-only text.
                return base.IsValid(value, validationContext);
            }

            return ValidationResult.Success;
        }
    }
}
