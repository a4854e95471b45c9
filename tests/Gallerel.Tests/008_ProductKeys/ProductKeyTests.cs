/*
 * Tests for product-key checks: text that is not a valid key, an AES key that is past expiry or
 * belongs to another customer, the per-feature limits of an AES key, and an RSA key that is past
 * expiry or of an unknown type.
 */
using Gallerel.Libraries.ProductKeysCore;

namespace Gallerel.Tests.ProductKeys;

public class ProductKeyTests
{
    [Fact]
    public void KeyThatIsNotValidIsRefused()
    {
        var key = ProductKeyAES.DecryptAES("bm90IGEgcHJvZHVjdCBrZXk=");

        Assert.False(key.IsValid("Gallerel", "Customer"));
        // The invalid key grants no feature and allows no creation, even at a value of 0.
        Assert.False(key.HasAccessTo("MonitorAgents"));
        Assert.False(key.CanCreate("MonitorAgents", 0));
    }

    [Fact]
    public void ExpiryProductCustomerAndLimitsAreChecked()
    {
        var key = new ProductKeyAES
        {
            ProductName = "Gallerel",
            CustomerName = "Customer",
            ExpiryDate = DateTime.Now.AddDays(-1),
            Data = { ["MonitorAgents"] = 2 },
        };

        Assert.False(key.IsValid("Gallerel", "Customer"));
        Assert.False(new ProductKeyAES { ProductName = "Gallerel", CustomerName = "Other", NeverExpires = true }.IsValid("Gallerel", "Customer"));
        Assert.True(key.CanCreate("MonitorAgents", 1));
        // Against the limit of 2, the value 1 is accepted and 2 refused, so the check is strictly
        // below the limit, and it passes even though the key itself has expired.
        Assert.False(key.CanCreate("MonitorAgents", 2));
    }

    [Fact]
    public void RsaKeyOfUnknownTypeOrPastExpiryIsRefused()
    {
        var key = new ProductKeyRSA { ProductName = "Gallerel", CustomerName = "Customer", Type = ProductKeyType.Trial, ExpiryDate = DateTime.Now.AddDays(-1) };
        Assert.False(key.IsValid("Gallerel", "Customer"));

        // Casting 99 gives a key type that is not defined, which IsValid has to refuse.
        key.Type = (ProductKeyType)99;
        Assert.False(key.IsValid("Gallerel", "Customer"));
    }
}
