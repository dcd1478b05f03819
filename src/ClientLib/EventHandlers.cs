/*
 * Declares the handler signatures for the upload client's completion, progress and log events.
 */
namespace VelneLio.ClientLib {
  public delegate void TransferFileCompletedEventHandler(object sender, TransferFileCompletedEventArgs e);

  public delegate void TransferFileProgressChangedEventHandler(object sender, TransferFileProgressChangedEventArgs e);

  public delegate void WantLogEventHandler(object sender, WantLogEventArgs e);
}
