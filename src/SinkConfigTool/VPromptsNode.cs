/*
 * Composite node that reports its type as "AudioPrompts". Each constructor passes its arguments
 * unchanged to CompositeNode, which supplies all import and export behaviour.
 */
namespace SinkConfigTool
{
	using ConfigItem;
    using ConfigXml;

    public class VPromptsNode : CompositeNode
    {
		public static string nodeType = "AudioPrompts";
		public override string Type
		{
			get { return nodeType; }
		}
	   
		public VPromptsNode() : base()
		{
		}
		public VPromptsNode(SCT_Attrib_LocationPattern locationAttr)
            : base(locationAttr)
		{
		}
		public VPromptsNode(CfgItemTable basicItems, CfgItemTable patternArray, SCT_Attrib_LocationPattern locationAttr)
            : base(basicItems, patternArray, locationAttr)
        {
        }
    }
}
