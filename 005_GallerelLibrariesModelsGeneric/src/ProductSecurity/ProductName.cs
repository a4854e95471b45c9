/*
 * Product ids 1 to 4; the obsolete BizTalkLDAPAdapter shares 2 with LDAPAdapter.
 */
using System;

namespace Gallerel.Libraries.Models.Generic.ProductSecurity;

public enum ProductName
{
	[Obsolete("Use Gallerel instead")]
	IntegrationManager = 1,
	[Obsolete("Use LDAPAdapter instead")]
	BizTalkLDAPAdapter = 2,
	LDAPAdapter = 2,
	Gallerel = 3,
	BTSLogFarm = 4
}
