/*
 * Builds five fixed segments-report scenarios as view-model object graphs. Every time, status and
 * verdict is written out as a literal string rather than computed from events. All() calls one
 * private factory per scenario in a fixed order. Each factory fills a SegmentsReportScenario, then
 * assigns its Group: Segments hold Instances, Instances hold Events, Events hold Matches, and a
 * flat chronological Timeline lists the same events row by row. The only shared state is the
 * constant strings, and each call to All() builds fresh objects.
 */
using System.Collections.Generic;
using Gallerel.Agent.NonEvents.Models.ViewModels;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Canned scenarios for previewing the segments report. Every scenario uses the same configuration: one
/// segmented group with a Delsvar segment (each instance acknowledged by a Kvittens, warn 5 min / error 10 min)
/// and a Slutsvar segment (acknowledged by the final Kvittens, warn 1 h / error 2 h). The definitions repeat in
/// every scenario and in the timeline — only the events differ, which is where the scenarios part ways.
/// </summary>
public static class AckNakSegmentsPreviewScenarios
{
    // Semantic colours: green = check-circle, red = times-circle, grey = hourglass-half
    private const string Ok = "far fa-fw fa-check-circle text-success";
    /// <summary>
    /// Each icon value is a space-separated list of Font Awesome classes (fixed-width regular icon)
    /// plus a Bootstrap text colour utility. It is stored whole so a status can be assigned with a
    /// single constant.
    /// </summary>
    private const string Error = "far fa-fw fa-times-circle text-danger";
    /// <summary>
    /// Pending is used only where a check has not yet reached its deadline, as for the empty
    /// Slutsvar segment in scenario 2. It is never used for a failure.
    /// </summary>
    private const string Pending = "far fa-fw fa-hourglass-half text-black-50";

    /// <summary>
    /// Every scenario previews the same single group, so all five share one group name.
    /// </summary>
    private const string GroupName = "OrderId : ORDER-4711";

    // shared definition label strings — a given scenario reuses the same strings in every place the definitions
    // appear (the instance events and the timeline), so they read identically rather than almost-identically
    private const string DelsvarDef = "Typ: Delsvar";
    /// <summary>
    /// Kvittens events acknowledge both segment types, so this one label appears under Delsvar and
    /// Slutsvar instances alike. The segment an acknowledgement belongs to shows only in the
    /// MatchedTo text of the timeline row.
    /// </summary>
    private const string KvittensDef = "Typ: Kvittens";
    private const string SlutsvarDef = "Typ: Slutsvar";

    /// <summary>
    /// Threshold text for an opening event. It appears on every instance through Opened, whether
    /// the instance is a Delsvar or a Slutsvar.
    /// </summary>
    private const string OpensInstance = "opens the instance · occurrence counts implied (min = max = 1)";
    /// <summary>
    /// The minute figures here are the ones the scenarios' verdicts are measured against. For
    /// example, 2 min 10 s stays under the 5 min warning, and 20 min or 70 min passes the 10 min
    /// error deadline.
    /// </summary>
    private const string DelsvarAckThresholds = "warn 5 min / error 10 min · exactly 1 per segment instance";
    /// <summary>
    /// The Slutsvar acknowledgement window is much wider than the Delsvar one. In scenarios 3 and 4
    /// the final Kvittens is still missing at 11:00, which is 2 h 15 min after the 08:45 Slutsvar
    /// and so past the 2 h error deadline.
    /// </summary>
    private const string SlutsvarAckThresholds = "warn 1 h / error 2 h · exactly 1 per segment instance";
    private const string DelsvarRepeats = "repeats freely";
    /// <summary>
    /// This sets no upper bound on Delsvar instances, which is why scenario 5 cannot explain its
    /// extra Kvittens by another Delsvar instance.
    /// </summary>
    private const string DelsvarInstances = "at least 1 instance (warning) · no maximum";
    private const string SlutsvarRepeats = "at most 2 instances";
    /// <summary>
    /// The start window is counted from the previous segment's last instance. In scenario 1 the
    /// Slutsvar opens at 08:45, which is 40 min after Delsvar #2 opened at 08:05 and so below the 1
    /// h warning.
    /// </summary>
    private const string SlutsvarInstances = "exactly 1 instance (warning) · starts within 1 h (warning) / 2 h (error) of the previous segment";

