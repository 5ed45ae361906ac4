/*
 * Edits a basic value in a text box, using the same three layers as the other editors: an outer
 * panel with labels, a panel sized to the box, and the TextBox that owns the Variable. Every text
 * change converts the text through Variable.ConvertValue, stores it in UserInterfaceValue and
 * walks UpdateUiValue up through IUiValue parents. Text that fails to convert is logged, and the
 * last stored value stays. The file also declares the three interfaces the editors share: value
 * access and propagation, reset to default, and expand toggling.
 */
using System;

using System.Windows.Forms;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Extensions;


namespace Bratatra.Framework.Configuration.UserInterface
{
    class ValuePanel : Panel, IUiValue, IResetUiValue
    {
        #region Variables
        private Label _typeLabel;
        private Label _nameLabel;
        private TextBoxPanel _textBoxPanel;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a value panel, a panel to edit basic value types
        /// </summary>
        /// <param name="pSettingsForm">Parent settings form</param>
        /// <param name="pVariable">Variable with which to init(References variable and copies it's value, so don't worry about clones).</param>
        public ValuePanel(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
        {
            // A null variable is rejected with a plain Exception before anything is built.
            if (pVariable == null)
            {
                throw new Exception("Null variable");
            }

            // An array element gets only an element-style name label and skips the rest of the
            // constructor.
            if (pVariable.Parent != null && pVariable.Parent.IsArray)
            {
                ArrayElement(pSettingsForm, pVariable);
                return;
            }

            _typeLabel = pVariable.CreateTypeLabel();
            _nameLabel = pVariable.CreateNameLabel();

            AutoSize = true;
            
            Controls.Add(_textBoxPanel = new TextBoxPanel(pSettingsForm, pVariable));
            Controls.Add(_nameLabel);
            Controls.Add(_typeLabel);

            Dock = DockStyle.Top;
        }

        void ArrayElement(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
        {
            _nameLabel = pVariable.CreateArrayElementNameLabel();

            AutoSize = true;

            Controls.Add(_textBoxPanel = new TextBoxPanel(pSettingsForm, pVariable));
            Controls.Add(_nameLabel);

            Dock = DockStyle.Top;
        }
        #endregion

        #region Interface members
        /// <summary>
        /// When no text box panel exists, these members return null, null and -1.
        /// </summary>
        public Core.Configuration.Variable Variable
        {
            get
            {
                if (_textBoxPanel != null)
                {
                    return _textBoxPanel.Variable;
                }
                return null;
            }
        }

        public object UiValue
        {
            get
            {
                if (_textBoxPanel != null)
                {
                    return _textBoxPanel.UiValue;
                }
                return null;
            }
        }

        public int Index
        {
            get
            {
                if (_textBoxPanel != null)
                {
                    return _textBoxPanel.Index;
                }
                return -1;
            }
        }
        #endregion

        #region Public functions
        public void SetStructVariable(object pStruct)
        {
            if (_textBoxPanel != null)
            {
                _textBoxPanel.SetStructVariable(pStruct);
            }
        }

        /// <summary>
        /// Only forwards the notification, because the text box below has already stored the value.
        /// </summary>
        public void UpdateUiValue()
        {
            if (Parent is IUiValue)
            {
                ((IUiValue)Parent).UpdateUiValue();
            }
        }

        public void Reset()
        {
            if (_textBoxPanel != null)
            {
                _textBoxPanel.Reset();
            }
        }
        #endregion


        private class TextBoxPanel : Panel, IUiValue, IResetUiValue
        {
            private TextBoxVariable _textBoxVariable;


            public TextBoxPanel(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
            {
                Controls.Add(_textBoxVariable = new TextBoxVariable(pSettingsForm, pVariable));

                // The panel takes the text box's height, so it docks as a single row.
                Height = _textBoxVariable.Height;
                
                Dock = DockStyle.Top;
            }

            #region Interface members
            public Core.Configuration.Variable Variable
            {
                get
                {
                    if (_textBoxVariable != null)
                    {
                        return _textBoxVariable.Variable;
                    }
                    return null;
                }
            }

            public object UiValue
            {
                get
                {
                    if (_textBoxVariable != null)
                    {
                        return _textBoxVariable.UiValue;
                    }
                    return null;
                }
            }

            public int Index
            {
                get
                {
                    if (_textBoxVariable != null)
                    {
                        return _textBoxVariable.Index;
                    }
                    return -1;
                }
            }
            #endregion

            #region Public functions
            public void SetStructVariable(object pStruct)
            {
                if (_textBoxVariable != null)
                {
                    _textBoxVariable.SetStructVariable(pStruct);
                }
            }

            public void UpdateUiValue()
            {
                if (Parent is IUiValue)
                {
                    ((IUiValue)Parent).UpdateUiValue();
                }
            }

            public void Reset()
            {
                if (_textBoxVariable != null)
                {
                    _textBoxVariable.Reset();
                }
            }
            #endregion


            private class TextBoxVariable : TextBox, IUiValue, IResetUiValue
            {
                #region Variables
                /// <summary>
                /// The default as text, or empty when the variable has none. Reset writes it into
                /// the box, and the color checks compare against it.
                /// </summary>
                private string _defaultValue;
                private SettingsForm _settingsForm;
                private DefaultColors _defaultColors;
                #endregion

                #region Interface
                public Core.Configuration.Variable Variable
                {
                    get;
                    private set;
                }

                readonly string BadEntryMessage = "Bad Entry in: " + Core.Constants.Keys.String.StringFormatZero + " - " + Core.Constants.Keys.String.StringFormatOne;
                readonly string CanNotUpdateValueMessage = "Can not update value: " + Core.Constants.Keys.String.StringFormatZero + " - " + Core.Constants.Keys.String.StringFormatOne;

                public object UiValue
                {
                    get
                    {
                        // For non-string types, an empty box converts "0" instead of the empty
                        // text, so clearing the box yields whatever ConvertValue makes of "0". A
                        // string variable converts the text exactly as typed.
                        if (Variable.Type != typeof(string) && Text.Length == 0)
                        {
                            return  Variable.ConvertValue("0");
                        }
                        return Variable.ConvertValue(Text);
                    }
                }

                /// <summary>
                /// Gets the index of this textbox in case of an array, 
                /// if this textbox is not an array it will throw an exception.
                /// </summary>
                public int Index
                {
                    get
                    {
                        // Example: for a path ending in "Values[12]", the text after '[' is "12]",
                        // and dropping the last character leaves 12.
                        string lPath = Variable.Path.Substring(Variable.Path.LastIndexOf('[') + 1);

                        return Convert.ToInt32(lPath.Substring(
                            0,
                            lPath.Length - 1)
                        );
                    }
                }
                #endregion

                #region Public functions
                public void SetStructVariable(object pStruct)
                {
                    // Called by an enclosing struct editor to put this converted text into the
                    // field of the struct copy it is building.
                    Variable.SetInstanceValue(pStruct, UiValue);
                }

                public void UpdateUiValue()
                {
                    // If UiValue throws, nothing is stored and the parent is not notified.
                    Variable.UserInterfaceValue = UiValue;
                    if (Parent is IUiValue)
                    {
                        ((IUiValue)Parent).UpdateUiValue();
                    }
                }

                public void Reset()
                {
                    // Assigning Text raises OnTextChanged, which converts the default and passes
                    // it up like a typed edit.
                    Text = _defaultValue;
                }
                #endregion

                #region Constructor
                public TextBoxVariable(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
                {
                    // String boxes dock to the top so they span the width; boxes for other types
                    // dock left at their own width.
                    Dock = pVariable.Type == typeof(string)? DockStyle.Top: DockStyle.Left;
                    
                    _defaultColors = new DefaultColors(this);
                    
                    // Variable and _defaultValue are assigned before Text because setting Text
                    // raises OnTextChanged, which reads both. Parent is not set yet, so that first
                    // update stops at the variable.
                    Variable = pVariable;
                    _defaultValue = Variable.DefaultValue == null ? string.Empty : Variable.DefaultValue.ToString();
                    Text = Variable.UserInterfaceValue == null ? string.Empty : Variable.UserInterfaceValue.ToString();

                    _defaultColors.SetColors(Text == _defaultValue.ToString());

                    Enabled = !Variable.ReadOnly;
                    _settingsForm = pSettingsForm;
                }
                #endregion

                #region Events
                protected override void OnTextChanged(EventArgs e)
                {
                    // Runs on every keystroke: it recolors first, then converts and passes the
                    // value up. Text that does not convert yet is logged and leaves
                    // UserInterfaceValue at its last stored value.
                    base.OnTextChanged(e);
                    _defaultColors.SetColors(Text == _defaultValue.ToString());
                    try
                    {
                        UpdateUiValue();
                    }
                    catch (Exception lException)
                    {
                        FrameworkLogManager.This.PostLog(
                            LogCategoryType.Settings,
                            LogSeverityType.Error,
                            string.Format(BadEntryMessage, Variable.Path, Text),
                            lException
                            );
                    }
                }

                /// <summary>
                /// Shows the default, and the comment when one is set, in the form's shared
                /// controls; OnLostFocus clears them again.
                /// </summary>
                protected override void OnGotFocus(EventArgs e)
                {
                    base.OnGotFocus(e);
                    _settingsForm.DefaultValueLabel.Text = _defaultValue.ToString();

                    if (Variable.Comment != null)
                    {
                        _settingsForm.CommentTextBox.Text = Variable.Comment;
                    }
                }

                /// <summary>
                /// Losing focus converts the text again, as UiValue reads it, only to log an error if
                /// it is invalid. The converted result is thrown away, and no value is pushed up here.
                /// </summary>
                protected override void OnLostFocus(EventArgs e)
                {
                    base.OnLostFocus(e);
                    _settingsForm.DefaultValueLabel.Text = string.Empty;
                    _settingsForm.CommentTextBox.Text = string.Empty;
                    try
                    {
                        object lUiValue = UiValue;
                    }
                    catch (Exception lException)
                    {
                        FrameworkLogManager.This.PostLog(
                            LogCategoryType.Settings,
                            LogSeverityType.Error,
                            string.Format(CanNotUpdateValueMessage, Variable.Path,Text),
                            lException
                            );
                    }
                }
                #endregion
                
            }
        }
    }

    /// <summary>
    /// Implemented by the editors and containers that can restore defaults; containers pass the
    /// call to their children.
    /// </summary>
    interface IResetUiValue
    {
        void Reset();
    }

    /// <summary>
    /// Implemented by the struct group box. ToggleIsExpanded flips the variable's expanded state
    /// and shows or hides the member editors.
    /// </summary>
    interface IUiExpanded
    {
        Core.Configuration.Variable Variable
        {
            get;
        }
        void ToggleIsExpanded();
    }

    /// <summary>
    /// The contract shared by every editor layer. Variable and UiValue read the edited value, and
    /// Index gives the array position parsed from the path. SetStructVariable writes the value into
    /// an enclosing struct instance, and UpdateUiValue carries a change up the parent chain.
    /// </summary>
    interface IUiValue
    {
        Core.Configuration.Variable Variable
        {
            get;
        }

        object UiValue
        {
            get;
        }

        int Index
        {
            get;
        }

        void SetStructVariable(object pStruct);

        void UpdateUiValue();
    }
}
