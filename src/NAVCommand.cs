using System.Xml;

namespace Dalrodex.DocumentCapture.Dynamics.Nav
{
    /// <summary>
    /// One Command element of a NAV message. Its Name attribute names the command and its child
    /// elements are the parameters.
    /// </summary>
    public class NAVCommand
    {
        /// <summary>
        /// The Command element
        /// </summary>
        public XmlNode _paramNode;

        /// <summary>
        /// The name of the command
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The XML of the Command element
        /// </summary>
        public string Data { get; private set; }

        /// <summary>
        /// Creates a command from its Command element
        /// </summary>
        /// <param name="commandNode">The Command element</param>
        public NAVCommand(XmlNode commandNode)
        {
            _paramNode = commandNode;
            Name = ((XmlElement)commandNode).GetAttribute("Name");
            Data = commandNode.OuterXml;
        }

        /// <summary>
        /// Gets a parameter as text
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <returns>The text, or an empty string when the parameter is missing</returns>
        public string GetParamString(string name)
        {
            return XmlHelper.GetNodeStringValue(_paramNode, name);
        }

        /// <summary>
        /// Gets a parameter as a boolean
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <returns>True when the parameter is "true" or "1" in any case</returns>
        public bool GetParamBool(string name)
        {
            return XmlHelper.GetNodeBoolValue(_paramNode, name);
        }
    }
}
