namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces
{
    /// <summary>
    /// Marks a class whose public dictionaries are the option lists a settings form binds to.
    /// </summary>
    public interface IValues
    {
    }
}
