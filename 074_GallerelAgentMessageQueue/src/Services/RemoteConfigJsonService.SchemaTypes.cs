using System.Globalization;

using Gallerel.Agent.MessageQueue.Models;

using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;

using Serilog.Events;

namespace Gallerel.Agent.MessageQueue.Services;

/// <summary>
/// Remote configuration service.
/// </summary>
public partial class RemoteConfigJsonService : Gallerel.Libraries.Agent.Abstractions.IRemoteConfigJsonService
{
    /// <summary>
    /// Nested schema input class used to define the schema for the Agent configuration service.
    /// </summary>
    public class SchemaInputAttrMsgsWithTestId : SchemaInputAttrMsgs
    {
        /// <summary>
        /// Test ID.
        /// </summary>
        public string? testId { get; set; }

        /// <summary>
        /// Validation pattern (regex) for client-side validation.
        /// </summary>
        public string? ValidationPattern { get; set; }

        /// <summary>
        /// Validation message shown when ValidationPattern fails.
        /// </summary>
        public string? ValidationMessage { get; set; }

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="property">The JSON property name, e.g., "AppId".</param>
        /// <param name="fieldType">The type of the field e.g., Text, Switch, Select, Password or Number.</param>
        /// <param name="label">The user-friendly label for Angular, e.g., "ApplicationId (GUID)".</param>
        /// <param name="description">Provide an optional description or example value</param>
        /// <param name="attr">Additional attributes that can be applied to input fields.</param>
        /// <param name="msgs">Custom validation feedback messages. Default validation will be applied if null.</param>
        /// <param name="testId">Test ID.</param>
        /// <returns><see cref="SchemaInputAttrMsgsWithTestId"/></returns>
        public SchemaInputAttrMsgsWithTestId(string property, Libraries.Agent.AutoFields.Types.FieldType fieldType, string label, string description, Libraries.Agent.AutoFields.Attributes.Interfaces.IAttribute attr, Libraries.Agent.AutoFields.Messages.Interfaces.IMessage msgs, string testId) : base(property, fieldType, label, description, attr, msgs)
        {
            this.testId = testId;
        }
    }

    /// <summary>
    /// Static value collection inner class.
    /// </summary>
    private class StaticValues : IValues
    {
        /// <summary>
        /// Supported regional/cultures.
        /// </summary>        
        public Dictionary<string, string> CultureInfoList { get; }

        /// <summary>
        /// Serilog LogLevels
        /// </summary>
        public Dictionary<string, string> LogLevels { get; }

        /// <summary>
        /// AI providers
        /// </summary>
        public Dictionary<string, string> AiProviders = [];

        /// <summary>
        /// Evaluation type for ActiveMq messages.
        /// </summary>
        public Dictionary<int, string> ActiveMqEvaluationTypes { get; } = [];

        /// <summary>
        /// Evaluation type for messages.
        /// </summary>
        public Dictionary<int, string> EvaluationType { get; } = [];

        /// <summary>
        /// Evaluation types.
        /// </summary>
        public Dictionary<int, string> SimpleEvaluationTypePercent = [];

        /// <summary>
        /// Evaluation Types.
        /// </summary>
        public Dictionary<int, string> DeliveryCountEvaluationType = [];

        /// <summary>
        /// Evaluation types - relative pattern with four outcomes.
        /// </summary>
        public Dictionary<int, string> AutoForwardEvaluationType = [];

        /// <summary>
        /// Encryption Algorithm list.
        /// </summary>
        public Dictionary<string, string> EncryptionAlgorithmList { get; }

        /// <summary>
        /// Certificate Store list (Windows = Windows Certificate Store).
        /// </summary>
        public Dictionary<string, string> CertificateStoreList { get; set; }

        /// <summary>
        /// Certificate Store Location list (CurrentUser / LocalMachine).
        /// </summary>
        public Dictionary<string, string> CertificateStoreLocationList { get; set; }

        /// <summary>
        /// Certificate Key Size list (bits)
        /// </summary>
        public Dictionary<int, string> CertificateKeySizeList { get; set; }

        /// <summary>
        /// Constructor for static values.
        /// </summary>
        public StaticValues()
        {
            //Set all static values
            CultureInfoList = [];
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(c => c.NativeName, StringComparer.InvariantCulture))
            {
                CultureInfoList[culture.Name] = $"{culture.NativeName} ({culture.Name})";
            }

            // Keys and values are both the enum member names, e.g. "Information" maps to
            // "Information", so the selected value is the level name itself rather than its
            // number.
            LogLevels = [];
            // Enum.GetValues returns members in ascending numeric order, so the list runs from
            // Verbose up to Fatal.
            foreach (var _logLevel in Enum.GetValues(typeof(LogEventLevel)))
            {
                LogLevels.Add(_logLevel.ToString()!, _logLevel.ToString()!);
            }

            // Dictionary.Add throws ArgumentException on a repeated key, so every key in these
            // lists must stay unique or the constructor fails.
            AiProviders.Add("Azure", "Azure OpenAI");
            AiProviders.Add("OpenAI", "OpenAI.com");
            AiProviders.Add("Ollama", "Ollama (Local)");

            // The integer key, not the label, is the option's value; 0 and 1 here mean the same
            // choices as 0 and 1 in EvaluationType.
            ActiveMqEvaluationTypes.Add(0, "No evaluation");
            ActiveMqEvaluationTypes.Add(1, "Fixed threshold");

            EvaluationType.Add(0, "No evaluation");
            EvaluationType.Add(1, "Fixed threshold");
            EvaluationType.Add(2, "Percentage-based");
            EvaluationType.Add(3, "First condition met");

            // Keys 0 and 2 reuse the EvaluationType codes for the same two choices, leaving a gap
            // at 1; renumbering changes which value each label stands for.
            SimpleEvaluationTypePercent.Add(0, "No evaluation");
            SimpleEvaluationTypePercent.Add(2, "Percentage-based");

            DeliveryCountEvaluationType.Add(0, "None");
            DeliveryCountEvaluationType.Add(1, "Fixed");

            // This list starts at 1 and has no 0 entry, unlike the other evaluation lists.
            AutoForwardEvaluationType.Add(1, "Use configured thresholds");
            AutoForwardEvaluationType.Add(2, "Always OK");
            AutoForwardEvaluationType.Add(3, "Raise Warning");
            AutoForwardEvaluationType.Add(4, "Raise Error");

            EncryptionAlgorithmList = new()
            {
                { "AES256-RSA-OAEP", "AES256-RSA-OAEP" }
            };

            CertificateStoreList = new()
            {
                { "WindowsCertificateStore", "Windows Certificate Store" }
            };
            
            // Keys are the identifiers and values the display text, e.g. "LocalMachine" is shown
            // as "Local Machine".
            CertificateStoreLocationList = new()
            {
                { "CurrentUser", "Current User" },
                { "LocalMachine", "Local Machine" }
            };

            // Keys are key lengths in bits, and each label repeats the number so the option shows
            // it.
            CertificateKeySizeList = new()
            {
                { 2048, "2048 - Minimum recommended" },
                { 3072, "3072 - Good balance of security/performance" },
                { 4096, "4096 - High security" },
                { 7680, "7680 - Very high security (uncommon)" },
                { 8192, "8192 - Maximum practical size" },
                { 15360, "15360 - Extremely rare, mostly theoretical" }
            };


        }
    }
}
