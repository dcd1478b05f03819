using System;
using System.ComponentModel;

namespace VelneLio.ClientLib {
  /// <summary>
  /// Provides data for the TransferFileComleted event.
  /// </summary>
  public class TransferFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

    /// <summary>
    /// Instances the class.
    /// </summary>
    /// <param name="result">The result of the file transfer.</param>
    /// <param name="exception">Any exception that occurred during transfer.</param>
    /// <param name="canceled">Whether the request was canceled</param>
    /// <param name="userState">Unique user state.</param>
    public TransferFileCompletedEventArgs(VelneLioResult result, System.Exception exception,
      bool canceled, object userState) : base(exception, canceled, userState) {
      _result = result;
    } // ctor()

    /// <summary>
    /// The Result property gets the data if the transaction was successful/unsuccessful.
    /// </summary>
    public VelneLioResult Result
    {
      get
      {
        // Raise an exception if an exception was raised during transfer.
        this.RaiseExceptionIfNecessary();

        return _result;
      }
    } // Result

    private readonly VelneLioResult _result;

  } // TransferFileCompletedEventArgs
}
