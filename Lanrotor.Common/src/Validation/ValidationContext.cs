/*
 * Base type for data handed to validations. The protected constructor lets only subclasses or the
 * shared Default instance exist.
 */
namespace Lanrotor.Common.Validation
{
    public class ValidationContext
    {
        protected ValidationContext() { }

        public static readonly ValidationContext Default = new ValidationContext();
    }
}
