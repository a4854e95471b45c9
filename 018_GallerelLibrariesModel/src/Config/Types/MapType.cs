namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Values are grouped by hundreds: repository items below 100, monitoring items from 100, logging
/// items from 200, and general configuration from 300.
/// </summary>
public enum MapType
{
    None = 0,
    Integration = 1,
    System = 2,
    Service = 3,
    Contract = 4,
    TransportContract = 5,
    MessageType = 6,
    EndPoint = 7,
    BPM = 8,
    Domain = 9,
    CustomMetaData = 10,
    Article = 11,
    ArticleTag = 12,
    ComponentType = 13,
    C4DiagramSet = 14,
    C4Diagram = 15,

    /// <summary>
    /// Jumping to 100 leaves room for the repository block to grow up to 99.
    /// </summary>
    Resource = 100,
    MonitorView = 101,
    MonitorAgent = 102,
    Application = 103,
    Category = 104,
    Alarm = 105,

    LogView = 200,
    LogAgent = 201,
    SearchField = 202,
    SearchFieldExpression = 203,
    LogStatusCode = 204,
    DisplayFieldConfiguration = 205,
    DisplayField = 206,

    Stylesheet = 300,
    Role = 301,
    UserNotification = 302,
    TimeIntervalConfiguration = 303,
    TimeInterval = 304
}
