/*
 * Composite node that reports its type as "AovData". Each constructor passes its arguments
 * unchanged to CompositeNode, which supplies all import and export behaviour.
 */
namespace SinkConfigTool
{
	using ConfigItem;
    using ConfigXml;

    public class AovDataNode : CompositeNode
    {
		public static string nodeType = "AovData";
		public override string Type
		{
			get { return nodeType; }
		}
	   
		public AovDataNode() : base()
		{
		}
		public AovDataNode(SCT_Attrib_LocationPattern locationAttr)
            : base(locationAttr)
		{
		}
		public AovDataNode(CfgItemTable basicItems, CfgItemTable patternArray, SCT_Attrib_LocationPattern locationAttr)
            : base(basicItems, patternArray, locationAttr)
        {
        }
    }
}
