using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Agent.Dtos.Logging.Validation;

/// <summary>
/// Utility validation helper class.
/// </summary>
/// <typeparam name="T">Class that inherits the abstract class.</typeparam>
internal class EntityValidatorDto<T> where T : class
{
	/// <summary>
	/// Validation method that uses the entity's DataAnnotations.
	/// </summary>
	/// <param name="entity">The validated instance.</param>
	/// <returns>An EntityValidationResult that contains any validation errors.</returns>
	public EntityValidationResultDto Validate(T entity)
	{
		var validationResults = new List<ValidationResult>();
		// With validateAllProperties true, every attribute is checked, not only Required.
		var validationContext = new ValidationContext(entity, null, null);
		// The boolean result is not needed, because the errors list says the same thing.
		var isValid = Validator.TryValidateObject(entity, validationContext, validationResults, validateAllProperties: true);
		return new EntityValidationResultDto(validationResults);
	}
}
