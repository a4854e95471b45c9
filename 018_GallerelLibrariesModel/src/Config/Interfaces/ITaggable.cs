namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// An item that carries tags.
/// </summary>
public interface ITaggable
{
    List<Tag> Tags { get; set; }
}
