/*
 * Validates one object against all its data annotation attributes and wraps the collected errors.
 * A null object gives a result with no errors. The bool from TryValidateObject is not kept,
 * because the filled list carries the same outcome.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation
{
    public class EntityValidator<T> where T : class
    {
        public EntityValidationResult Validate(T entity)
        {
            if (entity == null)
            {
                return new EntityValidationResult();
            }

            var validationResults = new List<ValidationResult>();
            var context = new ValidationContext(entity, null, null);
            Validator.TryValidateObject(entity, context, validationResults, true);

            return new EntityValidationResult(validationResults);
        }
    }
}
