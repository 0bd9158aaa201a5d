/*
 * Named tree of config nodes. For binary import, binary export and XML export, each entry's child
 * dictionary (Nodes) is processed before the node itself. Config item lookups search a node, then
 * its children. Node Import and Export are looked up by reflection on the runtime type; the node
 * classes declare them without override, so a direct call through the BaseNode reference would run
 * BaseNode's version instead. isEnabled uses the item lookup across the whole dictionary to test a
 * node's enabler condition.
 */
namespace SinkConfigTool
{
    using System.Collections.Generic;
    using ConfigItem;
    using ConfigXml;
    using System;

    public class SCT_NodeDict : Dictionary<string, BaseNode>
    {
        public SCT_NodeDict() : base()
        {
        }
        public SCT_NodeDict(string nodeName, BaseNode nodeToAdd) : this()
        {
            this.Add(nodeName, nodeToAdd);
        }

        // for importing from binary: SCT_Main --> SCT_PackedBin
        public void Import(SCT_PackedBin dataIn)
        {
            foreach (KeyValuePair<string, BaseNode> pair in this)
            {
                if (pair.Value.Nodes != null)
                {
                    pair.Value.Nodes.Import(dataIn);
                }

                pair.Value.GetType().GetMethod("Import").Invoke(pair.Value, new object[] { dataIn });
            }
        }

        // for exporting to binary SCT_XmlReader --> SCT_PackedBin
        public Boolean Export(SCT_PackedBin dataOut)
        {
            Boolean retVal = false;
            foreach (KeyValuePair<string, BaseNode> pair in this)
            {
                if (pair.Value.Nodes != null)
                {
                    retVal = pair.Value.Nodes.Export(dataOut);
                    // A true result from the children ends the loop, skipping this node's own
                    // export and all later entries, and is returned.
                    if (retVal == true)
                    {
                        break;
                    }
                }
                try
                {
                    pair.Value.GetType().GetMethod("Export", new Type[]{typeof(SCT_PackedBin)}).Invoke(pair.Value, new object[] { dataOut });
                }
                // SCT_Exception thrown inside the method arrives wrapped by the reflection call.
                catch(System.Reflection.TargetInvocationException e) when (e.InnerException is SCT_Exception)
                {
                   // Do nothing
                }
            }
            return retVal;
        }

        // for pulling from our nodes to a Xml:  SCT_NodeDict --> SCT_Main
        public void Export(SCT_XmlWriter xmlWriter)
        {
            foreach (KeyValuePair<string, BaseNode> pair in this)
            {
                // Opens the group with the node's type name and the dictionary key; the children
                // are written inside it, before the node's own content.
                xmlWriter.openConfigGroup(pair.Value.Type, pair.Key);
                EnableControl enabler = pair.Value.GetEnabler();
                if (enabler != null)
                {
                    xmlWriter.writeConfigGroupEnabler(enabler.Value());
                }
                if (pair.Value.Nodes != null)
                {
                    pair.Value.Nodes.Export(xmlWriter);
                }
                pair.Value.GetType().GetMethod("Export", new Type[]{typeof(SCT_XmlWriter)}).Invoke(pair.Value, new object[] { xmlWriter });
                xmlWriter.closeConfigGroup();
            }
        }
        
        public CfgItm_Base TryGetConfigItem(String Id)
        {
            CfgItm_Base TheConfigItem = null;
            try 
            {
                 // The first match in dictionary enumeration order is returned. If any lookup
                 // throws, the error is reported as a diagnostic and null is returned.
                 foreach (KeyValuePair<string, BaseNode> pair in this)
                 {
                     TheConfigItem = pair.Value.TryGetConfigItem(Id);
                     if (TheConfigItem != null)
                     {
                         return TheConfigItem;
                     }
                     if (pair.Value.Nodes != null)
                     {
                         TheConfigItem = pair.Value.Nodes.TryGetConfigItem(Id);
                         if (TheConfigItem != null)
                         {
                             return TheConfigItem;
                         }
                     }
                 }
            }
            catch(Exception exc)
            {
 				ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC, ErrorCollector.Channel.CONFIG_SET, exc.Message);
            }
            return TheConfigItem;
        }
        public Boolean isEnabled(BaseNode selectedNode)
        {
            // Defaults to enabled. A missing enabler item, an item of the wrong type or a node
            // without an enabler is reported as a diagnostic and still returns true.
            Boolean returnVal = true;
            UInt16 CmpVal = 0;
            EnableControl EnablerCtrl = selectedNode.GetEnabler();
            CfgItm_Base EnabledItem = null;

            try
            {
                EnabledItem = TryGetConfigItem(EnablerCtrl.GetConfigItemId());
                if (EnabledItem != null)
                {
                    if (EnabledItem.GetTypeId() == eTypeId.Bool)
                    {
                        // A boolean is compared as 0 or 1, so an item set to true against an
                        // enable value of 0 disables the node.
                        CmpVal = Convert.ToUInt16((EnabledItem as CfgItm_Gen<bool>).getValue());
                    }
                    else if (EnabledItem.GetTypeId() == eTypeId.Enum)
                    {
                        CmpVal = (EnabledItem as CfgItm_Enum).getValue();
                    }
                    else
                    {
                        throw new Exception("Enabler config item " +  EnabledItem.Name + " being neither a boolean nor an enumerated type!");
                    }
                    if (CmpVal != EnablerCtrl.GetEnableVal())
                    {
                        returnVal = false;
                    }
                }
                else
                {
                    throw new Exception("Enabler config item not found in the config set!");
                }
            }
            catch (Exception exc)
            {
                ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC, ErrorCollector.Channel.CONFIG_SET, exc.Message + " where isEnabled(BaseNode) helper method gets called!");
            }
            
            return returnVal;
        }
    }
}
