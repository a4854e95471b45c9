/*
 * Reports update packages over Web API. Get opens every .zip in UpdatesFolder and pairs its path
 * with the version read from inside the archive, while LatestOnline asks a remote update API for
 * its latest package only after checking that the API is alive. Both return UpdateFile objects.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Web.Http;
using System;

using HttpGetAttribute = System.Web.Http.HttpGetAttribute;
using ActionNameAttribute = System.Web.Http.ActionNameAttribute;

namespace Gallerel.UpdateClient.ApiControllers
{
	public class CheckVersionController : BaseApiController
	{
		[HttpGet]
		public List<UpdateFile> Get()
		{
			List<UpdateFile> updateFileList = new List<UpdateFile>();

			// Entries come back as the folder path joined with each file name, and that is what
			// FileName holds.
			List<string> updateFolderFiles = Directory.GetFiles(this.UpdatesFolder, "*.zip").ToList();

			foreach (var updateFile in updateFolderFiles)
			{
				using (ZipArchive archive = ZipFile.OpenRead(updateFile))
				{
					// An archive without version.txt keeps this empty string as its Version; if
					// several entries match, the last one read wins.
					string file = "";

					// The package's version is the text of its version.txt; one item is added per archive.
					foreach (ZipArchiveEntry entry in archive.Entries.Where(e => string.Equals(e.Name, "version.txt", StringComparison.OrdinalIgnoreCase)))
					{
						using (Stream entryStream = entry.Open())
						{
							using (StreamReader sr = new StreamReader(entryStream))
							{
								var contents = sr.ReadToEnd();

								// Trim drops surrounding whitespace such as a trailing newline.
								file = contents.Trim();
							}
						}
					}
					updateFileList.Add(new UpdateFile() { FileName = updateFile, Version = file });

				}
			}
			return updateFileList;
		}

		[HttpGet]
		[ActionName("LatestOnline")]
		public UpdateFile LatestOnline()
		{
			var apiManager = new Gallerel.Libraries.Api.ApiConnectionManager("https://api.updates.example/api/", "");
			bool isApiAlive = apiManager.IsAlive();
			// When the API is not alive, the caller gets null instead of an UpdateFile.
			if (isApiAlive == true)
			{

				UpdateFile model = apiManager.GetObject<UpdateFile>("latest/im", null, true);
				return model;
			}
			else
				return null;


		}
	}

	public class UpdateFile
	{
		public string FileName { get; set; }
		public string Version { get; set; }
	}
}
