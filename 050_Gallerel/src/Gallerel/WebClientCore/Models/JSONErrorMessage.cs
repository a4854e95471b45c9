/*
 * A short error message plus optional detail text, for errors returned as JSON.
 */
namespace Gallerel.WebClientCore.Models;

public class JsonErrorMessage
{
    public string? Message { get; set; }
    public string? MessageDetail { get; set; }
}
