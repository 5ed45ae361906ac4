// Stand-in for the quarantine server the add-in talks to, which is not part of this code and can't
// be had: the operations the add-in calls, over basicHttpBinding on this machine, doing the work on
// the data folder it is given. It also stands in for the licence server, which always refuses, and
// hosts the log service LogToServer posts to.
//
// The data folder holds users.txt (one user a line: address, password, customer id, and the two PCI
// flags "report as spam enabled" and "release and report enabled", separated by tabs) and a folder
// per user with the user's quarantined mails as .eml files; the headers X-dQ-Category (a
// SpamCategoryType name) and X-dQ-Confidence (a SpamConfidenceLevel name) give what the add-in
// shows. Lists (trusted.txt, blocked.txt, reports.txt), tokens.txt and log.txt are kept there too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Bratatra.dQ.Client;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.Client.UserNamePasswordAuthenticator;
using Bratatra.dQ.DataContracts;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Redemption;
using MimeKit;

namespace QuarantineServer
{
    /// <summary>
    /// A user of the data folder.
    /// </summary>
    public class User
    {
        public string Address;
        public string Password;
        public string CustomerId;
        public bool IsReportSpamEnabled;
        public bool IsReleaseAndReportEnabled;
    }

    /// <summary>
    /// The data folder: users, their quarantines and lists, and the tokens issued.
    /// </summary>
    public class Store
    {
        public const string TokenAuthenticator = "UserNamePassword";
        private readonly object _lock = new object();

        public string Folder { get; private set; }
        public string MailDrop { get; private set; }
        public string WebQuarantineRoot { get; private set; }
        public RSACryptoServiceProvider Key { get; private set; }
        public TextWriter Out { get; private set; }

        public Store(string pFolder, string pMailDrop, string pWebQuarantineRoot, TextWriter pOut)
        {
            Folder = pFolder;
            MailDrop = pMailDrop;
            WebQuarantineRoot = pWebQuarantineRoot;
            Out = pOut;
            Key = new RSACryptoServiceProvider(2048);
            Directory.CreateDirectory(pMailDrop);
        }

        public void Print(string pLine)
        {
            lock (_lock)
                Out.WriteLine(pLine);
        }

        public User User(string pAddress)
        {
            return File.ReadAllLines(Path.Combine(Folder, "users.txt"))
                .Select(lLine => lLine.Split('\t'))
                .Where(lFields => lFields.Length >= 2 && string.Equals(lFields[0], pAddress, StringComparison.OrdinalIgnoreCase))
                .Select(lFields => new User
                {
                    Address = lFields[0],
                    Password = lFields[1],
                    CustomerId = lFields.Length > 2 ? lFields[2] : "0",
                    IsReportSpamEnabled = lFields.Length > 3 && bool.Parse(lFields[3]),
                    IsReleaseAndReportEnabled = lFields.Length > 4 && bool.Parse(lFields[4])
                })
                .FirstOrDefault();
        }

        #region tokens

        public TokenCredentials IssueToken(string pAddress)
        {
            TokenCredentials lToken = new TokenCredentials { Authenticator = TokenAuthenticator, Token = Guid.NewGuid().ToString("N") };
            lock (_lock)
                File.AppendAllText(Path.Combine(Folder, "tokens.txt"), lToken.Token + "\t" + pAddress.ToLowerInvariant() + Environment.NewLine);
            return lToken;
        }

        /// <summary>
        /// The address the token was issued for, or null.
        /// </summary>
        public string TokenOwner(TokenCredentials pToken)
        {
            string lFile = Path.Combine(Folder, "tokens.txt");
            if (pToken == null || pToken.Authenticator != TokenAuthenticator || !File.Exists(lFile))
                return null;
            lock (_lock)
                return File.ReadAllLines(lFile).Select(lLine => lLine.Split('\t')).Where(lFields => lFields[0] == pToken.Token).Select(lFields => lFields[1]).FirstOrDefault();
        }

        /// <summary>
        /// Checks that the token was issued for the address; a fault otherwise.
        /// </summary>
        public void Check(TokenCredentials pToken, string pAddress)
        {
            string lOwner = TokenOwner(pToken);
            if (lOwner == null || (pAddress != null && lOwner != pAddress.ToLowerInvariant()))
                throw new FaultException<AuthenticationFault>(new AuthenticationFault(), new FaultReason("Invalid token"));
        }

        #endregion

        #region quarantine

        public string UserFolder(string pAddress)
        {
            string lFolder = Path.Combine(Folder, pAddress.ToLowerInvariant());
            Directory.CreateDirectory(lFolder);
            return lFolder;
        }

