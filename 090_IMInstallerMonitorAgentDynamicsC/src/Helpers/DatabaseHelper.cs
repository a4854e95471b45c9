/*
 * Helpers for installing or upgrading a SQL Server database from a dacpac package using Windows
 * authentication. Callers check the server by opening master, count matching rows in
 * sys.databases, and compare the Version in the package's DacMetadata.xml with the version
 * registered in msdb's sysdac_instances. Deployment runs SqlPackage.exe as a child process and
 * returns its captured output as one string. FindSqlPackage locates that executable first through
 * the SQL Server registry keys and then by probing fixed install folders.
 */
using Ionic.Zip;
using Microsoft.Win32;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Environment = System.Environment;

namespace IM.Installer.MonitorAgent.DynamicsCRMDatabase.Helpers
{
	public class DatabaseHelper
	{
		/// <summary>
		/// Opens and closes a master connection with Windows authentication, only to prove the
		/// server is reachable; any failure surfaces as the SqlException thrown by Open.
		/// </summary>
		public static void DatabaseTestConnection(string server)
		{
			var masterConString = "Server=" + server + ";" +
									"Database=master;" +
									"Trusted_Connection=True;";

			using (var masterCon = new SqlConnection(masterConString))
			{
				masterCon.Open();
				masterCon.Close();
			}
		}

