using Gallerel.Agent.Azure.Settings.AppRegistration;

using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring.Models
{
    /// <summary>
    /// Represents collected Azure App Registration information to process.
    /// </summary>
    public class AppRegistrationMonitoringUnionType
    {
        /// <summary>
        /// Indicates that the Configured Subscription(s) Initial Monitoring Check are complete.
        /// </summary>
        public bool InitialCollectionComplete { get; set; } = false;

        /// <summary>
        /// Indicates that the system resource should be deleted.
        /// </summary>
        public bool Delete { get; set; } = false;

        /// <summary>
        /// Indicates that the subscriptions could not be fetched due to insufficient privileges.
        /// </summary>
        public bool InsufficientPrivileges { get; set; } = false;

        /// <summary>
        /// Resource name is <see cref="AppRegistrationData.DisplayName"/> [<see cref="AppRegistrationData.ApplicationId"/>]
        /// </summary>
        public List<AppRegistrationData> AppRegistrations { get; set; } = [];

        /// <summary>
        /// Contains the name of the subscriptions (if needed used when to delete System resources)
        /// </summary>
        public string? SubscriptionDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the configuration for App Registration monitoring including expiry thresholds.
        /// </summary>
        public AppRegistrationConfiguration? Configuration { get; set; }
    }

    /// <summary>
    /// Represents an Azure App Registration with its metadata, credentials, permissions, and configuration.
    /// </summary>
    public class AppRegistrationData
    {
        /// <summary>
        /// Gets or sets the display name of the app registration.
        /// </summary>
        public required string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the application (client) ID of the app registration.
        /// </summary>
        public required string ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the unique object ID of the app registration.
        /// </summary>
        public required string ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the tenant ID where the app registration resides.
        /// </summary>
        public string? TenantId { get; set; }

        /// <summary>
        /// Gets or sets the display name of the subscription where configuration is stored.
        /// </summary>
        public string? SubscriptionDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the sign-in audience setting (e.g., "AzureADMyOrg", "AzureADMultipleOrgs").
        /// </summary>
        public string? SignInAudience { get; set; }

        /// <summary>
        /// Gets or sets the identifier URI (App ID URI) of the app registration.
        /// </summary>
        public string? IdentifierUri { get; set; }

        /// <summary>
        /// Gets or sets the homepage URL of the app registration.
        /// </summary>
        public string? Homepage { get; set; }

        /// <summary>
        /// Gets or sets the publisher domain of the app registration.
        /// </summary>
        public string? PublisherDomain { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the app registration is disabled.
        /// </summary>
        public bool? Disabled { get; set; }

        /// <summary>
        /// Gets or sets the creation date of the app registration.
        /// </summary>
        public DateTimeOffset? CreatedDateTime { get; set; }

        /// <summary>
        /// Gets or sets the password credentials (client secrets) for the app registration.
        /// </summary>
        public List<AppRegistrationCredentialData> PasswordCredentials { get; set; } = [];

        /// <summary>
        /// Gets or sets the key credentials (certificates) for the app registration.
        /// </summary>
        public List<AppRegistrationCredentialData> KeyCredentials { get; set; } = [];

        /// <summary>
        /// Gets or sets the federated identity credentials for the app registration.
        /// </summary>
        public List<FederatedIdentityCredentialData> FederatedIdentityCredentials { get; set; } = [];

        /// <summary>
        /// Gets or sets the OAuth2 permission scopes defined by the app registration.
        /// </summary>
        public List<OAuth2PermissionScopeData> OAuth2PermissionScopes { get; set; } = [];

        /// <summary>
        /// Gets or sets the assigned API permissions for the app registration.
        /// </summary>
        public List<AssignedPermissionData> AssignedPermissions { get; set; } = [];
    }

    /// <summary>
    /// Represents an Azure App Registration password credential (client secret) or certificate credential.
    /// </summary>
    public class AppRegistrationCredentialData
    {
        /// <summary>
        /// Gets or sets the unique key ID of the credential.
        /// </summary>
        public required string KeyId { get; set; }

        /// <summary>
        /// Gets or sets the display name of the credential.
        /// </summary>
        public string? DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the type of the credential (e.g., "Password", "Asymmetric").
        /// </summary>
        public string? CredentialType { get; set; }

        /// <summary>
        /// Gets or sets the start date/time of the credential validity.
        /// </summary>
        public DateTimeOffset? StartDateTime { get; set; }

        /// <summary>
        /// Gets or sets the end date/time of the credential expiry.
        /// </summary>
        public DateTimeOffset? EndDateTime { get; set; }

        /// <summary>
        /// Gets or sets the custom key identifier (thumbprint for certificates).
        /// </summary>
        public string? CustomKeyIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the hint (first 3 characters of the secret value).
        /// </summary>
        public string? Hint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this credential is flagged for deletion.
        /// </summary>
        public bool Delete { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to exclude this certificate credential from expiry threshold checks.
        /// </summary>
        public bool ExcludedFromExpiryMonitoring { get; set; }
    }

    /// <summary>
    /// Represents a federated identity credential for workload identity federation.
    /// </summary>
    public class FederatedIdentityCredentialData
    {
        /// <summary>
        /// Gets or sets the name of the federated credential.
        /// </summary>
        public required string Name { get; set; }

        /// <summary>
        /// Gets or sets the issuer (identity provider) of the federated credential.
        /// </summary>
        public string? Issuer { get; set; }

        /// <summary>
        /// Gets or sets the subject identifier of the federated credential.
        /// </summary>
        public string? Subject { get; set; }

        /// <summary>
        /// Gets or sets the audiences for the federated credential.
        /// </summary>
        public List<string> Audiences { get; set; } = [];

        /// <summary>
        /// Gets or sets the description of the federated credential.
        /// </summary>
        public string? Description { get; set; }
    }

    /// <summary>
    /// Represents an OAuth2 permission scope exposed by an app registration.
    /// </summary>
    public class OAuth2PermissionScopeData
    {
        /// <summary>
        /// Gets or sets the unique identifier of the permission scope.
        /// </summary>
        public required Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the value of the permission scope (e.g., "user_impersonation").
        /// </summary>
        public required string Value { get; set; }

        /// <summary>
        /// Gets or sets the admin consent display name.
        /// </summary>
        public string? AdminConsentDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the admin consent description.
        /// </summary>
        public string? AdminConsentDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the permission scope is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the type of the permission scope (e.g., "User", "Admin").
        /// </summary>
        public string? Type { get; set; }
    }

    /// <summary>
    /// Represents an assigned API permission for an app registration.
    /// </summary>
    public class AssignedPermissionData
    {
        /// <summary>
        /// Gets or sets the resource application ID that the permission is for.
        /// </summary>
        public required string ResourceAppId { get; set; }

        /// <summary>
        /// Gets or sets the permission ID (role or scope ID).
        /// </summary>
        public required Guid PermissionId { get; set; }

        /// <summary>
        /// Gets or sets the type of permission (e.g., "Scope" for delegated, "Role" for application).
        /// </summary>
        public required string PermissionType { get; set; }
    }
}
