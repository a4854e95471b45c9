using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Common.Validation;

/// <summary>
/// Runs every DataAnnotations check on an object, all properties included.
/// </summary>
public static class EntityValidator
{
    public static EntityValidationResult Validate<T>(T entity) where T : class
    {
        var errors = new List<ValidationResult>();
        Validator.TryValidateObject(entity, new ValidationContext(entity), errors, validateAllProperties: true);
        return new EntityValidationResult(errors);
    }
}

/// <summary>
/// The failures of one validation; HasError is true when there is at least one.
/// </summary>
public class EntityValidationResult(IList<ValidationResult> errors)
{
    public IList<ValidationResult> Errors { get; } = errors;

    public bool HasError => Errors.Count > 0;
}
