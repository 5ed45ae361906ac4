using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using Bratatra.Framework.Core.Notify.Interface;

namespace Bratatra.Framework.Notify.BalloonNotifier
{
    /// <summary>
    /// Shows each notice in a tray balloon that does not block, with the error or debug image
    /// given to SetImages as its icon. The icon is created on the dispatcher's thread, where the
    /// notices arrive, and disposed there when that thread's message loop ends.
    /// </summary>
    public class BalloonNotifier : INotifyInterface
    {
        /// <summary>
        /// How long a balloon stays, in milliseconds.
        /// </summary>
        private const int BalloonTimeout = 10000;

        private NotifyIcon _notifyIcon;
        private Image _errorImage;
        private Image _debugImage;

        public void Initialize(Dispatcher pDispatcher)
        {
            pDispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(CreateNotifyIcon), null);
        }

        private object CreateNotifyIcon(object pArgument)
        {
            _notifyIcon = new NotifyIcon();
            Application.ThreadExit += (pSender, pArgs) => _notifyIcon.Dispose();
            return null;
        }

        public void Error(string pTitle, string pMessage)
        {
            Show(pTitle, pMessage, _errorImage, SystemIcons.Error, ToolTipIcon.Error);
        }

        public void Debug(string pTitle, string pMessage)
        {
            Show(pTitle, pMessage, _debugImage, SystemIcons.Information, ToolTipIcon.Info);
        }

        public void SetImages(Image pErrorImage, Image pDebugImage)
        {
            _errorImage = pErrorImage;
            _debugImage = pDebugImage;
        }

        private void Show(string pTitle, string pMessage, Image pImage, Icon pDefaultIcon, ToolTipIcon pToolTipIcon)
        {
            _notifyIcon.Icon = pImage == null ? pDefaultIcon : Icon.FromHandle(new Bitmap(pImage).GetHicon());
            _notifyIcon.Text = pTitle.Length < 64 ? pTitle : pTitle.Substring(0, 63);
            _notifyIcon.Visible = true;
            _notifyIcon.ShowBalloonTip(BalloonTimeout, pTitle, pMessage, pToolTipIcon);
        }
    }
}