    /// <summary>All preview scenarios — enough to walk through every status the report can show for one group.</summary>
    public static List<SegmentsReportScenario> All()
    {
        // The collection expression builds a new list in scenario Id order, 1 to 5. Each factory
        // also builds fresh objects, so a caller that edits the returned scenarios does not change
        // later results.
        return
        [
            AllAcknowledged(),
            DelsvarNeverAcknowledged(),
            SecondDelsvarNotAcknowledged(),
            SlutsvarNeverAcknowledged(),
            TooManyKvittens()
        ];
    }

    // --- 1: the happy path, two full trips round and back, OK -------------------

    private static SegmentsReportScenario AllAcknowledged()
    {
        // Only the header fields go in the initializer. Group is assigned in a separate statement
        // that follows, and both the initializer and that statement run before the scenario is
        // returned.
        var scenario = new SegmentsReportScenario
        {
            Id = 1,
            Name = "1 · All acknowledged — OK",
            Summary = "Two Delsvar instances, each closed by its own Kvittens, then one Slutsvar closed by the final Kvittens.",
            EvaluatedAt = "09:30:00"
        };

        // The group is OK only because every segment and every instance below it is OK. The other
        // scenarios show that a single failing instance turns the group status to Error.
        scenario.Group = new SegmentsReportGroup
        {
            Name = GroupName,
            StatusIcon = Ok,
            StatusText = "OK — every instance acknowledged in time",
            Segments =
            [
                new SegmentsReportSegment
                {
                    // Both Delsvar instances come from the DelsvarInstance helper, so they share
                    // its OK icon and its wording. The elapsed text passed in must match the two
                    // times by hand: 08:02:10 minus 08:00:00 gives 2 min 10 s, and 08:08:30 minus
                    // 08:05:00 gives 3 min 30 s.
                    Heading = "Segment 1 — Delsvar",
                    Repeats = DelsvarRepeats,
                    InstancesSummary = DelsvarInstances,
                    StatusIcon = Ok,
                    StatusText = "2 instances, both acknowledged in time",
                    Instances =
                    [
                        DelsvarInstance(1, "08:00:00", "08:02:10", "2 min 10 s"),
                        DelsvarInstance(2, "08:05:00", "08:08:30", "3 min 30 s")
                    ]
                },
                new SegmentsReportSegment
                {
                    Heading = "Segment 2 — Slutsvar",
                    Repeats = SlutsvarRepeats,
                    InstancesSummary = SlutsvarInstances,
                    StatusIcon = Ok,
                    StatusText = "1 instance, closed by the final Kvittens",
                    Instances =
                    [
                        new SegmentsReportInstance
                        {
                            // This Slutsvar instance is written out in full rather than built with
                            // a helper, because its acknowledgement carries the Slutsvar
                            // thresholds and the "closes the group" note. The final Kvittens at
                            // 09:15:00 is 30 min after the 08:45:00 opening, well inside the 1 h
                            // warning.
                            Heading = "Instance #1 — opened 08:45:00",
                            StatusIcon = Ok,
                            StatusText = "started 40 min after the last Delsvar instance (warning at 1 h) · closed 09:15:00",
                            Events =
                            [
                                Opened(SlutsvarDef, "08:45:00"),
                                new SegmentsReportEvent
                                {
                                    Definition = KvittensDef,
                                    Thresholds = SlutsvarAckThresholds,
                                    StatusIcon = Ok,
                                    Verdict = "1 of 1 matched · 30 min after the Slutsvar",
                                    Matches = [new SegmentsReportMatch { Time = "09:15:00", StatusIcon = Ok, Note = "closes the group" }]
                                }
                            ]
                        }
                    ]
                }
            ],
            Timeline =
            [
                Row("08:00:00", DelsvarDef, "Delsvar · instance #1 · opening event", Ok, ""),
                Row("08:02:10", KvittensDef, "Delsvar · instance #1", Ok, "2 min 10 s after the Delsvar"),
                Row("08:05:00", DelsvarDef, "Delsvar · instance #2 · opening event", Ok, ""),
                Row("08:08:30", KvittensDef, "Delsvar · instance #2", Ok, "3 min 30 s after the Delsvar"),
                Row("08:45:00", SlutsvarDef, "Slutsvar · instance #1 · opening event", Ok, "40 min after the last Delsvar instance"),
                Row("09:15:00", KvittensDef, "Slutsvar · instance #1", Ok, "closes the group")
            ]
        };

        // The timeline above holds six rows in time order, which is every event referenced inside
        // the segments, each listed once.
        return scenario;
    }

