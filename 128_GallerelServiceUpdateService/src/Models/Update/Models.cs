/*
 * Plain data shapes for the update client and the update service: accounts, package uploads,
 * configuration rows and the changes to an installed application's .config file. UpdateHelper in
 * the client fills and posts some of them. It sets Account passwords, builds ZipFile or DacPacFile
 * bodies for the upload operations, and gives a service or web application an AppConfig when it
 * has none. Account.IsValid is the only member here that computes anything; every other member is
 * a settable property.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Gallerel.Libraries.Common.Windows.Security;
using Gallerel.Libraries.Models.Update.Types;

namespace Gallerel.Libraries.Models.Update
{
    /// <summary>
    /// A Windows or SQL account, DOMAIN\name or name@domain.
    /// </summary>
    public class Account
    {
        public string Name { get; set; }

        /// <summary>
        /// May be null; UpdateHelper.SetPassword fills it from the typed accounts whose Name
        /// matches this Name, ignoring case.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Sets error to a message when Name is null, empty or only whitespace, otherwise to null,
        /// and returns whether error is null, so one call gives both answers; Password is not
        /// checked, so an account with no password is valid.
        /// </summary>
        public bool IsValid(out string error)
        {
            error = string.IsNullOrWhiteSpace(Name) ? "The account name is empty" : null;
            return error == null;
        }
    }

    public class AutocompleteInformation
    {
        public string Value { get; set; }

        public string Description { get; set; }
    }
}

namespace Gallerel.Libraries.Models.Update.DatabaseServer
{
    /// <summary>
    /// Carries only settable flags and paths; IsValid here is a stored value, unlike
    /// Account.IsValid, which computes its answer.
    /// </summary>
    public class TestConnection
    {
        public bool IsValid { get; set; }

        public bool IsAvailabilityGroup { get; set; }

        public string AvailabilityGroupName { get; set; }

        public string BackupPath { get; set; }

        public bool SeedingModeFullyAutomatic { get; set; }
    }
}

namespace Gallerel.Libraries.Models.Update.Artifacts
{
    /// <summary>
    /// An artifact's information as the update client shows it, with the Windows service's state when the artifact
    /// is a service.
    /// </summary>
    public class ExtendedArtifactInformation : Generic.Artifacts.ArtifactInformation
    {
        /// <summary>
        /// Nullable, so an artifact can carry no state at all; null is not one of the enum's
        /// members.
        /// </summary>
        public System.ServiceProcess.ServiceControllerStatus? ServiceStatus { get; set; }
    }
}

namespace Gallerel.Libraries.Models.Update.Upload
{
    /// <summary>
    /// A package sent as base64 in File, stored as upload/{Version}/{Filename}.
    /// </summary>
    public class ZipFile
    {
        /// <summary>
        /// The first folder level of the stored path; UpdateHelper copies it from the part's
        /// Version.
        /// </summary>
        public Version Version { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// The whole package, base64 encoded, so the body is about a third larger than the file
        /// itself.
        /// </summary>
        public string File { get; set; }
    }

    /// <summary>
    /// Has no members of its own; the type alone marks a database package, which UpdateHelper posts
    /// to DatabaseUpload instead of Upload.
    /// </summary>
    public class DacPacFile : ZipFile
    {
    }
}

namespace Gallerel.Libraries.Models.Update.Gallerel.Config
{
    /// <summary>
    /// One row of the configuration database, found by Key; SystemParametersHelper creates one with
    /// only Key set and leaves Database to the caller.
    /// </summary>
    public class SystemParameter
    {
        public Database Database { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        public string DataType { get; set; }

        public string Description { get; set; }
    }

    public class User
    {
        public Database Database { get; set; }

        public int? UserId { get; set; }

        public string DomainUserName { get; set; }

        public string Description { get; set; }
    }

    public class LogAgentSource
    {
        public Database Database { get; set; }

        public int? LogAgentSourceId { get; set; }

        public long LogAgentValueId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsDeleted { get; set; }

        public Model.Config.BizTalkLogAgent BizTalkLogAgent { get; set; }
    }

    /// <summary>
    /// An administrator as the install form lists it.
    /// </summary>
    public class InstallConfigureMiniUser
    {
        public string DomainUserName { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Names its database by a raw connection string rather than by a Database object, unlike the
    /// other sources here.
    /// </summary>
    public class QuickAddAgentSource
    {
        public string ConnectionString { get; set; }

        public string CurrentUser { get; set; }

        public string AgentName { get; set; }

        public string AgentUri { get; set; }

        public string ApiKey { get; set; }
    }

    public class InstallConfigureAdminSource
    {
        public Database Database { get; set; }

        public string CurrentUser { get; set; }

        public List<User> Administrators { get; set; }
    }
}

namespace Gallerel.Libraries.Models.Update.AppSettings
{
    /// <summary>
    /// none comes first, so it is the value of an Action that is never set; the lowercase and
    /// capitalized names are separate values, and a comparison must use the exact member.
    /// </summary>
    public enum SettingsAction
    {
        none,
        add,
        remove,
        Update,
        Delete,
        Add,
        Remove
    }

    /// <summary>
    /// One change to an installed application's .config file: the element found at XmlPath, which
    /// each kind of setting starts with the path of the element it stands for.
    /// </summary>
    public abstract class ConfigSetting
    {
        public SettingsAction Action { get; set; }

        /// <summary>
        /// An XPath from the document root; each derived constructor sets it except
        /// ConnectionString's, whose XmlPath stays null unless the caller sets it.
        /// </summary>
        public string XmlPath { get; set; }

        public XmlNode XmlNode { get; set; }
    }

    public class Add : ConfigSetting
    {
        public Add()
        {
            // Set in the constructor, so a setting built with an object initializer has the path
            // and can still overwrite it, because the initializer runs after the constructor.
            XmlPath = "/configuration/appSettings/add";
        }

        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class ConnectionString : ConfigSetting
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string ProviderName { get; set; }
    }

    public class EndPoint : ConfigSetting
    {
        public EndPoint()
        {
            // The path matches the endpoint elements under every service element, not those of a
            // single service.
            XmlPath = "/configuration/system.serviceModel/services/service/endpoint";
        }

        public string Name { get; set; }

        public string Address { get; set; }
    }

    public class Identity : ConfigSetting
    {
        public Identity()
        {
            XmlPath = "/configuration/system.web/identity";
        }

        public bool Impersonate { get; set; }

        public Account Account { get; set; }

        public bool WindowsAuthentication { get; set; }

        public bool AnonymousAuthentication { get; set; }

        public bool Encrypt { get; set; }
    }

    public class IdentityRaw : ConfigSetting
    {
        public IdentityRaw()
        {
            // Uses the same path as Identity but adds no fields, so it carries only the base
            // Action, XmlPath and XmlNode.
            XmlPath = "/configuration/system.web/identity";
        }
    }

    /// <summary>
    /// The .config file of an installed service or web application and the changes an update makes to it.
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// When a part has no AppConfig, UpdateHelper creates one holding only this file name.
        /// </summary>
        public string Filename { get; set; }

        public List<ConnectionString> ConnectionStrings { get; set; }

        public List<Add> AppSettings { get; set; }

        public List<EndPoint> EndPoints { get; set; }

        public Identity Identity { get; set; }
    }
}
