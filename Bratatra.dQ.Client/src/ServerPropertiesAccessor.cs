using System;
using System.ServiceModel;
using Bratatra.dQ.Client.Authentication;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.DataContracts;

namespace Bratatra.dQ.Client
{
    /// <summary>
    /// Reads the server's properties for the signed-in user.
    /// </summary>
    internal static class ServerPropertiesAccessor
    {
        /// <summary>
        /// Returns the property's value; a failure to reach the server is thrown as a
        /// CommunicationException.
        /// </summary>
        public static string GetString(ServerProperty pServerProperty)
        {
            var lClient = new dQClientBase<IModusQuarantine>();
            lClient.OnFaultException += lException => { throw lException; };
            lClient.OnLinkException += lException => { throw new CommunicationException(lException.Message, lException); };
            lClient.OnAnyException += lException => { throw lException; };

            return lClient.sendRequest(pClient => pClient.GetServerProperty(AuthenticationManager.This.CurrentState.Credentials.Token, pServerProperty));
        }

        /// <summary>
        /// Reads a boolean property; false when it can't be had.
        /// </summary>
        public static bool TryGetBool(ServerProperty pServerProperty, out bool pValue)
        {
            pValue = false;
            try
            {
                return bool.TryParse(GetString(pServerProperty), out pValue);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
