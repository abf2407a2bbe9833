namespace Lanrotor.Common.Validation
{
    /// <summary>
    /// Severity of a validation result, in rising order; from Error on a chain stops.
    /// </summary>
    public enum ValidationState
    {
        Ok,
        Warning,
        Error
    }
}
