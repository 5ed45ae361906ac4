namespace Bratatra.Framework.Configuration.UserInterface.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// The images of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager __resourceManager = new ResourceManager("Bratatra.Framework.Configuration.UserInterface.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The collapse glyph.
        /// </summary>
        internal static Bitmap Minus
        {
            get { return (Bitmap)__resourceManager.GetObject("Minus"); }
        }

        /// <summary>
        /// The expand glyph.
        /// </summary>
        internal static Bitmap Plus
        {
            get { return (Bitmap)__resourceManager.GetObject("Plus"); }
        }
    }
}
