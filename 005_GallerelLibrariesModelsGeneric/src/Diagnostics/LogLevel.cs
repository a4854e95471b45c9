/*
 * PascalCase names alias the uppercase levels; Trace is -1, below DEBUG.
 */
namespace Gallerel.Libraries.Models.Generic.Diagnostics;

public enum LogLevel
{
	DEBUG,
	INFO,
	WARNING,
	ERROR,
	FATAL,
	Trace = -1,
	Information = INFO,
	Warning = WARNING,
	Error = ERROR,
	Fatal = FATAL,
	Debug = DEBUG
}
