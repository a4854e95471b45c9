namespace Gallerel.WebClientCore.Controllers;

/// <summary>What an import template is for (the id the import page asks for).</summary>
public enum ImportPort
{
    Users,
    Roles,
    Integrations,
    Services,
    EndPoints,
    MessageTypes,
    Systems,
    Contracts,
    CustomFields,
    CustomUIElement,
    LogAgents,
    WikiArticles
}
