/*
 * Registers ASP.NET Core authorization options for a web app or API. The discovery-endpoint
 * setting is read once, at call time, and captured together with webapi by a lambda. That lambda
 * runs later, when AuthorizationOptions is first resolved, and chooses the scheme bound to the
 * default policy. The default and fallback policies are the same object, so endpoints with no
 * authorization metadata also need an authenticated user. Every named policy holds one
 * GallerelAuthorizeRequirement built from ProtectionLevels flags and, for most,
 * PermissionObjectTypes values.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Authorization.Model.Security;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.Authorization.Policies
{
    /// <summary>
    /// C# requires extension methods to sit in a non-generic static class, which is why this holder
    /// has no state and no other members.
    /// </summary>
    public static class AuthorizationExtensions
    {
        /// <summary>
        /// Call it during startup, before the builder is built, because it adds to the builder's
        /// service collection. webapi is only consulted when a discovery endpoint is configured;
        /// with none, Negotiate is chosen whatever webapi says. Naming a scheme in a policy does
        /// not register that scheme's handler. If no authentication handler exists under that exact
        /// name, authenticating against it fails when a request arrives.
        /// </summary>
        public static IServiceCollection AddAuthorizationPolicies(this WebApplicationBuilder webApplicationBuilder, bool webapi)
        {
            // This is the same collection instance that the method returns at the end, so callers
            // keep working on the builder's own services.
            IServiceCollection services = webApplicationBuilder.Services;
            // GetValue returns null when the key is absent, and the check below treats that the
            // same as an empty or blank value. Only entry 0 of the http list is read. The value is
            // never parsed or contacted here; it is only tested for presence. Because it is read
            // now and captured by the lambda, configuration that changes after this call does not
            // change the scheme choice.
            string wellKnownDoc = webApplicationBuilder.Configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");

            // The delegate is stored and run when AuthorizationOptions is first resolved, so
            // everything inside executes after this method has returned. All policies below end up
            // in that single options instance.
            services.AddAuthorization(options => {

                // Starts with no authentication scheme. It stays that way when a discovery
                // endpoint is set and webapi is false. In that case the default policy names no
                // scheme and checks whatever identity the app's default authentication already put
                // on the request.
                AuthorizationPolicyBuilder scheme = new();

                // IsNullOrWhiteSpace covers null, "" and blanks alike. Example: with the key
                // missing and webapi true, this branch still wins, so the default policy uses
                // Negotiate, not bearer tokens.
                if (string.IsNullOrWhiteSpace(wellKnownDoc))
                {
                    // Windows Authentication IIS
                    scheme = new AuthorizationPolicyBuilder(NegotiateDefaults.AuthenticationScheme);
                }
                else if (webapi == true)
                {
                    // Reached only when the endpoint is set and webapi is true. The default policy
                    // then authenticates with the JwtBearer scheme, so a request without a token
                    // that scheme accepts fails the authenticated-user check.
                    scheme = new AuthorizationPolicyBuilder(JwtBearerDefaults.AuthenticationScheme);
                }

                // Whichever builder was chosen, the only rule added is an authenticated identity.
                // A bare authorize attribute with no policy name, roles or schemes is evaluated
                // against this policy.
                options.DefaultPolicy = scheme
                    .RequireAuthenticatedUser()
                    .Build();

                // Sharing the default policy means anonymous requests are refused even on
                // endpoints that carry no authorize metadata. An endpoint must opt out explicitly,
                // for example with AllowAnonymous, to be reachable without signing in.
                options.FallbackPolicy = options.DefaultPolicy;

                // The configure lambda starts from a fresh, empty builder, so named policies
                // inherit neither the scheme chosen above nor an authenticated-user check. An
                // endpoint that names only this policy is not also held to the default policy.
                // Authorize attributes match the name as an exact string, spacing included. The
                // name is never parsed; only the requirement's arguments decide what is checked.
                options.AddPolicy("Authenticated",
                    policy => {
                        // The policy passes only if a registered IAuthorizationHandler marks this
                        // requirement as succeeded. A requirement that no handler succeeds makes
                        // the policy fail, even for a signed-in user.
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(
                            Model.Security.ProtectionLevels.Authenticated));
                    });

                // This is a level-only policy like the one above: no object type is passed, so the
                // requirement receives nothing but the Administrator level.
                options.AddPolicy("Administrator",
                    policy => {
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(
                            Model.Security.ProtectionLevels.Administrator));
                    });

                // This is also level-only, using the LogViews level. Its policy name matches the
                // enum member exactly, which keeps attribute strings easy to trace to the value
                // checked.
                options.AddPolicy("LogViews",
                    policy => {
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(
                            Model.Security.ProtectionLevels.LogViews));
                    });

                // This is the MonitorViews level with no object type. Renaming the policy string
                // breaks every attribute that names it, because lookups fail at request time
                // rather than at compile time.
                options.AddPolicy("MonitorViews",
                    policy => {
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(
                            Model.Security.ProtectionLevels.MonitorViews));
                    });

                // The Repository level alone, with no object type. The object-scoped policies
                // further down use the narrower Repository_A, _AC, _C and _M levels instead.
                options.AddPolicy("Repository",
                    policy => {
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(
                            Model.Security.ProtectionLevels.Repository));
                    });

                // Bitwise OR merges the two levels into one ProtectionLevels value, so the
                // requirement still receives a single argument. The " | " in the name mirrors that
                // expression and is not interpreted.
                options.AddPolicy("Administrator | Repository",
                    policy => {
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(
                            Model.Security.ProtectionLevels.Administrator |
                            Model.Security.ProtectionLevels.Repository));
                    });

                // From here on, each requirement takes a protection level plus a
                // PermissionObjectTypes value, which scopes the check to one kind of repository
                // item. Names follow the form level:objectType. Integrations, systems, endpoints,
                // message types, services, contracts and custom fields each get the same five
                // policies: A, AC, and Administrator combined with A, C or M.
                options.AddPolicy("Repository_A:Repository_Integrations",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Integrations));
                     });
                // The two-letter Repository_AC level is a distinct enum member and is passed as
                // is; it is not built here by OR-ing Repository_A and Repository_C.
                options.AddPolicy("Repository_AC:Repository_Integrations",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Integrations));
                     });
                options.AddPolicy("Repository_AC:Repository_Integrations",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Integrations));
                     });
                // Administrator is OR-ed into the level, so a single combined value travels with
                // the integrations type. The name's "Administrator | " prefix mirrors that OR.
                options.AddPolicy("Administrator | Repository_A:Repository_Integrations",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Integrations));
                     });
                // This is the C variant of the combination above. It has the same object type and
                // differs only in the second flag.
                options.AddPolicy("Administrator | Repository_C:Repository_Integrations",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_Integrations));
                     });
                // This is the M variant, which completes the A, C, M trio that every object type
                // below also receives with Administrator.
                options.AddPolicy("Administrator | Repository_M:Repository_Integrations",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_Integrations));
                     });
                // The systems type repeats the integrations set exactly and differs only in the
                // PermissionObjectTypes argument. Example: "Repository_A:Repository_Systems" and
                // "Repository_A:Repository_Integrations" carry the same level with different
                // object types.
                options.AddPolicy("Repository_A:Repository_Systems",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Systems));
                     });
                // This is the AC level scoped to systems. The pair of A and AC policies appears
                // for every object type in this method.
                options.AddPolicy("Repository_AC:Repository_Systems",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Systems));
                     });
                // Administrator OR-ed with A, scoped to systems. Each combined value is built anew
                // in every lambda rather than shared.
                options.AddPolicy("Administrator | Repository_A:Repository_Systems",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Systems));
                     });
                // Same pattern with C for systems.
                options.AddPolicy("Administrator | Repository_C:Repository_Systems",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_Systems));
                     });
                // Same pattern with M for systems, closing the five-policy set for this type.
                options.AddPolicy("Administrator | Repository_M:Repository_Systems",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_Systems));
                     });
                // Endpoints get the same five combinations. The object type is spelled EndPoints
                // in both the name and the enum member, and attribute strings must match that
                // casing.
                options.AddPolicy("Repository_A:Repository_EndPoints",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_EndPoints));
                     });
                // This is the AC level for endpoints. Like the other level-plus-type policies, it
                // has no authenticated-user rule of its own.
                options.AddPolicy("Repository_AC:Repository_EndPoints",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_EndPoints));
                     });
                // Administrator with A for endpoints. Changing the level here changes what every
                // endpoint naming this policy accepts.
                options.AddPolicy("Administrator | Repository_A:Repository_EndPoints",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_EndPoints));
                     });
                options.AddPolicy("Administrator | Repository_C:Repository_EndPoints",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_EndPoints));
                     });
                options.AddPolicy("Administrator | Repository_M:Repository_EndPoints",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_EndPoints));
                     });
                // Message types follow the same five-policy pattern. Only the object type argument
                // and the text after the colon differ from the sets above.
                options.AddPolicy("Repository_A:Repository_MessageTypes",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_MessageTypes));
                     });
                // This is the AC level for message types.
                options.AddPolicy("Repository_AC:Repository_MessageTypes",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_MessageTypes));
                     });
                // Administrator with A for message types. The C and M variants follow with the
                // same object type.
                options.AddPolicy("Administrator | Repository_A:Repository_MessageTypes",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_MessageTypes));
                     });
                options.AddPolicy("Administrator | Repository_C:Repository_MessageTypes",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_MessageTypes));
                     });
                options.AddPolicy("Administrator | Repository_M:Repository_MessageTypes",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_MessageTypes));
                     });
                // Services follow the same five-policy pattern. This type also appears in the
                // three-type policy near the end.
                options.AddPolicy("Repository_A:Repository_Services",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Services));
                     });
                // This is the AC level for services.
                options.AddPolicy("Repository_AC:Repository_Services",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Services));
                     });
                // Administrator with A for services, followed by its C and M variants.
                options.AddPolicy("Administrator | Repository_A:Repository_Services",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Services));
                     });
                options.AddPolicy("Administrator | Repository_C:Repository_Services",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_Services));
                     });
                options.AddPolicy("Administrator | Repository_M:Repository_Services",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_Services));
                     });
                // Contracts use the same five-policy pattern as the types above.
                options.AddPolicy("Repository_A:Repository_Contracts",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Contracts));
                     });
                // This is the AC level for contracts.
                options.AddPolicy("Repository_AC:Repository_Contracts",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Contracts));
                     });
                // Administrator with A for contracts, then C and M.
                options.AddPolicy("Administrator | Repository_A:Repository_Contracts",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Contracts));
                     });
                options.AddPolicy("Administrator | Repository_C:Repository_Contracts",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_Contracts));
                     });
                options.AddPolicy("Administrator | Repository_M:Repository_Contracts",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_Contracts));
                     });
                // Custom fields are the last type with exactly the standard five policies.
                options.AddPolicy("Repository_A:Repository_CustomFields",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_CustomFields));
                     });
                // This is the AC level for custom fields.
                options.AddPolicy("Repository_AC:Repository_CustomFields",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_CustomFields));
                     });
                // Administrator with A for custom fields, then C and M.
                options.AddPolicy("Administrator | Repository_A:Repository_CustomFields",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_CustomFields));
                     });
                options.AddPolicy("Administrator | Repository_C:Repository_CustomFields",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_CustomFields));
                     });
                options.AddPolicy("Administrator | Repository_M:Repository_CustomFields",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_CustomFields));
                     });
                // Custom metadata departs from the standard set. Besides A and AC it has
                // standalone M and C policies, and its Administrator combinations cover only A and
                // M. An attribute naming "Administrator | Repository_C:Repository_CustomMetaDatas"
                // would find no such policy.
                options.AddPolicy("Repository_A:Repository_CustomMetaDatas",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_CustomMetaDatas));
                     });
                options.AddPolicy("Repository_AC:Repository_CustomMetaDatas",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_CustomMetaDatas));
                     });
                // Plain Repository_M without Administrator appears only for custom metadata,
                // articles and C4 diagram sets.
                options.AddPolicy("Repository_M:Repository_CustomMetaDatas",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_CustomMetaDatas));
                     });
                // Plain Repository_C without Administrator appears only here and for C4 diagram
                // sets.
                options.AddPolicy("Repository_C:Repository_CustomMetaDatas",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_CustomMetaDatas));
                     });
                // Administrator with A for custom metadata.
                options.AddPolicy("Administrator | Repository_A:Repository_CustomMetaDatas",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_CustomMetaDatas));
                     });
                // Administrator with M for custom metadata. There is no Administrator with C for
                // this type.
                options.AddPolicy("Administrator | Repository_M:Repository_CustomMetaDatas",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_CustomMetaDatas));
                     });
                // Articles have A, AC, a standalone M, and Administrator combined with A, C and M,
                // but no standalone C policy.
                options.AddPolicy("Repository_A:Repository_Articles",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Articles));
                     });
                // This is the AC level for articles.
                options.AddPolicy("Repository_AC:Repository_Articles",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Articles));
                     });
                // Administrator with A for articles. The standalone M policy follows before the
                // other Administrator combinations, and registration order has no effect on lookup
                // by name.
                options.AddPolicy("Administrator | Repository_A:Repository_Articles",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Articles));
                     });
                // This is the M level alone for articles, without the Administrator flag.
                options.AddPolicy("Repository_M:Repository_Articles",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_Articles));
                     });
                // Administrator with C for articles.
                options.AddPolicy("Administrator | Repository_C:Repository_Articles",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_Articles));
                     });
                // Administrator with M for articles.
                options.AddPolicy("Administrator | Repository_M:Repository_Articles",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_Articles));
                     });
                // BPMs use six policies. They add "Administrator | Repository_AC", which none of
                // the earlier types have. Domains and maps repeat this six-policy pattern.
                options.AddPolicy("Repository_A:Repository_BPMs",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_BPMs));
                     });
                // This is the AC level for BPMs.
                options.AddPolicy("Repository_AC:Repository_BPMs",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_BPMs));
                     });
                // Administrator with A for BPMs.
                options.AddPolicy("Administrator | Repository_A:Repository_BPMs",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_BPMs));
                     });
                // OR-ing Administrator with the two-letter AC member still yields one value passed
                // as the requirement's level argument.
                options.AddPolicy("Administrator | Repository_AC:Repository_BPMs",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_BPMs));
                     });
                // Administrator with C for BPMs.
                options.AddPolicy("Administrator | Repository_C:Repository_BPMs",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_BPMs));
                     });
                // Administrator with M for BPMs, closing this type's six.
                options.AddPolicy("Administrator | Repository_M:Repository_BPMs",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_BPMs));
                     });
                // Domains have the same six policies as BPMs and differ only in the object type.
                options.AddPolicy("Repository_A:Repository_Domains",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Domains));
                     });
                // This is the AC level for domains.
                options.AddPolicy("Repository_AC:Repository_Domains",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Domains));
                     });
                // Administrator with A for domains.
                options.AddPolicy("Administrator | Repository_A:Repository_Domains",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Domains));
                     });
                // Administrator with AC for domains, one of the few types with this combination.
                options.AddPolicy("Administrator | Repository_AC:Repository_Domains",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Domains));
                     });
                // Administrator with C for domains.
                options.AddPolicy("Administrator | Repository_C:Repository_Domains",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_Domains));
                     });
                // Administrator with M for domains.
                options.AddPolicy("Administrator | Repository_M:Repository_Domains",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_Domains));
                     });
                // Maps repeat the six-policy BPMs pattern as well.
                options.AddPolicy("Repository_A:Repository_Maps",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Maps));
                     });
                // This is the AC level for maps.
                options.AddPolicy("Repository_AC:Repository_Maps",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Maps));
                     });
                // Administrator with A for maps.
                options.AddPolicy("Administrator | Repository_A:Repository_Maps",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Maps));
                     });
                // Administrator with AC for maps.
                options.AddPolicy("Administrator | Repository_AC:Repository_Maps",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Maps));
                     });
                // Administrator with C for maps.
                options.AddPolicy("Administrator | Repository_C:Repository_Maps",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_Maps));
                     });
                // Administrator with M for maps.
                options.AddPolicy("Administrator | Repository_M:Repository_Maps",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_Maps));
                     });
                // C4 diagram sets get the fullest set: each level alone (A, AC, C, M) and
                // Administrator combined with each of the same four, eight policies in all.
                options.AddPolicy("Repository_A:Repository_C4DiagramSets",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_C4DiagramSets));
                     });
                // This is the AC level for C4 diagram sets.
                options.AddPolicy("Repository_AC:Repository_C4DiagramSets",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_C4DiagramSets));
                     });
                // This is C alone for C4 diagram sets.
                options.AddPolicy("Repository_C:Repository_C4DiagramSets",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_C4DiagramSets));
                     });
                // This is M alone for C4 diagram sets.
                options.AddPolicy("Repository_M:Repository_C4DiagramSets",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_C4DiagramSets));
                     });
                // Administrator with A for C4 diagram sets.
                options.AddPolicy("Administrator | Repository_A:Repository_C4DiagramSets",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_C4DiagramSets));
                     });
                // Administrator with AC for C4 diagram sets.
                options.AddPolicy("Administrator | Repository_AC:Repository_C4DiagramSets",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_C4DiagramSets));
                     });
                // Administrator with C for C4 diagram sets.
                options.AddPolicy("Administrator | Repository_C:Repository_C4DiagramSets",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_C4DiagramSets));
                     });
                // Administrator with M for C4 diagram sets, the last object-scoped policy.
                options.AddPolicy("Administrator | Repository_M:Repository_C4DiagramSets",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator | Model.Security.ProtectionLevels.Repository_M, PermissionObjectTypes.Repository_C4DiagramSets));
                     });
                // The requirement is built with the Repository_A level and three object types at
                // once (integrations, services and systems), so one policy covers all three kinds
                // of item. Go by these arguments rather than the name when working out what the
                // policy checks.
                options.AddPolicy("Repository_AC:Repository_Integrations,Repository_Services,Repository_Systems",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Integrations, PermissionObjectTypes.Repository_Services, PermissionObjectTypes.Repository_Systems));
                     });
                // Four levels are OR-ed into one value with no object type. This is the broadest
                // level-only combination here and reuses the same single-argument form as the
                // first policies.
                options.AddPolicy("Administrator | Repository | LogViews | MonitorViews",
                     policy => {
                         policy.Requirements.Add(new GallerelAuthorizeRequirement(
                             Model.Security.ProtectionLevels.Administrator |
                             Model.Security.ProtectionLevels.Repository |
                             Model.Security.ProtectionLevels.LogViews |
                             Model.Security.ProtectionLevels.MonitorViews));
                     });
                    // This name joins four levels in one string. The constructor receives the four
                    // flags ORed into a single value, together with one object type.
                    options.AddPolicy("Administrator | Repository_A | LogViews | MonitorViews:Repository_Articles", policy =>
                    {
                        policy.Requirements.Add(new GallerelAuthorizeRequirement(ProtectionLevels.Administrator | ProtectionLevels.LogViews | ProtectionLevels.MonitorViews | ProtectionLevels.Repository_A, PermissionObjectTypes.Integrations));
                    });
            });

            // The collection that came in through the builder is returned so that registrations
            // can be chained. At this point the options delegate has been queued but has not yet
            // run.
            return services;
        }
    }
}
