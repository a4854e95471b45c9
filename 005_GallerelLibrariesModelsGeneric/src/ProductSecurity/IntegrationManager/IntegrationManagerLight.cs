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
	/// Repository combines the four repository bits, 0x3C.
	/// </summary>
	Repository = Repository_Integrations | Repository_ServicesAndSystems | Repository_EndPointAndMessageType | Repository_Extention
}
