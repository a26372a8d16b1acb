using System;
using System.Xml;

namespace Dalrodex.DocumentCapture.Dynamics.Nav
{
    /// <summary>
    /// Reads and writes the text of the child elements in the XML that passes between NAV and the
    /// control
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Sets the text of the child element with the specified name, creating it when missing
        /// </summary>
        /// <param name="parent">The parent element</param>
        /// <param name="name">The name of the child element</param>
        /// <param name="value">The text of the child element</param>
        public static void SetNodeValue(XmlNode parent, string name, string value)
        {
            XmlNode node = parent[name];
            if (node == null)
            {
                node = parent.AppendChild(parent.OwnerDocument.CreateElement(name));
            }
            node.InnerText = value;
        }

        /// <summary>
        /// Gets the text of the child element with the specified name
        /// </summary>
        /// <param name="parent">The parent element</param>
        /// <param name="name">The name of the child element</param>
        /// <returns>The text, or an empty string when the element is missing</returns>
        public static string GetNodeStringValue(XmlNode parent, string name)
        {
            XmlNode node = parent[name];
            return node == null ? string.Empty : node.InnerText;
        }

        /// <summary>
        /// Gets the text of the child element with the specified name as a number
        /// </summary>
        /// <param name="parent">The parent element</param>
        /// <param name="name">The name of the child element</param>
        /// <returns>The number, or 0 when the element is missing or empty</returns>
        public static int GetNodeIntValue(XmlNode parent, string name)
        {
            string value = GetNodeStringValue(parent, name);
            return value == string.Empty ? 0 : int.Parse(value);
        }

        /// <summary>
        /// Gets the text of the child element with the specified name as a boolean
        /// </summary>
        /// <param name="parent">The parent element</param>
        /// <param name="name">The name of the child element</param>
        /// <returns>True when the text is "true" or "1" in any case, else false</returns>
        public static bool GetNodeBoolValue(XmlNode parent, string name)
        {
            string value = GetNodeStringValue(parent, name);
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
