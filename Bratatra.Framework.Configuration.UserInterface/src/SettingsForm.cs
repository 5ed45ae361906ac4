namespace Bratatra.Framework.Configuration.UserInterface
{
    using System.Linq;
    using System.Windows.Forms;
    using Core.Configuration;

    /// <summary>
    /// The configuration window: every setting of the loaded assemblies in the editor its type
    /// needs, the focused setting's default value and comment, OK to apply and store the edits,
    /// Cancel to drop them.
    /// </summary>
    internal class SettingsForm : Form
    {
        /// <summary>
        /// Gets the scrolling panel that holds the settings.
        /// </summary>
        public Panel SettingsPanel { get; private set; }

        /// <summary>
        /// Gets the label that shows the focused setting's default value.
        /// </summary>
        public Label DefaultValueLabel { get; private set; }

        /// <summary>
        /// Gets the box that shows the focused setting's comment.
        /// </summary>
        public TextBox CommentTextBox { get; private set; }

        private readonly AssemblySettings[] _assemblySettings;

        public SettingsForm()
        {
            Text = "Configuration";
            Width = 640;
            Height = 600;
            _assemblySettings = ConfigurationInterop.AllAssemblySettings;

            SettingsPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = DefaultColors.BackColor };
            foreach (Variable lVariable in _assemblySettings.SelectMany(lSettings => lSettings.Variables).Reverse())
                SettingsPanel.Controls.Add(lVariable.GetControl(this));

            DefaultValueLabel = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 20 };
            CommentTextBox = new TextBox { Dock = DockStyle.Top, Multiline = true, ReadOnly = true, Height = 48 };
            Button lOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button lCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel lButtons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            lButtons.Controls.Add(lOk);
            lButtons.Controls.Add(lCancel);
            AcceptButton = lOk;
            CancelButton = lCancel;

            Controls.Add(SettingsPanel);
            Controls.Add(CommentTextBox);
            Controls.Add(DefaultValueLabel);
            Controls.Add(lButtons);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (AssemblySettings lAssemblySettings in _assemblySettings)
            {
                foreach (Variable lVariable in lAssemblySettings.Variables)
                {
                    if (DialogResult == DialogResult.OK && !Equals(lVariable.UserInterfaceValue, lVariable.Value))
                    {
                        lVariable.UpdateValue();
                        lAssemblySettings.Store(lVariable);
                    }
                    else
                        lVariable.UserInterfaceValue = null;
                }
            }
            base.OnFormClosed(e);
        }
    }
}
