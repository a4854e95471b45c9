/*
 * A status flag plus a message. Its name matches MVC's JsonResult, so qualify one of them where
 * both namespaces are imported.
 */
namespace Gallerel.WebClientCore.Models;

public class JsonResult
{
    public bool Status { get; set; }
    public string Message { get; set; }
}
