/*
 * Edits a struct-valued configuration variable as a group box holding one child editor per struct
 * member, each built by that member variable's GetControl. The value is rebuilt on demand: it
 * starts from a clone of the variable's default struct, and every IUiValue child writes its own
 * field into that copy, so nested structs recurse the same way. A change in any child climbs
 * through UpdateUiValue, which stores the rebuilt struct in Variable.UserInterfaceValue before
 * passing the call on. For a collapsible variable, an Expand control is added after the members to
 * show or hide them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Extensions;


namespace Bratatra.Framework.Configuration.UserInterface
{
    /// <summary>
    /// Structs in the ConfigurationBrowser are edited here
    /// </summary>
    class StructPanel : Panel, IUiValue, IResetUiValue
    {
        #region Variables
        private Label _typeLabel;
        private GroupBoxStructVariable _groupBoxStructVariable;
        #endregion

        #region Interface members
        public Core.Configuration.Variable Variable
        {
            get
            {
                return _groupBoxStructVariable.Variable;
            }
        }

        public object UiValue
        {
            get
            {
                return _groupBoxStructVariable.UiValue;
            }
        }

        public int Index
        {
            get
            {
                return _groupBoxStructVariable.Index;
            }
        }
        #endregion

        #region Public functions
        public void SetStructVariable(object pStruct)
        {
            _groupBoxStructVariable.SetStructVariable(pStruct);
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
            _groupBoxStructVariable.Reset();
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a panel to edit a struct.
        /// </summary>
        /// <param name="pSettingsForm">Parent settings form</param>
        /// <param name="pVariable">Variable with which to init(References variable and copies it's value, so don't worry about clones).</param>
        public StructPanel(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
        {
            // An array element gets neither a type label nor a name label. The group box caption
            // still shows LabelName.
            if (pVariable.Parent != null && pVariable.Parent.IsArray)
            {
                ArrayElement(pSettingsForm, pVariable);
                return;
            }

            _typeLabel = pVariable.CreateTypeLabel();

            AutoSize = true;
            
            Controls.Add(_groupBoxStructVariable = new GroupBoxStructVariable(pSettingsForm, pVariable));
            
            Controls.Add(_typeLabel);

            Dock = DockStyle.Top;
        }

        void ArrayElement(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
        {
            AutoSize = true;

            Controls.Add(_groupBoxStructVariable = new GroupBoxStructVariable(pSettingsForm, pVariable));

            Dock = DockStyle.Top;
        }
        #endregion

        private class GroupBoxStructVariable : GroupBox, IUiValue, IUiExpanded, IResetUiValue
        {

            #region Variables
            private object _defaultValue;
            private SettingsForm _settingsForm;

            /// <summary>
            /// The member editors in member order. This list is used only during construction;
            /// later loops walk Controls instead.
            /// </summary>
            private List<Control> _controls;
            #endregion

            #region Interface members
            public Core.Configuration.Variable Variable
            {
                get;
                private set;
            }

            public object UiValue
            {
                get
                {
                    // Each read starts from a fresh copy of the default struct. Any member whose
                    // editor is not an IUiValue keeps its default value in the result.
                    object lStructCopy = Variable.CloneDefaultStruct();

                    for (int lIndex = 0; lIndex < Controls.Count; lIndex++)
                    {
                        if (Controls[lIndex] is IUiValue)
                        {
                            ((IUiValue)Controls[lIndex]).SetStructVariable(lStructCopy);
                        }

                    }

                    return lStructCopy;
                }
            }


            public int Index
            {
                get
                {
                    // Takes the number between the last '[' and the final character of the path,
                    // as in the flags list; for "Points[2]", "2]" becomes 2.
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
            /// Builds the whole struct and writes it into the matching field of an enclosing struct
            /// instance.
            /// </summary>
            public void SetStructVariable(object pStruct)
            {
                Variable.SetInstanceValue(pStruct, UiValue);
            }

            public void UpdateUiValue()
            {
                // Reading UiValue queries every child, so each member edit recomputes the full
                // struct before the notification moves up.
                Variable.UserInterfaceValue = UiValue;
                if (Parent is IUiValue)
                {
                    ((IUiValue)Parent).UpdateUiValue();
                }
            }

            /// <summary>
            /// Delegates to each child that implements IResetUiValue; the box itself restores
            /// nothing.
            /// </summary>
            public void Reset()
            {
                if (Controls != null)
                {
                    for (int lIndex = 0; lIndex < Controls.Count; lIndex++)
                    {
                        if (Controls[lIndex] is IResetUiValue)
                        {
                            ((IResetUiValue)Controls[lIndex]).Reset();
                        }
                    }
                }
            }

            public void ToggleIsExpanded()
            {
                // Variable.ToggleIsExpanded returns the new state. Layout is suspended so the
                // children are laid out once after all visibility changes.
                bool lIsExpanded = Variable.ToggleIsExpanded();
                SuspendLayout();
                

                // Stops before the last child, which is the Expand control whenever Collapsible
                // caused one to be added.
                for (int lIndex = 0; lIndex < Controls.Count - 1; lIndex++)
                {
                    Controls[lIndex].Visible = lIsExpanded;
                }

                ResumeLayout();
            }
            #endregion

            #region Constructor
            public GroupBoxStructVariable(SettingsForm pSettingsForm, Core.Configuration.Variable pVariable)
            {
                Variable = pVariable;
                _defaultValue = Variable.DefaultValue;
                _settingsForm = pSettingsForm;
                SetStartupConfiguration();
                // The caption is set after the member editors have been built.
                Text = Variable.LabelName;
            }
            #endregion

            private void SetStartupConfiguration()
            {
                // The member variables come from the struct's current UI value, so the child
                // editors start from the value being edited.
                VariableList lVariableList = Variable.StructVariables(Variable.UserInterfaceValue);


                _controls = new List<Control>();

                for (int lIndex = 0; lIndex < lVariableList.Count; lIndex++)
                {
                    _controls.Add(lVariableList[lIndex].GetControl(_settingsForm));
                }


                AutoSize = true;
               
                FlatStyle = FlatStyle.System;
                
                // With DockStyle.Top, the control added last is placed highest, so adding members
                // in reverse shows the first member at the top.
                for (int lIndex = _controls.Count - 1; lIndex >= 0; lIndex--)
                {
                    _controls[lIndex].Visible = Variable.IsExpanded;//This must come before.
                    Controls.Add(_controls[lIndex]);//Standard order.
                }

                // Expand is added after every member, which makes it the last child that
                // ToggleIsExpanded skips.
                if (Variable.Collapsible)
                {
                    Controls.Add(new Expand(this));
                }

                Dock = DockStyle.Top;
            }
        }
    }
}
