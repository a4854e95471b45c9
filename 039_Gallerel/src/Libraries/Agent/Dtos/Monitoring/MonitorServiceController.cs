/*
 * Declares a four-state resource status enum and a combinable bit-flag enum for optional source
 * data.
 */
using Gallerel.Libraries.Plugins;

namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

public enum ResourceStatusCodeDto
{
	/// <summary>
	/// Values run from 0 to 3 in declaration order, so a status left at its default reads as OK.
	/// </summary>
	OK,
	WARNING,
	ERROR,
	UNAVAILABLE
}

[Flags]
public enum SourceDtoExtensions
{
    None = 0,
    Metrics = 1,
    /// <summary>
    /// The flags combine bitwise; for example, Metrics | DynamicValues is 3.
    /// </summary>
    DynamicValues = 2
}
