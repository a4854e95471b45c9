/*
 * Lists folders and files on the update service's own machine that match a typed path, for
 * autocomplete, using only System.IO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Models.Update.Types;

namespace Gallerel.Service.UpdateService.Helpers
{
    public static class PathHelper
    {
        /// <summary>
        /// The folders, then the files, of the path's folder whose names start as the path's last part does, for
        /// the path field's autocomplete.
        /// </summary>
        public static List<AutocompleteInformation> GetDirectories(ServerPath serverPath)
        {
            var path = serverPath.Path;
            // A path that ends in a separator or names an existing folder is listed whole;
            // otherwise its parent is listed and its last part filters, so C:\Gal gives folder C:\
            // and start Gal, which matches C:\Gallerel.
            var folder = path.EndsWith("\\") || path.EndsWith("/") || Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            var start = folder == path ? string.Empty : Path.GetFileName(path);
            var result = new List<AutocompleteInformation>();
            // A bare name has an empty parent and gives an empty list, as does a folder that does
            // not exist.
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return result;
            // Folders come before files, each group sorted by name and matched without regard to
            // case.
            result.AddRange(new DirectoryInfo(folder).GetDirectories()
                .Where(d => d.Name.StartsWith(start, StringComparison.OrdinalIgnoreCase))
                .OrderBy(d => d.Name)
                .Select(d => new AutocompleteInformation { Value = d.FullName, Description = "Folder, changed " + d.LastWriteTime }));
            result.AddRange(new DirectoryInfo(folder).GetFiles()
                .Where(f => f.Name.StartsWith(start, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f.Name)
                .Select(f => new AutocompleteInformation { Value = f.FullName, Description = $"File, {f.Length} bytes, changed {f.LastWriteTime}" }));
            return result;
        }
    }
}
