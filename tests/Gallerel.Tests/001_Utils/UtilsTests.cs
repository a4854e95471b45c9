/*
 * Unit tests for shared utility code: GZip packing and pass-through, content-based ETags, XSD
 * validation of XML streams, a private database size helper reached through reflection, and
 * data-annotation validation of an entity. Each test builds its own input, so the tests share no
 * state.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Utils;
using Gallerel.Libraries.Utils.Validation;

namespace Gallerel.Tests.Utils;

public class UtilsTests
{
    [Fact]
    public void GZipRoundTripsAndPassesPlainBytesThrough()
    {
        // A thousand repeated characters compress well, so the length check below can hold.
        var raw = Encoding.UTF8.GetBytes(new string('a', 1000) + "end");

        var packed = GZipCompressor.Compress(raw);

        Assert.True(GZipCompressor.IsGZipHeader(packed));
        Assert.True(packed.Length < raw.Length);
        Assert.Equal(raw, GZipCompressor.Decompress(packed));
        // Bytes without a GZip header come back as the very same array instance.
        Assert.Same(raw, GZipCompressor.Decompress(raw));
    }

    [Fact]
    public void ETagFollowsContent()
    {
        static ApiCollection Make(string version) => new() { Collection = new Collection { Version = version } };

        var tag = ETagCreator.CreateETag(Make("1.0"));

        // The tag is quoted base64 of 27 characters plus one pad, which encodes exactly 20 bytes.
        Assert.Matches("^\"[A-Za-z0-9+/]{27}=\"$", tag);
        Assert.Equal(tag, ETagCreator.CreateETag(Make("1.0")));
        Assert.NotEqual(tag, ETagCreator.CreateETag(Make("2.0")));
    }

    [Fact]
    public void XmlNotMatchingSchemaIsRejected()
    {
        const string xsd = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='n' type='xs:int'/></xs:schema>";
        static Stream S(string s) => new MemoryStream(Encoding.UTF8.GetBytes(s));

        Assert.True(new XmlXsdValidator().IsValidXmlEx(S("<n>5</n>"), S(xsd)));

        var validator = new XmlXsdValidator();
        // A new validator is used here, so the single-error check sees only the errors of this
        // call.
        Assert.False(validator.IsValidXmlEx(S("<n>five</n>"), S(xsd)));
        Assert.Equal("ERROR", Assert.Single(validator.Errors).Title);
        // Unclosed XML also yields false instead of throwing.
        Assert.False(new XmlXsdValidator().IsValidXmlEx(S("<n>5"), S(xsd)));
    }

    [Fact]
    public void DatabaseSizeFailureDoesNotShowThePassword()
    {
        // GetSize is static and non-public, so it can only be reached through reflection.
        var getSize = typeof(IMDatabase).GetMethod("GetSize", BindingFlags.Static | BindingFlags.NonPublic)!;

        // Port 1 on the loopback address with a one-second timeout makes the connection fail
        // quickly, so the returned text is the failure report, which must name the database but
        // not the password.
        var size = (string)getSize.Invoke(null, ["Data Source=127.0.0.1,1;User ID=monitor;Password=Summer2024;Connect Timeout=1", "Orders"])!;

        Assert.StartsWith("Size: ", size);
        Assert.Contains("'Orders'", size);
        Assert.DoesNotContain("Summer2024", size);
    }

    private class Entity
    {
        [Required]
        public string? Name { get; set; }
    }

    [Fact]
    public void EntityMissingRequiredValueIsRejected()
    {
        Assert.True(ValidationHelper.ValidateEntity(new Entity()).HasError);
        Assert.False(ValidationHelper.ValidateEntity(new Entity { Name = "x" }).HasError);
    }
}
