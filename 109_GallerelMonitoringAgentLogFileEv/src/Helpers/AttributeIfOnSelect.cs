using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

namespace Gallerel.MonitoringAgent.LogFileEvents.Helpers
{
    /// <summary>
    /// Class that generate hide field attribute
    /// </summary>
    public class AttributeIfOnSelect : IAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeIfOnSelect"/> class.
        /// </summary>
        /// <param name="select">Name of select element</param>
        /// <param name="selectValue">Value of select element that should result in displaying attribute</param>
        public AttributeIfOnSelect(string select, string selectValue)
        {
            // The value is inserted without quotes, so the client compares numbers. For example,
            // "$data.IncludeFileByTime == 4".
            this.ngShow = string.Format("$data.{0} == {1}", select, selectValue);
            // Required mirrors visibility, so the field is mandatory exactly when it is shown.
            this.ngRequired = this.ngShow;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeIfOnSelect"/> class.
        /// </summary>
        /// <param name="select">Name of select element</param>
        /// <param name="selectValue">Value of select element that should result in displaying attribute</param>
        public AttributeIfOnSelect(string select, string selectValue, string selectValue2)
        {
            // This uses the same pattern as the single-value form, joined with "||" so that either
            // value shows the field.
            this.ngShow = string.Format("$data.{0} == {1} || $data.{0} == {2}", select, selectValue, selectValue2);
            this.ngRequired = this.ngShow;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeIfOnSelect"/> class.
        /// </summary>
        /// <param name="select">Name of select element</param>
        /// <param name="selectValue">Value of select element that should result in displaying attribute</param>
        public AttributeIfOnSelect(string select, string selectValue, string selectValue2, string selectValue3)
        {
            // With "IncludeFileByTime", "4", "3" and "2" this yields "$data.IncludeFileByTime == 4
            // || $data.IncludeFileByTime == 3 || $data.IncludeFileByTime == 2".
            this.ngShow = string.Format("$data.{0} == {1} || $data.{0} == {2} || $data.{0} == {3}", select, selectValue, selectValue2, selectValue3);
            this.ngRequired = this.ngShow;
        }

        /// <summary>
        /// Gets or sets the ng show.
        /// </summary>
        /// <value>
        /// The ng show.
        /// </value>
        public string ngShow
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ng required.
        /// </summary>
        /// <value>
        /// The ng required.
        /// </value>
        public string ngRequired
        {
            get;
            set;
        }
    }
}
