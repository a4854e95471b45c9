/*
 * Reads application registrations from one tenant through Microsoft Graph, using an app-only
 * client-secret login against the public Azure cloud. It covers their key credentials, owners, the
 * full list, single lookups by object id or display name, and the delegated and application
 * permissions each app requests along with whether they were granted. The constructor builds one
 * GraphServiceClient that every method shares, and no other state changes after construction, so
 * methods can be called in any order. Listing methods request a page, append its items to a local
 * list and follow each page's @odata.nextLink until a page has none. The single-app lookups can
 * also call GetAssignedPermissionsAsync, which matches requested permissions against consent
 * grants and app role assignments.
 */
using Azure.Core;
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Gallerel.Libraries.Azure.Models.AppRegistrations;

namespace Gallerel.Libraries.Azure.Managers;
public class AppRegistrationManager
{
    /// <summary>
    /// Built once in the constructor and reused by every request, so all calls run under the same
    /// credential and tenant.
    /// </summary>
    private readonly GraphServiceClient _graphClient;
    /// <summary>
    /// Kept only so it can be handed to each AppRegistration this class builds.
    /// </summary>
    private readonly string _tenantId;

    public AppRegistrationManager(string tenantId, string clientId, string secret)
    {
        _tenantId = tenantId;
        // The ".default" scope asks for the application permissions already consented for the
        // client app; client-credential logins cannot request individual scopes.
        string[] scopes = new[] { "https://graph.microsoft.com/.default" };

        // The authority is fixed to the public cloud, so tenants in national clouds cannot sign in
        // through this manager.
        var credential = new ClientSecretCredential(
            tenantId,
            clientId,
            secret,
            new ClientSecretCredentialOptions
            {
                AuthorityHost = AzureAuthorityHosts.AzurePublicCloud
            });

        _graphClient = new GraphServiceClient(credential, scopes);
    }



    /// <summary>
    /// Fetches one application by object id with only its id and key credentials selected; a null
    /// id becomes an empty path segment.
    /// </summary>
    public async Task<List<Microsoft.Graph.Models.KeyCredential>?> GetAppRegistrationCertificates(string Id)
    {
        var app = await _graphClient.Applications[Id ?? ""]
            .GetAsync(requestConfiguration =>
            {
                requestConfiguration.QueryParameters.Select = new[] { "id", "Id", "KeyCredentials" };
            });

        return app.KeyCredentials.ToList();

    }

