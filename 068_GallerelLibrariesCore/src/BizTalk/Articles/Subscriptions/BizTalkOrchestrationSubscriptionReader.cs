/*
 * Produces the designer-model data for orchestrations by reading an assembly's cabinet, parsing
 * every designer model inside it, and keeping the result in memory per version key. Callers build
 * a key with VersionKey, check TryGetRemembered, call Read when nothing is remembered, and pass
 * the result to Apply for each orchestration model. Apply and NotRead set the model's state,
 * reason, lists and designer model together.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Subscriptions;

/// <summary>
/// Reads the message flow out of an orchestration's own .odx — the BizTalk Orchestration
/// Designer's model — found in the assembly stored in the management database.
/// The cabinet is read once and the result remembered, keyed by version — so a version is read
/// and parsed once however many orchestrations share the assembly.
/// </summary>
public sealed class BizTalkOrchestrationSubscriptionReader
{
    private readonly IBizTalkAssemblyCabinetReader cabinets;
    /// <summary>
    /// Keys come from VersionKey. For example, environment env, assembly Asm, no modification time
    /// and 1024 bytes give env|Asm||1024, so a new time or length gives a new key. Results carrying
    /// a NotReadReason are stored too, so a failed read is not repeated for the same key.
    /// </summary>
    private readonly ConcurrentDictionary<string, BizTalkAssemblySubscriptions> remembered = new(StringComparer.Ordinal);

    /// <param name="cabinets">Defaults to the LTRData-based reader.</param>
    public BizTalkOrchestrationSubscriptionReader(IBizTalkAssemblyCabinetReader? cabinets = null)
    {
        this.cabinets = cabinets ?? new LtrDataAssemblyCabinetReader();
    }

    /// <summary>
    /// The assembly's version: the environment, the assembly's identity, its modification time
    /// and the length of its stored bytes.
    /// </summary>
    public static string VersionKey(string? environmentKey, string? assemblyFullName, DateTime? modified, long cabinetLength)
        => string.Join("|",
            environmentKey,
            assemblyFullName,
            modified?.Ticks.ToString(CultureInfo.InvariantCulture),
            cabinetLength.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// The <see cref="BizTalkAssemblySubscriptions"/> remembered under <paramref name="versionKey"/>, or false.
    /// </summary>
    public bool TryGetRemembered(string versionKey, out BizTalkAssemblySubscriptions? subscriptions)
        => remembered.TryGetValue(versionKey, out subscriptions);

    /// <summary>
    /// Reads the assembly cabinet, parses the .odx for every orchestration it holds, and remembers
    /// that assembly under the version key.
    /// </summary>
    public BizTalkAssemblySubscriptions Read(string versionKey, byte[]? cabinet)
    {
        // Read never checks the map: it parses again and replaces any entry under the key, so two
        // concurrent reads of one key both parse and the last stored result wins.
        ArgumentNullException.ThrowIfNull(versionKey);
        BizTalkAssemblySubscriptions result = Parse(cabinet);
        remembered[versionKey] = result;
        return result;
    }

    /// <summary>
    /// Fills the subscriptions read off the assembly into the orchestration model. Everything
    /// together or nothing: a model stays not-read rather than half-read.
    /// </summary>
    public static void Apply(BizTalkOrchestrationModel orchestration, BizTalkAssemblySubscriptions? assembly)
    {
        ArgumentNullException.ThrowIfNull(orchestration);
        // Clearing first means a model never keeps lists from an earlier Apply, whichever branch
        // runs below.
        orchestration.ActivatingReceives.Clear();
        orchestration.CorrelatedReceives.Clear();
        orchestration.Publishes.Clear();

        if (assembly == null)
        {
            NotRead(orchestration, "the management database stores no assembly for this orchestration");
            return;
        }
        if (assembly.NotReadReason != null)
        {
            NotRead(orchestration, assembly.NotReadReason);
            return;
        }
        // The key must match OrchestrationFullName as the parser builds it: the module name and
        // service name joined by a dot.
        if (!assembly.ByOrchestration.TryGetValue(orchestration.FullName ?? string.Empty, out BizTalkOrchestrationSubscriptions? subscriptions))
        {
            NotRead(orchestration, "the stored assembly holds no designer model for this orchestration");
            return;
        }

        // Only this path marks the model as read, and it copies the designer model together with
        // the three lists.
        orchestration.SubscriptionsState = BizTalkSubscriptionsState.Read;
        orchestration.SubscriptionsNotReadReason = null;
        orchestration.ActivatingReceives.AddRange(subscriptions.ActivatingReceives);
        orchestration.CorrelatedReceives.AddRange(subscriptions.CorrelatedReceives);
        orchestration.Publishes.AddRange(subscriptions.Publishes);
        orchestration.DesignerModel = subscriptions.DesignerModel;
    }

    /// <summary>
    /// Marks the subscriptions as not read, with the reason to show.
    /// </summary>
    public static void NotRead(BizTalkOrchestrationModel orchestration, string reason)
    {
        ArgumentNullException.ThrowIfNull(orchestration);
        // NotRead leaves the lists untouched; Apply clears them before calling it.
        orchestration.SubscriptionsState = BizTalkSubscriptionsState.NotRead;
        orchestration.SubscriptionsNotReadReason = reason;
        orchestration.DesignerModel = null;
    }

    private BizTalkAssemblySubscriptions Parse(byte[]? cabinet)
    {
        BizTalkAssemblySubscriptions result = new();
        // A missing or empty cabinet becomes a not-read result instead of an exception.
        if (cabinet == null || cabinet.Length == 0)
        {
            result.NotReadReason = "the management database stores no assembly for this orchestration";
            return result;
        }

        try
        {
            foreach (byte[] file in cabinets.ReadFiles(cabinet))
            {
                foreach (string designerModel in BizTalkOrchestrationOdxReader.ReadDesignerModels(file))
                {
                    foreach (BizTalkOrchestrationSubscriptions subscriptions in BizTalkOrchestrationSubscriptionParser.Parse(designerModel))
                    {
                        subscriptions.DesignerModel = designerModel;
                        // A later model with the same full name replaces an earlier one, and an
                        // unnamed orchestration is keyed by the empty string.
                        result.ByOrchestration[subscriptions.OrchestrationFullName ?? string.Empty] = subscriptions;
                    }
                }
            }
        }
        catch (Exception ex) when (ex is InvalidDataException or FormatException)
        {
            // Partial results are dropped, so the assembly is either fully read or not read at
            // all; exceptions of other types propagate to the caller.
            result.ByOrchestration.Clear();
            result.NotReadReason = "the stored assembly could not be read";
        }
        return result;
    }
}
