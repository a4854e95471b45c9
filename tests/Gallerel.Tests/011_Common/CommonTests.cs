/*
 * Tests for shared library helpers: refusal of a serial key that is not properly signed or not
 * base64, masking of the password in connection strings, and a compress-then-decompress round trip
 * of a stream.
 */
using System.Text;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.ProductSecurity;

namespace Gallerel.Tests.Common;

public class CommonTests
{
    [Fact]
    public void UnsignedOrMalformedSerialKeyIsRefused()
    {
        var part = Convert.ToBase64String(Encoding.UTF8.GetBytes("IabFDxy-PQ0003123456S-1-abcdefghijklmnopqr-abcd-Aab30-aS"));
        // The key is a base64 body and a base64 signature part, joined by a colon.
        var key = part + ":" + Convert.ToBase64String(new byte[256]);

        var result = SerialKeyVerification.VerifyKey(3, "Customer", key);

        Assert.False(result.IsValid);
        // A refused key also comes back with an empty Key text.
        Assert.Equal("", result.Key);
        Assert.False(SerialKeyVerification.KeyIsValid(3, "Customer", key));
        Assert.False(SerialKeyVerification.KeyIsValid(3, "Customer", "not base64!"));
    }

    [Fact]
    public void PasswordIsHiddenInConnectionString()
    {
        Assert.Equal("Server=db;<The Password>;Database=x", Strings.HidePasswordInConnectionString("Server=db;Password=s3cret;Database=x"));
        // The pwd spelling is masked as well, and a password at the very end needs no trailing
        // semicolon.
        Assert.Equal("Server=db;<The Password>", Strings.HidePasswordInConnectionString("Server=db;pwd=s3cret"));
    }

    [Fact]
    public void CompressedStreamDecompressesToTheSameText()
    {
        var compressed = Streams.Compress(new MemoryStream(Encoding.UTF8.GetBytes("hello hello hello")));

        Assert.Equal("hello hello hello", Encoding.UTF8.GetString(Streams.Decompress(compressed).ToArray()));
    }
}
