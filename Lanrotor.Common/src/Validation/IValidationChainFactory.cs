using System;
using System.Collections.Generic;

namespace Lanrotor.Common.Validation
{
    /// <summary>
    /// Builds a <see cref="ValidationChain"/> from validations added in order.
    /// </summary>
    public interface IValidationChainFactory
    {
        IValidationChainFactory With(IValidation validation);

        IValidationChainFactory With(IEnumerable<IValidation> validation);

        IValidationChainFactory With(Func<ValidationContext, ValidationResult> validation);

        ValidationChain Finish();
    }
}
