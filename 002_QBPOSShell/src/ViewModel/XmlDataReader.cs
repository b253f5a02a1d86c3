using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZenvoVel.Logging;

namespace QBPOSShell.ViewModel
{
    public class XmlDataReader
    {
        XmlDocument xmlDoc;
        private Logger _LoggerInstance;

        #region public veriables
        public string emvContactXml; //To hold the Public Key values from POSV , in XML String format
        #endregion
        /// <summary>
        /// Initilaize the Constructor for Reding XML string
        /// </summary>
        /// <param name="xmlStr"></param>
        public XmlDataReader(string xmlStr)
        {
            _LoggerInstance = new Logger(GetType());
            emvContactXml = xmlStr;
            if(emvContactXml !=null)
            {
                xmlDoc = new XmlDocument();
                // Malformed XML throws from LoadXml and is not caught in this constructor. Null
                // input leaves xmlDoc null, so every later read yields nothing.
                xmlDoc.LoadXml(emvContactXml);
            }
            else
            {
                _LoggerInstance.Debug("Unable to load XML , XML might be null");
            }
        }
        /// <summary>
        /// Read the XML nodes and assign each tag dictioanry in List Dictionary format
        /// This taken care mixing multiple nodes of same tag format with different values
        /// </summary>
        /// <param name="DictionaryList"></param>
        /// <param name="rootTag"></param>
        public void nodeRead(List<Dictionary<string, string>> DictionaryList, String rootTag)
        {
            ReadFromXML(DictionaryList, rootTag);    
        }
        /// <summary>
        /// Parse the XML based on the ROOT TAG ATTR, and assign the Child node values into 
        /// dictionary collections
        /// </summary>
        /// <param name="DictionaryList"></param>
        /// <param name="rootTagAttr"></param>
        public void ReadFromXML(List<Dictionary<string, string>> DictionaryList, String rootTagAttr)
        {
            try
            {
                if (xmlDoc != null)
                {
                    XmlNodeList nodeList = xmlDoc.GetElementsByTagName("node");
                    if (nodeList!=null)
                    {
                        // Only the direct children of the first "node" element are searched. With
                        // no such element, Item(0) is null and the catch below leaves the list
                        // unchanged.
                        XmlNodeList parentNode = nodeList.Item(0).ChildNodes;
                        foreach (XmlNode node in parentNode)
                        {
                            if (node.Name == "node")
                            {
                                // A child "node" without a tag attribute throws here, and the
                                // catch below ends the scan.
                                if (node.Attributes.GetNamedItem("tag").Value == rootTagAttr && node.HasChildNodes)
                                {
                                    XmlNodeList childNodes = node.ChildNodes;
                                    foreach (XmlNode childNode in childNodes)
                                    {
                                        if (childNode.Name == "node")
                                        {
                                            Dictionary<string, string> tagInfo = new Dictionary<string, string>();
                                            // Each child "node" becomes one dictionary, keyed by
                                            // the tag attributes of its sub-nodes.
                                            foreach (XmlNode subNode in childNode.ChildNodes)
                                            {
                                                if (subNode.Name == "node")     //Read the Sub Nodes
                                                {
                                                    // A repeated tag within one entry keeps its first
                                                    // value.
                                                    if (!tagInfo.ContainsKey(subNode.Attributes.GetNamedItem("tag").Value))
                                                        tagInfo.Add(subNode.Attributes.GetNamedItem("tag").Value, subNode.InnerText);
                                                }
                                            }
                                            DictionaryList.Add(tagInfo);
                                        }
                                    }
                                    // The scan stops at the first section with the matching tag,
                                    // so later sections with the same tag are ignored.
                                    break;
                                }

                            }
                        }
                    }
                 }
            }
            catch (Exception)
            {
                _LoggerInstance.Debug("XML Error occured during Parsing the EMV Parameter file");
            }
        }
        /// <summary>
        /// Filter the matching XML RID nodes and display 
        /// </summary>
        /// <param name="C_TAG_CAKEYS"></param>
        /// <param name="capdata"></param>
        /// <returns></returns>
        public List<Dictionary<string, string>> GetCAPKKeys(List<Dictionary<string, string>> C_TAG_CAKEYS, Dictionary<string, string> capdata)
        {
            string value = capdata["0x9F06"];
            // The value must be at least 18 characters long, or Substring throws. The characters
            // at index 3 through 17 are compared against each CAPK RID.
            string NewValue = value.Substring(3, 15).Trim();

            //Finding the Nodes which match with Terminal nodes 'RID' nodes
            List<Dictionary<string, string>> oData = C_TAG_CAKEYS.FindAll(
                delegate(Dictionary<string, string> tagk)
                {
                    // Every CAPK entry must carry 0x9F06, or the indexer throws. Both sides are
                    // trimmed, so surrounding spaces do not prevent a match.
                    return (tagk["0x9F06"].Trim() == NewValue);
                }
            );
            if (oData != null)
                return oData;
            return null;
        }
    }
}
