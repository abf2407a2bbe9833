/*
 * Wraps a function as an IValidation. Create rejects a null function, and Validate passes the
 * context straight to it.
 */
using System;

namespace Lanrotor.Common.Validation
{
    /// <summary>
    /// A validation made from a function.
    /// </summary>
    public sealed class Validation : IValidation
    {
        private readonly Func<ValidationContext, ValidationResult> _validate;

        /// <summary>
        /// The constructor is private, so every instance goes through Create's null check.
        /// </summary>
        private Validation(Func<ValidationContext, ValidationResult> validate)
        {
            _validate = validate;
        }

        public static IValidation Create(Func<ValidationContext, ValidationResult> validate)
        {
            Contract.ArgumentNotNull(validate, nameof(validate));

            return new Validation(validate);
        }

        public ValidationResult Validate(ValidationContext context) => _validate(context);
    }
}
