/*
 * A dictionary of CfgItm_LUT lookup tables, keyed by a name string.
 */
using System.Collections.Generic;
using ConfigItem;

namespace SinkConfigTool
{
    public class SCT_ListDict : Dictionary<string, CfgItm_LUT>
    {
    }
}
