/*
 * Holds request checks: a page-range test for list queries, entity validation that turns
 * validation results into Error entries, and an encoding check that appends to a caller's error
 * list.
 */
using Microsoft.AspNetCore.Http;
using Gallerel.Libraries.Common.Validation;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.Collections.Generic;

namespace Gallerel.WebAPICore.Helpers
{
    public static class ValidationHelper
    {
        public static bool ValidPaginationGetAll(int totalNumberOfItems, int numberOfItems, int page)
        {
            if (totalNumberOfItems == 0)
            {
                return false;
            }

            // The offset is the end of the requested page. For example, 10 items on page 3 gives
            // 30, so that page starts at item 20.
            long offSet = numberOfItems * page;

            // Zero items per page, or page 0, gives offset 0 and is rejected, so pages count from
            // 1.
            if (offSet == 0)
            {
                return false;
            }

            if (offSet > 0)
            {
                // The start of the page is offset minus page size. With a total of 25, page 3
                // starts at 20 and passes, while page 4 starts at 30 and fails.
                if (offSet - numberOfItems >= totalNumberOfItems)
                {
                    // The range check can only reach here with both arguments at -1, which gives
                    // offset 1. That pair is kept valid even for a total of 1 or 2.
                    if (numberOfItems != -1)
                    {
                        if (page != -1)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public static List<Error> ValidateItem<T>(T data) where T : class
        {
            List<Error> errors = new();

            // Because of the class constraint, this is a reference null check.
            if (data == default(T))
            {
                errors.Add(new Error { Title = "No object was posted", Message = "The posted (PUT/POST) object is missing!" });
                return errors;
            }

            var validationResults = EntityValidator.Validate(data);

            if (validationResults.HasError)
            {

                foreach (var validationResult in validationResults.Errors)
                {
                    foreach (var memberName in validationResult.MemberNames)
                    {
                        // A result with several member names adds one error per member, and a
                        // result with no member names adds none.
                        errors.Add(new Error { Title = memberName, Message = validationResult.ErrorMessage });
                    }
                }
            }

            return errors;
        }

        public static void ValidateMessageEncodingType(MessageEncodingType? messageEncodingType, List<Error> inputErrors)
        {
            if (messageEncodingType.HasValue && !MessageEncodingManager.IsConfigurable(messageEncodingType.Value))
            {
                inputErrors.Add(new Error { Title = "MessageEncodingType", Message = $"The encoding '{messageEncodingType.Value}' ({(int)messageEncodingType.Value}) cannot be configured, choose a text encoding." });
            }
        }
    }
}
