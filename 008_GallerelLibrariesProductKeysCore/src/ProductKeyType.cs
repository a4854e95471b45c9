/*
 * Product key kinds; ProductKeyRSA.IsValid exempts only Full from expiry.
 */
namespace Gallerel.Libraries.ProductKeysCore
{
    public enum ProductKeyType
    {
        Trial,
        Rental,
        Developer,
        Full
    }
}