    /// <summary>
    /// Scans every application in the tenant page by page and keeps only those that have at least
    /// one key credential, pairing each one's id with its credential list.
    /// </summary>
    public async Task<List<AppRegistrationCertificateList>?> GetAppRegistrationCertificates()
    {
        var result = new List<AppRegistrationCertificateList>();

        var apps = await _graphClient.Applications.GetAsync(requestConfiguration =>
        {
            requestConfiguration.QueryParameters.Select = new[] { "id", "Id", "KeyCredentials" };     
        });

        // The loop stops when a page or its Value is null, or when a page carries no next link.
        while (apps?.Value != null)
        {
            if (apps != null && apps.Value != null)
            {
                result.AddRange(apps.Value
                    .Where(a => a.KeyCredentials != null && a.KeyCredentials.Count > 0)
                    .Select(a => new AppRegistrationCertificateList()
                    {
                        Id = a.Id,
                        KeyCredentials = a.KeyCredentials
                    }));
            }

            // Follow @odata.nextLink if more pages are present
            if (string.IsNullOrEmpty(apps.OdataNextLink))
                break;

            // Later pages are requested through the absolute nextLink URL, with the same property
            // selection applied again.
            apps = await _graphClient.Applications
                .WithUrl(apps.OdataNextLink)
                .GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Select = new[] { "id", "Id", "KeyCredentials" };
                });
        }

        return result;
    }
    /// <summary>
    /// Retrieves the owners of a specified application.
    /// </summary>
    /// <param name="objectId">The unique identifier of the application object whose owners are to be retrieved. Cannot be null or empty.</param>
    /// <returns>A list of <see cref="Owner"/> objects representing the owners of the application. The list will be empty if
    /// the application has no owners.</returns>
    public async Task<List<Owner>> GetOwners(string objectId)
    {
        // Raw owners from every page are gathered first and mapped to Owner objects only after
        // paging ends.
        var owners = new List<DirectoryObject>();

        var result = await _graphClient.Applications[objectId ?? ""]
            .Owners
            .GetAsync(requestConfiguration =>
            {
                requestConfiguration.QueryParameters.Expand = [""];
                // Asking for $count on directory objects needs the ConsistencyLevel: eventual
                // header added below; Top asks for up to 999 owners per page, which cuts the
                // number of nextLink round trips.
                requestConfiguration.QueryParameters.Count = true;
                requestConfiguration.QueryParameters.Top = 999;

                requestConfiguration.Headers.Add("ConsistencyLevel", ["eventual"]);
            });

        while (result?.Value != null)
        {
            owners.AddRange(result.Value);

            if (string.IsNullOrEmpty(result.OdataNextLink))
                break;

            // Follow-up pages are fetched through the nextLink alone, without the header or query
            // configuration used for the first page.
            result = await _graphClient.Applications[objectId ?? ""].Owners.WithUrl(result.OdataNextLink).GetAsync();
        }


        // Each owner is mapped by its runtime type. A User fills the personal fields and gets
        // OwnerType "User", a Group gets only its name and mail, a ServicePrincipal gets only its
        // name, and anything else keeps just its Id and gets "Unknown".
        return owners.Select(directoryObject =>
        {
            var owner = new Owner
            {
                Id = directoryObject.Id
            };

            switch (directoryObject)
            {
                case User user:
                    owner.DisplayName = user.DisplayName;
                    owner.Mail = user.Mail;
                    owner.UserPrincipalName = user.UserPrincipalName;
                    owner.UserType = user.UserType;
                    owner.Surname = user.Surname;
                    owner.Created = user.CreatedDateTime;
                    owner.JobTitle = user.JobTitle;
                    owner.GivenName = user.GivenName;
                    owner.MobilePhone = user.MobilePhone;
                    owner.OfficeLocation = user.OfficeLocation;
                    owner.OwnerType = "User";
                    break;
                case Microsoft.Graph.Models.Group group:
                    owner.DisplayName = group.DisplayName;
                    owner.Mail = group.Mail;
                    owner.OwnerType = "Group";
                    break;
                case ServicePrincipal servicePrincipal:
                    owner.DisplayName = servicePrincipal.DisplayName;
                    owner.OwnerType = "ServicePrincipal";
                    break;
                default:
                    owner.OwnerType = "Unknown";
                    break;
            }

            return owner;
        }).ToList();
    }


    /// <summary>
    /// Loads every app registration in the tenant into memory with federated identity credentials
    /// expanded, then wraps each one in an AppRegistration tagged with the tenant id.
    /// </summary>
    public async Task<List<AppRegistration>> GetAllAppRegistrations()
    {
        List<Microsoft.Graph.Models.Application> apps = new();

        var result = await _graphClient.Applications
            .GetAsync(requestConfiguration =>
            {
                // To not take into consideration any other problems, we will just focus on the upper limits
                requestConfiguration.QueryParameters.Expand = ["federatedIdentityCredentials"];
                requestConfiguration.QueryParameters.Count = true;
                // With 999 items per page, a tenant of 2,500 apps comes back as pages of 999, 999
                // and 502, which takes two nextLink calls.
                requestConfiguration.QueryParameters.Top = 999;

                requestConfiguration.Headers.Add("ConsistencyLevel", ["eventual"]);
            });

        while (result?.Value != null)
        {
            apps.AddRange(result.Value);

            // Follow @odata.nextLink if more pages are present
            if (string.IsNullOrEmpty(result.OdataNextLink))
                break;

            result = await _graphClient.Applications.WithUrl(result.OdataNextLink).GetAsync();
        }

        return apps.Select(a => new AppRegistration(a, _tenantId)).ToList();
    }

    /// <summary>
    /// Looks up one app by object id and selects only the listed properties. Setting
    /// addAssignedPermissions adds the extra Graph round trips made by GetAssignedPermissionsAsync.
    /// </summary>
    public async Task<AppRegistration?> GetAppRegistration(string id, bool addAssignedPermissions = false)
    {
        var app = await _graphClient.Applications[id]
            .GetAsync(requestConfiguration =>
            {
                requestConfiguration.QueryParameters.Select =
                [
                    "id", "displayName"
                    , "appId"
                    , "notes"
                    , "publisherDomain"
                    , "appRoles"
                    , "serviceManagementReference"
                    , "verifiedPublisher"
                    , "info"
                    , "web"
                    , "api"
                    , "requiredResourceAccess"
                    , "federatedIdentityCredentials"
                    , "passwordCredentials"
                    , "signInAudience"
                    , "createdDateTime"
                    , "identifierUris"
                ];
                requestConfiguration.QueryParameters.Expand = ["federatedIdentityCredentials"];

                requestConfiguration.Headers.Add("ConsistencyLevel", ["eventual"]);
            });

        if (addAssignedPermissions)
        {
            var assignedPermissions = await GetAssignedPermissionsAsync(app);
            return new AppRegistration(app, _tenantId,assignedPermissions);
        }
        else
        {
            return new AppRegistration(app, _tenantId);
        }
    }

    /// <summary>
    /// Finds an app by exact display name with the same selection as the lookup by id, and returns
    /// null when nothing matches.
    /// </summary>
    public async Task<AppRegistration?> GetAppRegistrationByDisplayName(string displayName, bool addAssignedPermissions = false)
    {
        var result =  await _graphClient.Applications
            .GetAsync(requestConfiguration =>
            {
                // Single quotes are doubled to follow OData string-literal escaping, so Team's App
                // is sent as 'Team''s App'.
                requestConfiguration.QueryParameters.Filter = $"displayName eq '{displayName.Replace("'", "''")}'";
                requestConfiguration.QueryParameters.Select =
                [
                    "id", "displayName"
                    , "appId"
                    , "notes"
                    , "publisherDomain"
                    , "appRoles"
                    , "serviceManagementReference"
                    , "verifiedPublisher"
                    , "info"
                    , "web"
                    , "api"
                    , "requiredResourceAccess"
                    , "federatedIdentityCredentials"
                    , "passwordCredentials"
                    , "signInAudience"
                    , "createdDateTime"
                    , "identifierUris"
                ];
                requestConfiguration.QueryParameters.Expand = ["federatedIdentityCredentials"];

                requestConfiguration.Headers.Add("ConsistencyLevel", ["eventual"]);
            });

        // When several apps share the name, only the first one returned is used.
        var app = result?.Value?.FirstOrDefault();

        if (app == null)
            return null;

        if (addAssignedPermissions)
        {
            var assignedPermissions = await GetAssignedPermissionsAsync(app);
            return new AppRegistration(app, _tenantId, assignedPermissions);
        }
        else
        {
            return new AppRegistration(app, _tenantId);
        }
    }

    /// <summary>
    /// Lists each permission the application requests, resolved against the resource's published
    /// scopes and roles, with consent state attached. It first finds the app's own service
    /// principal by appId and returns an empty list if there is none. It then looks up each
    /// required resource's service principal by appId and branches on the type of each requested
    /// entry.
    /// </summary>
    public async Task<List<AssignedPermission>> GetAssignedPermissionsAsync(Microsoft.Graph.Models.Application application)
    {
        var result = new List<AssignedPermission>();

        // We need these two models to check if the user or application has admin consent for the API permission and have been granted/consented
        var servicePrincipals = await _graphClient.ServicePrincipals.GetAsync(requestConfig => requestConfig.QueryParameters.Filter = $"appId eq '{application.AppId}'");
        var servicePrincipal = servicePrincipals.Value.FirstOrDefault();

        // Without a service principal for the app in this tenant, no grant or role assignment can
        // exist for it.
        if (servicePrincipal == null)
            return result;

        // Retrieve information about granted permissions against API
        var appRoleAssignments = await _graphClient.ServicePrincipals[servicePrincipal.Id].AppRoleAssignments.GetAsync();

        if (application.RequiredResourceAccess == null)
            return result;

        foreach(var requiredResourceAccess in application.RequiredResourceAccess)
        {
            // Makes one Graph query per required resource; resources with no service principal in
            // this tenant are skipped.
            var resourceServicePrincipals = await _graphClient.ServicePrincipals.GetAsync(requestConfiguration =>
           requestConfiguration.QueryParameters.Filter = $"appId eq '{requiredResourceAccess.ResourceAppId}'");

            if (resourceServicePrincipals == null || resourceServicePrincipals.Value.Count == 0)
                continue;

            foreach (var resourceAccess in requiredResourceAccess.ResourceAccess)
            {
                var resourceServicePrincipal = resourceServicePrincipals.Value.FirstOrDefault();
                if (resourceServicePrincipal == null)
                    continue;

                // Lookups are keyed by permission id and fall back to empty dictionaries when the
                // resource publishes no scopes or roles.
                var scopesDict = resourceServicePrincipal.Oauth2PermissionScopes?.ToDictionary(p => p.Id, p => p) ?? [];
                var appRolesDict = resourceServicePrincipal.AppRoles?.ToDictionary(p => p.Id, p => p) ?? [];

                // "Scope" entries are delegated permissions and "Role" entries are application
                // permissions, compared case-insensitively; entries of any other type produce
                // nothing.
                if (resourceAccess.Type.Equals("Scope", StringComparison.OrdinalIgnoreCase))
                {
                    // It is not defonitive that resourceAccess.Id is the same as scope.Id
                    var scope = resourceServicePrincipal.Oauth2PermissionScopes.FirstOrDefault(a => a.Id.ToString().ToLower() == resourceAccess.Id.ToString().ToLower());

                    bool granted = false;
                    bool adminConsentRequired = false;
                    bool apiPermissionIsMissing = false;
                    string apiPermissionIsMissingMessage = null;
                    if (scope != null)
                    {
                        try
                        {
                            // A scope whose Type is "admin" needs admin consent; any other value,
                            // such as "User", leaves the flag false.
                            adminConsentRequired = scope.Type.ToLower() == "admin";

                            // Tenant-wide admin consent for delegated permissions is stored as an
                            // AllPrincipals grant whose clientId is the app's service principal.
                            // The grant is counted only if it targets this resource and its
                            // space-separated Scope list contains the permission value, so
                            // "User.Read Mail.Read" grants "Mail.Read". This query repeats for
                            // every delegated entry.
                            var grantsResult = await _graphClient.Oauth2PermissionGrants.GetAsync(requestConfiguration =>
                            {
                                requestConfiguration.QueryParameters.Filter = $"consentType eq 'AllPrincipals' and clientId eq '{servicePrincipal.Id}'";
                            });

                            // Check if the application has been granted the permission, scope.Value is the name of the permission
                            granted = grantsResult.Value.Any(a => a.ResourceId == resourceServicePrincipal.Id && a.Scope.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(scope.Value));
                        } catch (Exception ex)
                        {
                            // This can fail if the user is not able to query the other app
                            apiPermissionIsMissing = true;
                            // The failure is recorded on the entry instead of being thrown, so one
                            // unreadable resource does not abort the whole list.
                            apiPermissionIsMissingMessage = ex.Message;
                        }

                    }

                    // A delegated entry is reported only if its id exists among the resource's
                    // scopes; otherwise it is dropped, even if a grant lookup ran.
                    if (scopesDict.TryGetValue(resourceAccess.Id.Value, out var scopePermission))
                    {
                        result.Add(new AssignedPermission
                        {
                            ResourceDisplayName = resourceServicePrincipal.DisplayName,
                            PermissionType = "Delegated",
                            PermissionName = scopePermission.Value,
                            PermissionDisplayName = scopePermission.AdminConsentDisplayName,
                            PermissionDescription = scopePermission.AdminConsentDescription,
                            UserConsentDisplayName = scopePermission.UserConsentDisplayName,
                            UserConsentDescription = scopePermission.UserConsentDescription,
                            AdminConsentRequired = adminConsentRequired,
                            Granted = granted,
                            APIPermissionIsMissing = apiPermissionIsMissing,
                            APIPermissionIsMissingMessage = apiPermissionIsMissingMessage
                        });
                    }
                }
                else if (resourceAccess.Type.Equals("Role", StringComparison.OrdinalIgnoreCase))
                {
                    // Application permissions are reported only when the role id exists on the
                    // resource. They are marked as granted when the app's service principal holds
                    // an app role assignment with the same role id on this resource.
                    if(appRolesDict.TryGetValue(resourceAccess.Id.Value, out var appRolePermission))
                    {
                        bool granted = false;
                        bool adminConsentRequired = false;
                        var appRole = resourceServicePrincipal.AppRoles.FirstOrDefault(a => a.Id.ToString().ToLower() == resourceAccess.Id.ToString().ToLower());
                        if (appRole != null)
                        {
                            // Application permissions always need admin consent, so the flag is
                            // set whenever the role is found.
                            adminConsentRequired = true;
                            granted = appRoleAssignments?.Value?.Any(a => a.AppRoleId.ToString() == appRole.Id.ToString() && a.ResourceId.ToString() == resourceServicePrincipal.Id) ?? false;
                        }

                        result.Add(new AssignedPermission
                        {
                            ResourceDisplayName = resourceServicePrincipal.DisplayName,
                            PermissionType = "Application",
                            PermissionName = appRolePermission.Value,
                            PermissionDisplayName = appRolePermission.DisplayName,
                            PermissionDescription = appRolePermission.Description,
                            Granted = granted,
                            AdminConsentRequired = adminConsentRequired
                        });
                    }
                }
            }
        }

        // Entries follow the order of requiredResourceAccess, then the order of each resource's
        // requested entries.
        return result;
    }

}