    // --- 2: a Delsvar runs out of time — Error ----------------------------------

    private static SegmentsReportScenario DelsvarNeverAcknowledged()
    {
        // EvaluatedAt is 08:20:00, which is 20 min after the only Delsvar. This is the elapsed
        // time that the error verdict below is measured against.
        var scenario = new SegmentsReportScenario
        {
            Id = 2,
            Name = "2 · Delsvar never acknowledged — Error",
            Summary = "One Delsvar and nothing else. Its acknowledgement is past the 10 min error deadline; the Slutsvar segment's minimum is not evaluated yet — minimum counts wait for the segment deadline.",
            EvaluatedAt = "08:20:00"
        };

        // The Slutsvar segment fails no check at this point, because its minimum count is still
        // pending. The group's Error therefore comes only from the unacknowledged Delsvar.
        scenario.Group = new SegmentsReportGroup
        {
            Name = GroupName,
            StatusIcon = Error,
            StatusText = "Error — Delsvar instance #1 was never acknowledged",
            Segments =
            [
                new SegmentsReportSegment
                {
                    // A single instance is written out here instead of using DelsvarInstance,
                    // because that helper always produces an OK instance with a matched Kvittens.
                    Heading = "Segment 1 — Delsvar",
                    Repeats = DelsvarRepeats,
                    InstancesSummary = DelsvarInstances,
                    StatusIcon = Error,
                    StatusText = "1 instance, not acknowledged",
                    Instances =
                    [
                        new SegmentsReportInstance
                        {
                            // The Kvittens event below sets no Matches, since nothing was matched.
                            // This is how a missing acknowledgement is shown, as opposed to a late
                            // one.
                            Heading = "Instance #1 — opened 08:00:00",
                            StatusIcon = Error,
                            StatusText = "no Kvittens 20 min after the Delsvar — past the 10 min error deadline",
                            Events =
                            [
                                Opened(DelsvarDef, "08:00:00"),
                                new SegmentsReportEvent
                                {
                                    Definition = KvittensDef,
                                    Thresholds = DelsvarAckThresholds,
                                    StatusIcon = Error,
                                    Verdict = "0 of 1 matched · 20 min since the Delsvar — past the 10 min error deadline"
                                }
                            ]
                        }
                    ]
                },
                new SegmentsReportSegment
                {
                    Heading = "Segment 2 — Slutsvar",
                    Repeats = SlutsvarRepeats,
                    InstancesSummary = SlutsvarInstances,
                    StatusIcon = Pending,
                    StatusText = "no instance yet — the minimum of 1 waits for the segment deadline (1 h / 2 h after the last Delsvar instance; 20 min elapsed)"
                }
            ],
            Timeline =
            [
                Row("08:00:00", DelsvarDef, "Delsvar · instance #1 · opening event", Error, "instance never acknowledged")
            ]
        };

        // The timeline has a single row because no Kvittens or Slutsvar occurred. The failure is
        // carried by that row's Error icon and note.
        return scenario;
    }

    // --- 3: a late acknowledgement is accepted, and it breaks the chain ---------

