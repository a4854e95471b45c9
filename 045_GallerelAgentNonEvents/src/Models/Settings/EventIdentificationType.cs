namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// How an expected event narrows its kind down to its name in the display
/// text - <see cref="EndPointId"/> names by the endpoint alone, a search field
/// by the body name and value that the event pairs with.
/// </summary>
public enum EventIdentificationType
{
    /// <summary>
    /// The bare kind of event, configured with no identification - no endpoint
    /// and no search field.
    /// </summary>
    MessageTypeOnly,

    /// <summary>
    /// The event is an endpoint identity - the kind plus the endpoint id.
    /// </summary>
    EndPointId,

    /// <summary>
    /// The event carries a search field - the kind plus the field's body name
    /// and value.
    /// </summary>
    SearchFieldName,
}
