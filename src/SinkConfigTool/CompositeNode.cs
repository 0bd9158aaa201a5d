/*
 * Combines a variable-length pattern array with the basic items and child nodes held by BaseNode.
 * Each Import and Export first handles the pattern array through VariableLenArrayNode, then calls
 * BaseNode's version on the same target, so both parts land in one binary or one XML group.
 */
namespace SinkConfigTool
{
    using ConfigItem;
    using ConfigXml;
    
    public class CompositeNode : VariableLenArrayNode
    {
        public CompositeNode() : base()
        {
        }
        /// <summary>
        /// Items, Nodes and ItemArray start null; the three-argument constructor fills in Items and
        /// ItemArray afterwards.
        /// </summary>
        public CompositeNode(SCT_Attrib_LocationPattern locationAttr)
            : base(locationAttr)
		{
            Items = null;
            Nodes = null;
            ItemArray = null;
        }
        public CompositeNode(CfgItemTable basicItems, CfgItemTable patternArray, SCT_Attrib_LocationPattern locationAttr)
            : this(locationAttr)
		{
            Items = basicItems;
            ItemArray = patternArray;
        }
        

        // IMPORT / EXPORT
        public new void Import(SCT_PackedBin packedBin)
        {
            initItemArray();

            base.Import(packedBin);
            ((BaseNode)this).Import(packedBin);
        }
        public new void Export(SCT_PackedBin packedBin)
        {
            base.Export(packedBin);
            ((BaseNode)this).Export((IPackedBinInsert)packedBin);
        }

		// Sending data to our Xml
        public new void Export(SCT_XmlWriter xmlWriter)
        {
            base.Export(xmlWriter);
            ((BaseNode)this).Export(xmlWriter);
        }
    }
}
