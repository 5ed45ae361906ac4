/*
 * Edits a flags-enum configuration variable as a sorted checked list of the names of the enum
 * type's public, non-special fields. Three nested controls share the work: the outer panel adds
 * the labels, a middle panel sizes the list, and the innermost CheckedListBox owns the Variable.
 * The outer two hand reads of Variable, UiValue and Index, and calls to SetStructVariable and
 * Reset, down to that list. Each toggle rebuilds the flag text, converts it and stores it in
 * Variable.UserInterfaceValue. Losing focus stores the value again and walks UpdateUiValue up
 * through every IUiValue parent.
 */
using System;

using System.Reflection;

using System.Text;
using System.Windows.Forms;

using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Configuration.UserInterface
{
    /// <summary>
    /// A panel that allows editing of multiple fields
    /// </summary>
    class FlagsEnumPanel : Panel, IUiValue, IResetUiValue
    {
        #region Variables
        private Label _typeLabel;
        private Label _nameLabel;

        /// <summary>
        /// The only child that holds state. Variable, UiValue, Index, SetStructVariable and Reset
        /// all forward to it, while UpdateUiValue goes to Parent instead.
        /// </summary>
        private CheckedListBoxPanel _checkedListBoxPanel;
        #endregion

        #region Interface members
        public Core.Configuration.Variable Variable
        {
            get
            {
                return _checkedListBoxPanel.Variable;
            }
        }

        public object UiValue
        {
            get
            {
                return _checkedListBoxPanel.UiValue;
            }
        }

        public int Index
        {
            get
            {
                return _checkedListBoxPanel.Index;
            }
        }

        #endregion

        #region Public functions
        public void SetStructVariable(object pStruct)
        {
            _checkedListBoxPanel.SetStructVariable(pStruct);
        }

        /// <summary>
        /// Reads nothing from the list and only passes the notification to an IUiValue parent, such
        /// as the struct group box in StructPanel. The innermost list must already have stored its
        /// value before this runs.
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
            _checkedListBoxPanel.Reset();
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Creates a vanilla flags enum panel
        /// </summary>
        /// <param name="pSettingsForm">Parent settings form</param>
        /// <param name="pVariable">Variable with which to init(References variable and copies it's value, so don't worry about clones).</param>
        public FlagsEnumPanel(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
        {
            // An array element gets a reduced layout with an element-style name label and no type
            // label, and the rest of this constructor is skipped.
            if (pVariable.Parent != null && pVariable.Parent.IsArray)
            {
                ArrayElement(pSettingsForm, pVariable);
                return;
            }

            _typeLabel = pVariable.CreateTypeLabel();
            _nameLabel = pVariable.CreateNameLabel();

            AutoSize = true;
            
            Controls.Add(_checkedListBoxPanel = new CheckedListBoxPanel(pSettingsForm, pVariable));
            Controls.Add(_nameLabel);
            Controls.Add(_typeLabel);

            Dock = DockStyle.Top;
        }

        /// <summary>
        /// Builds the array-element layout. _typeLabel stays null on this path, and the class does
        /// not read it.
        /// </summary>
        void ArrayElement(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
        {
            _nameLabel = pVariable.CreateArrayElementNameLabel();

            AutoSize = true;
            
            Controls.Add(_checkedListBoxPanel = new CheckedListBoxPanel(pSettingsForm, pVariable));
            Controls.Add(_nameLabel);

            Dock = DockStyle.Top;
        }
        #endregion



        private class CheckedListBoxPanel: Panel, IUiValue, IResetUiValue
        {
            private CheckedListBoxVariable _checkedListBoxVariable;

            #region Interface members
            public Core.Configuration.Variable Variable
            {
                get
                {
                    return _checkedListBoxVariable.Variable;
                }
            }

            public object UiValue
            {
                get
                {
                    return _checkedListBoxVariable.UiValue;
                }
            }

            public int Index
            {
                get
                {
                    return _checkedListBoxVariable.Index;
                }
            }
            #endregion

            #region Public functions
            public void SetStructVariable(object pStruct)
            {
                _checkedListBoxVariable.SetStructVariable(pStruct);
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
                _checkedListBoxVariable.Reset();
            }
            #endregion

            #region Constructor
            public CheckedListBoxPanel(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
            {
                Controls.Add(_checkedListBoxVariable = new CheckedListBoxVariable(pSettingsForm, pVariable));
                
                // The height is fixed to the list's preferred height plus 8 rather than sized
                // automatically.
                Height = _checkedListBoxVariable.PreferredHeight + 8;
                
                Dock = DockStyle.Top;
            }
            #endregion


            /// <summary>
            /// Holds the Variable and keeps its UserInterfaceValue in step with the checked items.
            /// Because Sorted is set, items appear alphabetically, so list positions do not follow
            /// the enum's declaration order.
            /// </summary>
            private class CheckedListBoxVariable: CheckedListBox, IUiValue, IResetUiValue
            {


                #region Variables
                /// <summary>
                /// The default as text, or empty when the variable has no default. Reset feeds it
                /// to SetValue, and the color checks compare the current value's ToString against
                /// it.
                /// </summary>
                private string _defaultValue;
                private SettingsForm _settingsForm;
                /// <summary>
                /// Switches the list's colors depending on whether the current value equals the
                /// default.
                /// </summary>
                private DefaultColors _defaultColors;
                #endregion

                #region Interface members
                public Core.Configuration.Variable Variable
                {
                    get;
                    private set;
                }

                /// <summary>
                /// A format string filled with the variable path and the control text when a toggle
                /// fails to convert.
                /// </summary>
                readonly string BadEntryMessage = "Bad Entry in: " + Core.Constants.Keys.String.StringFormatZero + " - " + Core.Constants.Keys.String.StringFormatOne;

                /// <summary>
                /// Converts the checked items as they stand, with no pending toggle. An error from
                /// ConvertValue propagates to the caller.
                /// </summary>
                public object UiValue
                {
                    get
                    {
                        return Variable.ConvertValue(GetTextFromUI(null));
                    }
                }

                public int Index
                {
                    get
                    {
                        // Takes the text after the last '[' and drops its final character.
                        // Example: a path ending in "Flags[3]" gives "3]", then "3", then 3.
                        // Without any '[', the whole path minus its last character is parsed,
                        // which Convert.ToInt32 rejects unless that text is a number.
                        string lPath = Variable.Path.Substring(Variable.Path.LastIndexOf('[') + 1);

                        return Convert.ToInt32(lPath.Substring(
                            0, 
                            lPath.Length - 1)
                        );
                    }
                }
                #endregion

                #region Public functions
                /// <summary>
                /// Writes the converted list value into this variable's field on the given struct
                /// instance; a parent struct editor calls this while rebuilding its value.
                /// </summary>
                public void SetStructVariable(object pStruct)
                {
                    Variable.SetInstanceValue(pStruct, UiValue);
                }

                /// <summary>
                /// If UiValue throws, nothing is stored and the parent is not notified.
                /// </summary>
                public void UpdateUiValue()
                {
                    Variable.UserInterfaceValue = UiValue;
                    
                    if (this.Parent is IUiValue)
                    {
                        ((IUiValue)Parent).UpdateUiValue();
                    }
                }

                /// <summary>
                /// Restores the default by running SetValue with the default text. Each check
                /// change it causes goes through OnItemCheck, so the stored value and colors
                /// follow.
                /// </summary>
                public void Reset()
                {
                    SetValue(_defaultValue);
                }
                #endregion

                #region Constructors
                public CheckedListBoxVariable(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
                {
                    Dock = DockStyle.Left;
                    Sorted = true;
                    CheckOnClick = true;

                    BorderStyle = BorderStyle.FixedSingle;
                    _defaultColors = new DefaultColors(this);
                    
                    Variable = pVariable;
                    _defaultValue = Variable.DefaultValue == null ? string.Empty : Variable.DefaultValue.ToString();
                    Enabled = !Variable.ReadOnly;
                    _settingsForm = pSettingsForm;
                    
                    // Type.GetFields with no binding flags returns only public fields.
                    // IsSpecialName drops the enum's special instance field that holds the
                    // underlying value, leaving one item per named flag.
                    foreach (FieldInfo lField in Variable.Type.GetFields())
                    {
                        if (lField.IsPublic && !lField.IsSpecialName)
                        {
                            Items.Add(lField.Name);
                        }
                    }
                    
                    // Requires a non-null UserInterfaceValue. Its text is split into names that
                    // get checked. Those checks raise ItemCheck, so OnItemCheck already writes the
                    // rebuilt value back to the variable during construction.
                    SetValue(Variable.UserInterfaceValue.ToString());

                    // Uses exact text equality between the current value's ToString and the
                    // default text.
                    _defaultColors.SetColors(Variable.UserInterfaceValue.ToString() == _defaultValue);
                }
                #endregion


                #region Functions
                /// <summary>
                /// Unchecks every item first, then checks each name from EnumExtension.Split that
                /// exactly matches an item; names with no match are ignored. Example: with items A,
                /// B and C and input naming A and C, the list ends with only A and C checked.
                /// </summary>
                private void SetValue(string pValueString)
                {
                    for (int lIndex = 0; lIndex < Items.Count; lIndex++)
                    {
                        SetItemChecked(lIndex, false);
                    }
                    
                    foreach (string lItemString in EnumExtension.Split(pValueString))
                    {
                        int lIndex = Items.IndexOf(lItemString);
                        
                        if (lIndex != -1)
                        {
                            SetItemCheckState(lIndex, CheckState.Checked);
                        }
                    }
                }


                /// <summary>
                /// ItemCheck is raised before the check state changes, so CheckedItems still shows
                /// the old state. For that reason the event args are passed to GetTextFromUI, which
                /// applies the pending change itself.
                /// </summary>
                protected override void OnItemCheck(ItemCheckEventArgs pItemCheckEventArgs)
                {
                    base.OnItemCheck(pItemCheckEventArgs);
                    
                    // A conversion error is logged and swallowed. The checkbox still changes, but
                    // UserInterfaceValue and the colors keep their previous state.
                    try
                    {
                        Variable.UserInterfaceValue = Variable.ConvertValue(GetTextFromUI(pItemCheckEventArgs));
                        _defaultColors.SetColors(Variable.UserInterfaceValue.ToString() == _defaultValue);
                    }
                    catch (Exception e)
                    {
                        FrameworkLogManager.This.PostLog(
                            LogCategoryType.Settings,
                            LogSeverityType.Error,
                            string.Format(BadEntryMessage, Variable.Path, this.Text),
                            e
                            );
                    }
                }
                
                /// <summary>
                /// With null args, lists the checked items as they are. Otherwise it leaves out the
                /// item whose state is leaving Checked and appends the item being checked. Example:
                /// with A and B checked, checking C appends A and B (C is still Unchecked) and then
                /// C. Unchecking B instead skips B and appends nothing more.
                /// </summary>
                private string GetTextFromUI(ItemCheckEventArgs pItemCheckEventArgs)
                {
                    StringBuilder lBuilder = new StringBuilder();

                    foreach (string lItemString in CheckedItems)
                    {
                        // Items are matched by their name text; field names are unique, so only
                        // the toggled item can match.
                        if (
                            pItemCheckEventArgs == null || pItemCheckEventArgs.CurrentValue != CheckState.Checked ||
                            (string)Items[pItemCheckEventArgs.Index] != lItemString
                            ) //Become unchecked, therefore leave out.
                        {
                            EnumExtension.Append(lBuilder, lItemString);
                        }
                    }

                    if (pItemCheckEventArgs != null && pItemCheckEventArgs.NewValue == CheckState.Checked)//Is newly checked.
                    {
                        EnumExtension.Append(lBuilder, (string)Items[pItemCheckEventArgs.Index]);
                    }

                    return lBuilder.ToString();
                }
                #endregion

                #region Events
                /// <summary>
                /// Shows this variable's default, and its comment when it has one, in the settings
                /// form's shared label and text box.
                /// </summary>
                protected override void OnGotFocus(EventArgs e)
                {
                    base.OnGotFocus(e);
                    _settingsForm.DefaultValueLabel.Text = _defaultValue;

                    if (Variable.Comment != null)
                    {
                        _settingsForm.CommentTextBox.Text = Variable.Comment;
                    }
                }
                
                /// <summary>
                /// Clears the shared label and comment box, then stores the value and notifies the
                /// parent chain. An exception from UpdateUiValue is not caught here.
                /// </summary>
                protected override void OnLostFocus(EventArgs e)
                {
                    base.OnLostFocus(e);
                    _settingsForm.DefaultValueLabel.Text = string.Empty;
                    _settingsForm.CommentTextBox.Text = string.Empty;
                    UpdateUiValue();
                }
                #endregion

            }
        }
    }
}
