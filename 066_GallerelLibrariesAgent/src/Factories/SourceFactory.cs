using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using System.Diagnostics;
using System.Reflection;

namespace Gallerel.Libraries.Agent.Factories
{
    /// <inheritdoc/>
    public class SourceFactory<UNIONTYPE, SOURCETYPE>(
        [FromKeyedServices("Monitoring")] IEnumerable<IDataProcessor<UNIONTYPE, SOURCETYPE>> processors,
        ICategoryTypeService categoryTypes,
        ISourceInformation sourceInformation,
        ILogger<SourceFactory<UNIONTYPE, SOURCETYPE>>? logger = null)
        : ISourceFactory
        where SOURCETYPE : Enum
    {
        /// <summary>One result row, tagged with the processor that produced it so a disagreement can
        /// name both parties.</summary>
        private sealed class ResourceRow(Resource resource, string processorName)
        {
            public string Name { get; } = resource.Name;
            public string Description { get; } = resource.Description;
            public int CategoryId { get; } = resource.CategoryId;
            public ResourceStatusCodeDto StatusCode { get; } = resource.StatusCode;
            public string LogText { get; } = resource.LogText;
            public int ErrorCode { get; } = resource.ErrorCode;
            /// <summary>
            /// Null Application values become empty here, so the grouping and comparisons below
            /// never see null.
            /// </summary>
            public string Application { get; } = resource.Application ?? string.Empty;
            public string ApplicationDescription { get; } = resource.ApplicationDescription ?? string.Empty;
            public int? ApplicationId { get; } = resource.ApplicationId;
            public string ProcessorName { get; } = processorName;

            /// <summary>What identifies one Application. The Id when there is one, otherwise the Name.</summary>
            public ApplicationKey? ApplicationKey => Application.Length > 0
                ? new ApplicationKey(ApplicationId, ApplicationId is null ? Application : null)
                : null;
        }

        /// <summary>
        /// What identifies one Application.
        /// <para>
        /// The Id is the identity. The Name is only an identity for an Application that has no Id.
        /// Without the Name, two different Applications that both have no Id would collapse into
        /// one, and a Resource of one would be sorted under the Name of the other.
        /// </para>
        /// </summary>
        private readonly record struct ApplicationKey(int? ApplicationId, string? Name);

        private readonly ICategoryTypeService _categoryTypes = categoryTypes;
        private readonly ISourceInformation _sourceInformation = sourceInformation;
        /// <summary>
        /// Only keyed processors that are also monitor processors are checked and read. Any other
        /// processor is ignored.
        /// </summary>
        private readonly List<IMonitorProcessor<UNIONTYPE, SOURCETYPE>> _monitorProcessors =
            [.. processors.OfType<IMonitorProcessor<UNIONTYPE, SOURCETYPE>>()];
        private readonly ILogger<SourceFactory<UNIONTYPE, SOURCETYPE>> _logger = logger ??
            NullLogger<SourceFactory<UNIONTYPE, SOURCETYPE>>.Instance;

        /// <inheritdoc/>
        public Task<SourceDto> CreateAsync()
        {
            // The snapshot below is a real read. Reading from a processor that has not all its
            // settings would report the view the agent has of Gallerel as the state of the system,
            // which is what this check exists to prevent. So the check is ABOUT THE PROCESSOR and
            // not about the Resource it produces.
            if (!_monitorProcessors.All(mp => mp.InitialProsessingComplete))
            {
                throw new Exceptions.InitialProcessingNotCompleteException(
                    "Not all monitor processors have completed their initial processing.");
            }

            // One SourceDto carries one Environment for the whole agent.
            var dto = new SourceDto()
            {
                Environment = _sourceInformation.Environment,
                Server = Environment.MachineName,
                Version = FileVersionInfo.GetVersionInfo(
                    Assembly.GetEntryAssembly()!.Location).ProductVersion!.Split('+').First(),
                AgentType = _sourceInformation.AgentType,
                Extensions = _sourceInformation.Extensions
            };

            // Each processor is read once, and every later step works on this one list, so
            // Resources, Applications and Categories agree with each other.
            var rows = _monitorProcessors
                .SelectMany(mp => mp.Resources.Snapshot().Select(r => new ResourceRow(r, mp.GetType().Name)))
                .ToList();

            // Read the result from the Resources, so Applications and Resources come from one
            // snapshot.
            var applications = BuildApplications(rows);
            // Every row whose ApplicationKey is not null has a group in BuildApplications, so this
            // lookup always finds its key. ToDictionary throws on a duplicate key, which cannot
            // happen because the keys come from GroupBy.
            var applicationsByKey = applications.ToDictionary(a => a.Key, a => a.Dto);

            dto.Resources = rows.Select(row => new ResourceDto
            {
                Name = row.Name,
                Description = row.Description,
                CategoryId = row.CategoryId,
                ApplicationId = row.ApplicationKey is { } key
                    ? applicationsByKey[key].ApplicationId
                    : 0,
                StatusCode = row.StatusCode,
                LogText = row.LogText,
                ErrorCode = row.ErrorCode
            }).ToList();

            dto.Applications = [.. applications.Select(a => a.Dto)];

            // Only categories that at least one reported Resource uses are listed. Their order is
            // the order GetCategories returns.
            dto.Categories = [.. _categoryTypes
                .GetCategories()
                .Where(c => dto.Resources.Any(r => r.CategoryId == c.CategoryId))];

            return Task.FromResult(dto);
        }

        /// <summary>
        /// One Application per Resources that carry one, in the order the Resources are in.
        /// An Application with an Id has that Id in the result; one without gets the next
        /// identity the Ids have not already taken.
        /// </summary>
        private List<(ApplicationKey Key, ApplicationDto Dto)> BuildApplications(List<ResourceRow> rows)
        {
            var groups = rows
                .Where(r => r.ApplicationKey is not null)
                .GroupBy(r => r.ApplicationKey!.Value)
                .ToList();

            var explicitIds = groups
                .Select(g => g.Key.ApplicationId)
                .OfType<int>()
                .ToHashSet();
            var nextId = 1;

            int NextId()
            {
                // Ids are taken from 1 upward, skipping every explicit Id, so an Application
                // without an Id never collides with one that has. With explicit Ids {1, 2, 4},
                // nameless-Id groups get 3, then 5, then 6.
                while (explicitIds.Contains(nextId))
                {
                    nextId++;
                }

                return nextId++;
            }

            var resolved = new List<(ApplicationKey Key, ApplicationDto Dto, string Resources)>(groups.Count);

            foreach (var group in groups)
            {
                // Resources that disagree about the name or description of one Application. The
                // winner is the value the most Resources agree on, TIES broken by value. The
                // tie-break is not decorative: without it the winner follows the order the
                // Resources were read in, and one agent would rename an Application every time its
                // collection was rebuilt.
                var (name, description) = MostCommon(group);

                var dto = new ApplicationDto
                {
                    ApplicationId = group.Key.ApplicationId ?? NextId(),
                    Name = name,
                    Description = description
                };

                // Not a failure. Application disagreement is EXPECTED while a changed setting
                // reaches every processor: one processor has already written the new name while
                // another still holds the old one. Only when it PERSISTS does the agent set
                // inconsistent values on its own Resources.
                var disagreements = (new[]
                {
                    DescribeDisagreement("names", group, r => r.Application),
                    DescribeDisagreement("descriptions", group, r => r.ApplicationDescription)
                }).OfType<string>().ToList();

                if (disagreements.Count > 0)
                {
                    _logger!.LogWarning(
                        "Resources disagree about Application {ApplicationId}: {Disagreements}. Listing " +
                        "it as '{Application}' described as '{ApplicationDescription}'. This is " +
                        "expected while a settings change to the Application reaches every processor; " +
                        "if it persists, the agent sets inconsistent values on its Resources.",
                        dto.ApplicationId, string.Join("; ", disagreements), dto.Name, dto.Description);
                }

                // The processors that hold this Application are kept here so the duplicate-name
                // warning below can say where each one comes from.
                resolved.Add((group.Key, dto, string.Join(", ",
                    group.Select(r => r.ProcessorName).Distinct())));
            }

            // Two Applications with the same name would be rejected by Gallerel and the Resources
            // of one filed under the other. Same distinction as above: rename churn for now,
            // inconsistent settings if it does not clear up.
            foreach (var byName in resolved.GroupBy(a => a.Dto.Name, StringComparer.Ordinal)
                .Where(g => g.Count() > 1))
            {
                _logger!.LogWarning(
                    "Applications {Applications} are all named '{Application}'. Each keeps its own " +
                    "Resources. This is expected while Applications are renamed; if it persists, " +
                    "the agent sets the same name on different Applications.",
                    string.Join(", ", byName.Select(a => $"{a.Dto.ApplicationId} (in {a.Resources})")),
                    byName.Key);
            }

            return [.. resolved.Select(a => (a.Key, a.Dto))];
        }

        /// <summary>
        /// The value most Resources agree on, ties broken by value, which makes the result a
        /// function of WHAT the Resources say rather than of the order they say it in.
        /// </summary>
        private static (string Name, string Description) MostCommon(
            IEnumerable<ResourceRow> rows) => rows
                .GroupBy(r => (r.Application, r.ApplicationDescription))
                .OrderByDescending(g => g.Count())
                .ThenBy(g => g.Key.Application, StringComparer.Ordinal)
                .ThenBy(g => g.Key.ApplicationDescription, StringComparer.Ordinal)
                .First().Key;

        /// <summary>
        /// What the Resources disagree about, for the disagreement warning and for nothing else.
        /// <c>null</c> when they agree.
        /// </summary>
        private static string? DescribeDisagreement(
            string what,
            IEnumerable<ResourceRow> rows,
            Func<ResourceRow, string> value)
        {
            // Rows are grouped by the one value alone, so a name disagreement is reported even
            // when the pair-wise winner in MostCommon differs from it.
            var distinct = rows.GroupBy(value, StringComparer.Ordinal).ToList();
            // One distinct value, or no rows at all, counts as agreement.
            if (distinct.Count < 2)
            {
                return null;
            }

            return $"{what} {string.Join(", ", distinct.Select(v =>
                $"'{v.Key}' (in {string.Join(", ", v.Select(r => r.ProcessorName).Distinct())})"))}";
        }
    }
}
