/*
 * Describes one route as a settable record: who subscribes and how, which filter activates it,
 * where a send port delivers, and the publishing sources that feed it. Scalar properties are
 * assigned after construction. The collection properties start empty and, having no setters, are
 * filled in place. Two computed properties walk Sources on every read: one reports whether any
 * publisher's receive port is missing, the other whether any existing publisher belongs to a
 * different application from the subscriber. The route index reads Id, SubscriberName,
 * SubscriberApplicationName and Sources to build its lookups.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Routing;

/// <summary>
/// A static BizTalk route template - how an artefact relates to others at runtime.
/// One model per subscription artefact, plus one per statically bound send port.
/// </summary>
public sealed class BizTalkRouteModel
{
  /// <summary>
  /// Adapter name BizTalk assigns to a dynamic send port, whose transport is resolved from the
  /// destination a message carries rather than from configuration.
  /// </summary>
  public const string DynamicAdapterName = "dynamic";

  /// <summary>Stable identifier - the subscription FilterMD5Hash for direct-bound routes, the send port GUID otherwise.</summary>
  public string Id { get; set; }

  /// <summary>How the subscriber is activated or consumes messages.</summary>
  public BizTalkRouteSubscriberKind SubscriberKind { get; set; }

  /// <summary>Subscriber port or orchestration name.</summary>
  public string SubscriberName { get; set; }

  /// <summary>Subscriber path for orchestrations, matching the catalog artefact path.</summary>
  public string SubscriberFullName { get; set; }

  /// <summary>Subscriber application.</summary>
  public string SubscriberApplicationName { get; set; }

  /// <summary>Columns of filter expressions OR-ed together, or <c>null</c> when unfiltered or unknown.</summary>
  public int? FilterGroupIndex { get; set; }

  /// <summary>Actual port the subscription belongs to; may differ from <see cref="SubscriberName"/>.</summary>
  public string PortName { get; set; }

  /// <summary>Filter predicates, formatted "property operator 'value'" joined with " AND ", or <c>null</c>.</summary>
  public string FilterText { get; set; }

  /// <summary>Static send port <c>PrimaryTransport.Address</c>, or <c>null</c>.</summary>
  public string TargetAddress { get; set; }

  /// <summary>Outbound adapter name for a static send port, <see cref="DynamicAdapterName"/> for a dynamic one, or <c>null</c>.</summary>
  public string TargetAdapterName { get; set; }

  /// <summary>Subscription status (int <c>btm_Subscriptions.status</c>, for example 1 active) or send port status.</summary>
  public string Status { get; set; }

  /// <summary>Receive port that publishes this orchestration.</summary>
  public string ContinuesInReceivePortName { get; set; }

  /// <summary>True when the orchestration subscribes by message type only, so its message(s) are published on more than one receive port.</summary>
  public bool IsMessageTypeOnly { get; set; }

  /// <summary>
  /// True when this route is a send port's direct subscription to an orchestration's outbound
  /// port, rather than a subscription under the orchestration's own name. Direct subscriptions
  /// are neither message-type nor correlation activations: they bypass the bundle's subscription
  /// type entirely, so they must model as definite, filter-backed deliveries.
  /// </summary>
  public bool IsDirectBound { get; set; }

  /// <summary>
  /// False when this route's orchestration activation filters could not be read - an expression
  /// with a value type the parser does not handle, for example a System.Xml.XmlDocument-typed
  /// expression clause whose right side is an XPath node set containing inline quotes. The
  /// provider then records an explanation instead of failing the whole report.
  /// </summary>
  public bool ActivationFilterKnown { get; set; }

  /// <summary>Why <see cref="ActivationFilterKnown"/> is false; <c>null</c> when it is true.</summary>
  public string ActivationFilterNotReadReason { get; set; }

  /// <summary>True when <see cref="ContinuesInReceivePortName"/> could not be resolved.</summary>
  public bool IsPublisherUnresolved { get; set; }

  /// <summary>
  /// True for a static send port whose destination comes entirely from message context (a
  /// dynamic send port, or a static port using the dynamic render pattern "{*}"), so the
  /// transport declared here is the placeholder "dynamic" rather than a real destination.
  /// </summary>
  public bool IsDynamicSendPort { get; set; }

  /// <summary>
  /// True when any publisher's receive port could not be resolved, that is when any entry of
  /// <see cref="Sources"/> does not exist.
  /// </summary>
  public bool HasStaleReceivePortName
  {
    // Computed on each read rather than stored, so it reflects later changes to Sources. An empty
    // Sources list gives false.
    get
    {
      // Returns at the first missing source, so the order of Sources only changes how soon it
      // returns, not the answer.
      foreach (var source in Sources)
        if (!source.Exists)
          return true;
      return false;
    }
  }

  /// <summary>
  /// True when any *existing* publisher's application differs from the subscriber's - the
  /// common case of one application feeding another.
  /// </summary>
  public bool CrossesApplications
  {
    // A source that does not exist never counts, so a route whose only publishers are unresolved
    // reports false here while HasStaleReceivePortName reports true. The comparison is ordinal and
    // case-sensitive. A source in "Billing" and a subscriber in "billing" therefore count as
    // crossing, although the index files both under one application key.
    get
    {
      foreach (var source in Sources)
        if (source.Exists
            && !string.Equals(source.ApplicationName, SubscriberApplicationName, StringComparison.Ordinal))
          return true;
      // Reaching here means every source is either missing or shares the subscriber's application.
      // This includes an existing source with a null application under a subscriber whose
      // application is also null, since two nulls compare equal.
      return false;
    }
  }

  /// <summary>
  /// Every real publisher of this route. A route has one source in the common case (one
  /// application's receive port delivers to one subscriber); more arise when several send
  /// ports share a subscription - same orchestration on a FIFO and a non-FIFO receive port,
  /// say - or when a route is reached once per message type of a multi-type port. Each entry
  /// keeps its own receive port and application, so a reader can tell "A feeds B" from "A and
  /// C both feed B" without the graph having to invent an edge that production lacks.
  /// </summary>
  public List<BizTalkRouteSourceModel> Sources { get; } = new List<BizTalkRouteSourceModel>();

  /// <summary>Publisher message types that reach this subscriber, de-duplicated.</summary>
  public List<string> MessageTypes { get; } = new List<string>();

  /// <summary>
  /// Distinct publishing message types in this route's activation subscription bundles
  /// (compiled and runtime-dynamic scopes). For message-type-only activation this is the
  /// types that activate the subscriber; <see cref="MessageTypes"/> may be broader because
  /// it also covers resolution-only correlated receives.
  /// </summary>
  public List<string> ActivationMessageTypes { get; } = new List<string>();

  /// <summary>Distinct property names referenced by the activation filter.</summary>
  public List<string> FilterProperties { get; } = new List<string>();

  /// <summary>Distinct outbound adapters used by subscribers, including the one for known-dynamic targets.</summary>
  public List<string> OutboundAdapterNames { get; } = new List<string>();

  /// <summary>The receive-side filter conditions that activate the subscriber.</summary>
  public BizTalkFilterModel ActivationFilter { get; } = new BizTalkFilterModel();

  /// <summary>Gateway receive shapes that activate an orchestration subscriber.</summary>
  public List<string> ActivatingReceiveShapes { get; } = new List<string>();

  /// <summary>Orchestration artefacts that listen on this route.</summary>
  public List<BizTalkRoutePublisherModel> PublishingOrchestrations { get; } = new List<BizTalkRoutePublisherModel>();

  /// <summary>Resolution-only (correlated) reads of an orchestration that listens on this route - context for the trigger, not subscribers.</summary>
  public List<BizTalkOrchestrationCorrelatedReceiveModel> CorrelatedReceives { get; } = new List<BizTalkOrchestrationCorrelatedReceiveModel>();
}
