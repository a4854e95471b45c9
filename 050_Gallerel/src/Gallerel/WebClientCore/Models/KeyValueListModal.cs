/*
 * String settings for a key/value list modal: element and label ids, title and text, the OK
 * handler, API state and message, and the list.
 */
namespace Gallerel.WebClientCore.Models;

public class KeyValueListModal
{
    public string KeyValueListModalId { get; set; }
    public string AriaLabelledBy { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
    public string OkClick { get; set; }
    public string ApiState { get; set; }
    public string ApiMessage { get; set; }
    public string List { get; set; }
}