    private static SegmentsReportScenario SecondDelsvarNotAcknowledged()
    {
        // The numbers follow from Delsvar #2 opening at 08:05:00 and the Kvittens arriving at
        // 09:15:00. That gap is 70 min, which is 60 min beyond the 10 min error deadline.
        // Evaluation at 11:00:00 leaves the 08:45:00 Slutsvar unacknowledged for 2 h 15 min.
        var scenario = new SegmentsReportScenario
        {
            Id = 3,
            Name = "3 · Second Delsvar acknowledged far too late — Error",
            Summary = "The 09:15 Kvittens is 60 min past Delsvar #2's 10 min error deadline, but the Delsvar segment is evaluated first and takes it anyway — as a very late acknowledgement. That leaves the Slutsvar with nothing to close on, so both segments fail.",
            EvaluatedAt = "11:00:00"
        };

        // Both segments fail here, unlike scenarios 2 and 4, and the group text names both causes.
        scenario.Group = new SegmentsReportGroup
        {
            Name = GroupName,
            StatusIcon = Error,
            StatusText = "Error — Delsvar instance #2 acknowledged 70 min late, and the Slutsvar never acknowledged at all",
            Segments =
            [
                new SegmentsReportSegment
                {
                    // Instance #1 reuses the OK helper, while instance #2 is written out with
                    // Error icons. A late match is still listed under Matches with an Error icon,
                    // which keeps it distinct from a missing match.
                    Heading = "Segment 1 — Delsvar",
                    Repeats = DelsvarRepeats,
                    InstancesSummary = DelsvarInstances,
                    StatusIcon = Error,
                    StatusText = "2 instances, the second acknowledged past its error deadline",
                    Instances =
                    [
                        DelsvarInstance(1, "08:00:00", "08:02:10", "2 min 10 s"),
                        new SegmentsReportInstance
                        {
                            Heading = "Instance #2 — opened 08:05:00",
                            StatusIcon = Error,
                            StatusText = "closed by the Kvittens 09:15:00 — 70 min after the Delsvar",
                            Events =
                            [
                                Opened(DelsvarDef, "08:05:00"),
                                new SegmentsReportEvent
                                {
                                    Definition = KvittensDef,
                                    Thresholds = DelsvarAckThresholds,
                                    StatusIcon = Error,
                                    Verdict = "1 of 1 matched · 70 min after the Delsvar — past the 10 min error deadline",
                                    Matches = [new SegmentsReportMatch { Time = "09:15:00", StatusIcon = Error, Note = "70 min after the Delsvar · this segment is evaluated first, so it is consumed here" }]
                                }
                            ]
                        }
                    ]
                },
                new SegmentsReportSegment
                {
                    Heading = "Segment 2 — Slutsvar",
                    Repeats = SlutsvarRepeats,
                    InstancesSummary = SlutsvarInstances,
                    StatusIcon = Error,
                    StatusText = "1 instance, left without an acknowledgement — the only remaining Kvittens went to Delsvar #2",
                    Instances =
                    [
                        new SegmentsReportInstance
                        {
                            // The Slutsvar instance opened in time, 40 min after Delsvar #2. It
                            // fails only because its Kvittens was taken by the earlier segment,
                            // and its verdict names that cause rather than a plain timeout.
                            Heading = "Instance #1 — opened 08:45:00",
                            StatusIcon = Error,
                            StatusText = "no Kvittens 2 h 15 min after the Slutsvar — past the 2 h error deadline",
                            Events =
                            [
                                Opened(SlutsvarDef, "08:45:00"),
                                new SegmentsReportEvent
                                {
                                    Definition = KvittensDef,
                                    Thresholds = SlutsvarAckThresholds,
                                    StatusIcon = Error,
                                    Verdict = "0 of 1 matched · the 09:15 Kvittens was already consumed by Delsvar instance #2"
                                }
                            ]
                        }
                    ]
                }
            ],
            Timeline =
            [
                Row("08:00:00", DelsvarDef, "Delsvar · instance #1 · opening event", Ok, ""),
                Row("08:02:10", KvittensDef, "Delsvar · instance #1", Ok, "2 min 10 s after the Delsvar"),
                Row("08:05:00", DelsvarDef, "Delsvar · instance #2 · opening event", Ok, ""),
                Row("08:45:00", SlutsvarDef, "Slutsvar · instance #1 · opening event", Error, "never acknowledged"),
                Row("09:15:00", KvittensDef, "Delsvar · instance #2", Error, "70 min after the Delsvar — past its error deadline, and no longer available to the Slutsvar")
            ]
        };

        // In the timeline, the 09:15:00 Kvittens row is matched to Delsvar #2 rather than the
        // Slutsvar, even though it comes after the Slutsvar row. The rows stay in time order, so
        // the consumption shows only in MatchedTo.
        return scenario;
    }

    // --- 4: the finishing Slutsvar is never acknowledged — Error ----------------

