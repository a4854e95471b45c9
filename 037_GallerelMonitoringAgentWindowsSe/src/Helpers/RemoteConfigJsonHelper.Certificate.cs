/*
 * Builds the certificate-monitoring part of a configuration form as lists of ISchema objects.
 * CertificateLimit is the top-level builder: it returns an enable checkbox followed by a tab
 * container, and the other builders fill that container's pages. CertificatesGeneral nests the
 * repeatable specific-certificate list from RepeatSpecificCertificatesSchema.
 * CertificateStoreLocation nests the impersonated-user list from ImpersonatedUserRepeat, and each
 * repeated item is wrapped in an accordion. Group-level fields use paths under CertificateUsage,
 * while fields inside a repeated item use paths relative to that item, such as IssuedBy or
 * DomainUser. Each builder in this file creates new lists on every call and keeps no fields
 * between calls.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Base.Windows;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    public static partial class RemoteConfigJsonHelper
    {
        /// <summary>
        /// The repeat specific certificates schema
        /// </summary>
        /// <returns></returns>
        static List<ISchema> RepeatSpecificCertificatesSchema()
        {
            // A single accordion container holds the fields of one specific-certificate entry. The
            // list this method returns becomes the per-item schema of the repeat built in
            // CertificatesGeneral.
            var container = new SchemaContainers(ContainerType.accordion);

            // IssuedBy and IssuedTo are relative to the repeated item, not to the group, because
            // the repeat itself is bound to CertificateUsage.SpecificCertificate. Both are marked
            // required. The template item in CertificatesGeneral starts them as empty strings, so
            // a newly added entry stays incomplete until both are filled in.
            var certificateSchema = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    property: "IssuedBy",
                    fieldType: FieldType.text,
                    label: "Issued By",
                    description: "The name of the Certificate issuer. <i class='far fa-fw fa-exclamation-triangle text-warning'></i> Do NOT modify this value after creation - it is used to match certificates and changes will break monitoring.",
                    attr: new AttributeRequired { Required = true },
                    msgs: new MessageRequired { Required = "Issued By is required" }),
                new SchemaInputAttrMsgs(
                    property: "IssuedTo",
                    fieldType: FieldType.text,
                    label: "Issued To",
                    description: "The name of the Certificate issued to. <i class='far fa-fw fa-exclamation-triangle text-warning'></i> Do NOT modify this value after creation - it is used to match certificates and changes will break monitoring.",
                    attr: new AttributeRequired { Required = true },
                    msgs: new MessageRequired { Required = "Issued To is required" }),
            };

            // Settings for WARNING and ERROR when calculating if certificate is near End Of Life.
            certificateSchema.AddRange(CertificateSettings(specific: true));

            // The second argument is the accordion header text. Its placeholders index Groups with
            // $parent.$index (the enclosing group) and SpecificCertificate with $index (the
            // current entry), so each collapsed entry shows its own issuer and subject. For
            // example, the second entry of the first group resolves to
            // Groups[0]...SpecificCertificate[1]. The path has to keep this two-level shape for as
            // long as the repeat sits inside a group.
            container.AddSchemaInContainer("accordionCertificateSpecifics", " <b>[Issued By]</b> {{$AutoField.this.Groups[$parent.$index].CertificateUsage.SpecificCertificate[$index].IssuedBy}} <b>[Issued To]</b> {{$AutoField.this.Groups[$parent.$index].CertificateUsage.SpecificCertificate[$index].IssuedTo}}", certificateSchema);

            // The collection expression wraps the one container in a new List<ISchema>. That list
            // is what the SchemaRepeat in CertificatesGeneral receives as its item schema.
            return [container];
        }

        /// <summary>
        /// The certificates general
        /// </summary>
        /// <returns></returns>
        static List<ISchema> CertificatesGeneral()
        {
            // The expiration-window field comes first in the General tab. It is required and
            // bounded to 0 through int.MaxValue, so a negative day count is rejected by the
            // field's limits instead of being accepted as a value.
            var general = new List<ISchema>
            {
                new SchemaInputAttrMsgs(property: "CertificateUsage.CertificateExpirationDateRange", fieldType: FieldType.number, label: "<i class='far fa-fw fa-calendar-clock'></i> Ignore old expired certificates (days)", description: "Certificates that expired MORE THAN this many days ago are IGNORED (no alerts, informational view only). Certificates that expired WITHIN this window (or are expiring in the future) will trigger alerts. Set to 0 to ignore ALL already-expired certificates (only alert on today/future expirations). Set to 30 to alert on certs expired within last 30 days, ignore certs expired 31+ days ago. Recommended: 30-90 days to catch recent expirations while ignoring ancient certificates.", attr: new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 }, msgs: new MessageRequired { Required = "Monitoring window for expired certificates is required" })
            };

            // specific: false asks for the group-wide variant of the threshold fields. The same
            // helper is called with specific: true inside the repeat, so global and
            // per-certificate thresholds come from one source.
            general.AddRange(CertificateSettings(specific: false));

            // The repeat binds to CertificateUsage.SpecificCertificate and uses
            // RepeatSpecificCertificatesSchema for each item. The SpecificCertificate object is
            // the template for a newly added entry: empty issuer, subject and description, and
            // both ErrorTimeSpan and WarningTimeSpan at 0.
            var specificCertificates = new SchemaRepeat(property: "CertificateUsage.SpecificCertificate",
                label: "Specific Certificates",
                description: "<strong><i class='far fa-fw fa-exclamation-triangle text-warning'></i> IMPORTANT:</strong> This list contains certificate-specific monitoring configurations that <strong>OVERRIDE the global thresholds above</strong>. Use the <strong>Edit action</strong> on a certificate resource to add entries - this ensures accurate 'Issued By' and 'Issued To' matching. <strong>Do NOT manually edit 'Issued By' or 'Issued To'</strong> values after creation as they are used to match certificates - incorrect values will prevent monitoring. Since this is a <strong>group configuration</strong>, all servers in the group are expected to have the same certificates with identical thresholds. If a server requires unique certificate monitoring settings, place it in a separate group.",
                        RepeatSpecificCertificatesSchema(),
                        new Models.Settings.SpecificCertificate
                        {
                            IssuedBy = string.Empty,
                            IssuedTo = string.Empty,
                            Description = string.Empty,
                            ErrorTimeSpan = 0,
                            WarningTimeSpan = 0,
                        });

            // Adding the repeat last places the override list below the global thresholds in the
            // General tab.
            general.Add(specificCertificates);

            // The returned order is the expiration window, then the global threshold fields, then
            // the specific-certificate repeat.
            return general;
        }

        /// <summary>
        /// Returns one master checkbox followed by nine store checkboxes: My, Root,
        /// CertificateAuthority, TrustedPublisher, TrustedPeople, WebHosting, AuthRoot, Disallowed
        /// and AddressBook. Every store checkbox carries AttributeShowOnCheckbox bound to
        /// CertificateUsage.StoreLocationLocalMachine, so the visibility of all nine is tied to
        /// that one checkbox.
        /// </summary>
        static List<ISchema> CertificateStoreFolders()
        {
            // The interpolated descriptions print StoreName member names. For example,
            // {StoreName.My} renders as My and {StoreName.CertificateAuthority} as
            // CertificateAuthority. The WebHosting entry uses a plain string instead, because the
            // StoreName enumeration has no WebHosting member and that store is named by text.
            return new List<ISchema>
            {
            new SchemaInput("CertificateUsage.StoreLocationLocalMachine", FieldType.checkbox,
                "<i class='fa fa-fw fa-server'></i> Monitor Local Machine Certificate Stores",
                "When checked, scan the certificate stores selected below from the Local Machine location on the specified Windows Server. This is the primary certificate location for servers and is enabled by default. Uncheck to disable all Local Machine certificate monitoring."),

            new SchemaInputAttrMsgs("CertificateUsage.My", FieldType.checkbox,
                "Personal (My) - Server/machine certificates",
                $"Monitor the Local Machine Personal store containing certificates with private keys for the server/computer itself (IIS SSL certificates, service accounts, etc.). This is NOT the same as user certificates. (Store: HKLM\\Software\\Microsoft\\SystemCertificates\\MY, Enum = {StoreName.My})",
                    attr: new AttributeShowOnCheckbox("CertificateUsage.StoreLocationLocalMachine"),
                    msgs: new MessageRequired { Required = "" }),

            new SchemaInputAttrMsgs("CertificateUsage.Root", FieldType.checkbox,
                "Trusted Root Certification Authorities (Root)",
                $"System trust anchors. Contains root CA certificates that Windows trusts by default or that have been manually installed. Critical for certificate chain validation. (Enum = {StoreName.Root})",
                    attr: new AttributeShowOnCheckbox("CertificateUsage.StoreLocationLocalMachine"),
                    msgs: new MessageRequired { Required = "" }),

            new SchemaInputAttrMsgs("CertificateUsage.CertificateAuthority", FieldType.checkbox,
                "Intermediate Certification Authorities (CA)",
                $"Contains intermediate CA certificates used to build certificate chains. Important for proper SSL/TLS validation. (Enum = {StoreName.CertificateAuthority})",
                    attr: new AttributeShowOnCheckbox("CertificateUsage.StoreLocationLocalMachine"),
                    msgs: new MessageRequired { Required = "" }),

            new SchemaInputAttrMsgs("CertificateUsage.TrustedPublisher", FieldType.checkbox,
                "Trusted Publishers",
                $"Contains certificates for software publishers that you trust. Used by Windows SmartScreen and code signing validation. (Enum = {StoreName.TrustedPublisher})",
                    attr: new AttributeShowOnCheckbox("CertificateUsage.StoreLocationLocalMachine"),
                    msgs: new MessageRequired { Required = "" }),

            new SchemaInputAttrMsgs("CertificateUsage.TrustedPeople", FieldType.checkbox,
                "Trusted People",
                $"Contains certificates for individuals or entities you explicitly trust for peer-to-peer scenarios. (Enum = {StoreName.TrustedPeople})",
                    attr: new AttributeShowOnCheckbox("CertificateUsage.StoreLocationLocalMachine"),
                    msgs: new MessageRequired { Required = "" }),

            new SchemaInputAttrMsgs("CertificateUsage.WebHosting", FieldType.checkbox,
                "Web Hosting (WebHosting) - IIS SSL/TLS certificates",
                "Contains certificates used by IIS for HTTPS bindings. Supports both local and remote servers. This store may not exist on all systems - if checked but not found, it will be skipped gracefully with a warning in the logs. If a server doesn't have this store, move it to a monitoring group that doesn't include WebHosting monitoring. (Custom Store Name = 'WebHosting')",
                    attr: new AttributeShowOnCheckbox("CertificateUsage.StoreLocationLocalMachine"),
                    msgs: new MessageRequired { Required = "" }),

            new SchemaInputAttrMsgs("CertificateUsage.AuthRoot", FieldType.checkbox,
                "Third-Party Root Certification Authorities (AuthRoot)",
                $"Contains root CA certificates that Windows automatically downloads and updates. Managed by Microsoft's Certificate Trust List. (Enum = {StoreName.AuthRoot})",
                    attr: new AttributeShowOnCheckbox("CertificateUsage.StoreLocationLocalMachine"),
                    msgs: new MessageRequired { Required = "" }),

            new SchemaInputAttrMsgs("CertificateUsage.Disallowed", FieldType.checkbox,
                "Untrusted Certificates (Disallowed)",
                    $"Contains certificates that Windows explicitly does NOT trust - revoked or malicious certificates. Usually empty unless actively blocking specific certificates. (Enum = {StoreName.Disallowed})",
                attr: new AttributeShowOnCheckbox("CertificateUsage.StoreLocationLocalMachine"),
                msgs: new MessageRequired { Required = "" }),

            new SchemaInputAttrMsgs("CertificateUsage.AddressBook", FieldType.checkbox,
                "Other People (AddressBook)",
                $"Contains certificates for S/MIME email encryption contacts. Rarely used in server environments. (Enum = {StoreName.AddressBook})",
                    attr: new AttributeShowOnCheckbox("CertificateUsage.StoreLocationLocalMachine"),
                    msgs: new MessageRequired { Required = "" }),};
        }

        /// <summary>
        /// The certificate store location
        /// </summary>
        /// <returns></returns>
        static List<ISchema> CertificateStoreLocation()
        {
            // WindowsIdentity.GetCurrent().Name is evaluated each time this method runs. The
            // checkbox label and the display-name example therefore show the account of the
            // process building the schema, not a fixed name. The display-name field is shown and
            // required only while the current-user checkbox is checked. The impersonated-user
            // repeat is shown only while StoreLocationOtherUsers is checked, and its new items
            // start enabled with empty names and password.
            return new List<ISchema>
            {
            // Current User Certificate Store (Agent Service Account - Local Machine Only)
            new SchemaInput(property: "CertificateUsage.StoreLocationCurrentUser", fieldType: FieldType.checkbox, label: $"<i class='fa fa-fw fa-user'></i> Monitor Agent Service Account Personal Store ({WindowsIdentity.GetCurrent().Name}) - LOCAL MACHINE ONLY", description: "When checked, monitor certificates in the Personal (My) store of this service account on the LOCAL machine where the agent is installed. Remote user certificate access is NOT supported by .NET Framework. This option can only be enabled in ONE group across all configurations."),

            new SchemaInputAttrMsgs(property: "CertificateUsage.CurrentUserDisplayName", fieldType: FieldType.text, label: "Display Name for Agent Service Account (Local Only)", description: $"User-friendly name shown in Monitor Views for the LOCAL machine only. Used to build resource name as 'localhost\\displayname' (e.g., 'GallerelService' instead of '{WindowsIdentity.GetCurrent().Name}'). Remote user certificate access is not supported.",
                attr: new AttrShowRequiredOnCheckbox("CertificateUsage.StoreLocationCurrentUser"),
                msgs: new MessageRequired { Required = "Display name is required (Certificate Current User Display Name)" }),

            // Impersonated User Certificate Store - LOCAL ONLY
            new SchemaInput(property: "CertificateUsage.StoreLocationOtherUsers", fieldType: FieldType.checkbox, label: "Impersonated users - LOCAL MACHINE ONLY", description: "When checked, monitor Personal (My) store for each impersonated user configured below on the LOCAL machine where the agent is installed. CRITICAL: User certificate access is NOT supported remotely by .NET Framework. Groups with impersonation can only contain ONE server (localhost). This option can only be enabled in ONE group across all configurations. To monitor user certificates on other servers, install separate agent instances on those servers."),

            new SchemaRepeatAttr(property: "CertificateUsage.OtherUsers",
                label: "Impersonated user accounts (Local Only)",
                description: "List of user accounts to impersonate for monitoring their Personal (My) store certificates on the LOCAL machine where the agent is installed.",
                schema: ImpersonatedUserRepeat(),
                modelTemplate: new Models.Settings.User { Enabled = true, DisplayName = string.Empty, DomainUser = string.Empty, Password = string.Empty },
                attr: new AttributeShowOnCheckbox("CertificateUsage.StoreLocationOtherUsers"))
            };
        }

        /// <summary>
        /// Builds the per-item schema for the impersonated-user repeat in CertificateStoreLocation.
        /// The result is an accordion holding an Enabled checkbox and the DisplayName, DomainUser
        /// and Password fields.
        /// </summary>
        static List<ISchema> ImpersonatedUserRepeat()
        {
            // As in RepeatSpecificCertificatesSchema, one accordion wraps all fields of a single
            // repeated item.
            var container = new SchemaContainers(ContainerType.accordion);

            // The three text fields share the same two conditions. The show condition needs only
            // the item's Enabled and the group's StoreLocationOtherUsers. NgRequired additionally
            // needs the group's CertificateUsage.Enabled and the group's own Enabled. So when
            // certificate monitoring or the whole group is switched off, the credentials stay
            // visible but may be left blank; when all four are true, each field must be filled.
            // Any change to one field's conditions has to be repeated on the other two to keep
            // them consistent.
            var credentialsSchema = new List<ISchema>
            {
                new SchemaInput(property: "Enabled", fieldType: FieldType.checkbox, label: "Enabled", description: "When checked, Certificates in the personal store for this account is included in the Monitoring"),

                new SchemaInputAttrMsgs("DisplayName", fieldType: FieldType.text, label: "Display Name", description: "User-friendly name for the Domain User",
                    attr: new AttrShowRequiredOnCheckbox(checkbox: "Enabled && $AutoField.this.Groups[$parent.$index].CertificateUsage.StoreLocationOtherUsers") { NgRequired = "$data.Enabled && $AutoField.this.Groups[$parent.$index].CertificateUsage.StoreLocationOtherUsers && $AutoField.this.Groups[$parent.$index].CertificateUsage.Enabled && $AutoField.this.Groups[$parent.$index].Enabled" },
                    msgs: new MessageRequired { Required = "Display name is required (Specific Certificate Domain User Display Name)" }),

                new SchemaInputAttrMsgs("DomainUser", fieldType: FieldType.text, label: "Domain User", description: "The name of the Windows user account. Format: DOMAIN\\User",
                    attr: new AttrShowRequiredOnCheckbox(checkbox: "Enabled && $AutoField.this.Groups[$parent.$index].CertificateUsage.StoreLocationOtherUsers") { NgRequired = "$data.Enabled && $AutoField.this.Groups[$parent.$index].CertificateUsage.StoreLocationOtherUsers && $AutoField.this.Groups[$parent.$index].CertificateUsage.Enabled && $AutoField.this.Groups[$parent.$index].Enabled" },
                    msgs: new MessageRequired { Required = "DOMAIN\\User is required (Specific Certificate Domain User)" }),

                new SchemaInputAttrMsgs("Password", fieldType: FieldType.password, label: "Password", description: "The password for the provided domain user. This password is encrypted when saved in the configuration file.",
                    attr: new AttrShowRequiredOnCheckbox(checkbox: "Enabled && $AutoField.this.Groups[$parent.$index].CertificateUsage.StoreLocationOtherUsers") { NgRequired = "$data.Enabled && $AutoField.this.Groups[$parent.$index].CertificateUsage.StoreLocationOtherUsers && $AutoField.this.Groups[$parent.$index].CertificateUsage.Enabled && $AutoField.this.Groups[$parent.$index].Enabled" },
                    msgs: new MessageRequired { Required = "Password is required (Specific Certificate Domain User Password)" }),
            };

            // The header shows the entry's DisplayName, found through the group index
            // ($parent.$index) and the user index ($index) under CertificateUsage.OtherUsers. This
            // matches the repeat's property path in CertificateStoreLocation. A new user has an
            // empty DisplayName from the template, so the header shows only the prefix until a
            // name is typed.
            container.AddSchemaInContainer("accordionOtherUsers", "User: {{$AutoField.this.Groups[$parent.$index].CertificateUsage.OtherUsers[$index].DisplayName}}", credentialsSchema);

            // A one-element list again, which is the form SchemaRepeatAttr receives as its schema
            // argument in CertificateStoreLocation.
            return [container];
        }

        /// <summary>
        /// The certificate limit
        /// </summary>
        /// <returns></returns>
        static List<ISchema> CertificateLimit()
        {
            // The tab container holds every certificate settings page. It is not returned directly
            // but as the second element of defaultContainer.
            var container = new SchemaContainers(ContainerType.tab);

            // defaultContainer is the list this method returns: the enable checkbox at index 0 and
            // the tab container at index 1.
            var defaultContainer = new List<ISchema>();

            // Default container
            defaultContainer.Add(new SchemaCheckbox(property: "CertificateUsage.Enabled", label: "Enable Certificate monitoring", description: "When checked, monitor the certificates for the specified Windows Server"));
            // The container is added to the list before any tab is attached. The
            // AddSchemaInContainer calls below work on the same container variable, so the
            // returned order stays checkbox first, then the tabs.
            defaultContainer.Add(container);

            // Tabbed Container
            container.AddSchemaInContainer("certificateGeneralTab", containerName: "<span><i class=\"fa fa-fw fa-gear\" title=\"Configure basic certificate monitoring settings including expiration thresholds, time spans for warnings and errors, and specific certificate overrides\"></i></span> General", schemas: CertificatesGeneral());
            // For each tab, the first argument is its key and containerName its HTML header; the
            // title attribute on the icon span gives the hover text. This tab carries the master
            // Local Machine checkbox and the store checkboxes from CertificateStoreFolders.
            container.AddSchemaInContainer("storesNamesTab", containerName: "<span><i class=\"fa fa-fw fa-folder-tree\" title=\"Select which certificate stores to monitor (My, Root, CA, TrustedPublisher, WebHosting, etc.) and enable/disable Local Machine certificate scanning\"></i></span> Store Name (Folders)", schemas: CertificateStoreFolders());
            // The user-accounts tab holds the current-user and impersonated-user options from
            // CertificateStoreLocation, including the nested accordion of user credentials.
            container.AddSchemaInContainer("storesLocationTab", containerName: "<span><i class=\"fa fa-fw fa-user-group\" title=\"Monitor certificates in user-specific stores on the LOCAL machine where the agent is installed. Remote user certificate access is NOT supported by .NET Framework.\"></i></span> User Accounts (Local Only)", schemas: CertificateStoreLocation());
            // The revocation header uses a fa-layers span that stacks the word Revoked, shrunk and
            // rotated through data-fa-transform, over a certificate icon. Here the title sits on
            // the layer span, while the other tabs put it on the icon.
            container.AddSchemaInContainer("revocationModeTab", containerName: "<span class=\"fa-layers fa-fw\" title=\"Configure certificate revocation checking including CRL/OCSP validation, enhanced revocation diagnostics, and alerts for expired CRLs or OCSP responder failures\"><i class=\"fa fa-fw fa-certificate\"></i><span class=\"fa-layers-text fa-inverse\" data-fa-transform=\"shrink-11.5 rotate--30\" style=\"font-weight:900\">Revoked</span></span> Revocation", schemas: Revocation());

            // Validation tabs
            container.AddSchemaInContainer("privateKeyHealthTab", containerName: "<span><i class=\"fa fa-fw fa-key\" title=\"Monitor private key health including detection of missing keys, exportable keys (security risk), and enforcement of minimum key length requirements\"></i></span> Private Key Health", schemas: PrivateKeyHealth());
            // The cryptography tab's fields come from WeakCryptography, and its header follows the
            // same icon-and-title pattern as the others.
            container.AddSchemaInContainer("weakCryptographyTab", containerName: "<span><i class=\"fa fa-fw fa-shield-check\" title=\"Detect weak or deprecated cryptography including MD5/SHA-1 signatures, weak RSA keys, and enforce minimum key size requirements for RSA and ECC algorithms\"></i></span> Cryptography", schemas: WeakCryptography());
            // The chain validation tab takes its fields from ChainValidation.
            container.AddSchemaInContainer("chainValidationTab", containerName: "<span><i class=\"fa fa-fw fa-sitemap\" title=\"Validate certificate chains including untrusted roots, missing intermediate certificates, and expired intermediates with actionable recommendations\"></i></span> Chain Validation", schemas: ChainValidation());
            // The purpose tab takes its fields from CertificatePurpose; the ampersand in its label
            // is plain text inside the header HTML.
            container.AddSchemaInContainer("certificatePurposeTab", containerName: "<span><i class=\"fa fa-fw fa-certificate\" title=\"Validate certificate purpose and Enhanced Key Usage (EKU) extensions including Server Authentication for web certificates and Code Signing for executables\"></i></span> Purpose & EKU", schemas: CertificatePurpose());
            // The IIS bindings tab takes its fields from IISCertificateBindings.
            container.AddSchemaInContainer("iisBindingsTab", containerName: "<span><i class=\"fa fa-fw fa-server\" title=\"Validate IIS HTTPS bindings to ensure certificates are properly assigned to websites and detect unbound certificates or binding mismatches\"></i></span> IIS Bindings", schemas: IISCertificateBindings());
            // Duplicates is the last of ten tabs: four configuration pages (General, Store Name,
            // User Accounts, Revocation) followed by six validation pages. Tabs are attached in
            // call order, so reordering these calls changes the order of the pages.
            container.AddSchemaInContainer("duplicatesTab", containerName: "<span><i class=\"fa fa-fw fa-clone\" title=\"Detect duplicate certificates across stores based on thumbprint, subject, or serial number to identify redundant or potentially problematic certificate installations\"></i></span> Duplicates", schemas: DuplicateCertificates());

            // The caller receives the enable checkbox and the fully populated tab container as one
            // list.
            return defaultContainer;
        }
    }
}
