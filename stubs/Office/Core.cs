// Stand-in for Microsoft.Office.Core (the Office command bars and the ribbon's interfaces): the
// controls keep what the add-in sets, and buttons raise Click when the host clicks them.
using System;
using System.Collections.Generic;
using System.Linq;
using stdole;

namespace Microsoft.Office.Core
{
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }

    public enum MsoControlType { msoControlCustom = 0, msoControlButton = 1 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBarControl
    {
        public int Id { get; set; }
        public int Index { get; internal set; }
        public string Caption { get; set; }
        public string TooltipText { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool BeginGroup { get; set; }
    }

    public class CommandBarButton : CommandBarControl
    {
        public MsoButtonStyle Style { get; set; }
        public IPictureDisp Picture { get; set; }
        public IPictureDisp Mask { get; set; }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>
        /// Clicks the button as the user would; returns whether the default action was cancelled.
        /// </summary>
        public bool Execute()
        {
            bool lCancel = false;
            if (Click != null)
                Click(this, ref lCancel);
            return lCancel;
        }
    }

    public class CommandBarControls : IEnumerable<CommandBarControl>
    {
        private readonly List<CommandBarControl> _controls = new List<CommandBarControl>();

        public int Count { get { return _controls.Count; } }

        public CommandBarControl this[object Index] { get { return _controls[(int)Index - 1]; } }

        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // This stub creates a button whatever Type is given and ignores Parameter and
            // Temporary, unlike Office, where Type picks the kind of control.
            CommandBarControl lControl = new CommandBarButton { Id = Id is int ? (int)Id : 1 };
            int lBefore = Before is int ? Math.Min(Math.Max((int)Before, 1), _controls.Count + 1) : _controls.Count + 1;
            _controls.Insert(lBefore - 1, lControl);
            Renumber();
            return lControl;
        }

        internal void Add(CommandBarControl pControl)
        {
            _controls.Add(pControl);
            Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < _controls.Count; i++)
                _controls[i].Index = i + 1;
        }

        public IEnumerator<CommandBarControl> GetEnumerator() { return _controls.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CommandBar
    {
        public CommandBar(string pName) { Name = pName; Controls = new CommandBarControls(); }

        public string Name { get; private set; }
        public CommandBarControls Controls { get; private set; }

        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            // Matches only by Id among this bar's direct controls and ignores Type, Tag, Visible
            // and Recursive, unlike Office, which can also find a control by Tag.
            return Controls.FirstOrDefault(lControl => Id is int && lControl.Id == (int)Id);
        }
    }

    public class _CommandBars : List<CommandBar>
    {
        public CommandBarControls FindControls(object Type, object Id, object Tag = null, object Visible = null)
        {
            CommandBarControls lFound = new CommandBarControls();
            // Only Id is compared here; Type, Tag and Visible are ignored, while Office also
            // matches on them.
            foreach (CommandBarControl lControl in this.SelectMany(lBar => lBar.Controls).Where(lControl => Id is int && lControl.Id == (int)Id))
                lFound.Add(lControl);
            return lFound.Count == 0 ? null : lFound;
        }
    }

    public class CommandBars : _CommandBars
    {
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
        void InvalidateControlMso(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }
}
