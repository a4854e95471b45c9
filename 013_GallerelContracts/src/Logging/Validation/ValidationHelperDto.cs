using System.ComponentModel.DataAnnotations;

namespace Gallerel.Contracts.Logging.Validation
{
    /// <summary>
    /// Results find when validating a Entity incl errors.
    /// </summary>
    internal class EntityValidationResultDto
    {
        /// <summary>
        /// List of validation errors.
        /// </summary>
        public IList<ValidationResult> Errors { get; private set; }

        /// <summary>
        /// Returns true if validation has errors.
        /// </summary>
        public bool HasError { get { return Errors.Count > 0; } }

        /// <summary>
        /// Creates a new validation result based on validation errors.
        /// </summary>
        /// <param name="errors"></param>
        public EntityValidationResultDto(IList<ValidationResult> errors = null)
        {
            // A null list becomes an empty list, so HasError and Errors never see null.
            Errors = errors ?? new List<ValidationResult>();
        }
    }

    /// <summary>
    /// Validates a Entity
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class EntityValidatorDto<T> where T : class
    {
        /// <summary>
        /// Validate a entity and return results.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public EntityValidationResultDto Validate(T entity)
        {
            // Collects the DataAnnotations results for one entity into a fresh list.
            List<ValidationResult> results = new List<ValidationResult>();
            ValidationContext context = new ValidationContext(entity, null, null);
            // The last argument true makes it check every attribute, including [StringLength], not
            // only [Required]. The bool result is ignored because results carries the failures.
            Validator.TryValidateObject(entity, context, results, true);
            return new EntityValidationResultDto(results);
        }
    }

    /// <summary>
    /// Helpers used in validation of DTO Model properties.
    /// </summary>
    internal class ValidationHelperDto
    {
        /// <summary>
        /// Validate an entity.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        internal static EntityValidationResultDto ValidateEntity<T>(T entity) where T : class
        {
            return new EntityValidatorDto<T>().Validate(entity);
        }

        /// <summary>
        /// Validate a model item. Make sure the body is serialized correctly.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        internal static List<LogReceiptErrorMessageDto> ValidateItem<T>(T data) where T : class
        {
            // A fresh list per call, so the caller may append its own messages to it.
            var errorMessages = new List<LogReceiptErrorMessageDto>();

            // A null object yields exactly one message and skips the attribute checks.
            if (data == null)
            {
                errorMessages.Add(new LogReceiptErrorMessageDto
                {
                    Title = "No object was posted",
                    Message = $"The posted (PUT/POST) object is missing or badly formatted!",
                });

                return errorMessages;
            }

            EntityValidationResultDto validateResult = ValidateEntity(data);
            if (validateResult.HasError)
            {
                foreach (var error in validateResult.Errors)
                {
                    // One message is added per member name. A result that names two members gives
                    // two entries, and a result with no member names adds one untitled entry.
                    if (!error.MemberNames.Any())
                    {
                        errorMessages.Add(new LogReceiptErrorMessageDto
                        {
                            Title = string.Empty,
                            Message = error.ErrorMessage,
                        });
                    }

                    foreach (var memberName in error.MemberNames)
                    {
                        errorMessages.Add(new LogReceiptErrorMessageDto
                        {
                            Title = memberName,
                            Message = error.ErrorMessage,
                        });
                    }
                }
            }

            return errorMessages;
        }
    }
}
