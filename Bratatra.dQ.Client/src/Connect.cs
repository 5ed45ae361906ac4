/*
 * Serves as the COM entry point that Outlook loads, and forwards every host notification and
 * ribbon callback to the shared ClientManager.This singleton. OnConnection must run first: it
 * stores the Outlook Application before startup work begins in OnStartupComplete. Shutdown reaches
 * DqShutdown through OnBeginShutdown for a host exit, or through OnDisconnection for any other
 * unload mode. Every callback catches its own exceptions and logs them through LogManager.This,
 * then returns a fixed fallback, so no error escapes to the host.
 */
#region

using System;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Bratatra.dQ.Client.Extensions;
using Bratatra.Framework.Application.AddIn;
using Bratatra.Framework.Core.Log.Interface;
using Application = Microsoft.Office.Interop.Outlook.Application;
using System.Runtime.InteropServices;

#endregion

namespace Bratatra.dQ.Client
{
  /// <summary>
  ///   The object for implementing an Add-in.
  /// </summary>
  [Guid("AAB0D0AF-B769-4F2E-AD7A-B50840FAAAE7"), ProgId("directQuarantine.Client")]
  public class Connect : BratatraAddIn, IDTExtensibility2, IRibbonExtensibility
  {
    #region Public Methods

    /// <summary>
    /// Passes ApplicationType.directQuarantine to BratatraAddIn so the shared base is set up for
    /// this client; the constructor does no Outlook work itself.
    /// </summary>
    public Connect()
    : base(Bratatra.Framework.Core.ApplicationType.directQuarantine) { }


    /// <summary>
    /// Implements the OnConnection method of the IDTExtensibility2 interface.
    /// Receives notification that the Add-in is being loaded.
    /// </summary>
    /// <param name="application">
    /// Root object of the host application.
    /// </param>
    /// <param name="connectMode">
    /// Describes how the Add-in is being loaded.
    /// </param>
    /// <param name="addInInst">
    /// Object representing this Add-in.
    /// </param>
    /// <param name="custom">
    /// This parameter is not used.
    /// </param>
    public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
    {
      try
      {
        // If the host object is not an Outlook Application, nothing is stored. Because the method
        // returns early, the after-startup branch below is also skipped, so DqStartup is never
        // reached from here.
        if (!(application is Application outlookApplication)) return;

        ClientManager.This.Application = outlookApplication;

        // When the add-in is loaded after Outlook has already started, the host does not raise
        // OnStartupComplete on its own. The call is made here so startup still happens exactly
        // once in that mode.
        if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
        {
          this.OnStartupComplete(ref custom);
        }
      }
      catch (Exception e)
      {
        // The exception is logged and swallowed. The host therefore sees a successful connection
        // even when storing the application or starting up failed.
        LogManager.This.PostError(LogCategoryType.AddIn, "OnConnection", e);
      }
    }

    /// <summary>
    /// Implements the OnDisconnection method of the IDTExtensibility2 interface.
    /// Receives notification that the Add-in is being unloaded.
    /// </summary>
    /// <param name="disconnectMode">
    /// Describes how the Add-in is being unloaded.
    /// </param>
    /// <param name="custom">
    /// This parameter is not used.
    /// </param>
    public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
    {
      // Host shutdown is skipped here because OnBeginShutdown has already called DqShutdown with
      // ext_dm_HostShutdown. Every other mode, such as the user unloading the add-in, reaches
      // DqShutdown only through this line.
      if (disconnectMode != ext_DisconnectMode.ext_dm_HostShutdown)
      {
        ClientManager.This.DqShutdown(disconnectMode);
      }
    }

    /// <summary>
    /// Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
    /// Receives notification that the collection of Add-ins has changed.
    /// </summary>
    /// <param name="custom">
    /// This parameter is not used.
    /// </param>		
    public void OnAddInsUpdate(ref Array custom)
    {
    }

    /// <summary>
    /// Implements the OnStartupComplete method of the IDTExtensibility2 interface.
    /// Receives notification that the host application has completed loading.
    /// </summary>
    /// <param name="custom">
    /// This parameter is not used.
    /// </param>		
    public override void OnStartupComplete(ref Array custom)
    {
      try
      {
        // The base class runs its startup first, then DqStartup is called with two null arguments.
        // If the base call throws, DqStartup is skipped and only the log entry remains.
        base.OnStartupComplete(ref custom);

        ClientManager.This.DqStartup(null, null);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "OnStartupComplete", e);
      }
    }

