/*
 * Declares a class-only attribute carrying a section name, fixed at construction, plus settable
 * Order and RootObject values.
 */
using System;

namespace Gallerel.Libraries.SettingsProtection
{
	[AttributeUsage(AttributeTargets.Class)]
	public class SettingsSectionAttribute : Attribute
	{
		public string SectionName { get; }
		public int Order { get; set; }
		public bool RootObject { get; set; }

		public SettingsSectionAttribute(string sectionName)
		{
			SectionName = sectionName;
		}
	}
}
