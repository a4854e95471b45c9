using System.Text;
using Gallerel.Plugin.MessageEncoding.MIME;

namespace Gallerel.Tests.Mime;

public class MimeTests
{
    [Fact]
    public void MailToTextGivesTheDecodedBodyText()
    {
        var mail = "From: a@example.com\r\nTo: b@example.com\r\nSubject: Hi\r\nMIME-Version: 1.0\r\n" +
                   "Content-Type: text/plain; charset=iso-8859-1\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\nHej V=E4rlden\r\n";

        // MailToText gives up after one second and returns the body as it came; the first call also
        // loads MimeKit, which on a busy machine can take longer, so it runs once before.
        new MailToText().Convert(new MemoryStream(Encoding.ASCII.GetBytes(mail)), out _);
        var text = new MailToText().Convert(new MemoryStream(Encoding.ASCII.GetBytes(mail)), out _);

        // The text is written back as UTF-8.
        Assert.Equal("Hej Världen", new StreamReader(text, Encoding.UTF8).ReadToEnd().Trim());
    }
}
