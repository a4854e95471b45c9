/*
 * Holds the values that document macros are filled from, in groups: article metadata, environment
 * settings (customer, environment, product version, current user), a linked repository entity, a
 * live monitoring resource and a C4 diagram node. Every property is a plain settable value with no
 * validation, and unset strings and dates stay null. The Has flags read a few of these values to
 * tell which subject groups are usable. CopySubjectsFrom overwrites every non-article value from
 * another context, so one article's metadata can be combined with subjects gathered elsewhere.
 */
namespace Gallerel.Libraries.Core;

/// <summary>
/// Runtime inputs for document macro rendering.
/// </summary>
public sealed class DocumentMacroContext
{
    /// <summary>
    /// Gets or sets the article title.
    /// </summary>
    public string ArticleTitle
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the article description.
    /// </summary>
    public string ArticleDescription
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the article id.
    /// </summary>
    public int? ArticleId
    {
        // Nullable, so null means unset; no range is enforced here.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets when the article was last updated.
    /// </summary>
    public DateTime? ArticleUpdated
    {
        // Null means no update time is known; nothing here orders it against ArticleCreated.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets when the article was created.
    /// </summary>
    public DateTime? ArticleCreated
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the article URL.
    /// </summary>
    public string ArticleUrl
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the article slug.
    /// </summary>
    public string ArticleSlug
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets comma-separated tags for the linked entity.
    /// </summary>
    public string ArticleTags
    {
        // Kept as one unsplit string; it is an article field, so CopySubjectsFrom leaves it
        // untouched even though its summary ties it to the linked entity.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the customer configured in appsettings.
    /// </summary>
    public string CustomerName
    {
        // Copied by CopySubjectsFrom together with the other environment values, unlike the
        // article fields above.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the environment configured in appsettings.
    /// </summary>
    public string EnvironmentName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the product version resolved for the diagram.
    /// </summary>
    public string ProductVersion
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the current signed-in user.
    /// </summary>
    public string CurrentUserName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked entity display name.
    /// </summary>
    public string EntityName
    {
        // A non-blank EntityName alone makes HasEntityContext true; a name of only whitespace
        // counts as blank.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked entity type label.
    /// </summary>
    public string EntityType
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked entity id.
    /// </summary>
    public int? EntityId
    {
        // HasEntityContext also becomes true for any positive EntityId, even with no name. For
        // example, id 7 with a null name gives true, while id 0 with a blank name gives false.
        // Description, URL and the other entity fields never affect it.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked entity description.
    /// </summary>
    public string EntityDescription
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked entity URL.
    /// </summary>
    public string EntityUrl
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the C4 component type of the linked entity.
    /// </summary>
    public string EntityComponentType
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the rendered icon HTML for the linked entity when omitted from placeholders.
    /// </summary>
    public string EntityIconHtml
    {
        // Held as ready markup; this class neither builds nor escapes it.
        get;
        set;
    }

    /// <summary>
    /// Gets a value indicating whether an entity or resource link is available for tag and identity macros.
    /// </summary>
    public bool HasEntityContext => !string.IsNullOrWhiteSpace(EntityName) || EntityId is > 0;

    /// <summary>
    /// Gets a value indicating whether live resource subject values are available.
    /// </summary>
    public bool HasResourceContext => !string.IsNullOrWhiteSpace(ResourceName);

    /// <summary>
    /// Gets or sets the linked resource name.
    /// </summary>
    public string ResourceName
    {
        // HasResourceContext depends only on this value: a context with ResourceType or
        // ResourceState set but a blank ResourceName still reports no resource context.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked resource type label.
    /// </summary>
    public string ResourceType
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked resource environment.
    /// </summary>
    public string ResourceEnvironment
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked resource category.
    /// </summary>
    public string ResourceCategory
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked resource application.
    /// </summary>
    public string ResourceApplication
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked resource description.
    /// </summary>
    public string ResourceDescription
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets when the linked resource was created.
    /// </summary>
    public DateTime? ResourceCreated
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets when the linked resource was last updated.
    /// </summary>
    public DateTime? ResourceUpdated
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked resource agent name.
    /// </summary>
    public string ResourceAgentName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked resource log summary.
    /// </summary>
    public string ResourceLogText
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the linked resource state label.
    /// </summary>
    public string ResourceState
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the C4 diagram node title.
    /// </summary>
    public string NodeName
    {
        // HasNodeContext is true if any of NodeName, NodeComponentType or NodeEntityName is
        // non-blank; NodeType, NodeTechnology and the other node fields cannot make it true on
        // their own.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the C4 diagram node shape label.
    /// </summary>
    public string NodeType
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the C4 diagram node technology.
    /// </summary>
    public string NodeTechnology
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the C4 diagram node component type code.
    /// </summary>
    public string NodeComponentType
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the rendered icon HTML for the diagram node.
    /// </summary>
    public string NodeIconHtml
    {
        // Like EntityIconHtml, stored as given with no escaping or checks here.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the repository entity name bound to the diagram node.
    /// </summary>
    public string NodeEntityName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the repository entity type label bound to the diagram node.
    /// </summary>
    public string NodeEntityType
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the repository entity description bound to the diagram node.
    /// </summary>
    public string NodeEntityDescription
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the repository entity URL bound to the diagram node.
    /// </summary>
    public string NodeEntityUrl
    {
        get;
        set;
    }

    /// <summary>
    /// Gets a value indicating whether diagram node subject values are available.
    /// </summary>
    public bool HasNodeContext =>
        !string.IsNullOrWhiteSpace(NodeName) ||
        !string.IsNullOrWhiteSpace(NodeComponentType) ||
        !string.IsNullOrWhiteSpace(NodeEntityName);

    /// <summary>
    /// Copies linked entity fields from another context while preserving article fields.
    /// </summary>
    public DocumentMacroContext CopySubjectsFrom(DocumentMacroContext other)
    {
        // A null source leaves every value as it is and still returns this instance, so chained
        // calls keep working.
        if(other == null)
        {
            return this;
        }

        // Values are assigned even when the source holds null, so afterwards the subject fields
        // match the source exactly and any earlier values here are lost. The environment group is
        // copied along with the subjects.
        CustomerName = other.CustomerName;
        EnvironmentName = other.EnvironmentName;
        ProductVersion = other.ProductVersion;
        CurrentUserName = other.CurrentUserName;
        EntityName = other.EntityName;
        EntityType = other.EntityType;
        EntityId = other.EntityId;
        EntityDescription = other.EntityDescription;
        EntityUrl = other.EntityUrl;
        EntityComponentType = other.EntityComponentType;
        EntityIconHtml = other.EntityIconHtml;
        // The resource fields are copied as a whole group, so afterwards HasResourceContext
        // reflects only the source's ResourceName.
        ResourceName = other.ResourceName;
        ResourceType = other.ResourceType;
        ResourceEnvironment = other.ResourceEnvironment;
        ResourceCategory = other.ResourceCategory;
        ResourceApplication = other.ResourceApplication;
        ResourceDescription = other.ResourceDescription;
        ResourceCreated = other.ResourceCreated;
        ResourceUpdated = other.ResourceUpdated;
        ResourceAgentName = other.ResourceAgentName;
        ResourceLogText = other.ResourceLogText;
        ResourceState = other.ResourceState;
        // The node fields, including the bound repository entity values, follow the same rule. A
        // property added to the entity, resource or node groups must also be added to this list,
        // or it will not be carried over.
        NodeName = other.NodeName;
        NodeType = other.NodeType;
        NodeTechnology = other.NodeTechnology;
        NodeComponentType = other.NodeComponentType;
        NodeIconHtml = other.NodeIconHtml;
        NodeEntityName = other.NodeEntityName;
        NodeEntityType = other.NodeEntityType;
        NodeEntityDescription = other.NodeEntityDescription;
        NodeEntityUrl = other.NodeEntityUrl;
        // Returns the receiver rather than a new object. The values ArticleTitle through
        // ArticleTags had before the call are unchanged, and the source is not modified.
        return this;
    }
}
