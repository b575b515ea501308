using System;
using System.Xml;

namespace com.zalsalio.kabala.commons
{
    public class KXmlTools
    {
        /// <summary>
        /// Text of the first element at xpath in the file, or null when there is none.
        /// </summary>
        public static String getElement(String file, String xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNode node = doc.SelectSingleNode(xpath);
            return node == null ? null : node.InnerText;
        }
    }
}
