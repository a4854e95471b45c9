/*
 * Holds function names with a look-back window in minutes and an optional last-cleared UTC time,
 * with no JSON mapping.
 */
namespace Gallerel.Libraries.Azure.Models.AppServices.Functions;

using System;
using System.Collections.Generic;

public class FunctionsHistoryByPeriod
{
    public DateTime? LastClearDateTimeUTC { get; set; }
    public int LookBehindPeriodInMinutes { get; set; }
    public List<string> FunctionNames { get; set; }
}
