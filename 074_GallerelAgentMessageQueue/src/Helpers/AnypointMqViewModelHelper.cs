/*
 * Builds the edit form model for one Anypoint MQ queue from a broker's settings and writes edited
 * form values back into that broker's queue list. Names are URL-decoded through MessageQueueHelper
 * before the queue is looked up by exact name, and per-queue values win over broker defaults when
 * a queue entry exists. The builder reports failure as a (null, message) tuple instead of
 * throwing. The save method throws when any field fails to parse and otherwise changes only the
 * in-memory broker object, by updating a matching entry or appending a new one.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.ViewModels;

namespace Gallerel.Agent.MessageQueue.Helpers;

public class AnypointMqViewModelHelper
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly MessageQueueHelper _messageQueueHelper;
    private readonly List<EvaluationType> _evaluationTypes;
    private readonly ILogger<AnypointMqViewModelHelper> _logger;

    public AnypointMqViewModelHelper(CategoryTypeService categoryTypes, MessageQueueHelper messageQueueHelper, ILogger<AnypointMqViewModelHelper> logger)
    {
        _categoryTypes = categoryTypes;
        _messageQueueHelper = messageQueueHelper;
        // Only None and Fixed are offered in the dropdown; if the stored type is any other value,
        // no option is marked selected.
        _evaluationTypes = [EvaluationType.None, EvaluationType.Fixed];
        _logger = logger;
    }

    public (AnypointMqEditVm?, string?) GetAnypointMqQueueEditViewModelAsync(string resourceName, string applicationName, AnypointMqBroker broker)
    {
        var categoryName = _categoryTypes.AnypointMqQueue.Name;

        // The ref arguments are replaced with their decoded forms, so "orders%20eu" becomes
        // "orders eu" before the exact, case-sensitive name match below.
        _messageQueueHelper.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

        try
        {
            var specificQueue = broker.SpecificQueues.FirstOrDefault(sq => sq.Name == resourceName);

            // IsNew is true when the broker has no entry for this queue, and every threshold then
            // comes from the broker defaults.
            var viewmodel = new AnypointMqEditVm
            {
                IsNew = specificQueue == null,

                ActionName = "Edit",
                IsEditMode = true,
                Title = "Edit",

                // Set these properties
                Name = resourceName,
                CategoryName = categoryName,
                ApplicationName = applicationName,

                OrganizationId = broker.OrganizationId,
                Environment = broker.Environment,
                EnvironmentId = broker.EnvironmentId,
                RegionId = broker.RegionId,
                IsEuPanel = broker.IsEuPanel,

                Connection = new AnypointMqConnectionVm
                {
                    Name = resourceName,
                    CategoryName = categoryName,
                    ApplicationName = applicationName,
                    OrganizationId = broker.OrganizationId,
                    Environment = broker.Environment,
                    EnvironmentId = broker.EnvironmentId,
                    RegionId = broker.RegionId,
                    IsEuPanel = broker.IsEuPanel
                },

                // Fill in the form
                ConfigurationDescription = broker.Description, // The description supplied when registering the AnypointMQ Broker.
                Description = specificQueue?.Description ?? string.Empty,

                // If specificqueue is null, use the broker's settings
                // These values are editable by the view, so the user can change them.

                WarningTimeSpan = specificQueue?.WarningTimeSpan ?? broker.WarningTimeSpan,
                ErrorTimeSpan = specificQueue?.ErrorTimeSpan ?? broker.ErrorTimeSpan,
                WarningLimit = specificQueue?.WarningLimit ?? broker.WarningLimit,
                ErrorLimit = specificQueue?.ErrorLimit ?? broker.ErrorLimit,
                EvaluationTypes = GetEvaluationTypes(_evaluationTypes, specificQueue?.EvaluationType ?? broker.EvaluationType),
                EvaluationType = (int)(specificQueue?.EvaluationType ?? broker.EvaluationType)
            };

            return (viewmodel, null);
        }
        catch (Exception ex)
        {
            // Any failure is logged and its message returned, so callers must check for a null
            // view model rather than catch.
            _logger.LogError(ex, $"Error in {nameof(GetAnypointMqQueueEditViewModelAsync)}");
            return (null, ex.Message);
        }
    }

    /// <summary>
    /// Builds anonymous option objects for the view, where Selected is the string "selected" for
    /// the entry equal to selectedValue and empty for every other entry.
    /// </summary>
    static List<object> GetEvaluationTypes(List<EvaluationType> evaluationTypes, EvaluationType selectedValue)
    {
        var result = new List<object>();

        evaluationTypes.ForEach(evaluationType =>
        {
            result.Add(new { Text = evaluationType.ToString(), Value = (int)evaluationType, Disabled = string.Empty, Selected = evaluationType == selectedValue ? "selected" : string.Empty });
        });

        return result;
    }

    /// <summary>
    /// All five fields are parsed before anything is written, and every failing field name is
    /// collected, so a bad request leaves the broker unchanged and the exception lists each
    /// failure. Enum.TryParse accepts a member name, matched case-sensitively, or a numeric string,
    /// and TimeSpan.TryParse uses the current culture, such as "00:05:00".
    /// </summary>
    internal void SaveSettingsModelWithSpecificQueue(Models.SpecificQueueRequest newQueueData, AnypointMqBroker broker, string resourceName)
    {
        var queue = broker.SpecificQueues.FirstOrDefault(queue => queue.Name == resourceName);

        // Validate EvaluationType
        var errors = new List<string>();

        if (!Enum.TryParse(newQueueData.EvaluationType, out EvaluationType evaluationType))
            errors.Add(nameof(newQueueData.EvaluationType));

        if (!TimeSpan.TryParse(newQueueData.WarningTimeSpan, out var warningTimeSpan))
            errors.Add(nameof(newQueueData.WarningTimeSpan));

        if (!TimeSpan.TryParse(newQueueData.ErrorTimeSpan, out var errorTimeSpan))
            errors.Add(nameof(newQueueData.ErrorTimeSpan));

        if (!int.TryParse(newQueueData.WarningLimit, out var warningLimit))
            errors.Add(nameof(newQueueData.WarningLimit));

        if (!int.TryParse(newQueueData.ErrorLimit, out var errorLimit))
            errors.Add(nameof(newQueueData.ErrorLimit));

        // If there are any errors, throw with the list of fields that failed to parse
        if (errors.Any())
            throw new InvalidOperationException($"Unable to parse field(s): {string.Join(", ", errors)}");

        // Convert to AnypointMqSpecificQueue object
        if (queue != null)
        {
            // An existing entry is changed in place, which keeps its ConfigurationId.
            queue.Description = newQueueData.Description;
            queue.EvaluationType = evaluationType;
            queue.WarningTimeSpan = warningTimeSpan;
            queue.ErrorTimeSpan = errorTimeSpan;
            queue.WarningLimit = warningLimit;
            queue.ErrorLimit = errorLimit;
        }
        else
        {
            // A new entry gets a freshly generated ConfigurationId and is appended to the broker's
            // list.
            queue = new AnypointMqSpecificQueue
            {
                Name = resourceName,
                ConfigurationId = Guid.NewGuid(),
                Description = newQueueData.Description,
                EvaluationType = evaluationType,
                WarningTimeSpan = warningTimeSpan,
                ErrorTimeSpan = errorTimeSpan,
                WarningLimit = warningLimit,
                ErrorLimit = errorLimit
            };
            broker.SpecificQueues.Add(queue);
        }
    }
}
