/*
 * Holds a Dynamics instance's license type and seat counts, built empty or from a stored instance
 * record. Setting LicenseTypeId normalizes the id and derives LicenseType from it, so the two
 * change together.
 */
using System;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Data
{
	public class LicenseInformation
	{
		private string _licenseType = null;
		private string _licenseTypeId = null;

		public LicenseInformation()
		{ }

		public LicenseInformation(DbDynamicsInstance dynamicsInstance)
		{
			LicenseTypeId = dynamicsInstance.LicenseTypeId;

			// The record's LicenseTypeId and both counts must be non-null, because .Value on a
			// null count throws InvalidOperationException.
			AvailableCount = dynamicsInstance.LicenseAvailableCount.Value;
			UsingCount = dynamicsInstance.LicenseUsingCount.Value;
		}

		public string LicenseTypeId
		{
			get
			{
				return this._licenseTypeId;
			}
			set
			{
				// Parsing and reformatting accept any Guid layout, so
				// "{66ae2919-dd58-40ca-a980-aef7330b2745}" becomes the first case label and maps
				// to "Live". A null value throws ArgumentNullException, and unparseable text
				// throws FormatException.
				string licenseTypeId = new Guid(value).ToString().ToUpper();

				this._licenseTypeId = licenseTypeId;

				switch (licenseTypeId)
				{
					case "66AE2919-DD58-40CA-A980-AEF7330B2745":
						this._licenseType = "Live";
						break;
					case "9436EA66-8262-4168-9B6C-21DF47D1D121":
						this._licenseType = "SmallBusiness";
						break;
					case "5BEEA2E8-8F82-40E8-AE0F-6D8C135E1397":
						this._licenseType = "Professional";
						break;
					case "CB96BDD5-5F74-4EA5-8323-9D7E20079002":
						this._licenseType = "Enterprise";
						break;
					case "722E9E15-62DC-48A7-95CF-93131BE27273":
						this._licenseType = "SPLA (Service Provider)";
						break;
					default:
						// An unmatched id still yields a readable label that carries the
						// normalized id.
						this._licenseType = "Unknown license type with id " + licenseTypeId;
						break;
				}
			}
		}

		public string LicenseType
		{
			get
			{
				return this._licenseType;
			}
		}

		public int AvailableCount { get; set; }

		public int UsingCount { get; set; }
	}
}
