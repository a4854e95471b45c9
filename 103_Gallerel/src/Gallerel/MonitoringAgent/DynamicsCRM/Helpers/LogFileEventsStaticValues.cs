/*
 * Builds lookup tables of fixed values: integer license-evaluation codes mapped to labels, and
 * every specific culture's name mapped to a display label, ordered by native name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Helpers
{
	public class LogFileEventsStaticValues : IValues
	{
		/// <summary>
		/// Keys are listed out of numeric order, which does not affect lookups by code.
		/// </summary>
		public Dictionary<int, string> LicenseEvaluationType = new Dictionary<int, string>()
		{
			{ 0,"None" },
			{ 2,"Used" },
			{ 1,"Free" }
		};

        public Dictionary<string, string> CultureInfoList = new Dictionary<string, string>();

		public LogFileEventsStaticValues()
        {
			//Add Culture Info
			List<CultureInfo> _cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).ToList();
			// Sorts by native name, ignoring case, so cultures are added to the dictionary in
			// display-name order.
			_cultures.Sort(delegate (CultureInfo p1, CultureInfo p2)
			{
				return string.Compare(p1.NativeName, p2.NativeName, true);
			});

			foreach (CultureInfo _cultureInfo in _cultures)
			{
				// Keyed by culture name, e.g. "fr-FR" gives "français (France) (fr-FR)"; Add
				// throws if a name repeats.
				CultureInfoList.Add(_cultureInfo.Name, $"{_cultureInfo.NativeName} ({_cultureInfo.Name})");
			}
		}
    }
}
