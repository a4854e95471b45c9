// Stand-in for Aspire.Hosting.Keycloak: Keycloak as a container (http 8080, management 9000) with a bootstrap admin and realm import.
using Aspire.Hosting.ApplicationModel;

namespace Aspire.Hosting.ApplicationModel
{
    public sealed class KeycloakResource(string name, ParameterResource? admin, ParameterResource adminPassword)
        : ContainerResource(name), IResourceWithServiceDiscovery
    {
        public ParameterResource? AdminUserNameParameter { get; } = admin;
        public ParameterResource AdminPasswordParameter { get; } = adminPassword;
    }
}

namespace Aspire.Hosting
{
    public static class KeycloakResourceBuilderExtensions
    {
        private const int HttpTargetPort = 8080;
        private const int ManagementTargetPort = 9000;
        private const string RealmImportDirectory = "/opt/keycloak/data/import";

        public static IResourceBuilder<KeycloakResource> AddKeycloak(this IDistributedApplicationBuilder builder, string name, int? port = null,
            IResourceBuilder<ParameterResource>? adminUsername = null, IResourceBuilder<ParameterResource>? adminPassword = null)
        {
            ArgumentNullException.ThrowIfNull(builder);
            var password = adminPassword?.Resource ?? ParameterResourceBuilderExtensions.CreateDefaultPasswordParameter(builder, $"{name}-password");
            var keycloak = new KeycloakResource(name, adminUsername?.Resource, password);
            // No image tag is set here, unlike the Aspire integration, which pins a Keycloak
            // version tag.
            return builder.AddResource(keycloak)
                .WithImage("keycloak/keycloak")
                .WithImageRegistry("quay.io")
                .WithHttpEndpoint(port: port, targetPort: HttpTargetPort, name: "http")
                .WithHttpEndpoint(targetPort: ManagementTargetPort, name: "management")
                .WithHttpHealthCheck("/health/ready", endpointName: "management")
                .WithEnvironment("KC_HEALTH_ENABLED", "true")
                .WithEnvironment(context =>
                {
                    context.EnvironmentVariables["KC_BOOTSTRAP_ADMIN_USERNAME"] = (object?)keycloak.AdminUserNameParameter ?? "admin";
                    context.EnvironmentVariables["KC_BOOTSTRAP_ADMIN_PASSWORD"] = keycloak.AdminPasswordParameter;
                })
                .WithArgs("start-dev");
        }

        /// <summary>Mounts a directory of realm files and has Keycloak import them at start.</summary>
        public static IResourceBuilder<KeycloakResource> WithRealmImport(this IResourceBuilder<KeycloakResource> builder, string importDirectory, bool isReadOnly = false)
        {
            ArgumentNullException.ThrowIfNull(builder);
            ArgumentException.ThrowIfNullOrEmpty(importDirectory);
            // A relative path is resolved against the process's current directory here, while the
            // Aspire integration resolves it against the AppHost directory.
            return builder.WithBindMount(Path.GetFullPath(importDirectory), RealmImportDirectory, isReadOnly).WithArgs("--import-realm");
        }
    }
}
