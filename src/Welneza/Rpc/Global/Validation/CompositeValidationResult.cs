/*
 * A validation result that carries a list of nested results, so one failing member can report
 * every error found inside it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace Welneza.Rpc.Global.Validation {
    public class CompositeValidationResult : ValidationResult {

        /// <summary>
        /// Results exposes this list directly; AddResult appends without filtering nulls or
        /// duplicates.
        /// </summary>
        private readonly List<ValidationResult> _results = new List<ValidationResult>();
        public IEnumerable<ValidationResult> Results {
            get {
                return _results;
            }
        }

        public CompositeValidationResult(string errorMessage) : base(errorMessage) {

        }

        public CompositeValidationResult(string errorMessage, IEnumerable<string> memberNames) : base(errorMessage, memberNames) {
        }

        /// <summary>
        /// Copy constructor for derived types; the copy starts with an empty nested-result list.
        /// </summary>
        protected CompositeValidationResult(ValidationResult validationResult) : base(validationResult) {
        }

        public void AddResult(ValidationResult validationResult) {
            _results.Add(validationResult);
        }

    }
}
