using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Bratatra.dQ.DataContracts;

namespace Bratatra.dQ.Client.ModusQuarantine
{
    [ServiceContractAttribute(ConfigurationName = "ModusQuarantine.IModusQuarantine", Namespace = "http://bratatra.com/dQ/v/1/1")]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IModusQuarantine
    {
        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getAllQuarantineHeaders", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getAllQuarantineHeadersResponse")]
        [FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getAllQuarantineHeadersAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getAllQuarantineHeadersApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        Dictionary<string, Bratatra.dQ.Client.ModusQuarantine.QuarantineMail> getAllQuarantineHeaders(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineHeaders", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineHeadersResponse")]
        [FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineHeadersAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineHeadersApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        Dictionary<string, Bratatra.dQ.Client.ModusQuarantine.QuarantineMail> getQuarantineHeaders(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress, DateTime starttime, DateTime endtime);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineHeadersByChunk", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineHeadersByChunkResponse")]
        [FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineHeadersByChunkAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineHeadersByChunkApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        Dictionary<string, Bratatra.dQ.Client.ModusQuarantine.QuarantineMail> getQuarantineHeadersByChunk(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress, int offset, int chunksize);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineInfo", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineInfoResponse")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineInfoApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/getQuarantineInfoAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        QuarantineInfo getQuarantineInfo(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress, bool isBackgroundRequest);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/releaseMessage", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/releaseMessageResponse")]
        [FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/releaseMessageAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/releaseMessageApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        ServerResponse releaseMessage(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress, string msgid, ReleaseOptions options);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/addToTrustedSenders", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/addToTrustedSendersResponse")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/addToTrustedSendersApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		[FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/addToTrustedSendersAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        ServerResponse addToTrustedSenders(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress, string msgid);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/addToBlockedSenders", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/addToBlockedSendersResponse")]
        [FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/addToBlockedSendersAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/addToBlockedSendersApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        ServerResponse addToBlockedSenders(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress, string msgid);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteMessage", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteMessageResponse")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteMessageApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteMessageAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        ServerResponse deleteMessage(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress, string msgid);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteMessageList", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteMessageListResponse")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteMessageListApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteMessageListAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        ServerResponse deleteMessageList(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress, string[] msgids, bool isBackgroundRequest);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetBodyForMessageId", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetBodyForMessageIdResponse")]
		[FaultContractAttribute(typeof(AuthenticationFault), Action="http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetBodyForMessageIdAuthenticationFaultFault", Name="AuthenticationFault", Namespace="http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetBodyForMessageIdApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        EmailContentDescription GetBodyForMessageId(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress, string messageId);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteByDateRange", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteByDateRangeResponse")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteByDateRangeApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		[FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/deleteByDateRangeAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        ServerResponse deleteByDateRange(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress, DateTime fromDate, DateTime toDate);

        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetWebQuarantineURL", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetWebQuarantineURLResponse")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetWebQuarantineURLApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		[FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetWebQuarantineURLAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        string GetWebQuarantineURL(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress);

		[OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/updateInventory", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/updateInventoryResponse")]
		[FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/updateInventoryAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		[FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/updateInventoryApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		Bratatra.dQ.DataContracts.ServerResponse updateInventory(InventoryElement inventoryElement);

		[OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetServerProperty", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetServerPropertyResponse")]
		[FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetServerPropertyApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		[FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/GetServerPropertyAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		/// <summary>
		/// Get a server property by using ServerProperty
		/// </summary>
		/// <param name="credentials">Credentials</param>
		/// <param name="pServerProperty">The property name to retrieve</param>
		/// <returns>The value stored as a string</returns>
		string GetServerProperty(Bratatra.dQ.DataContracts.TokenCredentials credentials, ServerProperty pServerProperty);

		[OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/CanReleasePhishing", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/CanReleasePhishingResponse")]
		[FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/CanReleasePhishingAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		[FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/CanReleasePhishingApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		/// <summary>
		/// Returns true if the user can release phishing email 
		/// </summary>
		/// <param name="credentials">Credentials</param>
		/// <param name="pEmailAddress">The email box</param>
		/// <returns>True if the user can release phishing email</returns>
		bool CanReleasePhishing(Bratatra.dQ.DataContracts.TokenCredentials credentials, string pEmailAddress);

		[OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/EnableVolatile", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/EnableVolatileResponse")]
		[FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/EnableVolatileAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		[FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/EnableVolatileApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		/// <summary>
		/// Enables volatile email 
		/// </summary>
		/// <param name="credentials">Credentials</param>
		/// <param name="pEmailAddress">The email box</param>
		/// <returns>The result returned by the server</returns>
		bool EnableVolatile(Bratatra.dQ.DataContracts.TokenCredentials credentials, string pEmailAddress);


        [OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/DisableVolatile", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/DisableVolatileResponse")]
        [FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/DisableVolatileApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/DisableVolatileAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        /// <summary>
        /// Disables volatile email 
        /// </summary>
        /// <param name="credentials">Credentials</param>
        /// <param name="pEmailAddress">The email box</param>
        /// <returns>The result returned by the server</returns>
        bool DisableVolatile(Bratatra.dQ.DataContracts.TokenCredentials credentials, string pEmailAddress);

		[OperationContractAttribute(Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/CanReleaseForbiddenAttachment", ReplyAction = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/CanReleaseForbiddenAttachmentResponse")]
		[FaultContractAttribute(typeof(AuthenticationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/CanReleaseForbiddenAttachmentAuthenticationFaultFault", Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		[FaultContractAttribute(typeof(ApplicationFault), Action = "http://bratatra.com/dQ/v/1/1/IModusQuarantine/CanReleaseForbiddenAttachmentApplicationFaultFault", Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
		/// <summary>
		/// Returns true if the user can release forbidden attachment 
		/// </summary>
		/// <param name="credentials">Credentials</param>
		/// <param name="pEmailAddress">The email box</param>
		bool CanReleaseForbiddenAttachment(Bratatra.dQ.DataContracts.TokenCredentials credentials, string pEmailAddress);
    }

    [DataContractAttribute(Name = "ReleaseOptions", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ReleaseOptions
    {
        [EnumMemberAttribute()]
        ReleaseOnly = 1,
        [EnumMemberAttribute()]
        ReleaseAndReport = 2,
        [EnumMemberAttribute()]
        ReleaseAndTrust = 3,
    }
}
