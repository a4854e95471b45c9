/*
 * Builds the list of Mustache action descriptors that apply to one resource category, and parses
 * slash-separated application names of the form configuration/environment/atom/folder path.
 * GetActions compares its filter with the Name of each CategoryTypes entry in turn and returns new
 * actions for the first match. Each of those actions carries the same resourceName, categoryName
 * and applicationName fields. GetRealAtomName and SplitApplicationName both split on '/' and treat
 * the third segment as the atom name. The first throws when that segment is absent, while the
 * second leaves the missing outputs null. No state is kept between calls apart from the logger.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Helpers;

using log4net;

/// <summary>
/// ActionsHelper
/// </summary>
public static class ActionsHelper
{
    /// <summary>
    /// Named log4net logger. In this class it is written to only when GetRealAtomName fails, just
    /// before the exception is rethrown.
    /// </summary>
    private static readonly ILog _logger = LogManager.GetLogger("Gallerel Monitoring Agent - (ActionsHelper)");
    /// <summary>
    /// Returns a new list on each call, so a caller can change it without affecting later calls.
    /// The filter is compared with ordinal, case-sensitive string equality against one
    /// CategoryTypes name at a time, in the order of the else-if chain below. A value that matches
    /// none of them yields an empty list. For example, passing the Name of BOOMIATOM_MOLECULE
    /// returns two actions, ClusterStatus then Details.
    /// </summary>
    public static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetActions(string filter = "")
    {
        List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> actions = [];

        // Built on every call whatever the filter. Every action below declares these first three
        // fields, in this order.
        Gallerel.Libraries.Models.Generic.Mustache.Fields.Field resourceNameField = new() { Name = "resourceName", FieldType = Gallerel.Libraries.Models.Generic.Mustache.Fields.FieldType.String, Description = "Name of the resource" };
        Gallerel.Libraries.Models.Generic.Mustache.Fields.Field categoryNameField = new() { Name = "categoryName", FieldType = Gallerel.Libraries.Models.Generic.Mustache.Fields.FieldType.String, Description = "Name of the category" };
        Gallerel.Libraries.Models.Generic.Mustache.Fields.Field applicationNameField = new() { Name = "applicationName", FieldType = Gallerel.Libraries.Models.Generic.Mustache.Fields.FieldType.String, Description = "Name of the application" };
        Gallerel.Libraries.Models.Generic.Mustache.Fields.Field pageField = new() { Name = "page", FieldType = Gallerel.Libraries.Models.Generic.Mustache.Fields.FieldType.Int, Description = "Page to show" };

        // Process category: three POST actions that run the process or switch its schedules on or
        // off, followed by two GET actions for details and threshold editing.
        if (filter == Models.Boomi.CategoryTypes.BOOMIPROCESS.Name)
        {
            // ActionId is parsed from a fixed literal, so every call yields the same identifier
            // for this action. Name is kept exactly as written, independent of DisplayName.
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("0124EC51-C447-4B08-BDEE-D068F73E49BD"),
                Name = "ExcuteProcess",
                DisplayName = "Execute process",
                Description = "Execute an integration process on a given Atom",
                Method = "POST",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            // Name and DisplayName differ here: StartProcessSchedule is shown as Resume schedules,
            // so code that matches on Name must not use the label.
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("103D4F7F-4BBD-4DB3-BDEC-C61F003E802A"),
                Name = "StartProcessSchedule",
                DisplayName = "Resume schedules",
                Description = "Enable process schedule",
                Method = "POST",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            // Counterpart of the action above, with the same three fields and the POST method;
            // only the identifier and texts change.
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("AB3D4F7F-4BBD-4DB3-BDEC-C61F003E802A"),
                Name = "StopProcessSchedule",
                DisplayName = "Stop schedules",
                Description = "Disable process schedule",
                Method = "POST",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            // The GET actions in this list only read or show data, which is why they differ in
            // Method from the three POST actions before them.
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("CD3D4F7F-4BBD-4DB3-BDEC-C61F003E802A"),
                Name = "Details",
                DisplayName = "Details",
                Description = "Show details",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("F4ECF7E2-CEE0-44BB-9411-6686D37CCB81"),
                Name = "Edit",
                DisplayName = "Edit threshold",
                Description = "Edit in process threshold",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }
        else if (filter == Models.Boomi.CategoryTypes.BOOMIPROCESSFAILEDEXECUTION.Name)
        {
            // Several categories define an action named Details, each with its own ActionId. Name
            // alone therefore does not identify an action across categories; here Details is
            // labelled Show failed executions.
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("BC718FD0-D518-4036-9FA1-9654A97D4362"),
                Name = "Details",
                DisplayName = "Show failed executions",
                Description = "Show failed executions",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            // The only action of this category that uses POST.
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("9A510640-5D79-4329-8FB5-FEAF7B6532D0"),
                Name = "ClearFailedRuns",
                DisplayName = "Clear failed executions",
                Description = "Clear process failed runs",
                Method = "POST",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }
        else if (filter == Models.Boomi.CategoryTypes.BOOMIATOM.Name)
        {
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("7D2D3AD4-A673-4D87-AED2-CBA72C0A855F"),
                Name = "Edit",
                DisplayName = "Edit",
                Description = "Edit atom properties",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("EF3D4F7F-4BBD-4DB3-BDEC-C61F003E802A"),
                Name = "Details",
                DisplayName = "Details",
                Description = "Show details",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            // Has the same ActionId and the same values as the ProcessReporting action in the
            // account branch, so both categories offer one identical action.
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("612F4C19-E11A-420C-8183-F68326E8C570"),
                Name = "ProcessReporting",
                DisplayName = "Process reporting",
                Description = "Details about process executions and their related documents",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }
        else if (filter == Models.Boomi.CategoryTypes.BOOMI_ENVIRONMENT.Name)
        {
            // The environment category has a single action.
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("D48EC3BD-384F-4B68-83D0-C3DE3F71F4D7"),
                Name = "Details",
                DisplayName = "Details",
                Description = "Show Environment details",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }
        else if (filter == Models.Boomi.CategoryTypes.BOOMI_Account.Name)
        {
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("37343EC9-82BA-4FC4-B1CE-63B4BF1C7C23"),
                Name = "Details",
                DisplayName = "Details",
                Description = "Boomi Instance Details",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("612F4C19-E11A-420C-8183-F68326E8C570"),
                Name = "ProcessReporting",
                DisplayName = "Process reporting",
                Description = "Details about process executions and their related documents",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }
        else if (filter == Models.Boomi.CategoryTypes.BOOMIATOM_MOLECULE.Name)
        {
            // Molecule category: ClusterStatus comes before Details, so callers that rely on list
            // order see it first.
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("49AE7F8A-6A83-49CE-8EEB-C31610A69786"),
                Name = "ClusterStatus",
                DisplayName = "Cluster Status",
                Description = "View the health and status of individual nodes within the cluster, view the head node, and delete nodes from the cluster",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("EC4742A2-0720-4834-84DE-FC2D9FDBDA7F"),
                Name = "Details",
                DisplayName = "Details",
                Description = "Show details",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }
        else if (filter == Models.Boomi.CategoryTypes.BOOMI_DEPLOYED_CERTIFICATE.Name)
        {
            // Certificate category: both actions use GET, one to show details and one to edit the
            // expiration threshold.
            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("A1B2C3D4-E5F6-4A5B-9C8D-7E6F5A4B3C2D"),
                Name = "Details",
                DisplayName = "Details",
                Description = "Show certificate details and deployment information",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("B2C3D4E5-F6A7-4B5C-9D8E-7F6A5B4C3D2E"),
                Name = "Edit",
                DisplayName = "Edit",
                Description = "Edit certificate expiration threshold",
                Method = "GET",
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }

        // Contains only the actions of the matched branch, in the order they were added.
        return actions;
    }

    /// <summary>
    /// Gets the real name of an Atom located in a fully or partially qualified Application Name,
    /// e.g. getting Atom name from: Configuration Name/Boomi Environment/Atom name/Process folder/etc.
    /// or getting Sftp Name from: Configuration Name/Boomi Environment/SFTP name/Process folder/etc
    /// </summary>
    internal static string GetRealAtomName(string applicationName)
    {
        // Every failure path throws inside this try, so the catch below logs each failure before
        // rethrowing it.
        try
        {
            if (!string.IsNullOrEmpty(applicationName))
            {
                // Example: 'Cfg/Env/Atom1/Folder/Sub' splits into five parts and 'Atom1' is
                // returned, while 'Cfg/Env' splits into two parts and raises ArgumentException.
                string[] appNameParts = applicationName.Split("/");

                if (appNameParts.Count() < 3)
                {
                    throw new ArgumentException("Application name must contain atom's name");
                }
                else
                {
                    // Segments after the atom are ignored. A trailing slash, as in 'Cfg/Env/',
                    // yields an empty third part, which is returned as is.
                    return appNameParts[2];
                }
            }
            else
            {
                // Null and empty input both end here as a plain Exception rather than
                // ArgumentException, so a caller that catches only ArgumentException will not
                // catch this case.
                throw new Exception("Error occurred while trying to get Atom Name. Application Name should not be empty");
            }
        }
        catch
        {
            _logger.Error($"GetRealAtomName. Failed to get Atom name.");
            // A bare throw keeps the original exception type and stack trace, so callers still
            // receive the ArgumentException or Exception raised above.
            throw;
        }
    }

    /// <summary>
    /// Splits the application name into 4 parts: Configuration Name, Boomi Environment, Atom Name and Process folder path.
    /// </summary>
    /// <param name="applicationName">The application name.</param>
    /// <param name="configurationName">Name of the configuration.</param>
    /// <param name="environmenetName">Name of the environmenet.</param>
    /// <param name="atomName">Name of the atom.</param>
    /// <param name="processFolderPath">The process folder path.</param>
    public static void SplitApplicationName(string applicationName, out string configurationName, out string environmenetName, out string atomName, out string processFolderPath)
    {
        // Out parameters must be assigned on every path. Starting from null also means that null
        // or empty input, and any segment the name lacks, comes back as null instead of throwing.
        configurationName = null;
        environmenetName = null;
        atomName = null;
        processFolderPath = null;

        if (!string.IsNullOrEmpty(applicationName))
        {
            // A non-empty string always splits into at least one part, so one of the branches
            // below always runs.
            string[] appNameParts = applicationName.Split('/');

            // Everything after the third segment is joined back with '/'. For example,
            // 'Cfg/Env/Atom/FolderA/FolderB' gives atomName 'Atom' and processFolderPath
            // 'FolderA/FolderB'.
            if (appNameParts.Count() > 3)
            {
                configurationName = appNameParts[0];
                environmenetName = appNameParts[1];
                atomName = appNameParts[2];
                processFolderPath = string.Join("/", appNameParts.Skip(3));
            }
            else if (appNameParts.Count() == 3)
            {
                // Exactly three parts means there is no folder path, so processFolderPath stays
                // null.
                configurationName = appNameParts[0];
                environmenetName = appNameParts[1];
                atomName = appNameParts[2];
            }
            else if (appNameParts.Count() == 2)
            {
                // With 'Cfg/Env', configuration and environment are set and atom and folder stay
                // null, whereas GetRealAtomName would throw for the same input.
                configurationName = appNameParts[0];
                environmenetName = appNameParts[1];
            }
            else if (appNameParts.Count() == 1)
            {
                // No slash at all: the whole input becomes the configuration name.
                configurationName = appNameParts[0];
            }
        }
    }
}
