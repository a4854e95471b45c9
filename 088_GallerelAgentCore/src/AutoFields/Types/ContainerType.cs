/*
 * Kinds of schema containers, whose names become type strings.
 */
namespace Gallerel.Agent.Core.AutoFields.Types
{
    public enum ContainerType
    {
        tab,
        accordion
    }
}
