using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebApiCore.Models.JsonConverterOutput
{
    /// <summary>
    /// Output model for DisplayField definitions in log view configuration.
    /// Contains field metadata and formatting information.
    /// </summary>
    public class Api_DisplayField
    {
        /// <summary>
        /// DisplayField configuration object containing output field metadata.
        /// </summary>
        public DisplayField DisplayField { get; set; }

        /// <summary>
        /// Initializes a new instance of <see cref="Api_DisplayField"/>.
        /// </summary>
        /// <param name="value"><see cref="DisplayField"/> configuration object</param>
        public Api_DisplayField(DisplayField value)
        {
            // The wrapper holds the same instance it was given; LogView_Field_JsonConverter reads
            // fields from it when writing, so later changes to that DisplayField show up in the
            // output.
            DisplayField = value;
        }
    }
}
