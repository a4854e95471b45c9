/*
 * Builds the view models behind the detail and edit pages for environments, molecules and deployed
 * certificates. Each method first passes its arguments through ValidateArgsAndConnection. It then
 * finds the configured account in the current settings, or a cached monitoring resource for
 * molecules, fetches or parses the data and maps it into a view model. Settings are read fresh
 * from _agentSettingsMonitor.CurrentValue on every call, so changes take effect without a restart.
 * Failures never propagate: every path returns a view model, with the reason written into a text
 * field the page already shows.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Boomi.DataPipelines;
using Gallerel.Agent.Boomi.Models.ViewModels;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Boomi.Controllers;

public partial class ActionsController : ActionsControllerGenerated
{
    /// <summary>
    /// Joins three independent API lists (environments, atoms, environment-to-atom attachments)
    /// into one environment with its attached atoms; here applicationName is used directly as the
    /// account name.
    /// </summary>
    protected override async Task<object> GetEnvironmentDetailsViewModelAsync(string resourceName, string applicationName)
    {
        try
        {
            // The tuple deconstruction reassigns all three arguments, so everything below uses the
            // values ValidateArgsAndConnection returned rather than the raw inputs.
            var categoryName = _categoryTypes.Environment.Name;
            (resourceName, categoryName, applicationName) = this.ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            _logger.LogDebug("Getting Environment details for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

            var settings = _agentSettingsMonitor.CurrentValue;
            // Account names compare case-insensitively and the first match wins, so a duplicate
            // account entry with the same name is never reached.
            var account = settings.Monitoring.Accounts.FirstOrDefault(a => a.Name.Equals(applicationName, StringComparison.OrdinalIgnoreCase));

            // A missing or disabled account is reported through Classification instead of an
            // exception, which lets the page render with an explanation.
            if (account == null || !account.Enabled)
            {
                _logger.LogWarning("Account '{AccountName}' not found or disabled", applicationName);
                return new EnvironmentDetailsViewModel
                {
                    Name = resourceName,
                    Classification = $"Account '{applicationName}' not found or disabled"
                };
            }

            // The three calls are started before any await so they run concurrently rather than
            // one after another.
            var environmentsTask = _boomiApiService.GetEnvironmentsAsync(account);
            var atomsTask = _boomiApiService.GetAtomsAsync(account);
            var attachmentsTask = _boomiApiService.GetEnvironmentAtomAttachmentsAsync(account);

            // If any of the three tasks faults, this await throws and control goes to the catch
            // block below.
            await Task.WhenAll(environmentsTask, atomsTask, attachmentsTask);

            // All tasks have completed by this point, so Result returns immediately without
            // blocking.
            var environments = environmentsTask.Result;
            var atoms = atomsTask.Result;
            var attachments = attachmentsTask.Result;

            // Environment lookup is by name, case-insensitive, first match; the Id found here is
            // what links attachments to atoms.
            var environment = environments.FirstOrDefault(e => e.Name.Equals(resourceName, StringComparison.OrdinalIgnoreCase));

            if (environment == null)
            {
                _logger.LogWarning("Environment '{ResourceName}' not found for account '{AccountName}'", resourceName, applicationName);
                return new EnvironmentDetailsViewModel
                {
                    Name = resourceName,
                    Classification = "Environment not found"
                };
            }

            // A set of the atom ids attached to this environment; duplicate attachment rows
            // collapse and the membership test below is a constant-time lookup.
            var attachedAtomIds = attachments
                .Where(a => a.EnvironmentId == environment.Id)
                .Select(a => a.AtomId)
                .ToHashSet();

            // Keeps only attached atoms, sorted by name, with null text fields turned into empty
            // strings; e.g. attachments (E1,A1), (E2,A2), (E1,A3) for environment E1 yield atoms
            // A1 and A3.
            var atomItems = atoms
                .Where(a => attachedAtomIds.Contains(a.Id))
                .OrderBy(a => a.Name)
                .Select(a => new EnvironmentAtomItem
                {
                    Id = a.Id.ToString(),
                    Name = a.Name ?? string.Empty,
                    Status = a.Status ?? string.Empty,
                    HostName = a.HostName ?? string.Empty,
                    CurrentVersion = a.CurrentVersion ?? string.Empty
                })
                .ToList();

            var viewModel = new EnvironmentDetailsViewModel
            {
                Name = environment.Name,
                EnvironmentId = environment.Id.ToString(),
                Classification = environment.Classification ?? string.Empty,
                Atoms = atomItems
            };

            return viewModel;
        }
        catch (Exception ex)
        {
            // Catches everything, including validation failures, so resourceName may still hold
            // the original argument if the exception came from ValidateArgsAndConnection.
            _logger.LogError(ex, "Error getting Environment details for resource '{ResourceName}' in application '{ApplicationName}'",
                resourceName, applicationName);
            return new EnvironmentDetailsViewModel
            {
                Name = resourceName,
                Classification = $"Error: {ex.Message}"
            };
        }
    }

    // Fetching molecule details is done without the API. It is not really possible, as we saw that the API does not return specific cluster details.
    protected override async Task<object> GetMoleculeDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // The method has no real asynchronous work: every await is on Task.FromResult, so it
        // completes synchronously.
        try
        {
            var categoryName = _categoryTypes.Molecule.Name;
            (resourceName, categoryName, applicationName) = this.ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            _logger.LogDebug("Getting Molecule details for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

            // Find the Molecule processor in MonitoringProcessors
            var moleculeProcessor = _monitorProcessors.FirstOrDefault(p => p.HandledType == SourceType.Molecule);
            // Without a processor whose HandledType is Molecule there is no cached resource list
            // to search, so an ERROR status is returned.
            if (moleculeProcessor == null)
            {
                _logger.LogWarning("Molecule processor not found");
                return await Task.FromResult<object>(new MoleculeDetailsViewModel
                {
                    Name = resourceName,
                    Status = "ERROR"
                });
            }

            // Find the resource instance that contains detailed info
            var resourceInstance = moleculeProcessor.Resources.FirstOrDefault(r =>
                r.Name.Equals(resourceName, StringComparison.OrdinalIgnoreCase) &&
                r.Application.Equals(applicationName, StringComparison.OrdinalIgnoreCase) &&
                r.CategoryId == _categoryTypes.Molecule.CategoryId);

            // The lookup above must match name, application and the molecule category id together;
            // a resource with the same name under another category is ignored.
            if (resourceInstance == null)
            {
                _logger.LogWarning("Molecule resource '{ResourceName}' not found for application '{ApplicationName}'", resourceName, applicationName);
                return await Task.FromResult<object>(new MoleculeDetailsViewModel
                {
                    Name = resourceName,
                    Status = "NOT FOUND"
                });
            }

            // Parse the detailed log text from the rich Resource object
            var lines = resourceInstance.LogText?.Split('\n') ?? [];
            // Holds "key: value" pairs read from the header part of the log text, before the "Node
            // Details:" marker.
            var dict = new Dictionary<string, string>();
            var nodes = new List<MoleculeNodeViewModel>();
            // Switches on once at the marker and never switches back, so after it only "- " lines
            // are read and all other lines are skipped.
            var isParsingNodes = false;

            // Splitting on '\n' leaves any trailing '\r' on each line; the Trim calls below remove
            // it before matching or storing.
            foreach (var line in lines)
            {
                if (line.Trim().StartsWith("Node Details:"))
                {
                    isParsingNodes = true;
                }
                else if (isParsingNodes && line.Trim().StartsWith("- "))
                {
                    // Parse lines like: "- HostName (node-id): STATUS - ClusterProblem"
                    var cleanNode = line.Trim().Substring(2);
                    // Example: "host1 (n-01): online - Split brain" gives host "host1", node id
                    // "n-01", status "online" and problem "Split brain"; the lazy status group
                    // stops where the optional " - " suffix can take over.
                    var nodeMatch = System.Text.RegularExpressions.Regex.Match(cleanNode, @"^(.+?)\s+\((.+?)\):\s+(.+?)(?:\s+-\s+(.+))?$");

                    // Node lines that do not fit the pattern are dropped without logging.
                    if (nodeMatch.Success)
                    {
                        // Status is upper-cased, so "online" becomes "ONLINE". Groups.Count is 5
                        // for this pattern whether or not the suffix matched, so ClusterProblem is
                        // an empty string when no suffix is present.
                        nodes.Add(new MoleculeNodeViewModel
                        {
                            HostName = nodeMatch.Groups[1].Value,
                            NodeId = nodeMatch.Groups[2].Value,
                            Status = nodeMatch.Groups[3].Value.ToUpper(),
                            ClusterProblem = nodeMatch.Groups.Count > 4 ? nodeMatch.Groups[4].Value : null
                        });
                    }
                }
                else if (!isParsingNodes)
                {
                    // Splitting with a count of 2 keeps any further colons in the value;
                    // "Hostname: a:b" stores key "Hostname" with value "a:b". A repeated key
                    // overwrites the earlier value.
                    var parts = line.Split(':', 2);
                    if (parts.Length == 2)
                    {
                        dict[parts[0].Trim()] = parts[1].Trim();
                    }
                }
            }

            // Get Molecule ID from Description (format: "Molecule ID: guid")
            var id = resourceInstance.Description?.Replace("Molecule ID: ", "") ?? "Unknown";

            // Dictionary keys are case-sensitive, so only a line beginning exactly "Status" is
            // found; a missing status becomes "UNKNOWN".
            var status = dict.TryGetValue("Status", out var s) ? s.ToUpper() : "UNKNOWN";

            // Absent Hostname, Installed or Version keys show as "N/A"; Environment is always the
            // fixed text "Not assigned".
            var detailsViewModel = new MoleculeDetailsViewModel
            {
                Id = id,
                Name = resourceInstance.Name,
                Status = status,
                HostName = dict.TryGetValue("Hostname", out var h) ? h : "N/A",
                DateInstalled = dict.TryGetValue("Installed", out var i) ? i : "N/A",
                CurrentVersion = dict.TryGetValue("Version", out var v) ? v : "N/A",
                Environment = "Not assigned",
                Nodes = nodes
            };

            // Wrapping in Task.FromResult and awaiting it returns the same object the method would
            // return directly.
            return await Task.FromResult<object>(detailsViewModel);
        }
        catch (Exception ex)
        {
            // Any parse or lookup exception ends with the same ERROR status used when the
            // processor is missing.
            _logger.LogError(ex, "Error getting Molecule details for resource '{ResourceName}' in application '{ApplicationName}'",
                resourceName, applicationName);
            return await Task.FromResult<object>(new MoleculeDetailsViewModel
            {
                Name = resourceName,
                Status = "ERROR"
            });
        }
    }

    /// <summary>
    /// Returns the first four-digit, two-digit, two-digit dash-separated group that follows "on "
    /// in the message; a null, blank or non-matching message gives "Unknown".
    /// </summary>
    private string ExtractExpirationDate(string statusMessage)
    {
        if (string.IsNullOrWhiteSpace(statusMessage))
            return "Unknown";

        // Try to extract expiration date from status message
        var match = System.Text.RegularExpressions.Regex.Match(statusMessage, @"on (\d{4}-\d{2}-\d{2})");
        // Group 1 holds only the date text, without the leading "on ".
        return match.Success ? match.Groups[1].Value : "Unknown";
    }

    /// <summary>
    /// Shows one deployed certificate: it parses account and environment out of applicationName,
    /// filters the account's expired or expiring certificates, and computes days left and a status
    /// band from the account's thresholds.
    /// </summary>
    protected override async Task<object> GetDeployedCertificateDetailsViewModelAsync(string resourceName, string applicationName)
    {
        try
        {
            // The arguments are validated against the DeployedCertificate category, which the edit
            // method below also uses.
            var categoryName = _categoryTypes.DeployedCertificate.Name;
            (resourceName, categoryName, applicationName) = this.ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            _logger.LogDebug("Getting Deployed Certificate details for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

            // Extract account name and environment name from applicationName
            // Format: "{account.Name}/{env.Name}/Certificates" or "{account.Name}/{env.Name}"
            var appNameParts = applicationName.Split('/');
            // At least "account/environment" is required; a name with no '/' gives a single
            // segment and is rejected.
            if (appNameParts.Length < 2)
            {
                _logger.LogWarning("Invalid application name format: {ApplicationName}", applicationName);
                return new CertificateDetailsViewModel
                {
                    CertificateName = resourceName,
                    CertificateType = "Invalid application name format"
                };
            }

            var accountName = appNameParts[0];
            // "acct/prod/Certificates" and "acct/prod" both give environment "prod". After Split
            // the segment has no '/', so the Replace never changes it. "acct/Certificates" gives
            // environment "Certificates".
            var environmentName = appNameParts.Length >= 3 && appNameParts[2] == "Certificates"
                ? appNameParts[1]
                : appNameParts[1].Replace("/Certificates", "");

            var settings = _agentSettingsMonitor.CurrentValue;
            // The account is looked up by the first path segment only, case-insensitively.
            var account = settings.Monitoring.Accounts.FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

            if (account == null || !account.Enabled)
            {
                _logger.LogWarning("Account '{AccountName}' not found or disabled", accountName);
                return new CertificateDetailsViewModel
                {
                    CertificateName = resourceName,
                    CertificateType = $"Account '{accountName}' not found or disabled"
                };
            }

            // Get all deployed expired/expiring certificates
            var allCertificates = await _boomiApiService.GetDeployedExpiredCertificatesAsync(account);

            // Filter to find the specific certificate by name and environment
            var matchingCertificates = allCertificates
                .Where(c => 
                    (c.CertificateName?.Equals(resourceName, StringComparison.OrdinalIgnoreCase) ?? false) &&
                    ((c.EnvironmentName?.Equals(environmentName, StringComparison.OrdinalIgnoreCase) ?? false) ||
                     (string.IsNullOrEmpty(c.EnvironmentName) && environmentName == "Certificates")))
                .ToList();

            // The filter accepts a certificate whose name matches case-insensitively and whose
            // environment matches, or one with no environment when the parsed environment is
            // exactly "Certificates" (case-sensitive).
            if (matchingCertificates.Count == 0)
            {
                _logger.LogWarning("Certificate '{ResourceName}' not found in environment '{EnvironmentName}'", resourceName, environmentName);
                return new CertificateDetailsViewModel
                {
                    CertificateName = resourceName,
                    CertificateType = "Certificate not found"
                };
            }

            // Take the first matching certificate
            var certificate = matchingCertificates.First();

            // Collect all container names where this certificate is deployed
            var deployedContainers = matchingCertificates
                .Where(c => !string.IsNullOrEmpty(c.ContainerName))
                .Select(c => c.ContainerName!)
                .Distinct()
                .ToList();

            // Calculate expiration status
            var expirationDate = certificate.ExpirationDate;
            // Only calendar dates are compared, so time of day is ignored. The expiry date is
            // taken in its own offset and today in UTC. An expiry 10 days after today's UTC date
            // gives 10.
            var daysUntilExpiration = (int)(expirationDate.Date - DateTimeOffset.UtcNow.Date).TotalDays;

            // Get threshold values from account settings
            var warningDays = account.CertificateWarningDays;
            // Only the account-wide thresholds are used here; the per-certificate entries in
            // CertificateSpecific read by the edit method are not consulted.
            var errorDays = account.CertificateErrorDays;

            // Arms are tested in order, so with errorDays 7 and warningDays 30: -3 is Expired, 5
            // is Expiring Soon, 20 is Expiring and 45 is Valid. If errorDays is at or above
            // warningDays, the Expiring band is never reached. The first element of each pair is
            // an icon CSS class list.
            var (statusIcon, statusText) = daysUntilExpiration switch
            {
                < 0 => ("far fa-fw fa-times-circle text-danger", "Expired"),
                var x when x <= errorDays => ("far fa-fw fa-exclamation-circle text-danger", "Expiring Soon"),
                var x when x <= warningDays => ("far fa-fw fa-exclamation-triangle text-warning", "Expiring"),
                _ => ("far fa-fw fa-check-circle text-success", "Valid")
            };

            // For -3 this shows "Expired 3 days ago"; for 0 it shows "0 days", which the switch
            // above classes as Expiring Soon whenever errorDays is 0 or more.
            var daysUntilExpirationDisplay = daysUntilExpiration < 0
                ? $"Expired {Math.Abs(daysUntilExpiration)} days ago"
                : $"{daysUntilExpiration} days";

            // The local time string uses the server's time zone; the UTC string carries an
            // explicit " UTC" suffix so the two can be told apart.
            var detailsViewModel = new CertificateDetailsViewModel
            {
                CertificateName = certificate.CertificateName ?? resourceName,
                CertificateId = certificate.CertificateId ?? "Unknown",
                CertificateType = certificate.CertificateType ?? "Unknown",
                ExpirationDateLocal = certificate.ExpirationDate.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                ExpirationDateUtc = certificate.ExpirationDate.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss") + " UTC",
                DaysUntilExpiration = daysUntilExpiration,
                DaysUntilExpirationDisplay = daysUntilExpirationDisplay,
                Location = certificate.Location ?? string.Empty,
                EnvironmentName = certificate.EnvironmentName ?? string.Empty,
                DeployedContainers = deployedContainers.Select(c => new DeployedContainerItem { Name = c }).ToList(),
                WarningDays = warningDays,
                ErrorDays = errorDays,
                StatusIcon = statusIcon,
                StatusText = statusText,
                Description = string.Empty
            };

            return detailsViewModel;
        }
        catch (Exception ex)
        {
            // On failure the exception message is placed in CertificateType, the field the
            // not-found and invalid-format paths also use for their reason.
            _logger.LogError(ex, "Error getting Certificate details for resource '{ResourceName}' in application '{ApplicationName}'",
                resourceName, applicationName);
            return new CertificateDetailsViewModel
            {
                CertificateName = resourceName,
                CertificateType = $"Error: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Loads one certificate for editing its thresholds: it uses the same name parsing and filter
    /// as the details method, then overlays any per-certificate threshold entry from the account
    /// settings.
    /// </summary>
    protected override async Task<object> GetDeployedCertificateEditViewModelAsync(string resourceName, string applicationName)
    {
        try
        {
            var categoryName = _categoryTypes.DeployedCertificate.Name;
            (resourceName, categoryName, applicationName) = this.ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            _logger.LogDebug("Getting Deployed Certificate edit view for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

            // Extract account name, environment name from applicationName
            // Format: "{account.Name}/{env.Name}/Certificates" or "{account.Name}/{env.Name}"
            var appNameParts = applicationName.Split('/');
            // Every early return sets IsNew to true, the same value used when no per-certificate
            // entry exists.
            if (appNameParts.Length < 2)
            {
                _logger.LogWarning("Invalid application name format: {ApplicationName}", applicationName);
                return new CertificateEditViewModel
                {
                    CertificateName = resourceName,
                    CertificateType = "Invalid application name format",
                    IsNew = true
                };
            }

            var accountName = appNameParts[0];
            // Same parsing as the details method: the third segment, if it is exactly
            // "Certificates", is dropped.
            var environmentName = appNameParts.Length >= 3 && appNameParts[2] == "Certificates"
                ? appNameParts[1]
                : appNameParts[1].Replace("/Certificates", "");

            var settings = _agentSettingsMonitor.CurrentValue;
            // The account found here provides both the default thresholds and the
            // CertificateSpecific list searched below.
            var account = settings.Monitoring.Accounts.FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

            if (account == null || !account.Enabled)
            {
                _logger.LogWarning("Account '{AccountName}' not found or disabled", accountName);
                return new CertificateEditViewModel
                {
                    CertificateName = resourceName,
                    CertificateType = $"Account '{accountName}' not found or disabled",
                    IsNew = true
                };
            }

            // Get all deployed expired/expiring certificates
            var allCertificates = await _boomiApiService.GetDeployedExpiredCertificatesAsync(account);

            // Filter to find the specific certificate by name and environment
            var certificate = allCertificates
                .FirstOrDefault(c => 
                    (c.CertificateName?.Equals(resourceName, StringComparison.OrdinalIgnoreCase) ?? false) &&
                    ((c.EnvironmentName?.Equals(environmentName, StringComparison.OrdinalIgnoreCase) ?? false) ||
                     (string.IsNullOrEmpty(c.EnvironmentName) && environmentName == "Certificates")));

            // Unlike the details method, only the first match is kept, since container names are
            // not shown on the edit model.
            if (certificate == null)
            {
                _logger.LogWarning("Certificate '{ResourceName}' not found in environment '{EnvironmentName}'", resourceName, environmentName);
                return new CertificateEditViewModel
                {
                    CertificateName = resourceName,
                    CertificateType = "Certificate not found",
                    IsNew = true
                };
            }

            // Get threshold values from account settings
            var warningDays = account.CertificateWarningDays;
            // These account defaults stay in effect unless a matching per-certificate entry
            // overrides them.
            var errorDays = account.CertificateErrorDays;

            // A null CertificateSpecific list leaves matchingThreshold null. A null
            // EnvironmentName on an entry is compared as "", so it matches only an empty
            // environment.
            var matchingThreshold = account.CertificateSpecific?.FirstOrDefault(ct => 
                ct.Name.Equals(resourceName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(ct.EnvironmentName ?? "", environmentName ?? "", StringComparison.OrdinalIgnoreCase));
            // IsNew tells the edit page whether a per-certificate entry already exists for this
            // name and environment.
            var isNew = matchingThreshold == null;
            
            if (!isNew && matchingThreshold != null)
            {
                // Each threshold is overridden independently: with account values 30 and 7 and an
                // entry with WarningDays 60 and ErrorDays null, the result is 60 and 7.
                warningDays = matchingThreshold.WarningDays ?? warningDays;
                errorDays = matchingThreshold.ErrorDays ?? errorDays;
            }

            // Description comes from the threshold entry rather than the certificate, so it is
            // empty when IsNew is true.
            var editViewModel = new CertificateEditViewModel
            {
                CertificateName = certificate.CertificateName ?? resourceName,
                CertificateId = certificate.CertificateId ?? "Unknown",
                CertificateType = certificate.CertificateType ?? "Unknown",
                ExpirationDateLocal = certificate.ExpirationDate.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                ExpirationDateUtc = certificate.ExpirationDate.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss") + " UTC",
                EnvironmentName = certificate.EnvironmentName ?? string.Empty,
                WarningDays = warningDays,
                ErrorDays = errorDays,
                Description = matchingThreshold?.Description ?? string.Empty,
                IsNew = isNew
            };

            return editViewModel;
        }
        catch (Exception ex)
        {
            // Errors return IsNew true and the exception message in CertificateType, matching the
            // other failure paths of this method.
            _logger.LogError(ex, "Error getting Certificate edit view for resource '{ResourceName}' in application '{ApplicationName}'",
                resourceName, applicationName);
            return new CertificateEditViewModel
            {
                CertificateName = resourceName,
                CertificateType = $"Error: {ex.Message}",
                IsNew = true
            };
        }
    }
}
