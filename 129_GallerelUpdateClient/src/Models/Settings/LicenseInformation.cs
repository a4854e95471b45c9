/*
 * License type and optional expiration date, with display texts and an expiry status. Dates are
 * shown converted to local time. Full licenses never show a date.
 */
using Gallerel.Libraries.Models.Generic.ProductSecurity;
using System;

namespace Gallerel.UpdateClient.Models.Settings
{
	public class LicenseInformation
	{
		public SerialKeyType Type { get; set; }

		public DateTime? ExpirationDate { get; set; }

		/// <summary>
		/// Short label. Rental, Developer and Trial append the local expiry date, and any other
		/// type gives "Unknown".
		/// </summary>
		public string GetTypeAndDate()
		{
			if (Type == SerialKeyType.Full)
			{
				return "Full";
			}
			else if (Type == SerialKeyType.Rental)
			{
				return $"Rental ({ExpirationDate.Value.ToLocalTime():yyyy-MM-dd})";
			}
			else if (Type == SerialKeyType.Developer)
			{
				return $"Developer ({ExpirationDate.Value.ToLocalTime():yyyy-MM-dd})";
			}
			if (Type == SerialKeyType.Trial)
			{
				return $"Trial ({ExpirationDate.Value.ToLocalTime():yyyy-MM-dd})";
			}

			return "Unknown";
		}

		/// <summary>
		/// Long label with the local date and time. Any type other than Trial, Rental and Developer
		/// reads "Full license".
		/// </summary>
		public string GetFullExpirationDate()
		{
			string retVal;

			//# 0 = Trial Version License. 1 = Full License. 2 = Rental License. 3 = Developer license
			if (Type == SerialKeyType.Trial)
			{
				retVal = $"Trial license, valid until {ExpirationDate.Value.ToLocalTime():yyyy-MM-dd HH:mm:ss}";
			}
			else if (Type == SerialKeyType.Rental)
			{
				retVal = $"Rental license, valid until {ExpirationDate.Value.ToLocalTime():yyyy-MM-dd HH:mm:ss}";
			}
			else if (Type == SerialKeyType.Developer)
			{
				retVal = $"Developer license, valid until {ExpirationDate.Value.ToLocalTime():yyyy-MM-dd HH:mm:ss}";
			}
			else
			{
				retVal = "Full license";
			}

			return retVal;
		}

		/// <summary>
		/// Returns 0 for a Full license. For other types it returns -1 without a date and compares
		/// the date with UtcNow otherwise. A date three days ahead returns 1, since date minus
		/// seven days is already past. A date ten days ahead returns 0, and a past date returns 2.
		/// </summary>
		public int GetStatus()
		{
			// 0 = OK
			// 1 = Start to panic
			// 2 = Total STOP

			if (Type == SerialKeyType.Full)
			{
				return 0;
			}
			else
			{
				if (ExpirationDate.HasValue)
				{
					if (ExpirationDate.Value < DateTime.UtcNow)
					{
						return 2;
					}
					else if (ExpirationDate.Value.AddDays(-7) < DateTime.UtcNow)
					{
						// Start to panic...
						return 1;
					}
					else
					{
						return 0;
					}
				}
				return -1;
			}
		}
	}
}
