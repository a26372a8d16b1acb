namespace Dalrodex.DocumentCapture.Dynamics.Nav
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// A strongly-typed resource class, for looking up the images in Resource1.resx.
    /// </summary>
    internal class Resource1
    {
        /// <summary>
        /// The cached ResourceManager instance used by this class.
        /// </summary>
        private static ResourceManager resourceMan;

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Dalrodex.DocumentCapture.Dynamics.Nav.Resource1", typeof(Resource1).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The image shown in front of the drop files caption.
        /// </summary>
        internal static Bitmap dropfiles
        {
            get
            {
                return (Bitmap)ResourceManager.GetObject("dropfiles");
            }
        }
    }
}
