/*
 * Holds the Outlook store behind a selection, whether the selection came from a context menu, and
 * an IsModusStore flag recomputed on each Update.
 */
using Bratatra.dQ.Client.Extensions;
using O = Microsoft.Office.Interop.Outlook;

namespace Bratatra.dQ.Client.UI
{
    /// <summary>
    /// Represents a formal store selection in Outlook.
    /// </summary>
    internal class StoreSelection : IContextMenu
    {
        public bool FromContextMenu
        {
            get;
            private set;
        }

        public O.Store Store
        {
            get;
            private set;
        }

        public bool IsModusStore
        {
            get;
            private set;
        }

        #region Standard

        public StoreSelection(bool pFromContextMenu=false)
        {
            FromContextMenu = pFromContextMenu;
        }

        #endregion Standard

        public void Update(O.Store pStore)
        {
            Store = pStore;
            // The null test short-circuits, so a null store gives false without calling the
            // IsModusStore extension.
            IsModusStore = (Store != null) && Store.IsModusStore();
        }

    }
}
