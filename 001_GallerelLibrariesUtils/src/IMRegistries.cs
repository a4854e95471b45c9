using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Management;

namespace Gallerel.Libraries.Utils
{
	/// <summary>
	/// Reads configuration from HKLM under SOFTWARE\Integration Software\Integration Manager,
	/// trying the native view first and then the Wow6432Node view.
	/// </summary>
	public class IMRegistries
	{
		public static string GetString(string Key)
		{
			try
			{
				// Any missing subkey or value makes OpenSubKey or GetValue yield null, so the
				// chained call throws and control falls to the Wow6432Node attempt.
				return ReadValue(Key, "SOFTWARE", "Integration Software", "Integration Manager");
			}
			catch (Exception Ex1)
			{
				Trace.WriteLine($"Gallerel.Libraries.Utils.IMRegistries: GetString(string Key) Key: {Key}, Exception[0]: {Ex1}");
				try
				{
					return ReadValue(Key, "SOFTWARE", "Wow6432Node", "Integration Software", "Integration Manager");
				}
				catch (Exception Ex2)
				{
					Trace.WriteLine($"Gallerel.Libraries.Utils.IMRegistries: GetString(string Key) Key: {Key}, Exception[1]: {Ex2}");
					// Callers cannot tell a missing value from a stored empty string.
					return string.Empty;
				}
			}
		}

		public static bool GetBoolean(string Key)
		{
			try
			{
				Trace.WriteLine($"Trying to receive registry of 64 bit folder");
				// bool.Parse accepts only "True" or "False" in any case, with surrounding
				// whitespace allowed, so a value like "1" throws and falls through.
				return bool.Parse(ReadValue(Key, "SOFTWARE", "Integration Software", "Integration Manager"));
			}
			catch (Exception Ex1)
			{
				Trace.WriteLine($"Gallerel.Libraries.Utils.IMRegistries: GetBoolean(string Key) Key: {Key}, Exception[0]: {Ex1}");

				try
				{
					Trace.WriteLine($"Trying to receive registry of 32 bit folder");
					return bool.Parse(ReadValue(Key, "SOFTWARE", "Wow6432Node", "Integration Software", "Integration Manager"));
				}
				catch (Exception Ex2)
				{
					Trace.WriteLine($"Gallerel.Libraries.Utils.IMRegistries: GetBoolean(string Key) Key: {Key}, Exception[1]: {Ex2}");

					return false;
				}
			}
		}

		private static string ReadValue(string Key, params string[] path)
		{
			RegistryKey current = Registry.LocalMachine;
			try
			{
				foreach (string name in path)
				{
					RegistryKey next = current.OpenSubKey(name);
					if (current != Registry.LocalMachine)
					{
						current.Dispose();
					}
					current = next;
				}
				return current.GetValue(Key).ToString();
			}
			finally
			{
				if (current != Registry.LocalMachine)
				{
					current?.Dispose();
				}
			}
		}

		public static bool ProgramInstalledOnWindows(string program)
		{
			bool found = false;
			// Backslashes are doubled before quotes are escaped, so the backslash added for a
			// quote is not doubled again.
			string escapedProgram = program?.Replace("\\", "\\\\").Replace("'", "\\'");
			using (ManagementObjectSearcher searcher = new("Select * from Win32_Product where Name='" + escapedProgram + "'"))
			using (ManagementObjectCollection results = searcher.Get())
			{
				if (results.Count > 0)
				{
					found = true;
				}
			}

			return found;
		}
	}
}
