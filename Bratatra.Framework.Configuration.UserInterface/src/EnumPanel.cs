/*
 * Shows an enum or named-config setting as an editable drop-down, nested as EnumPanel,
 * ComboBoxPanel and ComboBoxVariable. For an enum type, the items are the public named members.
 * For any other type, the items come from the config files that sit beside the assembly's config
 * file. The value is held as text and converted through the variable on each read, so any text
 * that fails to convert throws where UiValue is read. Text or selection changes write the
 * converted value into the variable and then up the parent chain, and conversion failures are
 * logged as warnings. Focus puts the default and the comment into the form's shared label and text
 * box.
 */
namespace Bratatra.Framework.Configuration.UserInterface
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Core.Configuration;
    using Core.Constants;
    using Core.Log.Interface;

    /// <summary>
    /// Shows an enum or named-config setting as a drop-down list, with labels unless it is an array
    /// element.
    /// </summary>
    internal class EnumPanel : Panel, IUiValue, IResetUiValue
    {
        private Label _typeLabel;
        private Label _nameLabel;
        private ComboBoxPanel _comboBoxPanel;

        public EnumPanel(SettingsForm pSettingsForm, Variable pVariable)
        {
            if (pVariable.Parent != null && pVariable.Parent.IsArray)
            {
                this.ArrayElement(pSettingsForm, pVariable);
            }
            else
            {
                // The type label goes on top, then the name label, then the drop-down, because
                // Dock Top stacks the last added control uppermost.
                _typeLabel = pVariable.CreateTypeLabel();
                _nameLabel = pVariable.CreateNameLabel();

                AutoSize = true;
                Controls.Add(_comboBoxPanel = new ComboBoxPanel(pSettingsForm, pVariable));
                Controls.Add(_nameLabel);
                Controls.Add(_typeLabel);
                Dock = DockStyle.Top;
            }
        }

        private void ArrayElement(SettingsForm pSettingsForm, Variable pVariable)
        {
            // Array elements get an element name label and no type label.
            _nameLabel = pVariable.CreateArrayElementNameLabel();

            AutoSize = true;
            Controls.Add(_comboBoxPanel = new ComboBoxPanel(pSettingsForm, pVariable));
            Controls.Add(_nameLabel);
            Dock = DockStyle.Top;
        }

        public Variable Variable => _comboBoxPanel.Variable;

        public object UiValue => _comboBoxPanel.UiValue;

        public int Index => _comboBoxPanel.Index;

        public void SetStructVariable(object pStruct)
        {
            _comboBoxPanel.SetStructVariable(pStruct);
        }

        /// <summary>
        /// Forwards only. The combo box has already stored its value before calling up here.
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
            _comboBoxPanel.Reset();
        }

        /// <summary>
        /// Wraps the combo box in a top-docked row whose height is taken from the combo box.
        /// </summary>
        private class ComboBoxPanel : Panel, IUiValue, IResetUiValue
        {
            private ComboBoxVariable _comboBoxVariable;

            public Variable Variable => _comboBoxVariable.Variable;

            public object UiValue => _comboBoxVariable.UiValue;

            public int Index => _comboBoxVariable.Index;

            public void SetStructVariable(object pStruct)
            {
                _comboBoxVariable.SetStructVariable(pStruct);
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
                _comboBoxVariable.Reset();
            }

            public ComboBoxPanel(SettingsForm pSettingsForm, Variable pVariable)
            {
                Controls.Add(_comboBoxVariable = new ComboBoxVariable(pSettingsForm, pVariable));

                Height = _comboBoxVariable.Height;
                Dock = DockStyle.Top;
            }

            private class ComboBoxVariable : ComboBox, IUiValue, IResetUiValue
            {
                /// <summary>
                /// Kept as text, so every default check compares strings, e.g. an enum default
                /// shows as its member name.
                /// </summary>
                private readonly string _defaultValue;
                private SettingsForm _settingsForm;
                private DefaultColors _defaultColors;

                public Variable Variable { get; private set; }

                /// <summary>
                /// Converts the typed text on each read, so invalid text throws here, and callers
                /// catch and log it.
                /// </summary>
                public object UiValue => Variable.ConvertValue(Text);

                /// <summary>
                /// Parses the trailing "[n]" of the path, e.g. "Modes[4]" gives 4. A path not
                /// ending in "]" makes the conversion throw.
                /// </summary>
                public int Index
                {
                    get
                    {
                        var idx = Variable.Path.Substring(Variable.Path.LastIndexOf('[') + 1);

                        return Convert.ToInt32(idx.Substring(0, idx.Length - 1));
                    }
                }

                /// <summary>
                /// Converts the current text first, so text that is not valid throws before
                /// anything is written into the struct.
                /// </summary>
                public void SetStructVariable(object pStruct)
                {
                    Variable.SetInstanceValue(pStruct, UiValue);
                }

                public void UpdateUiValue()
                {
                    // If ConvertValue throws, the variable keeps its previous value and no parent
                    // is notified.
                    Variable.UserInterfaceValue = UiValue;

                    var uiValue = Parent as IUiValue;
                    if (uiValue != null)
                    {
                        uiValue.UpdateUiValue();
                    }
                }

                public void Reset()
                {
                    // Assigning Text raises OnTextChanged, which recolors the box and pushes the
                    // default up the chain.
                    Text = _defaultValue;
                }
                /// <summary>
                /// Placeholder 0 takes the variable path and placeholder 1 takes the entered text.
                /// </summary>
                private readonly string BadEntryMessage = "Bad Entry in: " + Core.Constants.Keys.String.StringFormatZero + " - " + Core.Constants.Keys.String.StringFormatOne;
                public ComboBoxVariable(SettingsForm pSettingsForm, Variable pVariable)
                {
                    AutoSize = true;
                    Dock = DockStyle.Left;
                    // Only config-scope lists are sorted alphabetically. Enum names keep their
                    // declaration order.
                    Sorted = pVariable.IsConfigScope;

                    AutoCompleteMode = AutoCompleteMode.Suggest;

                    // Created, and Variable set, before Text is assigned below, since that
                    // assignment raises OnTextChanged, which uses both.
                    _defaultColors = new DefaultColors(this);

                    Variable = pVariable;

                    // A null default is compared and reset as an empty string.
                    _defaultValue = Variable.DefaultValue == null ? string.Empty : Variable.DefaultValue.ToString();

                    _settingsForm = pSettingsForm;

                    Enabled = !Variable.ReadOnly;

                    if (Variable.Type.IsEnum)
                    {
                        // Skips special-name fields such as the enum's value__ backing field and
                        // keeps only the named members.
                        foreach (var field in Variable.Type.GetFields())
                        {
                            if (field.IsPublic && !field.IsSpecialName)
                            {
                                // Items are member names, so Text is always converted back from a
                                // name.
                                Items.Add(field.Name);
                            }
                        }
                    }
                    else
                    {
                        // Non-enum lists are built from sibling files named "<assembly>
                        // <name>.config". The file name must end in ".config" or the Substring
                        // throws. For "App.exe.config" plus "App.exe Test.config" the item is
                        // "Test".
                        var assemblyName = Path.GetFileName(Variable.AssemblySetting.FileName);
                        // E.g. "App.exe.config" becomes the prefix "App.exe ", with the trailing
                        // space that separates it from the config name.
                        assemblyName = assemblyName.Substring(0, assemblyName.Length - ".config".Length) + " ";
                        // Lists only the files in the same folder whose names start with that
                        // prefix.
                        var settings = Directory.GetFiles(
                            Path.GetDirectoryName(Variable.AssemblySetting.FileName),
                            assemblyName + "*.config");
                        // The current value must be a string here, otherwise the cast throws.
                        var variableValue = (string)Variable.Value;
                        bool matchOrAdd = false;

                        foreach (var setting in settings)
                        {
                            var s = Path.GetFileName(setting).Substring(assemblyName.Length);
                            // E.g. "App.exe Test.config" loses the prefix and the ".config" to
                            // leave "Test".
                            s = s.Substring(0, s.Length - ".config".Length);
                            Items.Add(s);

                            if (s == variableValue)
                            {
                                matchOrAdd = true;
                            }
                        }

                        // The current value is always selectable, even when no file for it exists.
                        if (!matchOrAdd)
                        {
                            Items.Add(variableValue);
                        }
                    }

                    // Raises OnTextChanged while Parent is still null, so only the variable itself
                    // is updated.
                    Text = Variable.UserInterfaceValue.ToString();
                    _defaultColors.SetColors(Text == _defaultValue);
                }

                protected override void OnTextChanged(EventArgs e)
                {
                    base.OnTextChanged(e);

                    try
                    {
                        // Clearing the text also clears the selection, so no stale item stays
                        // selected.
                        if (Text.Length == 0)
                        {
                            SelectedIndex = -1;
                        }

                        // Recolors on every keystroke as the text moves to or away from the
                        // default.
                        _defaultColors.SetColors(Text == _defaultValue);

                        // Keeps the caret at the end of the text. Any exception from these display
                        // steps is ignored, so the value push below still runs.
                        SelectionStart = Text.Length;
                    }
                    catch
                    {
                    }

                    try
                    {
                        // Each keystroke tries to push the value. Partial text that does not
                        // convert is logged and the previous value is kept.
                        UpdateUiValue();
                    }
                    catch (Exception exception)
                    {
                        FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Warning, string.Format(BadEntryMessage, Variable.Path, Text), exception);
                    }
                }

                /// <summary>
                /// Picking from the list can raise this as well as OnTextChanged, so the value may
                /// be pushed twice for one pick, which is harmless because both pushes write the
                /// same value.
                /// </summary>
                protected override void OnSelectedValueChanged(EventArgs e)
                {
                    base.OnSelectedValueChanged(e);

                    _defaultColors.SetColors(Text == _defaultValue);

                    try
                    {
                        UpdateUiValue();
                    }
                    catch (Exception exception)
                    {
                        FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Warning, string.Format(BadEntryMessage, Variable.Path, Text), exception);
                    }
                }

                protected override void OnGotFocus(EventArgs e)
                {
                    base.OnGotFocus(e);
                    // A null default shows here as empty text.
                    _settingsForm.DefaultValueLabel.Text = _defaultValue;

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
                        // Only checks that the text converts. The result is discarded, and a
                        // failure is logged rather than thrown.
                        Variable.ConvertValue(Text);
                    }
                    catch (Exception exception)
                    {
                        // The message is built inline here rather than from BadEntryMessage.
                        FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Warning, "Can not update value: " + Variable.Path + " - " + Text, exception);
                    }
                }
            }
        }
    }
}
