/*
 * Builds a ValidationChain fluently. Each With call appends to one list on this instance and
 * returns the same instance, and Finish passes that list to the ValidationChain. A Func is first
 * wrapped through Validation.Create, and a whole sequence is appended in its enumeration order.
 */
using System.Collections.Generic;

namespace Lanrotor.Common.Validation
{
    public sealed class ValidationChainFactory : IValidationChainFactory
    {
        public static IValidationChainFactory Create()
        {
            return new ValidationChainFactory();
        }

        private readonly List<IValidation> _validations = new List<IValidation>();

        private ValidationChainFactory()
        {
        }

        IValidationChainFactory IValidationChainFactory.With(IValidation validation)
        {
            Contract.ArgumentNotNull(validation, nameof(validation));
            _validations.Add(validation);
            return this;
        }

        IValidationChainFactory IValidationChainFactory.With(IEnumerable<IValidation> validation)
        {
            Contract.ArgumentNotNull(validation, nameof(validation));
            // Only the sequence itself is null-checked, not its elements.
            _validations.AddRange(validation);
            return this;
        }

        IValidationChainFactory IValidationChainFactory.With(System.Func<ValidationContext, ValidationResult> validation)
        {
            Contract.ArgumentNotNull(validation, nameof(validation));
            _validations.Add(Validation.Create(validation));
            return this;
        }

        ValidationChain IValidationChainFactory.Finish()
        {
            return new ValidationChain(_validations);
        }
    }
}
