/*
 * Enums describing network resources; ResourceScope starts at 1, so its unnumbered members take 2
 * through 5, while the other enums set every value explicitly.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Helpers;

public enum ResourceScope
{
    Connected = 1,
    GlobalNetwork,
    Remembered,
    Recent,
    Context
}

public enum ResourceType
{
    Any = 0,
    Disk = 1,
    Print = 2,
    Reserved = 8
}

public enum ResourceDisplaytype
{
    Generic = 0,
    Domain = 1,
    Server = 2,
    Share = 3,
    File = 4,
    Group = 5,
    Network = 6,
    Root = 7,
    Shareadmin = 8,
    Directory = 9,
    Tree = 10,
    Ndscontainer = 11
}
