/*
 * Container kinds; the capitalised names alias the two base values.
 */
namespace Gallerel.Libraries.Agent.AutoFields.Types
{
    public enum ContainerType
    {
        tab,
        accordion,
        Tabs = tab,
        Accordion = accordion,
        NavigationTabset = tab
    }
}
