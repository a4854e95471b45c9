/*
 * Runs DataAnnotations validation on an entity, checking every attribute on every property, and
 * returns the failures as an EntityValidationResult instead of throwing.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Utils.Validation
{
    public class EntityValidator<T> where T : class
    {
        public EntityValidationResult Validate(T entity)
        {
            List<ValidationResult> errors = new List<ValidationResult>();
            ValidationContext context = new ValidationContext(entity, null, null);
            Validator.TryValidateObject(entity, context, errors, validateAllProperties: true);

            return new EntityValidationResult(errors);
        }
    }
}
