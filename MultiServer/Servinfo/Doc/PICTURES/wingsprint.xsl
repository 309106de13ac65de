<?xml version="1.0" encoding="utf-8"?>
<!-- The service handbook's elements as HTML for print: titles, sections, paragraphs, images and links,
     without the table of contents. DOXDocHtml names the style sheet (style.css) and fills in the title (#NavTitle#). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8"/>
  <xsl:template match="/">
    <html>
      <head>
        <title>#NavTitle#</title>
        <link rel="stylesheet" type="text/css" href="style.css"/>
      </head>
      <body class="print"><xsl:apply-templates/></body>
    </html>
  </xsl:template>
  <xsl:template match="toc"/>
  <xsl:template match="objectTitle"><h1 class="{@class}"><xsl:apply-templates/></h1></xsl:template>
  <xsl:template match="elementTitle"><h2><xsl:apply-templates/></h2></xsl:template>
  <xsl:template match="title"><h3><xsl:apply-templates/></h3></xsl:template>
  <xsl:template match="para"><p><xsl:apply-templates/></p></xsl:template>
  <xsl:template match="image"><img src="{@src}"/></xsl:template>
  <xsl:template match="hlink"><a href="{@href}"><xsl:apply-templates/></a></xsl:template>
  <xsl:template match="a"><a><xsl:copy-of select="@*"/><xsl:apply-templates/></a></xsl:template>
  <xsl:template match="*"><div class="{local-name()}"><xsl:apply-templates/></div></xsl:template>
</xsl:stylesheet>
