namespace Lanrotor.Common.Validation
{
    /// <summary>
    /// One check of a validation chain.
    /// </summary>
    public interface IValidation
    {
        ValidationResult Validate(ValidationContext context);
    }
}
