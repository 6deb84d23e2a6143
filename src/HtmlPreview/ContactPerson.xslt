<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
    <xsl:output method="xml" omit-xml-declaration="yes" />
    <xsl:param name="Title" />
    <xsl:template match="/ContactPerson">
        <html>
            <head>
                <title><xsl:value-of select="$Title" /></title>
                <link rel="stylesheet" href="ContactPerson.css" />
            </head>
            <body>
                <h1><xsl:value-of select="$Title" /></h1>
                <xsl:for-each select="Photos/Photo">
                    <img src="{.}" alt="{@Name}" />
                </xsl:for-each>
                <table>
                    <tr><th>Imię</th><td><xsl:value-of select="FirstName" /></td></tr>
                    <tr><th>Nazwisko</th><td><xsl:value-of select="SurName" /></td></tr>
                    <tr><th>Firma</th><td><xsl:value-of select="Name" /></td></tr>
                </table>
            </body>
        </html>
    </xsl:template>
</xsl:stylesheet>
