namespace VelneLio.ClientLib {
  /// <summary>
  /// An upload client: transfers one file to the server, synchronously or in the background.
  /// </summary>
  public interface IVelneLioClient {
    VelneLioResult TransferFile(VelneLioInformation information);
    void TransferFileAsynchronously(VelneLioInformation information);
    void TransferFileAsynchronously(VelneLioInformation information, object userState);
    void CancelAsynchronous(object userState);

    bool IsRest { get; }

    event TransferFileCompletedEventHandler TransferFileCompleted;
    event TransferFileProgressChangedEventHandler TransferFileProgressChanged;
    event WantLogEventHandler WantLog;
  }
}
