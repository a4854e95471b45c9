using Microsoft.Graph.Models;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Azure.Models.AppRegistrations
{
    /// <summary>
    /// Represents an Azure AD application (App registration) with its metadata and assigned permissions.
    /// </summary>
    public class AppRegistration : AzureResource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppRegistration"/> class from a Microsoft Graph Application object.
        /// </summary>
        /// <param name="a">The Microsoft Graph Application object.</param>
        /// <param name="tenantId">The tenant ID that the application belongs to.</param>
        public AppRegistration(Application a, string tenantId)
        {
            // Id is the directory object ID of the application, distinct from AppId; the two are
            // kept separately and must not be swapped when looking the registration up.
            Id = a.Id;
            // Display name and client ID are combined so that registrations sharing a display name
            // still get distinct names, e.g. "Portal [1111...]" and "Portal [2222...]".
            Name = $"{a.DisplayName} [{a.AppId}]";
            // Kind is a fixed literal here, so every instance built from a Graph Application
            // reports the same kind regardless of the source data.
            Kind = "AppRegistration";
            TenantId = tenantId;
            AppId = a.AppId;
            ServiceManagementReference = a.ServiceManagementReference;
            Notes = a.Notes;
            PublisherDomain = a.PublisherDomain;
            // AppRoles is read without a null check, so a Graph object fetched without this
            // property selected throws here rather than producing an empty list.
            AppRoles = a.AppRoles.Select(r => new Models.AppRegistrations.AppRole()
            {
                AllowedMemberTypes = r.AllowedMemberTypes,
                Description = r.Description,
                DisplayName = r.DisplayName,
                Id = r.Id,
                IsEnabled = r.IsEnabled,
                Origin = r.Origin,
                Value = r.Value
            }).ToList();

            // Only the resource app ID is carried over at this stage; the per-permission details
            // are filled in solely by the overload that receives an assigned-permission list,
            // which replaces this list entirely.
            AssignedPermissions = a.RequiredResourceAccess.Select(r => new Models.AppRegistrations.AssignedPermission
            {
                ResourceAppId = r.ResourceAppId,
            }).ToList();

            // VerifiedPublisher is dereferenced unconditionally, so the source must always carry a
            // (possibly empty) verified publisher object or construction fails.
            VerifiedPublisher = new Models.AppRegistrations.VerifiedPublisher()
            {
                VerifiedPublisherId = a.VerifiedPublisher.VerifiedPublisherId,
                AddedDateTime = a.VerifiedPublisher.AddedDateTime,
                DisplayName = a.VerifiedPublisher.DisplayName,
                OdataType = a.VerifiedPublisher.OdataType
            };

            // Info and its BackingStore are dereferenced without null checks; the source
            // application must have both populated.
            Info = new Models.AppRegistrations.Info
            {
                AdditionalData = new Models.AppRegistrations.AdditionalData(),
                BackingStore = new Models.AppRegistrations.BackingStore
                {
                    InitializationCompleted = a.Info.BackingStore.InitializationCompleted,
                    ReturnOnlyChangedValues = a.Info.BackingStore.ReturnOnlyChangedValues
                },
                LogoUrl = a.Info.LogoUrl,
                MarketingUrl = a.Info.MarketingUrl,
                OdataType = a.Info.OdataType,
                PrivacyStatementUrl = a.Info.PrivacyStatementUrl,
                SupportUrl = a.Info.SupportUrl,
                TermsOfServiceUrl = a.Info.TermsOfServiceUrl
            };

            // Web, its BackingStore, ImplicitGrantSettings and RedirectUriSettings are all
            // dereferenced directly, so any of them being null on the source aborts the whole
            // constructor.
            Web = new Models.AppRegistrations.Web
            {
                AdditionalData = new Models.AppRegistrations.AdditionalData(),
                BackingStore = new Models.AppRegistrations.BackingStore
                {
                    InitializationCompleted = a.Web.BackingStore.InitializationCompleted,
                    ReturnOnlyChangedValues = a.Web.BackingStore.ReturnOnlyChangedValues
                },
                HomePageUrl = a.Web.HomePageUrl,
                ImplicitGrantSettings = new Models.AppRegistrations.ImplicitGrantSettings
                {
                    AdditionalData = new Models.AppRegistrations.AdditionalData(),
                    BackingStore = new Models.AppRegistrations.BackingStore
                    {
                        InitializationCompleted = a.Web.ImplicitGrantSettings.BackingStore.InitializationCompleted,
                        ReturnOnlyChangedValues = a.Web.ImplicitGrantSettings.BackingStore.ReturnOnlyChangedValues
                    },
                    EnableAccessTokenIssuance = a.Web.ImplicitGrantSettings.EnableAccessTokenIssuance,
                    EnableIdTokenIssuance = a.Web.ImplicitGrantSettings.EnableIdTokenIssuance,
                    OdataType = a.Web.ImplicitGrantSettings.OdataType
                },
                LogoutUrl = a.Web.LogoutUrl,
                OdataType = a.Web.OdataType,
                RedirectUris = a.Web.RedirectUris,
                RedirectUriSettings = a.Web.RedirectUriSettings.Select(r => new Models.AppRegistrations.RedirectUriSettings()
                {
                    AdditionalData = new Models.AppRegistrations.AdditionalData(),
                    BackingStore = new Models.AppRegistrations.BackingStore()
                    {
                        InitializationCompleted = r.BackingStore.InitializationCompleted,
                        ReturnOnlyChangedValues = r.BackingStore.ReturnOnlyChangedValues
                    },
                    Index = r.Index,
                    OdataType = r.OdataType,
                    Uri = r.Uri
                }).ToList()
            };

            // The BackingStore values copied here come from the application object itself, not
            // from a.Api, unlike the other nested objects, which read their own backing store.
            Api = new Models.AppRegistrations.Api
            {
                AcceptMappedClaims = a.Api.AcceptMappedClaims,
                AdditionalData = new Models.AppRegistrations.AdditionalData(),
                BackingStore = new Models.AppRegistrations.BackingStore
                {
                    InitializationCompleted = a.BackingStore.InitializationCompleted,
                    ReturnOnlyChangedValues = a.BackingStore.ReturnOnlyChangedValues
                },
                KnownClientApplications = a.Api.KnownClientApplications?.Cast<object>().ToList() ?? new List<object>(),
                OdataType = a.Api.OdataType,
                RequestedAccessTokenVersion = a.Api.RequestedAccessTokenVersion
            };

            // The list is created before the null check so the property is an empty list, never
            // null, when the source has no federated credentials.
            FederatedIdentityCredentials = new List<FederatedIdentityCredential>();

            // Unlike AppRoles and RequiredResourceAccess, this collection is guarded, so a missing
            // value yields an empty list instead of an exception.
            if (a.FederatedIdentityCredentials != null)
            {
                foreach (var p in a.FederatedIdentityCredentials)
                {
                    FederatedIdentityCredentials.Add(new FederatedIdentityCredential()
                    {
                        Description = p.Description,
                        Issuer = p.Issuer,
                        Name = p.Name,
                        Subject = p.Subject
                    });
                }
            }

            // Api must already be assigned before this point because the scopes are attached to
            // the new Api instance rather than set in its initializer.
            Api.Oauth2PermissionScopes = new List<Models.AppRegistrations.Oauth2PermissionScope>();

            // Oauth2PermissionScopes is iterated without a null check, so the source Api must
            // provide at least an empty collection.
            foreach (var s in a.Api.Oauth2PermissionScopes)
            {
                Api.Oauth2PermissionScopes.Add(new Oauth2PermissionScope
                {
                    AdditionalData = new Models.AppRegistrations.AdditionalData(),
                    AdminConsentDescription = s.AdminConsentDescription,
                    AdminConsentDisplayName = s.AdminConsentDisplayName,
                    BackingStore = new BackingStore()
                    {
                        InitializationCompleted = s.BackingStore.InitializationCompleted,
                        ReturnOnlyChangedValues = s.BackingStore.ReturnOnlyChangedValues
                    },
                    Id = s.Id,
                    IsEnabled = s.IsEnabled,
                    OdataType = s.OdataType,
                    Origin = s.Origin,
                    Type = s.Type,
                    UserConsentDescription = s.UserConsentDescription,
                    UserConsentDisplayName = s.UserConsentDisplayName,
                    Value = s.Value
                });
            }

            // Both a null and an empty source collection fall through to the empty list, so
            // PreAuthorizedApplications is never null after construction.
            if (a.Api.PreAuthorizedApplications != null && a.Api.PreAuthorizedApplications.Count > 0)
            {
                // Each entry gets a fresh empty dictionary for AdditionalData; any additional data
                // on the source entry is not copied.
                Api.PreAuthorizedApplications = a.Api.PreAuthorizedApplications.Select(p => new Models.AppRegistrations.PreAuthorizedApplication()
                {
                    AdditionalData = new Dictionary<string, object>(),
                    AppId = p.AppId,
                    BackingStore = new BackingStore()
                    {
                        InitializationCompleted = p.BackingStore.InitializationCompleted,
                        ReturnOnlyChangedValues = p.BackingStore.ReturnOnlyChangedValues
                    },
                    DelegatedPermissionIds = p.DelegatedPermissionIds,
                    OdataType = p.OdataType
                }).ToList();
            }
            else
            {
                // An empty list keeps consumers from having to distinguish a missing collection
                // from one with no entries.
                Api.PreAuthorizedApplications = new List<Models.AppRegistrations.PreAuthorizedApplication>();
            }

            SignInAudience = a.SignInAudience;
            // CreatedDateTime stays null when the source omits it, since the property is nullable.
            CreatedDateTime = a.CreatedDateTime;

            // Only the first identifier URI is kept; further URIs are dropped, and a null or empty
            // collection gives null.
            IdentifierUri = a.IdentifierUris?.FirstOrDefault();

            // Initialize Properties to hold additional properties
            Properties = new AppRegistrationProperties();

            // Add password credentials (Client Secrets)
            if (a.PasswordCredentials != null && a.PasswordCredentials.Count > 0)
            {
                // Each Graph password credential is wrapped individually, carrying only its
                // metadata such as hint, key ID and validity window.
                Properties.PasswordCredentials = a.PasswordCredentials.Select(p => new AppRegistrationPasswordCredential(p)).ToList();
            }
            else
            {
                // An empty list is used for no secrets so serialization always emits an array for
                // passwordCredentials.
                Properties.PasswordCredentials = new List<AppRegistrationPasswordCredential>();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppRegistration"/> class from a Microsoft Graph Application object with assigned permissions.
        /// </summary>
        /// <param name="application">The Microsoft Graph Application object.</param>
        /// <param name="tenantId">The tenant ID that the application belongs to.</param>
        /// <param name="assignedPermissions">The list of assigned permissions for the application.</param>
        public AppRegistration(Application application, string tenantId, List<AssignedPermission> assignedPermissions) : this(application, tenantId)
        {
            // A null or empty list leaves the AssignedPermissions built by the base constructor in
            // place, each holding only ResourceAppId.
            if (assignedPermissions != null && assignedPermissions.Count > 0)
            {
                // This replaces the list built from RequiredResourceAccess; ResourceAppId is
                // copied from the input along with the permission details.
                AssignedPermissions = assignedPermissions.Select(ap => new Models.AppRegistrations.AssignedPermission
                {
                    ResourceAppId = ap.ResourceAppId,
                    PermissionDescription = ap.PermissionDescription,
                    PermissionDisplayName = ap.PermissionDisplayName,
                    PermissionName = ap.PermissionName,
                    PermissionType = ap.PermissionType,
                    ResourceDisplayName = ap.ResourceDisplayName,
                    Granted = ap.Granted,
                    AdminConsentRequired = ap.AdminConsentRequired,
                    UserConsentDescription = ap.UserConsentDescription,
                    UserConsentDisplayName = ap.UserConsentDisplayName,
                    APIPermissionIsMissing = ap.APIPermissionIsMissing,
                    APIPermissionIsMissingMessage = ap.APIPermissionIsMissingMessage
                }).ToList();
            }
        }

        /// <summary>
        /// Gets the tenant ID.
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId { get; internal set; }

        /// <summary>
        /// Gets the app roles defined for this application.
        /// </summary>
        [JsonProperty("appRoles")]
        public List<Models.AppRegistrations.AppRole> AppRoles { get; internal set; }

        /// <summary>
        /// Gets the permissions assigned to this application.
        /// </summary>
        [JsonProperty("assignedPermissions")]
        public List<Models.AppRegistrations.AssignedPermission> AssignedPermissions { get; internal set; }

        /// <summary>
        /// Gets the application ID (client ID).
        /// </summary>
        [JsonProperty("appId")]
        public string AppId { get; internal set; }

        /// <summary>
        /// Gets the service management reference.
        /// </summary>
        [JsonProperty("serviceManagementReference")]
        public string ServiceManagementReference { get; internal set; }

        /// <summary>
        /// Gets the application notes.
        /// </summary>
        [JsonProperty("notes")]
        public string Notes { get; internal set; }

        /// <summary>
        /// Gets the publisher domain.
        /// </summary>
        [JsonProperty("publisherDomain")]
        public string PublisherDomain { get; internal set; }

        /// <summary>
        /// Gets the verified publisher information.
        /// </summary>
        [JsonProperty("verifiedPublisher")]
        public VerifiedPublisher VerifiedPublisher { get; internal set; }

        /// <summary>
        /// Gets the federated identity credentials configured for the application.
        /// </summary>
        [JsonProperty("federatedIdentityCredentials")]
        public List<Models.AppRegistrations.FederatedIdentityCredential> FederatedIdentityCredentials { get; internal set; }

        /// <summary>
        /// Gets the API configuration for the application.
        /// </summary>
        public Api Api { get; internal set; }

        /// <summary>
        /// Gets the application properties including password credentials.
        /// </summary>
        [JsonProperty("properties")]
        public AppRegistrationProperties Properties { get; internal set; }

        /// <summary>
        /// Gets the application branding and contact information.
        /// </summary>
        [JsonProperty("info")]
        public Models.AppRegistrations.Info Info { get; internal set; }

        /// <summary>
        /// Gets the web application settings including redirect URIs.
        /// </summary>
        [JsonProperty("web")]
        public Web Web { get; internal set; }

        /// <summary>
        /// Gets the sign-in audience that this application supports ('AzureADMyOrg', etc.).
        /// </summary>
        [JsonProperty("signInAudience")]
        public string SignInAudience { get; internal set; }

        /// <summary>
        /// Gets the date and time when the application was created.
        /// </summary>
        [JsonProperty("createdDateTime")]
        public DateTimeOffset? CreatedDateTime { get; internal set; }

        /// <summary>
        /// Gets the identifier URI (Application ID URI) of the application.
        /// </summary>
        [JsonProperty("identifierUri")]
        public string IdentifierUri { get; internal set; }

        /// <summary>
        /// Gets or sets the owners of the application.
        /// </summary>
        [JsonProperty("owners")]
        public List<Owner> Owners { get; set; }
    }

    /// <summary>
    /// Represents a federated identity credential configuration for an application.
    /// </summary>
    public class FederatedIdentityCredential
    {
        /// <summary>
        /// Gets the name of the federated identity credential.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the description of the federated identity credential.
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Gets the subject that the federated identity credential applies to.
        /// </summary>
        public string Subject { get; internal set; }

        /// <summary>
        /// Gets the issuer of the federated identity credential.
        /// </summary>
        public string Issuer { get; internal set; }
    }

    /// <summary>
    /// Represents the API configuration for an application, including permissions and pre-authorized applications.
    /// </summary>
    public class Api
    {
        /// <summary>
        /// Gets or sets the pre-authorized applications for this API.
        /// </summary>
        [JsonProperty("preAuthorizedApplications")]
        public List<PreAuthorizedApplication> PreAuthorizedApplications;

        /// <summary>
        /// Gets whether the API accepts mapped claims.
        /// </summary>
        public object AcceptMappedClaims { get; internal set; }

        /// <summary>
        /// Gets additional data for the API.
        /// </summary>
        public AdditionalData AdditionalData { get; internal set; }

        /// <summary>
        /// Gets the backing store configuration for the API.
        /// </summary>
        public BackingStore BackingStore { get; internal set; }

        /// <summary>
        /// Gets the known client applications for this API.
        /// </summary>
        public List<object> KnownClientApplications { get; internal set; }

        /// <summary>
        /// Gets the OAuth2 permission scopes defined by this API.
        /// </summary>
        public List<Oauth2PermissionScope> Oauth2PermissionScopes { get; internal set; }

        /// <summary>
        /// Gets the OData type information.
        /// </summary>
        public object OdataType { get; internal set; }

        /// <summary>
        /// Gets the requested access token version ('1.0' or '2.0').
        /// </summary>
        public object RequestedAccessTokenVersion { get; internal set; }
    }

    /// <summary>
    /// Represents an application role defined for an application.
    /// </summary>
    public class AppRole
    {
        /// <summary>
        /// Gets the allowed member types that can be assigned this role ('User', 'Application', or both).
        /// </summary>
        public List<string> AllowedMemberTypes { get; internal set; }

        /// <summary>
        /// Gets the description of what the app role is used for.
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Gets the display name for the app role.
        /// </summary>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets the unique identifier for the app role.
        /// </summary>
        public Guid? Id { get; internal set; }

        /// <summary>
        /// Gets whether the app role is enabled.
        /// </summary>
        public bool? IsEnabled { get; internal set; }

        /// <summary>
        /// Gets the origin of the app role.
        /// </summary>
        public string Origin { get; internal set; }

        /// <summary>
        /// Gets the value representing the app role.
        /// </summary>
        public string Value { get; internal set; }
    }

    /// <summary>
    /// Represents the backing store configuration for SDK-created instances.
    /// </summary>
    public class BackingStore
    {
        /// <summary>
        /// Gets whether only changed values should be returned.
        /// </summary>
        public bool ReturnOnlyChangedValues { get; internal set; }

        /// <summary>
        /// Gets whether initialization is completed.
        /// </summary>
        public bool InitializationCompleted { get; internal set; }
    }

    /// <summary>
    /// Represents additional data for API responses.
    /// </summary>
    public class AdditionalData
    {
    }

    /// <summary>
    /// Represents an OAuth2 permission scope defined by an API.
    /// </summary>
    public class Oauth2PermissionScope
    {
        /// <summary>
        /// Gets additional data for the permission scope.
        /// </summary>
        public AdditionalData AdditionalData { get; internal set; }

        /// <summary>
        /// Gets the description of the admin consent for this scope.
        /// </summary>
        public string AdminConsentDescription { get; internal set; }

        /// <summary>
        /// Gets the display name for the admin consent.
        /// </summary>
        public string AdminConsentDisplayName { get; internal set; }

        /// <summary>
        /// Gets the backing store configuration for the permission scope.
        /// </summary>
        public BackingStore BackingStore { get; internal set; }

        /// <summary>
        /// Gets the unique identifier for the permission scope.
        /// </summary>
        public Guid? Id { get; internal set; }

        /// <summary>
        /// Gets whether the permission scope is enabled.
        /// </summary>
        public bool? IsEnabled { get; internal set; }

        /// <summary>
        /// Gets the OData type information.
        /// </summary>
        public object OdataType { get; internal set; }

        /// <summary>
        /// Gets the origin of the permission scope.
        /// </summary>
        public object Origin { get; internal set; }

        /// <summary>
        /// Gets the type of consent required ('User' or 'Admin').
        /// </summary>
        public string Type { get; internal set; }

        /// <summary>
        /// Gets the user consent description.
        /// </summary>
        public string UserConsentDescription { get; internal set; }

        /// <summary>
        /// Gets the user consent display name.
        /// </summary>
        public string UserConsentDisplayName { get; internal set; }

        /// <summary>
        /// Gets the value of the permission scope (e.g., 'user_impersonation').
        /// </summary>
        public string Value { get; internal set; }
    }

    /// <summary>
    /// Represents a pre-authorized application configured for an API.
    /// </summary>
    public class PreAuthorizedApplication
    {
        /// <summary>
        /// Gets additional data associated with the pre-authorized application.
        /// </summary>
        public Dictionary<string, object> AdditionalData { get; internal set; }

        /// <summary>
        /// Gets the app ID of the pre-authorized application.
        /// </summary>
        public string AppId { get; internal set; }

        /// <summary>
        /// Gets the backing store configuration.
        /// </summary>
        public BackingStore BackingStore { get; internal set; }

        /// <summary>
        /// Gets the list of delegated permission IDs that the pre-authorized application has access to.
        /// </summary>
        public List<string> DelegatedPermissionIds { get; internal set; }

        /// <summary>
        /// Gets the OData type information.
        /// </summary>
        public string OdataType { get; internal set; }
    }

    /// <summary>
    /// Represents environment-specific configuration.
    /// </summary>
    public class EnvironmentDto
    {
    }

    /// <summary>
    /// Represents branding and contact information for an application.
    /// </summary>
    public class Info
    {
        /// <summary>
        /// Gets additional data for the info object.
        /// </summary>
        public AdditionalData AdditionalData { get; internal set; }

        /// <summary>
        /// Gets the backing store configuration.
        /// </summary>
        public BackingStore BackingStore { get; internal set; }

        /// <summary>
        /// Gets the URL to the application's logo.
        /// </summary>
        public string LogoUrl { get; internal set; }

        /// <summary>
        /// Gets the URL to the application's marketing page.
        /// </summary>
        public string MarketingUrl { get; internal set; }

        /// <summary>
        /// Gets the OData type information.
        /// </summary>
        public string OdataType { get; internal set; }

        /// <summary>
        /// Gets the URL to the application's privacy statement.
        /// </summary>
        public string PrivacyStatementUrl { get; internal set; }

        /// <summary>
        /// Gets the URL to the application's support page.
        /// </summary>
        public string SupportUrl { get; internal set; }

        /// <summary>
        /// Gets the URL to the application's terms of service.
        /// </summary>
        public string TermsOfServiceUrl { get; internal set; }
    }

    /// <summary>
    /// Represents web-specific settings for an application.
    /// </summary>
    public class Web
    {
        /// <summary>
        /// Gets additional data for the web object.
        /// </summary>
        public AdditionalData AdditionalData { get; internal set; }

        /// <summary>
        /// Gets the backing store configuration.
        /// </summary>
        public BackingStore BackingStore { get; internal set; }

        /// <summary>
        /// Gets the home page URL of the application.
        /// </summary>
        public string HomePageUrl { get; internal set; }

        /// <summary>
        /// Gets the implicit grant settings for the application.
        /// </summary>
        public ImplicitGrantSettings ImplicitGrantSettings { get; internal set; }

        /// <summary>
        /// Gets the logout URL of the application.
        /// </summary>
        public string LogoutUrl { get; internal set; }

        /// <summary>
        /// Gets the OData type information.
        /// </summary>
        public string OdataType { get; internal set; }

        /// <summary>
        /// Gets the simple URIs that can be used to construct a redirect URI.
        /// </summary>
        public List<string> RedirectUris { get; internal set; }

        /// <summary>
        /// Gets the URLs where user tokens are sent for sign-in, with additional properties.
        /// </summary>
        public List<RedirectUriSettings> RedirectUriSettings { get; internal set; }
    }

    /// <summary>
    /// Represents implicit grant flow settings for an application.
    /// </summary>
    public class ImplicitGrantSettings
    {
        /// <summary>
        /// Gets additional data for the implicit grant settings.
        /// </summary>
        public AdditionalData AdditionalData { get; internal set; }

        /// <summary>
        /// Gets the backing store configuration.
        /// </summary>
        public BackingStore BackingStore { get; internal set; }

        /// <summary>
        /// Gets whether the application can request an access token using the OAuth 2.0 implicit flow.
        /// </summary>
        public bool? EnableAccessTokenIssuance { get; internal set; }

        /// <summary>
        /// Gets whether the application can request an ID token using the OAuth 2.0 implicit flow.
        /// </summary>
        public bool? EnableIdTokenIssuance { get; internal set; }

        /// <summary>
        /// Gets the OData type information.
        /// </summary>
        public string OdataType { get; internal set; }
    }

    /// <summary>
    /// Represents settings for a specific redirect URI.
    /// </summary>
    public class RedirectUriSettings
    {
        /// <summary>
        /// Gets the index of redirect URI when there are multiple URIs.
        /// </summary>
        public int? Index { get; internal set; }

        /// <summary>
        /// Gets additional data for the redirect URI.
        /// </summary>
        public AdditionalData AdditionalData { get; internal set; }

        /// <summary>
        /// Gets the backing store configuration.
        /// </summary>
        public BackingStore BackingStore { get; internal set; }

        /// <summary>
        /// Gets the URI (OAuth 2.0 redirect URI).
        /// </summary>
        public string Uri { get; internal set; }

        /// <summary>
        /// Gets the OData type information.
        /// </summary>
        public string OdataType { get; internal set; }
    }

    /// <summary>
    /// Represents a verified publisher for an application.
    /// </summary>
    public class VerifiedPublisher
    {
        /// <summary>
        /// Gets the verified publisher ID.
        /// </summary>
        public string VerifiedPublisherId { get; internal set; }

        /// <summary>
        /// Gets the date and time when the publisher was verified.
        /// </summary>
        public DateTimeOffset? AddedDateTime { get; internal set; }

        /// <summary>
        /// Gets additional data for the verified publisher.
        /// </summary>
        public AdditionalData AdditionalData { get; internal set; }

        /// <summary>
        /// Gets the backing store configuration.
        /// </summary>
        public BackingStore BackingStore { get; internal set; }

        /// <summary>
        /// Gets the display name of the verified publisher.
        /// </summary>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets the OData type information.
        /// </summary>
        public string OdataType { get; internal set; }
    }

    /// <summary>
    /// Represents a permission assigned to an application.
    /// </summary>
    public class AssignedPermission
    {
        /// <summary>
        /// Gets or sets the display name of the resource (e.g., 'Microsoft Graph').
        /// </summary>
        public string ResourceDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the type of permission ('Scope' or 'Role').
        /// </summary>
        public string PermissionType { get; set; }

        /// <summary>
        /// Gets or sets the permission name/value (e.g., 'User.Read').
        /// </summary>
        public string PermissionName { get; set; }

        /// <summary>
        /// Gets or sets the friendly display name of the permission.
        /// </summary>
        public string PermissionDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the detailed description of the permission.
        /// </summary>
        public string PermissionDescription { get; set; }

        /// <summary>
        /// Gets the app ID of the resource that owns the permission.
        /// </summary>
        public string ResourceAppId { get; internal set; }

        /// <summary>
        /// Gets whether the permission has been granted/consented.
        /// </summary>
        public bool Granted { get; internal set; }

        /// <summary>
        /// Gets the user consent display name for delegated permissions.
        /// </summary>
        public string UserConsentDisplayName { get; internal set; }

        /// <summary>
        /// Gets the user consent description for delegated permissions.
        /// </summary>
        public string UserConsentDescription { get; internal set; }

        /// <summary>
        /// Gets whether admin consent is required for this permission.
        /// </summary>
        public bool AdminConsentRequired { get; internal set; }

        /// <summary>
        /// Gets whether the API is not subscribed to so this permission is missing.
        /// </summary>
        public bool APIPermissionIsMissing { get; internal set; }

        /// <summary>
        /// Gets the message explaining why the API permission is missing.
        /// </summary>
        public string APIPermissionIsMissingMessage { get; internal set; }
    }

    /// <summary>
    /// Represents an owner of an application.
    /// </summary>
    public class Owner
    {
        /// <summary>
        /// Gets or sets the unique identifier of the owner.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the type of the user object ('user', 'group', etc.).
        /// </summary>
        public string OwnerType { get; set; }

        /// <summary>
        /// Gets or sets the display name of the owner.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the email address of the owner.
        /// </summary>
        public string Mail { get; set; }

        /// <summary>
        /// Gets or sets the user's user principal name (UPN).
        /// </summary>
        public string UserPrincipalName { get; set; }

        /// <summary>
        /// Gets or sets the user's type (e.g., Member, Guest, etc).
        /// </summary>
        public string UserType { get; set; }

        /// <summary>
        /// Gets or sets the user object creation date.
        /// </summary>
        public DateTimeOffset? Created { get; set; }

        /// <summary>
        /// Gets or sets the user's job title.
        /// </summary>
        public string JobTitle { get; set; }

        /// <summary>
        /// Gets or sets the user's surname.
        /// </summary>
        public string Surname { get; set; }

        /// <summary>
        /// Gets or sets the user's given name (first name).
        /// </summary>
        public string GivenName { get; set; }

        /// <summary>
        /// Gets or sets the user's mobile phone number.
        /// </summary>
        public string MobilePhone { get; set; }

        /// <summary>
        /// Gets or sets the user's office location.
        /// </summary>
        public string OfficeLocation { get; set; }
    }

    /// <summary>
    /// Represents the list of certificates (key credentials) for an application.
    /// </summary>
    public class AppRegistrationCertificateList
    {
        /// <summary>
        /// Gets or sets the application Object ID.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the collection of certificates.
        /// </summary>
        public List<Microsoft.Graph.Models.KeyCredential> KeyCredentials { get; set; }
    }

    /// <summary>
    /// Represents properties of an application registration.
    /// </summary>
    public class AppRegistrationProperties
    {
        /// <summary>
        /// Gets or sets the password credentials (Client Secrets) for the application.
        /// </summary>
        [JsonProperty("passwordCredentials")]
        public List<AppRegistrationPasswordCredential> PasswordCredentials { get; set; }
    }

    /// <summary>
    /// Represents a password credential (Client Secret) for an application.
    /// </summary>
    public class AppRegistrationPasswordCredential
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppRegistrationPasswordCredential"/> class from a Microsoft Graph PasswordCredential object.
        /// </summary>
        /// <param name="p">The Microsoft Graph PasswordCredential object.</param>
        public AppRegistrationPasswordCredential(PasswordCredential p)
        {
            // Only descriptive metadata is copied; the secret text of the Graph credential is not
            // carried into this model.
            DisplayName = p.DisplayName;
            EndDateTime = p.EndDateTime;
            StartDateTime = p.StartDateTime;
            KeyId = p.KeyId;
            Hint = p.Hint;
        }

        /// <summary>
        /// Gets or sets a hint for the credential.
        /// </summary>
        public string Hint { get; set; }

        /// <summary>
        /// Gets or sets the display name for the credential.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the end date and time for the credential.
        /// </summary>
        public DateTimeOffset? EndDateTime { get; set; }

        /// <summary>
        /// Gets or sets the start date and time for the credential.
        /// </summary>
        public DateTimeOffset? StartDateTime { get; set; }

        /// <summary>
        /// Gets or sets the unique key identifier for the credential.
        /// </summary>
        public Guid? KeyId { get; set; }
    }
}
