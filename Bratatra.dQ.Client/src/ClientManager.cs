/*
 * Runs an Outlook add-in as a process-wide singleton. DqStartup brings it up in a fixed order
 * (notifications, UI language, branding, local store and folders, commands, window wrappers, event
 * handlers, network), and DqShutdown tears it down again. In between, every ribbon callback is
 * routed by the control's context to a matching explorer or inspector wrapper, a context menu
 * object, or a command keyed by control Id. Network setup picks a server address from a hosted
 * setting, the configuration file or a directory lookup, persists it through ServerIPAddress, and
 * retries once through the directory when connecting fails. Shared state lives in lazily created
 * dictionaries and lists plus a static brand field that many members read.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using stdole;
using Bratatra.dQ.Client.Authentication;
using Bratatra.dQ.Client.Branding;
using Bratatra.dQ.Client.Commands;
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.Client.NotLocalizable;
using Bratatra.dQ.Client.Properties;
using Bratatra.dQ.Client.Synchronization;
using Bratatra.dQ.Client.UI;
using Bratatra.dQ.DataContracts;
using Bratatra.Framework.Configuration.UserInterface;
using Bratatra.Framework.Core;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Delegates;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Notify.Interface;
using Bratatra.Framework.Core.Public.Utility;
using Bratatra.Framework.Office;
using Exception = System.Exception;
using Window = System.Windows.Window;
using Timer = System.Windows.Forms.Timer;
using Process = System.Diagnostics.Process;
using MessageBox = System.Windows.MessageBox;
using DqResources = Bratatra.dQ.Client.Branding.Resources;
using Resources = Bratatra.dQ.Client.Properties.Resources;
using NotLocalizableResources = Bratatra.dQ.Client.NotLocalizable.Resources;
using SettingAttribute = Bratatra.Framework.Core.Configuration.SettingAttribute;
using System.Runtime.InteropServices;
#endregion

namespace Bratatra.dQ.Client
{
  partial class ClientManager
  {
    #region Constants
    /// <summary>
    /// Splits host from port in IsIPValid and joins them again. Only the first occurrence counts,
    /// so text with two separators fails port parsing.
    /// </summary>
    private const string PortSeparator = ":";
    /// <summary>
    /// Marks "no server address". ServerIPAddress maps null to it, WcfConfigurationPath refuses to
    /// build while the address equals it, and Dispose resets the field to it.
    /// </summary>
    private const string DefaultServerIPAddress = "";
    /// <summary>
    /// Same path as the Setting attribute on SettingServerIPAddress, so writes through
    /// ServerIPAddress and RetryWithADAddress change the value that the configuration-file and
    /// directory paths read.
    /// </summary>
    private const string ServerIPAddressSettingPath = "directQuarantine.Server.IPAddress";
    private const string PSTFileExtension = ".pst";
    private const string RootCurrentUser = "HKEY_CURRENT_USER";
    private const string RootLocalMachine = "HKEY_LOCAL_MACHINE";
    /// <summary>
    /// Filled by BuildRegistryKeyName: the first slot takes a registry root name, the second an
    /// Office version number, e.g. current user with 15.0 gives
    /// HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Common\LanguageResources\.
    /// </summary>
    private const string UILanguageKeyFormat = "{0}\\Software\\Microsoft\\Office\\{1}\\Common\\LanguageResources\\";
    #endregion

    #region Commands
    /// <summary>
    /// Commands are keyed by their class name (see CreateCommand), while bindings are keyed by the
    /// command's Name property. The ribbon fallback looks controls up by Id in Commands, so a
    /// control reaches a command only when its Id equals that class name.
    /// </summary>
    private Dictionary<string, DqCommandBase> __commands;
    private Dictionary<string, DqCommandBinding> __bindings;
    #endregion

    #region Context Menus
    private DqItemContextMenu __itemContextMenu;
    private DqFolderContextMenu __folderContextMenu;
    private DqStoreContextMenu __storeContextMenu;
    #endregion

    #region Properties

    /// <summary>
    /// Created on first use and only emptied, never released, by Dispose, so callers never see
    /// null.
    /// </summary>
    private Dictionary<string, DqCommandBase> Commands
    {
      get
      {
        if (__commands == null)
        {
          __commands = new Dictionary<string, DqCommandBase>();
        }
        return __commands;
      }
    }

    private Dictionary<string, DqCommandBinding> Bindings
    {
      get
      {
        if (__bindings == null)
        {
          __bindings = new Dictionary<string, DqCommandBinding>();
        }
        return __bindings;
      }
    }
    #endregion

    /// <summary>
    /// Runs the inventory command with the singleton as argument. The indexer throws
    /// KeyNotFoundException when no such command is registered, as before InitializeCommands or
    /// after Dispose empties the table. The empty catch absorbs that and any failure inside
    /// Execute, so this call never throws.
    /// </summary>
    public void UpdateInventory()
    {
      try
      {
        var lUpdateInventoryCommand = Commands[typeof (UpdateInventoryCommand).Name];

        if (lUpdateInventoryCommand == null)
        {
          return;
        }

        lUpdateInventoryCommand.Execute(This);
      }
      catch {}
    }

    #region Commands
    /// <summary>
    /// Creation must come before binding because BindCommands walks whatever Commands holds at that
    /// moment.
    /// </summary>
    private void InitializeCommands()
    {
      CreateCommands();
      BindCommands();
    }

    private void CreateCommands()
    {
      CreateCommand(new UpdateInventoryCommand());
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if a command of the same class is added twice.
    /// Inside DqStartup that exception is logged and the remaining startup steps are skipped.
    /// </summary>
    private void CreateCommand(DqCommandBase pCommand)
    {
      Commands.Add(pCommand.GetType().Name, pCommand);
    }

    private void BindCommands()
    {
      foreach (var lCommand in Commands.Values)
      {
        AddBinding(lCommand);
      }
    }

    /// <summary>
    /// Skips a command whose Name already has a binding, so running BindCommands again adds nothing
    /// for commands already bound.
    /// </summary>
    private void AddBinding(DqCommandBase pCommand)
    {
      if (Bindings.ContainsKey(pCommand.Name))
      {
        return;
      }

      Bindings.Add(pCommand.Name, new DqCommandBinding(This, pCommand));
    }
    #endregion

    #region ContextMenus
    /// <summary>
    /// Each context menu object is built on first request and then reused for every menu display
    /// and ribbon callback.
    /// </summary>
    private DqItemContextMenu ItemContextMenu
    {
      get
      {
        if (__itemContextMenu == null)
        {
          __itemContextMenu = new DqItemContextMenu();
        }
        return __itemContextMenu;
      }
    }

    private DqFolderContextMenu FolderContextMenu
    {
      get
      {
        if (__folderContextMenu == null)
        {
          __folderContextMenu = new DqFolderContextMenu();
        }
        return __folderContextMenu;
      }
    }

    private DqStoreContextMenu StoreContextMenu
    {
      get
      {
        if (__storeContextMenu == null)
        {
          __storeContextMenu = new DqStoreContextMenu();
        }
        return __storeContextMenu;
      }
    }

    /// <summary>
    /// Refreshes the item menu for the current selection. Errors are logged here instead of being
    /// passed back to the caller that raised the display.
    /// </summary>
    private void HandleItemContextMenuDisplay(CommandBar pCommandBar, Selection pSelection)
    {
      try
      {
        ItemContextMenu.Update(pCommandBar, pSelection);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "HandleItemContextMenuDisplay", e);
      }
    }

    /// <summary>
    /// Same pattern for folder menus; the folder is handed to the lazily created folder menu
    /// object.
    /// </summary>
    private void HandleFolderContextMenuDisplay(CommandBar pCommandBar, MAPIFolder pFolder)
    {
      try
      {
        FolderContextMenu.UpdateCommands(pCommandBar, pFolder);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "HandleFolderContextMenuDisplay", e);
      }
    }

    /// <summary>
    /// Same pattern for store menus.
    /// </summary>
    private void HandleStoreContextMenuDisplay(CommandBar pCommandBar, Store pStore)
    {
      try
      {
        StoreContextMenu.UpdateCommands(pCommandBar, pStore);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "HandleStoreContextMenuDisplay", e);
      }
    }
    #endregion // ContextMenus

    #region Network

    /// <summary>
    /// Together these two flags bound the directory retry sequence. The first AD-path call may use
    /// the stored setting, a later call does one directory lookup, and any call after a directory
    /// lookup gives up.
    /// </summary>
    private bool _hasAlreadyTriedSettings;
    private bool _hasAlreadyTriedAD;
    /// <summary>
    /// Normalized stored address used on the first pass; a later directory result with the same
    /// text is not tried again.
    /// </summary>
    private string _dqServerIPSettingFirstPass;

    /// <summary>
    /// Any exception from the chosen path is logged here and is not passed on to DqStartup.
    /// </summary>
    private void InitializeNetwork()
    {
      try
      {
        LogManager.This.PostDebug(LogCategoryType.Network, "InitializeNetwork");

        // BrandType.SpamReporter skips all server discovery. It stores a fixed loopback address
        // (which the setter also persists), marks the connection up and authenticates with
        // defaults before returning.
        if (SettingBrand == BrandType.SpamReporter)
        {
          This.ServerIPAddress = "127.0.0.1";
          ConnectionManager.This.Connected = true;

          AuthenticationManager.This.AuthenticateDefault();
          AuthenticationManager.This.CurrentState.Authenticated = true;
          return;
        }

        // Use a Hosted configuration
        InitializeHostedEnvironment();

        // Use IP address from config, AD, or predefined Hosted Address
        InitializeServerIPAsync();
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.Network, "InitializeNetwork", e);
      }
    }

    private string _useHostedEnvironment = string.Empty;
    /// <summary>
    /// Stays empty unless InitializeHostedEnvironment finds a matching brand;
    /// InitializeServerIPAsync treats null, empty or blank text as "not hosted".
    /// </summary>
    private string _hostedDQServer = string.Empty;

    /// <summary>
    /// Reads the Brand app setting from this assembly's own .config and compares it, lowercased,
    /// with three groups of brand strings. Two groups copy a server from their own app setting, or
    /// null if the key is missing. The cloud group starts from a built-in host and port and
    /// replaces it only when HostedSpamReporterServer is present and not blank. Any other brand, or
    /// no Brand key, leaves the field unchanged.
    /// </summary>
    private void InitializeHostedEnvironment()
    {
      var configfile = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

      var brand = configfile.AppSettings.Settings["Brand"] == null ? null : configfile.AppSettings.Settings["Brand"].Value;
      if (brand != null && (brand.ToLower() == "vircomhosted"))
      {
        _hostedDQServer = configfile.AppSettings.Settings["HostedDQServer"] == null ? null : configfile.AppSettings.Settings["HostedDQServer"].Value;
      }

      if (brand != null && (brand.ToLower() == "zentalix"))
      {
        _hostedDQServer = configfile.AppSettings.Settings["ZentalixDQServer"] == null ? null : configfile.AppSettings.Settings["ZentalixDQServer"].Value;
      }

      if (brand != null && (brand.ToLower() == "spamreportercloud" || brand.ToLower() == "garteno"))
      {
        _hostedDQServer = "reporter.example:9000"; //Default

        if (configfile.AppSettings.Settings["HostedSpamReporterServer"] != null && !string.IsNullOrWhiteSpace(configfile.AppSettings.Settings["HostedSpamReporterServer"].Value))
        {
          _hostedDQServer = configfile.AppSettings.Settings["HostedSpamReporterServer"].Value;
        }
      }
    }

    /// <summary>
    /// Read by the configuration-file and directory paths. It holds a host with an optional port,
    /// in the form IsIPValid accepts.
    /// </summary>
    [Setting("directQuarantine.Server.IPAddress")]
    private static string SettingServerIPAddress = DefaultServerIPAddress;

    /// <summary>
    /// When true, the stored address is the only candidate: InitializeServerIPAsync uses it alone,
    /// and TryToConnectToServerAsync does not fall back to the directory.
    /// </summary>
    [Setting("directQuarantine.Server.TakeIPAddressFromConfigFile")]
    private static bool SettingTakeServerIPAddressFromConfigFile = false;

    /// <summary>
    /// Picks one source in priority order: a hosted server first, then the configuration-file flag,
    /// then the directory path. The hosted address is stored without IsIPValid. The connection task
    /// is not awaited, so this method returns before connecting finishes.
    /// </summary>
    private void InitializeServerIPAsync()
    {
      LogManager.This.PostDebug(LogCategoryType.Network, "InitializeServerIPAsync");

      if (!string.IsNullOrWhiteSpace(_hostedDQServer))
      {
        // Hosted cannot check settings and/or Active Directory
        this.ServerIPAddress = _hostedDQServer;
        TryToConnectToServerAsync();
      }
      else if (SettingTakeServerIPAddressFromConfigFile)
      {
        InitializeServerIPFromConfigFileAsync();
      }
      else
      {
        InitializeServerIPWithActiveDirectoryAsync();
      }
    }

    /// <summary>
    /// Runs synchronously until the connection task starts. A blank setting, or one with a bad
    /// port, marks the connection down and stops. Otherwise the normalized address is stored and
    /// tried, e.g. ' host : 81' becomes 'host:81'.
    /// </summary>
    private void InitializeServerIPFromConfigFileAsync()
    {
      LogManager.This.PostDebug(LogCategoryType.Network, "InitializeServerIPFromConfigFileAsync");

      string lIpAddress;
      if (!IsIPValid(SettingServerIPAddress, out lIpAddress))
      {
        ConnectionManager.This.Connected = false;
        LogManager.This.PostError(LogCategoryType.Network, "The IP address in the configuration file is invalid");
        return;
      }

      this.ServerIPAddress = lIpAddress;

      TryToConnectToServerAsync();
    }

    /// <summary>
    /// Works as a small state machine across calls. First call: a valid stored setting is
    /// remembered and tried; if none is valid, the directory is queried instead and the AD flag is
    /// set. Second call, usually from RetryWithADAddress: the directory is queried, the AD flag is
    /// set, and a result equal to the first-pass address is dropped. Any call after the AD flag is
    /// set logs and gives up. As an async void method, it cannot be awaited and hands control back
    /// at its first await.
    /// </summary>
    private async void InitializeServerIPWithActiveDirectoryAsync()
    {
      LogManager.This.PostDebug(LogCategoryType.Network, "InitializeServerIPWithActiveDirectoryAsync");

      string lIpAddress;

      if (_hasAlreadyTriedAD)
      {
        LogManager.This.PostError(LogCategoryType.Network, "Cannot get a successful IP Address. Giving up.");
        return;
      }

      //Active Directory might have changed since the last time, check for it first, unless we already tried with settings
      if (!_hasAlreadyTriedSettings)
      {
        // Set before any lookup, so every later call goes straight to the directory branch even if
        // this pass fails.
        _hasAlreadyTriedSettings = true;
        //See if we already have a valid IP address first
        if (IsIPValid(SettingServerIPAddress, out lIpAddress))
        { //From ClientManager, we already know this is valid, but we need the full string with the port number
          // Compared with the directory result on the next pass. When the setting was not valid,
          // this field is never assigned and stays null.
          _dqServerIPSettingFirstPass = lIpAddress;
        }
        else
        {
          // A failed lookup returns empty text, which fails IsIPValid below and is logged as an
          // invalid directory address.
          lIpAddress = await GetServerIPFromActiveDirectoryAsync();
          _hasAlreadyTriedAD = true;
        }
      }
      else
      {
        // Reached on the second call; after it, the AD flag makes every further call give up.
        lIpAddress = await GetServerIPFromActiveDirectoryAsync();
        _hasAlreadyTriedAD = true; // We don't care how we got this IP Address
        if (lIpAddress == _dqServerIPSettingFirstPass)
        {
          //We have already tried this IP Address, or we don't have a valid ServerIPAddress in AD
          //Cannot connect!
          return;
        }
      }

      //We haven't tried this IP Address yet, try to connect.
      string lFullAddress;
      // Also runs on the already normalized setting, so both branches end with the same host or
      // host:port form before it is stored.
      if (!IsIPValid(lIpAddress, out lFullAddress))
      {
        ConnectionManager.This.Connected = false;
        LogManager.This.PostError(LogCategoryType.Network, "IP address in Active Directory invalid");
        return;
      }

      // The setter logs and persists the address only when it differs from the current one.
      this.ServerIPAddress = lFullAddress;

      TryToConnectToServerAsync();
    }


    /// <summary>
    /// Checks only that the text is not blank and that anything after the first separator parses as
    /// an Int32; the host part itself is not checked. On success, 'host:8080' stays 'host:8080',
    /// 'host:0081' becomes 'host:81', and 'host' stays 'host'. On failure, the out value is the
    /// no-address marker for blank input, or the host part for a bad port such as 'host:abc' or
    /// 'host:'.
    /// </summary>
    private bool IsIPValid(string pFullAddress, out string pIPAddress)
    {
      LogManager.This.PostDebug(LogCategoryType.Network, "IsIPValid");
      pIPAddress = DefaultServerIPAddress;

      if (String.IsNullOrWhiteSpace(pFullAddress))
      {
        return false;
      }

      pIPAddress = pFullAddress;

      int lPort = 0;
      // The default port stays 0 only for text without a separator, and that value is never
      // written out because the no-port branch below ignores it.
      if (pFullAddress.Contains(PortSeparator))
      {
        pIPAddress = pFullAddress.Substring(0, pFullAddress.IndexOf(PortSeparator));

        // Int32.TryParse accepts surrounding spaces, so ' 81' parses as 81; empty text after the
        // separator fails.
        if (!Int32.TryParse(pFullAddress.Substring(pFullAddress.IndexOf(PortSeparator) + 1), out lPort))
        {
          return false;
        }
      }

      // An address without a port keeps none, so the scheme's own port is used.
      pIPAddress = pFullAddress.Contains(PortSeparator) ? String.Format("{0}{1}{2}", pIPAddress.Trim(), PortSeparator, lPort) : pIPAddress.Trim();
      return true;
    }


    /// <summary>
    /// Runs the lookup on a thread-pool thread so the directory query does not block the caller.
    /// The raw ipPhone text is returned unvalidated. When both lookups fail, the result is empty
    /// and the connection has already been marked down from that pool thread.
    /// </summary>
    private Task<string> GetServerIPFromActiveDirectoryAsync()
    {
      return Task.Run(() =>
                      {
                        LogManager.This.PostDebug(LogCategoryType.Network, "GetServerIPFromActiveDirectoryAsync");
                        var lFullAddress = "";
                        try
                        {

                          // The lookup goes to the "directQuarantineServer" account only when
                          // reading "bratatraDQServer" throws. If the second lookup also throws,
                          // the outer catch marks the connection down and returns an empty string.
                          try
                          {
                            var lActiveDirectoryEntry = new ActiveDirectoryEntry("bratatraDQServer");
                            lFullAddress = lActiveDirectoryEntry.GetEntryAttributeValue("ipPhone");
                          }
                          catch (Exception e)
                          {
                            //Users might not have permissions for "bratatraDQServer"
                            //Try "directQuarantineServer"
                            LogManager.This.PostError(LogCategoryType.Network, "Cannot access Active Directory: " + e.Message + ". Will try user directQuarantineServer.", e);
                            var lActiveDirectoryEntry = new ActiveDirectoryEntry("directQuarantineServer");
                            lFullAddress = lActiveDirectoryEntry.GetEntryAttributeValue("ipPhone");
                          }

                        }
                        catch (Exception e)
                        {
                          ConnectionManager.This.Connected = false;
                          LogManager.This.PostError(LogCategoryType.Network, "Cannot access Active Directory: " + e.Message, e);
                          return ""; // Nothing to do here
                        }
                        return lFullAddress;
                      });
    }

    // If user is trying again, we want them to try again with AD instead of Settings
    public void RetryWithADAddress()
    {
      // The stored address is cleared (and persisted) before the directory path runs, so the
      // address that just failed is no longer kept as the configured one.
      LogManager.This.PostDebug(LogCategoryType.Network, "RetryWithADAddress");
      ConfigurationInterop.SetSettingValue(ServerIPAddressSettingPath, DefaultServerIPAddress, true);
      InitializeServerIPWithActiveDirectoryAsync();
    }

    /// <summary>
    /// Success needs the encryptor to initialize and report true. That marks the connection up and
    /// starts authentication, while a false result changes nothing. An exception instead triggers
    /// the directory retry, except for BrandType.SpamReporter, the cloud brands, and the
    /// configuration-file mode.
    /// </summary>
    private async Task TryToConnectToServerAsync()
    {
      LogManager.This.PostDebug(LogCategoryType.Network, "TryToConnectToServer");
      _wcfConfigurationPath = null; // Make sure we re-create the WCF path
      try
      {
        if (await CredentialsEncryptorManager.This.InitializeEncryptorAsync())
        {
          ConnectionManager.This.Connected = true;
          InitializeAuthentication();
        }
      }
      catch (Exception)
      {
        if (SettingBrand != BrandType.SpamReporter && !IsSpamReporterCloud)
        {
          if (!SettingTakeServerIPAddressFromConfigFile) //If we have a hard-coded config address, trying another address is useless
          {
            // Each retry moves the directory state machine one step, so a failure after the
            // directory attempt ends in the "Giving up" log instead of looping.
            RetryWithADAddress();
          }
        }
      }
    }

    #endregion

    #region Authentication

    /// <summary>
    /// Starts authentication without awaiting it, and only while the current state is
    /// unauthenticated. An already authenticated state, such as the SpamReporter default, is left
    /// alone.
    /// </summary>
    private void InitializeAuthentication()
    {
      LogManager.This.PostDebug(LogCategoryType.Network, "InitializeAuthentication");
      if (AuthenticationManager.This.CurrentState.Authenticated)
      {
        return;
      }

      AuthenticationManager.This.InitializeAuthenticationAsync();
    }
    #endregion

    #region Ribbons

    /// <summary>
    /// Stored by RibbonLoaded; the Invalidate helpers do nothing until it is set.
    /// </summary>
    private IRibbonUI _ribbonUI;

    // ReSharper disable FunctionComplexityOverflow
    public string GetCustomUI(string pRibbonID)
    {
      // Returns ribbon XML for a ribbon Id. On Outlook 2010 and later, the explorer and mail-read
      // ribbons are chosen by brand: BrandType.SpamReporter is checked first, then the cloud
      // brands, then everything else. On Outlook 2007 only the mail-read inspector gets XML. Every
      // other Id or version gets an empty string, meaning no custom ribbon; e.g. Outlook 2013 with
      // 'Microsoft.Outlook.Mail.Read' and a cloud brand gives the cloud inspector ribbon.
      if (This.IsOutlook2010AndUp)
      {
        if (pRibbonID == "Microsoft.Outlook.Explorer")
        {
          switch (SettingBrand)
          {
            case BrandType.SpamReporter:
              return NotLocalizableResources.Explorer2010RibbonSpamReporter;
            default:
              if( IsSpamReporterCloud){
                return NotLocalizableResources.Explorer2010RibbonSpamReporterCloud;
              }
              return NotLocalizableResources.Explorer2010Ribbon;
          }
        }
        else if (pRibbonID == "Microsoft.Outlook.Mail.Read")
        {
          switch (SettingBrand)
          {
            case BrandType.SpamReporter:
              return NotLocalizableResources.Inspector2010RibbonSpamReporter;
            default:
              if( IsSpamReporterCloud){
                return NotLocalizableResources.Inspector2010RibbonSpamReporterCloud;
              }
              return NotLocalizableResources.Inspector2010Ribbon;
          }
        }

      }
      else if (This.Version == VersionType.Outlook2007 && pRibbonID == "Microsoft.Outlook.Mail.Read")
      {
        return NotLocalizableResources.Inspector2007Ribbon;
      }
      return String.Empty;
    }
    // ReSharper restore FunctionComplexityOverflow

    public void RibbonLoaded(IRibbonUI pRibbonUI)
    {
      _ribbonUI = pRibbonUI;
    }

    /// <summary>
    /// Every ribbon callback below routes in the same order. An explorer context goes to the
    /// wrapper holding that explorer object, a selection to the item menu, a folder to the folder
    /// menu, a store to the store menu, and an inspector to its wrapper. Anything else goes to the
    /// command whose key equals the control Id. For visibility, a missing wrapper or unknown Id
    /// means visible.
    /// </summary>
    public bool RibbonIsVisible(IRibbonControl pRibbonControl)
    {
      if (pRibbonControl.Context is Explorer)
      {
        var lExplorer = pRibbonControl.Context as Explorer;
        // Matches by reference to the same COM object that CreateDqExplorer stored. Find returns
        // null when no wrapper holds this explorer, which the next line treats as visible.
        var lDqExplorer = DqExplorers.Find(pDqExplorer => pDqExplorer.OlExplorer == lExplorer);
        return lDqExplorer == null || lDqExplorer.RibbonIsVisible(pRibbonControl);
      }

      if (pRibbonControl.Context is Selection)
      {
        return ItemContextMenu.RibbonIsVisible(pRibbonControl);
      }

      if (pRibbonControl.Context is Folder)
      {
        return FolderContextMenu.RibbonIsVisible(pRibbonControl);
      }


      if (pRibbonControl.Context is Store)
      {
        return StoreContextMenu.RibbonIsVisible(pRibbonControl);
      }

      if (pRibbonControl.Context is Inspector)
      {
        var lInspector = pRibbonControl.Context as Inspector;
        var lDqInspector = DqInspectors.Find(pDqInspector => pDqInspector.OlInspector == lInspector);
        return lDqInspector == null || lDqInspector.RibbonIsVisible(pRibbonControl);
      }

      if (!Commands.ContainsKey(pRibbonControl.Id))
      {
        return true;
      }
      return Commands[pRibbonControl.Id].Visible;
    }

    /// <summary>
    /// Same routing as RibbonIsVisible. A missing wrapper or command means enabled, while a known
    /// command is enabled only when CanExecute with the singleton returns true.
    /// </summary>
    public Boolean RibbonIsEnabled(IRibbonControl pRibbonControl)
    {
      if (pRibbonControl.Context is Explorer)
      {
        var lExplorer = pRibbonControl.Context as Explorer;
        var lDqExplorer = DqExplorers.Find(pDqExplorer => pDqExplorer.OlExplorer == lExplorer);
        return lDqExplorer == null || lDqExplorer.RibbonIsEnabled(pRibbonControl);
      }

      if (pRibbonControl.Context is Selection)
      {
        return ItemContextMenu.RibbonIsEnabled(pRibbonControl);
      }

      if (pRibbonControl.Context is Folder)
      {
        return FolderContextMenu.RibbonIsEnabled(pRibbonControl);
      }

      if (pRibbonControl.Context is Store)
      {
        return StoreContextMenu.RibbonIsEnabled(pRibbonControl);
      }

      if (pRibbonControl.Context is Inspector)
      {
        var lInspector = pRibbonControl.Context as Inspector;
        var lDqInspector = DqInspectors.Find(pDqInspector => pDqInspector.OlInspector == lInspector);
        return lDqInspector == null || lDqInspector.RibbonIsEnabled(pRibbonControl);
      }

      return !Commands.ContainsKey(pRibbonControl.Id) ? true : Commands[pRibbonControl.Id].CanExecute(This);
    }

    /// <summary>
    /// Labels, screen tips and images fall back to an empty string or null, not to a default text
    /// or picture, when no wrapper or command matches.
    /// </summary>
    public String RibbonGetLabel(IRibbonControl pRibbonControl)
    {
      if (pRibbonControl.Context is Explorer)
      {
        var lExplorer = pRibbonControl.Context as Explorer;
        var lDqExplorer = DqExplorers.Find(pDqExplorer => pDqExplorer.OlExplorer == lExplorer);
        return lDqExplorer != null ? lDqExplorer.RibbonGetLabel(pRibbonControl) : String.Empty;
      }

      if (pRibbonControl.Context is Selection)
      {
        return ItemContextMenu.RibbonGetLabel(pRibbonControl);
      }

      if (pRibbonControl.Context is Folder)
      {
        return FolderContextMenu.RibbonGetLabel(pRibbonControl);
      }

      if (pRibbonControl.Context is Store)
      {
        return StoreContextMenu.RibbonGetLabel(pRibbonControl);
      }

      if (pRibbonControl.Context is Inspector)
      {
        var lInspector = pRibbonControl.Context as Inspector;
        var lDqInspector = DqInspectors.Find(pDqInspector => pDqInspector.OlInspector == lInspector);
        return lDqInspector != null ? lDqInspector.RibbonGetLabel(pRibbonControl) : String.Empty;
      }

      return !Commands.ContainsKey(pRibbonControl.Id) ? String.Empty : Commands[pRibbonControl.Id].Label;
    }

    public String RibbonScreenTip(IRibbonControl pRibbonControl)
    {
      if (pRibbonControl.Context is Explorer)
      {
        var lExplorer = pRibbonControl.Context as Explorer;
        var lDqExplorer = DqExplorers.Find(pDqExplorer => pDqExplorer.OlExplorer == lExplorer);
        return lDqExplorer != null ? lDqExplorer.RibbonScreenTip(pRibbonControl) : String.Empty;
      }

      if (pRibbonControl.Context is Selection)
      {
        return ItemContextMenu.RibbonScreenTip(pRibbonControl);
      }

      if (pRibbonControl.Context is Folder)
      {
        return FolderContextMenu.RibbonScreenTip(pRibbonControl);
      }

      if (pRibbonControl.Context is Store)
      {
        return StoreContextMenu.RibbonScreenTip(pRibbonControl);
      }

      if (pRibbonControl.Context is Inspector)
      {
        var lInspector = pRibbonControl.Context as Inspector;
        var lDqInspector = DqInspectors.Find(pDqInspector => pDqInspector.OlInspector == lInspector);
        return lDqInspector != null ? lDqInspector.RibbonScreenTip(pRibbonControl) : String.Empty;
      }

      return !Commands.ContainsKey(pRibbonControl.Id) ? String.Empty : Commands[pRibbonControl.Id].Tooltip;
    }

    /// <summary>
    /// The command fallback supplies only the command's large image.
    /// </summary>
    public IPictureDisp RibbonGetImage(IRibbonControl pRibbonControl)
    {
      if (pRibbonControl.Context is Explorer)
      {
        var lExplorer = pRibbonControl.Context as Explorer;
        var lDqExplorer = DqExplorers.Find(pDqExplorer => pDqExplorer.OlExplorer == lExplorer);
        return lDqExplorer != null ? lDqExplorer.RibbonGetImage(pRibbonControl) : null;
      }

      if (pRibbonControl.Context is Selection)
      {
        return ItemContextMenu.RibbonGetImage(pRibbonControl);
      }

      if (pRibbonControl.Context is Folder)
      {
        return FolderContextMenu.RibbonGetImage(pRibbonControl);
      }

      if (pRibbonControl.Context is Store)
      {
        return StoreContextMenu.RibbonGetImage(pRibbonControl);
      }

      if (pRibbonControl.Context is Inspector)
      {
        var lInspector = pRibbonControl.Context as Inspector;
        var lDqInspector = DqInspectors.Find(pDqInspector => pDqInspector.OlInspector == lInspector);
        return lDqInspector != null ? lDqInspector.RibbonGetImage(pRibbonControl) : null;
      }

      return !Commands.ContainsKey(pRibbonControl.Id) ? null : Commands[pRibbonControl.Id].LargeImage;
    }

    /// <summary>
    /// Explorer and inspector contexts without a wrapper return without reaching the command table.
    /// So only controls with none of the listed context types run a command by Id, and an unknown
    /// Id does nothing.
    /// </summary>
    public void RibbonExecute(IRibbonControl pRibbonControl)
    {
      if (pRibbonControl.Context is Explorer)
      {
        var lExplorer = pRibbonControl.Context as Explorer;
        var lDqExplorer = DqExplorers.Find(pDqExplorer => pDqExplorer.OlExplorer == lExplorer);
        if (lDqExplorer != null)
        {
          lDqExplorer.RibbonExecute(pRibbonControl);
          return;
        }

        return;
      }
      else if (pRibbonControl.Context is Selection)
      {
        ItemContextMenu.RibbonExecute(pRibbonControl);
        return;
      }
      else if (pRibbonControl.Context is Folder)
      {
        FolderContextMenu.RibbonExecute(pRibbonControl);
        return;
      }
      else if (pRibbonControl.Context is Store)
      {
        StoreContextMenu.RibbonExecute(pRibbonControl);
        return;
      }
      else if (pRibbonControl.Context is Inspector)
      {
        var lInspector = pRibbonControl.Context as Inspector;
        var lDqInspector = DqInspectors.Find(pDqInspector => pDqInspector.OlInspector == lInspector);
        if (lDqInspector != null)
        {
          lDqInspector.RibbonExecute(pRibbonControl);
          return;
        }

        return; // Inspector command not handled. We don't want to execute the base!
      }

      if (!Commands.ContainsKey(pRibbonControl.Id))
      {
        return;
      }
      Commands[pRibbonControl.Id].Execute(This);
    }

    /// <summary>
    /// These callbacks for built-in (Mso) controls have no command fallback; any other context
    /// leaves the control visible.
    /// </summary>
    public bool RibbonIsMsoVisible(IRibbonControl pRibbonControl)
    {
      if (pRibbonControl.Context is Explorer)
      {
        var lExplorer = pRibbonControl.Context as Explorer;
        var lDqExplorer = DqExplorers.Find(pDqExplorer => pDqExplorer.OlExplorer == lExplorer);
        return lDqExplorer == null || lDqExplorer.RibbonIsMsoVisible(pRibbonControl);
      }

      if (pRibbonControl.Context is Selection)
      {
        return ItemContextMenu.RibbonIsMsoVisible(pRibbonControl);
      }

      if (pRibbonControl.Context is Folder)
      {
        return FolderContextMenu.RibbonIsMsoVisible(pRibbonControl);
      }

      if (pRibbonControl.Context is Store)
      {
        return StoreContextMenu.RibbonIsMsoVisible(pRibbonControl);
      }

      if (pRibbonControl.Context is Inspector)
      {
        var lInspector = pRibbonControl.Context as Inspector;
        var lDqInspector = DqInspectors.Find(pDqInspector => pDqInspector.OlInspector == lInspector);
        return lDqInspector == null || lDqInspector.RibbonIsMsoVisible(pRibbonControl);
      }

      return true;
    }

    /// <summary>
    /// As above, any unmatched context leaves the built-in control enabled.
    /// </summary>
    public bool RibbonIsMsoEnabled(IRibbonControl pRibbonControl)
    {
      if (pRibbonControl.Context is Explorer)
      {
        var lExplorer = pRibbonControl.Context as Explorer;
        var lDqExplorer = DqExplorers.Find(pDqExplorer => pDqExplorer.OlExplorer == lExplorer);
        return lDqExplorer == null || lDqExplorer.RibbonIsMsoEnabled(pRibbonControl);
      }

      if (pRibbonControl.Context is Selection)
      {
        return ItemContextMenu.RibbonIsMsoEnabled(pRibbonControl);
      }

      if (pRibbonControl.Context is Folder)
      {
        return FolderContextMenu.RibbonIsMsoEnabled(pRibbonControl);
      }

      if (pRibbonControl.Context is Store)
      {
        return StoreContextMenu.RibbonIsMsoEnabled(pRibbonControl);
      }

      if (pRibbonControl.Context is Inspector)
      {
        var lInspector = pRibbonControl.Context as Inspector;
        var lDqInspector = DqInspectors.Find(pDqInspector => pDqInspector.OlInspector == lInspector);
        return lDqInspector == null || lDqInspector.RibbonIsMsoEnabled(pRibbonControl);
      }

      return true;
    }

    /// <summary>
    /// Lets a wrapper or menu decide whether Outlook's own action runs. An explorer or inspector
    /// without a wrapper leaves pCancelDefault as it was passed in.
    /// </summary>
    public void RibbonOnMsoAction(IRibbonControl pRibbonControl, ref bool pCancelDefault)
    {
      if (pRibbonControl.Context is Explorer)
      {
        var lExplorer = pRibbonControl.Context as Explorer;
        var lDqExplorer = DqExplorers.Find(pDqExplorer => pDqExplorer.OlExplorer == lExplorer);
        if (lDqExplorer != null)
        {
          lDqExplorer.RibbonOnMsoAction(pRibbonControl, ref pCancelDefault);
          return;
        }
      }
      else
      {
        if (pRibbonControl.Context is Selection)
        {
          ItemContextMenu.RibbonOnMsoAction(pRibbonControl, ref pCancelDefault);
          return;
        }

        if (pRibbonControl.Context is Folder)
        {
          FolderContextMenu.RibbonOnMsoAction(pRibbonControl, ref pCancelDefault);
          return;
        }

        if (pRibbonControl.Context is Store)
        {
          StoreContextMenu.RibbonOnMsoAction(pRibbonControl, ref pCancelDefault);
          return;
        }

        if (pRibbonControl.Context is Inspector)
        {
          var lInspector = pRibbonControl.Context as Inspector;
          var lDqInspector = DqInspectors.Find(pDqInspector => pDqInspector.OlInspector == lInspector);
          if (lDqInspector != null)
          {
            lDqInspector.RibbonOnMsoAction(pRibbonControl, ref pCancelDefault);
            return;
          }
        }
        else
        {
          // Reached only for a context of none of the listed types. Both Mso callbacks return true
          // for such a context, so this always sets pCancelDefault to false.
          pCancelDefault = !RibbonIsMsoEnabled(pRibbonControl) || !RibbonIsMsoVisible(pRibbonControl);
        }
      }
    }

    /// <summary>
    /// Asks the ribbon to query all of its callbacks again; before RibbonLoaded this does nothing.
    /// </summary>
    public void Invalidate()
    {
      if (_ribbonUI == null)
      {
        return;
      }
      _ribbonUI.Invalidate();
    }

    public void InvalidateControl(string pCommandName)
    {
      if (_ribbonUI == null)
      {
        return;
      }
      _ribbonUI.InvalidateControl(pCommandName);
    }

    /// <summary>
    /// Outlook 2007 is sent through InvalidateControl instead of InvalidateControlMso; every other
    /// version uses the Mso call.
    /// </summary>
    public void InvalidateControlMso(string pCommandName)
    {
      if (_ribbonUI == null)
      {
        return;
      }

      if (Version == VersionType.Outlook2007)
      {
        InvalidateControl(pCommandName);
      }
      else
      {
        _ribbonUI.InvalidateControlMso(pCommandName);
      }
    }
    #endregion

    #region Singleton Implementation

    private static ClientManager _this;

    /// <summary>
    /// The dispatcher comes from whichever thread first reads This. DqStartup hands it to
    /// NotifyManager, so the first access decides which thread receives notifications.
    /// </summary>
    private ClientManager() {
      _dispatcher = Dispatcher.CurrentDispatcher;
    }

    /// <summary>
    /// Double-checked creation under a lock on the type object, so concurrent first reads still
    /// produce one instance.
    /// </summary>
    public static ClientManager This
    {
      get
      {
        if (_this == null)
        {
          lock (typeof (ClientManager))
          {
            if (_this == null)
            {
              _this = new ClientManager();
            }
          }
        }
        return _this;
      }
    }


    #endregion Singleton Properties

    #region Constructor, Destructor

    private readonly Dispatcher _dispatcher;

    public Dispatcher Dispatcher
    {
      get { return _dispatcher; }
    }

    /// <summary>
    /// Changed through the ServerIPAddress setter, except in Dispose, which writes this field
    /// directly so the persisted setting keeps its value.
    /// </summary>
    private string _serverIpAddress = DefaultServerIPAddress;

    #endregion Constructor, Destructor

    #region Properties

    public bool IsOutlook2003()
    {
      return Version == VersionType.Outlook2003;
    }

    /// <summary>
    /// Computed once by CreateStoragePath. The brand at the time of the first read picks the
    /// folder, and later brand changes do not move it.
    /// </summary>
    private string _storagePath;
    public string StoragePath
    {
      get
      {
        if (_storagePath == null)
        {
          _storagePath = CreateStoragePath();
        }
        return _storagePath;
      }
    }

    /// <summary>
    /// Set in the Application setter, so the UI language, ribbon, folder icon and shutdown code
    /// that read Version depend on Application being assigned first.
    /// </summary>
    public VersionType Version { get; private set; }

    /// <summary>
    /// Any VersionType value other than 2003 and 2007 counts, including versions
    /// BuildRegistryKeyName does not handle.
    /// </summary>
    public bool IsOutlook2010AndUp
    {
      get { return Version != VersionType.Outlook2003 && Version != VersionType.Outlook2007; }
    }

    public string StoreName
    {
      get { return DqResources.CompanyName; }
    }

    /// <summary>
    /// The storage folder joined with the branded company name plus the .pst extension.
    /// </summary>
    public string PstFilePath
    {
      get { return Path.Combine(This.StoragePath, StoreName + PSTFileExtension); }
    }

    public Microsoft.Office.Interop.Outlook.Application Application
    {
      get { return _application; }
      // Assigning the Outlook instance also derives Version from it through GetVersion.
      set
      {
        _application = value;
        Version = value.GetVersion();
      }
    }

    private Microsoft.Office.Interop.Outlook.Application _application;

    /// <summary>
    /// Created lazily with its store-created handler attached. Dispose nulls the backing field, so
    /// a read after that creates a new proxy with its own subscription.
    /// </summary>
    internal MapiProxy MapiProxy
    {
      get
      {
        if (__mapiProxy == null)
        {
          __mapiProxy = new MapiProxy();
          // The handler is added once, with the proxy.
          __mapiProxy.BratatraStoreCreated += OnBratatraStoreCreated;
        }
        return __mapiProxy;
      }
    }

    /// <summary>
    /// When the proxy reports a newly created store, QtModusIDsTracking.SettingQtModusIDsContainer
    /// is reset to an empty array.
    /// </summary>
    private void OnBratatraStoreCreated()
    {
      QtModusIDsTracking.SettingQtModusIDsContainer = new QtModusIDsContainer[0];
    }

    private MapiProxy __mapiProxy;

    /// <summary>
    /// Holds a wrapper for every folder visited by CreateDqFolder; DisposeFolders disposes the
    /// wrappers and empties the list.
    /// </summary>
    internal List<DqFolder> DqFolders
    {
      get
      {
        if (__dqFolders == null)
        {
          __dqFolders = new List<DqFolder>();
        }
        return __dqFolders;
      }
    }

    private List<DqFolder> __dqFolders;

    /// <summary>
    /// Wrappers are added by CreateDqExplorer and removed when their Close event fires; the ribbon
    /// callbacks look them up by explorer object.
    /// </summary>
    internal List<DqExplorer> DqExplorers
    {
      get
      {
        if (__dqExplorers == null)
        {
          __dqExplorers = new List<DqExplorer>();
        }
        return __dqExplorers;
      }
    }

    private List<DqExplorer> __dqExplorers;

    /// <summary>
    /// Same lifecycle for inspector wrappers, through CreateDqInspector and RemoveDqInspector.
    /// </summary>
    internal List<DqInspector> DqInspectors
    {
      get
      {
        if (_dqInspectors == null)
        {
          _dqInspectors = new List<DqInspector>();
        }
        return _dqInspectors;
      }
    }

    private List<DqInspector> _dqInspectors;

    /// <summary>
    /// Raised from the Connected setter with this instance, only when the value actually changes.
    /// </summary>
    public event ClientManagerDelegate ConnectedChanged;

    public delegate void ClientManagerDelegate(ClientManager pClientManager);


    internal bool Connected
    {
      get
      {
        return _connected;
      }
      set
      {
        if (_connected == value)
        {
          return;
        }

        _connected = value;
        if (ConnectedChanged != null)
        {
          ConnectedChanged(this);
        }
      }
    }

    /// <summary>
    /// Setting null is treated as the no-address marker. Only a changed value is logged and written
    /// to the setting path, so assigning the same address again writes nothing.
    /// </summary>
    public string ServerIPAddress
    {
      get
      {
        return _serverIpAddress;
      }
      set
      {
        if (value == null)
        {
          value = DefaultServerIPAddress;
        }

        if (_serverIpAddress == value)
        {
          return;
        }

        _serverIpAddress = value;

        LogManager.This.PostDebug(LogCategoryType.Network, String.Format("ServerIPAddress: {0}", _serverIpAddress));
        ConfigurationInterop.SetSettingValue(ServerIPAddressSettingPath, _serverIpAddress, true);
      }
    }

    private bool _connected;

    /// <summary>
    /// Defines the path to the WCF configuration file which contains
    ///   - Service Multiplex
    ///     - Authentication
    ///     - Inventory
    ///     - Quarantine Item
    ///       - Get Attachment
    /// </summary>
    public string WcfConfigurationPath
    {
      // Throws ArgumentException while the address is the no-address marker, even if a file was
      // written earlier. Otherwise it returns the cached path, or resolves the Wcf resource's
      // tokens (including the current server address) and writes the result to Wcf.Config in the
      // storage folder, overwriting any earlier file. TryToConnectToServerAsync clears the cache
      // so that a new address produces a new file.
      get
      {
        if (ServerIPAddress == DefaultServerIPAddress)
        {
          throw new ArgumentException("Cannot Create WCF configuration without a valid Server IP Address");
        }

        if (_wcfConfigurationPath != null)
        {
          return _wcfConfigurationPath;
        }

        var lWcfConfiguration = ResolveResourceText(NotLocalizableResources.Wcf);

        var lWcfConfigurationPath = Path.Combine(StoragePath, "Wcf.Config");
        File.WriteAllText(lWcfConfigurationPath, lWcfConfiguration);
        return _wcfConfigurationPath = lWcfConfigurationPath;
      }
    }

    private string _wcfConfigurationPath;

    /// <summary>
    /// Replaces one kind of token per call and recurses until no '[$' remains; String.Replace swaps
    /// every occurrence of that token at once. Text that still contains '[$' but none of the tokens
    /// below throws ArgumentException, so every token in a resource must be one handled here. The
    /// e-mail token needs authentication credentials to exist.
    /// </summary>
    public string ResolveResourceText(string pText)
    {
      // Replace any tokens found in the text
      if (!pText.Contains("[$"))
      {
        return pText;
      }

      if (pText.Contains(Resources.ReplaceMaximumSelection))
      {
        // The maximum-selection token always becomes 25, formatted with the invariant culture.
        return ResolveResourceText(pText.Replace(Resources.ReplaceMaximumSelection, 25.ToString(CultureInfo.InvariantCulture)));
      }

      if (pText.Contains(Resources.ReplaceProduct))
      {
        return ResolveResourceText(pText.Replace(Resources.ReplaceProduct, DqResources.ProductName));
      }

      if (pText.Contains(Resources.ReplaceServerIPAddress))
      {
        return ResolveResourceText(pText.Replace(Resources.ReplaceServerIPAddress, ServerIPAddress));
      }

      if (pText.Contains(Resources.ReplaceHomePageRoot))
      {
        return ResolveResourceText(pText.Replace(Resources.ReplaceHomePageRoot, DqResources.HomePageRoot));
      }

      // Builds major.firstMinorCharacter-outlookYear. Assembly version 3.12 gives '3.1' because
      // only the first character of the minor number is kept. VersionType.Outlook2016 gives its
      // last four characters, '2016', so the token becomes '3.1-2016'.
      if (pText.Contains(Resources.ReplaceHomePageVersions))
      {
        var lVersionOS = Assembly.GetExecutingAssembly().GetName().Version;
        var lOS = String.Format("{0}.{1}", lVersionOS.Major, (lVersionOS.Minor.ToString(CultureInfo.InvariantCulture))[0]);
        var lVersionOutlook = Version.ToString().Substring(Version.ToString().Length-4);
        return ResolveResourceText(pText.Replace(Resources.ReplaceHomePageVersions, String.Format("{0}-{1}", lOS, lVersionOutlook)));
      }

      if (pText.Contains(Resources.ReplaceDefaultEmailAddress))
      {
        return ResolveResourceText(pText.Replace(Resources.ReplaceDefaultEmailAddress, AuthenticationManager.This.CurrentState.Credentials.UserName));
      }

      throw new ArgumentException("ResolveResourceText", pText);
    }

    /// <summary>
    /// Creates the folder under local application data if it is missing, since
    /// Directory.CreateDirectory leaves an existing folder alone, and returns its path.
    /// BrandType.SpamReporter gets its own subfolder instead of the application-type one.
    /// </summary>
    private static string CreateStoragePath()
    {
      var lStoragePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bratatra", ApplicationType.directQuarantine.ToString());
      if (SettingBrand == BrandType.SpamReporter)
      {
        lStoragePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bratatra", "SpamReporter");
      }
      Directory.CreateDirectory(lStoragePath);
      return lStoragePath;
    }

    /// <summary>
    /// True for the two cloud brand values. It reads the backing field, so it reflects the brand as
    /// last set.
    /// </summary>
    public static bool IsSpamReporterCloud
    {
      get
      {
        if (_settingBrand == BrandType.GarteNo || _settingBrand == BrandType.SpamReporterCloud)
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Assigned by InitializeBranding from the Brand app setting. Besides storing the brand, the
    /// private setter sets the branding resource culture and the notification images.
    /// </summary>
    [Setting("Application.Brand", ReadOnly = true)]
    public static BrandType SettingBrand
    {
      get
      {
        return _settingBrand;
      }
      private set
      {
        // Setting the current brand again returns early. The default Bratatra brand therefore never
        // reaches the SetImages call here, and InitializeBranding repeats that call for this case.
        if (_settingBrand == value)
        {
          return;
        }

        _settingBrand = value;

        // The switch sets the branding resource culture. A value that is not known falls back to
        // the Bratatra brand with en-US and raises an error notification.
        switch (_settingBrand)
        {
          case BrandType.Zenbetor:
            _settingBrand = value;
            Bratatra.dQ.Client.Branding.Resources.Culture = new CultureInfo("nn-NO");
            break;

          case BrandType.Bratatra:
            _settingBrand = BrandType.Bratatra;
            Bratatra.dQ.Client.Branding.Resources.Culture = new CultureInfo("en-US");
            break;

          case BrandType.BratatraHosted:
            _settingBrand = BrandType.BratatraHosted;
            Bratatra.dQ.Client.Branding.Resources.Culture = new CultureInfo("en-US");
            break;

          case BrandType.Zentalix:
            _settingBrand = BrandType.Zentalix;
            Bratatra.dQ.Client.Branding.Resources.Culture = new CultureInfo("en-US");
            break;

          case BrandType.SpamReporter:
            _settingBrand = BrandType.SpamReporter;
            Bratatra.dQ.Client.Branding.Resources.Culture = new CultureInfo("en-US");
            break;
            case BrandType.SpamReporterCloud:
            _settingBrand = BrandType.SpamReporterCloud;
            Bratatra.dQ.Client.Branding.Resources.Culture = new CultureInfo("en-US");
            break;
          case BrandType.GarteNo:
            _settingBrand = BrandType.GarteNo;
            Bratatra.dQ.Client.Branding.Resources.Culture = new CultureInfo("en-AU");
            break;
          default:
            _settingBrand = BrandType.Bratatra;
            Bratatra.dQ.Client.Branding.Resources.Culture = new CultureInfo("en-US");
            NotifyManager.This.Error("Unknown brand", value.ToString());
            break;
        }

        // The NotifyManager is static to the Bratatra.Framework.Core assembly. It is
        //  initialized when Bratatra.Framework.Core is loaded. At this point, we have
        //  the brand and know it is safe to reference Client_dQ.dll.
        NotifyManager.This.SetImages(Bratatra.dQ.Client.Branding.Resources.NotifyError,
                                     Bratatra.dQ.Client.Commands.CommandImages.NotifyDebug);
      }
    }

    /// <summary>
    /// Static, so the brand survives Dispose and holds across a shutdown and restart in the same
    /// process.
    /// </summary>
    private static BrandType _settingBrand = BrandType.Bratatra;

    /// <summary>
    /// The folder wrapper whose name equals the product name; set by CreateDqFolder and cleared by
    /// Dispose.
    /// </summary>
    public DqFolder QtFolder { get; private set; }

    #endregion

    #region Event Handlers

    private MAPIFolder _rootFolder;
    private Explorers _explorers;
    private Inspectors _inspectors;
    private bool _isNewMailAttached;
    private MAPIFolder _junkFolder;
    private MAPIFolder _inboxFolder;
    private Items _junkFolderItems;
    private Items _inboxFolderItems;

    /// <summary>
    /// Runs startup in a fixed order: UI language before branding, the local store and folder
    /// wrappers only for brands with a local store, commands before the window wrappers and event
    /// handlers, and the network start last. The first exception stops all later steps and is
    /// logged. Clearing _disposed first lets DqShutdown run again after a restart in the same
    /// process.
    /// </summary>
    internal void DqStartup(object sender, EventArgs e)
    {
      _disposed = false;
      try
      {
        LogManager.This.PostDebug(LogCategoryType.AddIn, "Initialize NotifyManager");

        // Before we do anything, make sure we can broadcast errors!
        NotifyManager.This.Initialize(Dispatcher);

        LogManager.This.PostDebug(LogCategoryType.AddIn, "Initialize NotifyManager done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "Initialize UILanguage");

        // Needs Version, so Application must already be set. An unsupported version makes
        // BuildRegistryKeyName throw, which InitializeUILanguage logs without stopping startup.
        InitializeUILanguage();

        LogManager.This.PostDebug(LogCategoryType.AddIn, "Initialize UILanguage done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "Initialize Branding");

        InitializeBranding();

        LogManager.This.PostDebug(LogCategoryType.AddIn, "Initialize Branding done");

        // Hosted version does not have a PST
        if (SettingBrand != BrandType.SpamReporter && !IsSpamReporterCloud)
        {
          LogManager.This.PostDebug(LogCategoryType.AddIn, "Attach Store");

          // InitializeFolders, which follows, searches the session's top-level folders for one
          // named StoreName.
          MapiProxy.AttachStore();

          LogManager.This.PostDebug(LogCategoryType.AddIn, "Attach Store done");


          LogManager.This.PostDebug(LogCategoryType.AddIn, "InitializeFolders");

          InitializeFolders();

          LogManager.This.PostDebug(LogCategoryType.AddIn, "InitializeFolders done");
        }
        
        LogManager.This.PostDebug(LogCategoryType.AddIn, "InitializeCommands");

        InitializeCommands();

        LogManager.This.PostDebug(LogCategoryType.AddIn, "InitializeCommands done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "InitializeExplorers");

        InitializeExplorers();

        LogManager.This.PostDebug(LogCategoryType.AddIn, "InitializeExplorers done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "InitializeInspectors");

        InitializeInspectors();

        LogManager.This.PostDebug(LogCategoryType.AddIn, "InitializeInspectors done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "InitializeEventHandlers");

        InitializeEventHandlers();

        LogManager.This.PostDebug(LogCategoryType.AddIn, "InitializeEventHandlers done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "Initialize AuthenticationManager");

        AuthenticationManager.This.InitializeEventHandlers();

        LogManager.This.PostDebug(LogCategoryType.AddIn, "Initialize AuthenticationManager done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "Init Server Communication");

        InitializeNetwork();

        LogManager.This.PostDebug(LogCategoryType.AddIn, "Init Server Communication done");
      }
      catch (Exception lException)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "DqStartup", lException);
      }
    }

    /// <summary>
    /// Sets the culture of the client's localized resources from Office's registry values. A
    /// nonzero UILanguage under the current user wins; zero falls through to SKULanguage under the
    /// local machine, where a nonzero value wins too. A missing or non-integer value at either step
    /// is logged and leaves the culture unchanged, and the SKU step is not tried after a missing UI
    /// value.
    /// </summary>
    private void InitializeUILanguage()
    {
      try
      {
        // Preserved the Outlook UI language
        var lUiKeyName = BuildRegistryKeyName(true);
        const string lUiValueName = "UILanguage";
        var lUiLanguageValue = Registry.GetValue(lUiKeyName, lUiValueName, null);
        // Registry.GetValue returns null when the key or value is absent, and the int? test also
        // rejects values stored as strings.
        if (lUiLanguageValue == null || !(lUiLanguageValue as int?).HasValue)
        {
          LogManager.This.PostError(LogCategoryType.AddIn, "The UI Language registry key does not exist");
          return;
        }

        int lLanguageId = (int)lUiLanguageValue;

        // A nonzero LCID is used as is; the CultureInfo constructor throws for an unknown one,
        // which the catch below logs.
        if (lLanguageId != 0)
        {
          Bratatra.dQ.Client.Properties.Resources.Culture = new CultureInfo(lLanguageId);
          return;
        }

        // Use Installed UI Language if Outlook UI Language is not defined
        var lSkuKeyName = BuildRegistryKeyName(false);
        const string lSkuValueName = "SKULanguage";
        var lSkuLanguageValue = Registry.GetValue(lSkuKeyName, lSkuValueName, null);
        if (lSkuLanguageValue == null || !(lSkuLanguageValue as int?).HasValue)
        {
          LogManager.This.PostError(LogCategoryType.AddIn, "The UI Installed Language registry key does not exist");
          return;
        }

        lLanguageId = (int)lSkuLanguageValue;

        if (lLanguageId != 0)
        {
          Bratatra.dQ.Client.Properties.Resources.Culture = new CultureInfo(lLanguageId);
          return;
        }
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "InitializeUILanguage", e);
      }
    }

    /// <summary>
    /// Maps the Outlook version to its Office version number and the flag to a registry root, e.g.
    /// Outlook2010 with false gives the HKEY_LOCAL_MACHINE path under Office\14.0. Any other
    /// version is reported through a debug notification and throws NotImplementedException.
    /// </summary>
    private string BuildRegistryKeyName(bool pIsCurrentUser)
    {
      switch (Version)
      {
        case VersionType.Outlook2003:
          return String.Format(UILanguageKeyFormat, pIsCurrentUser ? RootCurrentUser : RootLocalMachine, "11.0");

        case VersionType.Outlook2007:
          return String.Format(UILanguageKeyFormat, pIsCurrentUser ? RootCurrentUser : RootLocalMachine, "12.0");

        case VersionType.Outlook2010:
          return String.Format(UILanguageKeyFormat, pIsCurrentUser ? RootCurrentUser : RootLocalMachine, "14.0");

        case VersionType.Outlook2013:
          return String.Format(UILanguageKeyFormat, pIsCurrentUser ? RootCurrentUser : RootLocalMachine, "15.0");

        case VersionType.Outlook2016:
          return String.Format(UILanguageKeyFormat, pIsCurrentUser ? RootCurrentUser : RootLocalMachine, "16.0");

        default:
          NotifyManager.This.Debug("Language", String.Format("Unsupported version of Outlook: {0}", Version));
          throw new NotImplementedException(String.Format("Unsupported version of Outlook: {0}", Version));
      }
    }

    /// <summary>
    /// Enum.TryParse is case-sensitive here and also accepts numeric text, so an undefined number
    /// reaches the setter's default branch and its "Unknown brand" notice. A missing or unparsable
    /// Brand leaves the current brand in place.
    /// </summary>
    private void InitializeBranding()
    {
      var lConfigFile = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
      var lBrand = lConfigFile.AppSettings.Settings["Brand"] == null ? null : lConfigFile.AppSettings.Settings["Brand"].Value;

      BrandType lBrandType;
      if (Enum.TryParse(lBrand, out lBrandType))
      {
        SettingBrand = lBrandType;
      }

      // The NotifyManager is static to the Bratatra.Framework.Core assembly. It is
      //  initialized when Bratatra.Framework.Core is loaded. At this point, we have
      //  the brand and know it is safe to reference Client_dQ.dll.
      NotifyManager.This.SetImages(Bratatra.dQ.Client.Branding.Resources.NotifyError,
        Bratatra.dQ.Client.Commands.CommandImages.NotifyDebug);

      LogManager.This.PostDebug(LogCategoryType.AddIn, String.Format("Brand: {0}", SettingBrand));
    }

    /// <summary>
    /// Finds the first top-level folder of the MAPI session named StoreName, then wraps it and
    /// every folder below it. A COMException with the one error code tested here is skipped
    /// silently; any other exception is logged and the search moves on to the next folder. Without
    /// a matching folder, nothing further happens.
    /// </summary>
    private void InitializeFolders()
    {
      _rootFolder = null;
      var lMapiNameSpace = Application.GetNamespace("MAPI");
      foreach (MAPIFolder lFolder in lMapiNameSpace.Folders)
      {
        try
        {
          if (lFolder.Name == StoreName)
          {
            _rootFolder = lFolder;
            break;
          }
        }
        catch (Exception e)
        {
          if (e is COMException && ((COMException)e).ErrorCode == -1802485755)
          {
            continue;
          }

          LogManager.This.PostError(LogCategoryType.Folder, "Error when finding the root folder", e);
        }
      }

      if (_rootFolder != null)
      {
        CreateDqFolder(_rootFolder);
        // QtFolder is set only when a subfolder is named after the product; without one, the
        // start goes on with no unread count.
        if (QtFolder != null)
        {
          QtFolder.TrackUnReadItems();
        }
        AssignHomePage(_rootFolder);
        SetFolderIcons();
      }
    }

    /// <summary>
    /// Visits folders depth first, adding each parent's wrapper before its subfolders. An exception
    /// is logged and stops only the rest of this folder's subtree, because the parent's loop goes
    /// on with the next sibling. If several folders carry the product name, QtFolder ends up as the
    /// last one visited.
    /// </summary>
    private void CreateDqFolder(MAPIFolder pFolder)
    {
      try
      {
        if (pFolder.Name == DqResources.ProductName)
        {
          // The assignment inside Add sets QtFolder and stores the same wrapper in the list.
          DqFolders.Add(QtFolder = new DqFolder(pFolder));
        }
        else
        {
          DqFolders.Add(new DqFolder(pFolder));
        }

        foreach (MAPIFolder lSubFolder in pFolder.Folders)
        {
          CreateDqFolder(lSubFolder);
        }
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "CreateDqFolder", e);
      }
    }

    private void AssignHomePage(MAPIFolder pFolder)
    {
    }

    /// <summary>
    /// Applies only on Outlook 2010. The branded logo is converted to a StdPicture and set as the
    /// quarantine folder's icon, and a conversion that yields null skips it. Exceptions are logged.
    /// </summary>
    private void SetFolderIcons()
    {
      if (Version != VersionType.Outlook2010)
      {
        return;
      }

      try
      {
        var lIcon = ImageTranslator.Convert(Bratatra.dQ.Client.Branding.Resources.Logo) as StdPicture;
        if (lIcon != null)
        {
          QtFolder.OlFolder.SetCustomIcon(lIcon);
        }
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "SetFolderIcons", e);
      }
    }



    /// <summary>
    /// Ignores an explorer that is already wrapped, compared by reference. The new wrapper removes
    /// itself from the list through its Close event.
    /// </summary>
    private void CreateDqExplorer(Explorer pExplorer)
    {
      try
      {
        if (DqExplorers.Exists(x => x.OlExplorer == pExplorer))
        {
          return;
        }

        var lNewDqExplorer = new DqExplorer(pExplorer);
        lNewDqExplorer.Close += RemoveDqExplorer;
        DqExplorers.Add(lNewDqExplorer);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "CreateDqExplorer", e);
      }
    }

    /// <summary>
    /// List.Remove returns false for a wrapper that is not in the list, so a repeated Close does
    /// nothing.
    /// </summary>
    private void RemoveDqExplorer(DqExplorer pDqExplorer)
    {
      try
      {
        DqExplorers.Remove(pDqExplorer);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "RemoveDqExplorer", e);
      }
    }

    /// <summary>
    /// Same dedupe-and-subscribe pattern for inspectors, keyed by the Outlook inspector object.
    /// </summary>
    private void CreateDqInspector(Inspector pInspector)
    {
      try
      {
        if (DqInspectors.Exists(x => x.OlInspector == pInspector))
        {
          return;
        }

        var lNewDqInspector = new DqInspector(pInspector);
        lNewDqInspector.Close += RemoveDqInspector;
        DqInspectors.Add(lNewDqInspector);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "CreateDqInspector", e);
      }
    }

    private void RemoveDqInspector(DqInspector pDqInspector)
    {
      try
      {
        DqInspectors.Remove(pDqInspector);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "RemoveDqInspector", e);
      }
    }

    private void InitializeEventHandlers()
    {
      AttachEventHandlers();
    }

    /// <summary>
    /// Tears everything down once: _disposed is set after the try even when a step threw, so later
    /// calls return at once until DqStartup clears it. The first failing step skips all later ones.
    /// The sync and connection managers are released only for brands with a local store, then the
    /// command tables, store, wrappers, event handlers, proxy and authentication. On Outlook 2003 a
    /// timer ends the process shortly after, with a restart notice first unless Outlook itself is
    /// shutting down.
    /// </summary>
    internal void DqShutdown(ext_DisconnectMode pDisconnectMode)
    {
      // Outlook 2007 won't let us reconnect unless we exit and reconnect.
      // Release all resources.
      if (_disposed)
      {
        return;
      }

      
      try
      {
        // Hosted Version does not point to a local PST
        if (SettingBrand != BrandType.SpamReporter && !IsSpamReporterCloud)
        {

          // This should be the first item to release, highest chance to exit 
          LogManager.This.PostDebug(LogCategoryType.AddIn, "SynchronizationManager.Dispose");
          SynchronizationManager.This.Dispose();
          LogManager.This.PostDebug(LogCategoryType.AddIn, "SynchronizationManager.Dispose done");

          LogManager.This.PostDebug(LogCategoryType.AddIn, "ConnectionManager.Dispose");
          ConnectionManager.This.Dispose();
          LogManager.This.PostDebug(LogCategoryType.AddIn, "ConnectionManager.Dispose done");
       }
       

        LogManager.This.PostDebug(LogCategoryType.AddIn, "ClientManager.Dispose");
        // This clears the cached MapiProxy field, so the proxy that attached the store is kept
        // here for DetachStore and its own Dispose.
        var lMapiProxy = MapiProxy;
        Dispose();
        LogManager.This.PostDebug(LogCategoryType.AddIn, "ClientManager.Dispose done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "DetachStore");
        lMapiProxy.DetachStore();
        LogManager.This.PostDebug(LogCategoryType.AddIn, "DetachStore done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "DisposeFolders");
        DisposeFolders();
        LogManager.This.PostDebug(LogCategoryType.AddIn, "DisposeFolders done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "DisposeExplorers");
        DisposeExplorers();
        LogManager.This.PostDebug(LogCategoryType.AddIn, "DisposeExplorers done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "DisposeInspectors");
        DisposeInspectors();
        LogManager.This.PostDebug(LogCategoryType.AddIn, "DisposeInspectors done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "DetachEventHandlers");
        DetachEventHandlers();
        LogManager.This.PostDebug(LogCategoryType.AddIn, "DetachEventHandlers done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "MapiManager.Dispose");
        lMapiProxy.Dispose();
        LogManager.This.PostDebug(LogCategoryType.AddIn, "MapiManager.Dispose done");


        LogManager.This.PostDebug(LogCategoryType.AddIn, "AuthenticationManager.Dispose");
        AuthenticationManager.This.Dispose();
        LogManager.This.PostDebug(LogCategoryType.AddIn, "AuthenticationManager.Dispose done");

        if (Version == VersionType.Outlook2003)
        {
          // With 50 ms ticks and HandleKill2003 returning for the first 20 ticks, the kill happens
          // on the 21st tick, about a second after Start.
          _killTimer = new Timer {Interval = 50};
          _killTimer.Tick += HandleKill2003;

          if (pDisconnectMode != ext_DisconnectMode.ext_dm_HostShutdown)
          {
            // MessageBox.Show blocks until the user closes it, so the timer starts only
            // afterwards.
            ShowRestartMessage();
          }

          _killTimer.Start();
        }
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "DqShutdown failed", e);
      }
      _disposed = true;
    }

    private Timer _killTimer;
    private int _iterations;

    /// <summary>
    /// Counts ticks with a post-increment: ticks 1 to 20 see the values 0 to 19 and return. The
    /// 21st tick sees 20, stops and unhooks the timer, then kills the process.
    /// </summary>
    private void HandleKill2003(object sender, EventArgs e)
    {
      if (_iterations++ < 20)
      {
        return;
      }

      _killTimer.Stop();
      _killTimer.Tick -= HandleKill2003;

      Process.GetCurrentProcess().Kill();
    }

    private static void ShowRestartMessage()
    {
      MessageBox.Show("Outlook must close to apply these changes. Please restart Outlook manually.");
    }

    /// <summary>
    /// Uses the host-shutdown mode, so on Outlook 2003 no restart message is shown.
    /// </summary>
    private void Quit()
    {
      DqShutdown(ext_DisconnectMode.ext_dm_HostShutdown);
    }

    /// <summary>
    /// Disposes each wrapper, then empties the list so a later startup begins with none; the
    /// explorer and inspector versions below work the same way.
    /// </summary>
    private void DisposeFolders()
    {
      foreach (var lDqFolder in DqFolders)
      {
        lDqFolder.Dispose();
      }
      DqFolders.Clear();
    }

    private void DisposeExplorers()
    {
      foreach (var lDqExplorer in DqExplorers)
      {
        lDqExplorer.Dispose();
      }
      DqExplorers.Clear();
    }

    private void DisposeInspectors()
    {
      foreach (var lDqInspector in DqInspectors)
      {
        lDqInspector.Dispose();
      }
      DqInspectors.Clear();
    }

    private bool _disposed;

    /// <summary>
    /// Resets in-memory state only. The command tables are emptied, the cached proxy and quarantine
    /// folder dropped, and the address field reset directly so the persisted setting is untouched.
    /// Code that still needs the proxy must read MapiProxy first, as DqShutdown does.
    /// </summary>
    private void Dispose()
    {
      Commands.Clear();
      Bindings.Clear();
      __mapiProxy = null;
      QtFolder = null;
      _serverIpAddress = DefaultServerIPAddress;
    }

    private void AttachEventHandlers()
    {
      ManageEventHandlers(true);
    }

    private void DetachEventHandlers()
    {
      ManageEventHandlers(false);
    }

    /// <summary>
    /// Lets other code start and stop watching for the authentication e-mail; HandleNewMailReceived
    /// detaches it after a token is accepted.
    /// </summary>
    public void AttachNewEmailEventHandler()
    {
      ManageNewEmailEventHandler(true);
    }

    public void DetachNewEmailEventHandler()
    {
      ManageNewEmailEventHandler(false);
    }

    /// <summary>
    /// Does nothing once authenticated. Otherwise each entry ID is opened, and a mail that looks
    /// like an authentication message gives a token pair from its headers or, failing that, its
    /// body; one with neither is skipped. A match updates authentication, stops new-mail watching
    /// and permanently deletes the mail, and the loop continues with the remaining IDs. Any
    /// exception is logged and ends processing of this batch.
    /// </summary>
    private void HandleNewMailReceived(string pEntryIDCollection)
    {
      try
      {
        if (AuthenticationManager.This.CurrentState.Authenticated)
        {
          return;
        }

        LogManager.This.PostDebug(LogCategoryType.Authentication, "HandleNewMailReceived (not authenticated)");


        // RemoveEmptyEntries drops blanks from doubled or trailing commas, e.g. 'A,,B,' yields A
        // and B.
        var lEntryId = pEntryIDCollection.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
        
        foreach (var lId in lEntryId)
        {
          // Items that are not MailItem objects come back null from the as cast and are ignored.
          var lMailItem = Application.Session.GetItemFromID(lId, Type.Missing) as MailItem;
          if (lMailItem != null && lMailItem.IsPotentialAuthenticationEmail())
          {
            LogManager.This.PostDebug(LogCategoryType.Authentication, "Potential Authentication email Read Headers (not authenticated)");

            var lTokens = lMailItem.GetTokenInHeaders();
            if (lTokens == null)
            {
              LogManager.This.PostDebug(LogCategoryType.Network, "Potential Authentication email Read Body (not authenticated)");
              lTokens = lMailItem.GetBodyToken();

              if (lTokens == null)
              {
                continue;
              }
            }

            LogManager.This.PostInfo(LogCategoryType.Authentication, String.Format("Authentication email received from: {0} to: {1}", lMailItem.GetSenderAddress(), lMailItem.To));
            AuthenticationManager.This.UpdateFromEmail(lTokens.Item1, lTokens.Item2);
            DetachNewEmailEventHandler(); // Might be too soon
            lMailItem.PermanentlyDelete();
          }
        }
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.Authentication, "Error in handling Authentication email received", e);
      }
    }

    /// <summary>
    /// Passes a single added junk item's entry ID on; non-mail items are ignored, and the
    /// authentication check happens in HandleNewMailReceived.
    /// </summary>
    private void HandleJunkAdd(object pItem)
    {
      LogManager.This.PostDebug(LogCategoryType.Authentication, "HandleJunkAdd (not authenticated)");
      if (pItem is MailItem)
      {
        HandleNewMailReceived(((MailItem) pItem).EntryID);
      }
    }

    /// <summary>
    /// Same as HandleJunkAdd, for items added to the inbox.
    /// </summary>
    private void HandleInboxAdd(object pItem)
    {
      LogManager.This.PostDebug(LogCategoryType.Authentication, "HandleInboxAdd");

      if (pItem is MailItem)
      {
        HandleNewMailReceived(((MailItem)pItem).EntryID);
      }
    }


    /// <summary>
    /// Runs the license check, the server options fetch and the inventory update in that order. An
    /// exception from either of the first two reaches the caller and skips the rest, while
    /// UpdateInventory absorbs its own failures.
    /// </summary>
    public void PeriodicCheck()
    {
      LicenseManager.This.CheckLicense();
      PciComplianceManager.This.GetServerOptions();
      UpdateInventory();
}
    #endregion
  }


}
