/*
 * Validates every element of a collection property with its own DataAnnotations attributes and
 * folds all element errors into one composite result for the property.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Welneza.Rpc.Localization;


namespace Welneza.Rpc.Global.Validation {
    public class ValidateListAttribute : ValidationAttribute {

        #region Overrides of ValidationAttribute
        protected override ValidationResult IsValid(object value, ValidationContext validationContext) {
            var results = new List<ValidationResult>();

            //string is derived from IEnumerable so just make sure we skip validation for this type
            var values = value is string ? null : value as IEnumerable;
            if (values != null) {
                // A null element has nothing to validate.
                foreach (var val in values.Cast<object>().Where(v => v != null)) {
                    var result = new List<ValidationResult>();
                    var context = new ValidationContext(val, null, null);
                    // True asks for every property attribute, not just Required; the returned bool
                    // is ignored because the result count decides the outcome.
                    Validator.TryValidateObject(val, context, result, true);
                    results.AddRange(result);
                }
            }

            if (results.Count > 0) {
                // The composite's message comes from the validation context's source, while the
                // element errors travel as nested results.
                var source = ValidationHelper.GetSource(validationContext);

                var validationResult = new CompositeValidationResult(source);
                results.ForEach(validationResult.AddResult);

                return validationResult;
            }

            // Null values, strings, non-collections and collections whose elements all pass yield
            // success.
            return ValidationResult.Success;
        }
        #endregion
    }
}
