/*
 * Holds the licence activation input: a customer name and a product key.
 */
namespace Gallerel.WebApiCore.ApiControllers.Dtos;

public sealed class LicenseRequestDto
{
	public string CustomerName { get; set; }
	public string ProductKey { get; set; }
}
