/*
 * Shared file defaults for link target and delivery behavior, plus allowed MIME types; the list
 * starts empty.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.SystemParameters;

public class SharedFilePolicy
{
    public SharedFileLinkTarget DefaultLinkTarget { get; set; }
    public SharedFileDeliveryBehavior DefaultDeliveryBehavior { get; set; }
    public List<string> AllowedMimeTypes { get; set; } = new();
}
