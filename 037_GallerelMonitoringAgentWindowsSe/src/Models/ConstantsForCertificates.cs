/*
 * Turns certificate store locations and store names into display labels for reporting. Each known
 * value gets a fixed label, and any value without its own case falls back to the enum member's
 * name.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Gallerel.MonitoringAgent.WindowsServer.Models;

internal static class ConstantsForCertificates
{
	const string STORE_LOCATION_LOCAL_MACHINE = "Local Machine";

	public static string GetUserFriendlyStoreLocationNameFromEnumValue(StoreLocation storeLocation)
	{
		switch (storeLocation)
		{
			case StoreLocation.CurrentUser:
				return "Current User";
			case StoreLocation.LocalMachine:
				return STORE_LOCATION_LOCAL_MACHINE;
			default:
				// Enum.GetName returns null for a value that no member defines, such as an
				// out-of-range integer cast to StoreLocation, so callers can get null here.
				return Enum.GetName(typeof(StoreLocation), storeLocation);
		}
	}

	public static string GetUserFriendlyStoreNameFromEnumValue(StoreName storeName)
	{
		switch (storeName)
		{
			case StoreName.AddressBook:
				return "Other People";
			// The store named My is labelled "Personal".
			case StoreName.My:
				return "Personal";
			case StoreName.AuthRoot:
				return "Third-Party Root Certification Authorities";
			case StoreName.CertificateAuthority:
				return "Intermediate Certification Authorities";
			case StoreName.Disallowed:
				return "Untrusted Certificates";
			case StoreName.Root:
				return "Trusted Root Certification Authorities";
			case StoreName.TrustedPeople:
				return "Trusted People";
			case StoreName.TrustedPublisher:
				return "Trusted Publishers";
			default:
				return Enum.GetName(typeof(StoreName), storeName);
		}
	}
}
