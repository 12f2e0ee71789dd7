using System.Collections.Generic;
using System.Xml;

namespace EndpointSecurity.ContentFiltering
{
    /// <summary>
    /// Fills a special list of a content filter XML: the inclusions node gets one ElementName per
    /// list item, and the exclusions and user inclusions nodes are emptied, so applying it twice
    /// gives the same XML.
    /// </summary>
    internal abstract class ModifySpecialList
    {
        private string inclusionsPath;
        private string exclusionsPath;
        private string userInclusionsPath;
        private IList<string> list;

        protected ModifySpecialList(string inclusionsPath, string exclusionsPath, string userInclusionsPath, IList<string> list)
        {
            this.inclusionsPath = inclusionsPath;
            this.exclusionsPath = exclusionsPath;
            this.userInclusionsPath = userInclusionsPath;
            this.list = list;
        }

        /// <summary>
        /// The three nodes are looked for anywhere under the document's root.
        /// </summary>
        public void Modify(XmlDocument doc)
        {
            XmlNode inclusions = doc.DocumentElement.SelectSingleNode(".//" + inclusionsPath);
            inclusions.RemoveAll();
            foreach (string item in list)
            {
                XmlElement element = doc.CreateElement("ElementName");
                element.InnerText = item;
                inclusions.AppendChild(element);
            }
            doc.DocumentElement.SelectSingleNode(".//" + exclusionsPath).RemoveAll();
            doc.DocumentElement.SelectSingleNode(".//" + userInclusionsPath).RemoveAll();
        }
    }
}
