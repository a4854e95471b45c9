/*
 * Flag enums; Active (3) is ActiveInConfig combined with ActiveInAzure, and LoggingStatus values
 * are separate bits.
 */
using System;

namespace Gallerel.Agent.AzureLogicApps.Models.Database;

[Flags]
public enum InternalStatus
{
	Inactive = 0,
	ActiveInConfig = 1,
	ActiveInAzure = 2,
	Active = 3
}

[Flags]
public enum LoggingStatus
{
	Default = 0,
	OK = 1,
	Error = 2,
	Azure = 4,
	Gallerel = 8,
	Count1 = 64,
	Count2 = 128,
	Count3 = 256,
	Ignore = 512,
}
