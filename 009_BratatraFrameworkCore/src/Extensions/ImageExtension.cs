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
            // Copying into a Bitmap lets any Image subtype provide an HBITMAP.
            System.Drawing.Bitmap bitmap = new Bitmap(pImage);
            System.IntPtr bmPtr = bitmap.GetHbitmap();
            // Int32Rect.Empty takes the whole bitmap, and no palette is passed.
            destinationImage.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bmPtr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            destinationImage.EndInit();
            return destinationImage;
        }
    }
}
