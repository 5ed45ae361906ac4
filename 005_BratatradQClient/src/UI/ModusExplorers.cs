using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Bratatra.Framework.Core.Diagnostics;
using Bratatra.Framework.Configuration.UserInterface;
using Bratatra.dQ.Client.Commands;
using Bratatra.dQ.Client.Properties;
using Bratatra.dQ.Client.Network;
using Bratatra.dQ.Client.Synchronization;
using Bratatra.dQ.Client.Tools;
using Bratatra.Framework.Core.Threading;
using Bratatra.dQ.Client.Branding;
using Bratatra.dQ.DataContracts;
using Bratatra.dQ.Client.Extensions;

namespace Bratatra.dQ.Client.UI
{
    /// <summary>
    /// Delegate of binding Events
    /// </summary>
	public delegate void BindingDelegate(object pSender, object pArgument);
}
