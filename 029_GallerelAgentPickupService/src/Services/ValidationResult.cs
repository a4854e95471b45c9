namespace Gallerel.Agent.PickupService.Services;

/// <summary>
/// Represents the result of validating a log event.
/// </summary>
public class ValidationResult
{
    /// <summary>
    /// Gets a value indicating whether the validation succeeded.
    /// </summary>
    public bool IsValid { get; }

    /// <summary>
    /// Gets the error message if validation failed; otherwise, null.
    /// </summary>
    public string? ErrorMessage { get; }

    /// <summary>
    /// The constructor is private so that results only come from Success or Failure, which keeps
    /// ErrorMessage null exactly when IsValid is true.
    /// </summary>
    private ValidationResult(bool isValid, string? errorMessage)
    {
        IsValid = isValid;
        ErrorMessage = errorMessage;
    }

    /// <summary>
    /// Creates a successful validation result.
    /// </summary>
    /// <returns>A ValidationResult indicating success.</returns>
    public static ValidationResult Success() => new ValidationResult(true, null);

    /// <summary>
    /// Creates a failed validation result with an error message.
    /// </summary>
    /// <param name="errorMessage">The error message describing the validation failure.</param>
    /// <returns>A ValidationResult indicating failure.</returns>
    public static ValidationResult Failure(string errorMessage) => new ValidationResult(false, errorMessage);
}
