/*
 * Defines a four-value resource status numbered 0 to 3 and combinable flags for metrics and
 * dynamic values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

public enum ResourceStatusCodeDto
{
	OK = 0,
	WARNING = 1,
	ERROR = 2,
	UNAVAILABLE = 3,
}

[Flags]
public enum SourceDtoExtensions
{
	None = 0,
	Metrics = 1 << 0, // 1
	DynamicValues = 1 << 1, // 2
}
