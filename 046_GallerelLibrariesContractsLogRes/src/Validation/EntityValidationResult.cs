/*
 * Wraps DataAnnotations results; a null list becomes an empty one, so Errors is never null and
 * HasError only checks its count.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Contracts.LogRestApi.Validation;

public class EntityValidationResult
{
    public IList<ValidationResult> Errors { get; private set; }
    public bool HasError { get { return Errors.Count > 0; } }

    public EntityValidationResult(IList<ValidationResult> errors = null)
    {
        Errors = errors ?? new List<ValidationResult>();
    }
}
