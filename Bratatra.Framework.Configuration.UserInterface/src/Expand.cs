/*
 * Shows a plus or minus image for an IUiExpanded owner and toggles the owner's expanded state on a
 * left click inside the image.
 */
namespace Bratatra.Framework.Configuration.UserInterface
{
    using System.Windows.Forms;
    using Properties;

    internal class Expand : PictureBox
    {
        private IUiExpanded _parent;

        private Expand()
        {
        }

        public Expand(IUiExpanded pParent)
        {
            _parent = pParent;

            Image = pParent.Variable.IsExpanded ? Resources.Minus : Resources.Plus;
            // The control is eight pixels taller than its image.
            Height = Image.Height + 8;

            Dock = DockStyle.Top;

            MouseClick += HandleToggleExpanded;
        }

        private void HandleToggleExpanded(object sender, MouseEventArgs e)
        {
            // Ignores other buttons and clicks outside the image area measured from the top-left
            // corner, so the extra height does not respond.
            if (e.Button != MouseButtons.Left || e.X >= Image.Size.Width || e.Y >= Image.Size.Height)
            {
                return;
            }

            _parent.ToggleIsExpanded();
            // Reads the state back from the Variable after toggling, so the image matches it.
            Image = _parent.Variable.IsExpanded ? Resources.Minus : Resources.Plus;
        }
    }
}
