/*
 * Exception that carries, in Content, the validation results that caused it. Its constructors
 * mirror those of Exception and each also stores the list; the serialization constructor takes the
 * list as an extra argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Welneza.Rpc.Global.Validation
{
    public class ValidationException : Exception
    {
        public IList<ValidationResult> Content { get; }

        public ValidationException(IList<ValidationResult> content)
        {
            this.Content = content;
        }

        public ValidationException(IList<ValidationResult> content, string message) : base(message)
        {
            this.Content = content;
        }

        public ValidationException(IList<ValidationResult> content, string message, Exception inner) : base(message, inner)
        {
            this.Content = content;
        }

        protected ValidationException(IList<ValidationResult> content, SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.Content = content;
        }
    }
}
