/*
 * Requires an enum member that is a named value of its type and not among those given to the
 * constructor. Failure reports the required message inherited from RequiredValidationAttribute.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Welneza.Rpc.Global.Validation.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public class RequiredEnumValidationAttribute : RequiredValidationAttribute
    {
        private object[] ExcludedValues { get; }

        public override bool RequiresValidationContext { get; } = true;

        public RequiredEnumValidationAttribute(params object[] excludedValues)
        {
            ExcludedValues = excludedValues;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var type = value?.GetType();

            // Null and non-enum values fail, and so does a flag combination with no name of its
            // own. Contains compares boxed values with Equals, so an excluded 0 given as an int
            // does not match an enum member whose value is 0.
            if (type != null && type.IsEnum && Enum.IsDefined(type, value) && !ExcludedValues.Contains(value))
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(FormatErrorMessage(ValidationHelper.GetSource(validationContext)));
        }
    }
}
