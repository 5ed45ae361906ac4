/*
 * Reports errors and debug messages as modal Windows Forms message boxes with a single OK button,
 * using the error or information icon. Initialize and SetImages ignore their arguments.
 */
using System.Drawing;
using Bratatra.Framework.Core.Notify.Interface;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Bratatra.Framework.Notify.MessageBoxNotifier
{
    class MessageBoxNotifier : INotifyInterface
    {

        public MessageBoxNotifier()
        {
        }

        public void Initialize(Dispatcher pDispatcher)
        {
        }

        public void Error(string pTitle,string pMessage)
        {
            // MessageBox.Show takes the text before the caption, so pMessage and pTitle are passed
            // in the reverse of this method's parameter order.
            MessageBox.Show(pMessage, pTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void Debug(string pTitle,string pMessage)
        {
            MessageBox.Show(pMessage, pTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void SetImages(Image pErrorImage, Image pDebugImage)
        {
            
        }
    }
}
