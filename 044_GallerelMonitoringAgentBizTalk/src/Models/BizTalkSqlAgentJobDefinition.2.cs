/*
 * Internal description of one SQL Agent job: its names, monitoring behavior, expected enabled
 * state, product and minimum database version, schedule and descriptive text.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;

// ReSharper disable once InconsistentNaming
internal class BizTalkSqlAgentJobDefinition
{
    public string CanonicalName { get; set; }
    public string TypicalName { get; set; }
    public MonitoringBehavior Behavior { get; set; }
    /// <summary>
    /// Nullable, so a job can have no expected enabled state at all.
    /// </summary>
    public bool? ExpectedEnabled { get; set; }
    public string IntroducedInProduct { get; set; }
    public Version MinDatabaseVersion { get; set; }
    public string DefaultSchedule { get; set; }
    public string WhatItDoes { get; set; }
    public string ExpectedDuration { get; set; }
    public string WhatToMonitor { get; set; }
}
