using System.Collections.Generic;
using System.Xml;

namespace Dalrodex.DocumentCapture.Dynamics.Nav
{
    /// <summary>
    /// A message from NAV: the Command elements under its root element
    /// </summary>
    public class NAVSource
    {
        /// <summary>
        /// The commands of the message, in the order they appear
        /// </summary>
        public List<NAVCommand> Commands { get; private set; }

        /// <summary>
        /// Reads the commands of a message
        /// </summary>
        /// <param name="xml">The XML message set in Value</param>
        public NAVSource(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            Commands = new List<NAVCommand>();
            foreach (XmlNode commandNode in doc.DocumentElement.SelectNodes("Command"))
            {
                Commands.Add(new NAVCommand(commandNode));
            }
        }
    }
}
