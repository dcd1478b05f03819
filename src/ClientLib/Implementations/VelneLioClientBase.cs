/*
 * Defines the abstract contract for upload clients: synchronous and asynchronous transfer,
 * cancellation and a REST flag. It also gives derived clients protected helpers that raise the
 * completion, progress and log events. Each helper raises its event on the calling thread, and
 * only when a handler is attached.
 */
using System;

namespace VelneLio.ClientLib.Implementations {
    public abstract class VelneLioClientBase : IVelneLioClient {
        public abstract VelneLioResult TransferFile(VelneLioInformation information);
        public abstract void TransferFileAsynchronously(VelneLioInformation information);
        public abstract void TransferFileAsynchronously(VelneLioInformation information, object userState);
        public abstract void CancelAsynchronous(object userState);

        public abstract bool IsRest { get; }

        public event TransferFileCompletedEventHandler TransferFileCompleted;
        public event TransferFileProgressChangedEventHandler TransferFileProgressChanged;
        public event WantLogEventHandler WantLog;

        /// <summary>
        /// Appends the exception text after a blank line, then forwards the result to the string
        /// overload. A null text becomes empty, and a null exception adds only the two line breaks.
        /// </summary>
        protected void DoLog(Exception x, string text) {
            if (text == null) {
                text = string.Empty;
            }
            text += Environment.NewLine + Environment.NewLine + x?.ToString();
            DoLog(text);
        }

        protected void DoLog(string text) {
            if (text == null) {
                text = string.Empty;
            }
            WantLog?.Invoke(this, new WantLogEventArgs(text));
        }

        protected void OnTransferFileCompleted(TransferFileCompletedEventArgs e) {
            TransferFileCompleted?.Invoke(this, e);
        }

        protected void OnTransferFileProgressChanged(TransferFileProgressChangedEventArgs e) {
            TransferFileProgressChanged?.Invoke(this, e);
        }
    }
}
