/*
 * Turns DataAnnotations validation into LogReceiptErrorMessage entries. ValidateEntity creates a
 * fresh EntityValidator for the object's type, and ValidateItem maps each failure to a message
 * titled with the member name.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Contracts.LogRestApi.Validation;

using System.Collections.Generic;

public class ValidationHelper
{
    /// <summary>
    /// Validates the entity.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <returns>EntityValidationResult.</returns>
    public static EntityValidationResult ValidateEntity<T>(T entity)
    where T : class
    {
        return new EntityValidator<T>().Validate(entity);
    }

    /// <summary>
    /// Validates the item.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="data">The data.</param>
    /// <returns>List&lt;LogReceiptErrorMessage&gt;.</returns>
    public static List<LogReceiptErrorMessage> ValidateItem<T>(T data)
        where T : class
    {
        var response = new List<LogReceiptErrorMessage>();

        // A null object yields exactly one generic message and skips validation, since
        // ValidationContext needs an instance.
        if (data is null)
        {
            response.Add(new LogReceiptErrorMessage()
            {
                Title = "No object was posted",
                Message = "The posted (PUT/POST) object is missing or badly formatted!"
            });

            return response;
        }

        var result = ValidateEntity(data);
        if (result.HasError)
        {
            foreach (var error in result.Errors)
            {
                // One message per member name: an error naming two members gives two entries with
                // the same text, and an error naming no member gives one untitled entry.
                if (!error.MemberNames.Any())
                {
                    response.Add(new LogReceiptErrorMessage
                    {
                        Title = string.Empty,
                        Message = error.ErrorMessage
                    });
                }

                foreach (var item in error.MemberNames)
                {
                    response.Add(new LogReceiptErrorMessage
                    {
                        Title = item,
                        Message = error.ErrorMessage
                    });
                }
            }
        }

        return response;
    }
}
