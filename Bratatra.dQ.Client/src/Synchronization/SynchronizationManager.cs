/*
 * Keeps a local quarantine folder in step with the quarantine on a server, using one worker thread
 * and one timer. The timer only moves the shared state value from idle to an incremental pass, and
 * the public Synchronize and EmptyQuarantine calls queue full-sync or emptying requests. The
 * worker loop reads that state, runs the matching pass, and then applies the next queued state. A
 * pass tells the server about messages deleted locally, fetches the server's headers, removes and
 * adds local items one by one, and updates QtModusIDs. Dispose stops the worker before it saves
 * that map and the first-sync flag.
 */
namespace Bratatra.dQ.Client.Synchronization
{
    using Bratatra.dQ.Client.Extensions;
    using Bratatra.dQ.Client.ModusQuarantine;
    using Bratatra.Framework.Core.Utility.Collections;
    using Bratatra.Framework.Core.Log.Interface;
    using Bratatra.Framework.Core.Configuration;
    using Bratatra.Redemption;
    using System;
    using System.Linq;
    using System.Timers;
    using System.Threading;
    using System.Collections.Generic;
    using Bratatra.Framework.Core.Public.WCF.ClientBase;
    using System.Security.Authentication;
    using Bratatra.dQ.Client.Properties;
    using Bratatra.Framework.Core.Public.WCF;
    using Bratatra.Framework.Core;
    using Bratatra.Framework.Core.Exceptions;
    using Bratatra.dQ.Client.Authentication.Credential;
    using System.ServiceModel;
    using Bratatra.dQ.Client.Authentication;
    using Bratatra.Framework.Core.Delegates;
    using Bratatra.dQ.DataContracts;
    using Timer = System.Timers.Timer;

    internal class SynchronizationManager : IDisposable
    {
        /// <summary>
        /// Maps each server message ID (key) to the local entry ID (value): EmptyQTChunk sends keys
        /// to the server and passes values to DeleteMessageById. It is null until a saved map is
        /// loaded or a pass replaces it.
        /// </summary>
        public static Dictionary<String, String> QtModusIDs { get; private set; }

        /// <summary>
        /// Also used as the milliseconds-per-second factor for timer intervals and as the worker's
        /// idle sleep in milliseconds, besides being the number of IDs per server delete request.
        /// </summary>
        private const Int32 DeleteSize = 1000;
        /// <summary>
        /// Also used as the pause in milliseconds between single local adds or removes, besides
        /// being the number of items per emptying chunk.
        /// </summary>
        private const Int32 EmptyChunkSize = 100;
        [Setting("directQuarantine.Server.SynchronizationInterval", Comment = "Time interval in seconds")]
        private static Int32 SettingSynchronizationInterval = 1200;
        [Setting("directQuarantine.Server.IntiSyncChunkSize", Comment = "Initial Synchronization quarantine fetched chunk size")]
        private static Int32 SettingInitSyncChunkSize = 200;
        private const String IsFirstTimeSyncFinishedSettingPath = "directQuarantine.Server.IsFirstTimeSyncFinished";
        [Setting(IsFirstTimeSyncFinishedSettingPath, ReadOnly = true)]
        private static Boolean SettingIsFirstTimeSyncFinished = false;

        /// <summary>
        /// Offset of the next header chunk requested during the first sync; reset to zero once
        /// IsSynchronizationRequired finds the first sync complete.
        /// </summary>
        private Int32 _initSyncOffset = 0;

        private readonly IMapiManager _mapiManager;
        /// <summary>
        /// Volatile because Dispose sets it on another thread while the worker loop and the chunk
        /// loops poll it.
        /// </summary>
        private volatile Boolean _hasToShutdown;
        private Random _random = new Random();
        /// <summary>
        /// Received time of the newest message known locally; compared with the server's newest
        /// time to decide whether an incremental pass has work to do.
        /// </summary>
        private DateTime _lastModusMailTime = DateTime.MinValue;
          
