<?xml version="1.0" encoding="utf-8"?>
<!-- Turns a Shoptet product export (SHOP/SHOPITEM with NAME, CODE, PRICE_VAT and CATEGORIES/CATEGORY)
     into the products the import reads: Products/Product with Name, Sku, Price and Categories/Category/Name. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8" />
  <xsl:template match="/">
    <Products>
      <xsl:for-each select="SHOP/SHOPITEM">
        <Product>
          <Name><xsl:value-of select="NAME" /></Name>
          <Sku><xsl:value-of select="CODE" /></Sku>
          <Price><xsl:value-of select="PRICE_VAT" /></Price>
          <Categories>
            <xsl:for-each select="CATEGORIES/CATEGORY">
              <Category><Name><xsl:value-of select="." /></Name></Category>
            </xsl:for-each>
          </Categories>
        </Product>
      </xsl:for-each>
    </Products>
  </xsl:template>
</xsl:stylesheet>
