/*
 * Helper members of the ServiceApi partial class: they find which configured connection holds a
 * job for a category, decode URL-encoded route values and serve the Metrics collection.
 * GetConnection scans settingsModel.Connections according to the category name. The decoding
 * helpers map null input to empty or zero-span defaults before Flurl decoding. Metrics checks
 * authentication before building its response.
 */
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.SQL.Contracts;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using System;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using Gallerel.MonitoringAgent.SQL.Helpers;
using Gallerel.Libraries.Contracts.DataContracts;
using System.Linq;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.MonitoringAgent.SQL.Extensions;
using Gallerel.MonitoringAgent.SQL.Models;
using Gallerel.MonitoringAgent.SQL.Models.SSISDB;
using Gallerel.MonitoringAgent.SQL.Models.ViewModels;
using Newtonsoft.Json;
using Flurl;

namespace Gallerel.MonitoringAgent.SQL
{
    public partial class ServiceApi : ServiceApiBase, ISQLContract
    {
        /// <summary>
        /// Helper method for finding the connection that holds a job
        /// </summary>
        /// <param name="settingsModel"></param>
        /// <param name="ssh"></param>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        private static Connection GetConnection(SettingsModel settingsModel, SqlSourceHelper ssh, string resourceName, string categoryName, int applicationId)
        {
            // Stays null when categoryName matches neither category or no connection qualifies, so
            // callers get null back, not an exception.
            Connection tempConnection = null;
            // string.Compare is case-sensitive here, so "sql jobs - specific" matches neither
            // branch, and a null categoryName also falls through to null.
            if (string.Compare(categoryName, "SQL Jobs - Specific") == 0)
            {
                foreach (var connection in settingsModel.Connections)
                {
                    // Connections without specific jobs are skipped; the first connection holding
                    // a job with both the same name and application id wins, and later matches are
                    // ignored.
                    if (connection.Job.SpecificJobs != null && connection.Job.SpecificJobs.Count > 0)
                    {
                        if (connection.Job.SpecificJobs.Any(sj => sj.JobName == resourceName && sj.ApplicationId == applicationId))
                        {
                            tempConnection = connection;
                            break;
                        }
                    }
                }
            }
            else if (string.Compare(categoryName, "SQL Jobs") == 0)
            {
                // For the general category, the first connection whose Job.ApplicationId equals
                // applicationId is returned; job names are not looked at.
                foreach (var connection in settingsModel.Connections.Where(c => c.Job.ApplicationId == applicationId))
                {
                    if (connection.Job.ApplicationId == applicationId)
                    {
                        tempConnection = connection;
                        break;
                    }
                }
            }

            return tempConnection;
        }

        /// <summary>
        /// Decodes the three route values in place through ref, so the caller's variables change; a
        /// null becomes an empty string.
        /// </summary>
        private void StandardUrlEncoded(ref string resourceName, ref string categoryName, ref string applicationName)
        {
            resourceName = UrlEncodedToString(resourceName);
            categoryName = UrlEncodedToString(categoryName);
            applicationName = UrlEncodedToString(applicationName);
        }

        internal static string UrlEncodedToString(string encodedString)
        {
            // Only null is mapped to empty here; an empty string still goes through Url.Decode.
            if (encodedString == null)
                return string.Empty;

            // Passing false keeps '+' as a literal plus rather than a space, so "a+b" stays "a+b"
            // while "SQL%20Jobs" becomes "SQL Jobs".
            return Url.Decode(encodedString, false);
        }

        internal static string UrlEncodedToTimeSpan(string encodedString)
        {
            // Null or empty gives the zero span text in d.hh:mm:ss form instead of an empty
            // string, so callers always receive a span value.
            if (string.IsNullOrEmpty(encodedString))
                return "0.00:00:00";

            return Url.Decode(encodedString, false);
        }

        #region "Metrics"

        /// <summary>
        /// Returns All Metrics (Properties) in a list with examples of the WCF API.
        /// </summary>
        /// <returns>HTTP 200 (OK) and a Collection+JSON representation of all Metrics</returns>
        public ApiCollection Metrics(string filter = "")
        {
            // Authentication is checked before any metrics work; an unauthenticated call gets the
            // unauthorized response.
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // The filter is passed on to GetMetrics, and the result is wrapped as a multi-item
            // collection with an ETag.
            return Response_Ok_WithEtag(CreateCollection_MultipleOk(GetMetrics(filter)));
        }

        /// <summary>
        /// Returns collection of metrics/properties
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetMetrics(string filter = "")
        {
            var actions = new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>();

            var rn = new Field { Name = "resourceName", FieldType = FieldType.String, Description = "Name of the resource" };
            var cn = new Field { Name = "categoryName", FieldType = FieldType.String, Description = "Name of the category" };
            var an = new Field { Name = "applicationName", FieldType = FieldType.String, Description = "Name of the application" };

            List<Field> fields = new List<Field> { rn, cn, an };

            return actions;
        }


        #endregion
    }
}
