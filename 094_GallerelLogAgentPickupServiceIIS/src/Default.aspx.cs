/*
 * Renders the configuration status shown on the default page. On the first request, SettingsCount
 * reads the settings JSON and counts the enabled entries for each source type through
 * EnabledCount. LoadServiceStatus then turns each count into one list item and puts the HTML into
 * the literal control. A missing section yields a null count, which is shown as "Not in use", the
 * same as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;
using Gallerel.Libraries.Service;

namespace Gallerel.LogAgent.PickupService.IISHost
{
    public class Default : System.Web.UI.Page
    {
        protected Literal ltlServiceStatus;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The settings file is read only on the initial GET; postbacks do not reload it.
            if (!IsPostBack)
            {
                LoadServiceStatus();
            }
        }

        private void LoadServiceStatus()
        {
            SettingsCount count = SettingsCount();

            var html = new StringBuilder();
            html.Append("<ul>");

            // The display order is fixed by these calls, not by the order of the assignments in
            // SettingsCount; for example, Blob Containers is listed fourth here but counted last
            // there.
            AppendServiceStatus(html, "ActiveMQ", count.ActiveMQCount);
            AppendServiceStatus(html, "AnypointMQ", count.AnypointMQCount);
            AppendServiceStatus(html, "AMQPs", count.AMQPsCount);
            AppendServiceStatus(html, "Blob Containers", count.BlobContainersCount);
            AppendServiceStatus(html, "Event Hub", count.EventHubCount);
            AppendServiceStatus(html, "Folders", count.FoldersCount);
            AppendServiceStatus(html, "MSMQ", count.MSMQCount);
            AppendServiceStatus(html, "PostgreSQL", count.PostgreSQLCount);
            AppendServiceStatus(html, "Service Bus Queue", count.ServiceBusQueueCount);
            AppendServiceStatus(html, "SQL Server", count.SQLServerCount);

            html.Append("</ul>");

            ltlServiceStatus.Text = html.ToString();
        }

        private void AppendServiceStatus(StringBuilder html, string type, int? count)
        {
            // A null count (no such section) and a zero count both take the inactive branch; three
            // enabled folders render as "Folders: 3" with the active class.
            if (count.HasValue && count > 0)
            {
                html.AppendFormat("<li class='service active'>{0}: {1}</li>", type, count);
            }
            else
            {
                html.AppendFormat("<li class='service inactive'>{0}: Not in use</li>", type);
            }
        }

        /// <summary>
        /// The method is static, so it needs no page instance, and it reads the file afresh on
        /// every call with nothing cached.
        /// </summary>
        internal static SettingsCount SettingsCount()
        {
            var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            var count = new SettingsCount();

            // The null-conditional makes a missing section produce null instead of throwing; Cast
            // throws InvalidCastException if an element does not implement IBaseConfiguration.
            count.ActiveMQCount = EnabledCount(settings.ActiveMQs?.Cast<IBaseConfiguration>().ToList());
            count.AnypointMQCount = EnabledCount(settings.AnypointMQs?.Cast<IBaseConfiguration>().ToList());
            count.AMQPsCount = EnabledCount(settings.AMQPs?.Cast<IBaseConfiguration>().ToList());
            count.EventHubCount = EnabledCount(settings.EventHubs?.Cast<IBaseConfiguration>().ToList());
            count.FoldersCount = EnabledCount(settings.Folders?.Cast<IBaseConfiguration>().ToList());
            count.MSMQCount = EnabledCount(settings.MSMQs?.Cast<IBaseConfiguration>().ToList());
            count.PostgreSQLCount = EnabledCount(settings.PostgreSQLs?.Cast<IBaseConfiguration>().ToList());
            count.ServiceBusQueueCount = EnabledCount(settings.ServiceBusQueues?.Cast<IBaseConfiguration>().ToList());
            count.SQLServerCount = EnabledCount(settings.SQLServers?.Cast<IBaseConfiguration>().ToList());
            count.BlobContainersCount = EnabledCount(settings.BlobContainers?.Cast<IBaseConfiguration>().ToList());
            return count;
        }

        private static int? EnabledCount(List<IBaseConfiguration> config)
        {
            // Only entries with Enabled true are counted: an empty list gives 0, a null list gives
            // null, and two folders with one disabled give 1.
            return config?.Count(c => c.Enabled);
        }
    }
}
