/*
 * Immutable outcome of one validation: a named condition, a severity and a message.
 */
using Lanrotor.Common.Extensions;

namespace Lanrotor.Common.Validation
{
    public sealed class ValidationResult
    {
        public ValidationResult(
            string condition,
            ValidationState severity,
            string message)
        {
            // IsVisible comes from Lanrotor.Common.Extensions. The message only has to be
            // non-null, so an empty message is accepted.
            Contract.Argument(condition.IsVisible(), nameof(condition), "condition must be a visible string.");
            Contract.ArgumentNotNull(message, nameof(message));

            Condition = condition;
            Message = message;
            Severity = severity;
        }

        public string Condition { get; }

        public string Message { get; }

        public ValidationState Severity { get; }

        /// <summary>
        /// Depends on the ValidationState order: any severity ordered below Error allows the chain
        /// to continue.
        /// </summary>
        public bool CanContinue => Severity < ValidationState.Error;
    }
}
