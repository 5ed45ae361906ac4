/*
 * Forwards each IMapiManager operation to one of two back ends, chosen on every call from
 * ClientManager.This.Version. The Redemption-based manager loaded from Bratatra.Redemption.dll
 * handles Outlook2003, and Mapi2007 handles every other version. Both back ends are created lazily
 * on first use, and the BratatraStoreCreated notification from each is raised again through this
 * class's own event. The version is read afresh each time rather than stored, so routing follows
 * whatever ClientManager reports at that moment. Dispose releases only the Redemption back end,
 * and only on Outlook2003.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Diagnostics.CodeAnalysis;
using Bratatra.dQ.Client.Extensions;
using Bratatra.Framework.Core;
using Bratatra.Framework.Core.Delegates;
using Bratatra.Redemption;
using Outlook = Microsoft.Office.Interop.Outlook;
using Bratatra.dQ.DataContracts;
using System.Linq;
using System.Collections.Generic;
using Bratatra.Framework.Email.Parser;

namespace Bratatra.dQ.Client
{
    [ExcludeFromCodeCoverage] 
    internal class MapiProxy : Bratatra.Redemption.IMapiManager, IDisposable
    {
        /// <summary>
        /// Backing field for RedemptionInterface; it stays null until an Outlook2003 path first
        /// needs it.
        /// </summary>
        private Bratatra.Redemption.IMapiManager __redemptionInterface;

        /// <summary>
        /// It will use new Classes in 2007 clients and old RedemptionInterface 
        /// </summary>
        private Bratatra.Redemption.IMapiManager RedemptionInterface
        {
            get
            {
                // Created once. ClassFactory is given MapiDll together with the session's
                // MAPIOBJECT, the PST file path and the product name.
                if (__redemptionInterface == null)
                {
                    __redemptionInterface = Bratatra.Framework.Core.Factory.ClassFactory<Bratatra.Redemption.IMapiManager>.Create(MapiDll,
                                                                                          ClientManager.This.Application.Session.MAPIOBJECT,
                                                                                          ClientManager.This.PstFilePath,
                                                                                          Branding.Resources.ProductName);
                    // Subscribing once, at creation, forwards the back end's notification to this
                    // proxy's subscribers without adding a duplicate handler on later accesses.
                    __redemptionInterface.BratatraStoreCreated += delegate { BratatraStoreCreated(); };
                }
                return __redemptionInterface;
            }
        }
        /// <summary>
        /// It will use new Classes in 2007 clients and old RedemptionInterface 
        /// </summary>
        private Mapi2007 __mapiManager;
        private Mapi2007 MapiManager
        {
            get
            {
                // Same lazy creation as RedemptionInterface, except that Mapi2007 is constructed
                // directly with no arguments; its store-created event is likewise forwarded once.
                if (__mapiManager == null)
                {
                    __mapiManager = new Mapi2007();
                    __mapiManager.BratatraStoreCreated += delegate { BratatraStoreCreated(); };
                }
                return __mapiManager;
            }
        }
        
        /// <summary>
        /// Not cached: every read asks ClientManager.This, so ClientManager must be ready before
        /// any member here is called.
        /// </summary>
        private VersionType Version { get { return ClientManager.This.Version; } }

        public bool IsQuarantineFolder(MAPIFolder pFolder)
        {
            

            // On Outlook2003 the check goes through the entry-ID overload; otherwise the
            // IsQuarantine2007Folder extension decides from the folder object itself.
            if (Version == VersionType.Outlook2003)
            {
                return IsQuarantineFolder(pFolder.EntryID);
            }
            
            return pFolder.IsQuarantine2007Folder();

        }

       

        /// <summary>
        /// Returns null on the previous client version; otherwise returns the deleted items folder from the new classes.
        /// </summary>
        public MAPIFolder DeletedItemsFolder
        {
            get
            {
                // The Redemption back end is never asked here, so on Outlook2003 callers get null
                // and must handle it.
                if (Version == VersionType.Outlook2003)
                {
                    return null;
                }

                return MapiManager.DeletedItemsFolder;
            
            }
        }

        #region IMapiManager Members

        #region Public methodes
        /// <summary>
        /// Raised when Bratatra Email Security folderstructure has been created.
        /// </summary>
        public event NoParamDelegate BratatraStoreCreated = delegate { };
        /// <summary>
        /// This will find or add the dQ folder structure
        /// </summary>
        public void AttachStore()
        {
            // The members below share this shape: the Outlook2003 branch calls the Redemption back
            // end and returns, and every other version falls through to Mapi2007.
            if (Version == VersionType.Outlook2003)
            {
                RedemptionInterface.AttachStore();
                return;
            }

            MapiManager.AttachStore();
        }
        public void DeleteMessageById(string pEntryId)
        {
            if (Version == VersionType.Outlook2003)
            {
                RedemptionInterface.DeleteMessageById(pEntryId);
                return;
            }

            MapiManager.DeleteMessageById(pEntryId);
        }

        public void EmptyDeletedItemsFolder()
        {
            if (Version == VersionType.Outlook2003)
            {
                RedemptionInterface.EmptyDeletedItemsFolder();
                return;
            }

            MapiManager.EmptyDeletedItemsFolder();
            
        }
        /// <summary>
        /// This will detach the current dQ structure
        /// </summary>
        public void DetachStore()
        {
            if (Version == VersionType.Outlook2003)
            {
                RedemptionInterface.DetachStore();
                return;
            }

            MapiManager.DetachStore();
        }


        public string GetDefaultAccountSmtpAddress()
        {
            if (Version == VersionType.Outlook2003)
            {
                return RedemptionInterface.GetDefaultAccountSmtpAddress();
            }

            return MapiManager.GetDefaultAccountSmtpAddress();
        }

        /// <summary>
        /// Get messages ids.
        /// </summary>
        public Dictionary<string, string> GetMessagesId()
        {
            if (Version == VersionType.Outlook2003)
            {
                // The dictionary is returned from the chosen back end as is; what its keys and
                // values hold is decided there.
                return RedemptionInterface.GetMessagesId();
            }

            return MapiManager.GetMessagesId(); 
        }

        /// <summary>
        /// Add the Redemption message to the quarantined subfolder
        /// </summary>
        /// <param name="pMessage">Message to add.</param>
        /// <param name="pGetLocalizedString">Provides a localized (user friendly) string</param>
        /// <param name="pGetLocalizedConfidenceLevel">Returns a localized (user friendly) string representing a threshold level.</param>
        public string AddMessageToQtFolder(Bratatra.Redemption.Message pMessage, Func<SpamCategoryType, string> pGetLocalizedString, Func<int, string> pGetLocalizedConfidenceLevel)
        {
            if (Version == VersionType.Outlook2003)
            {
                // Both back ends receive the same two localizer delegates, one turning a
                // SpamCategoryType into text and the other an int confidence value.
                return RedemptionInterface.AddMessageToQtFolder(pMessage, pGetLocalizedString, pGetLocalizedConfidenceLevel);
            }
                    
            return MapiManager.AddMessageToQtFolder(pMessage, pGetLocalizedString, pGetLocalizedConfidenceLevel);   
            
        }

      

     /// <summary>
        /// Check if folder is a Quarantine folder, only on old client 
     /// </summary>
        public bool IsQuarantineFolder(string pEntryID)
        {
            // The && short-circuits, so on any other version this returns false without creating
            // the Redemption back end.
            return Version == VersionType.Outlook2003 && RedemptionInterface.IsQuarantineFolder(pEntryID);
        }

        public string GetExchangeSmtpAddress(MailItem pMailItem)
        {
            if (Version == VersionType.Outlook2003)
            {
                return RedemptionInterface.GetExchangeSmtpAddress(pMailItem);
            }
            return MapiManager.GetExchangeSmtpAddress(pMailItem);
        }

        public string GetMessageHeader(string pEntryID, string pHeaderName)
        {
             if (Version == VersionType.Outlook2003)
             {

                 // Header lookups route the same way, with the entry ID and header name passed
                 // through unchanged.
                 return RedemptionInterface.GetMessageHeader(pEntryID, pHeaderName);                 

             }               

                //For Outlook 2007+
                 return MapiManager.GetMessageHeader(pEntryID, pHeaderName);
         }

        
        #endregion
        #region Private methodes
        /// <summary>
        /// Dispose the Bratatra interface.
        /// </summary>
        public void Dispose()
        {
            // Reading RedemptionInterface creates the back end if no earlier call did, and the
            // cast expects that object to implement IDisposable; nothing is disposed for other
            // versions.
            if (Version == VersionType.Outlook2003)
            {
                ((IDisposable)RedemptionInterface).Dispose();
            }
        }
        #endregion

        #endregion

        #region Constants
        /// <summary>
        /// File name given to ClassFactory when the Redemption back end is first created.
        /// </summary>
        private const string MapiDll = "Bratatra.Redemption.dll";
        #endregion
      
    }
}
