/*
 * Shows a bool setting as a check box nested in two panels. The outer BoolPanel adds the labels,
 * CheckBoxPanel sizes the row, and CheckBoxVariable holds the value. A change to the check box
 * writes the variable's UI value and then calls UpdateUiValue on each parent up the chain while
 * the parent implements IUiValue, which can reach an enclosing array's group box. Reset and the
 * value getters are forwarded down the same chain to the check box. Focus puts the default value
 * and the comment into the form's shared label and text box, and losing focus clears them.
 */
namespace Bratatra.Framework.Configuration.UserInterface
{
    using System;
    using System.Windows.Forms;
    using Core.Configuration;
    using Core.Constants;
    using Core.Log.Interface;

    /// <summary>
    /// Shows a bool setting as a check box, with name and type labels unless it is an element of an
    /// array.
    /// </summary>
    internal class BoolPanel : Panel, IUiValue, IResetUiValue
    {
        /// <summary>
        /// Stays null for an array element, which gets only a name label.
        /// </summary>
        private Label _typeLabel;
        private Label _nameLabel;
        private CheckBoxPanel _checkBoxPanel;

        public BoolPanel(SettingsForm pSettingsForm, Variable pVariable)
        {
            if (pVariable.Parent != null && pVariable.Parent.IsArray)
            {
                this.ArrayElement(pSettingsForm, pVariable);
            }
            else
            {
                _typeLabel = pVariable.CreateTypeLabel();
                _nameLabel = pVariable.CreateNameLabel();

                AutoSize = true;
                Controls.Add(_checkBoxPanel = new CheckBoxPanel(pSettingsForm, pVariable));
                // Dock Top stacks in reverse, so the type label ends up on top, then the name,
                // then the check box.
                Controls.Add(_nameLabel);
                Controls.Add(_typeLabel);
                Dock = DockStyle.Top;
            }
        }

        private void ArrayElement(SettingsForm pSettingsForm, Variable pVariable)
        {
            // Array elements take an element-specific name label and no type label.
            _nameLabel = pVariable.CreateArrayElementNameLabel();

            AutoSize = true;
            Controls.Add(_checkBoxPanel = new CheckBoxPanel(pSettingsForm, pVariable));
            Controls.Add(_nameLabel);
            Dock = DockStyle.Top;
        }

        /// <summary>
        /// The outer panel holds no state of its own: Variable, UiValue and Index all come from the
        /// inner check box.
        /// </summary>
        public Variable Variable => _checkBoxPanel.Variable;

        public object UiValue => _checkBoxPanel.UiValue;

        public int Index => _checkBoxPanel.Index;

        public void SetStructVariable(object pStruct)
        {
            _checkBoxPanel.SetStructVariable(pStruct);
        }

        /// <summary>
        /// Only forwards upward. The check box has already written its own value before this is
        /// reached.
        /// </summary>
        public void UpdateUiValue()
        {
            var uiValue = Parent as IUiValue;

            if (uiValue != null)
            {
                uiValue.UpdateUiValue();
            }
        }

        public void Reset()
        {
            _checkBoxPanel.Reset();
        }

        /// <summary>
        /// Gives the check box its own top-docked row whose height matches the check box.
        /// </summary>
        private class CheckBoxPanel : Panel, IUiValue, IResetUiValue
        {
            private CheckBoxVariable _checkBoxVariable;

            public Variable Variable => _checkBoxVariable.Variable;

            public object UiValue => _checkBoxVariable.UiValue;

            public int Index => _checkBoxVariable.Index;

            public void SetStructVariable(object pStruct)
            {
                _checkBoxVariable.SetStructVariable(pStruct);
            }

            public void UpdateUiValue()
            {
                var uiValue = Parent as IUiValue;

                if (uiValue != null)
                {
                    uiValue.UpdateUiValue();
                }
            }

            public void Reset()
            {
                _checkBoxVariable.Reset();
            }

            public CheckBoxPanel(SettingsForm pSettingsForm, Variable pVariable)
            {
                _checkBoxVariable = new CheckBoxVariable(pSettingsForm, pVariable);

                // The panel is not auto-sized, so its height is copied from the check box to fit
                // one row.
                Height = _checkBoxVariable.Height;
                Controls.Add(_checkBoxVariable);

                Dock = DockStyle.Top;
            }