    /// <summary>
    /// Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
    /// Receives notification that the host application is being unloaded.
    /// </summary>
    /// <param name="custom">
    /// This parameter is not used.
    /// </param>		
    public override void OnBeginShutdown(ref Array custom)
    {
      try
      {
        // Client shutdown runs before base shutdown, the reverse of the startup order. Both calls
        // share one try block, so an exception from DqShutdown also skips base.OnBeginShutdown.
        ClientManager.This.DqShutdown(ext_DisconnectMode.ext_dm_HostShutdown);
        base.OnBeginShutdown(ref custom);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "OnBeginShutdown", e);
      }
    }

    #endregion

    #region Implementation of IRibbonExtensibility

    /// <summary>
    /// Returns the ribbon markup that ClientManager builds for the requested ribbon ID. On any
    /// failure the method returns an empty string instead, which the host receives as the markup
    /// for that ribbon.
    /// </summary>
    public string GetCustomUI(string pRibbonID)
    {
      try
      {
        return ClientManager.This.GetCustomUI(pRibbonID);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, $"GetCustomUI: {pRibbonID}", e);
      }

      return string.Empty;
    }

    public void RibbonLoaded(IRibbonUI pRibbonUI)
    {
      try
      {
        ClientManager.This.RibbonLoaded(pRibbonUI);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, "RibbonLoaded", e);
      }
    }

    /// <summary>
    /// On failure this and the other boolean callbacks fall back to true, so the control stays
    /// visible or enabled rather than vanishing.
    /// </summary>
    public bool RibbonIsVisible(IRibbonControl pRibbonControl)
    {
      try
      {
        return ClientManager.This.RibbonIsVisible(pRibbonControl);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, $"RibbonIsVisible: {pRibbonControl.Id}", e);
      }

      return true;
    }

    public bool RibbonIsEnabled(IRibbonControl pRibbonControl)
    {
      try
      {
        return ClientManager.This.RibbonIsEnabled(pRibbonControl);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, $"RibbonIsEnabled: {pRibbonControl.Id}", e);
      }

      return true;
    }

    /// <summary>
    /// Label and screen-tip failures fall back to an empty string, so the host receives blank text
    /// rather than an exception.
    /// </summary>
    public string RibbonGetLabel(IRibbonControl pRibbonControl)
    {
      try
      {
        return ClientManager.This.RibbonGetLabel(pRibbonControl);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, $"RibbonGetLabel: {pRibbonControl.Id}", e);
      }

      return string.Empty;
    }

    public string RibbonScreenTip(IRibbonControl pRibbonControl)
    {
      try
      {
        return ClientManager.This.RibbonScreenTip(pRibbonControl);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, $"RibbonScreenTip: {pRibbonControl.Id}", e);
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns null on failure, so the host is given no picture for that control.
    /// </summary>
    public stdole.IPictureDisp RibbonGetImage(IRibbonControl pRibbonControl)
    {
      try
      {
        return ClientManager.This.RibbonGetImage(pRibbonControl);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, $"RibbonGetImage: {pRibbonControl.Id}", e);
      }

      return null;
    }

    public void RibbonExecute(IRibbonControl pRibbonControl)
    {
      try
      {
        ClientManager.This.RibbonExecute(pRibbonControl);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, $"RibbonExecute: {pRibbonControl.Id}", e);
      }
    }

    /// <summary>
    /// The "Mso" callbacks carry the same fallbacks as the add-in's own controls.
    /// </summary>
    public bool RibbonIsMsoVisible(IRibbonControl pRibbonControl)
    {
      try
      {
        return ClientManager.This.RibbonIsMsoVisible(pRibbonControl);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, $"RibbonIsMsoVisible: {pRibbonControl.Id}", e);
      }

      return true;
    }

    public bool RibbonIsMsoEnabled(IRibbonControl pRibbonControl)
    {
      try
      {
        return ClientManager.This.RibbonIsMsoEnabled(pRibbonControl);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, $"RibbonIsMsoEnabled: {pRibbonControl.Id}", e);
      }

      return true;
    }

    /// <summary>
    /// pCancelDefault is passed by reference straight through. If ClientManager throws, the flag
    /// keeps whatever value it held at that moment, either the host's original or one already set
    /// before the failure.
    /// </summary>
    public void RibbonOnMsoAction(IRibbonControl pRibbonControl, ref bool pCancelDefault)
    {
      try
      {
        ClientManager.This.RibbonOnMsoAction(pRibbonControl, ref pCancelDefault);
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.AddIn, $"RibbonOnMsoAction: {pRibbonControl.Id}", e);
      }
    }

    #endregion
  }
}
