using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebClientCore.Models.Config;

/// <summary>
///     Message Type model
/// </summary>
/// <seealso cref="RepositoryItem" />
[Serializable]
public class MessageTypeDto : RepositoryItem
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MessageTypeDto" /> class.
    /// </summary>
    public MessageTypeDto()
    {
        // New message types start active.
        IsActive = true;
    }

    /// <summary>
    ///     Which message encoding type should be used when we try to decode the message.
    /// </summary>
    /// <value>
    ///     The message encoding type.
    /// </value>
    public MessageEncodingType MessageEncodingType { get; set; } = MessageEncodingType.Base64;

    /// <summary>
    /// Gets or sets the message type identifier.
    /// </summary>
    /// <value>
    /// The message type identifier.
    /// </value>
    public int? MessageTypeId { get; set; }

    /// <summary>
    ///     If a Maintenance Window is used, this parameter is not used.
    /// </summary>
    /// <value>
    ///     The days to keep events.
    /// </value>
    public int? DaysToKeepEvents { get; set; }

    /// <summary>
    /// Gets or sets the days to keep event bodies.
    /// </summary>
    /// <value>
    /// The days to keep bodies.
    /// </value>
    public int? DaysToKeepBodies { get; set; }

    /// <summary>
    ///     How many days do we wanna keep the context?
    /// </summary>
    /// <value>
    ///     The days to keep context.
    /// </value>
    public int? DaysToKeepContext { get; set; }

    /// <summary>
    /// Gets or sets the max seen size.
    /// </summary>
    /// <value>
    /// The max seen size.
    /// </value>
    public long MaxSeenSize { get; set; }

    /// <summary>
    /// Gets or sets the size of the max seen recent.
    /// </summary>
    /// <value>
    /// The size of the max seen recent.
    /// </value>
    public long MaxSeenRecentSize { get; set; }

    /// <summary>
    /// Gets or sets the max seen last reset date.
    /// </summary>
    /// <value>
    /// The max seen last date.
    /// </value>
    public DateTime? MaxSeenRecentDate { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [reset maximum seen size].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [reset maximum seen size]; otherwise, <c>false</c>.
    /// </value>
    public bool ResetMaxSeenSize { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [reset maximum seen recent size].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [reset maximum seen recent size]; otherwise, <c>false</c>.
    /// </value>
    public bool ResetMaxSeenRecentSize { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [maximum seen recent size exceeds limit].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [maximum seen recent size exceeds limit]; otherwise, <c>false</c>.
    /// </value>
    public bool MaxSeenRecentSizeExceedsLimit { get; set; }

    /// <summary>
    ///     Gets or sets the stylesheets.
    /// </summary>
    /// <value>
    ///     The stylesheets.
    /// </value>
    public IList<Stylesheet> Stylesheets { get; set; }

    /// <summary>
    ///     Services for this message type
    /// </summary>
    /// <value>
    ///     The services.
    /// </value>
    public IList<Service> Services { get; set; }

    /// <summary>
    ///     A SearchField could contain XPath/Regex etc to get an attribute from the messagetype, instead of evaluate each
    ///     instance of the system with the same log.
    /// </summary>
    /// <value>
    ///     The search field settings.
    /// </value>
    public IList<SearchField> SearchFields { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is system property.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is system property; otherwise, <c>false</c>.
    /// </value>
    public bool IsSystemProperty
    {
        // Only an id of exactly 0 marks a system property. A null id, as on an unsaved item, does
        // not.
        get { return this.MessageTypeId == 0; }
    }

    /// <summary>
    /// Gets or sets the event count.
    /// </summary>
    /// <value>
    /// The event count.
    /// </value>
    public long? EventCount { get; set; }

    /// <summary>
    /// Gets or sets the event first seen.
    /// </summary>
    /// <value>
    /// The event first seen.
    /// </value>
    public DateTime? EventFirstSeen { get; set; }

    /// <summary>
    /// Gets or sets the event last seen.
    /// </summary>
    /// <value>
    /// The event last seen.
    /// </value>
    public DateTime? EventLastSeen { get; set; }

    /// <summary>
    /// Gets or sets the log point.
    /// </summary>
    /// <value>
    /// The log point.
    /// </value>
    public List<LogPoint> LogPoints { get; set; }

    /// <summary>
    /// Identifies this item to code that dispatches on config item type.
    /// </summary>
    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.MessageType;
    }
}
