/*
 * Checks that an XSLT stylesheet can transform a plain-text message containing & and <.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Tests.AspNetCore;

public class StylesheetMessageTransformationHelperTests
{
    [Fact]
    public void A_plain_text_message_with_an_ampersand_is_transformed_by_an_xslt_stylesheet()
    {
        var stylesheet = new Stylesheet
        {
            TemplateType = StylesheetTemplateType.XSLT,
            Template = """<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"><xsl:template match="/"><p><xsl:value-of select="string"/></p></xsl:template></xsl:stylesheet>"""
        };

        // select="string" yields the text only if the helper presents the message as a document
        // whose root element is named string. The output escapes & and < again.
        Assert.Equal("<p>Tom &amp; Jerry &lt; 3</p>", StylesheetMessageTransformationHelper.TransformMessage(stylesheet, "Tom & Jerry < 3", false));
    }
}
