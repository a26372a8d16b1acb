using System.Xml;
namespace Dalrodex.DocumentCapture.Dynamics.Nav
{
    /// <summary>
    /// Helps Company NAV with generating xmldata to return to NAV
    /// </summary>
    public class AddInEventHelper
    {
        /// <summary>
        /// Contains the commands in an xml document
        /// </summary>
        private XmlDocument doc;

        /// <summary>
        /// Creates a new instance of AddInEventHelper with the specified command
        /// </summary>
        /// <param name="command">NAV Command</param>
        public AddInEventHelper(string command)
        {
            doc = CreateXmlDocument(command);
        }

        /// <summary>
        /// Returns the xml data to NAV
        /// </summary>
        /// <returns>An XML String containing the commands send</returns>
        public string GetData()
        {
            // The document's InnerXml includes the declaration node, so the string starts with the
            // UTF-8 declaration followed by root.
            return doc.InnerXml;
        }

        /// <summary>
        /// Sets the parameters with the specified name with the specified value 
        /// </summary>
        /// <param name="name">The Name of the parameter</param>
        /// <param name="value">The Value of the parameter</param>
        public void SetParameter(string name, string value)
        {
            // Parameters go under root next to Command. Each instance has its own document, so
            // values never carry over between events.
            XmlHelper.SetNodeValue(doc.DocumentElement, name, value);
        }

        /// <summary>
        /// Creates a XML Document with the specified Command
        /// </summary>
        /// <param name="command">The NAV Command</param>
        /// <returns>An XML Document contaiing the NAV Commands</returns>
        private XmlDocument CreateXmlDocument(string command)
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");

            doc.PreserveWhitespace = false;

            XmlNode root = doc.CreateElement("root");

            doc.AppendChild(root);
            // The declaration is inserted after root is appended but placed before it, so it is
            // the first node of the document.
            doc.InsertBefore(dec, root);

            XmlHelper.SetNodeValue(doc.DocumentElement, "Command", command);

            return doc;
        }
    }
}
