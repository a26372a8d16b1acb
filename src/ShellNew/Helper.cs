using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Dalrodex.DocumentCapture.Dynamics.Nav.ShellNew
{
    /// <summary>
    /// Reads the file types, their icons and their applications from HKEY_CLASSES_ROOT, and creates
    /// and opens files of these types
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// The file types that have a ShellNew entry
        /// </summary>
        public List<RegKey> ShellNewList { get; private set; }

        /// <summary>
        /// Creates a new instance with an empty ShellNewList
        /// </summary>
        public Helper()
        {
            ShellNewList = new List<RegKey>();
        }

        /// <summary>
        /// Fills ShellNewList with each extension that has a ShellNew key holding NullFile, FileName
        /// or Data, directly under the extension or under its ProgId there
        /// </summary>
        public void InitializeList()
        {
            ShellNewList.Clear();
            foreach (string keyName in Registry.ClassesRoot.GetSubKeyNames())
            {
                if (!keyName.StartsWith(".")) continue;

                string extension = keyName.Substring(1);
                string progId = GetProgId(extension);
                string shellNewKeyName = keyName + "\\ShellNew";
                if (!HasShellNewEntry(shellNewKeyName) && progId != string.Empty)
                {
                    shellNewKeyName = keyName + "\\" + progId + "\\ShellNew";
                }
                if (HasShellNewEntry(shellNewKeyName))
                {
                    string description = progId == string.Empty ? string.Empty : GetDefaultValue(progId);
                    ShellNewList.Add(new RegKey(extension, description == string.Empty ? extension : description, shellNewKeyName));
                }
            }
        }

        /// <summary>
        /// Gets the small icon registered for a file type
        /// </summary>
        /// <param name="extension">The extension without its dot</param>
        /// <returns>The icon of the file type</returns>
        public Icon GetIcon(string extension)
        {
            return ExtractFileInfo.GetIconWithoutFile(extension, true);
        }

        /// <summary>
        /// Creates filename with the extension of the file type from its ShellNew entry, and opens it
        /// in its application
        /// </summary>
        /// <param name="regKey">The file type</param>
        /// <param name="filename">The filename without extension</param>
        /// <param name="waitForExit">Waits for the application to exit when true</param>
        public void CreateNew(RegKey regKey, string filename, bool waitForExit)
        {
            string fullFilename = filename + "." + regKey.GetExtension();
            using (RegistryKey shellNewKey = Registry.ClassesRoot.OpenSubKey(regKey.ShellNewKeyName))
            {
                object template = shellNewKey.GetValue("FileName");
                object data = shellNewKey.GetValue("Data");
                if (template != null)
                {
                    // A template without a folder lies in the Templates folder.
                    File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Templates),
                                           Environment.ExpandEnvironmentVariables(template.ToString())), fullFilename, true);
                }
                else if (data != null)
                {
                    File.WriteAllBytes(fullFilename, data as byte[] ?? Encoding.Default.GetBytes(data.ToString()));
                }
                else
                {
                    File.WriteAllBytes(fullFilename, new byte[0]);
                }
            }
            OpenFileInApp(fullFilename, waitForExit);
        }

        /// <summary>
        /// Opens a file in the application registered in shell\open\command of its file type
        /// </summary>
        /// <param name="filename">The file to open</param>
        /// <param name="waitForExit">Waits for the application to exit when true</param>
        public static void OpenFileInApp(string filename, bool waitForExit)
        {
            string progId = GetProgId(Path.GetExtension(filename).TrimStart('.'));
            string command = progId == string.Empty ? string.Empty : GetDefaultValue(progId + "\\shell\\open\\command");
            if (command == string.Empty)
            {
                throw new InvalidOperationException("No application is registered to open " + filename);
            }

            // The program is the quoted first part of the command, or the part up to the first space.
            command = command.Replace("%1", filename).Trim();
            int programEnd = command.StartsWith("\"") ? command.IndexOf('"', 1) + 1 : command.IndexOf(' ');
            if (programEnd <= 0) programEnd = command.Length;

            Process process = Process.Start(new ProcessStartInfo(command.Substring(0, programEnd).Trim('"'),
                                                                 command.Substring(programEnd).Trim())
                                                {
                                                    UseShellExecute = false
                                                });
            if (waitForExit)
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Gets the ProgId of a file type: the default value of its extension key
        /// </summary>
        /// <param name="extension">The extension without its dot</param>
        /// <returns>The ProgId, or an empty string when the type is unknown</returns>
        internal static string GetProgId(string extension)
        {
            return GetDefaultValue("." + extension);
        }

        /// <summary>
        /// Gets the default value of a key under HKEY_CLASSES_ROOT
        /// </summary>
        /// <param name="keyName">The path of the key</param>
        /// <returns>The default value, or an empty string when the key or the value is missing</returns>
        internal static string GetDefaultValue(string keyName)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName))
            {
                return key == null ? string.Empty : (key.GetValue("") ?? string.Empty).ToString();
            }
        }

        /// <summary>
        /// Tells whether a ShellNew key exists and holds NullFile, FileName or Data
        /// </summary>
        /// <param name="keyName">The path of the ShellNew key under HKEY_CLASSES_ROOT</param>
        /// <returns>True when the key holds one of the three values</returns>
        private static bool HasShellNewEntry(string keyName)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName))
            {
                return key != null &&
                       (key.GetValue("NullFile") != null || key.GetValue("FileName") != null || key.GetValue("Data") != null);
            }
        }
    }
}
