/*
 * Declares an empty abstract record to serve as a common base type.
 */
namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// Record equality also compares runtime type, so two different derived records never compare
/// equal.
/// </summary>
public abstract record DurationSignal;
