/*
 * Declares an abstract ASP.NET Core controller base whose Save endpoint dispatches on the posted
 * category name and whose GetActions override supplies action descriptions. Because no category
 * cases are listed, every Save request throws and GetActions returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Core.Controllers;
using Gallerel.Contracts.Agent.Actions;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.ApiCollection;

using Microsoft.AspNetCore.Mvc;

namespace Gallerel.Agent.Controllers
{
    public abstract class ActionsControllerGenerated : ActionsControllerBase
    {
         protected string _settingsFile;

        public ActionsControllerGenerated(
            ILogger logger) : base(logger)
        {
            // The default settings file name; derived classes can replace it because the field is
            // protected.
            _settingsFile = "Settings.json";
        }

        /// <summary>
        /// /api/Actions/Save"
        /// </summary>
        [Route("Save")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] ActionPostRequestDto data)
        {
            // Any CategoryName, including null, falls to the default branch; a null name yields
            // the message "Category '' not found".
            switch (data.CategoryName)
            {
                default:
                    throw new Exception($"Category '{data.CategoryName}' not found");
            }
        }

        /// <summary>
        /// The categoryName argument is not read, so every call gets the same result.
        /// </summary>
        protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
        {
   
FieldDto field1 = new FieldDto { Name = "resourceName", FieldType = FieldTypeDto.SingleLine, Description = "Name of the Resource" };
FieldDto field2 = new FieldDto { Name = "categoryName", FieldType = FieldTypeDto.SingleLine, Description = "Name of the Category" };
FieldDto field3 = new FieldDto { Name = "applicationName", FieldType = FieldTypeDto.SingleLine, Description = "Name of the Application" };
var fields = new List<FieldDto>()
{
  field1,
field2,
field3
};




            // Nothing is added, so the caller always receives an empty list.
            var result = new List<ActionDto>();

            return result;
        }
    }
}
