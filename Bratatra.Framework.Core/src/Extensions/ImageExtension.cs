using System;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Image extension class.
    /// </summary>
    public static class ImageExtension
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr pObject);

        /// <summary>
        /// Converts System.Drawing.Image to System.Window.Controls.Image.
        /// </summary>
        /// <param name="pImage">The image.</param>
        /// <returns>System.Window.Controls.Image from an Image.</returns>
        public static System.Windows.Controls.Image ConvertToWpf(this System.Drawing.Image pImage)
        {
            // Pixel width and height are copied directly as WPF device-independent units.
            System.Windows.Controls.Image destinationImage = new System.Windows.Controls.Image();
            destinationImage.Width = pImage.Width;
            destinationImage.Height = pImage.Height;

            destinationImage.BeginInit();
            // Copying into a Bitmap lets any Image subtype provide an HBITMAP; the copy and the
            // HBITMAP are released once the bitmap source holds the pixels.
            using (System.Drawing.Bitmap bitmap = new Bitmap(pImage))
            {
                System.IntPtr bmPtr = bitmap.GetHbitmap();
                try
                {
                    // Int32Rect.Empty takes the whole bitmap, and no palette is passed.
                    destinationImage.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bmPtr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(bmPtr);
                }
            }
            destinationImage.EndInit();
            return destinationImage;
        }
    }
}