        /// <summary>
        /// The user's quarantined mails by id (the file name), oldest first.
        /// </summary>
        public List<KeyValuePair<string, MimeMessage>> Quarantine(string pAddress)
        {
            lock (_lock)
                return Directory.GetFiles(UserFolder(pAddress), "*.eml")
                    .Select(lFile => new KeyValuePair<string, MimeMessage>(Path.GetFileNameWithoutExtension(lFile), MimeMessage.Load(lFile)))
                    .OrderBy(lMail => lMail.Value.Date.UtcDateTime).ThenBy(lMail => lMail.Key, StringComparer.Ordinal)
                    .ToList();
        }

        public MimeMessage Mail(string pAddress, string pMessageId)
        {
            string lFile = Path.Combine(UserFolder(pAddress), pMessageId + ".eml");
            return File.Exists(lFile) && pMessageId.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 ? MimeMessage.Load(lFile) : null;
        }

        public bool Remove(string pAddress, string pMessageId)
        {
            string lFile = Path.Combine(UserFolder(pAddress), pMessageId + ".eml");
            if (pMessageId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(lFile))
                return false;
            File.Delete(lFile);
            return true;
        }

        /// <summary>
        /// Adds the entry to the user's list; false when it is there already.
        /// </summary>
        public bool AddToList(string pAddress, string pList, string pEntry)
        {
            string lFile = Path.Combine(UserFolder(pAddress), pList + ".txt");
            lock (_lock)
            {
                if (File.Exists(lFile) && File.ReadAllLines(lFile).Contains(pEntry, StringComparer.OrdinalIgnoreCase))
                    return false;
                File.AppendAllText(lFile, pEntry + Environment.NewLine);
                return true;
            }
        }

        public void Drop(MimeMessage pMessage)
        {
            pMessage.WriteTo(Path.Combine(MailDrop, string.Format("{0:yyyyMMddHHmmssfff}-{1}.eml", DateTime.UtcNow, Guid.NewGuid().ToString("N"))));
        }

        public static QuarantineMail Header(string pMessageId, MimeMessage pMessage)
        {
            return new QuarantineMail
            {
                MessageId = pMessageId,
                Category = (int)(SpamCategoryType)Enum.Parse(typeof(SpamCategoryType), pMessage.Headers["X-dQ-Category"] ?? "PlainSpam"),
                ConfidenceLevel = (int)(SpamConfidenceLevel)Enum.Parse(typeof(SpamConfidenceLevel), pMessage.Headers["X-dQ-Confidence"] ?? "High"),
                From = pMessage.From.Mailboxes.Select(lFrom => lFrom.Address).FirstOrDefault(),
                To = string.Join("; ", pMessage.To.Mailboxes.Select(lTo => lTo.Address)),
                Subject = pMessage.Subject,
                ReceivedTime = pMessage.Date.UtcDateTime
            };
        }

        #endregion
    }

    /// <summary>
    /// Signing in: the public key, passwords, tokens and the verification mail.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Authenticator : IUserNamePasswordAuthenticator
    {
        private readonly Store _store;
        public Authenticator(Store pStore) { _store = pStore; }

        public string getPublicKey()
        {
            _store.Print("getPublicKey");
            return _store.Key.ToXmlString(false);
        }

        public TokenCredentials authenticate(UserNamePasswordCredentials credentials)
        {
            User lUser = _store.User(credentials.Username);
            string lPassword;
            try
            {
                lPassword = Encoding.UTF8.GetString(_store.Key.Decrypt(Convert.FromBase64String(credentials.Password), false));
            }
            catch (Exception)
            {
                lPassword = credentials.Password;
            }
            bool lValid = lUser != null && lUser.Password == lPassword;
            _store.Print(string.Format("authenticate {0}: {1}", credentials.Username, lValid ? "accepted" : "refused"));
            if (!lValid)
                throw new FaultException<AuthenticationFault>(new AuthenticationFault(), new FaultReason("Wrong user name or password"));
            return _store.IssueToken(lUser.Address);
        }

        public bool isValidToken(TokenCredentials credentials, string emailaddress)
        {
            bool lValid = _store.TokenOwner(credentials) == (emailaddress ?? string.Empty).ToLowerInvariant();
            _store.Print(string.Format("isValidToken {0}: {1}", emailaddress, lValid));
            return lValid;
        }

        public ServerResponse sendAuthenticationEmail(UserNamePasswordCredentials credentials)
        {
            User lUser = _store.User(credentials.Username);
            if (lUser == null)
            {
                _store.Print(string.Format("sendAuthenticationEmail {0}: unknown user", credentials.Username));
                return ServerResponse.Failure;
            }

            TokenCredentials lToken = _store.IssueToken(lUser.Address);
            MimeMessage lMail = new MimeMessage();
            lMail.From.Add(MailboxAddress.Parse("quarantine@localhost"));
            lMail.To.Add(MailboxAddress.Parse(lUser.Address));
            lMail.Subject = "directQuarantine Authentication email";
            lMail.Headers.Add("X-dQ-Token", lToken.Token);
            lMail.Headers.Add("X-dQ-Authenticator", lToken.Authenticator);
            lMail.Body = new TextPart("plain") { Text = "This mail signs your Outlook in to the quarantine. It is deleted once read." };
            _store.Drop(lMail);
            _store.Print(string.Format("sendAuthenticationEmail {0}: sent", credentials.Username));
            return ServerResponse.Success;
        }
    }

