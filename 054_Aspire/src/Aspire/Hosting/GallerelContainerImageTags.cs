namespace Aspire.Hosting;

/// <summary>
/// The image tag of the Gallerel service containers and the DB-init job; <c>WithImageTag</c> replaces it.
/// </summary>
public static class GallerelContainerImageTags
{
    public const string Tag = "latest";
}
