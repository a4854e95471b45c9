/*
 * Flags for feature areas. Each base member owns one bit from 0x1 to 0x8000, and the many other
 * names are aliases that reuse a bit or a combination of bits. Because aliases share values,
 * HasFlag(Integrations) and HasFlag(Repository_Integrations) test the same bit, and ToString may
 * show either name.
 */
using System;

namespace Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;

[Flags]
public enum IntegrationManagerLight
{
	None = 0x0,
	Log = 0x1,
	Monitor = 0x2,
	Repository_Integrations = 0x4,
	Repository_ServicesAndSystems = 0x8,
	Repository_EndPointAndMessageType = 0x10,
	Repository_Extention = 0x20,
	Test_64 = 0x40,
	Test_128 = 0x80,
	/// <summary>
	/// 0x4 | 0x8 | 0x10 | 0x20 = 0x3C; HasFlag on this, or on the aliases ActivePartRepository to
	/// SaveRepositoryItem, needs all four bits set.
	/// </summary>
	Repository = Repository_Integrations | Repository_ServicesAndSystems | Repository_EndPointAndMessageType | Repository_Extention,
	LogView = Log,
	LogManagement = Log,
	MonitorView = Monitor,
	Monitoring = Monitor,
	GlobalMonitoring = Monitor,
	MonitoringManagement = Monitor,
	Integrations = Repository_Integrations,
	Integration = Repository_Integrations,
	BizTalk = Repository_Integrations,
	Services = Repository_ServicesAndSystems,
	Systems = Repository_ServicesAndSystems,
	Orchestrations = Repository_ServicesAndSystems,
	EndPoints = Repository_EndPointAndMessageType,
	MessageTypes = Repository_EndPointAndMessageType,
	Repository_MessageTypes = Repository_EndPointAndMessageType,
	Guidelines = Repository_EndPointAndMessageType,
	Articles = Repository_Extention,
	C4ModelDiagram = Repository_Extention,
	RepositoryArticles = Repository_Extention,
	ActivePartRepository = Repository,
	RepositoryView = Repository,
	RepositoryCreate = Repository,
	RepositoryUpdate = Repository,
	RepositoryDelete = Repository,
	SaveRepositoryItem = Repository,
	/// <summary>
	/// Single bits resume here at 0x100 and double up to 0x8000, with each alias below reusing one
	/// of them.
	/// </summary>
	Standard = 0x100,
	ACS_Restmessages = 0x200,
	Configuration = 0x400,
	ActivePartAdministration = Configuration,
	Enabled = 0x800,
	BPM = 0x1000,
	Mapify = 0x2000,
	Maps = Mapify,
	ServiceAccounts = 0x4000,
	Applications = 0x8000
}
