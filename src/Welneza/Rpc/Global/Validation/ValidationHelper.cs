/*
 * Gathers shared validation entry points: whole-object checks through the framework Validator, a
 * check of one string against one attribute type, and turning results into one user-facing text.
 * The attribute classes call GetSource and FormatMessage to build each message as translated
 * member name, colon and translated error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Validation
{
    public static class ValidationHelper
    {
        /// <summary>
        /// Throws a ValidationException holding every failure. A null item throws
        /// ArgumentNullException from the ValidationContext constructor, while ValidateEntity
        /// treats null as valid.
        /// </summary>
        public static void Validate<TModel>(TModel item) where TModel : class
        {
            var valResult = new List<ValidationResult>();
            if (!IsValid(item, valResult))
            {
                throw new ValidationException(valResult);
            }
        }

        public static bool IsValid<TModel>(TModel item) where TModel : class
        {
            var valResult = new List<ValidationResult>();
            return IsValid(item, valResult);
        }

        public static bool IsValid<TModel>(TModel item, IList<ValidationResult> validationResults) where TModel : class
        {
            // Passing true runs every attribute on every property, not just required ones.
            return Validator.TryValidateObject(item, new ValidationContext(item, null, null), validationResults, true);
        }

        /// <summary>
        /// The new() constraint limits this to attributes with a parameterless constructor, so ones
        /// that take settings only through constructor arguments cannot be used.
        /// </summary>
        public static bool IsValidValue<TAttribute>(string value)
            where TAttribute : ValidationAttribute, new()
        {
            var valResult = new List<ValidationResult>();
            // A null value has no instance of its own, so the context is built on an empty one.
            return Validator.TryValidateValue(value, new ValidationContext(value ?? string.Empty, null, null), valResult, new BindingList<ValidationAttribute>
            {
                Activator.CreateInstance<TAttribute>()
            });
        }

        public static EntityValidationResult ValidateEntity<T>(this T entity) where T : class
        {
            return new EntityValidator<T>().Validate(entity);
        }

        public static string GetUserMessage(this EntityValidationResult validationResult)
        {
            return GetUserMessage(validationResult.Errors);
        }

        public static string GetUserMessage(this IEnumerable<EntityValidationResult> entityValidationResults)
        {
            // Errors from every result that has any are flattened into one list, so two entities
            // with one error each still produce a bulleted list.
            return GetUserMessage(entityValidationResults.Where(validationResult => validationResult.HasError).SelectMany(validationResult => validationResult.Errors).ToList());
        }

        /// <summary>
        /// A single error is returned bare at the top, while nested errors, and two or more, become
        /// bullet lines joined by newlines.
        /// </summary>
        private static string GetUserMessage(IList<ValidationResult> validationResults, string prefix = "")
        {
            // For errors A and B this gives "• A", a newline, then "• B"; a lone error at the top
            // gives just A.
            return validationResults.Count == 1 && prefix.Length == 0 ? GetUserMessage(validationResults.First()) : string.Join(Environment.NewLine, validationResults.Select(vr => prefix + "• " + GetUserMessage(vr, prefix)));
        }

        private static string GetUserMessage(ValidationResult validationResult, string prefix = "")
        {
            var compositeValidationResult = validationResult as CompositeValidationResult;
            // A composite prints its own message, then its children indented three spaces and
            // bulleted even when alone, for example "Order" then "   • Name: Required".
            return compositeValidationResult != null ? validationResult.ErrorMessage + Environment.NewLine + GetUserMessage(compositeValidationResult.Results.ToList(), prefix: prefix + "   ") : validationResult.ErrorMessage;
        }

        public static string GetSource(ValidationContext validationContext)
        {
            if (validationContext == null)
            {
                return null;
            }

            // Uses the object's type name and the member name as translation keys; a null
            // translation becomes empty, so FormatMessage then returns the bare message.
            return TranslationManager.Translate(validationContext.ObjectType.Name, validationContext.MemberName) ?? "";
        }

        public static string FormatMessage(string message, string source)
        {
            // Source "Email" and message "Required" give "Email: Required".
            if (!string.IsNullOrEmpty(source))
            {
                return source + ": " + message;
            }

            return message;
        }
    }
}
