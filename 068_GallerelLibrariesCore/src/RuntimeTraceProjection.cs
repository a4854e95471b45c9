/*
 * Builds a step-by-step trace of flow events from a list of candidate rows, tagging each event
 * with who it belongs to and what looks inconsistent. Project groups the candidates by endpoint
 * and message type, then turns each event into a row in input order. Each row gets resolved
 * display names and, when a candidate group matches, de-duplicated service, contract and system
 * candidates. Each row is then classified and collects its own issues. Those per-row issues are
 * then merged into buckets keyed by issue kind and grouping key, and a summary counts events,
 * steps, participants, systems and issues from the finished rows.
 */
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Pure projection from raw flow events plus batched candidate rows to the Dynamic Log View
    /// Trace model. No I/O, no SQL, no logger. Side-effect-free and easy to cover with unit tests.
    /// </summary>
    public static class RuntimeTraceProjection
    {
        public static DynamicLogViewTraceResult Project(
            IReadOnlyList<FlowSearchResultEvent> events,
            IReadOnlyList<RuntimeTraceTcCandidate> candidates)
        {
            ArgumentNullException.ThrowIfNull(events);
            ArgumentNullException.ThrowIfNull(candidates);

            // The lookup is keyed on the pair (endpoint id, message type id), and each group keeps
            // every matching candidate row. For example, three candidates for endpoint 7 and
            // message type 3 become one entry holding all three rows.
            var candidatesByKey = candidates
                .GroupBy(c => (c.EndPointId, c.MessageTypeId))
                .ToDictionary(g => g.Key, g => g.ToList());

            var traceRows = new List<DynamicLogViewTraceRow>(events.Count);
            // The step counter is bumped before use, so StepOrder is 1-based and follows the order
            // of the events list, not LogDateTime.
            var stepCounter = 0;

            foreach (var evt in events)
            {
                stepCounter++;

                // matchedRows is only set when the event's exact endpoint and message type pair
                // has candidates; a match on just one of the two ids does not count.
                var hasMatch = candidatesByKey.TryGetValue((evt.EndpointId, evt.MessageTypeId), out var matchedRows);

                var messageTypeDisplayName = ResolveMessageTypeName(evt);
                var endPointDisplayName = ResolveEndPointName(evt);

                var row = new DynamicLogViewTraceRow
                {
                    StepOrder = stepCounter,
                    EventId = evt.EventId,
                    MessageGuid = evt.MessageGuid,
                    Size = evt.Size,
                    NumberOfMessageBodies = evt.NumberOfMessageBodies,
                    LogDatabaseId = evt.LogDatabaseId,
                    LogDateTime = evt.LogDateTime,
                    MessageTypeId = evt.MessageTypeId,
                    MessageTypeName = messageTypeDisplayName,
                    EndPointId = evt.EndpointId,
                    EndPointName = endPointDisplayName,
                    EndPointUri = FirstNonBlank(evt.EndpointUri, evt.EndPoint?.URI),
                    EndPointTypeName = FirstNonBlank(evt.EndPoint?.EndPointTypeName, evt.EndPoint?.EndPointType?.Name),
                    LogAgentName = ResolveLogAgentName(evt),
                    Direction = evt.EndpointDirection,
                    LogStatusId = evt.LogStatusId,
                    LogText = evt.LogText,
                    ProcessingState = evt.ProcessingState
                };

                // GroupBy never yields empty groups, so a found key always carries at least one
                // row; the null-forgiving operator only quiets the nullable check.
                if (hasMatch && matchedRows!.Count > 0)
                {
                    // Every candidate in the group shares the endpoint and message type, but not
                    // necessarily the transport contract. If several contracts match, only the
                    // first row's contract sets the grouping key, id and name, while the candidate
                    // lists below draw on all rows.
                    var firstMatch = matchedRows[0];
                    // Matched rows are grouped as "TC:<id>", so every event routed through the
                    // same transport contract counts as one step in the summary.
                    row.GroupingKey = $"TC:{firstMatch.TransportContractId}";
                    row.TransportContractId = firstMatch.TransportContractId;
                    row.TransportContractName = firstMatch.TransportContractName;

                    row.ServiceCandidates = BuildDistinctCandidates(
                        matchedRows,
                        c => c.ServiceId,
                        c => c.ServiceName,
                        c => c.ServiceComponentTypeIconSource,
                        c => c.ServiceComponentTypeIconReference);

                    row.ContractCandidates = BuildDistinctCandidates(
                        matchedRows,
                        c => c.ContractId,
                        c => c.ContractName,
                        c => c.ContractComponentTypeIconSource,
                        c => c.ContractComponentTypeIconReference);

                    row.SystemCandidates = BuildDistinctCandidates(
                        matchedRows,
                        c => c.SystemId,
                        c => c.SystemName,
                        c => c.SystemComponentTypeIconSource,
                        c => c.SystemComponentTypeIconReference);

                    // This runs after all three candidate lists are set, because the counts it
                    // tests come from them.
                    ClassifyMatchedParticipant(row, evt.EventId);
                }
                else
                {
                    // Unmatched rows are grouped by the resolved names, not the ids. Two endpoints
                    // that resolve to the same display name therefore share a step and an issue
                    // bucket.
                    row.GroupingKey = $"{messageTypeDisplayName}|{endPointDisplayName}";
                    ClassifyUnmatchedParticipant(row, evt.EventId);
                }

                traceRows.Add(row);
            }

            // Participant-grain issues are aggregated by issue kind and grouping key.
            var aggregateIssues = AggregateIssues(traceRows);

            var summary = BuildSummary(traceRows, aggregateIssues);

            return new DynamicLogViewTraceResult
            {
                TraceRows = traceRows,
                Summary = summary,
                Issues = aggregateIssues
            };
        }

        /// <summary>The rule ClassifyMatchedParticipant applies: one contract wins over one service; anything else is ambiguous.</summary>
        public static ParticipantResolutionKind ClassifyParticipant(int serviceCount, int contractCount)
            => contractCount == 1 ? ParticipantResolutionKind.Contract
                : serviceCount == 1 ? ParticipantResolutionKind.Service
                : ParticipantResolutionKind.Ambiguous;

        /// <summary>
        /// Contract takes precedence: with 2 services and 1 contract the row is a Contract; with 1
        /// service and 0 contracts it is a Service; with 0 and 0, or 2 and 2, it is Ambiguous and
        /// carries an issue listing every candidate. The system check below runs for all three
        /// outcomes, so one row can hold both an Ambiguous and a system issue.
        /// </summary>
        private static void ClassifyMatchedParticipant(DynamicLogViewTraceRow row, Guid eventId)
        {
            var serviceCount = row.ServiceCandidates.Count;
            var contractCount = row.ContractCandidates.Count;

            if (contractCount == 1)
            {
                row.ResolvedParticipantKind = ParticipantResolutionKind.Contract;
                row.ResolvedParticipantName = row.ContractCandidates[0].Name;
            }
            else if (serviceCount == 1)
            {
                row.ResolvedParticipantKind = ParticipantResolutionKind.Service;
                row.ResolvedParticipantName = row.ServiceCandidates[0].Name;
            }
            else
            {
                row.ResolvedParticipantKind = ParticipantResolutionKind.Ambiguous;
                row.ResolvedParticipantName = $"Ambiguous ({row.TransportContractName})";
                row.Issues.Add(new DynamicLogViewParticipantIssue
                {
                    IssueKind = ParticipantIssueKind.Ambiguous,
                    Reason = $"Transport contract '{row.TransportContractName}' resolves to {serviceCount} service(s) and {contractCount} contract(s).",
                    AffectedEventIds = [eventId],
                    CandidateServices = row.ServiceCandidates.ToList(),
                    CandidateContracts = row.ContractCandidates.ToList(),
                    CandidateSystems = row.SystemCandidates.ToList()
                });
            }

            // No system candidate gives NoOwningSystem, and two or more distinct system ids give
            // SystemHealthConflict. Exactly one system adds no issue.
            if (row.SystemCandidates.Count == 0)
            {
                row.Issues.Add(new DynamicLogViewParticipantIssue
                {
                    IssueKind = ParticipantIssueKind.NoOwningSystem,
                    Reason = "No owning system is assigned to the resolved participant.",
                    AffectedEventIds = [eventId],
                    CandidateServices = row.ServiceCandidates.ToList(),
                    CandidateContracts = row.ContractCandidates.ToList()
                });
            }
            else if (row.SystemCandidates.Count > 1)
            {
                row.Issues.Add(new DynamicLogViewParticipantIssue
                {
                    IssueKind = ParticipantIssueKind.SystemHealthConflict,
                    Reason = $"Candidates span {row.SystemCandidates.Count} distinct systems: {string.Join(", ", row.SystemCandidates.Select(s => s.Name))}.",
                    AffectedEventIds = [eventId],
                    CandidateServices = row.ServiceCandidates.ToList(),
                    CandidateContracts = row.ContractCandidates.ToList(),
                    CandidateSystems = row.SystemCandidates.ToList()
                });
            }
        }

        private static void ClassifyUnmatchedParticipant(DynamicLogViewTraceRow row, Guid eventId)
        {
            row.ResolvedParticipantKind = ParticipantResolutionKind.Unknown;
            // EndPointName already holds the fallback text from ResolveEndPointName, so the "End
            // Point #id" and grouping-key fallbacks here only apply when that name is blank.
            row.ResolvedParticipantName = GetDisplayValueOrFallback(row.EndPointName, row.EndPointId > 0 ? $"End Point #{row.EndPointId}" : null, row.GroupingKey);
            row.Issues.Add(new DynamicLogViewParticipantIssue
            {
                IssueKind = ParticipantIssueKind.ContractMismatch,
                Reason = $"No transport contract matches endpoint '{GetEndPointDisplayName(row)}' with message type '{GetMessageTypeDisplayName(row)}'.",
                AffectedEventIds = [eventId]
            });
        }

        /// <summary>
        /// Names equal to "Unknown" or "Unknown Message Type" are skipped as placeholders. For
        /// example, MessageTypeName "Unknown" with MessageType.Name "Order" resolves to "Order",
        /// and only when every source is blank or a placeholder does the id-based or fixed label
        /// apply.
        /// </summary>
        private static string? ResolveMessageTypeName(FlowSearchResultEvent evt)
        {
            var messageTypeName = FirstMeaningfulMessageTypeName(
                evt.MessageTypeName,
                evt.MessageType?.ArtifactRenaming,
                evt.MessageType?.Name,
                evt.OriginalMessageTypeName);

            return GetDisplayValueOrFallback(
                messageTypeName,
                evt.MessageTypeId > 0 ? $"Message Type #{evt.MessageTypeId}" : null,
                "Unknown Message Type");
        }

        private static string? ResolveEndPointName(FlowSearchResultEvent evt)
        {
            // The event's own endpoint name comes first, then the endpoint's renaming, then its
            // plain name.
            var endPointName = FirstNonBlank(evt.EndpointName, evt.EndPoint?.ArtifactRenaming, evt.EndPoint?.Name);
            return GetDisplayValueOrFallback(
                endPointName,
                evt.EndpointId > 0 ? $"End Point #{evt.EndpointId}" : null,
                "Unknown End Point");
        }

        /// <summary>
        /// Names on the event's own log agent come before the endpoint's agent, and a renaming
        /// comes before a plain name at each level. The result stays null when all four are blank.
        /// </summary>
        private static string? ResolveLogAgentName(FlowSearchResultEvent evt)
        {
            return FirstNonBlank(
                evt.LogAgent?.ArtifactRenaming,
                evt.LogAgent?.Name,
                evt.EndPoint?.LogAgent?.ArtifactRenaming,
                evt.EndPoint?.LogAgent?.Name);
        }

        /// <summary>
        /// Re-runs the placeholder check on the row's stored name so the mismatch reason reads the
        /// same as the resolved name.
        /// </summary>
        private static string GetMessageTypeDisplayName(DynamicLogViewTraceRow row)
        {
            return GetDisplayValueOrFallback(
                FirstMeaningfulMessageTypeName(row.MessageTypeName),
                row.MessageTypeId > 0 ? $"Message Type #{row.MessageTypeId}" : null,
                "Unknown Message Type");
        }

        /// <summary>
        /// Each value is trimmed before the placeholder test, so "  unknown " is also rejected,
        /// because the comparison ignores case.
        /// </summary>
        private static string? FirstMeaningfulMessageTypeName(params string?[] values)
        {
            foreach (var value in values)
            {
                var candidate = FirstNonBlank(value);
                if (candidate is not null && !IsUnknownMessageTypeName(candidate))
                {
                    return candidate;
                }
            }

            return null;
        }

        private static bool IsUnknownMessageTypeName(string value)
        {
            return string.Equals(value, "Unknown", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "Unknown Message Type", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetEndPointDisplayName(DynamicLogViewTraceRow row)
        {
            return GetDisplayValueOrFallback(
                row.EndPointName,
                row.EndPointId > 0 ? $"End Point #{row.EndPointId}" : null,
                "Unknown End Point");
        }

        /// <summary>
        /// Candidates without a positive id or a non-blank name are dropped, and the rest are
        /// grouped by id. For example, two rows with ServiceId 5, where only the second has icon
        /// source 2 and a non-blank icon reference, collapse to one candidate using the second
        /// row's name and icon; if none has a complete icon, the first row in the group is used.
        /// </summary>
        private static List<DynamicLogViewCandidate> BuildDistinctCandidates(
            IEnumerable<RuntimeTraceTcCandidate> candidates,
            Func<RuntimeTraceTcCandidate, int?> idSelector,
            Func<RuntimeTraceTcCandidate, string?> nameSelector,
            Func<RuntimeTraceTcCandidate, int?> iconSourceSelector,
            Func<RuntimeTraceTcCandidate, string?> iconReferenceSelector)
        {
            return candidates
                .Select(candidate => new
                {
                    Id = idSelector(candidate),
                    Name = FirstNonBlank(nameSelector(candidate)),
                    IconSource = iconSourceSelector(candidate),
                    IconReference = FirstNonBlank(iconReferenceSelector(candidate))
                })
                .Where(candidate => candidate.Id.HasValue && candidate.Id.Value > 0 && candidate.Name is not null)
                .GroupBy(candidate => candidate.Id!.Value)
                .Select(group =>
                {
                    var candidate = group.FirstOrDefault(c => c.IconSource is > 0 && c.IconReference is not null) ?? group.First();
                    return new DynamicLogViewCandidate
                    {
                        Id = group.Key,
                        Name = candidate.Name!,
                        ComponentTypeIconSource = candidate.IconSource,
                        ComponentTypeIconReference = candidate.IconReference
                    };
                })
                .ToList();
        }

        /// <summary>
        /// Returns the first value that is not null, empty or whitespace, trimmed; ("  ", " abc ")
        /// gives "abc", and all-blank input gives null.
        /// </summary>
        private static string? FirstNonBlank(params string?[] values)
        {
            return values
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .Select(value => value!.Trim())
                .FirstOrDefault();
        }

        /// <summary>
        /// The final fallback is returned only when both the preferred and fallback values are
        /// blank.
        /// </summary>
        private static string? GetDisplayValueOrFallback(string? preferredValue, string? fallbackValue, string finalFallback)
        {
            return FirstNonBlank(preferredValue, fallbackValue) ?? finalFallback;
        }

        private static List<DynamicLogViewParticipantIssue> AggregateIssues(List<DynamicLogViewTraceRow> rows)
        {
            // There is one bucket per issue kind and grouping key, so repeated events of the same
            // step with the same problem collapse into a single issue.
            var buckets = new Dictionary<(ParticipantIssueKind Kind, string GroupingKey), DynamicLogViewParticipantIssue>();

            foreach (var row in rows)
            {
                AggregateRowIssues(row, buckets);
            }

            return buckets.Values.ToList();
        }

        private static void AggregateRowIssues(
            DynamicLogViewTraceRow row,
            Dictionary<(ParticipantIssueKind Kind, string GroupingKey), DynamicLogViewParticipantIssue> buckets)
        {
            foreach (var issue in row.Issues)
            {
                // The key uses the row's grouping key, which the issue itself does not carry. The
                // first issue to reach a bucket fixes its Reason and candidate lists, and later
                // ones only add event ids.
                var key = (issue.IssueKind, row.GroupingKey);

                if (!buckets.TryGetValue(key, out var existing))
                {
                    // A copy goes in the bucket because merging appends to its AffectedEventIds.
                    // Storing the row's own issue would make that row's list grow with other rows'
                    // events.
                    buckets[key] = CloneIssue(issue);
                    continue;
                }

                MergeAffectedEventIds(existing, issue);
            }
        }

        private static DynamicLogViewParticipantIssue CloneIssue(DynamicLogViewParticipantIssue issue)
        {
            return new DynamicLogViewParticipantIssue
            {
                IssueKind = issue.IssueKind,
                Reason = issue.Reason,
                AffectedEventIds = issue.AffectedEventIds.ToList(),
                CandidateServices = issue.CandidateServices.ToList(),
                CandidateContracts = issue.CandidateContracts.ToList(),
                CandidateSystems = issue.CandidateSystems.ToList()
            };
        }

        private static void MergeAffectedEventIds(DynamicLogViewParticipantIssue target, DynamicLogViewParticipantIssue source)
        {
            // Event ids already in the bucket are skipped, so the same event id is not added to a
            // bucket twice.
            foreach (var eventId in source.AffectedEventIds.Where(eventId => !target.AffectedEventIds.Contains(eventId)))
            {
                target.AffectedEventIds.Add(eventId);
            }
        }

        private static DynamicLogViewTraceSummary BuildSummary(
            List<DynamicLogViewTraceRow> rows,
            List<DynamicLogViewParticipantIssue> aggregatedIssues)
        {
            // Steps count distinct grouping keys, and participants count distinct keys built from
            // resolved ids or, for ambiguous and unknown rows, from the grouping key.
            var stepKeys = new HashSet<string>(StringComparer.Ordinal);
            var participantKeys = new HashSet<string>(StringComparer.Ordinal);
            var systemIds = new HashSet<int>();
            var failedCount = 0;

            foreach (var row in rows)
            {
                stepKeys.Add(row.GroupingKey);

                switch (row.ResolvedParticipantKind)
                {
                    // These keys come from the first candidate id, which for Service and Contract
                    // rows is the single candidate that decided the kind. Rows with any other kind
                    // add no participant key.
                    case ParticipantResolutionKind.Service when row.ServiceCandidates.Count > 0:
                        participantKeys.Add($"svc:{row.ServiceCandidates[0].Id}");
                        break;
                    case ParticipantResolutionKind.Contract when row.ContractCandidates.Count > 0:
                        participantKeys.Add($"ctr:{row.ContractCandidates[0].Id}");
                        break;
                    case ParticipantResolutionKind.Ambiguous:
                        participantKeys.Add($"ambiguous:{row.GroupingKey}");
                        break;
                    case ParticipantResolutionKind.Unknown:
                        participantKeys.Add($"unknown:{row.GroupingKey}");
                        break;
                }

                // All candidate systems count, including those on rows with a system conflict, so
                // one row can add several systems.
                foreach (var sys in row.SystemCandidates)
                {
                    systemIds.Add(sys.Id);
                }

                // A negative LogStatusId marks a failed event. Rows without a status are not
                // counted.
                if (row.LogStatusId.HasValue && row.LogStatusId.Value < 0)
                {
                    failedCount++;
                }
            }

            return new DynamicLogViewTraceSummary
            {
                Events = rows.Count,
                Steps = stepKeys.Count,
                Participants = participantKeys.Count,
                Systems = systemIds.Count,
                Issues = failedCount + aggregatedIssues.Count
            };
        }
    }
}