    /// <summary>
    /// The quarantine of the token's user.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Quarantine : IModusQuarantine
    {
        private readonly Store _store;
        public Quarantine(Store pStore) { _store = pStore; }

        public Dictionary<string, QuarantineMail> getAllQuarantineHeaders(TokenCredentials credentials, string emailaddress)
        {
            _store.Check(credentials, emailaddress);
            Dictionary<string, QuarantineMail> lMails = _store.Quarantine(emailaddress).ToDictionary(lMail => lMail.Key, lMail => Store.Header(lMail.Key, lMail.Value));
            _store.Print(string.Format("getAllQuarantineHeaders {0}: {1} mails", emailaddress, lMails.Count));
            return lMails;
        }

        public Dictionary<string, QuarantineMail> getQuarantineHeaders(TokenCredentials credentials, string emailaddress, DateTime starttime, DateTime endtime)
        {
            throw new ActionNotSupportedException("getQuarantineHeaders");
        }

        /// <summary>
        /// The mails at offset to offset + chunksize, both included: the add-in's paging moves on by
        /// chunksize + 1.
        /// </summary>
        public Dictionary<string, QuarantineMail> getQuarantineHeadersByChunk(TokenCredentials credentials, string emailaddress, int offset, int chunksize)
        {
            _store.Check(credentials, emailaddress);
            Dictionary<string, QuarantineMail> lMails = _store.Quarantine(emailaddress).Skip(offset).Take(chunksize + 1).ToDictionary(lMail => lMail.Key, lMail => Store.Header(lMail.Key, lMail.Value));
            _store.Print(string.Format("getQuarantineHeadersByChunk {0} {1}+{2}: {3} mails", emailaddress, offset, chunksize, lMails.Count));
            return lMails;
        }

        public QuarantineInfo getQuarantineInfo(TokenCredentials credentials, string emailaddress, bool isBackgroundRequest)
        {
            _store.Check(credentials, emailaddress);
            List<KeyValuePair<string, MimeMessage>> lMails = _store.Quarantine(emailaddress);
            QuarantineInfo lInfo = new QuarantineInfo { MessageCount = lMails.Count };
            if (lMails.Count > 0)
            {
                lInfo.NewestMessageId = lMails.Last().Key;
                lInfo.NewestMessageReceivedTime = lMails.Last().Value.Date.UtcDateTime;
            }
            _store.Print(string.Format("getQuarantineInfo {0}: {1} mails", emailaddress, lInfo.MessageCount));
            return lInfo;
        }

        public ServerResponse releaseMessage(TokenCredentials credentials, string emailaddress, string msgid, ReleaseOptions options)
        {
            _store.Check(credentials, emailaddress);
            MimeMessage lMail = _store.Mail(emailaddress, msgid);
            ServerResponse lResponse = ServerResponse.Failure;
            if (lMail != null)
            {
                lResponse = ServerResponse.Success;
                string lSender = lMail.From.Mailboxes.Select(lFrom => lFrom.Address).FirstOrDefault();
                if (options == ReleaseOptions.ReleaseAndTrust && !_store.AddToList(emailaddress, "trusted", lSender))
                    lResponse = ServerResponse.AlreadyInList;
                if (options == ReleaseOptions.ReleaseAndReport)
                    _store.AddToList(emailaddress, "reports", msgid + "\tnot spam\t" + lSender);
                lMail.Headers.Remove("X-dQ-Category");
                lMail.Headers.Remove("X-dQ-Confidence");
                _store.Drop(lMail);
                _store.Remove(emailaddress, msgid);
            }
            _store.Print(string.Format("releaseMessage {0} {1} {2}: {3}", emailaddress, msgid, options, lResponse));
            return lResponse;
        }

        private ServerResponse AddToList(TokenCredentials pCredentials, string pAddress, string pList, string pSender)
        {
            _store.Check(pCredentials, pAddress);
            ServerResponse lResponse = string.IsNullOrWhiteSpace(pSender) ? ServerResponse.Failure
                : _store.AddToList(pAddress, pList, pSender) ? ServerResponse.Success : ServerResponse.AlreadyInList;
            _store.Print(string.Format("add to {0} {1} {2}: {3}", pList, pAddress, pSender, lResponse));
            return lResponse;
        }

        public ServerResponse addToTrustedSenders(TokenCredentials credentials, string emailaddress, string msgid)
        {
            return AddToList(credentials, emailaddress, "trusted", msgid);
        }

        public ServerResponse addToBlockedSenders(TokenCredentials credentials, string emailaddress, string msgid)
        {
            return AddToList(credentials, emailaddress, "blocked", msgid);
        }

        public ServerResponse deleteMessage(TokenCredentials credentials, string emailaddress, string msgid)
        {
            throw new ActionNotSupportedException("deleteMessage");
        }

        /// <summary>
        /// Deletes the mails for good; ids that are not there succeed too.
        /// </summary>
        public ServerResponse deleteMessageList(TokenCredentials credentials, string emailaddress, string[] msgids, bool isBackgroundRequest)
        {
            _store.Check(credentials, emailaddress);
            int lDeleted = (msgids ?? new string[0]).Count(lId => _store.Remove(emailaddress, lId));
            _store.Print(string.Format("deleteMessageList {0}: {1} asked, {2} deleted", emailaddress, (msgids ?? new string[0]).Length, lDeleted));
            return ServerResponse.Success;
        }

        public EmailContentDescription GetBodyForMessageId(TokenCredentials credentials, string emailaddress, string messageId)
        {
            _store.Check(credentials, emailaddress);
            MimeMessage lMail = _store.Mail(emailaddress, messageId);
            _store.Print(string.Format("GetBodyForMessageId {0} {1}: {2}", emailaddress, messageId, lMail == null ? "unknown" : "found"));
            if (lMail == null)
                throw new FaultException<ApplicationFault>(new ApplicationFault(), new FaultReason("Unknown message " + messageId));
            return new EmailContentDescription
            {
                Headers = new Dictionary<string, string>(),
                Body = lMail.HtmlBody ?? lMail.TextBody ?? string.Empty,
                BodyFormat = lMail.HtmlBody != null ? BodyFormat.HTML : BodyFormat.TextPlain,
                Attachements = lMail.Attachments.OfType<MimePart>().Select(lPart => new AttachmentDescription { Name = lPart.FileName, Size = (uint)Size(lPart) }).ToList()
            };
        }

        private static long Size(MimePart pPart)
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                pPart.Content.DecodeTo(lStream);
                return lStream.Length;
            }
        }

        public ServerResponse deleteByDateRange(TokenCredentials credentials, string emailaddress, DateTime fromDate, DateTime toDate)
        {
            throw new ActionNotSupportedException("deleteByDateRange");
        }

        public string GetWebQuarantineURL(TokenCredentials credentials, string emailaddress)
        {
            _store.Check(credentials, emailaddress);
            _store.Print("GetWebQuarantineURL " + emailaddress);
            return _store.WebQuarantineRoot + "WebQuarantine/" + Uri.EscapeDataString(emailaddress);
        }

        public ServerResponse updateInventory(InventoryElement inventoryElement)
        {
            _store.Print(string.Format("updateInventory {0}: version {1}, Outlook {2}, {3}, {4}, {5:u}", inventoryElement.UserEmail, inventoryElement.DqVersion, inventoryElement.OutlookVersion, inventoryElement.OperatingSystem, inventoryElement.ClientIp, inventoryElement.LastConnectedDate));
            _store.AddToList(inventoryElement.UserEmail, "inventory", string.Format("{0:u}\t{1}\t{2}", inventoryElement.LastConnectedDate, inventoryElement.DqVersion, inventoryElement.ClientIp));
            return ServerResponse.Success;
        }

        /// <summary>
        /// The licence is always refused: this stands in for the licence server too.
        /// </summary>
        public string GetServerProperty(TokenCredentials credentials, ServerProperty pServerProperty)
        {
            string lOwner = _store.TokenOwner(credentials);
            _store.Check(credentials, lOwner);
            User lUser = _store.User(lOwner);
            string lValue;
            switch (pServerProperty)
            {
                case ServerProperty.License: lValue = "False"; break;
                case ServerProperty.CustomerId: lValue = lUser.CustomerId; break;
                case ServerProperty.IsReportSpamEnabled: lValue = lUser.IsReportSpamEnabled.ToString(); break;
                case ServerProperty.IsReleaseAndReportEnabled: lValue = lUser.IsReleaseAndReportEnabled.ToString(); break;
                case ServerProperty.IsAlive: lValue = "True"; break;
                case ServerProperty.ServerVersion: lValue = "1.0"; break;
                default: throw new FaultException<ApplicationFault>(new ApplicationFault(), new FaultReason("Unknown property " + pServerProperty));
            }
            _store.Print(string.Format("GetServerProperty {0} {1}: {2}", lOwner, pServerProperty, lValue));
            return lValue;
        }

        public bool CanReleasePhishing(TokenCredentials credentials, string pEmailAddress)
        {
            _store.Check(credentials, pEmailAddress);
            _store.Print("CanReleasePhishing " + pEmailAddress + ": False");
            return false;
        }

        public bool EnableVolatile(TokenCredentials credentials, string pEmailAddress)
        {
            throw new ActionNotSupportedException("EnableVolatile");
        }

        public bool DisableVolatile(TokenCredentials credentials, string pEmailAddress)
        {
            _store.Check(credentials, pEmailAddress);
            _store.Print("DisableVolatile " + pEmailAddress);
            return true;
        }

        public bool CanReleaseForbiddenAttachment(TokenCredentials credentials, string pEmailAddress)
        {
            _store.Check(credentials, pEmailAddress);
            _store.Print("CanReleaseForbiddenAttachment " + pEmailAddress + ": False");
            return false;
        }
    }

    /// <summary>
    /// The log service LogToServer posts to: entries are appended to log.txt in the data folder.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = false)]
    public class LogService : ILogServiceContract
    {
        private readonly Store _store;
        public LogService(Store pStore) { _store = pStore; }

        public string LogFileName { get { return Path.Combine(_store.Folder, "log.txt"); } }

        public void PostLog(LogContent pLogContent)
        {
            File.AppendAllText(LogFileName, string.Format("{0:u} {1} {2} {3}: {4}{5}", pLogContent.TimeStamp, pLogContent.AssemblyName, pLogContent.Severity, pLogContent.Category, pLogContent.Message, Environment.NewLine));
            _store.Print("PostLog " + pLogContent.Severity + ": " + pLogContent.Message);
        }

        public void Dispose()
        {
        }
    }

    public static class Program
    {
        /// <summary>
        /// Opens one ServiceHost a contract (Mono needs that) at http://127.0.0.1:port/.
        /// </summary>
        public static List<ServiceHost> Open(Store pStore, int pPort)
        {
            string lRoot = string.Format("http://127.0.0.1:{0}/", pPort);
            BasicHttpBinding lBinding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            List<ServiceHost> lHosts = new List<ServiceHost>
            {
                new ServiceHost(new Authenticator(pStore)),
                new ServiceHost(new Quarantine(pStore)),
                new ServiceHost(new LogService(pStore))
            };
            lHosts[0].AddServiceEndpoint(typeof(IUserNamePasswordAuthenticator), lBinding, lRoot + "UserNamePasswordAuthenticator");
            lHosts[1].AddServiceEndpoint(typeof(IModusQuarantine), lBinding, lRoot + "ModusQuarantine");
            // LogToServer's proxy sets its contract namespace to http://bratatra.com.
            lHosts[2].AddServiceEndpoint(typeof(ILogServiceContract), lBinding, lRoot + "LogService").Contract.Namespace = "http://bratatra.com";
            lHosts.ForEach(lHost => lHost.Open());
            return lHosts;
        }

        /// <summary>
        /// QuarantineServer data-folder mail-drop-folder [port]
        /// </summary>
        public static int Main(string[] pArguments)
        {
            if (pArguments.Length < 2)
            {
                Console.WriteLine("usage: QuarantineServer data-folder mail-drop-folder [port]");
                return 1;
            }
            int lPort = pArguments.Length > 2 ? int.Parse(pArguments[2]) : 8732;
            Store lStore = new Store(pArguments[0], pArguments[1], string.Format("http://127.0.0.1:{0}/", lPort), Console.Out);
            List<ServiceHost> lHosts = Open(lStore, lPort);
            Console.WriteLine(string.Format("quarantine server listening on http://127.0.0.1:{0}/ (Enter stops it)", lPort));
            Console.ReadLine();
            lHosts.ForEach(lHost => lHost.Close());
            return 0;
        }
    }
}
