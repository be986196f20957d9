/*
 * Validates a single nested object against its own DataAnnotations attributes and wraps any errors
 * in one composite result.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace Welneza.Rpc.Global.Validation {
    public class ValidateObjectAttribute : ValidationAttribute {

        #region Overrides of ValidationAttribute

        protected override ValidationResult IsValid(object value, ValidationContext validationContext) {
            // ValidationResult.Success is itself null, so a null value passes the same way a valid
            // object does.
            if (value == null)
                return null;

            var results = new List<ValidationResult>();
            var context = new ValidationContext(value, null, null);
            // Only the object's own property attributes are checked here, not those of objects it
            // references.
            Validator.TryValidateObject(value, context, results, true);
            if (results.Count > 0) {
                string source = ValidationHelper.GetSource(validationContext);

                var validationResult = new CompositeValidationResult(source);
                results.ForEach(validationResult.AddResult);

                return validationResult;
            }

            return ValidationResult.Success;
        }

        #endregion
    }
}