		public static Version GetVersionOfDeployedDacPac(string connectionString, string server, string database)
		{
			string query = string.Empty;

			// A server name starting with "localhost" reads the local msdb directly; any other
			// name is used as a linked-server prefix in a four-part name.
			if (server.ToLower().StartsWith("localhost"))
			{
				query = "SELECT [type_version] FROM [msdb].[dbo].[sysdac_instances] WHERE [database_name]=@databaseName";
			}
			else
			{
				// Each "]" is doubled so the server name stays inside its brackets, e.g. a]b
				// becomes [a]]b].
				query = "SELECT [type_version] FROM [" + server.Replace("]", "]]") + "].[msdb].[dbo].[sysdac_instances] WHERE [database_name]=@databaseName";
			}

			Version deployedDacPacVersion = null;

			try
			{
				using (var connection = new SqlConnection(connectionString))
				{
					connection.Open();
					using (var command = new SqlCommand(query, connection))
					{
						command.Parameters.AddWithValue("@databaseName", database ?? string.Empty);

						using (var reader = command.ExecuteReader())
						{
							// Keeps the last row's version when several rows match; with no rows
							// the result stays null.
							while (reader.Read())
							{
								deployedDacPacVersion = Version.Parse(reader.GetString(0));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a type_version that Version.Parse rejects, is rethrown
				// with this message and the original exception as the inner exception.
				throw new Exception("Get DACPAC version of database " + database + " on server " + server + " Check that the user have db_datareader on MSDB", ex);
			}
			return deployedDacPacVersion;
		}

		public static string CreateConnectionString(string database, string server)
		{
			var builder = new StringBuilder();

			// Without a database the connection opens on the login's default database.
			if (!string.IsNullOrEmpty(database))
			{
				builder.Append("Initial Catalog=" + database + ";");
			}
			builder.Append("Data Source=" + server + ";");
			builder.Append("Integrated Security=SSPI;");

			return builder.ToString();
		}

		public static Version GetVersionOfDacPac(string dacPacPath)
		{
			if (!File.Exists(dacPacPath))
			{
				throw new FileNotFoundException("Could not find DacPac file: " + dacPacPath);
			}

			// A dacpac is a zip archive, so its metadata is read straight from the entry without
			// extracting it.
			using (var zip = ZipFile.Read(dacPacPath))
			{
				foreach (var item in zip)
				{
					if (item.FileName == "DacMetadata.xml")
					{
						using (var crc = item.OpenReader())
						{
							using (var sr = new StreamReader(crc))
							{
								var reader = new XmlTextReader(sr);
								var document = XDocument.Load(reader);

								// Matches on the local name so the XML namespace is ignored; First
								// throws if the root has no Version child.
								return Version.Parse(document.Root.Elements().Where(e => e.Name.LocalName == "Version").First().Value);
							}
						}
					}
				}
			}

			// Reached only when no entry is named exactly DacMetadata.xml.
			return null;
		}

		public static bool Exists(string server, string database)
		{
			var masterConString = "Server=" + server + ";" +
									"Database=master;" +
									"Trusted_Connection=True;";

			int count;
			using (var masterCon = new SqlConnection(masterConString))
			{
				masterCon.Open();

				using (SqlCommand command = new SqlCommand("SELECT COUNT(1) FROM sys.databases WHERE name = @name", masterCon))
				{
					command.Parameters.AddWithValue("@name", database);
					// If the scalar cannot be parsed, count stays 0 and the method reports false.
					int.TryParse(command.ExecuteScalar().ToString(), out count);
					masterCon.Close();
				}
			}

			return count >= 1;
		}

		public static string DeployWithSqlPackage(string pathToSqlPackage, string targetDatabaseName, string targetServerName, string pathToDacPac, string extraProperties = "")
		{
			var arguments = "/Action:Publish ";
			// Quotes are removed so a value cannot close the surrounding quotes and add arguments
			// of its own.
			arguments += "/TargetDatabaseName:\"" + StripQuotes(targetDatabaseName) + "\" ";
			arguments += "/TargetServerName:\"" + StripQuotes(targetServerName) + "\" ";
			arguments += " /SourceFile:\"" + StripQuotes(pathToDacPac) + "\" ";
			// Registering the data-tier application writes the deployed version to msdb's
			// sysdac_instances, which GetVersionOfDeployedDacPac reads back.
			arguments += "/Properties:RegisterDataTierApplication=True ";
			arguments += "/Properties:BlockOnPossibleDataLoss=False ";
			arguments += "/Properties:BlockWhenDriftDetected=False ";
			arguments += extraProperties;

			var message = "\"" + pathToSqlPackage + "\" " + arguments + Environment.NewLine;

			using (var p = new Process())
			{
				p.StartInfo.FileName = pathToSqlPackage;
				p.StartInfo.Arguments = arguments;
				p.StartInfo.RedirectStandardOutput = true;
				p.StartInfo.CreateNoWindow = true;
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.RedirectStandardError = true;
				p.EnableRaisingEvents = true;
				p.Start();

				// need to sleep a little to ensure it is off and running before the first read
				System.Threading.Thread.Sleep(500);

				// stderr is drained in the background while stdout is read, so neither pipe can
				// fill and block the process.
				var stderrTask = System.Threading.Tasks.Task.Run(() =>
				{
					var errors = new StringBuilder();
					while (!p.StandardError.EndOfStream)
					{
						errors.Append(p.StandardError.ReadLine() + Environment.NewLine);
					}
					return errors.ToString();
				});

				// Stdout is read here until the process closes it; the returned text is the
				// command line, then all stdout, then all stderr, then the exit code.
				while (!p.StandardOutput.EndOfStream)
				{
					message += p.StandardOutput.ReadLine() + Environment.NewLine;
				}

				message += stderrTask.Result;

				// Both pipes have reached end of stream by now, so this waits only for the process
				// to finish and makes ExitCode readable.
				p.WaitForExit();

				if (p.HasExited)
					message += string.Format("Exit code: {0}", p.ExitCode);
			}

			return message;
		}

		private static string StripQuotes(string value)
		{
			return value == null ? null : value.Replace("\"", "");
		}

		public static string FindSqlPackage(string machine, int version = 200)
		{
			var potentialVersion = version;
			var found = false;
			var pathToSqlPackage = string.Empty;

			// Try by checking the registry
			try
			{
				// Any exception in the registry search, such as an unreachable remote registry or
				// a missing key, is swallowed and leads to the disk probe below.
				using (RegistryKey localMachine = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, machine))
				using (var applicationRoot = localMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Microsoft SQL Server"))

				while (!found && potentialVersion > 0)
				{
					// Version folders are tried from the given number downwards in steps of 10;
					// the default 200 tries 200, 190, ... down to 10.
					using (var subRoot = applicationRoot.OpenSubKey(potentialVersion.ToString()))
					if (subRoot != null)
					{
						var verSpecificDir = (string)subRoot.GetValue("VerSpecificRootDir");
						var potentialPath = Path.Combine(verSpecificDir, "DAC", "bin", "SqlPackage.exe");
						if (File.Exists(potentialPath))
						{
							pathToSqlPackage = potentialPath;
							found = true;
							break;
						}
					}
					// The first version whose VerSpecificRootDir holds DAC\bin\SqlPackage.exe
					// wins, so the highest installed version is preferred.
					potentialVersion = potentialVersion - 10;
				}
			}
			catch (Exception)
			{
				// Too much bad to happen. Time to exit and take the slow road using pure disk io
			}

			if (!found)
			{
				// Not found? Try by simply checking common paths
				var commonRoots = new string[]
						{
							@"C:\Program Files (x86)\Microsoft SQL Server",
							@"D:\Program Files (x86)\Microsoft SQL Server",
							@"C:\Program Files\Microsoft SQL Server",
							@"D:\Program Files\Microsoft SQL Server"
						};

				// Case-insensitive names for this machine keep the local drive paths; any other
				// name is probed through its C$ and D$ admin shares.
				if (string.Compare(machine, ".", true) == 0 ||
					string.Compare(machine, "localhost", true) == 0 ||
					string.Compare(machine, "127.0.0.1", true) == 0)
				{
					// No changes
				}
				else
				{
					commonRoots = new string[]{
											@"\\" + machine + @"\C$\Program Files (x86)\Microsoft SQL Server",
											@"\\" + machine + @"\D$\Program Files (x86)\Microsoft SQL Server",
											@"\\" + machine + @"\C$\Program Files\Microsoft SQL Server",
											@"\\" + machine + @"\D$\Program Files\Microsoft SQL Server"
										};
				}

				potentialVersion = version;

				while (!found && potentialVersion > 0)
				{
					foreach (var commonRoot in commonRoots)
					{
						// For each version all four roots are tried before stepping down, e.g. 150
						// under the third root gives C:\Program Files\Microsoft SQL
						// Server\150\DAC\bin\SqlPackage.exe.
						var potentialPath = Path.Combine(commonRoot, potentialVersion.ToString(), "DAC", "bin", "SqlPackage.exe");
						if (File.Exists(potentialPath))
						{
							pathToSqlPackage = potentialPath;
							found = true;
							break;
						}
					}
					potentialVersion = potentialVersion - 10;

					if (found)
						break;
				}
			}

			// Empty string when neither search found the file; callers test it with
			// IsNullOrWhiteSpace.
			return pathToSqlPackage;
		}
	}
}