    private static SegmentsReportScenario SlutsvarNeverAcknowledged()
    {
        // This case has the same evaluation time as scenario 3. Here there is simply no final
        // Kvittens at all, rather than one taken by another segment.
        var scenario = new SegmentsReportScenario
        {
            Id = 4,
            Name = "4 · Slutsvar never acknowledged — Error",
            Summary = "The Delsvar leg completes, the Slutsvar arrives — but the finishing Kvittens never does. Evaluated 2 h 15 min after the Slutsvar, past its 2 h error deadline.",
            EvaluatedAt = "11:00:00"
        };

        // The Delsvar segment passes with one instance, which meets its at-least-1 minimum. The
        // group error comes entirely from the Slutsvar segment.
        scenario.Group = new SegmentsReportGroup
        {
            Name = GroupName,
            StatusIcon = Error,
            StatusText = "Error — the Slutsvar was never acknowledged, so the group never closes",
            Segments =
            [
                new SegmentsReportSegment
                {
                    // The single-line Instances list reuses the helper for the only Delsvar,
                    // acknowledged 2 min 10 s after 08:00:00.
                    Heading = "Segment 1 — Delsvar",
                    Repeats = DelsvarRepeats,
                    InstancesSummary = DelsvarInstances,
                    StatusIcon = Ok,
                    StatusText = "1 instance, acknowledged in time",
                    Instances = [DelsvarInstance(1, "08:00:00", "08:02:10", "2 min 10 s")]
                },
                new SegmentsReportSegment
                {
                    Heading = "Segment 2 — Slutsvar",
                    Repeats = SlutsvarRepeats,
                    InstancesSummary = SlutsvarInstances,
                    StatusIcon = Error,
                    StatusText = "1 instance, not acknowledged",
                    Instances =
                    [
                        new SegmentsReportInstance
                        {
                            // The 08:45:00 opening is 45 min after the 08:00:00 Delsvar, inside
                            // the 1 h start window. The data therefore reports no start warning,
                            // and the Error relates only to the missing acknowledgement.
                            Heading = "Instance #1 — opened 08:45:00",
                            StatusIcon = Error,
                            StatusText = "no Kvittens 2 h 15 min after the Slutsvar — past the 2 h error deadline",
                            Events =
                            [
                                Opened(SlutsvarDef, "08:45:00"),
                                new SegmentsReportEvent
                                {
                                    Definition = KvittensDef,
                                    Thresholds = SlutsvarAckThresholds,
                                    StatusIcon = Error,
                                    Verdict = "0 of 1 matched · 2 h 15 min since the Slutsvar — past the 2 h error deadline"
                                }
                            ]
                        }
                    ]
                }
            ],
            Timeline =
            [
                Row("08:00:00", DelsvarDef, "Delsvar · instance #1 · opening event", Ok, ""),
                Row("08:02:10", KvittensDef, "Delsvar · instance #1", Ok, "2 min 10 s after the Delsvar"),
                Row("08:45:00", SlutsvarDef, "Slutsvar · instance #1 · opening event", Error, "never acknowledged")
            ]
        };

        // The timeline ends at the Slutsvar opening, because no later event exists up to the
        // 11:00:00 evaluation.
        return scenario;
    }

    // --- 5: too many Kvittens — Error -------------------------------------------

