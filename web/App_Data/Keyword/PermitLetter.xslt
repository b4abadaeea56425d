<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/_REPORT">
    <HTML>
      <BODY>
        <H1>Permit <xsl:value-of select="PermitNumber" /></H1>
        <P>Applicant: <xsl:value-of select="Applicant" /></P>
        <P>Address: <xsl:value-of select="Address" /></P>
      </BODY>
    </HTML>
  </xsl:template>
</xsl:stylesheet>
