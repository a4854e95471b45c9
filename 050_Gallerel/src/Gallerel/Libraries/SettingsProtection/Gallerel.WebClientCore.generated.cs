/*
 * Declares the contracts and enums the web client builds on: a service that persists settings,
 * either as one SettingsRoot or one settings model at a time, and an API-call controller that
 * supplies base addresses and prepares outgoing HttpWebRequest objects. It also declares feature
 * bit values, modal and panel view contracts, and the AI assistant services for settings, chat
 * clients, conversation history and access tokens. Only signatures appear here, so all behavior
 * comes from the implementing classes.
 */
namespace Gallerel.Libraries.SettingsProtection {
    public interface ISaveProtectedSettingsService {
        System.Threading.Tasks.Task SaveAsync(SettingsRoot settingsRoot);
        string Serialize(SettingsRoot settingsRoot);
        System.Threading.Tasks.Task<string> ReadPersistedAsync();
        System.Threading.Tasks.Task SaveAsync(Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel secretManagementModel);
        System.Threading.Tasks.Task SaveAsync(Gallerel.Libraries.AspNetCore.SettingsModels.AuthenticationSettingsModel authenticationSettingsModel);
        System.Threading.Tasks.Task SaveAsync(Gallerel.Libraries.AspNetCore.SettingModels.ConnectionStringsSettingsModel connectionStringsSettingsModel);
        System.Threading.Tasks.Task SaveAsync(Gallerel.WebClientCore.SettingsModel.BrandingSettingsModel brandingSettingsModel);
        System.Threading.Tasks.Task SaveAsync(Gallerel.WebClientCore.SettingsModel.McpSettingsModel mcpSettingsModel);
        System.Threading.Tasks.Task SaveAsync(Gallerel.Libraries.AspNetCore.SettingsModels.ServicesSettingsModel servicesSettingsModel);
        System.Threading.Tasks.Task SaveAsync(Gallerel.Libraries.AspNetCore.SettingModels.LoggingSettingsModel loggingSettingsModel);
        System.Threading.Tasks.Task SaveAsync(Gallerel.Libraries.AspNetCore.SettingModels.AllowedHostsSettingsModel allowedHostsSettingsModel);
        /// <summary>
        /// The combined SaveAsync and Serialize overloads take every section model in one call, in
        /// the same order as the single-model SaveAsync overloads above.
        /// </summary>
        System.Threading.Tasks.Task SaveAsync(Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel secretManagementModel, Gallerel.Libraries.AspNetCore.SettingsModels.AuthenticationSettingsModel authenticationSettingsModel, Gallerel.Libraries.AspNetCore.SettingModels.ConnectionStringsSettingsModel connectionStringsSettingsModel, Gallerel.WebClientCore.SettingsModel.BrandingSettingsModel brandingSettingsModel, Gallerel.WebClientCore.SettingsModel.McpSettingsModel mcpSettingsModel, Gallerel.Libraries.AspNetCore.SettingsModels.ServicesSettingsModel servicesSettingsModel, Gallerel.Libraries.AspNetCore.SettingModels.LoggingSettingsModel loggingSettingsModel, Gallerel.Libraries.AspNetCore.SettingModels.AllowedHostsSettingsModel allowedHostsSettingsModel);
        string Serialize(Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel secretManagementModel, Gallerel.Libraries.AspNetCore.SettingsModels.AuthenticationSettingsModel authenticationSettingsModel, Gallerel.Libraries.AspNetCore.SettingModels.ConnectionStringsSettingsModel connectionStringsSettingsModel, Gallerel.WebClientCore.SettingsModel.BrandingSettingsModel brandingSettingsModel, Gallerel.WebClientCore.SettingsModel.McpSettingsModel mcpSettingsModel, Gallerel.Libraries.AspNetCore.SettingsModels.ServicesSettingsModel servicesSettingsModel, Gallerel.Libraries.AspNetCore.SettingModels.LoggingSettingsModel loggingSettingsModel, Gallerel.Libraries.AspNetCore.SettingModels.AllowedHostsSettingsModel allowedHostsSettingsModel);
    }
}
namespace Gallerel.WebClientCore.Common {
    public interface IApiCallController {
        string WebApiBaseAddress {
            get;
        }
        string WebClientAddress {
            get;
        }
        /// <summary>
        /// PrepareRequest returns void, so any preparation has to be applied directly to the
        /// request object passed in.
        /// </summary>
        void PrepareRequest(System.Net.HttpWebRequest request);
    }
}
namespace Gallerel.WebClientCore.Helpers {
    /// <summary>
    /// Each single feature is a distinct power of two, so features combine bitwise and the
    /// composite members below are sums of them.
    /// </summary>
    public enum GallerelFeatures : int {
        None = 0,
        Log = 1,
        Monitor = 2,
        Repository = 4,
        BPM = 8,
        Mapify = 16,
        Branding = 32,
        DashboardPlugins = 64,
        /// <summary>
        /// AllBase is 7, which is Log (1) plus Monitor (2) plus Repository (4).
        /// </summary>
        AllBase = 7,
        /// <summary>
        /// AllPlus is 31, which is AllBase (7) plus BPM (8) plus Mapify (16).
        /// </summary>
        AllPlus = 31,
        /// <summary>
        /// All is 127, the sum of every flag from Log (1) through DashboardPlugins (64); Metrify
        /// (128) lies outside it, so a check against All does not cover Metrify.
        /// </summary>
        All = 127,
        Metrify = 128,
    }
}
namespace Gallerel.WebClientCore.Models {
    public interface IRepositoryItemViewModel {
        PermittedCreateOrModify PermittedCreateOrModify {
            get;
            set;
        }
    }
    /// <summary>
    /// Numbering starts at 1 with no zero member, so default(LogServiceHelpCodes) is 0 and matches
    /// no named value.
    /// </summary>
    public enum LogServiceHelpCodes : int {
        ServiceOnline = 1,
        ServiceOffline = 2,
    }
}
namespace Gallerel.WebClientCore.Models.Modals.Contracts {
    public interface IBaseModel {
        string ModalId {
            get;
            set;
        }
        string Title {
            get;
            set;
        }
        string ModalExpression {
            get;
            set;
        }
        string HeaderActionsPartial {
            get;
            set;
        }
        /// <summary>
        /// WriteIcon returns an HtmlString, which Razor writes out without HTML-encoding it.
        /// </summary>
        Microsoft.AspNetCore.Html.HtmlString WriteIcon();
    }
    /// <summary>
    /// IEditModal adds only JSManager to the members of IBaseModel.
    /// </summary>
    public interface IEditModal : IBaseModel {
        string JSManager {
            get;
            set;
        }
    }
}
namespace Gallerel.WebClientCore.Models.Panels {
    /// <summary>
    /// Center is 0 and is therefore the default value; None is 3, not the default.
    /// </summary>
    public enum PanelPosition : int {
        Center = 0,
        Right = 1,
        Left = 2,
        None = 3,
    }
}
namespace Gallerel.WebClientCore.Services.Mcp {
    public interface IAiSettingsProvider {
        /// <summary>
        /// Every member takes the AssistantCaller first and a CancellationToken last, and SaveAsync
        /// reports its outcome as an AiSaveResult rather than returning nothing.
        /// </summary>
        System.Threading.Tasks.Task<Gallerel.Libraries.Model.Config.SystemParameters.AiFlags> GetFlagsAsync(AssistantCaller caller, System.Threading.CancellationToken ct);
        System.Threading.Tasks.Task<AiChatSettings> LoadAsync(AssistantCaller caller, System.Threading.CancellationToken ct);
        System.Threading.Tasks.Task<AiSaveResult> SaveAsync(AssistantCaller caller, Gallerel.Libraries.Model.Config.SystemParameters.AiConfig config, System.Threading.CancellationToken ct);
    }
    public interface IChatClientFactory {
        Microsoft.Extensions.AI.IChatClient Build(AssistantCaller caller);
    }
    public interface IConversationStore {
        /// <summary>
        /// Every member takes owner and id together, so callers must pass both to address a
        /// conversation.
        /// </summary>
        bool IsKnown(string owner, string id);
        ConversationSnapshot Begin(string owner, string id);
        /// <summary>
        /// Complete takes the generation number along with the user and assistant messages and
        /// returns a bool to tell the caller whether the exchange was accepted.
        /// </summary>
        bool Complete(string owner, string id, long generation, Microsoft.Extensions.AI.ChatMessage userMessage, Microsoft.Extensions.AI.ChatMessage assistantMessage);
        bool Seed(string owner, string id, System.Collections.Generic.IReadOnlyList<Microsoft.Extensions.AI.ChatMessage> messages);
        void Forget(string owner, string id);
    }
    public interface IMcpTokenProvider {
        /// <summary>
        /// Both the session and the returned token are nullable, and the CancellationToken defaults
        /// when omitted.
        /// </summary>
        System.Threading.Tasks.Task<string?> GetAccessTokenAsync(string scope, AssistantSessionTokens? session, System.Threading.CancellationToken ct = default);
    }
}
