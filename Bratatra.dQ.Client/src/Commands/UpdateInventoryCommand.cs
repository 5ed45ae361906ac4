/*
 * Sends the current inventory, built by InventoryElementFactory, to the quarantine service and
 * posts a debug notice.
 */
#region

using System.Reflection;
using Bratatra.dQ.Client.Authentication;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.DataContracts;
using Bratatra.Framework.Core.Notify.Interface;

#endregion

namespace Bratatra.dQ.Client.Commands
{
  [Obfuscation(Exclude = true, ApplyToMembers = false)]
  internal class UpdateInventoryCommand : ModusCommandBase
  {
    #region Public Methods

    public UpdateInventoryCommand()
    {
      // Enables the command only when the session is both authenticated and licensed.
      EnableType = EnableType.Authenticated | EnableType.Licensed;
      // Using |= adds AuthenticatedChanged to any triggers the base class already set.
      TriggerType |= TriggerType.AuthenticatedChanged;
      _isAsynchronous = true;
    }

    protected override ServerResponse OnExec(IModusQuarantine pClient)
    {
      ServerResponse returnValue = pClient.updateInventory(InventoryElementFactory.Create());

      NotifyManager.This.Debug("Inventory", "Updated the inventory");

      return returnValue;
    }

    #endregion
  }
}
