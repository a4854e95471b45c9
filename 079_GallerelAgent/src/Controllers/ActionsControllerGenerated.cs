/*
 * Abstract ASP.NET Core controller layer between ActionsControllerBase and concrete agent
 * controllers. It passes the logger to the base class and sets the settings file name. It adds a
 * POST endpoint that reads an action request from the body and overrides the base class's
 * GetActions hook.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.Actions;
using Gallerel.Agent.Core.Controllers;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.Controllers
{
    public abstract class ActionsControllerGenerated : ActionsControllerBase
    {
        /// <summary>
        /// Protected so derived controllers can read or replace it; the constructor sets it to
        /// Settings.json.
        /// </summary>
        protected string _settingsFile;

        /// <summary>
        /// Only derived controllers can run this, since the class is abstract.
        /// </summary>
        public ActionsControllerGenerated(ILogger logger) : base(logger)
        {
            _settingsFile = "Settings.json";
        }

        /// <summary>
        /// Attribute routing joins this Save template with any route prefix declared on the
        /// concrete controller class.
        /// </summary>
        [Route("Save")]
        [HttpPost]
        async public Task<ActionResult<ApiCollectionDto>> Save([FromBody] ActionPostRequestDto data)
        {
            try
            {
                var mycategory = data.CategoryName;

                throw new Exception("Category '" + data.CategoryName + "' not found") ;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// When callers omit categoryName it is an empty string, not null.
        /// </summary>
        protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
        {
            // Each field is typed as an XSD string and named in lower camel case.
            var fieldResourceName = new FieldDto()
            {
                Name = "resourceName",
                FieldType = FieldTypeDto.xsdString,
                Description = "Name of the Resource"
            };

            var fieldCategoryName = new FieldDto()
            {
                Name = "categoryName",
                FieldType = FieldTypeDto.xsdString,
                Description = "Name of the Category"
            };

            var fieldApplicationName = new FieldDto()
            {
                Name = "applicationName",
                FieldType = FieldTypeDto.xsdString,
                Description = "Name of the Application"
            };

            var additionalParameters = new List<FieldDto>
            {
                fieldResourceName,
                fieldCategoryName,
                fieldApplicationName
            };

            var actions = new List<ActionDto>();

            return actions;
        }
    }
}
