/*
 * Console installer that creates or upgrades the monitor agent's database from the dacpac shipped
 * beside the executable. Main reads the settings file path from the host's config, loads the
 * connection string, and extracts the server and database from it. It then tests the server
 * connection, checks whether the database exists, and compares the dacpac version with the
 * deployed one. Depending on the result it installs, upgrades, or reports the database current.
 * With /autoupdate=true it answers upgrade prompts itself and skips the final key press, but it
 * throws instead of installing a missing database.
 */
using Gallerel.MonitoringAgent.DynamicsCRM;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings;
using Gallerel.Libraries.Service;
using IM.Installer.MonitorAgent.DynamicsCRMDatabase.Helpers;
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace IM.Installer.MonitorAgent.DynamicsCRMDatabase
{
	public class Program
	{
		private static void Main(string[] args)
		{
			WriteLogo();

			Console.ForegroundColor = ConsoleColor.Red;
			Console.Write(" DynamicsCRM ");
			Console.ForegroundColor = ConsoleColor.Gray;
			Console.WriteLine("Monitor Agent");
			Console.WriteLine();

            // Runs before the settings are loaded, so the SettingsFile app setting in this process
            // already holds the host's value.
            ReadConfigFromDynamicsCRMHost();

			var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

			string server = null;
			string database = null;

			bool isAutoInstall = false;

			if (args != null && args.Count() > 0)
			{
				var index = "/autoupdate=".Length;

				foreach (var parameter in args)
				{
					if (parameter.ToLower().Contains("/autoupdate="))
					{
						// The value is cut at the prefix length (12), so "/autoupdate=\"true\""
						// yields true; a value that does not parse leaves the flag unchanged, and
						// a later valid argument overrides an earlier one.
						if (bool.TryParse(parameter.Substring(index).Replace("\"", ""), out bool result))
						{
							isAutoInstall = result;
						}
					}
				}
			}

			Console.WriteLine(" Top be operational, the Agent requires a database");
			Console.WriteLine();

			Console.WriteLine(" Connection String: " + settings.MonitorAgentConnectionString);
			Console.WriteLine();

			var builder = new DbConnectionStringBuilder
			{
				ConnectionString = settings.MonitorAgentConnectionString
			};

			// Only the keys "server" and "database" are matched, and both must be present;
			// otherwise both stay null.
			if (builder.TryGetValue("server", out var serverObj) &&
				builder.TryGetValue("database", out var databaseObj))
			{
				server = (string)serverObj;
				database = (string)databaseObj;
			}

			// The dacpac is expected in the same folder as this executable.
			var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			path = Path.Combine(path, "Gallerel_MonitoringAgent_Dynamics.dacpac");

			// A failed connection skips every database step and goes straight to the closing
			// message.
			if (CheckServerConnection(server))
			{
				if (CheckIfDatabaseExists(server, database))
				{
					var dacpacVersion = DatabaseHelper.GetVersionOfDacPac(path);

					var dbVersion = DatabaseHelper.GetVersionOfDeployedDacPac(settings.MonitorAgentConnectionString, server, database);

					// No registered version means sysdac_instances has no row for this database,
					// which is treated like an older version.
					if (dbVersion == null)
					{
						Console.WriteLine(" Unknown version of the current database. (old: 0.0.0.0, new: {0})", dacpacVersion);

						Console.Write(" Update database on server ? (Y / N): ");
						// In auto mode the prompt is still printed, but the answer is taken as yes
						// without reading input.
						if (isAutoInstall)
						{
							UpdateDatabase(server, database, path);
						}
						else
						{
							var input = Console.ReadLine();
							if (input.ToLower() == "y")
							{
								UpdateDatabase(server, database, path);
							}
							else
							{
								Console.WriteLine(" Database update skipped");
							}
						}
					}

					else if (dbVersion < dacpacVersion)
					{
						// A deployed version equal to or newer than the package falls through to
						// the up-to-date branch.
						Console.WriteLine(" Update the dacpac. (old: {0}, new: {1})", dbVersion, dacpacVersion);

						Console.Write(" Update database on server ? (Y / N): ");

						if (isAutoInstall)
						{
							UpdateDatabase(server, database, path);
						}
						else
						{
							var input = Console.ReadLine();
							if (input.ToLower() == "y")
							{
								UpdateDatabase(server, database, path);
							}
							else
							{
								Console.WriteLine(" Database update skipped");
							}
						}
					}
					else
					{
						// Database exists and is up to date

						Console.Write(" The database is already in the latest version");
						WriteOK();
					}
				}
				else
				{
					// Throwing here ends Main before the closing prompt, so an unattended run
					// fails rather than waiting for input.
					if (isAutoInstall)
					{
						throw new Exception("Can not install database on server, this must be done manually");
					}

					Console.Write(" Install database on server ? (Y / N): ");

					var input = Console.ReadLine();
					if (input.ToLower() == "y")
					{
						InstallDatabase(server, database, path);
					}
					else
					{
						Console.WriteLine(" No database installed");
					}
				}
			}

			Console.WriteLine();
			Console.WriteLine(" Press any key to quit");

			// Auto mode exits without waiting so it can run unattended.
			if (!isAutoInstall)
			{
				Console.ReadKey(true);
			}
			Console.ForegroundColor = ConsoleColor.Gray;
		}

		private static void WriteLogo()
		{
			Console.ForegroundColor = ConsoleColor.Cyan;
			Console.WriteLine("\r\n      _   _    ___    ____    ___   _   _   ___   _____   _____\r\n  _  | \\ | |  / _ \\  |  _ \\  |___| | \\ | | |_ _| |_   _| | ____| _\r\n / \\_|  \\| |_| | | |_| | | |_ / \\__|  \\| |__| |____| |___|  _|__/ \\\r\n \\_/ | |\\  | | |_| | | |_| |  \\_/  | |\\  |  | |    | |   | |___ \\_/\r\n     |_| \\_|  \\___/  |____/  |___| |_| \\_| |___|   |_|   |_____|\r\n\r\n Agent Database Installer\r\n");
			Console.ForegroundColor = ConsoleColor.Gray;
		}

		/// <summary>
		/// Reads the host executable's .config file and copies its SettingsFile value into this
		/// process's app settings when the two differ.
		/// </summary>
		private static void ReadConfigFromDynamicsCRMHost()
		{
			string installerPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			var installerExe = System.IO.Path.Combine(installerPath, "Gallerel.MonitoringAgent.DynamicsCRMHost.exe");

			var configFile = ConfigurationManager.OpenExeConfiguration(installerExe);

			var appSettings = configFile.AppSettings;

			foreach (KeyValueConfigurationElement key in appSettings.Settings)
			{
				if (key.Key == "SettingsFile")
				{
					if (ConfigurationManager.AppSettings["SettingsFile"] != key.Value)
					{
						ConfigurationManager.AppSettings.Set("SettingsFile", key.Value);
						break;
					}
				}
			}
		}

		private static void WriteOK()
		{
			Console.ForegroundColor = ConsoleColor.Green;
			Console.WriteLine(" OK");
			Console.ForegroundColor = ConsoleColor.Gray;
		}

		private static void InstallDatabase(string server, string database, string path)
		{
			// SqlPackage is always searched for on the machine running the installer, whatever the
			// target server is; UpdateDatabase does the same and differs only in its message.
			var pathToSqlPackage = DatabaseHelper.FindSqlPackage("localhost");

			if (string.IsNullOrWhiteSpace(pathToSqlPackage))
			{
				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine(" Could not find sqlpackage on this server");
				Console.ForegroundColor = ConsoleColor.Gray;
			}
			else
			{
				Console.WriteLine(" Install the database");
				Console.WriteLine(DatabaseHelper.DeployWithSqlPackage(pathToSqlPackage, database, server, path));
			}
		}

		private static void UpdateDatabase(string server, string database, string path)
		{
			var pathToSqlPackage = DatabaseHelper.FindSqlPackage("localhost");

			if (string.IsNullOrWhiteSpace(pathToSqlPackage))
			{
				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine(" Could not find sqlpackage on this server");
				Console.ForegroundColor = ConsoleColor.Gray;
			}
			else
			{
				Console.WriteLine(" Upgrade the database");
				Console.WriteLine(DatabaseHelper.DeployWithSqlPackage(pathToSqlPackage, database, server, path));
			}
		}

		/// <summary>
		/// Any exception from the existence check is printed and reported as false, so Main then
		/// takes the missing-database branch.
		/// </summary>
		private static bool CheckIfDatabaseExists(string server, string database)
		{
			var isDatabaseToBeChecked = false;
			Console.Write(" Check if database ");
			Console.ForegroundColor = ConsoleColor.White;
			Console.Write("{0}", database);
			Console.ForegroundColor = ConsoleColor.Gray;
			Console.Write(" exists on server ");
			Console.ForegroundColor = ConsoleColor.White;
			Console.Write("{0}", server);
			Console.ForegroundColor = ConsoleColor.Gray;
			Console.Write(" ...");

			try
			{
				var databaseExists = DatabaseHelper.Exists(server, database);

				Console.ForegroundColor = ConsoleColor.Yellow;
				if (databaseExists)
					Console.WriteLine(" Yes");
				else
					Console.WriteLine(" No");

				Console.ForegroundColor = ConsoleColor.Gray;

				isDatabaseToBeChecked = databaseExists;
			}
			catch (Exception ex)
			{
				WriteFailed(ex.Message);
			}

			return isDatabaseToBeChecked;
		}

		private static void WriteFailed(string message)
		{
			Console.ForegroundColor = ConsoleColor.Red;
			Console.WriteLine(" Failed! ({0})", message);
			Console.ForegroundColor = ConsoleColor.Gray;
		}

		/// <summary>
		/// Returns true only when DatabaseTestConnection did not throw; the error message is
		/// printed otherwise.
		/// </summary>
		private static bool CheckServerConnection(string server)
		{
			bool isAllFine = false;
			Console.Write(" Check connection to SQL Server ");
			Console.ForegroundColor = ConsoleColor.White;
			Console.Write("{0}", server);
			Console.ForegroundColor = ConsoleColor.Gray;
			Console.Write(" ...");

			try
			{
				DatabaseHelper.DatabaseTestConnection(server);

				WriteOK();

				isAllFine = true;
			}
			catch (Exception ex)
			{
				WriteFailed(ex.Message);
			}

			return isAllFine;
		}
	}
}
