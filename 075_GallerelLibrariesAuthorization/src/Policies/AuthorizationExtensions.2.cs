/*
 * Sets up ASP.NET Core authorization for a web host. It reads one configuration value to choose
 * the authentication scheme for the default policy, and makes that policy the fallback so that
 * endpoints without their own authorization metadata still need an authenticated user. It then
 * registers a long list of named policies. Each holds a single GallerelAuthorizeRequirement built
 * from a ProtectionLevels value, usually with one or more PermissionObjectTypes. Everything
 * happens inside one options delegate, so all of it takes effect when the authorization options
 * are first built, not when the extension method returns.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Authorization.Model.Security;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.Authorization.Policies
{
    /// <summary>
    /// Stateless holder for the extension method; calling the method twice on one builder adds two
    /// option delegates, and the later run overwrites DefaultPolicy, FallbackPolicy and any policy
    /// with the same name.
    /// </summary>
    public static class AuthorizationExtensions
    {
        /// <summary>
        /// Call this on the builder before Build, because it adds to builder.Services. The webapi
        /// flag only matters when a discovery endpoint is configured: with no endpoint the result
        /// is the same for true and false. The method returns the builder's own service collection
        /// so further registrations can be chained.
        /// </summary>
        public static IServiceCollection AddAuthorizationPolicies(this WebApplicationBuilder webApplicationBuilder, bool webapi)
        {
            // This is the builder's live collection, so the AddAuthorization registration below
            // lands in the application's container directly.
            IServiceCollection services = webApplicationBuilder.Services;

            // Configuration is read here, at registration time, so only sources already added to
            // the builder are seen; a source added after this call cannot change the lookup below.
            var configuration = webApplicationBuilder.Configuration;

            // Get uris
            var wellKnownDoc = configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");

            // The lambda is not run now. The options system runs it when AuthorizationOptions are
            // first resolved, but wellKnownDoc was already captured above, so the scheme choice is
            // fixed at the time this method is called.
            services.AddAuthorization(
                options =>
                {
                    // The DefaultPolicy, the FallbackPolicy et al. will depend on whether the repository will be against Integratedsecurity 
                    // or against an identity provider.
                    AuthorizationPolicyBuilder defaultPolicyBuilder = new ();

                    // IsNullOrWhiteSpace treats a missing key (GetValue returns null), an empty
                    // value and a value of only spaces the same way. For example, a value of " "
                    // still selects Negotiate.
                    if (string.IsNullOrWhiteSpace(wellKnownDoc))
                    {
                        // Without an Identity Provider, use Windows authentication.
                        defaultPolicyBuilder = new AuthorizationPolicyBuilder("Negotiate");
                    }
                    else if (webapi)
                    {
                        // Bearer is chosen only when an endpoint is configured and webapi is true.
                        // When an endpoint is configured and webapi is false, neither branch runs
                        // and the parameterless builder from above stays in place. That builder
                        // names no scheme, so the app's default authentication scheme is used.
                        defaultPolicyBuilder = new AuthorizationPolicyBuilder("Bearer");
                    }

                    //it must be authenticated (no matter the property)
                    options.DefaultPolicy = defaultPolicyBuilder
                        .RequireAuthenticatedUser().Build();

                    //it applies to all resources that don't specify another policy
                    options.FallbackPolicy = options.DefaultPolicy; 


                    // Policy Authenticated.
                    options.AddPolicy("Authenticated", policy =>
                    {
                        // A named policy holds only this custom requirement and names no
                        // authentication scheme, so it authenticates with the app's default
                        // scheme, not with the scheme chosen above. Whether the user passes is
                        // decided by whichever handler is registered for
                        // GallerelAuthorizeRequirement. These policy names must match the strings
                        // used in Authorize attributes character for character.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Authenticated));
                    });

                    // Policy Administrator.
                    options.AddPolicy("Administrator", policy =>
                    {
                        // Named policies are looked up by the exact string given to AddPolicy. A
                        // typo here or in an attribute is not caught at startup; it only fails
                        // when a request reaches that endpoint.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Administrator));
                    });

                    // Policy Log Views.
                    options.AddPolicy("LogViews", policy =>
                    {
                        // Only the protection level is given here, with no object type, so the
                        // handler receives a requirement that is not tied to any
                        // PermissionObjectTypes value.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.LogViews));

                    });

                    // Policy Monitor Views.
                    options.AddPolicy("MonitorViews", policy =>
                    {
                        // This follows the same pattern as LogViews, with its own level. Policies
                        // differ only in the arguments given to the requirement constructor.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.MonitorViews));
                    });

                    // Policy Repository.
                    options.AddPolicy("Repository", policy =>
                    {
                        // A single level with no object type; the object-type policies further
                        // down use the same constructor with a second argument.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository));
                    });

                    // Policy Administrator and Repository
                    options.AddPolicy("Administrator | Repository", policy =>
                    {
                        // The two flags are combined with bitwise OR into one ProtectionLevels
                        // value inside a single requirement. The handler decides whether such a
                        // value means any of the levels or all of them. The " | " in the policy
                        // name is just text in the lookup key and is never parsed.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository | ProtectionLevels.Administrator));
                    });

                    // Policy Repository_A Sckeleton Integrations
                    options.AddPolicy("Repository_A:Repository_Integrations", policy =>
                    {
                        // The name has the form level:object type, but only the constructor
                        // arguments reach the handler. The policy name is never split or parsed,
                        // so the name and the arguments can say different things without any
                        // error.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.Integrations));
                    });

                    // Policy Repository_AC Sckeleton Integrations
                    options.AddPolicy("Repository_AC:Repository_Integrations", policy =>
                    {
                        // The requirement gets Repository_C together with the Integrations object
                        // type; the handler sees only this level, whatever the name string
                        // contains.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.Integrations));
                    });

                    options.AddPolicy("Repository_AC:Repository_Integrations", policy =>
                    {
                        // Policies are stored by name, and a repeated AddPolicy replaces the
                        // earlier entry. This registration uses the same name and the same
                        // arguments as the one just above, so the policy the app ends up with is
                        // the one built here.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.Integrations));
                    });

                    // Policy Administrator and Repository_A Sckeleton Integrations
                    options.AddPolicy("Administrator | Repository_A:Repository_Integrations", policy =>
                    {
                        // Admin and A-level flags are combined for Integrations. Compare this with
                        // the single-level policy above: only the flag value changes, and the
                        // object type stays the same.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.Integrations));
                    });

                    // Policy Repository_A Sckeleton Systems
                    options.AddPolicy("Repository_A:Repository_Systems", policy =>
                    {
                        // Systems uses the same three name prefixes as Integrations: Repository_A,
                        // Repository_AC and Administrator | Repository_A. The second argument
                        // switches the object type to Systems.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.Systems));
                    });

                    // Policy Repository_AC Sckeleton Systems
                    options.AddPolicy("Repository_AC:Repository_Systems", policy =>
                    {
                        // As with the other AC names, the level passed is Repository_C. An
                        // attribute that names the AC policy gets exactly this requirement.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.Systems));
                    });

                    // Policy Administrator and Repository_A Sckeleton Systems
                    options.AddPolicy("Administrator | Repository_A:Repository_Systems", policy =>
                    {
                        // The combined admin and A-level policy for Systems. If you add a new
                        // object type, copying this triple keeps its names in line with the other
                        // types.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.Systems));
                    });

                    // Policy Repository_A Sckeleton EndPoints
                    options.AddPolicy("Repository_A:Repository_EndPoints", policy =>
                    {
                        // Endpoint-scoped policies start here. The object type in the name is
                        // written as EndPoints, and attribute strings must use that exact casing,
                        // because policy lookups in AuthorizationOptions are case-sensitive.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.EndPoints));
                    });

                    // Policy Repository_AC Sckeleton EndPoints
                    options.AddPolicy("Repository_AC:Repository_EndPoints", policy =>
                    {
                        // The level is Repository_C and the object type is EndPoints. This matches
                        // the AC pattern used for the other object types.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.EndPoints));
                    });

                    // Policy Administrator and Repository_A Sckeleton EndPoints
                    options.AddPolicy("Administrator | Repository_A:Repository_EndPoints", policy =>
                    {
                        // The combined admin and A-level policy for EndPoints. The flags are
                        // combined the same way as for the other object types.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.EndPoints));
                    });

                    // Policy Repository_A Sckeleton MessageTypes
                    options.AddPolicy("Repository_A:Repository_MessageTypes", policy =>
                    {
                        // The MessageTypes policies follow the same three-policy pattern with the
                        // MessageTypes object type.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.MessageTypes));
                    });

                    // Policy Repository_AC Sckeleton MessageTypes
                    options.AddPolicy("Repository_AC:Repository_MessageTypes", policy =>
                    {
                        // The AC policy for MessageTypes passes Repository_C, consistent with the
                        // other AC names.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.MessageTypes));
                    });

                    // Policy Administrator and Repository_A Sckeleton MessageTypes
                    options.AddPolicy("Administrator | Repository_A:Repository_MessageTypes", policy =>
                    {
                        // The combined admin policy for MessageTypes. The OR of the two flags is
                        // computed at compile time, so the requirement holds a single constant
                        // value.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.MessageTypes));
                    });

                    // Policy Repository_A Sckeleton Services
                    options.AddPolicy("Repository_A:Repository_Services", policy =>
                    {
                        // The Services object type, with an A-level requirement. The Skeletons
                        // policy at the end also includes Services in its list.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.Services));
                    });

                    // Policy Repository_AC Sckeleton Services
                    options.AddPolicy("Repository_AC:Repository_Services", policy =>
                    {
                        // The AC policy for Services passes Repository_C with Services.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.Services));
                    });

                    // Policy Administrator and Repository_A Sckeleton Services
                    options.AddPolicy("Administrator | Repository_A:Repository_Services", policy =>
                    {
                        // The combined admin and A-level policy for Services.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.Services));
                    });

                    // Policy Repository_A Sckeleton Contracts
                    options.AddPolicy("Repository_A:Repository_Contracts", policy =>
                    {
                        // The Contracts policies follow the same A, AC and admin pattern as the
                        // types above.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.Contracts));
                    });

                    // Policy Repository_AC Sckeleton Contracts
                    options.AddPolicy("Repository_AC:Repository_Contracts", policy =>
                    {
                        // The AC policy for Contracts passes Repository_C.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.Contracts));
                    });

                    // Policy Administrator and Repository_A Sckeleton Contracts
                    options.AddPolicy("Administrator | Repository_A:Repository_Contracts", policy =>
                    {
                        // The combined admin and A-level policy for Contracts.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.Contracts));
                    });

                    // Policy Repository_A Sckeleton CustomFields
                    options.AddPolicy("Repository_A:Repository_CustomFields", policy =>
                    {
                        // The name uses the short form CustomFields, but the object type passed is
                        // CustomFieldDefinitions. Attributes must use the CustomFields spelling
                        // from the name string.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.CustomFieldDefinitions));
                    });

                    // Policy Repository_AC Sckeleton CustomFields
                    options.AddPolicy("Repository_AC:Repository_CustomFields", policy =>
                    {
                        // The AC policy for custom field definitions passes Repository_C.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.CustomFieldDefinitions));
                    });

                    // Policy Administrator and Repository_A Sckeleton CustomFields
                    options.AddPolicy("Administrator | Repository_A:Repository_CustomFields", policy =>
                    {
                        // The combined admin policy for custom field definitions, with the same
                        // name shortening as the two policies above.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.CustomFieldDefinitions));
                    });

                    // Policy Repository_A Sckeleton CustomMetaDatas
                    options.AddPolicy("Repository_A:Repository_CustomMetaDatas", policy =>
                    {
                        // The CustomMetaDatas group has more variants than the common three: it
                        // adds plain M-level and C-level policies, and an admin-with-M
                        // combination.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.CustomMetaDataDefinitions));
                    });

                    // Policy Repository_AC Sckeleton CustomMetaDatas
                    options.AddPolicy("Repository_AC:Repository_CustomMetaDatas", policy =>
                    {
                        // The AC policy for CustomMetaDataDefinitions passes Repository_C. The
                        // Repository_C policy a few entries down passes the same arguments, so the
                        // two names build requirements with equal arguments.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.CustomMetaDataDefinitions));
                    });

                    // Policy Repository_M Sckeleton CustomMetaDatas
                    options.AddPolicy("Repository_M:Repository_CustomMetaDatas", policy =>
                    {
                        // Repository_M appears here as a single level with no Administrator flag.
                        // Access then depends only on how the handler evaluates the M level for
                        // this object type.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_M, PermissionObjectTypes.CustomMetaDataDefinitions));
                    });

                    // Policy Repository_C Sckeleton CustomMetaDatas
                    options.AddPolicy("Repository_C:Repository_CustomMetaDatas", policy =>
                    {
                        // The Repository_C name gets the same level and object type as the AC
                        // policy above. Either name can be used in attributes with the same
                        // result.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.CustomMetaDataDefinitions));
                    });

                    // Policy Administrator and Repository_A Sckeleton CustomMetaDatas
                    options.AddPolicy("Administrator | Repository_A:Repository_CustomMetaDatas", policy =>
                    {
                        // The combined admin and A-level policy for custom metadata definitions.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.CustomMetaDataDefinitions));
                    });

                    // Policy Administrator and Repository_M Sckeleton CustomMetaDatas
                    options.AddPolicy("Administrator | Repository_M:Repository_CustomMetaDatas", policy =>
                    {
                        // The admin and M-level flags are combined into one value for custom
                        // metadata definitions. The handler decides whether this value means
                        // either flag is enough.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_M | ProtectionLevels.Administrator, PermissionObjectTypes.CustomMetaDataDefinitions));
                    });

                    // Policy Repository_A Sckeleton Articles
                    options.AddPolicy("Repository_A:Repository_Articles", policy =>
                    {
                        // The Articles policies use only the basic three: A, AC and admin with A.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.Articles));
                    });

                    // Policy Repository_AC Sckeleton Articles
                    options.AddPolicy("Repository_AC:Repository_Articles", policy =>
                    {
                        // The AC policy for Articles passes Repository_C.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.Articles));
                    });

                    // Policy Administrator and Repository_A Sckeleton Articles
                    options.AddPolicy("Administrator | Repository_A:Repository_Articles", policy =>
                    {
                        // The combined admin and A-level policy for Articles.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.Articles));
                    });

                    // Policy Repository_A Sckeleton BPMs
                    options.AddPolicy("Repository_A:Repository_BPMs", policy =>
                    {
                        // The BPMs group extends the basic three with admin combinations for the
                        // AC, C and M names.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.BPMs));
                    });

                    // Policy Repository_AC Sckeleton BPMs
                    options.AddPolicy("Repository_AC:Repository_BPMs", policy =>
                    {
                        // The AC policy for BPMs passes Repository_C, with no Administrator flag.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.BPMs));
                    });

                    // Policy Administrator and Repository_A Sckeleton BPMs
                    options.AddPolicy("Administrator | Repository_A:Repository_BPMs", policy =>
                    {
                        // The combined admin and A-level policy for BPMs.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.BPMs));
                    });

                    // Policy Administrator and Repository_AC Sckeleton BPM
                    options.AddPolicy("Administrator | Repository_AC:Repository_BPMs", policy =>
                    {
                        // Admin with the AC name passes Repository_C | Administrator, which is the
                        // same value as the admin-with-C policy that follows.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C | ProtectionLevels.Administrator, PermissionObjectTypes.BPMs));
                    });

                    // Policy Administrator and Repository_C Sckeleton BPM
                    options.AddPolicy("Administrator | Repository_C:Repository_BPMs", policy =>
                    {
                        // Same arguments as the policy above under a different name, so either
                        // string in an attribute yields an equal requirement.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C | ProtectionLevels.Administrator, PermissionObjectTypes.BPMs));
                    });

                    // Policy Administrator and Repository_M Sckeleton BPM
                    options.AddPolicy("Administrator | Repository_M:Repository_BPMs", policy =>
                    {
                        // Admin is combined with the M level for BPMs. This is the only M-level
                        // policy for BPMs, so an M-only user is judged here together with the
                        // Administrator flag.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_M | ProtectionLevels.Administrator, PermissionObjectTypes.BPMs));
                    });

                    // Policy Repository_A Sckeleton Domains
                    options.AddPolicy("Repository_A:Repository_Domains", policy =>
                    {
                        // The Domains policies repeat the BPMs layout: A, AC, then admin combined
                        // with A, AC, C and M.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.Domains));
                    });

                    // Policy Repository_AC Sckeleton Domains
                    options.AddPolicy("Repository_AC:Repository_Domains", policy =>
                    {
                        // The AC policy for Domains passes Repository_C.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.Domains));
                    });

                    // Policy Administrator and Repository_A Sckeleton Domains
                    options.AddPolicy("Administrator | Repository_A:Repository_Domains", policy =>
                    {
                        // The combined admin and A-level policy for Domains.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.Domains));
                    });

                    // Policy Administrator and Repository_AC Sckeleton Domains
                    options.AddPolicy("Administrator | Repository_AC:Repository_Domains", policy =>
                    {
                        // Admin combined with Repository_C for the AC name; this matches the BPMs
                        // entry of the same shape.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C | ProtectionLevels.Administrator, PermissionObjectTypes.Domains));
                    });

                    // Policy Administrator and Repository_C Sckeleton Domains
                    options.AddPolicy("Administrator | Repository_C:Repository_Domains", policy =>
                    {
                        // Same arguments as the admin AC Domains policy above, under the C name.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C | ProtectionLevels.Administrator, PermissionObjectTypes.Domains));
                    });

                    // Policy Administrator and Repository_M Sckeleton Domains
                    options.AddPolicy("Administrator | Repository_M:Repository_Domains", policy =>
                    {
                        // Admin combined with the M level for Domains.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_M | ProtectionLevels.Administrator, PermissionObjectTypes.Domains));
                    });

                    // Policy Repository_A Sckeleton Maps
                    options.AddPolicy("Repository_A:Repository_Maps", policy =>
                    {
                        // The Maps policies use the same six-policy layout as BPMs and Domains,
                        // with the Maps object type.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.Maps));
                    });

                    // Policy Repository_AC Sckeleton Maps
                    options.AddPolicy("Repository_AC:Repository_Maps", policy =>
                    {
                        // The AC policy for Maps passes Repository_C.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.Maps));
                    });

                    // Policy Administrator and Repository_A Sckeleton Maps
                    options.AddPolicy("Administrator | Repository_A:Repository_Maps", policy =>
                    {
                        // The combined admin and A-level policy for Maps.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.Maps));
                    });

                    // Policy Administrator and Repository_AC Sckeleton Maps
                    options.AddPolicy("Administrator | Repository_AC:Repository_Maps", policy =>
                    {
                        // Admin combined with Repository_C under the AC name for Maps.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C | ProtectionLevels.Administrator, PermissionObjectTypes.Maps));
                    });

                    // Policy Administrator and Repository_C Sckeleton Maps
                    options.AddPolicy("Administrator | Repository_C:Repository_Maps", policy =>
                    {
                        // The C name for Maps, with the same arguments as the AC variant just
                        // above.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C | ProtectionLevels.Administrator, PermissionObjectTypes.Maps));
                    });

                    // Policy Administrator and Repository_M Sckeleton Maps
                    options.AddPolicy("Administrator | Repository_M:Repository_Maps", policy =>
                    {
                        // Admin combined with the M level for Maps.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_M | ProtectionLevels.Administrator, PermissionObjectTypes.Maps));
                    });

                    // Policy Repository_A Sckeleton Diagrams
                    options.AddPolicy("Repository_A:Repository_C4DiagramSets", policy =>
                    {
                        // Names here use C4DiagramSets while the comments say Diagrams. This group
                        // has the widest set of variants: A, AC, C and M on their own, plus each
                        // of them combined with Administrator.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, PermissionObjectTypes.C4DiagramSets));
                    });

                    // Policy Repository_AC Sckeleton Diagrams
                    options.AddPolicy("Repository_AC:Repository_C4DiagramSets", policy =>
                    {
                        // The AC policy for diagram sets passes Repository_C, the same level as
                        // the C policy below.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.C4DiagramSets));
                    });

                    // Policy Repository_C Sckeleton Diagrams
                    options.AddPolicy("Repository_C:Repository_C4DiagramSets", policy =>
                    {
                        // Same level and object type as the AC policy above, so the two names are
                        // interchangeable in attributes.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.C4DiagramSets));
                    });

                    // Policy Repository_M Sckeleton Diagrams
                    options.AddPolicy("Repository_M:Repository_C4DiagramSets", policy =>
                    {
                        // Repository_M on its own for C4 diagram sets, with no Administrator flag.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_M, PermissionObjectTypes.C4DiagramSets));
                    });

                    // Policy Administrator and Repository_A Sckeleton Diagrams
                    options.AddPolicy("Administrator | Repository_A:Repository_C4DiagramSets", policy =>
                    {
                        // The combined admin and A-level policy for C4 diagram sets.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A | ProtectionLevels.Administrator, PermissionObjectTypes.C4DiagramSets));
                    });

                    // Policy Administrator and Repository_AC Sckeleton Diagrams
                    options.AddPolicy("Administrator | Repository_AC:Repository_C4DiagramSets", policy =>
                    {
                        // Admin combined with Repository_C under the AC name for diagram sets.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C | ProtectionLevels.Administrator, PermissionObjectTypes.C4DiagramSets));
                    });

                    // Policy Administrator and Repository_C Sckeleton Diagrams
                    options.AddPolicy("Administrator | Repository_C:Repository_C4DiagramSets", policy =>
                    {
                        // Same arguments as the admin AC diagram-set policy above, under the C
                        // name.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C | ProtectionLevels.Administrator, PermissionObjectTypes.C4DiagramSets));
                    });

                    // Policy Administrator and Repository_M Sckeleton Diagrams
                    options.AddPolicy("Administrator | Repository_M:Repository_C4DiagramSets", policy =>
                    {
                        // Admin combined with the M level for diagram sets. This is the last
                        // single-object-type policy before the multi-type one.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_M | ProtectionLevels.Administrator, PermissionObjectTypes.C4DiagramSets));
                    });

                    // Policy Skeletons
                    options.AddPolicy("Repository_AC:Repository_Integrations,Repository_Services,Repository_Systems", policy =>
                    {
                        // The bracketed collection expression puts three object types into one
                        // requirement. The constructor's parameter type decides what collection it
                        // becomes. The name lists the types separated by commas, and that whole
                        // string, commas included, is the key attributes must use.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Repository_A, [PermissionObjectTypes.Integrations, PermissionObjectTypes.Services, PermissionObjectTypes.Systems]));
                    });

                });

            // Returns the same collection the method started from, so calls can be chained. The
            // policies themselves exist only once the options delegate runs at resolution time.
            return services;
        }
    }
}
