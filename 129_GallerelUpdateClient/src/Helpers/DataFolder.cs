using System;
using System.IO;

namespace Gallerel.UpdateClient.Helpers
{
    /// <summary>
    /// The client's data: App_Data of the site under IIS (the application's base folder is the site's), App_Data
    /// beside the program when self-hosted.
    /// </summary>
    public static class DataFolder
    {
        public static string Root => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");

        public static string GetPath(string name) => Path.Combine(Root, name);
    }
}
