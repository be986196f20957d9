/*
 * Holds the errors from validating one object. Errors is never null, since the optional
 * constructor puts in an empty list, and HasError is true exactly when that list has entries.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Welneza.Rpc.Global.Validation
{
    public class EntityValidationResult
    {
        public EntityValidationResult(ValidationResult error)
        {
            Errors = new List<ValidationResult>
            {
                error
            };
        }

        public EntityValidationResult(IList<ValidationResult> errors = null)
        {
            Errors = errors ?? new List<ValidationResult>();
        }

        public IList<ValidationResult> Errors { get; }
        public bool HasError => Errors.Count > 0;
    }
}