        /// <summary>
        /// The single instance is built on first access to This, which also starts the timer and
        /// the worker thread.
        /// </summary>
        private static readonly Lazy<SynchronizationManager> _this = new Lazy<SynchronizationManager>(() => new SynchronizationManager());

        private SafeQueue<SynchronizerState> __stateQueue;
        /// <summary>
        /// Created on first access with an argument of 2; the public request methods and the worker
        /// loop share this queue.
        /// </summary>
        private SafeQueue<SynchronizerState> StateQueue
        {
            get
            {
                if (null == this.__stateQueue)
                {
                    this.__stateQueue = new SafeQueue<SynchronizerState>(2);
                }
                return this.__stateQueue;
            }
        }

        private Timer _backgroundSyncTimer;

        private Thread _thread;

        /// <summary>
        /// Stored as an Int32 holding a SynchronizerState value so that the timer thread and the
        /// worker can change it with Interlocked.CompareExchange.
        /// </summary>
        private Int32 _synchronizerState;

        enum SynchronizerState
        {
            Idle,
            SynchronizingNewItemsOnly,
            Synchronizing,
            EmptyingQuarantine
        }

        /// <summary>
        /// Results of the current pass: ComputeAddRemoveMessages fills them, and the
        /// SynchronizeChunk loops drain the two lists.
        /// </summary>
        private Dictionary<String, QuarantineMail> _serverMessages = null;
        private List<String> _localAdd = null;
        private List<String> _localRemove = null;

        public static SynchronizationManager This
        {
            get { return _this.Value; }
        }

        /// <summary>
        /// The timer is created before the first-sync flag is recomputed below, so its first
        /// interval comes from the flag's current static value; the elapsed handler later switches
        /// it to the configured interval.
        /// </summary>
        private SynchronizationManager()
        {
            InitializeBackgroundTimer();
            InitializeThread();
            // A folder that already holds items counts as synchronized, even if the stored setting
            // says otherwise, so such a start skips the chunked first sync.
            SettingIsFirstTimeSyncFinished = ClientManager.This.QtFolder.OlFolder.Items.Count > 0 || (Boolean)ConfigurationInterop.GetSettingValue(IsFirstTimeSyncFinishedSettingPath);
            _mapiManager = new MapiProxy();
            QtModusIDs = QtModusIDsTracking.Default?.QtModusIDs;
        }

        private void InitializeBackgroundTimer()
        {
            // Seconds are turned into milliseconds: with the default of 1200 the interval is
            // 1,200,000 ms (20 minutes), and before the first sync finishes it is 30 × 1000 =
            // 30,000 ms.
            _backgroundSyncTimer = new Timer(SettingIsFirstTimeSyncFinished ? SettingSynchronizationInterval * DeleteSize : 30 * DeleteSize);
            _backgroundSyncTimer.Elapsed += HandleBackgroundSyncTimerElapsed;
            _backgroundSyncTimer.Start();
        }

        private void InitializeThread()
        {
            // The worker runs at lowest priority and loops until Dispose sets _hasToShutdown.
            _thread = new Thread(SynchronizerRun)
            {
                Priority = ThreadPriority.Lowest
            };

            _thread.Start();
        }

        /// <summary>
        /// Only the head of the queue is checked, so repeated calls add a single request when a
        /// full sync is already next; the worker applies it after its current pass.
        /// </summary>
        public void Synchronize()
        {
            if (StateQueue.Peek() != SynchronizerState.Synchronizing)
            {
                StateQueue.Enqueue(SynchronizerState.Synchronizing);
            }
        }

        public void EmptyQuarantine()
        {
            // An emptying request is not queued when the local folder has nothing to delete.
            if (ClientManager.This.QtFolder.IsEmpty)
            {
                return;
            }
            if (StateQueue.Peek() != SynchronizerState.EmptyingQuarantine)
            {
                StateQueue.Enqueue(SynchronizerState.EmptyingQuarantine);
            }
        }

