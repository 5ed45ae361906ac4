/*
 * A service client that builds its base with the WCF configuration path held by the ClientManager
 * singleton.
 */
using Bratatra.Framework.Core.Public.WCF.ClientBase;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.Client.Extensions;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.dQ.Client
{
    class dQClientBase<pType> : BratatraClientBase<pType>
    {
        public dQClientBase() : base(ClientManager.This.WcfConfigurationPath)
        { }
    }
}
