/*
 * Checks one object's DataAnnotations attributes with validateAllProperties true, so StringLength
 * and the other attributes run, not only Required; nested objects are not checked.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Contracts.LogRestApi.Validation;

using System.Collections.Generic;

internal class EntityValidator<T> where T : class
{
    public EntityValidationResult Validate(T entity)
    {
        var result = new List<ValidationResult>();

        var ctx = new ValidationContext(entity, null, null);

        Validator.TryValidateObject(entity, ctx, result, validateAllProperties: true);

        return new EntityValidationResult(result);
    }
}
