using Newtonsoft.Json;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    /// <summary>
    /// The columns every row of a storage listing shows.
    /// </summary>
    public class RowItemBase
    {
        public string Time { get; set; }
        public string DateTime { get; set; }
        public string Duration { get; set; }
        public string HideActions { get; set; }
        public string Size { get; set; }

        /// <summary>
        /// The value escaped for use inside a JSON string (without the surrounding quotes).
        /// </summary>
        public static string JsonSafe(string value)
        {
            var quoted = JsonConvert.ToString(value ?? string.Empty);
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
