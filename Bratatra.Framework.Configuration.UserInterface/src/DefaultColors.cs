/*
 * Switches a control between its original look and a highlighted look that marks a value differing
 * from its default. The constructor records the control's font and colors once. SetColors then
 * either restores them or applies a bold font with fixed non-default colors shared by all
 * instances.
 */
namespace Bratatra.Framework.Configuration.UserInterface
{
    using System.Drawing;
    using System.Windows.Forms;

    internal class DefaultColors
    {
        private static Color _nonDefaultBackgroundColor = Color.FromArgb(163, 61, 61);
        private static Color _nonDefaultForegroundColor = Color.Yellow;
        private static Color _backColor = Color.FromArgb(102, 102, 102);
        private Control _control;
        private Font _defaultFont;
        private Font _boldFont;
        private Color _defaultBackColor;
        private Color _defaultForeColor;

        public static Color BackColor
        {
            get
            {
                return _backColor;
            }
        }

        public DefaultColors(Control pControl)
        {
            _control = pControl;
            _defaultFont = _control.Font;
            // A check box records the shared BackColor instead of its own color, so restoring it
            // gives it that color.
            _defaultBackColor = pControl is CheckBox ? BackColor : _control.BackColor;
            _defaultForeColor = _control.ForeColor;
        }

        public void SetColors(bool pEqualsDefaultValue)
        {
            if (pEqualsDefaultValue)
            {
                _control.Font = _defaultFont;
                _control.BackColor = _defaultBackColor;
                _control.ForeColor = _defaultForeColor;
            }
            else
            {
                // The bold font is built once, the first time a value is non-default.
                _control.Font = _boldFont ?? (_boldFont = new Font(_defaultFont, FontStyle.Bold));
                _control.BackColor = _nonDefaultBackgroundColor;
                _control.ForeColor = _nonDefaultForegroundColor;
            }
        }
    }
}
