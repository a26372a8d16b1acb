namespace Dalrodex.DocumentCapture.Dynamics.Nav.ShellNew
{
    /// <summary>
    /// A file type that can be created new, read from its ShellNew key in the registry
    /// </summary>
    public class RegKey
    {
        /// <summary>
        /// The extension of the file type without its dot
        /// </summary>
        private string extension;

        /// <summary>
        /// The friendly name of the file type
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// The path of the ShellNew key under HKEY_CLASSES_ROOT
        /// </summary>
        public string ShellNewKeyName { get; private set; }

        /// <summary>
        /// Creates a file type
        /// </summary>
        /// <param name="extension">The extension without its dot</param>
        /// <param name="description">The friendly name of the file type</param>
        /// <param name="shellNewKeyName">The path of the ShellNew key under HKEY_CLASSES_ROOT</param>
        public RegKey(string extension, string description, string shellNewKeyName)
        {
            this.extension = extension;
            Description = description;
            ShellNewKeyName = shellNewKeyName;
        }

        /// <summary>
        /// Gets the extension of the file type
        /// </summary>
        /// <returns>The extension without its dot</returns>
        public string GetExtension()
        {
            return extension;
        }
    }
}
