/*
 * Builds the category list that monitored resources belong to. The custom categories from settings
 * come first, unchanged. After them the built-in SFTP, FTP/FTPS and NFS categories follow in that
 * order, each added only when at least one location of its kind is configured. The private
 * factories return a new Category on each call, carrying the FileFolderCategories id for that
 * protocol.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.FileFolder.Models;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    public static class CategoriesHelper
    {
        public static List<Category> CreateCategories(SettingsModel settingsModel)
        {
            var categories = new List<Category>();

            // Use Custom Categories
            categories.AddRange(settingsModel.Categories);

            // A built-in category appears only when its location list has entries, so an agent
            // with no SSH locations reports no SFTP category.
            if (settingsModel.SSHLocations.Count > 0)
            {
                categories.Add(CreateCategorySSHLocation());
            }

            if (settingsModel.FTPLocations.Count > 0)
            {
                categories.Add(CreateCategoryFTPLocation());
            }

            if (settingsModel.NFSLocations.Count > 0)
            {
                categories.Add(CreateCategoryNFSLocation());
            }
         
            return categories;
        }

        /// <summary>
        /// The CategoryId comes from FileFolderCategories, and location resources carry that id to
        /// match this category.
        /// </summary>
        private static Category CreateCategoryFTPLocation()
        {
            return new Category
            {
                CategoryId = FileFolderCategories.FTPLocation,
                Name = "FTP/FTPS",
                Description = "File Transfer Protocol (FTP) is a standard network protocol used to transfer files between a client and a server over a computer network."
            };
        }

        private static Category CreateCategorySSHLocation()
        {
            return new Category
            {
                CategoryId = FileFolderCategories.SSHLocation,
                Name = "SFTP (SSH)",
                Description = "SSH File Transfer Protocol (SFTP) is a network protocol that enables file access, transfer, and management over any reliable data stream."
            };
        }

        private static Category CreateCategoryNFSLocation()
        {
            return new Category
            {
                CategoryId = FileFolderCategories.NFSLocation,
                Name = "NFS",
                Description = "NFS"                
            };
        }
    }
}
