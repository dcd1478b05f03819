/*
 * Uploads one local file to the file-sharing SOAP service, either synchronously or on a
 * thread-pool worker that posts progress and completion back through an AsyncOperation.
 * doTransferFile does the work for both paths. It announces the upload with InitializeTransfer4,
 * then reads the file chunk by chunk and hands each chunk to safeTransferBytes, which retries
 * after a WebException with a pause. The server may ask for a different packet, in which case the
 * file stream seeks to that packet. Asynchronous runs are tracked in a dictionary keyed by user
 * state: removing an entry cancels a run, and completionMethod removes the entry when a run ends.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using VelneLio.ClientLib.Properties;
using VelneLio.ClientLib.VelneLioWindowsClientCommunication;
using System.Reflection;
using VelneLio.ApplicationResources;
using System.ComponentModel;
using ZetaLongPaths;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using VelneLio.CommonRuntime;
using ZetaLongPaths.Native;
using UploadValue = VelneLio.SharedClientRuntime.UploadModels.UploadValue;
using WindowsClientTransferBytesInformation = VelneLio.SharedClientRuntime.UploadModels.UploadTransferBytesInformation;
using WindowsClientTransferConfiguration4 = VelneLio.SharedClientRuntime.UploadModels.UploadTransferConfiguration;
using WindowsClientTransferResult2 = VelneLio.SharedClientRuntime.UploadModels.UploadTransferBytesInformationResult;

namespace VelneLio.ClientLib.Implementations
{
    public sealed class VelneLioSoapClient : VelneLioClientBase
    {
        /// <summary>
        /// Set once in the constructor and passed to AsyncOperation.Post, so progress and
        /// completion events are raised on the context that was current when
        /// TransferFileAsynchronously was called.
        /// </summary>
        private SendOrPostCallback _onCompletedDelegate;
        private SendOrPostCallback _onProgressChangedDelegate;
        /// <summary>
        /// Per chunk, the first four WebExceptions are retried and the fifth is rethrown.
        /// </summary>
        private const int MaxRetriesPerChunckCount = 4;
        /// <summary>
        /// Counts failures across all chunks of a transfer. Each transfer starts _totalRetryCount
        /// at zero, and the 41st failure in total is rethrown.
        /// </summary>
        private const int MaxTotalRetriesCount = 40;
        private int _totalRetryCount;

        /// <summary>
        /// Five-second wait between a failed chunk and its retry; the sleeping thread is blocked
        /// for that time.
        /// </summary>
        private static readonly TimeSpan RetryChunkErrorPauseTime = new TimeSpan(0, 0, 5);

        /// <summary>
        /// Runs on the caller's thread with no AsyncOperation, so progress events are raised
        /// directly and exceptions reach the caller.
        /// </summary>
        public override VelneLioResult TransferFile(VelneLioInformation information)
        {
            return doTransferFile(information, null);
        }

        /// <summary>
        /// Maps each running asynchronous transfer's user state to its AsyncOperation, and
        /// taskCanceled treats a missing entry as cancelled. It is always accessed under SyncRoot
        /// because the worker thread and callers use it concurrently.
        /// </summary>
        private readonly HybridDictionary _userStateToLifetime = new HybridDictionary();

        public VelneLioSoapClient()
        {
            initializeDelegates();
        }

        public override void TransferFileAsynchronously(VelneLioInformation information)
        {
            // A fresh Guid as user state is always unique, so this overload never hits the
            // duplicate check.
            TransferFileAsynchronously(information, Guid.NewGuid());
        }

        public override void TransferFileAsynchronously(VelneLioInformation information, object userState)
        {
            // CreateOperation captures the current synchronization context, which later receives
            // the progress and completion posts.
            AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(userState);

            lock (_userStateToLifetime.SyncRoot)
            {
                // Two running transfers with the same user state would share one entry, so a
                // duplicate is rejected; the check and the insert happen under the same lock.
                if (_userStateToLifetime.Contains(userState))
                {
                    throw new ArgumentException(AppResInformation.ReplacePlaceholders(Resources.Str_VelneLioClient_TransferFileAsync_UserStateMustBeUnique), "userState");
                }

                _userStateToLifetime[userState] = asyncOp;
            }

            // BeginInvoke runs transferWorker on a thread-pool thread; no callback is passed, so
            // the outcome is reported only through completionMethod.
            var workerDelegate = new WorkerEventHandler(transferWorker);
            workerDelegate.BeginInvoke(information, asyncOp, null, null);
        }

        public override void CancelAsynchronous(object userState)
        {
            lock (_userStateToLifetime.SyncRoot)
            {
                // Removing the entry is the whole cancel signal, and the worker notices it before
                // its next chunk. For an unknown user state the indexer yields null and nothing
                // happens.
                if (_userStateToLifetime[userState] is AsyncOperation)
                {
                    _userStateToLifetime.Remove(userState);
                }
            }
        }

        public override bool IsRest { get { return false; } }

        /// <summary>
        /// With asyncOperation null, progress is raised directly; otherwise progress is posted and
        /// cancellation is checked before each chunk.
        /// </summary>
        private VelneLioResult doTransferFile(VelneLioInformation information, AsyncOperation asyncOperation)
        {
            _totalRetryCount = 0;
            var service = new WindowsClientCommunicationService();
            // Without a URI or proxy, the service object keeps its own URL and proxy settings.
            if (information.ServerWebServiceUri != null)
            {
                service.Url = information.ServerWebServiceUri.ToString();
            }

            if (information.Proxy != null)
            {
                service.Proxy = information.Proxy;
                service.Credentials = information.Proxy.Credentials;
            }

            // GetEntryAssembly is null when there is no managed entry point, such as a call from
            // unmanaged code, so the executing assembly is used instead. Its file's last write
            // time and its version number are sent as client version information.
            var executingAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var assemblyLocation = executingAssembly.Location;

            // Three reserved keys formatted with the invariant culture, so the boolean becomes
            // "True" or "False". Custom values follow, appended as given without a duplicate
            // check.
            var uploadValues = new List<UploadValue> {
                new UploadValue { Key = "__originalFileCount", Value = information.OriginalFileCount.ToString(CultureInfo.InvariantCulture) },
                new UploadValue { Key = "__passwordMode", Value = ((int)information.PasswordMode).ToString(CultureInfo.InvariantCulture) },
                new UploadValue { Key = "__sendEMailsBcc", Value = information.SendMailsToReceiversAsBcc.ToString(CultureInfo.InvariantCulture) }
                };

            if (information.CustomValues != null && information.CustomValues.Length > 0)
            {
                foreach (CustomValue currentValue in information.CustomValues)
                {
                    uploadValues.Add(new UploadValue { Key = currentValue.Key, Value = currentValue.Value });
                }
            }

            // TotalNumberOfPackets here counts only full chunks; the remainder check below adds
            // one for a partial last chunk. Language takes the first two characters of the culture
            // name, so "de-CH" gives "de", and a culture whose name is shorter, such as the
            // invariant culture, makes Substring throw.
            var info = new WindowsClientTransferConfiguration4
            {
                UserUniqueID = information.UserUniqueID,
                TotalFileSizeBytes = FileLengthHelper.GetFileSize(information.ClientFilePath),
                ClientVersionDate = File.GetLastWriteTime(assemblyLocation),
                ClientVersionNumber = executingAssembly.GetName().Version.ToString(),
                AdditionalRemarks = information.AdditionalRemarks,
                EMailBody = information.EMailBody,
                EMailSubject = information.EMailSubject,
                Language = information.Culture.Name.Substring(0, 2),
                EMailReceiverAddresses = information.EMailReceiverAddresses,
                FileName = (string.IsNullOrEmpty(information.SuggestedFileName) ? ZlpPathHelper.GetFileNameFromFilePath(information.ClientFilePath) : information.SuggestedFileName),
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

            // Rounds the packet count up: a 10,500,000-byte file with 1,000,000-byte chunks has 10
            // full chunks and a remainder of 500,000, giving 11 packets. An empty file gives 0
            // packets, the read loop never runs and finalResult stays null.
            if ((Convert.ToUInt64(FileLengthHelper.GetFileSize(information.ClientFilePath)) % Convert.ToUInt64(information.ChunkSizeBytes)) > 0)
            {
                info.TotalNumberOfPackets++;
            }
            DoLog(string.Format("About to transfer file '{0}' with size = {1}, total number of packets = {2}.", ZlpPathHelper.GetFileNameFromFilePath(information.ClientFilePath), StringHelper.FormatFileSize(FileLengthHelper.GetFileSize(information.ClientFilePath)), info.TotalNumberOfPackets));

            // The returned UniqueID is the token sent with every chunk and is returned to the
            // caller as UploadUniqueID.
            var initializeResult = service.InitializeTransfer4(info);

            // Begin
            var result = new VelneLioResult();
            // The handle comes from ZlpIOHelper so that long paths open; it is read-only and lets
            // other processes read the file meanwhile.
            using (var fileStream = new FileStream(
                ZlpIOHelper.CreateFileHandle(
                    information.ClientFilePath,
                    CreationDisposition.OpenExisting,
                    ZetaLongPaths.Native.FileAccess.GenericRead,
                    ZetaLongPaths.Native.FileShare.Read,
                    false), System.IO.FileAccess.Read))
            {
                // One buffer is reused for all full chunks; this works because each chunk is sent
                // synchronously before the next Read overwrites it.
                var buffer = new byte[information.ChunkSizeBytes];
                WindowsClientTransferResult2 finalResult = null;
                var curPacketIndex = 0;
                int bytesRead;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Only asynchronous runs can be cancelled, and the check happens before each
                    // chunk, so a chunk already being sent finishes first.
                    if (asyncOperation != null && taskCanceled(asyncOperation.UserSuppliedState))
                    {
                        result.Result = VelneLioResult.TransferResult.UserCanceled;
                        break;
                    }

                    // Progress is reported before the chunk is sent, as (index + 1) / total * 100
                    // truncated: packet 0 of 11 gives 9 and packet 10 of 11 gives 100. After the
                    // server asks for an earlier packet, the percentage drops back.
                    if (asyncOperation == null)
                    {
                        // ReSharper disable PossibleLossOfFraction
                        var progressChangedEventArgs = new TransferFileProgressChangedEventArgs((int)(((curPacketIndex + 1) / (double)info.TotalNumberOfPackets) * 100), null);
                        // ReSharper restore PossibleLossOfFraction
                        OnTransferFileProgressChanged(progressChangedEventArgs);
                    }
                    else
                    {
                        // ReSharper disable PossibleLossOfFraction
                        var progressChangedEventArgs = new TransferFileProgressChangedEventArgs((int)(((curPacketIndex + 1) / (double)info.TotalNumberOfPackets) * 100), asyncOperation.UserSuppliedState);
                        // ReSharper restore PossibleLossOfFraction
                        asyncOperation.Post(_onProgressChangedDelegate, progressChangedEventArgs);
                    }

                    byte[] bytesToTransfer = null;
                    if (bytesRead == buffer.Length)
                    {
                        bytesToTransfer = buffer;
                    }
                    else
                    {
                        // A short last chunk is copied into an array of exactly bytesRead bytes,
                        // so the stale tail left in the buffer by the previous chunk is not sent.
                        var bufferList = new List<byte>(buffer);
                        bytesToTransfer = bufferList.GetRange(0, bytesRead).ToArray();
                    }

                    var transferBytesResult = safeTransferBytes(service, initializeResult.UniqueID, bytesToTransfer, info.UserUniqueID, curPacketIndex, info.TotalNumberOfPackets);
                    finalResult = transferBytesResult;
                    // A non-negative WantPacketNumber means the server wants that packet next. The
                    // index is set one lower because the loop increments it at the end, and the
                    // stream seeks to that packet's offset. With 1,000,000-byte chunks and
                    // WantPacketNumber 3, the seek goes to byte 3,000,000 and the next chunk is
                    // sent as packet 3. The cast to long stops offsets past 2 GB from overflowing.
                    if (transferBytesResult.WantPacketNumber >= 0)
                    {
                        curPacketIndex = transferBytesResult.WantPacketNumber - 1;
                        fileStream.Seek((long)transferBytesResult.WantPacketNumber * information.ChunkSizeBytes, SeekOrigin.Begin);
                    }

                    if (asyncOperation != null)
                    {
                        // Yields the rest of the worker's time slice between chunks.
                        Thread.Sleep(0);
                    }

                    curPacketIndex++;
                }

                // finalResult is the server's reply to the last chunk sent. The download link is
                // copied only when that reply carries one, and the null-conditional covers the
                // case where no chunk was sent.
                if (!string.IsNullOrEmpty(finalResult?.DownloadUrl))
                {
                    result.DownloadUrl = finalResult.DownloadUrl;
                    result.UploadUniqueID = initializeResult.UniqueID;
                    result.DownloadUrlValidUntil = finalResult.DownloadUrlExpirationDate;
                }
            }

            if (result.Result != VelneLioResult.TransferResult.UserCanceled)
            {
                result.Result = VelneLioResult.TransferResult.SuccessfullyUploaded;
            }
            return result;
        }

        /// <summary>
        /// Tries to transfer bytes. If an exception occurs due to connection issues (e.g. the server is
        /// currently rebooting), the might retry to send the bytes again.
        /// </summary>
        /// <param name="ws">
        /// Webservice object (which is reused from call to call).
        /// </param>
        /// <param name="token">
        /// Token which indicates this transfer.
        /// </param>
        /// <param name="bytesToTransfer">
        /// Bytes which should be transferred.
        /// </param>
        /// <param name="userUniqueID">
        /// Unique user ID, which may be used to judge transferred bytes
        /// (e.g. to group the bytes).
        /// </param>
        /// <param name="currentPacketNumber">
        /// Index of packet which is transferred now.
        /// </param>
        /// <param name="totalNumberOfPackets">
        /// Total number of packets which are about to transferred.
        /// </param>
        /// <returns>
        /// Returns result, which may request the packet which should be sent now.
        /// </returns>
        private WindowsClientTransferResult2 safeTransferBytes(WindowsClientCommunicationService ws,
            string token, byte[] bytesToTransfer, string userUniqueID, int currentPacketNumber, int totalNumberOfPackets)
        {
            // Counts failures of this chunk only, while _totalRetryCount counts them across
            // chunks.
            var retryCount = 0;
            while (true)
            {
                try
                {
                    // Each attempt resends the same bytes with the same packet number.
                    var transferBytesArguments = new WindowsClientTransferBytesInformation
                    {
                        UserUniqueID = userUniqueID,
                        UniqueID = token,
                        Bytes = bytesToTransfer,
                        PacketNumber = currentPacketNumber
                    };
                    DoLog(string.Format("About to transfer chunk with {0} bytes, packet number {1} of {2}.", bytesToTransfer.Length, currentPacketNumber, totalNumberOfPackets));
                    var transferBytesResult = ws.TransferBytes2(transferBytesArguments);
                    if (transferBytesResult.WantPacketNumber >= 0)
                    {
                        DoLog(string.Format("Transfered chunk with {0} bytes, packet number {1} of {2}, but wanted packet number {3}.",
                            bytesToTransfer.Length, currentPacketNumber, totalNumberOfPackets, transferBytesResult.WantPacketNumber));
                    }
                    else
                    {
                        DoLog(string.Format("Successfully transfered chunk with {0} bytes, packet number {1} of {2}.", bytesToTransfer.Length, currentPacketNumber, totalNumberOfPackets));
                    }

                    return transferBytesResult;
                }
                catch (System.Net.WebException exception)
                {
                    // Only WebException is retried; any other exception leaves this method at once
                    // and ends the transfer.
                    DoLog(exception, string.Format("Caught WebException during transfer chunk with {0} bytes, packet number {1} of {2}.", bytesToTransfer.Length, currentPacketNumber, totalNumberOfPackets));
                    retryCount++;
                    Interlocked.Increment(ref _totalRetryCount);

                    if (retryCount > MaxRetriesPerChunckCount)
                    {
                        DoLog("More than the allowed number of errors " + string.Format("per chunk occurred ({0}). Forwarding exception.", MaxRetriesPerChunckCount));
                        // throw; rethrows the caught WebException with its original stack trace.
                        throw;
                    }

                    if (_totalRetryCount > MaxTotalRetriesCount)
                    {
                        DoLog("More than the allowed number of total errors " + string.Format("occurred ({0}). Forwarding exception.", MaxTotalRetriesCount));
                        throw;
                    }

                    DoLog(string.Format("Sleeping for {0} before retrying again to upload chunk.", RetryChunkErrorPauseTime));
                    // Blocks the current thread, which is the caller's thread for TransferFile and
                    // the worker thread otherwise.
                    Thread.Sleep(RetryChunkErrorPauseTime);
                }
            }
        }

        /// <summary>
        /// Called from the constructor so the delegates exist before any asynchronous transfer
        /// posts to them.
        /// </summary>
        private void initializeDelegates()
        {
            _onCompletedDelegate = transferCompleted;
            _onProgressChangedDelegate = reportProgress;
        }

        /// <summary>
        /// Runs on the context captured by the AsyncOperation and unwraps the posted state into
        /// completion event arguments.
        /// </summary>
        private void transferCompleted(object operationState)
        {
            var e = operationState as TransferFileCompletedEventArgs;
            OnTransferFileCompleted(e);
        }

        /// <summary>
        /// Runs on the context captured by the AsyncOperation and unwraps the posted state into
        /// progress event arguments.
        /// </summary>
        private void reportProgress(object state)
        {
            var e = state as TransferFileProgressChangedEventArgs;
            OnTransferFileProgressChanged(e);
        }

        /// <summary>
        /// Called by transferWorker at the end of every asynchronous run, whether it succeeded,
        /// failed or was cancelled.
        /// </summary>
        private void completionMethod(VelneLioResult result, Exception exception, bool canceled, AsyncOperation asyncOperation)
        {
            lock (_userStateToLifetime.SyncRoot)
            {
                // CancelAsynchronous already removed a cancelled run's entry, so only an
                // uncancelled run needs removing here; after that, its user state can be used
                // again.
                if (!canceled)
                {
                    _userStateToLifetime.Remove(asyncOperation.UserSuppliedState);
                }
            }

            var e = new TransferFileCompletedEventArgs(result, exception, canceled, asyncOperation.UserSuppliedState);
            // PostOperationCompleted ends the AsyncOperation, so no further posts may follow it.
            asyncOperation.PostOperationCompleted(_onCompletedDelegate, e);
        }

        /// <summary>
        /// Matches transferWorker's signature so that transferWorker can be started with
        /// BeginInvoke.
        /// </summary>
        private delegate void WorkerEventHandler(VelneLioInformation information, AsyncOperation asyncOperation);

        /// <summary>
        /// True when the user state has no entry, meaning its run was cancelled or has already
        /// completed.
        /// </summary>
        private bool taskCanceled(object userState)
        {
            lock (_userStateToLifetime.SyncRoot)
            {
                return (_userStateToLifetime[userState] == null);
            }
        }

        private void transferWorker(VelneLioInformation information, AsyncOperation asyncOperation)
        {
            VelneLioResult result = null;
            Exception exception = null;

            // A run cancelled before the worker starts skips the upload and completes with no
            // result and no exception.
            if (!taskCanceled(asyncOperation.UserSuppliedState))
            {
                try
                {
                    result = doTransferFile(information, asyncOperation);
                }
                catch (Exception e)
                {
                    // The exception is captured rather than left to escape the thread-pool thread,
                    // and it is handed to the completion event.
                    exception = e;
                }
            }

            // The cancel flag is read after the upload, so a cancel that arrived while chunks were
            // being sent is reported as cancelled.
            completionMethod(result, exception, taskCanceled(asyncOperation.UserSuppliedState), asyncOperation);
        }

        public static string ApiKey { get { return "YOUR-API-KEY"; } }
    }
}
