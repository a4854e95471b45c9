<?xml version="1.0" encoding="utf-8"?>
<!-- Default e-mail body: the alarm (AlarmObject as XML) as a list of Monitor Views and their changed resources. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/AlarmObject">
    <html>
      <body>
        <h3>Gallerel status report - <xsl:value-of select="Customer"/> | <xsl:value-of select="Environment"/></h3>
        <xsl:for-each select="MonitorViews/MonitorView">
          <h4><a href="{/AlarmObject/WebClientUrl}"><xsl:value-of select="Name"/></a>: <xsl:value-of select="StatusCode/Name"/></h4>
          <ul>
            <xsl:for-each select="ChangedResources/Resource">
              <li><xsl:value-of select="Name"/>: <xsl:value-of select="StatusCode/Name"/>. <xsl:value-of select="LogText"/></li>
            </xsl:for-each>
          </ul>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
