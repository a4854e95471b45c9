/*
 * Static shortcut that validates an entity through a new EntityValidator and returns its result.
 */
namespace Gallerel.Libraries.Utils.Validation
{
    public class ValidationHelper
    {
        public static EntityValidationResult ValidateEntity<T>(T entity) where T : class
        {
            var validator = new EntityValidator<T>();
            var result = validator.Validate(entity);
            return result;
        }
    }
}
