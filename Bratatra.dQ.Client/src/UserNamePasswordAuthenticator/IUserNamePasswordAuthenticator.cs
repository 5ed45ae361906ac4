namespace Bratatra.dQ.Client.UserNamePasswordAuthenticator {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://bratatra.com/dQ/v/1/1", ConfigurationName="UserNamePasswordAuthenticator.IUserNamePasswordAuthenticator")]
    public interface IUserNamePasswordAuthenticator {
        
        [OperationContractAttribute(Action="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/authenticate", ReplyAction="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/authenticateResponse")]
        [FaultContractAttribute(typeof(AuthenticationFault), Action="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/authenticateAuthentica" +
            "tionFaultFault", Name="AuthenticationFault", Namespace="http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        [FaultContractAttribute(typeof(ApplicationFault), Action="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/authenticateApplication" +
            "FaultFault", Name="ApplicationFault", Namespace="http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        Bratatra.dQ.DataContracts.TokenCredentials authenticate(UserNamePasswordCredentials credentials);
        
        [OperationContractAttribute(Action="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/getPublicKey", ReplyAction="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/getPublicKeyRespon" +
            "se")]
        [FaultContractAttribute(typeof(ApplicationFault), Action="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/getPublicKeyApplication" +
            "FaultFault", Name="ApplicationFault", Namespace="http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        string getPublicKey();
        
        [OperationContractAttribute(Action="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/isValidToken", ReplyAction="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/isValidTokenRespon" +
            "se")]
        [FaultContractAttribute(typeof(ApplicationFault), Action="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/isValidTokenApplicationF" +
            "aultFault", Name="ApplicationFault", Namespace="http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        bool isValidToken(Bratatra.dQ.DataContracts.TokenCredentials credentials, string emailaddress);
        
        [OperationContractAttribute(Action="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/sendAuthenticationEmail", ReplyAction="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/sendAuthenticationEma" +
            "ilResponse")]
        [FaultContractAttribute(typeof(ApplicationFault), Action="http://bratatra.com/dQ/v/1/1/IUserNamePasswordAuthenticator/sendAuthenticationEmailAp" +
            "plicationFaultFault", Name="ApplicationFault", Namespace="http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
        Bratatra.dQ.DataContracts.ServerResponse sendAuthenticationEmail(UserNamePasswordCredentials credentials);
    }
}
