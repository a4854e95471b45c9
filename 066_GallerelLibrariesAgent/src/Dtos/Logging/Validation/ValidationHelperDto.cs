/*
 * Validates a posted object and turns each validation failure into log receipt error messages.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Agent.Dtos.Logging.Validation;

internal class ValidationHelperDto
{
    internal static EntityValidationResultDto ValidateEntity<T>(T entity) where T : class
    {
        var result = new EntityValidatorDto<T>()
            .Validate(entity);
        return result;
    }

    /// <summary>
    /// A null object gives one fixed "No object was posted" error. Otherwise each failed result
    /// gives one message per member name, with that member as Title, or one message with an empty
    /// Title when it names no member. Example: a result naming two members yields two messages with
    /// the same text.
    /// </summary>
    internal static List<LogReceiptErrorMessageDto> ValidateItem<T>(T data) where T : class
    {
        List<LogReceiptErrorMessageDto> errors = [];
        if (data == null)
        {
            errors.Add(new LogReceiptErrorMessageDto()
            {
                Title = "No object was posted",
                Message = "The posted (PUT/POST) object is missing or badly formatted!"
            });

            return errors;
        }

        var entityValidateResult = ValidateEntity(data);
        if (entityValidateResult.HasError)
            foreach (var result in entityValidateResult.Errors)
            {
                if (!result.MemberNames.Any())
                    errors.Add(new LogReceiptErrorMessageDto()
                    { Title = string.Empty, Message = result.ErrorMessage });
                foreach (var memberName in result.MemberNames)
                    errors.Add(new LogReceiptErrorMessageDto()
                    { Title = memberName, Message = result.ErrorMessage });
            }

        return errors;
    }
}
