/*
 * Gives a model class IDataErrorInfo support driven by its DataAnnotations attributes. A static
 * constructor runs once per T and caches, for each property that has validation attributes, both
 * the attributes and a compiled getter. The indexer reads the property through the getter, runs
 * the attributes, and translates the resulting messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Welneza.Rpc.Global.Validation;
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Validation
{
    public abstract class ValidationBase<T> : IDataErrorInfo where T : class {

        private static readonly Dictionary<string, Func<T, object>> _PropertyGetters;
        private static readonly Dictionary<string, ValidationAttribute[]> _Validators;
        private ValidationContext _validationContext;

        static ValidationBase() {
            var validProperties = typeof(T).GetProperties().Where(p => GetValidations(p).Length != 0);
            _Validators = validProperties.ToDictionary(p => p.Name, GetValidations);

            // Same filter as above, so both dictionaries share one key set.
            var validPropertyNames = typeof(T).GetProperties().Where(p => GetValidations(p).Length != 0);
            _PropertyGetters = validPropertyNames.ToDictionary(p => p.Name, GetValueGetter);
        }

        public bool IsValid() {
            var hasErrors = this.ValidateEntity();
            return !hasErrors.HasError;
        }

        string IDataErrorInfo.Error {
            get {
                // Always empty: the indexer returns an empty string for a null column name, so no
                // object-level error is reported.
                return ((IDataErrorInfo)this)[null];
            }
        }

        private static ValidationAttribute[] GetValidations(PropertyInfo property) {
            return (ValidationAttribute[])property.GetCustomAttributes(typeof(ValidationAttribute), true);
        }

        private static Func<T, object> GetValueGetter(PropertyInfo property) {
            var instanceParameter = Expression.Parameter(typeof(T), "i");
            // TypeAs to object boxes value-type properties, so one delegate type serves every
            // property.
            var expression = Expression.TypeAs(Expression.Property(instanceParameter, property), typeof(object));
            return (Func<T, object>)Expression.Lambda(expression, instanceParameter).Compile();
        }

        string IDataErrorInfo.this[string columnName] {
            get {
                if (string.IsNullOrEmpty(columnName))
                    return string.Empty;
                // Unknown or attribute-free property names yield no error rather than throwing.
                if (!_PropertyGetters.ContainsKey(columnName))
                    return string.Empty;
                if (!_Validators.ContainsKey(columnName))
                    return string.Empty;

                var instance = this as T;
                var value = _PropertyGetters[columnName].Invoke(instance);
                var results = new List<string>();
                foreach (var p in (from function in _Validators[columnName] select function).ToArray()) {
                    if (p.RequiresValidationContext) {
                        // The context is created once per instance and reused, with only
                        // MemberName changing per call.
                        if (_validationContext == null) _validationContext = new ValidationContext(this);
                        _validationContext.MemberName = columnName;

                        // Any non-blank message from the attribute counts as a failure, but the
                        // text added is the attribute's own format with a null name, as in the
                        // branch below.
                        if (!string.IsNullOrWhiteSpace(p.GetValidationResult(value, _validationContext)?.ErrorMessage))
                            results.Add(p.FormatErrorMessage(null));
                    } else {
                        if (!p.IsValid(value)) results.Add(p.FormatErrorMessage(null));
                    }
                }

                if (!results.Any()) return string.Empty;

                var translatedErrors = new List<string>();
                foreach (var error in results) {
                    var keys = error.Split(':');
                    // Messages made of exactly two colon-separated keys are looked up for
                    // translation, with the raw text as fallback; for example "Errors:Required"
                    // becomes Translate("Errors", "Required", ...), while text with no colon or
                    // with two colons is kept as is.
                    translatedErrors.Add(keys.Length == 2 ? TranslationManager.Translate(keys[0], keys[1], error) : error);
                }

                // Several failures come back as one string, one message per line.
                return string.Join(Environment.NewLine, translatedErrors);
            }
        }
    }
}
