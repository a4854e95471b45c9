/*
 * Builds view models for editing one ActiveMQ queue's monitoring settings and for listing its
 * messages, and writes edited settings back into the broker's per-queue list. Each queue's values
 * come from the matching entry in broker.SpecificQueues when there is one, and otherwise from the
 * broker-wide defaults, resolved field by field. Both view-model builders first pass the resource,
 * category and application names through MessageQueueHelper.StandardUrlEncoded by ref. Each
 * builder catches any exception, logs it and returns a (model, message) pair: the model with a
 * null message on success, or a null model with the exception text on failure.
 * SaveSettingsModelWithSpecificQueue parses the submitted strings, throws if any of them fail, and
 * then updates or appends the SpecificQueues entry in memory; it does not save the broker itself.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.Templates.AdditionalParameters;
using Gallerel.Agent.MessageQueue.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.MessageQueue.Helpers
{
	public class ActiveMqViewModelHelper
	{
		private readonly CategoryTypeService _categoryTypes;
		private readonly ActiveMQMessagesHelper _messageHelper;
		private readonly ActiveMqQueueEvaluationHelper _queueEvaluationHelper;
		private readonly MessageQueueHelper _messageQueueHelper;
		/// <summary>
		/// The evaluation types offered in the edit form's dropdown, in this order. If a queue
		/// holds any other enum value, no entry in the list is marked selected.
		/// </summary>
		private readonly List<ActiveMqEvaluationType> _evaluationTypes = [ActiveMqEvaluationType.None, ActiveMqEvaluationType.Fixed];
		private readonly ILogger<ActiveMqViewModelHelper> _logger;

		public ActiveMqViewModelHelper(CategoryTypeService categoryTypes, ActiveMQMessagesHelper messageHelper, ActiveMqQueueEvaluationHelper queueEvaluationHelper, MessageQueueHelper messageQueueHelper, ILogger<ActiveMqViewModelHelper> logger)
		{
			_categoryTypes = categoryTypes;
			_messageHelper = messageHelper;
			_queueEvaluationHelper = queueEvaluationHelper;
			_messageQueueHelper = messageQueueHelper;
			_logger = logger;
		}

		/// <summary>
		/// Runs synchronously despite its name. The queue lookup uses resourceName after
		/// StandardUrlEncoded may have rewritten it by ref.
		/// </summary>
		public (ActiveMqEditVm?, string?) GetActiveMqQueueEditViewModelAsync(string resourceName, string applicationName, ActiveMqBroker broker)
		{
			var categoryName = _categoryTypes.ActiveMqQueue.Name;
			_messageQueueHelper.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

			try
			{
				// Ordinal, case-sensitive name match; a null result means the queue has no
				// settings of its own yet.
				var specificQueue = broker.SpecificQueues.FirstOrDefault(sq => sq.Name == resourceName);

				// IsNew is true when no queue-specific entry exists, so a later save will append
				// one. Each limit falls back separately, so a queue with WarningLimit set and
				// ErrorLimit null shows its own warning limit and the broker's error limit.
				var model = new ActiveMqEditVm
				{
					IsNew = specificQueue == null,
					ActionName = "Edit",
					IsEditMode = true,
					Title = "Edit",
					Name = resourceName,
					ConnectionString = broker.ConnectionString,
					IsAuthenticated = broker.UseAuthentication,
					CategoryName = categoryName,
					ApplicationName = applicationName,
					Address = broker.ConnectionString,
					ConfigurationDescription = broker.Description,
					Description = specificQueue?.Description ?? string.Empty,
					WarningTimeSpan = specificQueue?.WarningTimeSpan ?? broker.WarningTimeSpan,
					ErrorTimeSpan = specificQueue?.ErrorTimeSpan ?? broker.ErrorTimeSpan,
					WarningLimit = specificQueue?.WarningLimit ?? broker.WarningLimit,
					ErrorLimit = specificQueue?.ErrorLimit ?? broker.ErrorLimit
				};

				// The dropdown selection and the numeric EvaluationType use the same
				// queue-then-broker fallback, so they always agree.
				model.EvaluationTypes = GetEvaluationTypes(_evaluationTypes, specificQueue?.EvaluationType ?? broker.EvaluationType);
				model.EvaluationType = (int)(specificQueue?.EvaluationType ?? broker.EvaluationType);

				return (model, null);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in GetActiveMqQueueEditViewModelAsync");
				return (null, ex.Message);
			}
		}

		public (ListMessagesViewModel?, string?) GetActiveMqQueueListMessagesViewModelAsync(string resourceName, string applicationName, ActiveMqPaginationParameters paginationparameters, ActiveMqBroker broker)
		{
			var categoryName = _categoryTypes.ActiveMqQueue.Name;
			_messageQueueHelper.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

			try
			{
				var description = string.Empty;

				// A lifted comparison with null is false, so a null parameter object, a null
				// value, zero or a negative number all fall back to 25 items per page and page 1.
				var numberOfItems = paginationparameters?.NumberOfItems > 0 ? paginationparameters.NumberOfItems.Value : 25;
				var page = paginationparameters?.Page > 0 ? paginationparameters.Page.Value : 1;

				// Starts from the broker defaults so that any field the queue leaves null keeps
				// the broker's value.
				ActiveMqQuotaTimeLimit limits = GetLimitsFromSettings(broker);

				// If resource has settings, use the specific queue values, otherwise use the broker default.
				var specificQueue = broker.SpecificQueues?.FirstOrDefault(q => string.Compare(q.Name, resourceName, false) == 0);

				// string.Compare with ignoreCase false is a case-sensitive comparison using the
				// current culture.
				if (specificQueue != null)
				{
					description = specificQueue.Description;
					// Limits override per field, but EvaluationType is always taken from the queue
					// entry.
					limits = GetLimitsFromSpecificQueue(specificQueue, limits);
				}

				var model = new ListMessagesViewModel
				{
					ActionName = "ListMessages",
					IsEditMode = false,
					Title = "List messages",
					CategoryName = categoryName,
					Description = description, /*From the settings*/
					ConfigurationDescription = broker.Description,
					ApplicationName = applicationName,
					Tab = ListMessagesViewModel.Tabs.Active.ToString(),
					Name = resourceName,
					Address = broker.ConnectionString,
					Sort = ListMessagesViewModel.Order.ASC,

					WarningLimit = limits.WarningLimit,
					ErrorLimit = limits.ErrorLimit,
					WarningTimeSpan = limits.WarningTimeSpan.ToReadableString(),
					ErrorTimeSpan = limits.ErrorTimeSpan.ToReadableString()
				};

				// Get ALL queue messages (not using search)
				var queueMessages = _messageHelper.GetAllQueueMessagesAsync(broker, resourceName).GetAwaiter().GetResult();

				// The total and the active count cover every message on the queue, not only the
				// current page, so the pager can work out how many pages there are.
				model.Pagination.TotalNumberOfItemsAvailable = queueMessages.Count;
				model.Pagination.NumberOfItems = numberOfItems;
				model.Pagination.Page = page;
				model.ActiveCount = queueMessages.Count;

				// Taken once so that every row's Overtime is measured from the same instant.
				var now = DateTime.UtcNow;

				foreach (var message in queueMessages)
				{
					// Each message's status and log text come from the resolved limits and the
					// message's timestamp.
					var (statusCode, logText) = _queueEvaluationHelper.EvaluateMessages(limits, message.Timestamp.DateTime);

					// A row is built and evaluated for every message before paging, so the work
					// grows with queue length rather than page size.
					model.QueueMessages.Add(new ListQueueMessagesRowViewModel
					{
						MessageId = message.MessageId,
						CorrelationId = message.CorrelationId,
						Priority = message.Priority,
						Persistent = message.Persistent,
						Type = message.Type,
						ReplyTo = message.ReplyTo,
						Overtime = now.Subtract(message.Timestamp.UtcDateTime).Floor().ToReadableString(1),
						DateTime = message.Timestamp,
						Size = Doubles.ConvertByteSizeToString(message.Size),
						StatusCode = statusCode,
						LogText = logText

					});
				}

				// Oldest messages come first, matching Sort = ASC. With 25 items per page, page 3
				// skips 50 rows and takes rows 51 to 75; a page past the end yields an empty list.
				model.QueueMessages = model.QueueMessages
					.OrderBy(f => f.DateTime)
					.Skip(numberOfItems * (page - 1))
					.Take(numberOfItems).ToList();

				// Runs after Total, NumberOfItems and Page are set, because it builds the page
				// links from those values.
				model.Pagination.GeneratePages();

				return (model, null);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in GetActiveMqQueueListMessagesViewModelAsync");
				return (null, ex.Message);
			}
		}

		/// <summary>
		/// Produces anonymous dropdown items for the template. Selected holds the literal text
		/// "selected" for the matching entry and an empty string for the others.
		/// </summary>
		private static List<object> GetEvaluationTypes(List<ActiveMqEvaluationType> evaluationTypes, ActiveMqEvaluationType selectedValue)
		{
			var result = new List<object>();

			evaluationTypes.ForEach(evaluationType =>
			{
				result.Add(
					new
					{
						Text = evaluationType.ToString(),
						Value = (int)evaluationType,
						Title = string.Empty,
						Selected = evaluationType == selectedValue ? "selected" : string.Empty
					});
			});
			return result;
		}

		/// <summary>
		/// Get the limits from a specific queue, if not set, get defaults from configuration
		/// </summary>
		/// <param name="specificQueue"></param>
		/// <param name="defaults"></param>
		/// <returns></returns>
		private static ActiveMqQuotaTimeLimit GetLimitsFromSpecificQueue(ActiveMqSpecificQueue specificQueue, ActiveMqQuotaTimeLimit defaults) => new()
		{
			WarningLimit = specificQueue.WarningLimit ?? defaults.WarningLimit,
			ErrorLimit = specificQueue.ErrorLimit ?? defaults.ErrorLimit,
			WarningTimeSpan = specificQueue.WarningTimeSpan ?? defaults.WarningTimeSpan,
			ErrorTimeSpan = specificQueue.ErrorTimeSpan ?? defaults.ErrorTimeSpan,
			EvaluationType = specificQueue.EvaluationType
		};

		/// <summary>
		/// Set defaults from configuration
		/// </summary>
		/// <param name="settings"></param>
		/// <returns></returns>
		private static ActiveMqQuotaTimeLimit GetLimitsFromSettings(ActiveMqBroker settings) => new()
		{
			WarningLimit = settings.WarningLimit,
			ErrorLimit = settings.ErrorLimit,
			WarningTimeSpan = settings.WarningTimeSpan,
			ErrorTimeSpan = settings.ErrorTimeSpan,
			EvaluationType = settings.EvaluationType
		};

		/// <summary>
		/// Validates every field before touching the broker, so a parse failure leaves
		/// SpecificQueues unchanged.
		/// </summary>
		internal void SaveSettingsModelWithSpecificQueue(SpecificQueueRequest newQueueData, ActiveMqBroker broker, string resourceName)
		{
			// Retrieve the existing queue
			var queue = broker.SpecificQueues.FirstOrDefault(queue => queue.Name == resourceName);

			// Parsing each value
			List<string> errorFields = [];

			// Enum.TryParse is case-sensitive here and also accepts numeric strings, including
			// numbers that match no defined member.
			if (!Enum.TryParse<ActiveMqEvaluationType>(newQueueData.EvaluationType, out var evaluationType))
			{
				errorFields.Add(nameof(newQueueData.EvaluationType));
			}

			// TimeSpan.TryParse uses current-culture formats; for example, "00:05:00" parses to
			// five minutes.
			if (!TimeSpan.TryParse(newQueueData.WarningTimeSpan, out var warningTimeSpan))
			{
				errorFields.Add(nameof(newQueueData.WarningTimeSpan));
			}

			if (!TimeSpan.TryParse(newQueueData.ErrorTimeSpan, out var errorTimeSpan))
			{
				errorFields.Add(nameof(newQueueData.ErrorTimeSpan));
			}

			if (!int.TryParse(newQueueData.WarningLimit, out var warningLimit))
			{
				errorFields.Add(nameof(newQueueData.WarningLimit));
			}

			if (!int.TryParse(newQueueData.ErrorLimit, out var errorLimit))
			{
				errorFields.Add(nameof(newQueueData.ErrorLimit));
			}

			// All five fields are checked before throwing, so the message names every bad field at
			// once, for example "Unable to parse field(s): WarningLimit, ErrorLimit".
			if (errorFields.Any())
			{
				throw new InvalidOperationException($"Unable to parse field(s): {string.Join(", ", errorFields)}");
			}

			// An existing entry is updated in place, so its Name and ConfigurationId stay the
			// same.
			if (queue != null)
			{
				queue.Description = newQueueData.Description;
				queue.EvaluationType = evaluationType;
				queue.WarningTimeSpan = warningTimeSpan;
				queue.ErrorTimeSpan = errorTimeSpan;
				queue.WarningLimit = warningLimit;
				queue.ErrorLimit = errorLimit;
			}
			else
			{
				// A new entry gets a fresh ConfigurationId and is stored under the name used for
				// the lookup above.
				queue = new ActiveMqSpecificQueue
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
}
