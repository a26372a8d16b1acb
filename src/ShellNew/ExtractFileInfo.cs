using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Dalrodex.DocumentCapture.Dynamics.Nav.ShellNew
{
    /// <summary>
    /// Finds the icon of a file type without a file of that type
    /// </summary>
    public static class ExtractFileInfo
    {
        /// <summary>
        /// Gets the icon named by the DefaultIcon key of the file type's ProgId
        /// </summary>
        /// <param name="extension">The extension without its dot</param>
        /// <param name="small">Gives the small icon size when true</param>
        /// <returns>The icon of the file type, or the system icon when none is registered</returns>
        public static Icon GetIconWithoutFile(string extension, bool small)
        {
            Icon icon = SystemIcons.WinLogo;
            string progId = Helper.GetProgId(extension);
            if (progId != string.Empty)
            {
                // DefaultIcon holds "path[,index]".
                string iconPath = Environment.ExpandEnvironmentVariables(Helper.GetDefaultValue(progId + "\\DefaultIcon").Split(',')[0].Trim('"'));
                if (File.Exists(iconPath))
                {
                    icon = Icon.ExtractAssociatedIcon(iconPath);
                }
            }
            return small ? new Icon(icon, SystemInformation.SmallIconSize) : icon;
        }
    }
}
