/*
 * Reads Integration Manager settings from HKLM and checks for an installed product through WMI.
 * Each getter tries the SOFTWARE path, logs any exception to Trace, then tries the Wow6432Node
 * path. If both fail, it returns a default (empty string or false).
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Management;

namespace Gallerel.Libraries.Utils
{
	public class IMRegistries
	{
		public static string GetString(string Key)
		{
			try
			{
				// Any missing subkey or value makes OpenSubKey or GetValue yield null, so the
				// read throws and control falls to the Wow6432Node attempt.
				using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Integration Software\Integration Manager");
				return registryKey.GetValue(Key).ToString();
			}
			catch (Exception Ex1)
			{
				Trace.WriteLine($"Gallerel.Libraries.Utils.IMRegistries: GetString(string Key) Key: {Key}, Exception[0]: {Ex1}");
				try
				{
					using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Integration Software\Integration Manager");
					return registryKey.GetValue(Key).ToString();
				}
				catch (Exception Ex2)
				{
					Trace.WriteLine($"Gallerel.Libraries.Utils.IMRegistries: GetString(string Key) Key: {Key}, Exception[1]: {Ex2}");
					return string.Empty;
				}
			}
		}

		public static bool GetBoolean(string Key)
		{
			try
			{
				Trace.WriteLine($"Trying to receive registry of 64 bit folder");
				using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Integration Software\Integration Manager");
				// bool.Parse accepts only "True" or "False", in any case, with surrounding
				// whitespace. A value such as "1" throws and falls through to the Wow6432Node
				// read.
				return bool.Parse(registryKey.GetValue(Key).ToString());
			}
			catch (Exception Ex1)
			{
				Trace.WriteLine($"Gallerel.Libraries.Utils.IMRegistries: GetBoolean(string Key) Key: {Key}, Exception[0]: {Ex1}");

				try
				{
					Trace.WriteLine($"Trying to receive registry of 32 bit folder");
					using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Integration Software\Integration Manager");
					return bool.Parse(registryKey.GetValue(Key).ToString());
				}
				catch (Exception Ex2)
				{
					Trace.WriteLine($"Gallerel.Libraries.Utils.IMRegistries: GetBoolean(string Key) Key: {Key}, Exception[1]: {Ex2}");

					// A missing key and an unparsable value both end here, so callers see false
					// for either.
					return false;
				}
			}
		}

		public static bool ProgramInstalledOnWindows(string program)
		{
			bool found = false;
			// Escaping backslashes and single quotes keeps the name inside the WQL string literal.
			// A null program becomes Name=''.
			string escapedProgram = program?.Replace("\\", "\\\\").Replace("'", "\\'");
			using (ManagementObjectSearcher searcher = new("Select * from Win32_Product where Name='" + escapedProgram + "'"))
			using (ManagementObjectCollection results = searcher.Get())
			{
				// The query uses '=', so only exact name matches count, and one or more matches
				// gives true.
				if (results.Count > 0)
				{
					found = true;
				}
			}

			return found;
		}
	}
}
