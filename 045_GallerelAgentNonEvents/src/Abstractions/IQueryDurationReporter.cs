/*
 * Takes individual query duration samples, one sample per ReportDuration call.
 */
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Abstractions;

public interface IQueryDurationReporter
{
    void ReportDuration(QueryDurationSample sample);
}
