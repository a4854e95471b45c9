/*
 * Serial key kinds; Trial is 0, so it is the default.
 */
namespace Gallerel.Libraries.Models.Generic.ProductSecurity;

public enum SerialKeyType
{
	Trial = 0,
	Full = 1,
	Rental = 2,
	Developer = 3
}
