using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Agent.Dtos.Logging.Validation;

/// <summary>
/// Result class returned from the validation operation.
/// </summary>
internal class EntityValidationResultDto
{
	/// <summary>
	/// List of validation errors.
	/// </summary>
	public IList<ValidationResult> Errors { get; private set; }
	/// <summary>
	/// True or false - > contains one or more errors
	/// </summary>
	public bool HasError => Errors.Count > 0;

	/// <summary>
	/// Constructor for EntityValidationResult.
	/// </summary>
	/// <param name="errors">List of validation errors.</param>
	public EntityValidationResultDto(IList<ValidationResult>? errors = null)
	{
		// Null becomes an empty list, so HasError never throws.
		this.Errors = errors ?? [];
	}
}
