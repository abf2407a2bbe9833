using System.Collections.Generic;
using System.Linq;

namespace Lanrotor.Common.Validation
{
    /// <summary>
    /// Runs its validations in order and stops after the first result that cannot continue.
    /// </summary>
    public sealed class ValidationChain
    {
        private readonly IValidation[] _validations;

        public ValidationChain(IEnumerable<IValidation> validations)
        {
            Contract.ArgumentNotNull(validations, nameof(validations));

            _validations = validations.ToArray();
        }

        /// <summary>
        /// Returns the results in the order of the validations, up to and including the first one
        /// whose <see cref="ValidationResult.CanContinue"/> is false.
        /// </summary>
        public IReadOnlyList<ValidationResult> Validate(ValidationContext context)
        {
            var results = new List<ValidationResult>();

            foreach (var validation in _validations)
            {
                var result = validation.Validate(context);
                results.Add(result);

                if (!result.CanContinue)
                {
                    break;
                }
            }

            return results;
        }
    }
}
