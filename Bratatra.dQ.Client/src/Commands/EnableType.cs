/*
 * Defines the flags that state which conditions a command needs before it is enabled; the values
 * are single bits combined with bitwise OR, and None (zero) requires no condition.
 */
using Microsoft.Office.Interop;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using System;
using System.ServiceModel;
using System.Windows.Forms;
using Bratatra.Framework.Application.AddIn;
using Bratatra.Framework.Configuration.UserInterface;
using Bratatra.dQ.Client.Authentication;
using Bratatra.dQ.Client.Authentication.Credential;
using Bratatra.dQ.Client.Branding;
using Bratatra.dQ.Client.Commands;
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.Client.Properties;
using Bratatra.dQ.Client.Synchronization;
using Bratatra.Framework.Email.Parser;
using Bratatra.dQ.DataContracts;
using System.Windows;
using System.Net.Http;
namespace Bratatra.dQ.Client.Commands
{
    /// <summary>
    /// Combined values print as names, e.g. Connected | Authenticated is 3 and shows as "Connected,
    /// Authenticated".
    /// </summary>
    [Flags]
    internal enum EnableType
    {
        None = 0,
        /// <summary>
        /// All is its own bit (32768), not the union of the other flags, so setting All sets none
        /// of them.
        /// </summary>
        All = 32768,
        Connected = 1,
        Authenticated = 2,
        Licensed = 4,
        InQTFolder = 8,
        SingleSelection = 16,
        MultipleSelection = 32,
        CategoryAllowed = 64,
        InAnyQTFolder = 128,        
        OutAnyQTFolder = 256,
        QTFolderNotEmpty = 512,
        PciCompliant = 1024,
        /// <summary>
        /// Never set: the commands that clear it show for every mail.
        /// </summary>
        XMail = 2048
    }
}
