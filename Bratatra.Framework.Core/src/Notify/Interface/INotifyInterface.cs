using System.Windows.Threading;
using System.Drawing;

namespace Bratatra.Framework.Core.Notify.Interface
{
    /// <summary>
    /// The interface of all notification objects. Indirectly called by the Notify class.
    /// </summary>
    public interface INotifyInterface
    {
        /// <summary>
        /// Initializes the notification mechanism using a specific thread for any Dipatcher based controls.
        /// </summary>
        /// <param name="pDispatcher">The dispatcher context in which to create and perform threadworks on Dispatcher derived objects.</param>
        void Initialize(System.Windows.Threading.Dispatcher pDispatcher);

        /// <summary>
        /// Raise an error message.
        /// </summary>
        /// <param name="pTitle">The label of the error contained message.</param>
        /// <param name="pMessage">The error message itself.</param>
        void Error(string pTitle, string pMessage);

        /// <summary>
        /// Raise an debug message.
        /// </summary>
        /// <param name="pTitle">The label of the debug contained message.</param>
        /// <param name="pMessage">The debug message itself.</param>
        void Debug(string pTitle, string pMessage);

        /// <summary>
        /// Set the images representing the error and debug states.
        /// </summary>
        /// <param name="pErrorImage">The image representing an error state.</param>
        /// <param name="pDebugImage">The image representing a debug state.</param>
        void SetImages(Image pErrorImage, Image pDebugImage);
    }
}
