/*
 * Builds the settings-form editor for an array-valued Variable: an outer panel, an optional type
 * label, and a group box holding a length spinner plus one child editor per element. Changing the
 * spinner value or resetting rebuilds the element editors through UpdateUI. A flag stops the
 * spinner's own change event from re-entering that rebuild. The group box's UiValue assembles an
 * array from children that report an index, and UpdateUiValue stores it on the Variable before
 * passing the update up the chain of IUiValue parents. Reset requests from the spinner climb
 * through its parents to the group box, which rebuilds from the default array.
 */
namespace Bratatra.Framework.Configuration.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Core.Configuration;
    using Core.Constants;

    /// <summary>
    /// Outer wrapper placed in the settings form; its Variable, value, index and reset all delegate
    /// to the inner group box.
    /// </summary>
    internal class ArrayPanel : Panel, IUiValue, IResetUiValue
    {
        /// <summary>
        /// Only set for an array that is not itself an element of an array; otherwise it stays
        /// null.
        /// </summary>
        private Label _typeLabel;
        private GroupBoxArrayVariable _groupBoxArrayVariable;

        public ArrayPanel(SettingsForm pSettingsForm, Variable pVariable)
        {
            // An array whose parent is an array is one element of that parent, so it gets only the
            // group box; any other array also gets the label from CreateTypeLabel.
            if (pVariable.Parent != null && pVariable.Parent.IsArray)
            {
                this.ArrayElement(pSettingsForm, pVariable);
            }
            else
            {
                _typeLabel = pVariable.CreateTypeLabel();

                AutoSize = true;
                Controls.Add(_groupBoxArrayVariable = new GroupBoxArrayVariable(pSettingsForm, pVariable));
                Controls.Add(_typeLabel);
                Dock = DockStyle.Top;
            }
        }

        private void ArrayElement(SettingsForm pSettingsForm, Variable pVariable)
        {
            AutoSize = true;
            Controls.Add(_groupBoxArrayVariable = new GroupBoxArrayVariable(pSettingsForm, pVariable));
            Dock = DockStyle.Top;
        }

        public Variable Variable => _groupBoxArrayVariable.Variable;

        public object UiValue => _groupBoxArrayVariable.UiValue;

        /// <summary>
        /// Parsed from the variable's path by the group box; it only has meaning when this panel is
        /// an element of an outer array.
        /// </summary>
        public int Index => _groupBoxArrayVariable.Index;

        public void SetStructVariable(object pStruct)
        {
            _groupBoxArrayVariable.SetStructVariable(pStruct);
        }

        /// <summary>
        /// Stores nothing itself, because the group box already wrote Variable.UserInterfaceValue
        /// before calling here; this only forwards the notification to the next IUiValue ancestor,
        /// if there is one.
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
            _groupBoxArrayVariable.Reset();
        }

        /// <summary>
        /// Controls holds the element editors first, in reverse index order, then the length panel,
        /// the length label and, for collapsible non-empty arrays, the Expand button; UiValue and
        /// ToggleIsExpanded depend on this layout.
        /// </summary>
        private class GroupBoxArrayVariable : GroupBox, IUiValue, IUiExpanded, IResetUiValue
        {
            /// <summary>
            /// Null when the default is not an array, in which case Reset rebuilds with zero
            /// elements.
            /// </summary>
            private readonly Array _defaultValue;
            private readonly SettingsForm _settingsForm;
            private Label _lengthLabel;
            private NumericUpDownPanel _numericUpDownPanel;
            /// <summary>
            /// The element editors now shown, kept apart from Controls so UpdateUI can dispose
            /// exactly these and keep the spinner and label.
            /// </summary>
            private List<Control> _controls;
            /// <summary>
            /// True while UpdateUI runs, because setting the spinner length there raises
            /// ValueChanged and the handler must ignore that event.
            /// </summary>
            private bool _insideUpdateUI;

            public int Length => _numericUpDownPanel.Length;

            public Variable Variable { get; private set; }

            public object UiValue
            {
                get
                {
                    // Starts from an array of the current spinner length made by CloneDefaultArray
                    // and overwrites slots from the children; only children that implement
                    // IUiValue take part, so the spinner panel, labels and Expand are skipped.
                    var array = Variable.CloneDefaultArray(Length);

                    for (var i = 0; i < Controls.Count; i++)
                    {
                        var uiValue = Controls[i] as IUiValue;

                        if (uiValue != null)
                        {
                            var index = uiValue.Index;

                            // Drops elements past the new length: shrinking from 5 to 2 keeps
                            // indexes 0 and 1 and ignores 2 to 4, while growing from 3 to 5 copies
                            // 0 to 2 and leaves 3 and 4 as CloneDefaultArray filled them.
                            if (index < array.Length)
                            {
                                array.SetValue(uiValue.UiValue, index);
                            }
                        }
                    }

                    return array;
                }
            }

            public int Index
            {
                get
                {
                    // Takes the text after the last '[' and drops its final character, so a path
                    // ending in "[3]" gives "3" and then 3; a path with no bracket or with a
                    // non-numeric index makes Convert throw.
                    var i = Variable.Path.Substring(Variable.Path.LastIndexOf('[') + 1);

                    return Convert.ToInt32(i.Substring(0, i.Length - 1));
                }
            }

            public void SetStructVariable(object pStruct)
            {
                Variable.SetInstanceValue(pStruct, UiValue);
            }

            public void UpdateUiValue()
            {
                // Stores the current array on the Variable, then lets the nearest IUiValue parent
                // refresh too, so a change climbs through nested arrays.
                Variable.UserInterfaceValue = UiValue;

                var uiValue = Parent as IUiValue;
                if (uiValue != null)
                {
                    uiValue.UpdateUiValue();
                }
            }

            public void Reset()
            {
                // Rebuilds the editors from the default array, and this also sets the spinner back
                // to the default length.
                UpdateUI(_defaultValue);
            }

            public void ToggleIsExpanded()
            {
                var isExpanded = Variable.ToggleIsExpanded();

                SuspendLayout();

                // Leaves the last three controls visible, which are the length panel, the length
                // label and Expand; Expand calls this, and Expand is only added when the array is
                // collapsible and non-empty.
                for (var i = 0; i < Controls.Count - 3; i++)
                {
                    Controls[i].Visible = isExpanded;
                }

                ResumeLayout();
            }

            public GroupBoxArrayVariable(SettingsForm pSettingsForm, Variable pVariable)
            {
                Variable = pVariable;
                _defaultValue = Variable.DefaultValue as Array;
                _settingsForm = pSettingsForm;

                SetStartupConfiguration();

                // Subscribed only after the spinner already holds its starting length, so building
                // the editor does not trigger a rebuild.
                _numericUpDownPanel.ValueChanged += HandleNumericUpDownVariableValueChanged;

                Text = Variable.LabelName + string.Format(": Array of {0}", Variable.TypeName(Variable.Type.GetElementType()));
            }

            private void SetStartupConfiguration()
            {
                // The element editors come from UserInterfaceValue, while the spinner's starting
                // length is read from Variable.Value inside NumericUpDownVariable.
                var values = Variable.UserInterfaceValue as Array;

                _controls = new List<Control>();

                _lengthLabel = new Label
                {
                    AutoSize = true,
                    Text = "Length",
                    Dock = DockStyle.Left
                };

                _numericUpDownPanel = new NumericUpDownPanel(_settingsForm, Variable);

                if (values != null)
                {
                    for (var i = 0; i < values.Length; i++)
                    {
                        // Each element gets a child Variable built from this one, its index and
                        // its value, and GetControl supplies the matching editor.
                        _controls.Add(new Variable(Variable, i, values.GetValue(i)).GetControl(_settingsForm));
                    }
                }

                AutoSize = true;
                FlatStyle = FlatStyle.System;

                // Added from last to first, so Controls holds the last element at index 0 and
                // element 0 just before the spinner panel.
                for (var i = _controls.Count - 1; i >= 0; i--)
                {
                    _controls[i].Visible = Variable.IsExpanded;
                    Controls.Add(_controls[i]);
                }

                Controls.Add(_numericUpDownPanel);
                Controls.Add(_lengthLabel);

                // Expand appears only for a collapsible array with at least one element.
                if (Variable.Collapsible && _numericUpDownPanel.Length > 0)
                {
                    Controls.Add(new Expand(this));
                }

                Dock = DockStyle.Top;
            }

            private void HandleNumericUpDownVariableValueChanged(object sender, EventArgs e)
            {
                if (_insideUpdateUI)
                {
                    return;
                }

                // A collapsed array is expanded first, so the rebuild below creates its editors
                // visible.
                if (!Variable.IsExpanded)
                {
                    Variable.ToggleIsExpanded();
                }

                // UiValue already uses the new spinner length, so this resizes: going from 2 to 4
                // keeps both old values and adds two slots from CloneDefaultArray.
                UpdateUI(UiValue as Array);
            }

            private void UpdateUI(Array pArray)
            {
                _insideUpdateUI = true;

                // The old element controls and expand button are replaced, so they are released.
                foreach (var lControl in _controls)
                {
                    lControl.Dispose();
                }
                // Because the list is cleared here, a null array leaves zero elements and a
                // spinner length of zero.
                _controls.Clear();

                if (pArray != null)
                {
                    for (var i = 0; i < pArray.Length; i++)
                    {
                        _controls.Add(new Variable(Variable, i, pArray.GetValue(i)).GetControl(_settingsForm));
                    }
                }

                // Setting the length raises ValueChanged when the number differs, and the guard
                // flag turns that event into a no-op here.
                _numericUpDownPanel.Length = _controls.Count;

                SuspendLayout();
                // Only Expand is disposed; the spinner panel and length label are kept and added
                // again after Controls.Clear.
                foreach (var lExpand in Controls.OfType<Expand>().ToList())
                {
                    lExpand.Dispose();
                }
                Controls.Clear();

                // The rebuilt elements show only while the array is expanded, as at startup.
                for (var i = _controls.Count - 1; i >= 0; i--)
                {
                    _controls[i].Visible = Variable.IsExpanded;
                    Controls.Add(_controls[i]);
                }

                Controls.Add(_numericUpDownPanel);
                Controls.Add(_lengthLabel);

                if (Variable.Collapsible && _numericUpDownPanel.Length > 0)
                {
                    Controls.Add(new Expand(this));
                }

                // Must run after Controls is rebuilt, because UiValue reads the new children; it
                // stores the new array and notifies the ancestors.
                UpdateUiValue();
                ResumeLayout();

                _insideUpdateUI = false;
            }

            /// <summary>
            /// Hosts the spinner, takes its height and raises its own ValueChanged with the inner
            /// spinner as sender.
            /// </summary>
            private class NumericUpDownPanel : Panel, IResetUiValue
            {
                private NumericUpDownVariable _numericUpDownVariable;

                public event EventHandler ValueChanged;

                public int Length
                {
                    get
                    {
                        return (int)_numericUpDownVariable.Value;
                    }
                    set
                    {
                        // NumericUpDown raises ValueChanged only when the value actually changes.
                        _numericUpDownVariable.Value = value;
                    }
                }

                /// <summary>
                /// Passes the reset up to the group box, which rebuilds from the default array.
                /// </summary>
                public void Reset()
                {
                    ((IResetUiValue)Parent).Reset();
                }

                public NumericUpDownPanel(SettingsForm pSettingsForm, Variable pVariable)
                {
                    Controls.Add(_numericUpDownVariable = new NumericUpDownVariable(pSettingsForm, pVariable));

                    Height = _numericUpDownVariable.Height;
                    _numericUpDownVariable.ValueChanged += HandleNumericUpDownVariableValueChanged;
                    Dock = DockStyle.Top;
                }

                private void HandleNumericUpDownVariableValueChanged(object sender, EventArgs e)
                {
                    // Copies the delegate before the null check, so an unsubscribe in between
                    // cannot lead to a call on null.
                    var valueChanged = ValueChanged;

                    if (valueChanged != null)
                    {
                        valueChanged(sender, e);
                    }
                }

                private class NumericUpDownVariable : NumericUpDown, IResetUiValue
                {
                    private readonly Variable _variable;
                    private readonly Array _defaultValue;
                    /// <summary>
                    /// Zero when there is no default array; the current value is compared with it
                    /// to choose the colors.
                    /// </summary>
                    private readonly int _defaultLength;
                    private readonly SettingsForm _settingsForm;
                    private DefaultColors _defaultColors;

                    public void Reset()
                    {
                        ((IResetUiValue)Parent).Reset();
                    }

                    public NumericUpDownVariable(SettingsForm pSettingsForm, Variable pVariable)
                    {
                        AutoSize = true;
                        Dock = DockStyle.Left;
                        _defaultColors = new DefaultColors(this);

                        _variable = pVariable;
                        _defaultValue = _variable.DefaultValue as Array;
                        _defaultLength = _defaultValue == null ? 0 : _defaultValue.Length;
                        _settingsForm = pSettingsForm;

                        Minimum = 0;
                        Maximum = 100000;
                        Increment = 1;

                        var values = _variable.Value as Array;
                        // Setting Value here already runs OnValueChanged while Parent is still
                        // null, so nothing scrolls, but _defaultColors and _defaultLength must be
                        // assigned before this line.
                        Value = values == null ? 0 : values.Length;

                        // Only the length is compared: with a three-element default, a length of 3
                        // looks normal even if the values differ, and a length of 4 turns bold.
                        _defaultColors.SetColors(Value == _defaultLength);
                    }

                    protected override void OnValueChanged(EventArgs e)
                    {
                        base.OnValueChanged(e);
                        _defaultColors.SetColors(Value == _defaultLength);

                        if (Parent != null)
                        {
                            // Parent.Parent is the group box, which is scrolled into view inside
                            // the form's settings panel.
                            _settingsForm.SettingsPanel.ScrollControlIntoView(Parent.Parent);
                        }

                        // Moves focus to the spinner, which shows the default-value text through
                        // OnGotFocus when focus was on another control.
                        Select();
                    }

                    protected override void OnGotFocus(EventArgs e)
                    {
                        base.OnGotFocus(e);

                        if (_defaultValue != null)
                        {
                            // Shows the default as its length followed by its elements in braces;
                            // each element goes through the shared format constant, the first
                            // after a space and the others after a comma and a space.
                            var text = string.Format("Length: {0} ", _defaultValue.Length) + "{";

                            for (var i = 0; i < _defaultValue.Length; i++)
                            {
                                text += string.Format(i == 0 ? " " + Core.Constants.Keys.String.StringFormatZero : ", " + Core.Constants.Keys.String.StringFormatZero, _defaultValue.GetValue(i));
                            }

                            text += " }";
                            _settingsForm.DefaultValueLabel.Text = text;
                        }
                        else
                        {
                            _settingsForm.DefaultValueLabel.Text = "null";
                        }

                        // When the variable has no comment, the comment box is left unchanged.
                        if (_variable.Comment != null)
                        {
                            _settingsForm.CommentTextBox.Text = _variable.Comment;
                        }
                    }

                    protected override void OnLostFocus(EventArgs e)
                    {
                        base.OnLostFocus(e);
                        // Clears both shared form fields when focus leaves the spinner.
                        _settingsForm.DefaultValueLabel.Text = string.Empty;
                        _settingsForm.CommentTextBox.Text = string.Empty;
                    }
                }
            }
        }
    }
}
