using System.ComponentModel;

namespace VelneLio.ClientLib {
  public class TransferFileProgressChangedEventArgs : System.ComponentModel.ProgressChangedEventArgs {

    /// <summary>
    /// Instances the class.
    /// </summary>
    /// <param name="progressPercentage">Percentage value of progress foe 0 to 100 whereas 100 means finish operation.</param>
    /// <param name="userState">Unique user state.</param>
    public TransferFileProgressChangedEventArgs(int progressPercentage, object userState) : base(progressPercentage, userState) {

    } // ctor()

  } // TransferFileProgressChangedEventArgs
}
