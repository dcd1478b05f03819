/*
 * Uploads a local file to the REST server in fixed-size chunks. An InitializeTransfer call sends
 * the upload settings and returns an ID, then each chunk is posted to TransferBytes with its
 * packet number, and the last chunk's reply supplies the download link. TransferFile runs this on
 * the calling thread, while TransferFileAsynchronously runs the same doTransferFile on a pool
 * thread and reports progress and completion through an AsyncOperation. The user-state dictionary
 * is shared by both threads: an entry marks a live transfer, and removing it is how cancellation
 * reaches the chunk loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using AsyncBridge;
using Newtonsoft.Json;
using ZetaLongPaths;
using ZetaLongPaths.Native;
using VelneLio.ApplicationResources;
using VelneLio.ClientLib.Properties;
using VelneLio.SharedClientRuntime;
using VelneLio.SharedClientRuntime.UploadModels;

namespace VelneLio.ClientLib.Implementations {
    public sealed class VelneLioRestClientFast : VelneLioClientBase {
        #region Private fields
        /// <summary>
        /// Signature of transferWorker, so that it can be started on a pool thread through
        /// BeginInvoke.
        /// </summary>
        private delegate void WorkerEventHandler(VelneLioInformation information, AsyncOperation asyncOperation);

        /// <summary>
        /// Posted through AsyncOperation so the completed and progress events run on the context
        /// captured when the operation was created; initializeDelegates sets both in the
        /// constructor.
        /// </summary>
        private SendOrPostCallback _onCompletedDelegate;
        private SendOrPostCallback _onProgressChangedDelegate;

        // ReSharper disable once InconsistentNaming
        private const int MaxRetriesPerChunckCount = 4;
        // ReSharper disable once InconsistentNaming
        private const int MaxTotalRetriesCount = 40;
        // ReSharper disable once InconsistentNaming
        private static readonly TimeSpan RetryChunkErrorPauseTime = new TimeSpan(0, 0, 5);

        /// <summary>
        /// Counts chunk failures of a transfer; each transfer starts it at zero, so once it passes
        /// MaxTotalRetriesCount every later failure of that transfer is rethrown at once.
        /// </summary>
        private int _totalRetryCount;
        #endregion

        public override VelneLioResult TransferFile(VelneLioInformation information) {
            // A null AsyncOperation makes doTransferFile raise progress events directly on this
            // thread and skip the cancellation checks.
            return doTransferFile(information, null);
        }

        public VelneLioRestClientFast() {
            initializeDelegates();
        }

        public override void TransferFileAsynchronously(VelneLioInformation information) {
            // A fresh Guid as the user state is always unique, so this overload never hits the
            // duplicate-state check.
            TransferFileAsynchronously(information, Guid.NewGuid());
        }

        /// <summary>
        /// Maps each user state to its AsyncOperation. A present entry means the transfer is still
        /// live, and a missing entry reads as canceled.
        /// </summary>
        private readonly HybridDictionary _userStateToLifetime = new HybridDictionary();
        public override void TransferFileAsynchronously(VelneLioInformation information, object userState) {
            // Captures the caller's synchronization context, so later posts go back to it.
            var asyncOp = AsyncOperationManager.CreateOperation(userState);

            // Multiple threads will access the task dictionary, must be protected with a lock.
            lock (_userStateToLifetime.SyncRoot) {
                // A user state already in use throws before any work starts, because cancellation
                // and completion look transfers up by this key.
                if (_userStateToLifetime.Contains(userState)) {
                    throw new ArgumentException(AppResInformation.ReplacePlaceholders(Resources.Str_VelneLioClient_TransferFileAsync_UserStateMustBeUnique), "userState");
                }
                _userStateToLifetime[userState] = asyncOp;
            }

            WorkerEventHandler workerDelegate = transferWorker;
            // Starts transferWorker on a thread-pool thread and returns at once; transferWorker
            // catches its own errors, so the outcome reaches the caller only through the completed
            // event.
            workerDelegate.BeginInvoke(information, asyncOp, null, null);
        }

        /// <summary>
        /// Cancels by deleting the user state's entry, and the running transfer notices before its
        /// next chunk through taskCanceled. An unknown user state reads as null and changes
        /// nothing.
        /// </summary>
        public override void CancelAsynchronous(object userState) {
            object thisLock = _userStateToLifetime.SyncRoot;
            AsyncOperation asyncOp;
            lock (thisLock) {
                asyncOp = _userStateToLifetime[userState] as AsyncOperation;
            }
            if (asyncOp != null) {
                lock (thisLock) {
                    _userStateToLifetime.Remove(userState);
                }
            }
        }

        public override bool IsRest {
            get {
                return true;
            }
        }

        /// <summary>
        /// Builds one client per transfer with an optional proxy that uses the proxy's own
        /// credentials and a lower-cased base address. Authentication is Basic, from ApiKey and
        /// ApiSecret joined by a colon and Base64-encoded. BSON is the only accepted media type.
        /// </summary>
        private static HttpClient getClient(VelneLioInformation information) {
            var httpHandler = new HttpClientHandler();

            if (information.Proxy != null) {
                httpHandler.Proxy = information.Proxy;
                httpHandler.Credentials = information.Proxy.Credentials;
                httpHandler.UseProxy = true;
            }

            var byteArray = Encoding.ASCII.GetBytes(information.ApiKey + ":" + information.ApiSecret);

            var client = new HttpClient(httpHandler) {
                BaseAddress = new Uri(information.ServerRestBaseUri.ToLowerInvariant()),
                DefaultRequestHeaders = {
                    Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray))
                }
            };
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/bson"));

            return client;
        }

        /// <summary>
        /// Sends the settings, then reads the file chunk by chunk and posts each chunk through
        /// safeTransferBytes until the file is exhausted. A server reply may name a different
        /// packet, in which case the file position and the packet counter jump there. With
        /// asyncOperation set, progress is posted through it and cancellation is checked before
        /// each chunk.
        /// </summary>
        private VelneLioResult doTransferFile(VelneLioInformation information, AsyncOperation asyncOperation) {
            // A missing base URI fails before any network or file access.
            if (string.IsNullOrEmpty(information.ServerRestBaseUri)) {
                throw new ArgumentOutOfRangeException("ServerRestBaseUri", information.ServerRestBaseUri, null);
            }
            _totalRetryCount = 0;
            using (var httpClient = getClient(information)) {
                var formatter = new BsonMediaTypeFormatter();
                // When there is no entry assembly, this library's own assembly is used instead; it
                // supplies the version number and last-write time sent to the server.
                var executable = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                var executableLocation = executable.Location;
                // The reserved double-underscore keys carry the file count, the password mode as
                // its integer value and the BCC flag, all in invariant culture. The caller's
                // custom values follow in their own order.
                var uploadValues = new List<UploadValue> {
                    new UploadValue { Key = "__originalFileCount", Value = information.OriginalFileCount.ToString(CultureInfo.InvariantCulture) },
                    new UploadValue { Key = "__passwordMode", Value = ((int)information.PasswordMode).ToString(CultureInfo.InvariantCulture) },
                    new UploadValue { Key = "__sendEMailsBcc", Value = information.SendMailsToReceiversAsBcc.ToString(CultureInfo.InvariantCulture) }
                };
                if (information.CustomValues != null && information.CustomValues.Length > 0) {
                    foreach (var cv in information.CustomValues) {
                        uploadValues.Add(new UploadValue { Key = cv.Key, Value = cv.Value });
                    }
                }
                // So to start off we should submit our stuff 
                var uploadTransferConfiguration = new UploadTransferConfiguration {
                    UserUniqueID = information.UserUniqueID,
                    TotalFileSizeBytes = FileLengthHelper.GetFileSize(information.ClientFilePath),
                    ClientVersionDate = File.GetLastWriteTime(executableLocation),
                    ClientVersionNumber = executable.GetName().Version.ToString(),
                    AdditionalRemarks = information.AdditionalRemarks,
                    EMailBody = information.EMailBody,
                    EMailSubject = information.EMailSubject,
                    Language = information.Culture.Name.Substring(0, 2),
                    EMailReceiverAddresses = information.EMailReceiverAddresses,
                    FileName = string.IsNullOrEmpty(information.SuggestedFileName) ? ZlpPathHelper.GetFileNameFromFilePath(information.ClientFilePath) : information.SuggestedFileName,
                    IsPasswordProtected = information.IsPasswordProtected,
                    Password = information.Password,
                    DoesExpire = information.DoesExpire,
                    ExpirationDate = information.ExpirationDate,
                    TotalNumberOfPackets = Convert.ToInt32(FileLengthHelper.GetFileSize(information.ClientFilePath) / information.ChunkSizeBytes),
                    DoesExpireAfterDownloads = information.DoesExpireAfterDownloads,
                    DoesExpireAfterNumberOfDownloads = information.DoesExpireAfterNumberOfDownloads,
                    ReceiverLanguageCode = information.ReceiverLanguageCode,
                    NotifyUponDownload = information.NotifyUponDownload,
                    UploadValues = uploadValues.ToArray(),
                    AlternativeEMailSenderFromName = information.AlternativeEMailSenderFromName,
                    AlternativeEMailSenderFromAddress = information.AlternativeEMailSenderFromAddress,
                    AlternativeEMailSenderReplyToName = information.AlternativeEMailSenderReplyToName,
                    AlternativeEMailSenderReplyToAddress = information.AlternativeEMailSenderReplyToAddress
                };
                // The integer division above truncates, so a partial final chunk adds one packet.
                // For example, a 10,500-byte file with 4,096-byte chunks gives 10,500 / 4,096 = 2
                // with remainder 2,212, so 3 packets. Language takes the first two letters of the
                // culture name, so de-DE sends de.
                if (Convert.ToUInt64(FileLengthHelper.GetFileSize(information.ClientFilePath)) % Convert.ToUInt64(information.ChunkSizeBytes) > 0) {
                    uploadTransferConfiguration.TotalNumberOfPackets++;
                }
                DoLog($"About to transfer file '{ZlpPathHelper.GetFileNameFromFilePath(information.ClientFilePath)}' with size = {StringHelper.FormatFileSize(FileLengthHelper.GetFileSize(information.ClientFilePath))}, total number of packets = {uploadTransferConfiguration.TotalNumberOfPackets}.");
                // The path is relative to the client's base address and is lower-cased like it.
                var apiTransferStartUrl = ("api/" + ApiVersion + "/upload/InitializeTransfer").ToLowerInvariant();
                HttpResponseMessage response = null;
                string responseBody = null;
                // Blocks until the POST finishes; the callback copies the response out of the
                // task.
                using (var wait = AsyncHelper.Wait) {
                    wait.Run(httpClient.PostAsync(apiTransferStartUrl, uploadTransferConfiguration, formatter), x => { response = x; });
                }
                // A non-success status throws here with the response details, before the body is
                // parsed.
                checkHandleResponse(response);
                using (var wait = AsyncHelper.Wait) {
                    wait.Run(response?.Content.ReadAsStringAsync(), x => { responseBody = x; });
                }
                // The reply's UniqueID identifies this upload on every TransferBytes call and
                // in the returned result.
                var uploadTransferConfigurationResult = JsonConvert.DeserializeObject<UploadTransferConfigurationResult>(responseBody);
                var result = new VelneLioResult();
                // Ok, so lets assume the guid we get is all golden, let's go on and get our file data transfered
                using (var fs = new FileStream(ZlpIOHelper.CreateFileHandle(information.ClientFilePath, CreationDisposition.OpenExisting, ZetaLongPaths.Native.FileAccess.GenericRead, ZetaLongPaths.Native.FileShare.Read, false), System.IO.FileAccess.Read)) {
                    // One buffer sized to ChunkSizeBytes is reused for every chunk.
                    var buffer = new byte[information.ChunkSizeBytes];
                    var iteration = 0;
                    var transferBytesInformationResult = default(UploadTransferBytesInformationResult);
                    int byteCount;
                    // The loop ends when Read returns 0 at end of file, or on
                    // cancellation.
                    while ((byteCount = fs.Read(buffer, 0, buffer.Length)) > 0) {
                        if (asyncOperation != null && taskCanceled(asyncOperation.UserSuppliedState)) {
                            result.Result = VelneLioResult.TransferResult.UserCanceled;
                            break;
                        }
                        if (asyncOperation == null) {
                            // The percentage is computed before sending: with 3 packets
                            // the first chunk reports (0 + 1) / 3 * 100 = 33, and the last
                            // reports 100.
                            var eventArgs = new TransferFileProgressChangedEventArgs((int)(((double)(iteration + 1) / uploadTransferConfiguration.TotalNumberOfPackets) * 100), null);
                            OnTransferFileProgressChanged(eventArgs);
                        }
                        else {
                            var eventArgs = new TransferFileProgressChangedEventArgs((int)(((double)(iteration + 1) / uploadTransferConfiguration.TotalNumberOfPackets) * 100), asyncOperation.UserSuppliedState);
                            // Posted to the captured context rather than raised here, so
                            // handlers run there instead of on this pool thread.
                            asyncOperation.Post(_onProgressChangedDelegate, eventArgs);
                        }
                        // We should be good to go and get our data transfered
                        var buf = byteCount >= buffer.Length ? buffer : new List<byte>(buffer).GetRange(0, byteCount).ToArray();
                        transferBytesInformationResult = safeTransferBytes(httpClient, uploadTransferConfigurationResult.UniqueID, buf, uploadTransferConfiguration.UserUniqueID, iteration, uploadTransferConfiguration.TotalNumberOfPackets, formatter);
                        // A non-negative WantPacketNumber realigns the loop. With
                        // WantPacketNumber 1 the counter becomes 0, the file seeks to 1 *
                        // ChunkSizeBytes, and the increment below makes the next read
                        // packet 1.
                        if (transferBytesInformationResult.WantPacketNumber >= 0) {
                            // Seems we need to realign, with which packet we need to continue first...
                            iteration = transferBytesInformationResult.WantPacketNumber - 1;
                            // Need to go on with the position in the file we actually want...
                            fs.Seek((long)transferBytesInformationResult.WantPacketNumber * information.ChunkSizeBytes, SeekOrigin.Begin);
                        }
                        if (asyncOperation != null) {
                            // Yields the rest of the time slice on the background thread
                            // between chunks.
                            Thread.Sleep(0);
                        }
                        ++iteration;
                    }
                    // Only the last chunk's reply is kept, and it supplies the link. An
                    // empty file never enters the loop, which leaves that reply null, so
                    // no link is set.
                    if (string.IsNullOrEmpty(transferBytesInformationResult?.DownloadUrl)) {
                        result.DownloadUrl = null;
                    }
                    else {
                        result.DownloadUrl = transferBytesInformationResult.DownloadUrl;
                        result.UploadUniqueID = uploadTransferConfigurationResult.UniqueID;
                        result.DownloadUrlValidUntil = transferBytesInformationResult.DownloadUrlExpirationDate;
                    }
                }
                if (result.Result != VelneLioResult.TransferResult.UserCanceled) {
                    result.Result = VelneLioResult.TransferResult.SuccessfullyUploaded;
                }
                return result;
            }
        }

        /// <summary>
        /// Throws for any non-success status, with the status line and the body decoded as UTF-8
        /// with trailing null characters trimmed. If reading the body fails, the message becomes
        /// the reason phrase plus the read error. The request URL, method, request, response and
        /// request headers go into the exception's Data.
        /// </summary>
        private static void checkHandleResponse(HttpResponseMessage response) {
            if (!response.IsSuccessStatusCode) {
                // Get the response body. We really want to know what the hell is going on :(
                var resultString = response.ToString();
                try {
                    var resMsg = default(byte[]);
                    using (var wait = AsyncHelper.Wait) {
                        wait.Run(response.Content.ReadAsByteArrayAsync(), x => { resMsg = x; });
                    }
                    resultString += Environment.NewLine + Environment.NewLine + Encoding.UTF8.GetString(resMsg).Trim('\0');
                }
                catch (Exception ex) {
                    resultString = response.ReasonPhrase + ex.Message;
                }
                // Clears the Authorization header on the request message before its text and
                // headers are copied into the exception.
                response.RequestMessage.Headers.Authorization = null;
                throw new Exception(resultString) {
                    Data =
                    {
                        { "Request URL", response.RequestMessage.RequestUri.ToString() },
                        { "Request", response.RequestMessage.ToString() },
                        { "Response", response.ToString() },
                        { "HTTP Method", response.RequestMessage.Method.Method },
                        { "Request headers", JsonConvert.SerializeObject(response.RequestMessage.Headers) }
                    }
                };
            }
        }

        /// <summary>
        /// Posts one chunk and returns the server's reply, logging whether the server asked for
        /// another packet. Only WebException and HttpRequestException are retried, after a
        /// five-second pause; any other exception leaves at once. The total retry counter stops
        /// further retries once it exceeds MaxTotalRetriesCount.
        /// </summary>
        private UploadTransferBytesInformationResult safeTransferBytes(HttpClient httpClient, string token, byte[] bytesToTransfer,
            string userUniqueID, int currentPacketNumber, int totalNumberOfPackets, MediaTypeFormatter formatter) {
            var currentRetryCountForChunk = 0;
            while (true) {
                try {
                    // Rebuilt on each attempt from the same bytes, so a retry resends the
                    // identical chunk under the same packet number.
                    var transferBytesInformation = new UploadTransferBytesInformation {
                        UserUniqueID = userUniqueID,
                        UniqueID = token,
                        Bytes = bytesToTransfer,
                        PacketNumber = currentPacketNumber
                    };
                    DoLog($"About to transfer chunk with {bytesToTransfer.Length} bytes, packet number {currentPacketNumber} of {totalNumberOfPackets}.");
                    var apiTransferBytesUrl = ("api/" + ApiVersion + "/upload/TransferBytes").ToLowerInvariant();
                    var response = default(HttpResponseMessage);
                    var responseBody = default(string);
                    using (var wait = AsyncHelper.Wait) {
                        wait.Run(httpClient.PostAsync(apiTransferBytesUrl, transferBytesInformation, formatter), x => { response = x; });
                    }
                    checkHandleResponse(response);
                    using (var wait = AsyncHelper.Wait) {
                        wait.Run(response?.Content.ReadAsStringAsync(), x => { responseBody = x; });
                    }
                    var result = JsonConvert.DeserializeObject<UploadTransferBytesInformationResult>(responseBody);
                    if (result.WantPacketNumber >= 0) {
                        DoLog($"Transfered chunk with {bytesToTransfer.Length} bytes, packet number {currentPacketNumber} of {totalNumberOfPackets}, but wanted packet number {result.WantPacketNumber}.");
                    }
                    else {
                        DoLog($"Successfully transfered chunk with {bytesToTransfer.Length} bytes, packet number {currentPacketNumber} of {totalNumberOfPackets}.");
                    }

                    return result;
                }
                catch (Exception ex) when (ex is System.Net.WebException || ex is HttpRequestException) {
                    DoLog(ex, $"Caught {ex.GetType().Name} during transfer chunk with {bytesToTransfer.Length} bytes, packet number {currentPacketNumber} of {totalNumberOfPackets}.");

                    ++currentRetryCountForChunk;
                    Interlocked.Increment(ref _totalRetryCount);

                    // Checked after incrementing: failures 1 to 4 retry, and failure 5 gives 5 > 4
                    // and rethrows with the original stack.
                    if (currentRetryCountForChunk > MaxRetriesPerChunckCount) {
                        DoLog($"More than the allowed number of errors " +
                              $"per chunk occurred ({MaxRetriesPerChunckCount}). Forwarding exception.");
                        throw;
                    }
                    if (_totalRetryCount > MaxTotalRetriesCount) {
                        DoLog($"More than the allowed number of total errors " +
                              $"occurred ({MaxTotalRetriesCount}). Forwarding exception.");
                        throw;
                    }
                    DoLog($"Sleeping for {RetryChunkErrorPauseTime} before retrying again to upload chunk.");
                    Thread.Sleep(RetryChunkErrorPauseTime);
                }
            }
        }

        /// <summary>
        /// Returns VelneLioRestClient.ApiVersion, which forms the version segment of each request
        /// path here.
        /// </summary>
        public static string ApiVersion {
            get {
                return VelneLioRestClient.ApiVersion;
            }
        }

        public static string ApiKey {
            get {
                return "YOUR-API-KEY";
            }
        }

        /// <summary>
        /// Called from the constructor, so the posted callbacks exist before any asynchronous
        /// transfer starts.
        /// </summary>
        private void initializeDelegates() {
            _onCompletedDelegate = transferCompleted;
            _onProgressChangedDelegate = reportProgress;
        }

        private void transferCompleted(object operationState) {
            var e = operationState as TransferFileCompletedEventArgs;
            OnTransferFileCompleted(e);
        }

        private void reportProgress(object state) {
            var e = state as TransferFileProgressChangedEventArgs;
            OnTransferFileProgressChanged(e);
        }

        // This method is executed on the background thread and raises the 
        // TransferFileCompleted event. 
        private void completionMethod(VelneLioResult result, Exception exception, bool canceled, AsyncOperation asyncOperation) {
            // On cancellation, CancelAsynchronous has already removed the entry. Only finished or
            // failed transfers remove it here, which frees the user state for reuse.
            if (!canceled) {
                lock (_userStateToLifetime.SyncRoot) {
                    _userStateToLifetime.Remove(asyncOperation.UserSuppliedState);
                }
            }

            var completedArgs = new TransferFileCompletedEventArgs(result, exception, canceled, asyncOperation.UserSuppliedState);
            // PostOperationCompleted raises the event on the captured context and ends the
            // AsyncOperation, so it must be the last use of it.
            asyncOperation.PostOperationCompleted(_onCompletedDelegate, completedArgs);
        }

        /// <summary>
        /// The dictionary yields null for both a removed and a never-added user state, so both read
        /// as canceled.
        /// </summary>
        private bool taskCanceled(object userState) {
            bool cancelled;
            lock (_userStateToLifetime.SyncRoot) {
                cancelled = (_userStateToLifetime[userState] == null);
            }
            return cancelled;
        }

        /// <summary>
        /// Runs on the pool thread and skips the transfer if it was canceled before starting. Any
        /// exception becomes the completed event's error. Cancellation is checked again afterwards,
        /// so a cancel during the transfer is reported as canceled.
        /// </summary>
        private void transferWorker(VelneLioInformation information, AsyncOperation asyncOperation) {
            // Just to be save...
            VelneLioResult result = null;
            Exception exception = null;
            if (!taskCanceled(asyncOperation.UserSuppliedState)) {
                try {
                    result = doTransferFile(information, asyncOperation);
                }
                catch (Exception ex) {
                    exception = ex;
                }
            }
            completionMethod(result, exception, taskCanceled(asyncOperation.UserSuppliedState), asyncOperation);
        }
    }
}