        private void HandleBackgroundSyncTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            try
            {
                // The state moves to an incremental pass only if the worker is idle; a full sync
                // or emptying already running is left as it is.
                Interlocked.CompareExchange(ref this._synchronizerState, (Int32)SynchronizerState.SynchronizingNewItemsOnly, (Int32)SynchronizerState.Idle);
                // Once the first sync is done, the short 30-second start-up interval, or a random
                // interval set after an error, is reset to the configured value.
                if (SettingIsFirstTimeSyncFinished && (this._backgroundSyncTimer.Interval != SettingSynchronizationInterval * DeleteSize))
                {
                    this._backgroundSyncTimer.Interval = SettingSynchronizationInterval * DeleteSize;
                }
            }
            catch (Exception ex)
            {
                LogManager.This.PostError(LogCategoryType.Synchronization, "Synchronizer.HandleBackgroundSyncTimerElapsed failed", ex);
            }
        }

        private void SynchronizerRun()
        {
            while (!this._hasToShutdown)
            {
                // The state is read once so that the compare-exchange after the pass can tell
                // whether anyone changed it while the pass ran.
                Int32 lState = this._synchronizerState;
                try
                {
                    switch ((SynchronizerState)lState)
                    {
                        case SynchronizerState.Idle:
                            // Idle polling: the worker wakes every 1000 ms to pick up a state set
                            // by the timer or a queued request.
                            Thread.Sleep(DeleteSize);
                            break;

                        case SynchronizerState.SynchronizingNewItemsOnly:
                            this.SynchronizeExecute(true);
                            break;

                        case SynchronizerState.Synchronizing:
                            this.SynchronizeExecute(false);
                            break;

                        case SynchronizerState.EmptyingQuarantine:
                            this.EmptyQuarantineExecute();
                            break;
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    HandleSynchronizerError(ex);
                }

                // The next queued state is applied, and taken off the queue, only if nothing changed
                // the state while this pass ran. A transition written meanwhile is then kept, and
                // the queued request waits for the next pass.
                if (Interlocked.CompareExchange(ref this._synchronizerState, (Int32)this.StateQueue.Peek(), lState) == lState)
                {
                    this.StateQueue.Dequeue();
                }
            }
        }

        private void HandleSuccessfulConnection()
        {
            // Connected is nullable; the restore message is logged only on a change from false or
            // unknown to true.
            if (ConnectionManager.This.Connected ?? false) { return; }
            ConnectionManager.This.Connected = true;
            LogManager.This.PostInfo(LogCategoryType.Synchronization, "Synchronizer connection to service restored");
        }

        private void HandleSynchronizerError(Exception lParamException)
        {
            if (null == lParamException) { return; }
            // While the connection is already marked lost, further failures are logged at debug
            // level only, so a long outage logs one error.
            if (ConnectionManager.This.Connected == false)
            {
                LogManager.This.PostDebug(LogCategoryType.Synchronization, "Error during synchronization", lParamException);
                return;
            }
            try
            {
                LogManager.This.PostError(LogCategoryType.Synchronization, "Error handling connection", lParamException);
                // Backs off to a random interval between one third and five thirds of the setting:
                // with 1200 s this is Next(400, 2000), giving 400,000 to 1,999,000 ms.
                this._backgroundSyncTimer.Interval = this._random.Next(SettingSynchronizationInterval / 3, SettingSynchronizationInterval * 5 / 3) * DeleteSize;

                // An authentication fault does not mark the connection lost; only the longer
                // interval is applied.
                if (lParamException is FaultException<AuthenticationFault>) { return; }

                ConnectionManager.This.Connected = false;
            }
            catch (Exception tParamException)
            {
                LogManager.This.PostError(LogCategoryType.Synchronization, "HandleSynchronizerError failed", tParamException);
            }
        }

        private void SynchronizeExecute(Boolean pIsIncremental)
        {
            if (this._hasToShutdown) { return; }
            ClientManager.This.PeriodicCheck();
            // An incremental pass stops here when the server reports no change and the local item
            // count equals the size of the ID map; IsSynchronizationRequired makes its own server
            // call.
            if (pIsIncremental && !IsSynchronizationRequired() && QtModusIDs != null && ClientManager.This.QtFolder.OlFolder.Items.Count == QtModusIDs.Count) { return; }

            // On the first pass after start-up, the newest known time is taken from the server, so
            // later incremental checks compare against it.
            if (this._lastModusMailTime == DateTime.MinValue)
            {
                var lQtInfo = GetQuarantineInfo();
                if (null != lQtInfo)
                {
                    this._lastModusMailTime = lQtInfo.NewestMessageReceivedTime;
                }
            }

            var lQTIds = this._mapiManager.GetMessagesId();
            // With no saved map the previous IDs are the current ones, so nothing is reported to
            // the server as deleted.
            IEnumerable<String> lPreviousIds = QtModusIDs == null ? lQTIds.Keys : QtModusIDs.Keys;
            IEnumerable<String> lCurrentIds = lQTIds.Keys;

            // This has to run before QtModusIDs is replaced below. The diff needs the previous map
            // to find the messages the user deleted locally since the last pass; while the server
            // has not removed them, the previous map is kept, so the next pass asks again.
            if (RemoveDeletedMessagesOnServer(lPreviousIds, lCurrentIds) == ServerResponse.Success)
            {
                QtModusIDs = lQTIds;
            }

            // Runs after the map update, so the add and remove lists are computed against the
            // local IDs just read.
            ComputeAddRemoveMessages();
            SynchronizeChunk();

            // Local deletions go through the deleted-items folder, which is emptied after every
            // pass.
            _mapiManager.EmptyDeletedItemsFolder();
        }

        private void SynchronizeChunk()
        {
            try
            {
                // All removals run before any addition, and each loop stops as soon as shutdown is
                // requested.
                while (RemoveOneMessage())
                {
                    if (this._hasToShutdown) { return; }
                    Thread.Sleep(EmptyChunkSize);
                }

                while (AddOneMessage())
                {
                    if (this._hasToShutdown) { return; }
                    Thread.Sleep(EmptyChunkSize);
                }
            }
            catch (Exception ex)
            {
                LogManager.This.PostError(LogCategoryType.Synchronization, "Add and Remove messages", ex);
            }
        }

        private Boolean RemoveOneMessage()
        {
            // Each ID is taken off the list before the local delete, so the list shrinks on every
            // call and the loop in SynchronizeChunk ends.
            if (null == this._localRemove) { return false; }
            var lId = this._localRemove.FirstOrDefault();
            if (null == lId) { return false; }

            this._localRemove.Remove(lId);

            // The map value is the local entry ID, and the entry leaves the map right after the
            // local delete.
            _mapiManager.DeleteMessageById(QtModusIDs[lId]);
            QtModusIDs.Remove(lId);

            return true;
        }

        private Boolean AddOneMessage()
        {
            if (null == this._localAdd) { return false; }
            var lId = this._localAdd.FirstOrDefault();
            if (null == lId) { return false; }

            this._localAdd.Remove(lId);

            var lMessage = CreateMessageFromQuarantineMail(this._serverMessages[lId]);
            // The message is stored in the local folder with the two translators for its display
            // texts, and the returned local ID becomes the map value for the server ID.
            QtModusIDs[lId] = _mapiManager.AddMessageToQtFolder(lMessage,
                TranslateSpamTypeToHumanReadable,
                TranslateConfidenceLevelToHumanReadable);

            // Keeps the newest received time current, so the next IsSynchronizationRequired check
            // matches the server when nothing new arrived.
            if (lMessage.ReceivedTime > this._lastModusMailTime)
            {
                this._lastModusMailTime = lMessage.ReceivedTime;
            }

            return true;
        }

        private ServerResponse RemoveDeletedMessagesOnServer(IEnumerable<String> pPreviousSyncData, IEnumerable<String> pCurrentSyncData)
        {
            // IDs in the previous map but not in the current local folder are the messages the
            // user deleted locally.
            var lDeletedItems = pPreviousSyncData.Except(pCurrentSyncData);
            Int32 lCount = lDeletedItems.Count();
            LogManager.This.PostDebug(LogCategoryType.Synchronization, $"RemoveDeletedMessagesOnServer: {lCount} messages to remove");
            return lCount > 0 ? RemoveMessagesOnServer(lDeletedItems) : ServerResponse.Success;
        }

        private ServerResponse RemoveMessagesOnServer(IEnumerable<String> pModusIdsToDelete)
        {
            try
            {
                // 1000 Ids per request
                Int32 lIdsCount = pModusIdsToDelete.Count();
                // Chunks are taken from the end: with 2500 IDs the count here is 2, so the passes
                // send the 500 IDs from index 2000 on, then 1000 from index 1000, then the first
                // 1000, each time dropping the sent IDs from the rest.
                Int32 lRequestCount = lIdsCount / DeleteSize;

                if (lIdsCount == 0) { return ServerResponse.Success; }

                // Remove chunks of DeleteSize
                for (Int32 lIndex = lRequestCount; lIndex >= 0; lIndex--)
                {
                    // Skip returns everything from the offset to the end, and the earlier passes
                    // have already removed the tail, so each chunk holds at most DeleteSize IDs.
                    var lChunkModusIdsToDelete = pModusIdsToDelete.Skip(lIndex * DeleteSize).ToArray();
                    var lServerResponse = RemoveMessageChunckOnServer(lChunkModusIdsToDelete);

                    if (lServerResponse != ServerResponse.Success)
                    {
                        // The first failing chunk ends the loop, so the caller keeps its previous
                        // map and asks again on the next pass.
                        return lServerResponse;
                    }

                    pModusIdsToDelete = pModusIdsToDelete.Except(lChunkModusIdsToDelete);
                }

                return ServerResponse.Success;
            }
            catch (Exception ex)
            {
                LogManager.This.PostError(LogCategoryType.Synchronization, "Cannot remove messages on Server", ex);
                return ServerResponse.Failure;
            }
        }

        private ServerResponse RemoveMessageChunckOnServer(IEnumerable<String> pModusIdsToDelete)
        {
            try
            {
                Credentials lCredentials = AuthenticationManager.This.CurrentState.Credentials;
                // A request counts as background unless the worker is running a requested full
                // sync or emptying.
                Boolean lIsBackgroundRequest = this._synchronizerState != (Int32)SynchronizerState.Synchronizing && this._synchronizerState != (Int32)SynchronizerState.EmptyingQuarantine;
                return this.sendRequest<ServerResponse>(pClient => pClient.deleteMessageList(lCredentials.Token, lCredentials.UserName, pModusIdsToDelete.ToArray(), lIsBackgroundRequest));
            }
            catch (Exception ex)
            {
                LogManager.This.PostError(LogCategoryType.Synchronization, "Cannot remove message chunck on Server", ex);
                return ServerResponse.Failure;
            }
        }

        private void ComputeAddRemoveMessages()
        {
            this._serverMessages = GetQuarantineFromServer();
            if (this._serverMessages == null) return;

            // During the first sync each fetched chunk is added whole and nothing is removed
            // locally; afterwards the server keys and the map keys are compared both ways.
            if (!SettingIsFirstTimeSyncFinished)
            {
                // first sync event
                this._localAdd = this._serverMessages.Keys.ToList();
                this._localRemove = new List<String>();
            }
            else
            {
                // incremental sync
                this._localAdd = this._serverMessages.Keys.Except(QtModusIDs.Keys).ToList();
                this._localRemove = QtModusIDs.Keys.Except(this._serverMessages.Keys).ToList();
            }

            LogManager.This.PostDebug(LogCategoryType.Synchronization, $"Sync: {_localAdd.Count()} new messages, {_localRemove.Count()} messages to remove");
        }

        private String TranslateSpamTypeToHumanReadable(SpamCategoryType pSpamType)
        {
            switch (pSpamType)
            {
                case SpamCategoryType.CorruptedAttachment: return Resources.SpamCorruptedAttachment;
                case SpamCategoryType.ForbiddenAttachment: return Resources.SpamForbiddenAttachment;
                case SpamCategoryType.MimeParseError: return Resources.SpamMimeParseError;
                case SpamCategoryType.None: return Resources.SpamNone;
                case SpamCategoryType.PolicySieve: return Resources.SpamPolicySieve;
                case SpamCategoryType.QuarantineReport: return Resources.SpamQuarantineReport;
                case SpamCategoryType.PlainSpam:
                case SpamCategoryType.HighJunkMail:
                case SpamCategoryType.SpamHighestScore:
                case SpamCategoryType.SpamDynamicProfile:
                case SpamCategoryType.SpamSameSerial:
                case SpamCategoryType.SpamHighScore:
                case SpamCategoryType.SpamSameIpSerial:
                case SpamCategoryType.SpamMediumScore:
                case SpamCategoryType.SpamLowScore:
                case SpamCategoryType.SpamPolicy:
                case SpamCategoryType.SpamBadCorrelation:
                case SpamCategoryType.SpamMime:
                case SpamCategoryType.ForbiddenMimeTypeChecker:
                    return Resources.SpamPlainSpam;
                case SpamCategoryType.SpamBlacklist: return Resources.SpamSpamBlacklist;
                case SpamCategoryType.CustomRule: return Resources.SpamSpamCustom;
                case SpamCategoryType.SpamPhishing:
                case SpamCategoryType.SpamPhishingReclassified:
                case SpamCategoryType.SpamPhishingWarning: return Resources.SpamSpamPhishing;
                case SpamCategoryType.SpamSpoofedSender:
                case SpamCategoryType.SpamSpoofedRecipient:
                case SpamCategoryType.SpamSmtpVerificationError: return Resources.SpamSpoofing;
                case SpamCategoryType.SpamMaliciousUrl: return Resources.SpamMaliciousURL;
                case SpamCategoryType.ToBeCensored: return Resources.SpamToBeCensored;
                case SpamCategoryType.Virus: return Resources.SpamVirus;
                case SpamCategoryType.ExecutiveSpam: return Resources.SpamExecutiveSpam;
                default: return Resources.SpamPlainSpam;
            }
        }

        private String TranslateConfidenceLevelToHumanReadable(Int32 confidenceLevelCode)
        {
            // The code is parsed as a number string, so any integer parses; values outside the
            // cases below reach the default branch and throw.
            SpamConfidenceLevel SpamConfidenceLevel = (SpamConfidenceLevel)Enum.Parse(typeof(SpamConfidenceLevel), confidenceLevelCode.ToString());
            switch (SpamConfidenceLevel)
            {
                case SpamConfidenceLevel.NotApplicable:
                case SpamConfidenceLevel.VeryLow:
                case SpamConfidenceLevel.Low:
                    return Const.DisplayConfidenceLevelLow;
                case SpamConfidenceLevel.High:
                case SpamConfidenceLevel.VeryHigh:
                    return Const.DisplayConfidenceLevelHigh;
                default:
                    throw new ArgumentException("Unsupported confidence level", SpamConfidenceLevel.ToString());
            }
        }

        private Message CreateMessageFromQuarantineMail(QuarantineMail pMail)
        {
            // The body is the fixed resource text, not the mail content; only header fields are
            // copied from the server record.
            return new Message
            {
                Category = pMail.Category,
                From = pMail.From,
                MessageId = pMail.MessageId,
                ReceivedTime = pMail.ReceivedTime,
                Subject = pMail.Subject,
                To = pMail.To,
                Body = Resources.BodyUnsafeContent,
                ConfidenceLevel = pMail.ConfidenceLevel
            };
        }

        //Execute check on modus quarantine
        private Boolean IsSynchronizationRequired()
        {
            // Returns true when the local item count or the newest received time differs from the
            // server; a null answer counts as no work.
            var lQtInfo = this.GetQuarantineInfo();
            if (null == lQtInfo) { return false; }

            if (ClientManager.This.QtFolder.OlFolder.Items.Count != lQtInfo.MessageCount)
            {
                return true;
            }

            if (this._lastModusMailTime != lQtInfo.NewestMessageReceivedTime)
            {
                return true;
            }

            // A check that finds local and server state equal ends the first sync: the flag is set
            // and stored, and the chunk offset is reset.
            if (!SettingIsFirstTimeSyncFinished)
            {
                SettingIsFirstTimeSyncFinished = true;
                this._initSyncOffset = 0;
                ConfigurationInterop.SetSettingValue(IsFirstTimeSyncFinishedSettingPath, SettingIsFirstTimeSyncFinished, true);
            }
            return false;
        }

        private QuarantineInfo GetQuarantineInfo()
        {
            Credentials lCredentials = AuthenticationManager.This.CurrentState.Credentials;
            // Only requests made during a timer-driven incremental pass are flagged as background
            // here.
            Boolean lIsBackgroundRequest = this._synchronizerState == (Int32)SynchronizerState.SynchronizingNewItemsOnly;

            return this.sendRequest<QuarantineInfo>(pClient => pClient.getQuarantineInfo(lCredentials.Token, lCredentials.UserName, lIsBackgroundRequest));
        }

        private ReturnType sendRequest<ReturnType>(Func<IModusQuarantine, ReturnType> performRemoteCallWithClientFunc)
        {
            // A new client is made for each call; both exception handlers rethrow, so link and
            // fault errors reach the worker loop and HandleSynchronizerError.
            dQClientBase<IModusQuarantine> lDQClient = new dQClientBase<IModusQuarantine>();
            lDQClient.OnLinkException += new BratatraClientBase<IModusQuarantine>.ExceptionHandler((ex) => { throw ex; });
            lDQClient.OnFaultException += new BratatraClientBase<IModusQuarantine>.ExceptionHandler((ex) => { throw ex; });
            lDQClient.SuccessfulConnection += new NoParamDelegate(this.HandleSuccessfulConnection);
            return lDQClient.sendRequest<ReturnType>(client => performRemoteCallWithClientFunc.Invoke(client));
        }

        private Dictionary<String, QuarantineMail> GetQuarantineFromServer()
        {
            Credentials lCredentials = AuthenticationManager.This.CurrentState.Credentials;
            // After the first sync all headers are fetched at once; during it one chunk is fetched
            // per pass.
            Dictionary<String, QuarantineMail> lResponse = this.sendRequest(pClient =>
            {
                if (SettingIsFirstTimeSyncFinished)
                {
                    return pClient.getAllQuarantineHeaders(lCredentials.Token, lCredentials.UserName);
                }
                try
                {
                    var lServerQuarantine = pClient.getQuarantineHeadersByChunk(lCredentials.Token, lCredentials.UserName, this._initSyncOffset, SettingInitSyncChunkSize);
                    // The offset advances by the chunk size plus one: with 200, the requests use
                    // offsets 0, 201, 402 and so on.
                    this._initSyncOffset += SettingInitSyncChunkSize + 1;
                    return lServerQuarantine;
                }
                catch (ActionNotSupportedException ex)
                {
                    // A server without the chunked call ends the first sync here and returns all
                    // headers in one request.
                    SettingIsFirstTimeSyncFinished = true;
                    LogManager.This.PostError(LogCategoryType.Synchronization, "Synchronizer.getQuarantineHeadersByChunk failed", ex);
                    return pClient.getAllQuarantineHeaders(lCredentials.Token, lCredentials.UserName);
                }
            });
            return lResponse;
        }

        private void EmptyQuarantineExecute()
        {
            // IsDeleting stays true for the whole emptying and is cleared in the finally block
            // even if the last cleanup throws.
            ClientManager.This.QtFolder.IsDeleting = true;
            try
            {
                Dictionary<String, String> lIds = this._mapiManager.GetMessagesId();
                // Each EmptyQTChunk call takes at least one entry out of the dictionary before
                // anything in it can throw, so this loop always ends.
                while (lIds.Count > 0)
                {
                    this.EmptyQTChunk(lIds);
                }
            }
            catch (Exception ex)
            {
                LogManager.This.PostError(LogCategoryType.Synchronization, "EmptyQuarantine", ex);
            }
            try
            {
                this._mapiManager.EmptyDeletedItemsFolder();
            }
            finally
            {
                ClientManager.This.QtFolder.IsDeleting = false;
            }
        }

        private void EmptyQTChunk(Dictionary<String, String> pIds)
        {
            try
            {
                List<String> lIdsToDelete = new List<String>(EmptyChunkSize);
                for (Int32 i = 0; i < EmptyChunkSize; i++)
                {
                    // At most 100 IDs are handled per chunk; the last chunk stops when the
                    // dictionary runs out.
                    if (i >= pIds.Count) { break; }
                    // Each ID is taken out of the dictionary first, so an item that cannot be
                    // deleted does not hold up the emptying; the local item is then deleted, and the
                    // removed IDs are reported to the server in one call.
                    var lId = pIds.Keys.First();
                    var lEntryId = pIds[lId];
                    pIds.Remove(lId);
                    this._mapiManager.DeleteMessageById(lEntryId);
                    lIdsToDelete.Add(lId);
                }

                // Each chunk is reported to the server and followed by emptying the deleted-items
                // folder; the server's answer is not checked here.
                RemoveMessagesOnServer(lIdsToDelete);
                this._mapiManager.EmptyDeletedItemsFolder();
            }
            catch (Exception ex)
            {
                LogManager.This.PostError(LogCategoryType.Synchronization, "EmptyQTChunk", ex);
            }
        }

        public void Dispose()
        {
            // Set first so that the worker loop and the chunk loops stop at their next check.
            this._hasToShutdown = true;

            // The background timer stops with the manager.
            if (null != _backgroundSyncTimer)
            {
                _backgroundSyncTimer.Dispose();
            }

            if (null != _thread && _thread.ThreadState != ThreadState.Unstarted)
            {
                // The worker gets up to 1000 ms to finish its current step.
                _thread.Join(DeleteSize);
            }

            if (null != _thread && _thread.ThreadState != ThreadState.Stopped && _thread.ThreadState != ThreadState.Unstarted)
            {
                // A worker still running after the wait is aborted and then joined, so the map is
                // not changed while it is saved below.
                _thread.Abort();
                _thread.Join();
            }

            _thread = null;

            // The ID map is saved, once the worker no longer changes it, and the first sync marked
            // finished on shutdown, so the next start resumes incrementally.
            QtModusIDsTracking.Default = new QtModusIDsTracking();
            QtModusIDsTracking.Default.QtModusIDs = QtModusIDs;
            QtModusIDsTracking.Default.TrySave();
            ConfigurationInterop.SetSettingValue(IsFirstTimeSyncFinishedSettingPath,true,true);

            ((IDisposable)_mapiManager).Dispose();
        }
    }
}
