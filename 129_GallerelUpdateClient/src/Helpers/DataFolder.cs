using System;
using System.IO;
using System.Web.Hosting;

namespace Gallerel.UpdateClient.Helpers
{
    /// <summary>
    /// The client's data: App_Data of the site under IIS, App_Data beside the program when self-hosted.
    /// </summary>
    public static class DataFolder
    {
        public static string Root => HostingEnvironment.MapPath("~/App_Data") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");

        public static string GetPath(string name) => Path.Combine(Root, name);
    }
}