            private class CheckBoxVariable : CheckBox, IUiValue, IResetUiValue
            {
                private readonly bool _defaultValue;
                private readonly SettingsForm _settingsForm;
                private DefaultColors _defaultColors;

                public Variable Variable { get; private set; }

                public object UiValue => Checked;

                /// <summary>
                /// For a path with no '[', LastIndexOf gives -1, the whole path minus its last
                /// character is converted, and this throws unless that text is numeric.
                /// </summary>
                public int Index
                {
                    get
                    {
                        // Element index taken from the trailing "[n]" of the path, e.g. "Flags[3]"
                        // gives 3.
                        var i = Variable.Path.Substring(Variable.Path.LastIndexOf('[') + 1);

                        return Convert.ToInt32(i.Substring(0, i.Length - 1));
                    }
                }

                /// <summary>
                /// Writes the current checked state into the field of the given struct instance
                /// that this variable describes.
                /// </summary>
                public void SetStructVariable(object pStruct)
                {
                    Variable.SetInstanceValue(pStruct, UiValue);
                }

                public void UpdateUiValue()
                {
                    Variable.UserInterfaceValue = UiValue;

                    var uiValue = Parent as IUiValue;
                    if (uiValue != null)
                    {
                        uiValue.UpdateUiValue();
                    }
                }

                public void Reset()
                {
                    // Setting Checked raises CheckedChanged only when the state actually changes.
                    // In that case OnCheckedChanged recolors the box and pushes the default up the
                    // chain.
                    Checked = _defaultValue;
                }
                /// <summary>
                /// Placeholder 0 takes the variable path and placeholder 1 takes the checked state.
                /// </summary>
                private readonly string CanNotUpdateValueMessage = "Can not update value: " + Core.Constants.Keys.String.StringFormatZero + " - " + Core.Constants.Keys.String.StringFormatOne;
                public CheckBoxVariable(SettingsForm pSettingsForm, Variable pVariable)
                {
                    AutoSize = true;
                    Dock = DockStyle.Left;
                    // Created before Checked is assigned below, because that assignment can raise
                    // OnCheckedChanged, which uses the colors.
                    _defaultColors = new DefaultColors(this);

                    Variable = pVariable;
                    // Both the default and the UI value must be bool, otherwise the casts throw
                    // during construction.
                    _defaultValue = (bool)Variable.DefaultValue;
                    // A read-only variable gets a disabled check box, which also blocks user
                    // changes.
                    Enabled = !Variable.ReadOnly;
                    _settingsForm = pSettingsForm;

                    // When the stored value is true this raises OnCheckedChanged during
                    // construction. Parent is still null then, so only the variable itself is
                    // written.
                    Checked = (bool)Variable.UserInterfaceValue;
                    _defaultColors.SetColors(Checked == _defaultValue);
                }

                protected override void OnCheckedChanged(EventArgs e)
                {
                    base.OnCheckedChanged(e);
                    _defaultColors.SetColors(Checked == _defaultValue);
                    // Every change is pushed at once into the variable and up through the array
                    // chain.
                    UpdateUiValue();
                }

                protected override void OnGotFocus(EventArgs e)
                {
                    base.OnGotFocus(e);
                    // Shows the default as "True" or "False".
                    _settingsForm.DefaultValueLabel.Text = _defaultValue.ToString();

                    // Without a comment the text box keeps whatever it held, normally the empty
                    // text left by the previous control's lost focus.
                    if (Variable.Comment != null)
                    {
                        _settingsForm.CommentTextBox.Text = Variable.Comment;
                    }
                }

                protected override void OnLostFocus(EventArgs e)
                {
                    base.OnLostFocus(e);
                    _settingsForm.DefaultValueLabel.Text = string.Empty;
                    _settingsForm.CommentTextBox.Text = string.Empty;

                    try
                    {
                        // Only checks that the value converts. The result is discarded, and a
                        // failure is logged as a warning rather than thrown.
                        Variable.ConvertValue(Checked);
                    }
                    catch (Exception exception)
                    {
                        FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Warning, string.Format(CanNotUpdateValueMessage, Variable.Path, Checked), exception);
                    }
                }
            }
        }
    }
}
