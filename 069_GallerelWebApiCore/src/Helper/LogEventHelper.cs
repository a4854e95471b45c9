/*
 * Prepares a flow event's search fields for display and strips nested references from transport
 * contracts. UpdateSearchFieldsForEvent walks the search fields defined on the event's message
 * type and matches each to the event's own entry by id. It adds an empty entry where none matches,
 * unless every expression of that field is global. It then copies display metadata and builds a
 * flag set for state, visibility and whether values were found. The two cleaning overloads null
 * Integrations and System on each Service and Contract, one over a flat list and one over every
 * list in a dictionary.
 */
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebAPICore.Helper
{
    internal static class LogEventHelper
    {
        /// <summary>
        /// Mutates flowEvent in place; a second call on the same event would fail because
        /// MessageType.SearchFields is null after the first.
        /// </summary>
        internal static void UpdateSearchFieldsForEvent(FlowEventDetailsEvent flowEvent, List<SearchField> searchFieldsInLogView, bool isAdminView, bool hideSearchFieldValuesInLogViews = true)
        {
            foreach (var searchField in flowEvent.MessageType.SearchFields)
            {
                // SingleOrDefault throws if the event holds two entries with the same id.
                var flowEventSearchField = flowEvent.EventDetailsSearchFields.SingleOrDefault(sf => sf.SearchFieldId == searchField.SearchFieldId);

                if (flowEventSearchField == null)
                {
                    // All is true for an empty expression list, so a field with no expressions and
                    // no match is skipped too.
                    bool allIsGlobal = searchField.SearchFieldExpressions.All(sfe => sfe.IsGlobal);

                    if (!allIsGlobal) // We will list it even if there is no match
                    {
                        flowEventSearchField = new FlowEventDetailsSearchField { SearchFieldId = searchField.SearchFieldId.Value, SearchFieldValues = new List<FlowEventDetailsSearchFieldValue>() };

                        flowEvent.EventDetailsSearchFields.Add(flowEventSearchField);
                    }
                    else
                    {
                        continue;
                    }
                }

                flowEventSearchField.Name = searchField.Name;
                flowEventSearchField.ArtifactRenaming = searchField.ArtifactRenaming;
                flowEventSearchField.Description = searchField.Description;
                flowEventSearchField.WebSite = searchField.WebSite;

                flowEventSearchField.KnownSearchFieldDataType = searchField.GetKnownSearchFieldDataType();
                // The state is reset to OK first and every later step ORs a flag onto it; the
                // HasFlag check further down reads the SuppressWarnings flag set just before it,
                // so that order must hold.
                flowEventSearchField.SearchFieldState = FlowEventDetailsSearchFieldState.OK;

                // Relies on the order of ProcessingState values: Paused and every state after it
                // count as inactive.
                if (flowEvent.ProcessingState >= Libraries.Model.Log.ProcessingState.Paused)
                {
                    flowEventSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.Inactive;
                }

                if (!isAdminView)
                {
                    // Remove all SearchFieldValues to protect confidential information in SearchField.

                    if (!searchFieldsInLogView.Exists(sf => sf.SearchFieldId == searchField.SearchFieldId))
                    {
                        if (hideSearchFieldValuesInLogViews)
                        {
                            flowEventSearchField.SearchFieldValues = new List<FlowEventDetailsSearchFieldValue>();
                            flowEventSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.HiddenValues;
                        }
                        else
                        {
                            flowEventSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.ValuesOmitted;
                        }
                    }
                }

                // Set SuppressWarnings
                bool suppressWarnings = searchField.SearchFieldExpressions.All(sfe => sfe.SuppressWarnings);

                if (suppressWarnings)
                {
                    flowEventSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.SuppressWarnings; // SearchField, which where created before the log event (event was under processing, then no warnings used.
                }

                // With no values, an Error event gets MissingHighValue unless warnings are
                // suppressed. A Completed event gets CompletedWithoutHighValue, and other states
                // add nothing. For example, an Error event with suppressed warnings falls through
                // both checks and gains no flag.
                if (flowEventSearchField.TotalNumberOfSearchFieldValues <= 0)
                {
                    if (!flowEventSearchField.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.SuppressWarnings) && flowEvent.ProcessingState == Libraries.Model.Log.ProcessingState.Error)
                    {
                        flowEventSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.MissingHighValue;
                    }
                    else if (flowEvent.ProcessingState == Libraries.Model.Log.ProcessingState.Completed)
                    {
                        flowEventSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.CompletedWithoutHighValue;
                    }
                }
                else
                {
                    flowEventSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.HighValue;
                }
            }

            // Cleanup
            flowEvent.MessageType.SearchFields = null;
            // Builds a new list that keeps only entries whose Name was set, which drops any event
            // field that matched no definition on the message type.
            flowEvent.EventDetailsSearchFields = flowEvent.EventDetailsSearchFields.Where(sf => sf.Name != null).ToList();
        }

        /// <summary>
        /// Changes the contained objects in place, so any other holder of the same Service or
        /// Contract instances sees the nulled references.
        /// </summary>
        internal static void Repository_CleanServiceAndContractInTransportContracts(Dictionary<string, List<TransportContract>> transportContracts)
        {
            foreach (var transportContractList in transportContracts)
            {
                foreach (var transportContract in transportContractList.Value)
                {
                    if (transportContract.Service != null)
                    {
                        transportContract.Service.Integrations = null;
                        transportContract.Service.System = null;
                    }

                    if (transportContract.Contract != null)
                    {
                        transportContract.Contract.Integrations = null;
                        transportContract.Contract.System = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same clearing as the dictionary overload, applied to a single list; null Service or
        /// Contract entries are left alone.
        /// </summary>
        internal static void Repository_CleanServiceAndContractInTransportContracts(IList<TransportContract> transportContracts)
        {
            foreach (var transportContract in transportContracts)
            {
                if (transportContract.Service != null)
                {
                    transportContract.Service.Integrations = null;
                    transportContract.Service.System = null;
                }

                if (transportContract.Contract != null)
                {
                    transportContract.Contract.Integrations = null;
                    transportContract.Contract.System = null;
                }
            }
        }
    }
}