    private static SegmentsReportScenario TooManyKvittens()
    {
        // Same evaluation time as scenario 1. The extra 09:20:00 Kvittens is 5 min after the
        // closing one at 09:15:00, and the texts stress that its timing plays no part in the
        // verdict.
        var scenario = new SegmentsReportScenario
        {
            Id = 5,
            Name = "5 · Too many Kvittens — Error",
            Summary = "An extra Kvittens in the group. Every earlier definition's quota is already filled, so both remaining Kvittens land on the finishing Slutsvar — 2 matched against a maximum of 1, regardless of when the extra one arrived.",
            EvaluatedAt = "09:30:00"
        };

        // The group fails on an over-count, not on a deadline. Every match time in this scenario
        // falls inside its window.
        scenario.Group = new SegmentsReportGroup
        {
            Name = GroupName,
            StatusIcon = Error,
            StatusText = "Error — the Slutsvar is matched against more than one Kvittens",
            Segments =
            [
                new SegmentsReportSegment
                {
                    // The Delsvar segment still shows OK, because its single instance has exactly
                    // one Kvittens. The extra one is counted against the Slutsvar instead.
                    Heading = "Segment 1 — Delsvar",
                    Repeats = DelsvarRepeats,
                    InstancesSummary = DelsvarInstances,
                    StatusIcon = Ok,
                    StatusText = "1 instance, acknowledged in time — its Kvittens quota is filled, so it cannot absorb the extra one",
                    Instances = [DelsvarInstance(1, "08:00:00", "08:02:10", "2 min 10 s")]
                },
                new SegmentsReportSegment
                {
                    Heading = "Segment 2 — Slutsvar",
                    Repeats = SlutsvarRepeats,
                    InstancesSummary = SlutsvarInstances,
                    StatusIcon = Error,
                    StatusText = "1 instance, acknowledged twice",
                    Instances =
                    [
                        new SegmentsReportInstance
                        {
                            // This is the only event in these scenarios with two Matches. The
                            // first keeps an OK icon and closes the group, and only the second is
                            // marked Error, so the icon on each match tells which one broke the
                            // maximum.
                            Heading = "Instance #1 — opened 08:45:00",
                            StatusIcon = Error,
                            StatusText = "2 Kvittens matched, at most 1 allowed (error)",
                            Events =
                            [
                                Opened(SlutsvarDef, "08:45:00"),
                                new SegmentsReportEvent
                                {
                                    Definition = KvittensDef,
                                    Thresholds = SlutsvarAckThresholds,
                                    StatusIcon = Error,
                                    Verdict = "2 matched · at most 1 allowed (error)",
                                    Matches =
                                    [
                                        new SegmentsReportMatch { Time = "09:15:00", StatusIcon = Ok, Note = "closes the group" },
                                        new SegmentsReportMatch { Time = "09:20:00", StatusIcon = Error, Note = "over the maximum — when it arrived does not matter" }
                                    ]
                                }
                            ]
                        }
                    ]
                }
            ],
            Timeline =
            [
                Row("08:00:00", DelsvarDef, "Delsvar · instance #1 · opening event", Ok, ""),
                Row("08:02:10", KvittensDef, "Delsvar · instance #1", Ok, "2 min 10 s after the Delsvar"),
                Row("08:45:00", SlutsvarDef, "Slutsvar · instance #1 · opening event", Ok, ""),
                Row("09:15:00", KvittensDef, "Slutsvar · instance #1", Ok, "closes the group"),
                Row("09:20:00", KvittensDef, "Slutsvar · instance #1", Error, "over the maximum — when it arrived does not matter")
            ]
        };

        // The timeline lists both Kvittens rows against the Slutsvar instance. Their icons are the
        // same as the two Matches entries above.
        return scenario;
    }

    // --- building blocks --------------------------------------------------------

    private static SegmentsReportInstance DelsvarInstance(int number, string opened, string acked, string after)
    {
        // The helper always returns an OK instance with one timely match. Scenarios that need a
        // late or missing Delsvar acknowledgement build the instance by hand. The after text is
        // not computed, so the caller must pass the real gap between opened and acked.
        return new SegmentsReportInstance
        {
            Heading = $"Instance #{number} — opened {opened}",
            StatusIcon = Ok,
            StatusText = $"closed by the Kvittens {acked}",
            Events =
            [
                Opened(DelsvarDef, opened),
                new SegmentsReportEvent
                {
                    Definition = KvittensDef,
                    Thresholds = DelsvarAckThresholds,
                    StatusIcon = Ok,
                    Verdict = $"1 of 1 matched · {after} after the Delsvar",
                    Matches = [new SegmentsReportMatch { Time = acked, StatusIcon = Ok, Note = $"{after} after the Delsvar" }]
                }
            ]
        };
    }

    /// <summary>
    /// This helper produces the first event of every instance for both segment types. The
    /// definition passed in labels the event, and the time becomes its single OK match.
    /// </summary>
    private static SegmentsReportEvent Opened(string definition, string time)
    {
        // An opening event is always OK with exactly one match, because the instance exists only
        // once that event has arrived.
        return new SegmentsReportEvent
        {
            Definition = definition,
            Thresholds = OpensInstance,
            StatusIcon = Ok,
            Verdict = "1 matched — opened the instance",
            Matches = [new SegmentsReportMatch { Time = time, StatusIcon = Ok, Note = "opened the instance" }]
        };
    }

    /// <summary>
    /// Arguments map one-to-one onto the row's properties, with icon becoming StatusIcon. Callers
    /// pass an empty note when a row has nothing to add.
    /// </summary>
    private static SegmentsReportTimelineRow Row(string time, string label, string matchedTo, string icon, string note)
    {
        return new SegmentsReportTimelineRow
        {
            Time = time,
            Label = label,
            MatchedTo = matchedTo,
            StatusIcon = icon,
            Note = note
        };
    }
}
