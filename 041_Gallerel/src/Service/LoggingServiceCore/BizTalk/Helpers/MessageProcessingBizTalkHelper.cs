using LazyCache;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Data;
using Gallerel.Libraries.Common.EDI;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogApi;
using Gallerel.Libraries.Contracts.LogApi.Data;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Config.Microsoft.BizTalk.MGMT;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.MessageProcessing;
using Gallerel.Libraries.Packager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Gallerel.Service.LoggingServiceCore.BizTalk.Helpers
{
	/// <summary>
	/// Class MessageProcessingBizTalkHelper for Gallerel.Service.LoggingServiceCore.
	/// </summary>
	public class MessageProcessingBizTalkHelper
	{
		private readonly ILogger _logger;
		private readonly string connectionString;
		private readonly string domainUser;

		internal IAppCache _cache;
		private EndPointManager _endPointManager;
		private LogSearchManager _logSearchManager;
		/// <summary>
		/// Initializes a new instance of the <see cref="MessageProcessingBizTalkHelper"/> class.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="gallerelConfigDatabaseConnectionstring">The gallerel configuration database connectionstring.</param>
		/// <param name="domainUser">The domain user.</param>
		public MessageProcessingBizTalkHelper(ILogger logger, string gallerelConfigDatabaseConnectionstring, string domainUser)
		{
			_logger = logger;
			connectionString = gallerelConfigDatabaseConnectionstring;
			this.domainUser = domainUser;
			_cache = new CachingService(CacheManager.Instance.GetCache(this.connectionString));
		}

		/// <summary>
		/// Resolves the type of the message from biz talk.
		/// </summary>
		/// <param name="contextProperties">The context properties.</param>
		/// <param name="messageToProcess">The message to process.</param>
		/// <param name="originalMessageTypeName">Name of the original message type.</param>
		/// <param name="messageTypeName">Name of the message type.</param>
		/// <param name="messageTypeNameFromcontext">The message type as found in context.</param>
		/// <returns>System.String.</returns>
		public string ResolveMessageTypeFromBizTalk(IDictionary<string, string> contextProperties, ref EventToProcess messageToProcess, string originalMessageTypeName, string messageTypeName, ref string messageTypeNameFromcontext)
		{
			// Only these generic interchange or Any types have their body inspected; every other
			// type goes straight to the context properties.
			if (Strings.Compare(originalMessageTypeName, "Unparsed Interchange") ||
				Strings.Compare(originalMessageTypeName, "Serialized Interchange") ||
				Strings.Compare(originalMessageTypeName, "http://schemas.microsoft.com/BizTalk/2003/Any#Root"))
			{
				// Resolve BizTalk Message Type using body
				if (GetMessageTypeName(ref messageToProcess, out var resolvedMessageTypeName))
				{
					messageTypeName = resolvedMessageTypeName;
					return messageTypeName;
				}

				// Resolve Gallerel Message Type using endpoint default message type...
				if (GetMessageTypeNameFromEndPoint(messageToProcess, out resolvedMessageTypeName))
				{
					messageTypeName = resolvedMessageTypeName;
					return messageTypeName;
				}
			}

			// Resolve Message Type Name from context properties, if present.
			if (contextProperties != null)
			{
				var messageTypeFromContext = DataDictionary.GetStringValueFromDictionary(contextProperties, "http://schemas.microsoft.com/BizTalk/2003/system-properties#SPName");

				// Because of a new feature in Gallerel 7.6: "Search fields resolved using Formulas" we need check if this is Contract Export aggregated message
				// and exclude it from "Search fields resolved using Formulas"
				var isContractExportAggregatedMessage = contextProperties.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/messagetracking-properties#PartyName");
                if (!isContractExportAggregatedMessage)
                {
					isContractExportAggregatedMessage = contextProperties.ContainsKey("http://schemas.microsoft.com/BizTalk/2006/edi-properties#InterchangeControlNo");
				}

				// With SPName and a party name or interchange control number present, a body that
				// is not XML makes the type come from the body instead of the context.
				if (!string.IsNullOrEmpty(messageTypeFromContext) && isContractExportAggregatedMessage)
				{
					try
					{ 
						// Ensure body valid for message type name
						if (messageToProcess.BodiesToProcess != null && messageToProcess.BodiesToProcess.Count > 0)
						{
							var bodyToTest = messageToProcess.BodiesToProcess.First();

							var dTASpyDecompressor = new DTASpyDecompressor();
							var xmlReader = dTASpyDecompressor.DecompressMessageStreamReader(bodyToTest.Body.Value);

							using (var reader = new XmlTextReader(xmlReader))
							{
								// Ignoring the DTD means a DOCTYPE does not stop the read; only
								// well-formedness up to the root is checked.
								reader.DtdProcessing = System.Xml.DtdProcessing.Ignore; // Prohibit document type definition (DTD) processing.
								// A body that parses falls through to the context property below;
								// only the exception path returns early.
								reader.MoveToContent(); // Will throw an exception if not valid XML...
							}
						}
					}
					catch (Exception)
					{
						// If body is invalid, use the original message type name resolved from body...
						if (GetMessageTypeName(ref messageToProcess, out var resolvedFromBody))
						{
							messageTypeName = resolvedFromBody;
							return messageTypeName;
						}
					}
				}

				// Use Context Property, if present and different from the original message type...
				messageTypeNameFromcontext = DataDictionary.GetStringValueFromDictionary(contextProperties, Gallerel.Libraries.Contracts.LogApi.Data.DefaultContexProperties.MessageTypeNameFromBizTalk);
				// A context value equal to the original type is ignored, so the caller's
				// messageTypeName is kept.
				if (!string.IsNullOrWhiteSpace(messageTypeNameFromcontext) && messageTypeNameFromcontext != originalMessageTypeName)
				{
					messageTypeName = messageTypeNameFromcontext;
					return messageTypeName;
				}
			}

			// Return the message type that was inputted...
			return messageTypeName;
		}

		private bool GetMessageTypeNameFromEndPoint(EventToProcess messageToProcess, out string messageTypeName)
		{
			messageTypeName = null;

			if (messageToProcess.EndPointId.HasValue)
			{
				// Created on first use and reused by later calls on this instance.
				_endPointManager ??= new EndPointManager(connectionString, domainUser);

				// One cache entry per endpoint id with a one-minute absolute expiry, so a changed
				// default type shows up within a minute.
				var endpoint = _cache.GetOrAdd($"GetMessageTypeNameFromEndPoint_EndpointId_{messageToProcess.EndPointId.Value}",
				() => _endPointManager.GetById(messageToProcess.EndPointId.Value),
				DateTimeOffset.Now.AddMinutes(1));

				if (endpoint != null && endpoint.DefaultMessageType != null)
				{
					// Also stamps the event with the default type's id, not only its name.
					messageToProcess.MessageTypeId = endpoint.DefaultMessageType.MessageTypeId.Value;

					messageTypeName = endpoint.DefaultMessageType.Name;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Tries the XML root element, then the JSON $schema, then the EDIFACT UNH header, then the
		/// flow event URI; the first non-empty result wins. Any uncaught failure returns false with
		/// messageTypeName null.
		/// </summary>
		private bool GetMessageTypeName(ref EventToProcess messageToProcess, out string messageTypeName)
		{
			messageTypeName = null;

			try
			{
				if (messageToProcess.BodiesToProcess != null && messageToProcess.BodiesToProcess.Count > 0)
				{
					var bodyToTest = messageToProcess.BodiesToProcess.First();

					// - (XML) Get the Message Type of the Message Body.
					try
					{
						var dTASpyDecompressor = new DTASpyDecompressor();

						var xmlReader = dTASpyDecompressor.DecompressMessageStreamReader(bodyToTest.Body.Value);

						using (var reader = new XmlTextReader(xmlReader))
						{
							reader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
							reader.MoveToContent(); // Will throw an exception if not valid XML...

							messageTypeName = reader.NamespaceURI + (string.IsNullOrEmpty(reader.NamespaceURI) ? string.Empty : "#") + reader.LocalName; // Need to move forward in stream...
							messageToProcess.IsProbablyXML = true;
							return true;
						}
					}
					catch (Exception inner)
					{
						// Could be JSON...
						_ = inner;
					}

					// - (JSON) Get the Message Type of the Message Body.
					// We need to decompress the message payload...
					var messageString = new DTASpyDecompressor().DecompressMessage(bodyToTest.Body.Value);

					try
					{
						JToken jObject = JToken.Parse(messageString);
						// Set as soon as the payload parses, even when it has no usable $schema.
						messageToProcess.IsProbablyJSON = true;

						// Only a top-level $schema property matches; its trimmed value is used,
						// and a missing or blank value falls through to EDIFACT.
						var results = jObject.SelectTokens(".$schema");

						var messageType = results.Select(s => ((string)s).Trim()).Distinct().FirstOrDefault();
						if (!string.IsNullOrEmpty(messageType))
						{
							messageTypeName = messageType;
							return true;
						}
					}
					catch (Exception inner)
					{
						// Could not parse...
						_ = inner;
					}

					// - (Other data) Get the Message Type of the Message Body based on message payload...
					try
					{
						// - (EDI) First, try find message type based on EDI header...
						try
						{
							var unaHeader = String.Empty;

							// Try to find UNA - UNA header "service string advice". Just in case it's an EDIFACT Message.
							if (messageString.Length >= 9)
							{
								if (Strings.Compare(messageString.Substring(0, 3), "UNA"))
								{
									string unaHeaderValue = messageString.Substring(0, 9);

									if (unaHeaderValue.Length == 9)
									{
										unaHeader = unaHeaderValue;
									}
								}
							}

							var ediParser = new EDIParser(unaHeader);

							var results = ediParser.ParseEdifactUNHHeader(messageString);

							if (results != null)
							{
								// Get mapping from database...
								var parameter = new SystemParameters(connectionString, domainUser).SelectByKey(Gallerel.Libraries.Core.SystemParameterKeys.EDIMessageTypeParseString);
								string definition = parameter.Value;

								// Replace Parameters.... position...
								definition = definition.Replace("MessageTypeSubFunctionIdentification", "7")
									.Replace("MessageReferenceNumber", "0")
									.Replace("MessageType", "1")
									.Replace("MessageVersionNumber", "2")
									.Replace("MessageReleaseNumber", "3")
									.Replace("ControllingAgencyCoded", "4")
									.Replace("AssociationAssignedCode", "5")
									.Replace("CodeListDirectoryVersionNumber", "6");

								string mappedString = string.Format(definition, results["MessageReferenceNumber"], results["MessageType"], results["MessageVersionNumber"], results["MessageReleaseNumber"]
									, results["ControllingAgencyCoded"], results["AssociationAssignedCode"], results["CodeListDirectoryVersionNumber"], results["MessageTypeSubFunctionIdentification"]);
								messageTypeName = mappedString;
								if (!string.IsNullOrEmpty(messageTypeName))
								{
									return true;
								}
							}
						}
						catch (Exception foundTimeString)
						{
							// ignore...
							_ = foundTimeString;
						}

						// - (Other data) If we're unable to get the message type based on message payload, try to find it using the URI of the flow event.
						if (string.IsNullOrEmpty(messageTypeName))
						{
							_logSearchManager ??= new LogSearchManager(connectionString, domainUser);

							var newEvent = _logSearchManager.FlowEvent(messageToProcess.EventId, messageToProcess.LogDatabase, 0);

							if (newEvent != null)
							{
								var messageAgentValueId = messageToProcess.LogAgentValueId;

								var messageTypeNameFromURI = new Gallerel.Libraries.DAL.Config.Microsoft.BizTalk.MGMT.Admin(this.connectionString).GetMessageTypeNameFromURI(newEvent, messageAgentValueId);

								if (!string.IsNullOrEmpty(messageTypeNameFromURI))
								{
									messageTypeName = messageTypeNameFromURI;
									return true;
								}
							}
						}
					}
					catch (Exception inner)
					{
						// Logs only failures outside the inner handlers, mainly from the flow
						// event or URI lookup.
						_logger.LogError(inner, "GetMessageTypeName: Failed to find Message Type. OriginalMessageType='{OriginalMessageTypeName}', IsFragmented='{IsFragmented}', EventId='{EventId}'.",
							messageToProcess.OriginalMessageTypeName,
							bodyToTest.IsFragmented,
							messageToProcess.EventId);
					}
				}
			}
			catch (Exception)
			{
				// ignore...
			}

			return false;
		}
	}
}
