/*
 * Kinds of parcel with explicit values in the blocks 1-10, 20-22, 30-33, 50-54, 70 and 80-82. No
 * member is 0, so a default ParcelType value matches no named member.
 */
namespace Gallerel.Libraries.Model.Parcels.Types;

/// <summary>
/// Type of parcel.
/// </summary>
public enum ParcelType
{
	Integrations = 1,

	Services = 2,

	MessageTypes = 3,

	EndPoints = 4,

	Systems = 5,

	CustomFields = 6,

	Contracts = 7,

	CustomMetaDatas = 8,

	Articles = 9,

	ArticleTags = 10,

	Users = 20,

	Roles = 21,

	ActiveDirectoryGroups = 22,

	LogViews = 30,

	SearchFields = 31,

	LogStatusCodes = 32,

	LogAgents = 33,

	MonitorViews = 50,

	MonitorAgents = 51,

	Resources = 52,

	Categories = 53,

	Applications = 54,

	Stylesheets = 70,

	DisplayFieldConfigurations = 80,

	TimeIntervals = 81,

	TimeIntervalConfigurations = 82
}
