<?xml version="1.0" encoding="utf-8"?>
<!-- Turns a Shoptet category export (CATEGORIES/CATEGORY with ID, PARENT_ID, TITLE, DESCRIPTION, PRIORITY and
     VISIBLE 1 or 0) into the categories the import reads: Categories/Category with Id, ParentId, Name,
     Description, DisplayOrder and Published (true or false). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8" />
  <xsl:template match="/">
    <Categories>
      <xsl:for-each select="CATEGORIES/CATEGORY">
        <Category>
          <Id><xsl:value-of select="ID" /></Id>
          <ParentId><xsl:value-of select="PARENT_ID" /></ParentId>
          <Name><xsl:value-of select="TITLE" /></Name>
          <Description><xsl:value-of select="DESCRIPTION" /></Description>
          <DisplayOrder><xsl:value-of select="PRIORITY" /></DisplayOrder>
          <Published><xsl:value-of select="VISIBLE = '1'" /></Published>
        </Category>
      </xsl:for-each>
    </Categories>
  </xsl:template>
</xsl:stylesheet>
