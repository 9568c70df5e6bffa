/*
 * Assembles XSLT 1.0 stylesheets from shared string pieces. Each property joins Head, its own root
 * template and ObjectTemplates, so a change to a shared piece alters both views.
 */
namespace VELTEVIK.Common.Properties
{
    /// <summary>
    /// The stylesheets that DefaultWebViewerControl transforms a serialized VeltevikObject or
    /// VeltevikDataMapping with into the HTML it shows: the object's columns (and those of its
    /// groups' objects) as name/value tables.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Matches an object at top level, as a mapping's DataObject or nested in a group. It
        /// prints the object's name and one row per column, then applies itself to the group
        /// objects, so nesting of any depth is rendered.
        /// </summary>
        private const string ObjectTemplates =
            "<xsl:template match='VeltevikObject|DataObject|Objects/VeltevikObject'><h3><xsl:value-of select='Name'/></h3>"
            + "<table border='1' cellspacing='0' cellpadding='2'><xsl:for-each select='Columns/VeltevikColumn'><tr><td><xsl:value-of select='Name'/></td>"
            + "<td><xsl:value-of select='Value'/></td></tr></xsl:for-each></table>"
            + "<xsl:apply-templates select='ObjectGroups/VeltevikObjectGroup/Objects/VeltevikObject'/></xsl:template>";

        private const string Head = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='html'/>";

        internal static string VeltevikObject
        {
            // The root template hands the VeltevikObject element to ObjectTemplates inside an HTML
            // body.
            get { return Head + "<xsl:template match='/'><html><body><xsl:apply-templates select='VeltevikObject'/></body></html></xsl:template>" + ObjectTemplates + "</xsl:stylesheet>"; }
        }

        internal static string VeltevikDataMapping
        {
            get
            {
                // Shows the mapping's fixed fields with their element names as labels, then each
                // LastSynchInfo parameter, then the DataObject below the table.
                return Head + "<xsl:template match='/VeltevikDataMapping'><html><body><table border='1' cellspacing='0' cellpadding='2'>"
                    + "<xsl:for-each select='ID|ProcessId|Description|SourceRecordId|TargetRecordId|LastSyncDate|TargetIsDeleted'><tr><td><xsl:value-of select='name()'/></td><td><xsl:value-of select='.'/></td></tr></xsl:for-each>"
                    + "<xsl:for-each select='LastSynchInfo/VeltevikParam'><tr><td><xsl:value-of select='Name'/></td><td><xsl:value-of select='Value'/></td></tr></xsl:for-each>"
                    + "</table><xsl:apply-templates select='DataObject'/></body></html></xsl:template>" + ObjectTemplates + "</xsl:stylesheet>";
            }
        }
    }
}
