using System.Drawing;
using System.Windows.Forms;
using stdole;

namespace Bratatra.Framework.Office
{
    /// <summary>
    /// Turns images into the pictures Office's command bars and ribbons take.
    /// </summary>
    public class ImageTranslator : AxHost
    {
        private ImageTranslator()
            : base(string.Empty)
        {
        }

        /// <summary>
        /// Returns the picture of the image.
        /// </summary>
        public static IPictureDisp Convert(Image pImage)
        {
            return (IPictureDisp)GetIPictureDispFromPicture(pImage);
        }
    }
}
